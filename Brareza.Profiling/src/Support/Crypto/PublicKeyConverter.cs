using System;
using System.IO;
using System.Security.Cryptography;

namespace Brareza.Profiling.Support.Crypto
{
	// Encodes an RSA public key as a DER SubjectPublicKeyInfo (rsaEncryption, NULL parameters).
	internal static class PublicKeyConverter
	{
		static readonly byte[] RsaAlgorithmIdentifier = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

		internal static byte[] ConvertPublicKeyToDER(RSAParameters parameters)
		{
			if (parameters.Modulus == null || parameters.Exponent == null)
			{
				throw new ArgumentException("The RSA parameters hold no public key.", nameof(parameters));
			}

			byte[] rsaPublicKey = Encode(0x30, Concat(EncodeInteger(parameters.Modulus), EncodeInteger(parameters.Exponent)));
			// BIT STRING content starts with the count of unused bits.
			byte[] bitString = Encode(0x03, Concat(new byte[] { 0x00 }, rsaPublicKey));

			return Encode(0x30, Concat(RsaAlgorithmIdentifier, bitString));
		}

		static byte[] EncodeInteger(byte[] value)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0)
			{
				++start;
			}

			// A leading zero keeps an unsigned value with its top bit set positive.
			bool pad = (value[start] & 0x80) != 0;
			var content = new byte[value.Length - start + (pad ? 1 : 0)];
			Buffer.BlockCopy(value, start, content, pad ? 1 : 0, value.Length - start);

			return Encode(0x02, content);
		}

		static byte[] Encode(byte tag, byte[] content)
		{
			using (var stream = new MemoryStream())
			{
				stream.WriteByte(tag);

				if (content.Length < 0x80)
				{
					stream.WriteByte((byte)content.Length);
				}
				else
				{
					int lengthBytes = content.Length > 0xFFFFFF ? 4 : content.Length > 0xFFFF ? 3 : content.Length > 0xFF ? 2 : 1;
					stream.WriteByte((byte)(0x80 | lengthBytes));
					for (int i = lengthBytes - 1; i >= 0; --i)
					{
						stream.WriteByte((byte)(content.Length >> (8 * i)));
					}
				}

				stream.Write(content, 0, content.Length);
				return stream.ToArray();
			}
		}

		static byte[] Concat(byte[] first, byte[] second)
		{
			var result = new byte[first.Length + second.Length];
			Buffer.BlockCopy(first, 0, result, 0, first.Length);
			Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
			return result;
		}
	}
}
