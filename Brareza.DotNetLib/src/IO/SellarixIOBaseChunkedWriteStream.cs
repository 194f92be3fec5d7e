/*
 * Buffers bytes written to a non-seekable wrapper stream and sends them on to an inner stream as
 * blocks. Each block is preceded by a size that a derived class encodes through WriteBlockSize.
 * Write and WriteByte fill a 4096-byte buffer and emit it as a block when more data arrives after
 * it is full. Flush emits any partial block, and Close emits the partial block, then a zero-length
 * block that marks the end of the data, then flushes the inner stream. Writes after Close throw,
 * and Dispose(true) goes through Close.
 */
using System;

using System.IO;

namespace Brareza.DotNetLib.IO
{
    public abstract class BaseChunkedStream : Stream
    {
        protected Stream m_innerStream;

        /// <summary>
        /// Number of bytes currently held in m_buffer, which is also the index where the next byte
        /// goes; it stays between 0 and m_buffer.Length.
        /// </summary>
        protected int m_head;

        protected int m_tail;

        /// <summary>
        /// Sets the block capacity: one block carries at most 4096 data bytes.
        /// </summary>
        protected byte[] m_buffer = new byte[4096];

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override long Length
        {
            get
            {
                return m_innerStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                // Reports the inner stream's position, which counts size prefixes and leaves out
                // bytes still waiting in m_buffer.
                return m_innerStream.Position;
            }
            set
            {
                throw new Exception("Cannot set position on a chunked stream");
            }
        }

        public BaseChunkedStream(Stream innerStream)
        {
            m_innerStream = innerStream;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new Exception("Unable to seek on chunked stream");
        }

        public override void SetLength(long value)
        {
            throw new Exception("Cannot set length on a chunked stream");
        }
    }


    /// <summary>
    /// Prefaces blocks of data with their length.
    /// </summary>
    public abstract class BaseChunkedWriteStream : BaseChunkedStream
    {
        protected bool m_closed;

        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public BaseChunkedWriteStream(Stream innerStream)
            : base(innerStream)
        {
            if (!innerStream.CanWrite)
            {
                throw new Exception("Cannot write to the inner stream");
            }
        }

        /// <summary>
        /// Writes the size prefix to m_innerStream in the derived class's encoding; it receives 0
        /// for the termination block.
        /// </summary>
        protected abstract void WriteBlockSize(Int32 size);

        /// <summary>
        /// Writes the prefix and then m_head bytes, then empties the buffer; with m_head at 0 only
        /// the prefix goes out, which is how Close writes the terminator.
        /// </summary>
        protected void WriteBlock()
        {
            WriteBlockSize(m_head);

            if (m_head != 0)
            {
                m_innerStream.Write(m_buffer, 0, m_head);
            }

            m_head = 0;
        }

        public override void Flush()
        {
            // Skipping an empty buffer keeps Flush from writing a zero-size block, which would
            // read as the end of the data.
            if (m_head != 0)
            {
                WriteBlock();
            }

            m_innerStream.Flush();
        }

        public override void Close()
        {
            // The flag makes a second Close, or a Dispose after Close, write no second terminator.
            if (!m_closed)
            {
                if (m_head != 0)
                {
                    WriteBlock();
                }

                WriteBlock(); // Termination block

                m_innerStream.Flush();

                m_closed = true;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new Exception("This is not a read stream");
        }

        public override int ReadByte()
        {
            throw new Exception("This is not a read stream");
        }

        public override void Write(
            byte[] buffer,
            int    offset,
            int    count)
        {
            if (m_closed)
            {
                throw new Exception("Cannot write, this stream has already been closed");
            }

            var n = 0;

            while(n < count)
            {
                // Free room left in the buffer. Example: with m_head at 4000 and count at 200, 96
                // bytes are copied first; the next pass finds size 0, emits a 4096-byte block and
                // copies the remaining 104.
                var size = m_buffer.Length - m_head;

                if (size == 0)
                {
                    WriteBlock();

                    size = m_buffer.Length;
                }

                var k = (count-n);

                if (k > size)
                {
                    k = size;
                }

                Array.Copy(buffer, offset + n, m_buffer, m_head, k);

                n += k;

                m_head += k;
            }
        }

        public override void WriteByte(byte value)
        {
            if (m_closed)
            {
                throw new Exception("Cannot write, this stream has already been closed");
            }

            // A full buffer is emitted only when the next byte arrives, not at the moment it
            // fills.
            if (m_head >= m_buffer.Length)
            {
                WriteBlock();
            }

            m_buffer[m_head++] = value;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Close runs only on explicit disposal, and base.Dispose still runs if writing the
                // final blocks throws.
                if (disposing)
                {
                    Close();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
