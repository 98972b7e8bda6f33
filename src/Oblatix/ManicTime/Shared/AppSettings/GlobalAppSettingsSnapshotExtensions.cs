using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings
{
	/// <summary>
	/// The root keys of the settings, with their defaults.
	/// </summary>
	public static class GlobalAppSettingsSnapshotExtensions
	{
		public static T? Get<T>(this IGlobalAppSettingsSnapshot snapshot, string key)
		{
			JToken? value = snapshot.GetValue(key);
			// A missing key gives default(T), so a bool key without a default would read false;
			// that is why bool? is used.
			return value == null ? default : value.ToObject<T>();
		}

		public static void Set<T>(this IGlobalAppSettingsUpdater updater, string key, T value)
		{
			// A null value goes on as a null token, which GetValue then reads as missing.
			updater.SetValue(key, value == null ? null : JToken.FromObject(value));
		}

		public static string Url(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("Url") ?? "http://127.0.0.1:8080";

		/// <summary>
		/// A relative path is resolved against BaseDirectory, and a rooted path is used as is. With
		/// BaseDirectory "/srv/app" and no DataDir set, the result is "/srv/app/Data".
		/// </summary>
		public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.GetPath(snapshot.Get<string>("DataDir") ?? "Data");

		public static string LogsDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.GetPath(snapshot.Get<string>("LogsDir") ?? "Logs");

		public static DateTime? MinActivityDate(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DateTime?>("MinActivityDate");

		public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("AuthenticationType") ?? "ManicTime";

		public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool?>("MultitenancyEnabled") ?? false;

		public static string? StorageProvider(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("StorageProvider");

		/// <summary>
		/// A path of the settings, relative to the settings file's folder unless rooted.
		/// </summary>
		public static string GetPath(this IGlobalAppSettingsSnapshot snapshot, string path) => Path.GetFullPath(Path.Combine(snapshot.BaseDirectory, path));
	}
}
