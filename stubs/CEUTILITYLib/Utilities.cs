// Stand-in for the CEUTILITYLib COM server: Encrypt/Decrypt a text with a key string (AES, key from the key
// string's SHA-256, random IV written before the cipher text, Base64).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace CEUTILITYLib
{
	public interface IUtilities
	{
		string Encrypt(string text, string key);
		string Decrypt(string text, string key);
	}

	[CoClass(typeof(UtilitiesClass))]
	public interface Utilities : IUtilities
	{
	}

	public class UtilitiesClass : Utilities
	{
		public string Encrypt(string text, string key)
		{
			using (Aes aes = Create(key))
			using (MemoryStream output = new MemoryStream())
			{
				output.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					byte[] plain = Encoding.UTF8.GetBytes(text);
					crypto.Write(plain, 0, plain.Length);
				}
				return Convert.ToBase64String(output.ToArray());
			}
		}

		public string Decrypt(string text, string key)
		{
			byte[] data = Convert.FromBase64String(text);
			using (Aes aes = Create(key))
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}

		private static Aes Create(string key)
		{
			Aes aes = Aes.Create();
			using (SHA256 sha = SHA256.Create())
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
			return aes;
		}
	}
}
