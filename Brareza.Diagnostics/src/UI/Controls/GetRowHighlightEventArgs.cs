/*
 * Carries one row's index to event handlers, which answer through the settable properties whether
 * that row is highlighted and with which fore and back colors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brareza.Diagnostics.UI.Controls
{
	/// <summary>
	/// Summary description for GetRowHighlightEventArgs.
	/// </summary>
	public class GetRowHighlightEventArgs : EventArgs
	{
		private int				rowIndex;
		private	bool			isHighlighted;
		/// <summary>
		/// Both colors stay Color.Empty, the struct's default, until a handler assigns them.
		/// </summary>
		private	Color			highlightForeColor;
		private	Color			highlightBackColor;

		public GetRowHighlightEventArgs (int rowIndex)
		{
			this.rowIndex					= rowIndex;
		}

		/// <summary>
		/// Read-only, so handlers cannot change which row is asked about.
		/// </summary>
		public int RowIndex
		{
			get { return this.rowIndex; }
		}

		public bool IsHighlighted
		{
			get { return this.isHighlighted; }
			set { this.isHighlighted = value; }
		}

		public Color HighlightForeColor
		{
			get { return this.highlightForeColor; }
			set { this.highlightForeColor = value; }
		}

		public Color HighlightBackColor
		{
			get { return this.highlightBackColor; }
			set { this.highlightBackColor = value; }
		}

	}
}
