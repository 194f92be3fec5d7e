using System;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// What an HTML export of the grid writes.
	/// </summary>
	[Flags]
	public enum ExportHTMLMode
	{
		/// <summary>Cell values are written as text.</summary>
		AllText = 0x01,
		/// <summary>Cell formatting goes in style attributes.</summary>
		InlineStyles = 0x02,
		/// <summary>The table is wrapped in html and body elements.</summary>
		UntypedTable = 0x04,
		IncludeBackColor = 0x08,
		IncludeForeColor = 0x10
	}
}
