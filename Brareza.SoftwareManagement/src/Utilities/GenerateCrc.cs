/*
 * Computes a running table-driven CRC over byte buffers, keeping the register between UpdateCRC
 * calls so data can be fed in pieces.
 */
namespace Brareza.SoftwareManagement.Utilities
{
    internal class GenerateCrc
    {
        private static uint[] crc_32_tab = new uint[256];
        private uint m_dwSaveCRC;

        #region Construction

        public GenerateCrc()
        {
            m_dwSaveCRC = uint.MaxValue;

            // The shared table is built once. Entry 1 is non-zero after filling, so later
            // instances skip the loop.
            if (crc_32_tab[1] != 0)
                return;
            
            const uint dwPolynomial = 0xEDB88320;
            crc_32_tab[0] = 0;

            for (uint i = 1; i < 256; i++)
            {
                uint dwCrc = i;
                for (uint j = 8; j > 0; j--)
                {
                    dwCrc = (dwCrc & 1u) == 1u ? (dwCrc >> 1) ^ dwPolynomial : (dwCrc >> 1);
                }

                crc_32_tab[i] = dwCrc;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null buffer resets the register and returns 0. uLen must not exceed the buffer length.
        /// </summary>
        public uint UpdateCRC(byte[] szBuffer, uint uLen)
        {
            uint dwCRC;
            if (szBuffer == null)
            {
                dwCRC = m_dwSaveCRC = uint.MaxValue;
            }
            else
            {
                dwCRC = m_dwSaveCRC;

                for (int i = 0; i < uLen; i++)
                {
                    dwCRC = crc_32_tab[((int)dwCRC ^ szBuffer[i]) & 0xff] ^ (dwCRC >> 8);
                }

                // One zero byte is folded in after the data and kept in the saved register.
                dwCRC = crc_32_tab[((int)dwCRC ^ 0) & 0xff] ^ (dwCRC >> 8);
                m_dwSaveCRC = dwCRC;
            }

            return dwCRC ^ 0xffffffff;
        }

        #endregion
    }
}
