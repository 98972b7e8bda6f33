internal static class KeyInitializer
{
	/// <summary>
	/// Fills both keys of the account from its RSA provider.
	/// </summary>
	internal static void Initialize(UserAccount account)
	{
		account.PublicKey = account.RsaProvider.ExportCspBlob(false);
		account.PrivateKey = account.RsaProvider.ExportCspBlob(true);
	}
}
