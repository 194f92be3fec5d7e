/*
 * Turns a byte array into an uppercase hex string, two characters per byte with the high nibble
 * first. It uses either a builder taken from StringBuilderOps or one the caller passes in.
 */
using System.Runtime;
using System.Text;

namespace Alvovio.Installation.Logging
{
    public static class HexOps
    {
        /// <summary>
        /// The index is a nibble value from 0 to 15, and the entry at that index is its hex digit.
        /// </summary>
        public static readonly char[] HexCharUpperCase = new char[]
        {
            '0',
            '1',
            '2',
            '3',
            '4',
            '5',
            '6',
            '7',
            '8',
            '9',
            'A',
            'B',
            'C',
            'D',
            'E',
            'F'
        };

        // this is just a faster method to produce a hex string from a byte[] buffer
        public static string ToHexStringUpperCase(byte[] bytes)
        {
            System.Text.StringBuilder result = StringBuilderOps.Get();
            int ix = 0;
            for (int len = bytes.Length; ix < len; ++ix)
            {
                // Example: byte 0x3C gives (0x3C & 0xF0) >> 4 = 3, then 0x3C & 0x0F = 12, so "3C"
                // is appended.
                result.Append(HexCharUpperCase[(bytes[ix] & 0xF0) >> 0x04]);
                result.Append(HexCharUpperCase[(bytes[ix] & 0x0F)]);
            }

            return StringBuilderOps.Exit(ref result);
        }

        public static string ToHexStringUpperCase(byte[] b, StringBuilder sb)
        {
            // optimize our string building to use a provided string builder instance
            if (sb.Length > 0)
            {
                // Clearing the builder first keeps any text already in the caller's builder out of
                // the result; an empty array returns an empty string.
                sb.Length = 0;
            }

            int ix = 0;
            for (int len = b.Length; ix < len; ++ix)
            {
                sb.Append(HexCharUpperCase[(b[ix] & 0xF0) >> 0x04]);
                sb.Append(HexCharUpperCase[(b[ix] & 0x0F)]);
            }

            return sb.ToString();
        }
    }
}
