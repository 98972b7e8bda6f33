using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings
{
	public interface IGlobalAppSettingsSnapshot
	{
		/// <summary>
		/// The folder of the settings file; relative paths in the settings are relative to it.
		/// </summary>
		string BaseDirectory { get; }

		JToken? GetValue(string key);
	}
}
