/*
 * Renders a toolbar as a div that holds a one-row table. The row has optional left cells, a
 * ComponentArt Menu built from the ToolbarButtonControl children, a full-width middle cell and
 * optional right cells. The constructor creates the menu and the three side tables, and
 * CreateChildControls applies the menu's default styling. OnLoad lays out the table and rebuilds
 * the menu items from the button tree, and RenderBeginTag then emits one client object per button
 * in the same order, so each can find its menu item by index. Menu selections come back through
 * OnButtonClick, which maps the selected item to its button and raises ButtonClick.
 */
namespace Brareza.WebControls
{
	using System;

	using System.ComponentModel;
	using System.Drawing;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Security.Principal;
	using ComponentArt.Web.UI;
	using System.Runtime.InteropServices;
	using Brareza.Profiling.CodeProfiling;
	using Menu = ComponentArt.Web.UI.Menu;
	using MenuItem = ComponentArt.Web.UI.MenuItem;

	/// <summary>
	/// Renders a horizontal toolbar as well as the client side script for it. It is based on the Menu control from ComponentArt. It is supposed to be used with a client side object derived from ObjectPanel or ObjectList.
	/// </summary>
	[ToolboxData("<{0}:ToolbarControl runat=server></{0}:ToolbarControl>")]
	[ToolboxBitmap(typeof(ToolbarControl), "ToolbarControl.ToolbarControl.bmp")]
	[DefaultProperty("ToolbarButtons")]
	[Designer(typeof(ToolbarControlDesigner))]
	[RenderCssAndJSFiles(true, true)]
	[Guid("0557969C-4DE4-497b-9480-1BA9D22B6034")]
	public class ToolbarControl : BrarezaCompositeControl
	{
		/// <summary>
		/// Signature of ButtonClick; the args carry the button found for the selected menu item,
		/// which is null when no button owns it.
		/// </summary>
		public delegate void ButtonClickEventHandler(object sender, ButtonClickEventArgs e);

		/// <summary>
		/// Kept in a private field, and the base Height is never set. OnLoad copies this value onto
		/// the inner table's style, and the constructor sets it to 23px on every new instance.
		/// </summary>
		[Bindable(true)]
		[DefaultValue("23px"),
		Localizable(true),
		Category("Appearance"),
		Description("Gets or sets the height of the control.")]
		public override Unit Height
		{
			get
			{
				return _Height;
			}
			set
			{
				_Height = value;
			}
		}

		[Bindable(true)]
		[DefaultValue("100%"),
		Localizable(true),
		Category("Appearance"),
		Description("Gets or sets the width of the control.")]
		public override Unit Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}

		/// <summary>
		/// True once BackgroundImageUrl is set to anything other than the default resource link on
		/// this instance. It is a plain field, not ViewState, so it starts false on every request.
		/// While it is false, OnLoad also paints each cell with the image; once it is true, only
		/// the outer table carries it.
		/// </summary>
		private bool bgChanged;

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public ToolbarControl()
			: base()
		{
			// setup the table controls
			rightControlsTable.Controls.Add(rightControlsRow);
			// Each side row is wrapped in a RowBasedControlCollection, so controls added through
			// RightControls, MiddleControls or LeftControls land in new cells of that row; the
			// side tables are attached to the layout only in OnLoad.
			rightTableRowCollection = new RowBasedControlCollection(rightControlsRow, this);

			middleControlsTable.Controls.Add(middleControlsRow);
			middleTableRowCollection = new RowBasedControlCollection(middleControlsRow, this);

			leftControlsTable.Controls.Add(leftControlsRow);
			leftTableRowCollection = new RowBasedControlCollection(leftControlsRow, this);

			EnableScriptManager = true;

			this.CAMenu = new Menu();
			// Because this is the default link, assigning it here leaves bgChanged false.
			this.BackgroundImageUrl = ResourceDealer.GetResourceLink("toolbar_background.gif", "ToolbarControl");
			this.Width = Unit.Percentage(100);
			this.Height = Unit.Pixel(23);

			// add a class attribute that can be used to programmatically override the style of toolbar
			this.Attributes.Add("class", "Brareza_Toolbar");
		}

		#endregion

		#region Public Properties

		[Bindable(true),
		Category("Appearance"),
		DefaultValue("awc.axd?d=ToolbarControl&r=toolbar_background.gif"),
		Localizable(true),
		Description("Gets or sets the background image of the ToolbarControl.")]
		public string BackgroundImageUrl
		{
			get
			{
				// An entry that was never stored reads as an empty string rather than null.
				string s = (string)ViewState["BackgroundImagePath"];
				return ((s != null) ? s : string.Empty);
			}
			set
			{
				// Exact string comparison: assigning the default link leaves the flag alone, while
				// assigning "images/blue.gif" sets it. Assigning the default again later does not
				// clear it.
				if (value != ResourceDealer.GetResourceLink("toolbar_background.gif", "ToolbarControl"))
				{
					this.bgChanged = true; 

				}

				ViewState["BackgroundImagePath"] = value;
			}
		}

		[Bindable(true),
		Category("Appearance"),
		DefaultValue("TopGroup"),
		Localizable(true),
		Description("Gets or sets the name of the Cascading Style Sheet (CSS) class to use for the top group of menu items.")]
		public override string CssClass
		{
			get
			{
				EnsureChildControls();
				return CAMenu.CssClass;
			}
			set
			{
				// EnsureChildControls runs first because CreateChildControls assigns "TopGroup" to
				// the menu; otherwise a value set here could later be overwritten by that default.
				EnsureChildControls();
				CAMenu.CssClass = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		Localizable(true),
		Description("Gets or sets the name of the Cascading Style Sheet (CSS) class to use for the submenus if they exist.")
		]
		public string CssClassSubMenu
		{
			get
			{
				EnsureChildControls();
				return CAMenu.DefaultGroupCssClass;
			}
			set
			{
				// Same ordering as CssClass, because CreateChildControls assigns "MenuGroup" to
				// this property.
				EnsureChildControls();
				CAMenu.DefaultGroupCssClass = value;
			}
		}

		[Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true),
		Description("Gets the ClientID of the menu control contained within the ToolbarControl.")]
		public string MenuClientID
		{
			get
			{
				EnsureChildControls();
				// The menu's ID is fixed to "caMenu" in CreateChildControls, which is why child
				// controls are ensured before reading ClientID.
				return CAMenu.ClientID;
			}
		}

		[Bindable(true),
		Category("Misc"),
		Description("Gets access to the collection of toolbar buttons that will appear on this ToolbarControl."),
		PersistenceMode(PersistenceMode.InnerProperty)]
		public ControlCollection ToolbarButtons
		{
			get
			{
				// This is the same collection as this.Controls, so after OnLoad it also holds the
				// layout table; every loop over it in this class filters with "is
				// ToolbarButtonControl".
				return base.Controls;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ControlCollection RightControls
		{
			get
			{
				// Each control added here gets its own cell in the right-hand table. The right
				// cell joins the layout only if this collection holds at least one control when
				// OnLoad runs.
				return rightTableRowCollection;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ControlCollection LeftControls
		{
			get
			{
				return leftTableRowCollection;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ControlCollection MiddleControls
		{
			get
			{
				return middleTableRowCollection;

			}
		}

		#endregion
		#region Public Events
		/// <summary>
		/// ButtonClick event
		/// </summary>
		[Category("Behavior"),
		Bindable(true),
		Localizable(true),
		DefaultValue(""),
		Description("ButtonClick event")]
		public event ButtonClickEventHandler ButtonClick;
		#endregion

		#region Event Args
		/// <summary>
		/// Button click event item
		/// </summary>
		public class ButtonClickEventArgs : EventArgs
		{
			public ToolbarButtonControl ToolbarButton;
		}
		#endregion

		#region Public Methods

		public override bool EnableViewState
		{
			get
			{
				return base.EnableViewState;
			}
			set
			{
				base.EnableViewState = value;
				this.EnsureChildControls();
				// even though the EnableViewState is false for the toolbar control, we still
				// want to preserve viewstate for its children (mainly some toolbar buttons)
				this.CAMenu.EnableViewState = true;
			}
		}

		#endregion

		# region Protected Properties

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				// The outer element is a div; the layout table built in OnLoad is its child.
				return HtmlTextWriterTag.Div;
			}
		}

		#endregion



		#region Protected Methods

		protected override void CreateChildControls()
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "CreateChildControls"))
			{
				CAMenu.ExpandOnClick = true;
				CAMenu.ID = "caMenu";
				CAMenu.DefaultGroupCssClass = "MenuGroup";
				CAMenu.CssClass = "TopGroup";
				CAMenu.DefaultItemLook.CssClass = "MenuItem";
				CAMenu.DefaultItemLook.HoverCssClass = "MenuItemHover";
				CAMenu.DefaultItemLook.ExpandedCssClass = "MenuItemHover";
				// Top-level items get 20x18 icons through DefaultItemLook, while submenu items get
				// 20x20 through their own Look in AddMenuItems.
				CAMenu.DefaultItemLook.LeftIconWidth = Unit.Pixel(20);
				CAMenu.DefaultItemLook.LeftIconHeight = Unit.Pixel(18);

				CAMenu.DefaultItemLook.LabelPaddingLeft = Unit.Pixel(10);
				CAMenu.DefaultItemLook.LabelPaddingRight = Unit.Pixel(10);
				CAMenu.DefaultItemLook.LabelPaddingTop = Unit.Pixel(3);

				base.CreateChildControls();
			}
		}

		/// <summary>
		/// Handler for the menu's ItemSelected, attached in OnLoad. The tree lookup runs only when
		/// ButtonClick has subscribers.
		/// </summary>
		internal void OnButtonClick(object sender, MenuItemEventArgs e)
		{
			if (ButtonClick != null)
			{
				ButtonClickEventArgs bce = new ButtonClickEventArgs();
				bce.ToolbarButton = FindToolbarButtonFromItem(this, e.Item);
				ButtonClick(sender, bce);
			}
		}

		/// <summary>
		/// Depth-first search from parent through nested ToolbarButtons, comparing each button's
		/// CAMenuItem to menuItem by reference; the first match in collection order wins. parent
		/// must be the toolbar or a ToolbarButtonControl, since anything else fails the cast.
		/// </summary>
		private ToolbarButtonControl FindToolbarButtonFromItem(object parent, MenuItem menuItem)
		{
			ControlCollection c;
			if (parent is ToolbarControl)
			{
				c = ((ToolbarControl)parent).ToolbarButtons;
			}
			else
			{
				c = ((ToolbarButtonControl)parent).ToolbarButtons;
			}

			foreach (Control cbutton in c)
			{
				if (cbutton is ToolbarButtonControl)
				{
					if (    ((ToolbarButtonControl)cbutton).CAMenuItem == 
							menuItem)
					{
						return (ToolbarButtonControl)cbutton;
					}

					// A button's subtree is searched before its next sibling, so for A (child X)
					// followed by B, the order checked is A, X, B.
					ToolbarButtonControl found = 
						FindToolbarButtonFromItem((ToolbarButtonControl)cbutton, menuItem);

						if (found != null)
						{
							return found;
						}
				}
			}

			return null;
		}

		protected override void OnLoad(EventArgs e)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				// Client template shared by every top-level button except breaks and separators.
				// Its ## tokens are filled per item on the client with the menu's id, the item's
				// storage index and its text.
				ComponentArt.Web.UI.ClientTemplate itemTemplate = new ComponentArt.Web.UI.ClientTemplate();

				//adds a tab stop to each item
				itemTemplate.ID = "TabStopItem";
				// Builds a focusable span. Focus and blur call the awc_Menu_Anchor handlers, and
				// keypress goes to awc_Menu_AnchorKeyDown unless the element five parentNode
				// levels up has class DisabledToolbarButton.
				string tabTemplate = "<span ";
				tabTemplate += "id='##Parent.ClientControlId##_##DataItem.StorageIndex##_anchor' ";
				tabTemplate += "onfocus='return awc_Menu_AnchorFocus(this, event);' ";
				tabTemplate += "onblur='return awc_Menu_AnchorBlur(this, event);' ";

				//when you hit the space key we do the familiar onClick which raise a __doPostBack on that item.
				tabTemplate += "onkeypress='if(this.parentNode.parentNode.parentNode.parentNode.parentNode.className != \"DisabledToolbarButton\") return awc_Menu_AnchorKeyDown(this, event, ##Parent.ClientControlId##, ##DataItem.StorageIndex##);' ";

				//this html element should grab keystrokes...
				tabTemplate += "tabindex='0' ";
				tabTemplate += ">##DataItem.get_text()##";
				tabTemplate += "</span>";

				LiteralControl anchor = new LiteralControl(tabTemplate);
				itemTemplate.Controls.Add(anchor);

				CAMenu.ClientTemplates.Add(itemTemplate);

				// Subscribed here, on each request's instance, so that a selection raises
				// ButtonClick.
				CAMenu.ItemSelected += new Menu.ItemSelectedEventHandler(OnButtonClick);
				HtmlTable table = new HtmlTable();
				// With the defaults, this writes width:100% and height:23px onto the table.
				table.Style.Add(HtmlTextWriterStyle.Width, Width.ToString());
				table.Style.Add(HtmlTextWriterStyle.Height, Height.ToString());
				// The table always gets the image plus a #bbbbbb background colour, whatever
				// bgChanged is.
				table.Style.Add(HtmlTextWriterStyle.BackgroundImage, this.BackgroundImageUrl);
				table.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#bbbbbb");
				
				table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				table.Style.Add("background-repeat", "repeat-x");
				table.Style.Add("border", "1px solid lightgrey");

				HtmlTableRow tr = new HtmlTableRow();

				_LeftControlsCell.ID = "LeftControlsCell";
				_LeftControlsCell.Style.Add(HtmlTextWriterStyle.Padding, "0px 5px");
				_LeftControlsCell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
				// With the default image, each cell repeats it as well; with a custom image, the
				// cells carry no background of their own and the table's image shows through.
				if (bgChanged != true)
				{
					_LeftControlsCell.Style.Add(HtmlTextWriterStyle.BackgroundImage, this.BackgroundImageUrl);
				}
				// NOTE: for IE7, we test for the number of controls to eliminate a (new) style line break
				if (LeftControls.Count > 0)
				{
					tr.Cells.Add(_LeftControlsCell);
				}

				// A fresh cell replaces the one created with the field, and the menu is its only
				// child.
				_ButtonsCell = new HtmlTableCell();
				_ButtonsCell.ID = "ButtonsCell";
				_ButtonsCell.Style.Add(HtmlTextWriterStyle.Padding, "0px 5px");
				_ButtonsCell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
				_ButtonsCell.Controls.Add(CAMenu);
				if (bgChanged != true)
				{
					_ButtonsCell.Style.Add(HtmlTextWriterStyle.BackgroundImage, this.BackgroundImageUrl);
				}

				tr.Cells.Add(_ButtonsCell);

				// NOTE: we need a 100% width middle div in order to force right aligned controls in IE7 w/o using position: absolute
				_MiddleControlsCell.ID = "MiddleControlsCell";
				_MiddleControlsCell.Style.Add(HtmlTextWriterStyle.Padding, "0px 5px");
				_MiddleControlsCell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
				_MiddleControlsCell.Style.Add(HtmlTextWriterStyle.Width, "100%");
				if (bgChanged != true)
				{
					_MiddleControlsCell.Style.Add(HtmlTextWriterStyle.BackgroundImage, this.BackgroundImageUrl);
				}
				tr.Cells.Add(_MiddleControlsCell);

				_RightControlsCell.ID = "RightControlsCell";
				_RightControlsCell.Style.Add(HtmlTextWriterStyle.Padding, "0px 5px");
				if (bgChanged != true)
				{
					_RightControlsCell.Style.Add(HtmlTextWriterStyle.BackgroundImage, this.BackgroundImageUrl);
				}

				// NOTE: for IE7, we test for the number of controls to eliminate a (new) style line break
				if (RightControls.Count > 0)
				{
					tr.Cells.Add(_RightControlsCell);
				}

				table.Rows.Add(tr);
				this.Controls.Add(table);


				rightControlsTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				// An auto left margin pushes the right-hand table to the right edge of its cell.
				rightControlsTable.Style.Add(HtmlTextWriterStyle.MarginLeft, "auto");
				// Each side table goes into its cell even when that cell was left out of the row;
				// such a cell, and its table, is then not rendered.
				_RightControlsCell.Controls.Add(rightControlsTable);

				leftControlsTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				_LeftControlsCell.Controls.Add(leftControlsTable);


				middleControlsTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				_MiddleControlsCell.Controls.Add(middleControlsTable);


				// Items are rebuilt from ToolbarButtons on every load, and the top-level order set
				// here is the index order that CreateButtonJS relies on.
				CAMenu.Items.Clear();

				// create the menu items of ComponentArt
				foreach (Control button in ToolbarButtons)
				{
					if (button is ToolbarButtonControl)
					{
						// Child items are attached under the button's own menu item before that
						// item is added to the menu.
						if (    ((ToolbarButtonControl)button).ToolbarButtons.Count > 0)
						{
							AddMenuItems(((ToolbarButtonControl)button).ToolbarButtons, 
								((ToolbarButtonControl)button).CAMenuItem);
						}

						// assign tabindexing to my components
						if (     !(button is ToolbarBreakItemControl)   && 
							!(button is ToolbarSeparatorControl) )
							{
								((ToolbarButtonControl)button).CAMenuItem.ClientTemplateId = "TabStopItem";
							}

							CAMenu.Items.Add(((ToolbarButtonControl)button).CAMenuItem);
						
					}
				}

				base.OnLoad(e);
			}
		}

		/// <summary>
		/// Recursively attaches the menu items of buttonColl under parentItem, styling each by type
		/// and copying the button ID onto its menu item. For example, a button with children X and
		/// Y, where Y has child Z, ends with X and Y under its item and Z under Y's item.
		/// </summary>
		internal static void AddMenuItems(ControlCollection buttonColl, MenuItem parentItem)
		{
			using (CodeProfiler.StartProfiling("Brareza.WebControls.ToolbarControl", "AddMenuItems"))
			{
				foreach (Control control in buttonColl)
				{
					if (control is ToolbarButtonControl)
					{
						ToolbarButtonControl button = (ToolbarButtonControl)control;

						// set its look, add it and then handle its children
						if (button is ToolbarBreakItemControl)
						{
							// Breaks get only this class; other items also get a hover class and
							// 10/10/3/4px label padding.
							button.Look.CssClass = "ToolbarMenuBreak";
						}
						else
						{
							button.Look.CssClass = "ToolbarMenuItem";
							button.Look.HoverCssClass = "ToolbarMenuItemHover";
							button.Look.LabelPaddingLeft = Unit.Pixel(10);
							button.Look.LabelPaddingRight = Unit.Pixel(10);
							button.Look.LabelPaddingTop = Unit.Pixel(3);
							button.Look.LabelPaddingBottom = Unit.Pixel(4);
						}
						// each look has this set
						button.Look.LeftIconWidth = Unit.Pixel(20);
						button.Look.LeftIconHeight = Unit.Pixel(20);

						button.CAMenuItem.ID = button.ID;
						parentItem.Items.Add(button.CAMenuItem);
						if (button.ToolbarButtons.Count > 0)
						{
							ToolbarControl.AddMenuItems(button.ToolbarButtons, button.CAMenuItem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Registers client objects before the begin tag is written: first the dependency on the
		/// button script, then the menu under the name "toolbarMenuItem", then the scripts for each
		/// button via CreateButtonJS.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
			{
				this.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
				this.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, arial, Sans-serif");

				ScriptManager.ClientObjects.AddDependancy("window.Brareza_WebControls_ToolbarButtonControl");
				ScriptManager.ClientObjects.AddControl("toolbarMenuItem", CAMenu, ScriptManager.ClientObject.ServerControlType.ClientObject);

				// i counts only ToolbarButtonControls, matching the position OnLoad gave each one
				// in CAMenu.Items; with buttons A and B followed by the layout table, A gets 0 and
				// B gets 1.
				int i = 0;

				foreach (Control control in ToolbarButtons)
				{
					if (control is ToolbarButtonControl)
					{
						CreateButtonJS((ToolbarButtonControl)control, this.ClientID, i);

						i++;
					}
				}

				// Locking down the creation of client objects based on their id. This only applies to rendering to the dom
				// This was a fix for certain pages rendering DataLists and toolbars multiple times in the DOM
				ID += "_dom";
				base.RenderBeginTag(writer);
				
				// Restored straight after the begin tag, so the suffix applies only to that tag.
				ID = ID.Replace("_dom", "");
			}
		}

		/// <summary>
		/// Creates a set of controls on the javascript side that can be polled to get data and interacted with.
		/// </summary>
		private void CreateButtonJS(ToolbarButtonControl toolbarButton, string parentId, int spot)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "CreateButtonJS"))
			{

				// Each script reads the parent's client object, so a parent is emitted before its
				// children, as the recursion below ensures. With parentId "tb" and spot 1, the
				// button's toolbarMenuItem becomes tb.toolbarMenuItem.Items(1).
				ScriptManager.ClientObjects.ExecuteScript("window." + toolbarButton.ClientID + " = new Brareza_WebControls_ToolbarButtonControl('" + toolbarButton.ClientID + "')");
				ScriptManager.ClientObjects.ExecuteScript("window." + toolbarButton.ClientID + ".baseID = '" + toolbarButton.ID + "'");
				ScriptManager.ClientObjects.ExecuteScript("window." + toolbarButton.ClientID + ".menu = " + CAMenu.ClientID);
				ScriptManager.ClientObjects.ExecuteScript("window." + toolbarButton.ClientID + ".toolbarMenuItem = " + parentId + ".toolbarMenuItem.Items(" + spot.ToString() +")");
				ScriptManager.ClientObjects.ExecuteScript(parentId + ".toolbarButtonControls.push(" + toolbarButton.ClientID + ")");

				// Three fixed IDs are also passed to ModifyClientObject, under the names
				// deleteButton, editButton and actionsButton; other IDs get no such call.
				if (toolbarButton.ID == "btnToolbarDelete")
				{
					ScriptManager.ClientObjects.ModifyClientObject("deleteButton", toolbarButton.ClientID);
				}

				if (toolbarButton.ID == "btnToolbarEdit")
				{
					ScriptManager.ClientObjects.ModifyClientObject("editButton", toolbarButton.ClientID);
				}

				if (toolbarButton.ID == "ATR_Act")
				{
					ScriptManager.ClientObjects.ModifyClientObject("actionsButton", toolbarButton.ClientID);
				}

				// spot is reused as the child counter, so children are indexed from 0 within this
				// button's own menu item.
				spot = 0;

				foreach (Control control in toolbarButton.ToolbarButtons)
				{
					if (control is ToolbarButtonControl)
					{
						CreateButtonJS((ToolbarButtonControl)control, toolbarButton.ClientID, spot);
						spot++;
					}
				}
			}
		}

		#endregion

		#region Private Members

		private Unit _Height;
		private HtmlTableCell _LeftControlsCell = new HtmlTableCell();
		private HtmlTableCell _MiddleControlsCell = new HtmlTableCell();
		private HtmlTableCell _RightControlsCell = new HtmlTableCell();
		private HtmlTableCell _ButtonsCell = new HtmlTableCell();
		private HtmlTable rightControlsTable = new HtmlTable();
		private HtmlTableRow rightControlsRow = new HtmlTableRow();
		private HtmlTableCell rightControlsCell = new HtmlTableCell();
		private HtmlTable leftControlsTable = new HtmlTable();
		private HtmlTableRow leftControlsRow = new HtmlTableRow();
		private HtmlTableCell leftControlsCell = new HtmlTableCell();

		private HtmlTable middleControlsTable = new HtmlTable();
		private HtmlTableRow middleControlsRow = new HtmlTableRow();
		private HtmlTableCell middleControlsCell = new HtmlTableCell();
		
		/// <summary>
		/// Created in the constructor, so it exists before CreateChildControls styles it and before
		/// OnLoad fills it with items.
		/// </summary>
		Menu CAMenu;
		RowBasedControlCollection rightTableRowCollection;
		RowBasedControlCollection leftTableRowCollection;

		RowBasedControlCollection middleTableRowCollection;

		#endregion
	}

	/// <summary>
	/// ControlCollection whose storage is a table row: each added control is wrapped in a new cell,
	/// and Count, the indexer and IndexOf read back through those cells. A control's parent is
	/// therefore its cell, not the owner passed to the base.
	/// </summary>
	internal class RowBasedControlCollection : ControlCollection
	{
		private HtmlTableRow _Row;
		public RowBasedControlCollection(HtmlTableRow row, Control owner)
			: base(owner)
		{
			_Row = row;
		}

		public override void Add(Control child)
		{
			HtmlTableCell cell = new HtmlTableCell();
			cell.Controls.Add(child);
			_Row.Cells.Add(cell);
		}

		public override void AddAt(int index, Control child)
		{
			HtmlTableCell cell = new HtmlTableCell();
			cell.Controls.Add(child);
			// index is a cell position, so AddAt(0, c) puts c in a new first cell.
			_Row.Cells.Insert(index, cell);
		}

		public override void Remove(Control value)
		{
			if (this.IndexOf(value) >= 0)
			{
				// Removes the whole cell that holds value; a control that is not found is ignored.
				_Row.Cells.RemoveAt(this.IndexOf(value));
			}
		}

		public override void RemoveAt(int index)
		{
			// Out-of-range indexes are ignored rather than throwing.
			if ((index < this.Count) && (index >= 0))
			{
				_Row.Cells.RemoveAt(index);
			}
		}

		public override int Count
		{
			get
			{
				return _Row.Cells.Count;
			}
		}

		public override Control this[int index]
		{
			get
			{
				// Returns the first control in the cell at that index.
				return _Row.Cells[index].Controls[0];
			}
		}

		public override void Clear()
		{
			_Row.Cells.Clear();
		}

		public override int IndexOf(Control value)
		{
			for (int i = 0; i < _Row.Cells.Count; i++)
			{
				// Cells with no controls are skipped, and the match is by reference.
				if (_Row.Cells[i].Controls.Count > 0 && _Row.Cells[i].Controls[0] == value)
				{
					return i;
				}
			}
			return -1;
		}

		public override bool Contains(Control c)
		{
			return (this.IndexOf(c) >= 0);
		}
	}
}
