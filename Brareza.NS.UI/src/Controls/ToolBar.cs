using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

using Brareza.NS.Presentation;
using Brareza.NS.Exceptions;



namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Toolbar.
	/// This class uses composition.  It is composed of a table (myTable)
	/// and uses the first row (myRow) that is inside that table.
	/// </summary>
	[DefaultProperty("Buttons"), ToolboxData("<{0}:ToolBar runat=server></{0}:ToolBar>")]
	public class ToolBar : WebControl, INamingContainer, IToolBar
	{
		/// <summary>
		/// Each button sits alone in its own cell of myRow, so cell index and button index are the
		/// same.
		/// </summary>
		private Table myTable;
		private TableRow myRow;
		private Panel myLeftPanel;

		private bool m_addBackground;

		/// <summary>
		/// Toggles showing the background of the ToolBar control.
		/// Use in cases where the toolbar itself does not need to show the background.
		/// </summary>
		public bool AddBackground
		{
			get
			{
				return m_addBackground;
			}
			set
			{
				m_addBackground = value;
			}
		}

		public Panel LeftPanel
		{
			get
			{
				EnsureChildControls();
				return myLeftPanel;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The optional div wraps the whole control, including the table tag base.Render
			// writes.
			if (RenderOwnDiv)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "frameToolBar");
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
			}
			base.Render(writer);
			if (RenderOwnDiv)
			{
				writer.RenderEndTag();
			}

		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls ();

			this.myLeftPanel = new Panel();
			this.myLeftPanel.ID = "LeftPanel";

			myTable = new Table();
			myTable.CellSpacing = 3;
			myTable.CellPadding = 0;
			
			myRow = new TableRow();
			myTable.Rows.Add( myRow );

			this.Controls.Add( myTable );
			// Set here as well so a later EnsureChildControls call cannot build a second table.
			ChildControlsCreated = true;
 		}

		/// <summary>
		/// Touching Controls builds the table first, so callers always see myTable as the first
		/// child.
		/// </summary>
		public override ControlCollection Controls
		{
			get
			{
				EnsureChildControls ();
				return base.Controls;
			}
		}



		private bool renderOwnDiv;

		/// <summary>
		/// If true we render an enclosing div element.
		/// This is false by default.
		/// </summary>
		public bool RenderOwnDiv
		{
			get {
				return renderOwnDiv;
			}
			set {
				renderOwnDiv = value;
			}
		}

		/// <summary>
		/// A page below full browser support never shows the toolbar, whatever Visible was
		/// set to earlier.
		/// </summary>
		protected override void OnLoad( EventArgs e )
		{
			//toggle this control's visibility depending on the browser level of this page
			this.Visible = ( BrowserSupport.GetLevel(this.Page.Request.Browser) == BrowserSupportLevel.Full );
			base.OnLoad( e );
		}


		#region IToolBar Members

		public ToolBarButton this[int index]
		{
			get
			{
				EnsureChildControls();
				// Throws if the cell at index is empty or holds something other than a
				// ToolBarButton.
				return (ToolBarButton)myRow.Cells[index].Controls[0];
			}
		}

		public int Count
		{
			get
			{
				EnsureChildControls();
				return myRow.Cells.Count;
			}
		}


		/// <summary>
		/// ITool Bar claims that you can add any control to the toolbar.
		/// We only allow buttons to be added.
		/// </summary>
		/// <param name="item">must be a ToolBarButton, otherwise exception!</param>
		public void Add( Brareza.NS.Presentation.IToolBarButton item )
		{
			EnsureChildControls();
			// Count is the number of cells, so this appends after the last button.
			AddAt( Count, item );
		}


		/// <summary>
		/// Inserts an item before the item currently in that position.
		/// </summary>
		public void AddAt(int index, IToolBarButton item)
		{
			ToolBarButton button = item as ToolBarButton;
			if( button == null )
			{
				throw new BrireRenException("Only toolBarButtons can be added to a ToolBar. Item is a " + item.ToString());
			}

			EnsureChildControls();
			TableCell newCell = new TableCell();

			// Index may equal Count to append; anything beyond that throws.
			myRow.Cells.AddAt(index , newCell);
			
			newCell.Controls.Add( button );
		}


		public void Remove( Brareza.NS.UI.Controls.ToolBarButton item )
		{

			EnsureChildControls();
			int index = IndexOf( item );
			// If the button is not in this toolbar, IndexOf returns -1 and RemoveAt throws.
			RemoveAt( index );
		}

		public void RemoveAt( int index )
		{
			EnsureChildControls();			
			myRow.Cells.RemoveAt( index );
		}

		public int IndexOf (ToolBarButton item)
		{
			EnsureChildControls();
			// A button with no parent cannot be in any cell, so no search is needed.
			if (item.Parent == null)
			{
				return -1;
				//if it has no parent, it certainly isn't in my Cells collect.
			}
			// Throws an InvalidCastException if the button's parent is anything other than a
			// TableCell.
			TableCell parentCell = (TableCell) item.Parent;
			
			for( int i = 0; i < myRow.Cells.Count; i++)
			{
				TableCell buttonCell = myRow.Cells[i];
				if (buttonCell != null && buttonCell.Controls.Contains(item))
				{
					return i;
				}
			}
			return -1;
			
		}

		/// <summary>
		/// Gets a nice array of button objects in this toolbar.
		/// </summary>
		public ToolBarButtonCollection Buttons
		{
			get
			{
				ToolBarButtonCollection buttons = new ToolBarButtonCollection();

				// EnsureChildControls here, so this works even before the child controls
				// exist.
				EnsureChildControls();
				for( int i = 0 ; i < myRow.Cells.Count; i++)
				{
					TableCell buttonCell = myRow.Cells[i];
					if (buttonCell != null)
					{
						buttons.Add ( (ToolBarButton) buttonCell.Controls[0] );
					}
				}
				return buttons;
			}
		}


		public void Clear()
		{
			EnsureChildControls();
			myRow.Cells.Clear();

		}
		#endregion


		protected override void RenderChildren(HtmlTextWriter writer)
		{
			EnsureChildControls();

			// A cell follows its button's Visible value, so a hidden button leaves no empty padded
			// cell behind.
			foreach (TableCell cell in myRow.Cells)
			{
				if(cell.Controls.Count > 0)
				{
					cell.Visible = cell.Controls[0].Visible;
				}
			}
			
			// With a background, the left panel takes the wide left cell and the buttons are
			// right-aligned in a narrow cell.
			if( AddBackground == true )
			{
				writer.Write("<table border='0' cellpadding='0' cellspacing='0' width='100%'><tr valign='bottom'><td width='99%'>");
				this.myLeftPanel.RenderControl(writer);
				writer.Write("&nbsp;</td><td  align='right' width='1%' class='frameToolbar'> ");
			}
			else
			{
				this.myLeftPanel.RenderControl(writer);
			}
      
			base.RenderChildren (writer);
			

			if( AddBackground == true )
			{
				writer.Write("</td></tr></table>");
			}

		}
	}
}
