/*
 * Sets up both ciphers' key and IV: each text value becomes bytes by casting every character to a
 * byte, and each Base64 value is decoded. Both methods must run before any TripleDesCipher call.
 */
using System;
using System.Linq;

internal static class CipherInitializer
{
	internal static void InitializeKey()
	{
		string keyText = "Y7FlprfXzFcDq5uTErWNQEdL";
		// The (byte) cast keeps only the low 8 bits of each char, so this matches ASCII encoding
		// only for characters below 128.
		TripleDesCipher.SetKey(keyText.Select(c => (byte)c).ToArray());
		CipherSettings.SetKey(Convert.FromBase64String("oL3op3YFJdz1IET45FkYQpKYH+fAkDC6nV8CvU88c24="));
	}

	internal static void InitializeIv()
	{
		string ivText = "mz3HTDGZ";
		TripleDesCipher.SetIv(ivText.Select(c => (byte)c).ToArray());
		CipherSettings.SetIv(Convert.FromBase64String("4Fzroy7ckqLngxGOn9TWKg=="));
	}
}
