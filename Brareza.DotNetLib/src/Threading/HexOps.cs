/*
 * Converts byte arrays to uppercase hexadecimal text, two characters per byte, high nibble first.
 * One overload takes a builder from StringBuilderCache, and the other clears and fills a builder
 * that the caller supplies.
 */
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;
using Brareza.DotNetLib.Text;

namespace Brareza.DotNetLib.Threading {
    internal static class HexOps {
        public static readonly char[] HexCharUpperCase = new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        public static string ToHexStringUpperCase(byte[] b)
        {
            var sb = StringBuilderCache.Get(512);
            for (var i = 0; i < b.Length; i++) {
                // For example, the byte 0x3C gives (0x3C & 0xF0) >> 4 = 3 for '3' and 0x3C & 0x0F
                // = 12 for 'C', so the output is "3C".
                sb.Append(HexCharUpperCase[(b[i] & 0xF0) >> 4]);
                sb.Append(HexCharUpperCase[b[i] & 0x0F]);
            }
            return sb.ToString();
        }

        public static string ToHexStringUpperCase(byte[] b, StringBuilder sb)
        {
            // Clears the earlier contents so a reused builder does not put old text in front of
            // the new digest.
            if (sb.Length > 0)
                sb.Length = 0;
            for (var i = 0; i < b.Length; i++) {
                sb.Append(HexCharUpperCase[(b[i] & 0xF0) >> 4]);
                sb.Append(HexCharUpperCase[b[i] & 0x0F]);
            }
            return sb.ToString();
        }
    }
}
