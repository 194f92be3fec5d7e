using System.IO;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// Target and options of an HTML export of the grid.
	/// </summary>
	public interface IHTMLExport
	{
		ExportHTMLMode Mode { get; }

		Stream Stream { get; }
	}
}
