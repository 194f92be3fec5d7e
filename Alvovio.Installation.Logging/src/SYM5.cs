using System;
using System.Security.Cryptography;

namespace Alvovio.Installation.Logging
{
    /// <summary>
    /// MD5 computed in managed code, so it stays usable when the certified-cryptography policy
    /// blocks the system MD5.
    /// </summary>
    public sealed class SYM5 : HashAlgorithm
    {
        private static readonly int[] Shifts = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };
        private static readonly uint[] Sines = new uint[64];
        private readonly uint[] _state = new uint[4];
        private readonly byte[] _block = new byte[64];
        private int _blockLength;
        private long _length;

        static SYM5()
        {
            for (int i = 0; i < 64; i++)
                Sines[i] = (uint)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
        }

        public SYM5()
        {
            HashSizeValue = 128;
            Initialize();
        }

        public override void Initialize()
        {
            _state[0] = 0x67452301;
            _state[1] = 0xefcdab89;
            _state[2] = 0x98badcfe;
            _state[3] = 0x10325476;
            _blockLength = 0;
            _length = 0;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _length += cbSize;
            while (cbSize > 0)
            {
                int count = Math.Min(64 - _blockLength, cbSize);
                Buffer.BlockCopy(array, ibStart, _block, _blockLength, count);
                _blockLength += count;
                ibStart += count;
                cbSize -= count;
                if (_blockLength == 64)
                {
                    Transform();
                    _blockLength = 0;
                }
            }
        }

        protected override byte[] HashFinal()
        {
            // Pads with 0x80 and zeros up to 56 bytes of the last block, then the bit length.
            long bits = _length * 8;
            int padLength = (_blockLength < 56 ? 56 : 120) - _blockLength;
            var padding = new byte[padLength + 8];
            padding[0] = 0x80;
            for (int i = 0; i < 8; i++)
                padding[padLength + i] = (byte)(bits >> (8 * i));
            HashCore(padding, 0, padding.Length);

            var hash = new byte[16];
            for (int i = 0; i < 16; i++)
                hash[i] = (byte)(_state[i >> 2] >> (8 * (i & 3)));
            return hash;
        }

        private void Transform()
        {
            var x = new uint[16];
            for (int i = 0; i < 16; i++)
                x[i] = (uint)(_block[i * 4] | _block[i * 4 + 1] << 8 | _block[i * 4 + 2] << 16 | _block[i * 4 + 3] << 24);

            uint a = _state[0], b = _state[1], c = _state[2], d = _state[3];
            for (int i = 0; i < 64; i++)
            {
                uint f;
                int g;
                switch (i >> 4)
                {
                    case 0: f = (b & c) | (~b & d); g = i; break;
                    case 1: f = (d & b) | (~d & c); g = (5 * i + 1) & 15; break;
                    case 2: f = b ^ c ^ d; g = (3 * i + 5) & 15; break;
                    default: f = c ^ (b | ~d); g = (7 * i) & 15; break;
                }
                uint sum = a + f + Sines[i] + x[g];
                int s = Shifts[((i >> 4) << 2) + (i & 3)];
                a = d;
                d = c;
                c = b;
                b += (sum << s) | (sum >> (32 - s));
            }
            _state[0] += a;
            _state[1] += b;
            _state[2] += c;
            _state[3] += d;
        }
    }
}
