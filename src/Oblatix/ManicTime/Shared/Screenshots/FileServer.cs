using System.IO;
using Oblatix.ManicTime.Server.Helpers.DynamicSettings;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Screenshots
{
	/// <summary>
	/// Gives the screenshots folder to the screenshot services.
	/// </summary>
	public static class FileServer
	{
		private static GlobalAppSettings? _settings;

		public static void Initialize(GlobalAppSettings settings)
		{
			_settings = settings;
		}

		/// <summary>
		/// The settings' Screenshots.Dir, else &lt;DataDir&gt;/Screenshots.
		/// </summary>
		public static string ScreenshotsDir
		{
			get
			{
				IGlobalAppSettingsSnapshot snapshot = _settings!.GetSnapshotForGlobalScope();
				string? dir = snapshot.GetScreenshotsSettings().Dir;
				return dir == null ? Path.Combine(snapshot.DataDir(), "Screenshots") : snapshot.GetPath(dir);
			}
		}
	}
}
