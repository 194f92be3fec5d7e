/*
 * Builds the grid control's whole child control tree and reads checked rows back out of it.
 * CreateChildControls creates a ComponentArt Grid inside two nested callbacks, a toolbar, menus,
 * an advanced search expander, a details iframe and hidden fields, and places them in an HTML
 * layout table. It stores most of them in fields that other members read. Those fields hold
 * nothing until this method has run. GetCheckedItems scans the created Grid's rows for a true
 * boolean in one column's data field, and GetCheckedGridControlItems wraps that result in the
 * control's own collection type.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.WebControls;
using Brareza.Common;
using ComponentArt.Web.UI;
using Brareza.Profiling;
using CodeProfiling = Brareza.Profiling.CodeProfiling;


namespace Brareza.WebControls
{
	/// <summary>
	/// A grid control for displaying tabular data.
	/// </summary>
	public partial class GridControl : BrarezaCompositeControl, IPersonalization
	{
		#region Child control creation methods
		/// <summary>
		/// Builds every child control and assigns each to its field, so members that read Grid,
		/// menu, Toolbar or the layout cells depend on this having run first. The profiler scope
		/// encloses the whole body, including the base call at the end.
		/// </summary>
		protected override void CreateChildControls()
		{
			using (CodeProfiling.CodeProfiler.StartProfiling(this.GetType().FullName, "CreateChildControls"))
			{
				#region Grid Initialization
				// Initialize the CAGrid control
				Grid = new ComponentArt.Web.UI.Grid();
				Grid.ID = "CAGrid";

				// These three collections take the Grid just created, so they must come after it;
				// each call of this method replaces them along with the Grid.
				_gridControlColumns = new GridControlColumnCollection(this.Grid);
				_GridControlServerTemplates = new GridControlServerTemplateCollection(this);
				_GridControlClientTemplates = new GridControlClientTemplateCollection(this);

				// Initilize the context menu
				menu = new MenuControl();
				menu.ID = "ContextMenu";
				menu.MenuType = MenuControlType.OpenWithScript;
				menu.Orientation = MenuOrientation.Vertical;

				// Initialize the Toolbar
				Toolbar = new ToolbarControl();
				Toolbar.EnableViewState = true;
				Toolbar.Height = new Unit("23px");

				// Configure the CAGrid
				caGridLevel = new ComponentArt.Web.UI.GridLevel();
				// Empty sort image URLs with zero width and height leave the level with no sort
				// arrow images, and the table heading is turned off.
				caGridLevel.SortAscendingImageUrl = "";
				caGridLevel.SortDescendingImageUrl = "";
				caGridLevel.SortImageHeight = 0;
				caGridLevel.SortImageWidth = 0;
				caGridLevel.ShowTableHeading = false;

				// This one look is shared: it is added to both the column menu and the refresh
				// dropdown, and it is cloned for the submenu look. Its LookId "DefaultItemLook" is
				// the id that columnMenu.DefaultItemLookId and the auto-refresh menu item refer
				// to.
				ComponentArt.Web.UI.ItemLook itemLook = new ComponentArt.Web.UI.ItemLook();
				itemLook.LookId = "DefaultItemLook";
				itemLook.CssClass = "MenuItem";
				itemLook.HoverCssClass = "MenuItemHover";
				itemLook.ExpandedCssClass = "MenuItemHover";
				itemLook.LeftIconWidth = System.Web.UI.WebControls.Unit.Pixel(20);
				itemLook.LeftIconHeight = System.Web.UI.WebControls.Unit.Pixel(18);
				itemLook.LabelPaddingLeft = System.Web.UI.WebControls.Unit.Pixel(10);
				itemLook.LabelPaddingRight = System.Web.UI.WebControls.Unit.Pixel(10);
				itemLook.LabelPaddingTop = System.Web.UI.WebControls.Unit.Pixel(3);
				itemLook.LabelPaddingBottom = System.Web.UI.WebControls.Unit.Pixel(4);

				// In callback mode with paging off and no automatic page size, rows are shown in
				// one scrolling list rather than in pages, and deletes and updates post back
				// through callbacks.
				Grid.AutoCallBackOnDelete = true;
				Grid.AutoCallBackOnUpdate = true;
				Grid.KeyboardEnabled = true;
				Grid.RunningMode = ComponentArt.Web.UI.GridRunningMode.Callback;
				Grid.AllowPaging = false;
				Grid.Levels.Add(caGridLevel);
				Grid.AutoAdjustPageSize = false;
				Grid.Height = new Unit("100%");
				Grid.Width = new Unit("100%");
				Grid.EnableViewState = true;
				Grid.SearchOnKeyPress = true;
				Grid.ShowHeader = false;
				Grid.ShowFooter = false;
				Grid.GroupByTextCssClass = "GroupByText";
				Grid.GroupingPageSize = 20;

				// Grid scroll settings
				Grid.ScrollTopBottomImagesEnabled = true;
				Grid.ScrollTopBottomImageHeight = 2;
				Grid.ScrollTopBottomImageWidth = 16;
				Grid.ScrollButtonWidth = 16;
				Grid.ScrollButtonHeight = 17;
				Grid.ScrollBarCssClass = "ScrollBar";
				Grid.ScrollGripCssClass = "ScrollGrip";
				Grid.ScrollBarWidth = 16;

				// Image URLs go through the awc.axd resource handler, and the assembly version is
				// in the query string, so the URL changes with each version. The folder URL ends
				// in "r=", so an image name appended to it becomes the r value, the same shape as
				// the collapse and expand URLs built explicitly below.
				Grid.ScrollImagesFolderUrl = "awc.axd?Version=" + ResourceDealer.AssemblyVersion + "&d=GridControl&r=";
				Grid.CollapseImageUrl = "awc.axd?Version=" + ResourceDealer.AssemblyVersion + "&d=GridControl&r=" + "lminus.gif";
				Grid.ExpandImageUrl = "awc.axd?Version=" + ResourceDealer.AssemblyVersion + "&d=GridControl&r=" + "lplus.gif";

				// Loading Panel settings
				Grid.GroupingNotificationText = rm.GetString("loading") + "...";
				Grid.LoadingPanelEnabled = true;
				// This id must equal loadingPanelTemplate.ID set below, and that template is added
				// to Grid.ClientTemplates further down.
				Grid.LoadingPanelClientTemplateId = "LoadingPanelTemplate";
				Grid.LoadingPanelPosition = ComponentArt.Web.UI.GridRelativePosition.TopCenter;

				Grid.AllowHtmlContent = false;

				// Add a custom loading message to grid
				GridClientTemplate loadingPanelTemplate = new GridClientTemplate();
				loadingPanelTemplate.ID = "LoadingPanelTemplate";

				// In the format string, {0} is the spinner image link and {1} the localized
				// loading text. Any literal brace added to this HTML, such as inline CSS, would
				// have to be doubled as {{ or }} or String.Format throws.
				loadingPanelTemplate.Text = String.Format(@"
					<table style='margin-top: 30px; background-color: white; border-collapse: collapse; padding: 0px; border:1px solid darkgray;'>
						<tr>
							<td valign='middle' style='padding: 11px 5px 11px 11px;'>
								<img src='{0}' style='border-width: 0px;' />
							</td>
							<td style='font-size:10px; font-family: Verdana, Arial, sans-serif; padding: 11px 11px 11px 0px' valign='middle'>
								{1}...
							</td>
						</tr>
					</table>
					",
					ResourceDealer.GetResourceLink("spinner.gif", "Common"),
					rm.GetString("loading")
				);

				Grid.ClientTemplates.Add(loadingPanelTemplate);



				// Initialize the Column Menu
				ComponentArt.Web.UI.ItemLook subMenuItemLook = itemLook.Clone() as ComponentArt.Web.UI.ItemLook;
				subMenuItemLook.LookId = "SubMenuItemLook";
				subMenuItemLook.RightIconWidth = System.Web.UI.WebControls.Unit.Pixel(15);
				subMenuItemLook.RightIconUrl = "/Brareza/Console/images/arrow_right.gif";

				// AdvancedSearch button
				advancedSearchButton = new ToolbarButtonControl();
				advancedSearchButton.ID = "advSrchBtn";
				advancedSearchButton.IconUrl = ResourceDealer.GetResourceLink("advanced_search.gif", "GridControl");
				advancedSearchButton.IconHoverUrl = ResourceDealer.GetResourceLink("advanced_search_hover.gif", "GridControl");

				// The column menu has one top item drawn with "MenuItemLook", which shows the add
				// column images; itemLook is also registered so that items using the default look
				// id resolve.
				columnMenu = new ComponentArt.Web.UI.Menu();
				columnMenu.ID = "ColumnMenu";
				columnMenu.ExpandOnClick = true;
				columnMenu.DefaultItemLookId = "DefaultItemLook";
				columnMenu.DefaultGroupItemSpacing = new Unit("3px");
				columnMenu.DefaultGroupCssClass = "MenuGroup";
				columnMenu.CssClass = "TopGroup";

				ComponentArt.Web.UI.ItemLook topLevelItemLook = new ComponentArt.Web.UI.ItemLook();
				topLevelItemLook.ImageUrl = ResourceDealer.GetResourceLink("add_column.gif", "GridControl");
				topLevelItemLook.HoverImageUrl = ResourceDealer.GetResourceLink("add_column_hover.gif", "GridControl");
				topLevelItemLook.LabelPaddingLeft = System.Web.UI.WebControls.Unit.Pixel(3);
				topLevelItemLook.LookId = "MenuItemLook";

				columnMenu.ItemLooks.Add(topLevelItemLook);
				columnMenu.ItemLooks.Add(itemLook);

				// Add a menu item to the ColumnMenu for the drop down arrow
				ComponentArt.Web.UI.MenuItem colMenuItem = new ComponentArt.Web.UI.MenuItem();
				colMenuItem.LookId = "MenuItemLook";
				columnMenu.Items.Add(colMenuItem);

				// Refresh menu and auto refresh control
				caRefreshMenu = new ToolbarButtonControl();
				caRefreshMenuDropdown = new ComponentArt.Web.UI.Menu();
				caRefreshMenu.ID = "RefreshMenu";
				caRefreshMenu.IconUrl = ResourceDealer.GetResourceLink("refresh.gif", "GridControl");
				caRefreshMenu.IconHoverUrl = ResourceDealer.GetResourceLink("refresh_hover.gif", "GridControl");
				caRefreshMenu.CAMenuItem.Look.CssClass = "ToolbarButtonCompact";
				caRefreshMenu.CAMenuItem.Look.HoverCssClass = "ToolbarButtonHoverCompact";
				caRefreshMenuDropdown.ID = "RefreshMenuDropDown";
				caRefreshMenuDropdown.ExpandOnClick = true;

				caRefreshMenuDropdown.DefaultGroupItemSpacing = new Unit("0px");
				caRefreshMenuDropdown.DefaultGroupCssClass = "MenuGroup";
				caRefreshMenuDropdown.CssClass = "TopGroup";

				// topLevelItemLook is pointed at a new instance, so the look already added to
				// columnMenu keeps its add column images.
				topLevelItemLook = new ComponentArt.Web.UI.ItemLook();
				topLevelItemLook.ImageUrl = ResourceDealer.GetResourceLink("refresh_dropdown.gif", "GridControl");
				topLevelItemLook.HoverImageUrl = ResourceDealer.GetResourceLink("refresh_dropdown_hover.gif", "GridControl");
				topLevelItemLook.LookId = "DropdownMenuItemLook";

				caRefreshMenuDropdown.ItemLooks.Add(topLevelItemLook);
				caRefreshMenuDropdown.ItemLooks.Add(itemLook);

				// Add a menu item to the caRefreshMenuDropdown for the drop down arrow
				ComponentArt.Web.UI.MenuItem caRefreshMenuDropdownItem = new ComponentArt.Web.UI.MenuItem();
				caRefreshMenuDropdownItem.LookId = "DropdownMenuItemLook";
				caRefreshMenuDropdown.Items.Add(caRefreshMenuDropdownItem);

				// The expander starts expanded but hidden with display none, and its layout row is
				// hidden too.
				expAdvancedSearch.ID = "AdvancedSearch";
				expAdvancedSearch.Expanded = true;
				expAdvancedSearch.Style.Add(HtmlTextWriterStyle.Display, "none");

				tableSearch = new System.Web.UI.WebControls.Table();
				tableAdditionalRightControls = new System.Web.UI.WebControls.Table();
				TableRow tableAdditionalRightControlsRow0 = new TableRow();
				tableAdditionalRightControls.Rows.Add(tableAdditionalRightControlsRow0);

				Table tableAdvancedSearchHeaderControls = new Table();
				tableAdvancedSearchHeaderControls.Style.Add(HtmlTextWriterStyle.Width, "100%");
				TableRow trAdvancedSearchHeaderControls = new TableRow();

				critCountCell.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
				critCountCell.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
				criteriaCountLabel.ID = "CriteriaCountLabel";
				// The label gets CriteriaCount as it is when the children are built; a later
				// change of the count does not update the text here.
				criteriaCountLabel.Text = CriteriaCount.ToString();

				critCountCell.Controls.Add(criteriaCountLabel);

				trAdvancedSearchHeaderControls.Cells.Add(critCountCell);

				// New cell for "Filter" when the pane is collapsed
				advancedSearchHeaderControlsCell = new TableCell();
				trAdvancedSearchHeaderControls.Cells.Add(advancedSearchHeaderControlsCell);

				// This is the clear link in the Advanced Search bar
				ClearCloseCell.Style.Add(HtmlTextWriterStyle.TextAlign, "Right");
				_ExpandedSearchClearButton.ID = "ExpandedSearchClearButton";
				// A tabIndex of 0 puts these links in the keyboard tab order.
				_ExpandedSearchClearButton.Attributes.Add("tabIndex", "0");
				_ExpandedSearchClearButton.Attributes.Add("class", "AdvancedSearchHeaderButton");
				System.Web.UI.LiteralControl clr = new LiteralControl(rm.GetString("Clear"));
				_ExpandedSearchClearButton.Controls.Add(clr);
				ClearCloseCell.Controls.Add(_ExpandedSearchClearButton);

				_ExpandedSearchCloseButton.ID = "ExpandedSearchCloseButton";
				_ExpandedSearchCloseButton.Attributes.Add("tabIndex", "0");
				_ExpandedSearchCloseButton.Attributes.Add("class", "AdvancedSearchHeaderButton");
				LiteralControl cls = new LiteralControl(rm.GetString("Close"));
				_ExpandedSearchCloseButton.Controls.Add(cls);
				ClearCloseCell.Controls.Add(_ExpandedSearchCloseButton);
				trAdvancedSearchHeaderControls.Cells.Add(ClearCloseCell);

				tableAdvancedSearchHeaderControls.Rows.Add(trAdvancedSearchHeaderControls);

				// The header controls are cleared first, so the expander header holds only the
				// table built above.
				expAdvancedSearch.HeaderControls.Clear();

				AdvancedSearchHeaderText = rm.GetString("AdvancedSearch");

				expAdvancedSearch.HeaderControls.Add(tableAdvancedSearchHeaderControls);
				#endregion

				#region HTML layout
				#region _GridLayoutTable
				// The outer layout table gets 100% size with zero padding, zero spacing and
				// collapsed borders; its rows are added near the end in the order toolbar,
				// advanced search, grid, invalid.
				_GridLayoutTable = new HtmlTable();
				_GridLayoutTable.ID = "GridLayoutTable";
				_GridLayoutTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
				_GridLayoutTable.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_GridLayoutTable.Attributes.Add("cellpadding", "0");
				_GridLayoutTable.Attributes.Add("cellspacing", "0");
				_GridLayoutTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				#endregion
				#region _ToolbarRow
				_ToolbarRow = new HtmlTableRow();
				_ToolbarRow.ID = "ToolbarRow";
				_ToolbarCell = new HtmlTableCell();
				_ToolbarCell.ID = "TCToolbarCell";
				_ToolbarRow.Cells.Add(_ToolbarCell);
				_ToolbarCell.Controls.Add(Toolbar);
				_GridLayoutTable.Rows.Add(_ToolbarRow);
				#endregion
				#region _AdvancedSearchRow
				_AdvancedSearchRow = new HtmlTableRow();
				_AdvancedSearchRow.ID = "AdvancedSearchRow";
				// The advanced search row starts hidden, matching the hidden expander inside it.
				_AdvancedSearchRow.Style.Add(HtmlTextWriterStyle.Display, "none");
				_AdvancedSearchCell = new HtmlTableCell();
				_AdvancedSearchCell.ID = "TCAdvancedSearchCell";
				_AdvancedSearchCell.Controls.Add(expAdvancedSearch);
				_AdvancedSearchRow.Cells.Add(_AdvancedSearchCell);
				#endregion
				#region _GridRow
				// The grid row holds one cell containing a nested table, and that table's single
				// row places the grid cell and the details panel cell side by side.
				_GridRow = new HtmlTableRow();
				_NestedGridLayoutRow = new HtmlTableRow();
				HtmlTableCell _NestedGridLayoutCell = new HtmlTableCell();
				_NestedGridLayoutCell.ID = "NestedGridLayoutCell";
				_NestedGridLayoutCell.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_GridRow.Cells.Add(_NestedGridLayoutCell);
				#endregion
				#region _InvalidRow
				// The invalid row is hidden by default and has a tinted, padded, centered cell
				// that fills the height.
				_InvalidRow = new HtmlTableRow();
				_InvalidRow.ID = "InvalidRow";
				_InvalidRow.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_InvalidRow.Style.Add(HtmlTextWriterStyle.Display, "none");
				HtmlTableCell _InvalidRowCell = new HtmlTableCell();
				_InvalidRowCell.ID = "InvalidRowCell";
				_InvalidRowCell.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_InvalidRowCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#FFF2DE");
				_InvalidRowCell.Style.Add("border", "1px solid lightgrey");
				_InvalidRowCell.Style.Add(HtmlTextWriterStyle.Padding, "20px");
				_InvalidRowCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
				_InvalidRow.Cells.Add(_InvalidRowCell);
				#endregion
				#region _NestedGridLayoutTable
				HtmlTable _NestedGridLayoutTable = new HtmlTable();
				_NestedGridLayoutTable.ID = "NestedGridLayoutTable";
				_NestedGridLayoutTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
				_NestedGridLayoutTable.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_NestedGridLayoutTable.Attributes.Add("cellpadding", "0");
				_NestedGridLayoutTable.Attributes.Add("cellspacing", "0");
				_NestedGridLayoutTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				_NestedGridLayoutCell.Controls.Add(_NestedGridLayoutTable);
				#endregion
				#region _NestedGridLayoutRow
				_NestedGridLayoutRow.ID = "NestedGridLayoutRow";
				_NestedGridLayoutTable.Rows.Add(_NestedGridLayoutRow);
				_GridRow.ID = "GridRow";
				_GridRow.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_GridCell = new HtmlTableCell();
				_GridCell.ID = "TCGridCell";
				_GridCell.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_GridCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
				_NestedGridLayoutRow.Cells.Add(_GridCell);
				#endregion
				#region _Grid Callback and Column Callback
				// caCallback wraps the Grid, and columnCallback wraps caCallback. A callback on
				// columnCallback re-renders both the inner callback and the grid, while caCallback
				// alone re-renders only the grid.
				caCallback = new ComponentArt.Web.UI.CallBack();
				caCallback.ID = "caCallback";
				// This loading panel is built by concatenation rather than String.Format; it fills
				// the callback area, with the spinner and localized text centered in a bordered
				// cell.
				string loadingPanelTemp = @"<table style=""background-color: white; border-collapse: collapse; margin-left: 1px; width: 100%; height: 100%; padding: 0px; border-width: 0px;""><tr><td style='border: 1px solid lightgrey;'><table style=""margin: auto; padding: 0px; border-width: 0px;""><tr><td><img src=""" + ResourceDealer.GetResourceLink("spinner.gif", "Common") + @""" style=""border-width: 0px;"" /></td><td style=""font-size:10px; font-family: Verdana, Arial, sans-serif;"">" + rm.GetString("loading") + "...</td></tr></table></td></tr></table>";
				caCallback.LoadingPanelClientTemplate = new ComponentArt.Web.UI.ClientTemplate();
				caCallback.LoadingPanelClientTemplate.Text = loadingPanelTemp;
				caCallback.Style.Add(HtmlTextWriterStyle.Display, "inline");

				columnCallback = new ComponentArt.Web.UI.CallBack();
				columnCallback.Style.Add(HtmlTextWriterStyle.Display, "inline");

				// The column handler is attached through this class's ColumnUpdateCallback event,
				// while the grid handler attaches straight to caCallback.Callback; both handlers
				// must exist before a callback request is handled.
				ColumnUpdateCallback += new ComponentArt.Web.UI.CallBack.CallbackEventHandler(this.ColumnCallback_Callback);
				caCallback.Callback += new ComponentArt.Web.UI.CallBack.CallbackEventHandler(this.GridControl_GridCallback);

				ComponentArt.Web.UI.CallBackContent caGridCallbackContent = new ComponentArt.Web.UI.CallBackContent();
				caGridCallbackContent.Controls.Add(Grid);
				caCallback.Content = caGridCallbackContent;

				ComponentArt.Web.UI.CallBackContent columnCallbackContent = new ComponentArt.Web.UI.CallBackContent();
				columnCallbackContent.Controls.Add(caCallback);

				columnCallback.Content = columnCallbackContent;
				columnCallback.ID = "columnCallback";
				_GridCell.Controls.Add(columnCallback);
				#endregion
				#region _DetailsPanel
				// The details cell sits to the right of the grid cell in the nested row, and the
				// borderless iframe fills the panel inside it.
				_DetailsPanelCell = new HtmlTableCell();
				_DetailsPanelCell.ID = "TCDetailsPanelCell";
				_DetailsPanelCell.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_NestedGridLayoutRow.Cells.Add(_DetailsPanelCell);

				_DetailsPanel = new System.Web.UI.WebControls.Panel();
				_DetailsPanel.Style.Add(HtmlTextWriterStyle.Width, "100%");
				_DetailsPanel.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_DetailsPanel.ID = "DetailsPanel";

				_DetailsPanelIFrame = new System.Web.UI.HtmlControls.HtmlGenericControl("iframe");
				_DetailsPanelIFrame.ID = "DetailsPanelIFrame";
				_DetailsPanelIFrame.Style.Add(HtmlTextWriterStyle.Height, "100%");
				_DetailsPanelIFrame.Style.Add(HtmlTextWriterStyle.Width, "100%");
				_DetailsPanelIFrame.Attributes.Add("frameborder", "0");
				_DetailsPanel.Controls.Add(_DetailsPanelIFrame);

				_DetailsPanelCell.Controls.Add(_DetailsPanel);
				#endregion
				// Row order here is the order in which the layout is rendered, top to bottom.
				_GridLayoutTable.Rows.Add(_ToolbarRow);
				_GridLayoutTable.Rows.Add(_AdvancedSearchRow);
				_GridLayoutTable.Rows.Add(_GridRow);
				_GridLayoutTable.Rows.Add(_InvalidRow);
				// Only the layout table and the hidden fields added below are direct children of
				// this control; everything else is nested inside them.
				Controls.Add(_GridLayoutTable);
				#endregion

				#region Other control initializations
				// GroupBy DropDown
				groupByColumns = new System.Web.UI.WebControls.DropDownList();
				groupByColumns.ID = "GroupBy";

				// Allows us to know whether we have any Advanced search criteria
				advancedSearchCriteriaCountHiddenField.ID = "AdvancedSearchCriteriaCountHiddenField";
				this.Controls.Add(advancedSearchCriteriaCountHiddenField);

				// Remember the state of the Advanced Search bar
				advancedSearchStateHiddenField.ID = "AdvancedSearchStateHiddenField";
				this.Controls.Add(advancedSearchStateHiddenField);
				#endregion

				// Add the AutoRefresh server control
				int refreshCount = 0;
				System.Web.UI.WebControls.Table table = new System.Web.UI.WebControls.Table();
				table.CellPadding = 0;
				table.CellSpacing = 0;
				table.BorderWidth = new Unit(0);
				TableCell cell = new TableCell();
				TableRow tableRow0 = new TableRow();

				refreshCheck.Text = rm.GetString("refreshEvery") + " ";
				cell.Controls.Add(refreshCheck);

				// The default interval is 30, and a maxlength of 4 keeps client input to at most
				// 9999. The onmousemove script stops mouse move events from bubbling out of the
				// box in browsers that expose window.event.
				autoRefreshTextBox.Text = "30";
				autoRefreshTextBox.ID = "autoRefreshTextBox";
				autoRefreshTextBox.Attributes.Add("onmousemove", "if(window.event) window.event.cancelBubble = true;");
				autoRefreshTextBox.Attributes.Add("maxlength", "4");
				autoRefreshTextBox.Attributes.Add("size", "5");
				cell.Controls.Add(autoRefreshTextBox);

				// The interval and auto-refresh hidden fields use the short ids "RIHF" and "ARHF"
				// as given.
				refreshIntervalHiddenField = new System.Web.UI.WebControls.HiddenField();
				refreshIntervalHiddenField.ID = "RIHF";
				this.Controls.Add(refreshIntervalHiddenField);

				autoRefreshHiddenField = new System.Web.UI.WebControls.HiddenField();
				autoRefreshHiddenField.ID = "ARHF";
				this.Controls.Add(autoRefreshHiddenField);

				cell.Controls.Add(new LiteralControl(" " + rm.GetString("seconds")));

				tableRow0.Cells.Add(cell);

				table.Rows.Add(tableRow0);
				// The auto-refresh table becomes a server template with id "AutoRefresh", and the
				// menu item below refers to it through ServerTemplateId, so the two ids must
				// match.
				ComponentArt.Web.UI.NavigationCustomTemplate nct = new ComponentArt.Web.UI.NavigationCustomTemplate();
				nct.Template = new TemplateWebControl(table);
				nct.ID = "AutoRefresh";
				this.caRefreshMenuDropdown.ServerTemplates.Add(nct);

				ComponentArt.Web.UI.MenuItem mnuItem = new ComponentArt.Web.UI.MenuItem();
				mnuItem.ServerTemplateId = nct.ID;
				mnuItem.LookId = "DefaultItemLook";
				// The auto-refresh entry is always the first child of the dropdown's top item;
				// entries from RefreshItems follow it in enumeration order.
				this.caRefreshMenuDropdown.Items[0].Items.Add(mnuItem);

				// Add any extra refresh menu items
				foreach (System.Web.UI.WebControls.WebControl refreshItem in RefreshItems)
				{
					nct = new ComponentArt.Web.UI.NavigationCustomTemplate();
					nct.Template = new TemplateWebControl(refreshItem);
					nct.ID = "RefreshItemTemplate_" + refreshCount;
					this.caRefreshMenuDropdown.ServerTemplates.Add(nct);

					mnuItem = new ComponentArt.Web.UI.MenuItem();
					mnuItem.ServerTemplateId = nct.ID;
					this.caRefreshMenuDropdown.Items[0].Items.Add(mnuItem);

					refreshCount++;
				}

				// The base implementation runs only after all children above have been created and
				// attached.
				base.CreateChildControls();
			}
		}
		#endregion

		/// <summary>
		/// Gets the array of columns that are checked in the grid
		/// </summary>
		/// <returns></returns>
		public ComponentArt.Web.UI.GridItemCollection GetCheckedItems(GridControlColumn oColumn)
		{
			// The result holds Grid rows, not columns: a row is included when its value in
			// oColumn's DataField is a bool equal to true. For example, cells true, false, null
			// and "true" yield one row. A NullReferenceException on a single row only skips that
			// row. Any other failure, such as a null oColumn or a Grid not yet created, returns an
			// empty collection rather than throwing.
			ComponentArt.Web.UI.GridItemCollection outList;
			try
			{
				outList = new ComponentArt.Web.UI.GridItemCollection();
				ComponentArt.Web.UI.GridItemCollection gridItems = this.Grid.Items;
				foreach (ComponentArt.Web.UI.GridItem gi in gridItems)
				{
					try
					{
						// Only a stored bool value of true counts; a value of any other type
						// leaves that row unchecked.
						if (gi[oColumn.CAGridColumn.DataField] is bool && (bool)gi[oColumn.CAGridColumn.DataField] == true)
						{
							outList.Add(gi);
						}
					}
					catch (System.NullReferenceException)
					{ }
				}
			}
			catch (Exception)
			{
				outList = new ComponentArt.Web.UI.GridItemCollection();
			}
			return outList;
		}

		/// <summary>
		/// Public method to return a strongtyped collection of our managed GridControlItems
		/// </summary>
		/// <param name="oColumn">The control to look into for checked items</param>
		/// <returns></returns>
		public GridControlItemCollection GetCheckedGridControlItems(GridControlColumn oColumn)
		{
			// The wrapper always gets a collection, because GetCheckedItems returns an empty one
			// on failure.
			GridControlItemCollection outList = new GridControlItemCollection();

			outList.Items = this.GetCheckedItems(oColumn);

			return outList;
		}
	}
}
