using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings
{
	internal class AppSettingsSnapshot : IGlobalAppSettingsSnapshot
	{
		protected readonly JObject Values;

		public AppSettingsSnapshot(JObject values, string baseDirectory)
		{
			Values = values;
			BaseDirectory = baseDirectory;
		}

		public string BaseDirectory { get; }

		/// <summary>
		/// A key set to JSON null reads like a missing key, so defaults apply. Keys match
		/// case-sensitively.
		/// </summary>
		public JToken? GetValue(string key) => Values.TryGetValue(key, out JToken? value) && value.Type != JTokenType.Null ? value : null;
	}
}
