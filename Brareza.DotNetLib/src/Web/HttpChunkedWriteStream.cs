using System.IO;
using System.Text;

using Brareza.DotNetLib.IO;

namespace Brareza.DotNetLib.Web
{
    /// <summary>
    /// A write stream for chunked http streams.
    /// </summary>
    public class HttpChunkedWriteStream : BaseChunkedWriteStream
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpChunkedWriteStream"/> class.
        /// </summary>
        /// <param name="innerStream">The inner stream.</param>
        public HttpChunkedWriteStream(Stream innerStream)
            : base(innerStream)
        {
            // Left blank intentionally
        }

        /// <summary>
        /// Writes the block size in ASCII followed by CRLF.
        /// </summary>
        /// <param name="size">The chunk size.</param>
        protected override void WriteBlockSize(int size)
        {
            // HTTP chunk sizes are hexadecimal with no prefix, e.g. 300 bytes is written as "12C".
            string strSize = size.ToString("X");
            byte[] bytes = Encoding.ASCII.GetBytes(strSize);

            m_innerStream.Write(bytes, 0, bytes.Length);
            m_innerStream.WriteByte((byte)'\r');
            m_innerStream.WriteByte((byte)'\n');
        }
    }
}
