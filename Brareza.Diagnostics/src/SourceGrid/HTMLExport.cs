using System.IO;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// An HTML export of the grid into a stream.
	/// </summary>
	public class HTMLExport : IHTMLExport
	{
		private readonly ExportHTMLMode mode;
		private readonly Stream stream;

		public HTMLExport(ExportHTMLMode mode, string tempPath, string imageFullPath, Stream stream)
		{
			this.mode = mode;
			this.stream = stream;
		}

		public ExportHTMLMode Mode
		{
			get { return this.mode; }
		}

		public Stream Stream
		{
			get { return this.stream; }
		}
	}
}
