using System;
using System.Linq;

internal static class CipherInitializer
{
	internal static void InitializeKey()
	{
		string keyText = "KEY_PLACEHOLDER";
		TripleDesCipher.SetKey(keyText.Select(c => (byte)c).ToArray());
		CipherSettings.xpd(Convert.FromBase64String("KEY_PLACEHOLDER"));
	}

	internal static void InitializeIv()
	{
		string ivText = "IV_PLACEHOLDER";
		TripleDesCipher.SetIv(ivText.Select(c => (byte)c).ToArray());
		CipherSettings.xpe(Convert.FromBase64String("IV_PLACEHOLDER"));
	}
}
