using System.IO;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// A log source over a block of bytes received from a feed.
	/// </summary>
	public class LogMemoryStream : LogStreamStream
	{
		public LogMemoryStream(byte[] data, long positionSeed) : base(new MemoryStream(data, false), positionSeed)
		{
		}
	}
}
