/*
 * Pager for a grid that implements IPagingGrid: it hides the grid's own pager and offers first,
 * back, next and last buttons plus a page list and a rows-per-page list. Dropdown choices travel
 * through hidden inputs that client onchange code fills. On postback they are applied in OnLoad
 * or, with DelayDropdownBinding set, in the change event of a hidden checkbox that a startup
 * script flips on every page. OnPreRender empties the hidden inputs again, so each choice is
 * applied once. DataSource must be set before PreRender, since script registration and every
 * handler read the stored grid.
 */
namespace Brareza.NS.UI.Controls
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Resources;
	using Brareza.NS.Utilities;
	using System.Runtime.InteropServices;

	/// <summary>
	///	Summary description for PagingCtrl.
	/// </summary>
	[ToolboxData("<{0}:PagingCtrl runat=server></{0}:PagingCtrl>"), 
		DefaultProperty("DataSource"),
		Guid("b47b5a83-68e3-496e-ab28-38081ce2b8b0")]
	public class PagingCtrl : WebControl, INamingContainer
	{
		#region Controls and Fields
		/// <summary>
		/// Counter labels start at "0" and nothing in this class changes their server text; their
		/// client IDs are passed to the client script block.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblRowStart;
		protected System.Web.UI.WebControls.Label lblRowEnd;
		protected System.Web.UI.WebControls.Label lblRowTotal;
		protected System.Web.UI.WebControls.Label lblPageCurrent;
		protected System.Web.UI.WebControls.Label lblPageTotal;
		protected System.Web.UI.WebControls.Label lblGoToPage;
		protected System.Web.UI.WebControls.DropDownList pageList;
		/// <summary>
		/// Receives the zero-based page index copied from pageList by its onchange script; empty
		/// means there is no page choice to apply.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenPageSelect;
		protected System.Web.UI.WebControls.DropDownList recordsPerPageList;
		/// <summary>
		/// Receives the rows-per-page value copied from recordsPerPageList; the handler reads this
		/// field, not the dropdown.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenRowPerPageSelect;
		/// <summary>
		/// Never shown. A startup script flips its checked state on every page, so each postback
		/// sends a state that differs from the saved one and CheckedChanged fires, after Load.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox alwaysChanges;
		protected System.Web.UI.WebControls.Button nextButton;
		protected System.Web.UI.WebControls.Button backButton;
		protected System.Web.UI.WebControls.Button btnFirst;
		protected System.Web.UI.WebControls.Button btnLast;

		// Resource Manager
		protected ResourceManager resourceManager;

		/// <summary>
		/// Set only through DataSource; handlers, PreRender scripts and UpdatePageCount use it
		/// without a null check.
		/// </summary>
		private IPagingGrid			dataGrid;
		#endregion Controls and Fields
		//---------------------------------------------------------------------
		#region Construction
		public PagingCtrl() : base()
		{
			// Children are built in the constructor, so the fields exist before OnInit wires their
			// events or any property touches them.
			resourceManager = new BrarezaResourceManager( typeof(PagingCtrl) );
			CreateControls();
		}
		#endregion
		//---------------------------------------------------------------------
		#region Events
		public event EventHandler OnNextClick;
		/// <summary>
		/// Each of these is raised after the grid has already been moved or resized.
		/// </summary>
		public event EventHandler OnBackClick;
		public event EventHandler OnFirstClick;
		public event EventHandler OnLastClick;
		public event EventHandler OnPageListSelectedIndexChanged;
		public event EventHandler OnRecordsPerPageListSelectedIndexChanged;
		#endregion Events
		//---------------------------------------------------------------------
		#region Properties
		private string DataGridId
		{
			get { return (string)ViewState[UniqueID + "DataGridId"]; }
			set { ViewState[UniqueID + "DataGridId"] = value; }
		}
		public string DropDownClientID
		{
			// Exposes the rows-per-page list's client ID for script outside this control.
			get{ return recordsPerPageList.ClientID; }
		}
		public bool DelayDropdownBinding
		{
			get
			{
				// An unset value means false, so posted dropdown choices are applied in OnLoad.
				object o = ViewState["DelayDropdownEvents"];

				if( o != null )
					return ( bool ) o;
				else
					return false;
			}
			set
			{
				ViewState["DelayDropdownEvents"] = value;
			}
		}

		///<summary>Page size as set from current selection.</summary>
		[Bindable(false)]
		public int PageSize
		{
			get
			{ 
				// With nothing selected the first item becomes selected, so reading PageSize can
				// change the selection.
				if( recordsPerPageList.SelectedIndex == -1 )
					recordsPerPageList.SelectedIndex = 0;
				// Item values are the numeric strings from the pageCountValues_nonlocalized
				// resource.
				return Convert.ToInt32( recordsPerPageList.Items[recordsPerPageList.SelectedIndex].Value );
			}
			set
			{
				// Selects the first item whose value equals the given size; with no match the
				// selection is left as it was.
				for(int x = 0; x < recordsPerPageList.Items.Count; x++)
				{
					if(value == Convert.ToInt32(recordsPerPageList.Items[x].Value))
					{
						recordsPerPageList.SelectedIndex = x;
						break;
					}
				}
				// The handler reads hiddenRowPerPageSelect, not the dropdown, so this call resizes
				// the grid only when a posted rows-per-page value is still in that field.
				recordsPerPageList_SelectedIndexChanged(null, null);
			}
		}

		[Bindable(true), Category("Behaviour"), DefaultValue("")]
		public IPagingGrid DataSource
		{
			set
			{
				// A null assignment is ignored and keeps any grid already attached.
				if (value != null)
				{
					dataGrid = value;
					// Subscribing to DataBinding refills both dropdowns each time the grid is
					// bound.
					value.DataBinding += new EventHandler(OnDataGridBound);
					value.HidePager = true;
					FillDropdowns(value);
					SelectDropdowns(value);
				}
			}
		}
		#endregion Properties
		//---------------------------------------------------------------------
		#region Methods
		public string GetClientUpdatePagingScript(string totalRowsScript, string rowsPerPageScript, string currentPageScript)
		{
			// Arguments go in as raw script text, so callers pass script expressions; for ClientID
			// "p1" with "10", "25", "0" the result is "p1_UpdatePaging(10, 25, 0);".
			return string.Format("{0}_UpdatePaging({1}, {2}, {3});", ClientID, totalRowsScript, rowsPerPageScript, currentPageScript);
		}
		
		protected void OnDataGridBound(object o, EventArgs e)
		{
			// The sender is cast to IPagingGrid, so the grid must raise DataBinding with itself as
			// sender.
			IPagingGrid grid = (IPagingGrid)o;
			FillDropdowns(grid);
			SelectDropdowns(grid);
		}

		// Methods ---------------------------------------------------------------------
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad( e );
			// Without delay, a choice posted in a hidden field is applied during Load; with delay,
			// alwaysChanges_CheckedChanged applies it later.
			if( !DelayDropdownBinding )
			{
				// make sure that they are still set to the same value.
				if( !hiddenPageSelect.Value.Equals( String.Empty ) )
					pageList_SelectedIndexChanged(
						pageList,
						System.EventArgs.Empty
						);
				if( !hiddenRowPerPageSelect.Value.Equals( String.Empty ) )
					recordsPerPageList_SelectedIndexChanged(
						recordsPerPageList, 
						System.EventArgs.Empty
						);
			}
		}

		// Init
		///<summary>Fill all dropdowns that require values to be bound.</summary>
		protected void FillDropdowns(IPagingGrid dataGrid)
		{
			// Display texts and values are two '|'-separated resource lists read in parallel by
			// index, so the values list needs at least as many entries as the texts list.
			string[] items = resourceManager.GetString( "pageCountStrings" ).Split( '|' );
			string[] values = resourceManager.GetString( "pageCountValues_nonlocalized" ).Split( '|' );
			recordsPerPageList.Items.Clear();

			ListItem li;
			for(int x = 0; x < items.Length; x++)
			{
				li = new ListItem( items[x], values[x] );
				recordsPerPageList.Items.Add(li);
			}
			
			// Page count rounds up: 25 rows at 10 per page gives 2 + 1 = 3 pages, listed as texts
			// 1 to 3 with values 0 to 2; 0 rows gives an empty list, and a page size of 0 would
			// divide by zero.
			int count = dataGrid.RowCount / dataGrid.PageSize + ( dataGrid.RowCount % dataGrid.PageSize == 0 ? 0 : 1 );
			pageList.Items.Clear();
			ListItem item;
			for(int x = 1; x <= count; x++)
			{
				item = new ListItem( x.ToString(), ( x - 1 ).ToString() );
				pageList.Items.Add(item);
			}
		}
		///<summary>Selects the correct items in the dropdowns.</summary>
		protected void SelectDropdowns(IPagingGrid dataGrid)
		{}

		// Create controls -------------------------------------------------------------
		private void CreateControls()
		{
			// Label Row Start
			lblRowStart = new Label();
			Controls.Add(lblRowStart);
			lblRowStart.ID = "lblRowStart";
			lblRowStart.CssClass = "txtSmall";
			lblRowStart.Text = "0";
			// Label Row End
			lblRowEnd = new Label();
			Controls.Add(lblRowEnd);
			lblRowEnd.ID = "lblRowEnd";
			lblRowEnd.CssClass = "txtSmall";
			lblRowEnd.Text = "0";
			// Label Row Total
			lblRowTotal = new Label();
			Controls.Add(lblRowTotal);
			lblRowTotal.ID = "lblRowTotal";
			lblRowTotal.CssClass = "txtSmall";
			lblRowTotal.Text = "0";
			// Label Current Page
			lblPageCurrent = new Label();
			Controls.Add(lblPageCurrent);
			lblPageCurrent.ID = "lblPageCurrent";
			lblPageCurrent.CssClass = "txtSmall";
			lblPageCurrent.Text = "0";
			// Label Page Total
			lblPageTotal = new Label();
			Controls.Add(lblPageTotal);
			lblPageTotal.ID = "lblPageTotal";
			lblPageTotal.CssClass = "txtSmall";
			lblPageTotal.Text = "0";
			// Label Go to Page
			lblGoToPage = new Label();
			// Unlike the other children, this label is not added to Controls; Render writes it out
			// directly.
			lblGoToPage.ID = "gotopage";
			lblGoToPage.CssClass = "txtSmall";
			lblGoToPage.Text = resourceManager.GetString( "Go to page" );
			// Button First
			btnFirst = new Button();
			Controls.Add(btnFirst);
			btnFirst.ID = "btnFirst";
			btnFirst.CssClass = "txtSmall";
			// First and last use fixed glyphs rather than resource strings.
			btnFirst.Text = "|<";
			// Button Back
			backButton = new Button();
			Controls.Add(backButton);
			backButton.ID = "back";
			backButton.CssClass = "txtSmall";
			backButton.Text = resourceManager.GetString( "Back" );
			// Button Next
			nextButton = new Button();
			Controls.Add(nextButton);
			nextButton.ID = "next";
			nextButton.CssClass = "txtSmall";
			nextButton.Text = resourceManager.GetString( "Next" );
			// Button Last
			btnLast = new Button();
			Controls.Add(btnLast);
			btnLast.ID = "btnLast";
			btnLast.CssClass = "txtSmall";
			btnLast.Text = ">|";
			// List Page
			pageList = new DropDownList();
			Controls.Add(pageList);
			pageList.ID = "pageList";
			pageList.CssClass = "txtSmall";
			// The custom onchange set in OnPreRender runs before the postback call that
			// AutoPostBack adds, so the hidden input already holds the choice when the form posts.
			pageList.AutoPostBack = true;
			// List Records Per Page
			recordsPerPageList = new DropDownList();
			Controls.Add(recordsPerPageList);
			recordsPerPageList.ID = "recordsPerPageList";
			recordsPerPageList.CssClass = "txtSmall";
			recordsPerPageList.AutoPostBack = true;

			hiddenPageSelect = new HtmlInputHidden();
			Controls.Add(hiddenPageSelect);
			hiddenPageSelect.ID = "hiddenPageSelect";

			hiddenRowPerPageSelect = new HtmlInputHidden();
			Controls.Add(hiddenRowPerPageSelect);
			hiddenRowPerPageSelect.ID = "hiddenRowPerPageSelect";

			this.alwaysChanges = new CheckBox();
			Controls.Add(this.alwaysChanges);
			alwaysChanges.ID = "alwaysChanges";
			// Hidden only by style, so it still renders as an input and its state is posted.
			alwaysChanges.Style.Add("VISIBILITY", "hidden");
			alwaysChanges.Style.Add("DISPLAY", "none");
		}
		
		/// <summary>
		/// The template takes this control's ClientID as {0}, then the client IDs of the labels,
		/// lists and buttons as {1} to {12}, in the order listed.
		/// </summary>
		private void RegisterClientScriptBlock()
		{
			// register the javascript functions
			string scriptBlock =
				string.Format(
					resourceManager.GetString("ClientScriptBlock_nonlocalized"),
					ClientID,
				// data
					lblRowTotal.ClientID,
					pageList.ClientID,
					recordsPerPageList.ClientID,
					nextButton.ClientID,
					backButton.ClientID,
					lblGoToPage.ClientID,
					btnFirst.ClientID,
					btnLast.ClientID,
					lblPageCurrent.ClientID,
					lblPageTotal.ClientID,
					lblRowStart.ClientID,
					lblRowEnd.ClientID
					);

			// Keying by ClientID keeps the blocks of several pagers on one page apart.
			Page.ClientScript.RegisterClientScriptBlock( typeof(PagingCtrl), ClientID + "ClientScriptBlock", scriptBlock );
		}

		/// <summary>
		/// Placeholder {1} gets the total rows, {2} the rows per page with -1 replaced by the total
		/// (40 rows at -1 gives 40), and {3} the current page index.
		/// </summary>
		private void RegisterStartUpScriptBlock()
		{
			// register the javascript functions
			string startUpBlock = string.Format(
				resourceManager.GetString("StartUpScriptBlock_nonlocalized"),
				this.ClientID,
				dataGrid.RowCount,
				dataGrid.PageSize == -1 ? dataGrid.RowCount : dataGrid.PageSize,
				dataGrid.CurrentPageIndex
				);
			Page.ClientScript.RegisterStartupScript( typeof(PagingCtrl), ClientID + "StartUpScriptBlock", startUpBlock );
		}
		#endregion
		//---------------------------------------------------------------------
		#region Rendering
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			// load the scripts
			RegisterClientScriptBlock();
			// Both registrations read dataGrid, so DataSource must have been set by now.
			RegisterStartUpScriptBlock();

			// clear out the record holding
			hiddenRowPerPageSelect.Value = String.Empty;
			hiddenPageSelect.Value = String.Empty;

			// assign client-side events
			recordsPerPageList.Attributes[ "onchange" ] = string.Format(
				"javascript: {0}.value = {1}.value;",
				this.hiddenRowPerPageSelect.ClientID,
				this.recordsPerPageList.ClientID
				);
			// Each dropdown's onchange copies its selected value into the matching hidden input,
			// which is what the server handlers read.
			pageList.Attributes[ "onchange" ] = string.Format(
				"javascript: {0}.value = {1}.value;",
				this.hiddenPageSelect.ClientID,
				this.pageList.ClientID
				);
			// Flipping the checkbox on every page load makes CheckedChanged fire on the next
			// postback; the key uses UniqueID so each pager registers its own copy.
			string alwaysScript = string.Format(@"
				<script language='javascript'>
					alwaysChecked = document.getElementById('{0}');
					alwaysChecked.checked = !alwaysChecked.checked;
				</script>",
			this.alwaysChanges.ClientID);

			Page.ClientScript.RegisterStartupScript(typeof(PagingCtrl), "alwayschanges" + this.UniqueID, alwaysScript);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The hidden inputs and checkbox are written inside the wrapper div so they post with
			// the form; the rest is a fixed table with resource strings for captions.
			writer.Write("<div id='{0}'>", this.ClientID);
			this.hiddenRowPerPageSelect.RenderControl(writer);
			this.hiddenPageSelect.RenderControl(writer);
			this.alwaysChanges.RenderControl(writer);

			// Main table
			writer.Write(
				"	<table class='txtSmall' width='100%' border='0' cellpadding='0' cellspacing='0' ID='Table1'>\r\n" +
				"								<tr valign='bottom'> ");

			#region Row and Page Counter
			// cell
			writer.Write(
				"			<td> " );
			// Row and Page Counter -------------------------------
			writer.Write(
				"				<table class='txtSmall' border='0' cellpadding='0' cellspacing='0' ID='Table2'> \r\n" +
				"											<tr> \r\n" +
				"												<td nowrap> {0}",
				resourceManager.GetString( "Rows" ) );
			writer.Write(
				"						</td>" );
			writer.Write(
				"						<td nowrap><b>" );
			this.lblRowStart.RenderControl(writer);
			writer.Write("&nbsp;{0}&nbsp;",
				resourceManager.GetString( "to" )
				);
			this.lblRowEnd.RenderControl(writer);
			writer.Write("&nbsp;{0}&nbsp;",
				resourceManager.GetString( "of" )
				);
			this.lblRowTotal.RenderControl(writer);
			writer.Write(
				"</b>" +
				"						</td>\r\n" +
				"											</tr>");
			writer.Write(
				"					<tr>\r\n" +
				"												<td nowrap> {0} &nbsp;",
				resourceManager.GetString( "Page" )
				);
			writer.Write(
				"						</td>" );
			writer.Write(
				"						<td nowrap><b>" );
			this.lblPageCurrent.RenderControl(writer);
			writer.Write(
				"       &nbsp;{0}&nbsp;",
				resourceManager.GetString( "of" )
				);
			this.lblPageTotal.RenderControl(writer);
			writer.Write(
				"</b>" +
				"						</td> \r\n" +
				"											</tr> \r\n" +
				"										</table>"
				);
			// end cell
			writer.Write(
				"			</td>" );

			#endregion
			#region Rows/ Page
			// Rows per pages cell
			writer.Write("<td><img src='/brareza/images/s.gif' height='1' width='20'></td>");
			writer.Write(
				"			<td valign='bottom' align='center' nowrap>" );
			writer.Write(resourceManager.GetString("Rows per page"));
			this.recordsPerPageList.RenderControl(writer);
			writer.Write(
				"			</td>\r\n" +
				"									<!--  Center cell for padding -->\r\n" +
				"									<td></td>\r\n" +
				"									<td nowrap valign='bottom' align='center'>");
			this.lblGoToPage.RenderControl(writer);
			this.pageList.RenderControl(writer);
			
			#endregion
			#region Buttons
			// spacing
			writer.Write("			</td><td><img src='/brareza/images/s.gif' height='1' width='20'></td>\r\n");
			
			// Button cell
			writer.Write(
				"									<td valign='bottom' align='right' nowrap>" );
			this.btnFirst.RenderControl(writer);
			writer.Write(
				"				&nbsp;" );
			this.backButton.RenderControl(writer);
			writer.Write(
				"				&nbsp;" );
			this.nextButton.RenderControl(writer);
			writer.Write(
				"				&nbsp;" );
			this.btnLast.RenderControl(writer);
			writer.Write(
				"			</td>" );
			#endregion
			
			writer.Write(
				"		</tr>\r\n" +
				"							</table> " );
			writer.Write(
				"</div>" );
		}
		#endregion
		//---------------------------------------------------------------------
		#region Server Events
		private void pageList_SelectedIndexChanged(object o, EventArgs e)
		{
			if(hiddenPageSelect.Value.Equals(String.Empty))
				return;
			// The grid selection is cleared before the page change; the hidden value is a
			// zero-based page index taken from pageList's item values.
			dataGrid.SelectedIndex = -1;
			dataGrid.ChangePage( Convert.ToInt32( hiddenPageSelect.Value ) );
			if(OnPageListSelectedIndexChanged != null)
				OnPageListSelectedIndexChanged(this, System.EventArgs.Empty);
		}

		private void recordsPerPageList_SelectedIndexChanged(object o, EventArgs e)
		{
			if( hiddenRowPerPageSelect.Value.Equals( String.Empty ) )
				return;

			// firstRow is the absolute index of the selected row, or of the current page's first
			// row. Example: 10 per page, page 2, selected row 3 gives 20 + 3 = 23.
			int firstRow = dataGrid.PageSize * dataGrid.CurrentPageIndex + ( dataGrid.SelectedIndex != -1 ? dataGrid.SelectedIndex : 0 );
			int newPageSize = Convert.ToInt32( hiddenRowPerPageSelect.Value );
			int selectedIndex = dataGrid.SelectedIndex;

			int newSelectedIndex;
			if (newPageSize != -1)
			{
				// With a new size of 25 the selection becomes 23 % 25 = 23 on page 23 / 25 = 0, so
				// the same row stays in view.
				newSelectedIndex = firstRow % newPageSize;
				dataGrid.PageSize = newPageSize;
				dataGrid.ChangePage( firstRow / dataGrid.PageSize );
				this.UpdatePageCount();
			}
			else
			{
				// A value of -1 puts all rows on one page: the page size becomes the row count, at
				// least 1 so the page-count division never sees zero, and the selection keeps the
				// absolute row index.
				newSelectedIndex = firstRow;

				dataGrid.PageSize = Math.Max( 1, dataGrid.RowCount );
				dataGrid.ChangePage( 0 );
				this.UpdatePageCount();
			}
			// A selection is restored only if one existed before the change.
			if (selectedIndex != -1)
				dataGrid.SelectedIndex = newSelectedIndex;
			
			// save out new page size
			UserSettings.SaveSettings( "PagingRowsVisible", hiddenRowPerPageSelect.Value );

			// Raised after the grid has been resized and the posted value saved under
			// PagingRowsVisible.
			if(OnRecordsPerPageListSelectedIndexChanged != null)
				OnRecordsPerPageListSelectedIndexChanged(this, System.EventArgs.Empty);
		}


		protected void UpdatePageCount()
		{
			// Same rounding-up count as FillDropdowns; after a size change it rebuilds the page
			// list with zero-based item values.
			int count = dataGrid.RowCount / dataGrid.PageSize + ( dataGrid.RowCount % dataGrid.PageSize == 0 ? 0 : 1 );
			pageList.Items.Clear();
			ListItem item;
			for(int x = 1; x <= count; x++)
			{
				item = new ListItem( x.ToString(), ( x - 1 ).ToString() );
				pageList.Items.Add(item);
			}
		}

		private void NextButton_Click(object o, EventArgs e)
		{
			this.dataGrid.ChangePage( this.dataGrid.CurrentPageIndex + 1 );

			if(OnNextClick != null)
				OnNextClick(this, System.EventArgs.Empty);
		}

		private void BackButton_Click(object o, EventArgs e)
		{
			this.dataGrid.ChangePage( this.dataGrid.CurrentPageIndex - 1 );
			// Item i of pageList has value i, so the page index doubles as the list position.
			this.pageList.SelectedIndex = this.dataGrid.CurrentPageIndex;
			if(OnBackClick != null)
				OnBackClick(this, System.EventArgs.Empty);
		}

		private void BtnLast_Click(object sender, EventArgs e)
		{
			// The last page's index is the grid's PageCount minus one.
			dataGrid.ChangePage( dataGrid.PageCount - 1 );

			if(OnLastClick != null)
				OnLastClick(this, System.EventArgs.Empty);
		}

		private void BtnFirst_Click(object sender, EventArgs e)
		{
			dataGrid.ChangePage( 0 );

			if(OnFirstClick != null)
				OnFirstClick(this, System.EventArgs.Empty);
		}

		#endregion Server Events
		//---------------------------------------------------------------------
		#region Overrides
		protected override void OnInit( EventArgs e )
		{
			// Wire up the Navigation events to this page to catch
			nextButton.Click			+= new EventHandler(NextButton_Click);
			// Click handlers are attached in OnInit, so they are in place before postback events
			// are raised.
			backButton.Click			+= new EventHandler(BackButton_Click);
			btnLast.Click				+= new EventHandler(BtnLast_Click);
			btnFirst.Click				+= new EventHandler(BtnFirst_Click);
			this.alwaysChanges.CheckedChanged += new EventHandler(alwaysChanges_CheckedChanged);
		}
		#endregion Overrides

		private void alwaysChanges_CheckedChanged(object sender, EventArgs e)
		{
			// Runs after Load. With DelayDropdownBinding set, posted dropdown choices are applied
			// here instead of in OnLoad; otherwise the handler does nothing.
			if( DelayDropdownBinding )
			{
				// make sure that they are still set to the same value.
				if( !hiddenPageSelect.Value.Equals( String.Empty ) )
					pageList_SelectedIndexChanged(
						pageList,
						System.EventArgs.Empty
						);
				if( !hiddenRowPerPageSelect.Value.Equals( String.Empty ) )
					recordsPerPageList_SelectedIndexChanged(
						recordsPerPageList, 
						System.EventArgs.Empty
						);
			}
		}
	}
}
