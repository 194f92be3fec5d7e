using System.Runtime;
using System.Text;

namespace Alvovio.Installation.Logging
{
    /// <summary>
    /// Converts byte arrays to uppercase hex text, two characters per byte, with the high nibble
    /// first.
    /// </summary>
    public static class ProfilingHexOps
    {
        public static readonly char[] HexCharUpperCase = new char[16]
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
        public static string ToHexStringUpperCase(byte[] byteValue)
        {
            System.Text.StringBuilder h = StringBuilderOps.Get();
            int ix = 0;
            for (int len = byteValue.Length; ix < len; ++ix)
            {
                // The high nibble is masked and then shifted down to 0..15, so 0xAB writes 'A'
                // here and then 'B' on the next line.
                h.Append(HexCharUpperCase[(byteValue[ix] & 0xF0) >> 0x04]);
                h.Append(HexCharUpperCase[(byteValue[ix] & 0x0F)]);
            }

            return StringBuilderOps.Exit(ref h);
        }

        // this is just a faster method to produce a hex string from a byte[] buffer
        public static string ToHexStringUpperCase(byte[] byteValue, StringBuilder strValue)
        {
            // optimize our string building to use a provided string builder instance
            if (strValue.Length > 0)
            {
                // The caller's builder is reused, so any earlier text is dropped first; otherwise
                // it would prefix the result.
                strValue.Length = 0;
            }

            int ix = 0;
            for (int len = byteValue.Length; ix < len; ++ix)
            {
                strValue.Append(HexCharUpperCase[(byteValue[ix] & 0xF0) >> 0x04]);
                strValue.Append(HexCharUpperCase[(byteValue[ix] & 0x0F)]);
            }

            // The builder still holds the hex text after this, and the next call on the same
            // builder clears it.
            return strValue.ToString();
        }
    }
}
