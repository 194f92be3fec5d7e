/*
 * Reads the hexadecimal size line that precedes each chunk of an HTTP chunked body, one byte at a
 * time, into the base class buffer. It returns the size as an int.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;

using Brareza.DotNetLib.IO;

namespace Brareza.DotNetLib.Web
{
    public class HttpChunkedReadStream : BaseChunkedReadStream
    {
        public HttpChunkedReadStream(System.IO.Stream innerStream)
            : base(innerStream)
        {
            if (!innerStream.CanRead)
            {
                throw new Exception("Cannot read from the inner stream");
            }
        }

        protected override int ReadBlockSize()
        {
            int i = 0;
            int rb;
            do
            {
                // The loop ends once at least two bytes have been read and either the last byte is
                // LF or the byte before it is CR. For "1A\r\n", the last two bytes are dropped,
                // leaving "1A", which parses as 26.
                rb = m_innerStream.ReadByte();
                if (-1 == rb)
                {
                    throw new Exception("Unexpected end of stream reading chunk size");
                }

                if (i >= m_buffer.Length)
                {
                    throw new Exception("Chunk size line is too long");
                }

                m_buffer[i++] = (byte)rb;
            }
            while (i < 2 || (m_buffer[i-1] != '\n' && m_buffer[i-2] != '\r'));

            string size = Encoding.ASCII.GetString(m_buffer, 0, i-2);
            int blockSize = Int32.Parse(size, NumberStyles.HexNumber);
            // Hex parsing treats eight digits with the top bit set as negative, so "FFFFFFFF"
            // gives -1 and is rejected here.
            if (blockSize < 0)
            {
                throw new Exception("Invalid chunk size");
            }

            return blockSize;
        }
    }
}
