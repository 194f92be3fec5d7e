/*
 * Mutable record of a grid row index, a description and an optional caller-defined tag. No value
 * is checked, so negative rows and null text are accepted, and the properties are virtual so
 * subclasses can change how they are stored.
 */
using System.Windows.Forms;

namespace Brareza.Diagnostics.UI.Controls
{
	public class WindowGridBookmark
	{
		private int row;
		private string description;
		private object tag;

		/// <summary>
		/// Leaves Tag null.
		/// </summary>
		public WindowGridBookmark( int row, string description ) :
			this( row, description, null )
		{
		}

		public WindowGridBookmark( int row, string description, object tag )
		{
			this.row = row;
			this.description = description;
			this.tag = tag;
		}

		public virtual int Row
		{
			get { return this.row; }
			set { this.row = value; }
		}

		public virtual string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		public virtual object Tag
		{
			get { return this.tag; }
			set { this.tag = value; }
		}
	}
}
