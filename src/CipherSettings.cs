using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// AES protection of the data-protection key elements stored on disk.
/// </summary>
internal static class CipherSettings
{
	private static byte[] _key;
	private static byte[] _iv;

	internal static void SetKey(byte[] key)
	{
		_key = key;
	}

	internal static void SetIv(byte[] iv)
	{
		_iv = iv;
	}

	internal static byte[] ProtectXmlElement(XElement element)
	{
		using Aes aes = CreateAes();
		byte[] plain = Encoding.UTF8.GetBytes(element.ToString(SaveOptions.DisableFormatting));
		return aes.EncryptCbc(plain, _iv);
	}

	internal static XElement UnprotectXmlElement(byte[] encrypted)
	{
		using Aes aes = CreateAes();
		byte[] plain = aes.DecryptCbc(encrypted, _iv);
		return XElement.Parse(Encoding.UTF8.GetString(plain));
	}

	private static Aes CreateAes()
	{
		if (_key == null || _iv == null)
		{
			throw new InvalidOperationException("Key and initialisation vector need to be set before protecting XML elements");
		}

		Aes aes = Aes.Create();
		aes.Key = _key;
		return aes;
	}
}
