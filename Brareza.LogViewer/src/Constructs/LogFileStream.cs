using System.IO;
using System.Text;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// A log file opened for reading and appending; the year comes from its last write time.
	/// </summary>
	public class LogFileStream : LogStreamStream
	{
		public readonly string FileName;

		public LogFileStream(string fileName, long positionSeed)
			: base(new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete), positionSeed,
				File.GetLastWriteTimeUtc(fileName).Year)
		{
			FileName = fileName;
		}

		/// <summary>
		/// Appends text at the end of the file.
		/// </summary>
		public void Write(string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			Stream.Seek(0, SeekOrigin.End);
			Stream.Write(data, 0, data.Length);
			Stream.Flush();
		}
	}
}
