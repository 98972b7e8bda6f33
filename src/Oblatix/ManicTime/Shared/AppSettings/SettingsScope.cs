namespace Oblatix.ManicTime.Shared.AppSettings
{
	/// <summary>
	/// A settings scope: the global one is the settings file, the others live in
	/// &lt;DataDir&gt;/settings/&lt;type&gt;-&lt;key&gt;.json.
	/// </summary>
	public record SettingsScope(string Type, string Key);
}
