using System;
using System.IO;

namespace Brareza.NS.UI.Controls.Utilities
{
	/// <summary>
	/// Helper class for ReflectionUtils
	/// </summary>
	class XmlStream : MemoryStream
	{
		byte[] m_arrBuffer = null;
		/// <summary>
		/// The base MemoryStream and m_arrBuffer both receive every write; Read uses only
		/// m_arrBuffer.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			base.Write (buffer, offset, count);
			int nOldLen=0;
			if(m_arrBuffer == null)
			{
				nOldLen = 0;
				m_arrBuffer = new byte[count];

			}
			else
			{
				nOldLen = m_arrBuffer.Length;
				byte[] arrOldBuffer = new byte[nOldLen];
				m_arrBuffer.CopyTo(arrOldBuffer, 0);
				m_arrBuffer = new byte[count+nOldLen];
				arrOldBuffer.CopyTo(m_arrBuffer, 0);
			}
			Array.Copy(buffer, offset, m_arrBuffer, nOldLen, count);
		}

		long m_lPosition = 0;
		/// <summary>
		/// Reads ignore the base position and use m_lPosition, so one call from position 0 copies
		/// at most count bytes. Throws NullReferenceException if nothing was written.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int nValue = 0;
			if(m_lPosition < m_arrBuffer.Length)
			{
				nValue = (int)Math.Min(count, m_arrBuffer.Length - m_lPosition);
				Array.Copy(m_arrBuffer, (int)m_lPosition, buffer, offset, nValue);
				m_lPosition += nValue;
			}
			return nValue;
		}
	}
}
