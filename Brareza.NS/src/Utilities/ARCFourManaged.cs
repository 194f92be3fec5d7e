using System;
using System.Security.Cryptography;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// The ARCFour (RC4) stream cipher, kept only to read and write legacy data; encrypting and decrypting are the same transform.
	/// </summary>
	internal sealed class ARCFourManaged
	{
		public ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new Transform(key);
		}

		private sealed class Transform : ICryptoTransform
		{
			private readonly byte[] _s = new byte[256];
			private int _i, _j;

			public Transform(byte[] key)
			{
				if (key == null || key.Length == 0)
					throw new ArgumentException("An ARCFour key is required.", "key");
				for (int n = 0; n < 256; n++)
					_s[n] = (byte)n;
				for (int n = 0, k = 0; n < 256; n++)
				{
					k = (k + _s[n] + key[n % key.Length]) & 0xFF;
					Swap(n, k);
				}
			}

			private void Swap(int a, int b)
			{
				byte t = _s[a];
				_s[a] = _s[b];
				_s[b] = t;
			}

			public int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
			{
				for (int n = 0; n < inputCount; n++)
				{
					_i = (_i + 1) & 0xFF;
					_j = (_j + _s[_i]) & 0xFF;
					Swap(_i, _j);
					output[outputOffset + n] = (byte)(input[inputOffset + n] ^ _s[(_s[_i] + _s[_j]) & 0xFF]);
				}
				return inputCount;
			}

			public byte[] TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
			{
				var output = new byte[inputCount];
				TransformBlock(input, inputOffset, inputCount, output, 0);
				return output;
			}

			public int InputBlockSize { get { return 1; } }
			public int OutputBlockSize { get { return 1; } }
			public bool CanTransformMultipleBlocks { get { return true; } }
			public bool CanReuseTransform { get { return false; } }

			public void Dispose()
			{
				Array.Clear(_s, 0, _s.Length);
			}
		}
	}
}
