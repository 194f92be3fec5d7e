using System.IO;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// An HTML export of the grid into a stream.
	/// </summary>
	public class HTMLExport : IHTMLExport
	{
		private readonly ExportHTMLMode mode;
		private readonly string tempPath;
		private readonly string imageFullPath;
		private readonly Stream stream;

		public HTMLExport(ExportHTMLMode mode, string tempPath, string imageFullPath, Stream stream)
		{
			this.mode = mode;
			this.tempPath = tempPath;
			this.imageFullPath = imageFullPath;
			this.stream = stream;
		}

		public ExportHTMLMode Mode
		{
			get { return this.mode; }
		}

		/// <summary>Folder for files the export writes beside the HTML.</summary>
		public string TempPath
		{
			get { return this.tempPath; }
		}

		/// <summary>Path by which the HTML refers to those files.</summary>
		public string ImageFullPath
		{
			get { return this.imageFullPath; }
		}

		public Stream Stream
		{
			get { return this.stream; }
		}
	}
}
