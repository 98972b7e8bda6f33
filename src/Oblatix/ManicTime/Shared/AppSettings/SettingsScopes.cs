namespace Oblatix.ManicTime.Shared.AppSettings
{
	public static class SettingsScopes
	{
		public static readonly SettingsScope Global = new SettingsScope("Global", "");

		/// <summary>
		/// The user id becomes the scope key, so User(42) gives ("User", "42"); Global uses an
		/// empty key.
		/// </summary>
		public static SettingsScope User(int userId) => new SettingsScope("User", userId.ToString());
	}
}
