/*
 * Encrypts strings to Base64 text and decrypts them back with Triple DES, using a key and IV held
 * as stored delegates. SetKey and SetIv must both be called first; otherwise Encrypt and Decrypt
 * throw InvalidOperationException. The platform's default TripleDES settings apply, which are CBC
 * mode with PKCS7 padding.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using JetBrains.Annotations;

internal static class TripleDesCipher
{
	private static Func<byte[]> _getKey;
	private static Func<byte[]> _getIv;

	internal static void SetKey(
		[NotNull] byte[] keyMaterial)
	{
		// The closure holds the caller's array itself. Later changes to that array affect every
		// later encryption, and a key length that Triple DES rejects fails only when a transform
		// is created.
		_getKey = () => keyMaterial;
	}

	internal static void SetIv(
		[NotNull] byte[] initialisationVectorMaterial)
	{
		_getIv = () => initialisationVectorMaterial;
	}

	[NotNull]
	internal static string Encrypt(
		[NotNull] string plain)
	{
		string encrypted;

		// Runs before any cryptographic object is created, so a missing key or IV fails with a
		// clear message.
		EnsureInitialized();

		using TripleDES tripleDesCsp = TripleDES.Create();
		using ICryptoTransform transform = tripleDesCsp.CreateEncryptor(_getKey(), _getIv());

		byte[] encryptedBytes;
		var originalContent = Encoding.UTF8.GetBytes(plain);

		// A single final-block call encrypts and pads the whole UTF-8 payload. An empty string
		// still yields one padded 8-byte block.
		encryptedBytes = transform.TransformFinalBlock(originalContent, 0, originalContent.Length);
		encrypted = Convert.ToBase64String(encryptedBytes);

		return encrypted;
	}

	[NotNull]
	internal static string Decrypt(
		[NotNull] string encrypted)
	{
		string plain;

		EnsureInitialized();

		using var tripleDesCsp = TripleDES.Create();
		using var transform = tripleDesCsp.CreateDecryptor(_getKey(), _getIv());

		byte[] sourceBytes, decryptedBytes;

		// Input that is not valid Base64 throws FormatException here, and ciphertext with bad
		// padding throws from the next call.
		sourceBytes = Convert.FromBase64String(encrypted);
		decryptedBytes = transform.TransformFinalBlock(sourceBytes, 0, sourceBytes.Length);
		plain = Encoding.UTF8.GetString(decryptedBytes);

		return plain;
	}

	private static void EnsureInitialized()
	{
		// The key and IV are checked separately, so setting only one of them still fails.
		if (_getKey == null || _getIv == null)
		{
			const string messageText = "Key and initialisation vector need to be set before running AppDataProtection";

			throw new InvalidOperationException(messageText);
		}
	}
}
