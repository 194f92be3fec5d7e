/*
 * Describes a posted status file by name, size and compression flag, and encodes it in a compact
 * binary layout. The layout is a one-byte name length, the ASCII name, the size as four big-endian
 * bytes, then one byte that is 1 when compressed. ReadFromStream decodes the same layout into a
 * new instance.
 */
using Brareza.DotNetLib.Threading;
using System;
using System.Text;

namespace Brareza.TaskManagement.Common.ClientTask.Data
{
    [Serializable]
    public class ClientStatusPostInfo
    {
        public string FileName
        {
            get => m_fileName;
            set => m_fileName = value;
        }

        public bool IsCompressed
        {
            get => m_isCompressed;
            set => m_isCompressed = value;
        }

        public int FileSize
        {
            get => m_fileSize;
            set => m_fileSize = value;
        }

        protected int m_fileSize;
        protected bool m_isCompressed;
        protected string m_fileName;

        public ClientStatusPostInfo()
        {
        }

        public void WriteToStream(System.IO.Stream str)
        {
            byte[] fn = Encoding.ASCII.GetBytes(m_fileName);
            // A single length byte carries the name length, so the layout has room for names of at
            // most 255 bytes.
            str.WriteByte((byte)fn.Length);
            str.Write(fn, 0, fn.Length);
            // The size is written most significant byte first; for example, 1000 becomes 00 00 03
            // E8.
            str.WriteByte((byte)((m_fileSize >> 24) & 0xff));
            str.WriteByte((byte)((m_fileSize >> 16) & 0xff));
            str.WriteByte((byte)((m_fileSize >> 8) & 0xff));
            str.WriteByte((byte)(m_fileSize & 0xff));
            str.WriteByte((byte)(m_isCompressed ? 1 : 0));
        }

        protected void OnReadFromStream(System.IO.Stream str)
        {
            // A zero length byte decodes to an empty name without reading any name bytes. A result
            // of -1 means the stream ended before the record started.
            int read = str.ReadByte();
            if (-1 == read) throw new Exception("End of stream deserializing object");
            if (read > 0)
            {
                m_fileName = ByteBufferOps4K.ReadString(str, read, Encoding.ASCII);
            }
            else
            {
                m_fileName = String.Empty;
            }
            m_fileSize = 0;
            m_fileSize += (str.ReadByte() << 24);
            m_fileSize += (str.ReadByte() << 16);
            m_fileSize += (str.ReadByte() << 8);
            m_fileSize += str.ReadByte();
            // Any flag byte other than 1 reads as not compressed.
            m_isCompressed = (1 == str.ReadByte());
        }

        public static ClientStatusPostInfo ReadFromStream(System.IO.Stream str)
        {
            ClientStatusPostInfo info = new ClientStatusPostInfo();
            info.OnReadFromStream(str);
            return info;
        }
    }
}
