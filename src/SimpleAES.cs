using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encryption of the save and profile files: AES (CBC, PKCS7) with a fixed key and IV, the
/// cipher text carried as base64. A text that fails to decrypt throws (the profiles loader
/// catches it); bytes that fail give an empty result.
/// </summary>
public class SimpleAES
{
	static readonly byte[] key = {
		0x3c, 0x91, 0x5e, 0x07, 0xd4, 0x2a, 0x68, 0xb1, 0x7f, 0x0d, 0xc6, 0x43, 0x99, 0x1e, 0xa5, 0x52,
		0xe8, 0x36, 0x0b, 0x7d, 0x4f, 0xc2, 0x81, 0x1a, 0x5d, 0xf0, 0x29, 0x94, 0x6b, 0x37, 0xde, 0x08 };
	static readonly byte[] vector = {
		0x61, 0x0e, 0xb7, 0x4c, 0x93, 0x2f, 0xd8, 0x15, 0x7a, 0xc9, 0x34, 0xe2, 0x58, 0x0b, 0xa6, 0x3d };

	public string Encrypt(string clearText)
	{
		return Convert.ToBase64String(transform(Encoding.UTF8.GetBytes(clearText), true));
	}

	public string Decrypt(string cipherText)
	{
		return Encoding.UTF8.GetString(transform(Convert.FromBase64String(cipherText), false));
	}

	public byte[] Decrypt(byte[] cipherBytes)
	{
		try
		{
			return transform(cipherBytes, false);
		}
		catch (Exception)
		{
			return new byte[0];
		}
	}

	byte[] transform(byte[] data, bool encrypt)
	{
		using (Aes aes = Aes.Create())
		using (ICryptoTransform t = encrypt ? aes.CreateEncryptor(key, vector) : aes.CreateDecryptor(key, vector))
		{
			return t.TransformFinalBlock(data, 0, data.Length);
		}
	}
}
