using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brareza.LogViewer.Feeds
{
	/// <summary>
	/// The wire format between LogFeedSource and LogFeed. The source greets with a nonce and its
	/// flags, the feed answers with SHA-256(nonce + password), the source accepts or refuses; then
	/// blocks of log bytes follow as (seed, length, bytes), AES-encrypted under a key made from the
	/// password and nonce when the source is encrypted.
	/// </summary>
	internal static class FeedProtocol
	{
		public const int DefaultPort = 7781;
		public const string Magic = "LVFEED1";
		public const byte FlagEncrypted = 1;
		public const byte FlagPassword = 2;
		public const byte Accepted = 1;
		public const byte Refused = 0;

		public static byte[] Proof(byte[] nonce, string password)
		{
			using (var sha = SHA256.Create())
				return sha.ComputeHash(Concat(nonce, Encoding.UTF8.GetBytes(password ?? string.Empty)));
		}

		private static byte[] Key(byte[] nonce, string password)
		{
			using (var sha = SHA256.Create())
				return sha.ComputeHash(Concat(Encoding.UTF8.GetBytes(password ?? string.Empty), nonce));
		}

		private static byte[] Concat(byte[] a, byte[] b)
		{
			var r = new byte[a.Length + b.Length];
			Buffer.BlockCopy(a, 0, r, 0, a.Length);
			Buffer.BlockCopy(b, 0, r, a.Length, b.Length);
			return r;
		}

		public static bool SameBytes(byte[] a, byte[] b)
		{
			if (a == null || b == null || a.Length != b.Length)
				return false;
			int diff = 0;
			for (int i = 0; i < a.Length; i++)
				diff |= a[i] ^ b[i];
			return diff == 0;
		}

		public static void WriteBlock(BinaryWriter w, long seed, byte[] data, int count, byte[] nonce, string password, bool encrypted)
		{
			byte[] payload = new byte[count];
			Buffer.BlockCopy(data, 0, payload, 0, count);
			if (encrypted)
			{
				using (var aes = Aes.Create())
				{
					aes.Key = Key(nonce, password);
					aes.GenerateIV();
					using (var enc = aes.CreateEncryptor())
						payload = Concat(aes.IV, enc.TransformFinalBlock(payload, 0, payload.Length));
				}
			}
			w.Write(seed);
			w.Write(payload.Length);
			w.Write(payload);
			w.Flush();
		}

		public static byte[] ReadBlock(BinaryReader r, out long seed, byte[] nonce, string password, bool encrypted)
		{
			seed = r.ReadInt64();
			int length = r.ReadInt32();
			if (length < 0 || length > 64 * 1024 * 1024)
				throw new InvalidDataException("Bad feed block length: " + length);
			byte[] payload = r.ReadBytes(length);
			if (payload.Length != length)
				throw new EndOfStreamException();
			if (!encrypted)
				return payload;
			using (var aes = Aes.Create())
			{
				aes.Key = Key(nonce, password);
				var iv = new byte[16];
				Buffer.BlockCopy(payload, 0, iv, 0, 16);
				aes.IV = iv;
				using (var dec = aes.CreateDecryptor())
					return dec.TransformFinalBlock(payload, 16, payload.Length - 16);
			}
		}
	}
}
