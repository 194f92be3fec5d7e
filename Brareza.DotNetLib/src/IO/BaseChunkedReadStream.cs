/*
 * Read-only stream that pulls data from an inner stream in blocks whose length a subclass supplies
 * through ReadBlockSize. m_head is the byte count of the block in m_buffer and m_tail the bytes
 * already consumed. Read and ReadByte call ReadBlock to refill when the two meet. A block size of
 * 0 marks the end of data and sets m_eos, after which ReadBlock always returns 0.
 */
using System;
using System.IO;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.IO
{
	public abstract class BaseChunkedReadStream : BaseChunkedStream
	{
		protected bool m_eos;

		protected abstract int ReadBlockSize();

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public bool IsEndOfStream
		{
			get { return m_eos; }
		}

		public BaseChunkedReadStream(Stream innerStream)
			: base(innerStream)
		{
			if (!innerStream.CanRead)
				throw new Exception("Cannot read from the inner stream");
		}

		protected int ReadBlock()
		{
			m_head = m_tail = 0;

			if (m_eos)
				return 0;

			// m_buffer must hold at least this many bytes.
			m_head = ReadBlockSize();

			if (m_head != 0)
			{
				int index = 0, n;
				// Loops because the inner Read may return fewer bytes than asked; getting 0 before
				// the block is full throws.
				while (index < m_head)
				{
					n = m_innerStream.Read(m_buffer, index, m_head - index);
					if (n == 0)
						throw new Exception("Unexpected end of stream reading block");
					index += n;
				}
			}
			else
			{
				m_eos = true;
			}

			return m_head;
		}

		public override void Flush()
		{
		}

		public override void Close()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!CanRead)
				throw new InvalidOperationException("This stream cannot be read from");

			int totalRead = 0, remain, n;
			// Example: count 10 with 4-byte blocks copies 4, 4, then 2, leaving m_tail at 2. Less
			// than count is returned only once the data has ended.
			while (totalRead < count)
			{
				remain = m_head - m_tail;
				if (remain == 0)
				{
					remain = ReadBlock();
					if (remain == 0)
						break;
				}

				n = count - totalRead;
				if (n > remain)
					n = remain;

				Array.Copy(m_buffer, m_tail, buffer, offset + totalRead, n);
				m_tail += n;
				totalRead += n;
			}

			return totalRead;
		}

		public override int ReadByte()
		{
			if (!CanRead)
				throw new InvalidOperationException("This stream cannot be read from");

			if ((m_head - m_tail) == 0 && ReadBlock() == 0)
				return -1;

			return m_buffer[m_tail++];
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new Exception("This is a read stream");
		}

		public override void WriteByte(byte value)
		{
			throw new Exception("This is a read stream");
		}

		public void ReadToEndOfStream()
		{
			ByteBufferOps4K.Drain(this);
		}
	}
}
