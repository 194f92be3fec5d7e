using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	/// <summary>
	/// A simple class defining the menu button control.
	/// </summary>
	/// <example>
	///     <code language="C#" title="Adding static menu items (in code behind file)">
	///         <![CDATA[
	///             this.MenuButtonControl1.AddMenuItem("Item 1", "Item1Value");
	///         ]]>
	///     </code>
	/// </example>
	/// <example>
	///     <code language="C#" title="Adding a dynamic menu (in code behind file)">
	///         <![CDATA[
	///             public class DynamicMenu : Brareza.WebControls.IMenuProvider
	///             {
	///                 public Brareza.WebControls.MenuItemControlCollection GetMenuItems(System.Web.UI.Control menu)
	///                 {
	///                     Brareza.WebControls.MenuItemControlCollection results = new Brareza.WebControls.MenuItemControlCollection();
	/// 
	///                     for (int i = 0; i < 10; i ++)
	///                     {
	///                         Brareza.WebControls.MenuItemControl item = new Brareza.WebControls.MenuItemControl();
	///                         item.Text = "Dynamic Item " + i;
	///                         item.Value = "dynamicItemValue" + i;
	///                         results.Add(item);
	///                     }
	/// 
	///                     return results;
	///                 }
	///             } 
	/// 
	///             private void Page_Load(object sender, System.EventArgs e)
	///             {   
	///                 this.MenuButtonControl1.MenuDataProvider = new DynamicMenu();
	///             }
	///         ]]>
	///     </code>
	///</example>
	[RenderCssAndJSFiles(true, true)]
	[InternalReadOnlyHandling()]
	[ToolboxBitmap(typeof(Brareza.WebControls.MenuButtonControl), "MenuButtonControl.MenuButtonControl.bmp")]
	[Designer(typeof(Brareza.WebControls.MenuButtonControlDesigner))]
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:MenuButtonControl runat=server></{0}:MenuButtonControl>")]
	[System.Runtime.InteropServices.Guid("6349577F-969C-45a6-82DC-4AAF26A828BE")]
	public class MenuButtonControl: BrarezaCompositeControl, IHierarchy
	{
		/// <summary>
		/// An object that implements the IMenuProvider interface that will be used to 
		/// provide dynamic menu items to the MenuButtonControl.  The IMenuProvider interface requires
		/// that the GetMenuItems(System.Web.UI.Control menu) method is implemented.
		/// </summary>
		public IMenuProvider MenuDataProvider = null;

		private string _DefaultText = "";
		private string _DefaultData = "";
		private string _Text = "";
		private string _IconUrl = null;
		private string _ClientSideOnMenuButtonClick = null;
		private string _ClientSideOnMenuButtonItemSelect = null;

		private MenuControl menu = new MenuControl();

		private System.Web.UI.HtmlControls.HtmlTable OuterTable = new HtmlTable();
		private System.Web.UI.HtmlControls.HtmlTableRow	row1 = new HtmlTableRow();
		private System.Web.UI.HtmlControls.HtmlTableCell cell1 = new HtmlTableCell();
		private System.Web.UI.HtmlControls.HtmlTableCell cell2 = new HtmlTableCell();

		private Brareza.WebControls.Secure.LabelControl	textLabel = new Brareza.WebControls.Secure.LabelControl();

		private int _defaultIndex = 0;

		private bool readOnly = false;

		/// <summary>
		/// Returns a new MenuButtonControl
		/// </summary>
		public MenuButtonControl()
		{
			// The script manager has to be on, because CreateChildControls and RenderBeginTag
			// register client objects and events through it.
			EnableScriptManager = true;
		}

		/// <summary>
		/// Gets or sets the text of the menu button.
		/// </summary>
		[
		Category("Brareza"),
		Bindable(true), 
		DefaultValue(""), 
		Description("Gets or sets the text of the menu button."),
		Localizable(false)
		]
		public string Text
		{
			get	{ return _Text; }
			set	{ _Text = value; }
		}

		/// <summary>
		/// Gets or sets the url for an optional icon, positioned to the left of the text on the menu button.
		/// </summary>
		[
		Category("Brareza"), 
		Bindable(true), 
		DefaultValue(""), 
		Description("Gets or sets the url for an optional icon, positioned to the left of the text on the menu button."),
		Localizable(false)
		]
		public string IconUrl
		{
			get	{ return _IconUrl; }
			set	{ _IconUrl = value; }
		}

		/// <summary>
		/// Gets or sets the name of a client-side javascript function that is called when the MenuButtonControl is clicked.
		/// </summary>
		/// <example>
		///		<code title="Adding a client-side method (aspx)" language="aspx">
		///			<![CDATA[
		///			function doClick(textString, valueString)
		///			{
		///			    doSomething();
		///			}
		///  
		///			]]>
		///		</code>
		/// </example>
		[
		Category("Brareza"), 
		Bindable(true), 
		DefaultValue(""), 
		Description("Gets or sets the name of a client-side javascript function that is called when the MenuButtonControl is clicked."),
		Localizable(false)
		]
		public string ClientSideOnMenuButtonClick
		{
			get	{ return _ClientSideOnMenuButtonClick; }
			set	{ _ClientSideOnMenuButtonClick = value; }
		}

		/// <summary>
		/// Gets or sets the name of a client-side javascript function that is called when an item in the menu of the MenuButtonControl is clicked
		/// </summary>
		/// <example>
		///		<code title="Adding a client-side method (aspx)" language="aspx">
		///			<![CDATA[
		///			function doSelect(textString, valueString)
		///			{
		///			    SetMenuButtonText(menuButton, textString);
		///			}
		///  
		///			]]>
		///		</code>
		/// </example>
		[
		Category("Brareza"), 
		Bindable(true), 
		DefaultValue(""), 
		Description("Gets or sets the name of a client-side javascript function that is called when an item in the menu of the MenuButtonControl is clicked"),
		Localizable(false)
		]
		public string ClientSideOnMenuButtonItemSelect
		{
			get	{ return _ClientSideOnMenuButtonItemSelect; }
			set	{ _ClientSideOnMenuButtonItemSelect = value; }
		}

		/// <summary>
		/// Gets or sets the index of the menu item that will behave as if it was clicked when the button is clicked. 
		/// </summary>
		/// <example>
		///		<code title="Adding a client-side method (aspx)" language="aspx">
		///			<![CDATA[
		///			function doClick(textString, valueString)
		///			{
		///			    doSomething();
		///			}
		///  
		///			]]>
		///		</code>
		/// </example>
		[
		Category("Brareza"), 
		Bindable(true), 
		DefaultValue(""), 
		Description("Gets or sets the index of the menu item that will behave as if it was clicked when the button is clicked."),
		Localizable(false)
		]
		public int DefaultItemIndex
		{
			get	{ return _defaultIndex; }
			set	{ _defaultIndex = value; }
		}

		/// <summary>
		/// This method is obselete, and has been replaced with the 'DefaultItemIndex' property.
		/// </summary>
		/// 
		[
		EditorBrowsable(EditorBrowsableState.Never),
		System.Obsolete("This method is obsolete, and has been replaced with the 'DefaultItemIndex' property.", true),
		Browsable(false)
		]
		public bool DefaultTextAndDataValue(string Text, string Data)
		{
			bool	returnStatus = false;

			// Empty text or data leaves the stored defaults as they were and returns false. A null
			// argument throws here.
			if ((Text.Length > 0) && (Data.Length > 0))
			{
				_DefaultText = Text;
				_DefaultData = Data;

				returnStatus = true;
			}

			return returnStatus;
		}

		/// <summary>
		/// Gets or sets whether the menu button is read only.
		/// </summary>
		public bool ReadOnly
		{
			get {
				return readOnly;
			}
			set {
				readOnly = value;
			}
		}

		/// <summary>
		/// Populates the control collection.
		/// </summary>
		protected override void CreateChildControls()
		{
			// The table gets a fixed 24px height and collapsed borders so that the icon, text and
			// arrow cells sit as one button.
			OuterTable.Style.Add( System.Web.UI.HtmlTextWriterStyle.BorderCollapse , "collapse");
			OuterTable.Style.Add( "border" , "1px solid #c0c0c0");
			OuterTable.Style.Add( System.Web.UI.HtmlTextWriterStyle.Height , "24px");
			OuterTable.Style.Add( System.Web.UI.HtmlTextWriterStyle.BackgroundImage , ResourceDealer.GetResourceLink("ButtonBackground.gif", "MenuButtonControl"));
			OuterTable.ID = "outerTable";
			OuterTable.Attributes.Add("class", "MenuButton");  

			// The table is registered under "outerTable" so that the client object's mouse
			// handlers can reach it as #thisObj.
			ScriptManager.ClientObjects.AddControl("outerTable", OuterTable, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientEvents.Add(OuterTable, "mouseover", "#thisObj.mouseOverHandler();");
			ScriptManager.ClientEvents.Add(OuterTable, "mouseout", "#thisObj.mouseOutHandler();");

			// cell1 is always created here. OnLoad removes it when IconUrl is null, so it only
			// renders when there is an icon.
			cell1.ID = "cell1";

			row1.Cells.Add(cell1);

			//This is where the textLabel will reside
			cell2.ID = "cell2";
			cell2.Style.Add(System.Web.UI.HtmlTextWriterStyle.PaddingRight , "3px");
			cell2.Style.Add(System.Web.UI.HtmlTextWriterStyle.PaddingLeft , "3px");
			cell2.Style.Add(System.Web.UI.HtmlTextWriterStyle.WhiteSpace , "nowrap");
			// enables tab-ing between cells by making the cells focusable
			cell2.Attributes.Add("tabindex", "0");
			row1.Cells.Add(cell2);
			ScriptManager.ClientObjects.AddControl("textCell", cell2, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
          
			// cell3 holds the drop-down arrow. Clicking it, or pressing Space on it, opens the
			// menu, while cell2 runs the default item.
			HtmlTableCell cell3 = new HtmlTableCell();
			cell3.ID = "cell3";
			cell3.Style.Add("border-left", "1px solid lightgrey");
			// enables tab-ing between cells by making the cells focusable
			cell3.Attributes.Add("tabindex", "0");
			ScriptManager.ClientEvents.Add(cell3, "click", "#thisObj.showMenu();");
			// 32 is "Space" key code
			ScriptManager.ClientEvents.Add(cell3, "keypress", "if (getKeyCode(e) == 32) #thisObj.showMenu();");
			ScriptManager.ClientObjects.AddControl("arrowCell", cell3, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);

			// Add the down arrow to cell3

			HtmlImage img1 = new HtmlImage();
			img1.Src = ResourceDealer.GetResourceLink("DownArrow.gif", "MenuButtonControl");
			cell3.Controls.Add(img1);

			row1.Cells.Add(cell3);

			OuterTable.Rows.Add(row1);

			Controls.Add(OuterTable);

			// The menu opens only from script, and its items are preloaded so that showMenu can
			// display it without a round trip.
			menu.ID = "menu";
			menu.Orientation = MenuOrientation.Vertical;
			menu.EnableViewState = true;
			menu.MenuType = MenuControlType.OpenWithScript;
			menu.EnablePreloading = true;
			this.ScriptManager.ClientObjects.AddControl("menu", menu, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);

			Controls.Add(menu);

			// The base call comes after the children are added, so that anything the base does
			// with Controls sees the table and the menu.
			base.CreateChildControls();
		}

		/// <summary>
		/// Loads the button and adds the event handlers
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				// This test checks only for null. An empty IconUrl still keeps cell1 and adds an
				// image with an empty source.
				if (IconUrl == null)
				{
					this.row1.Cells.Remove(cell1);
				}
				else
				{
					HtmlImage img1 = new HtmlImage();
					img1.Src = IconUrl;
					cell1.Controls.Add(img1);
				}

				// The label text is also set again in OnPreRender, so a change to Text made after
				// Load still reaches the page.
				textLabel.Text = Text;
				cell2.Controls.Add(textLabel);

				// A provider set after OnLoad is not passed to the menu.
				if (MenuDataProvider != null)
				{
					this.menu.DataProvider = MenuDataProvider;
				}
				base.OnLoad(e);
			}
		}

		/// <summary>
		/// On Pre Render
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			textLabel.Text = Text;

			base.OnPreRender(e);
		}

		/// <summary>
		/// Removes the first matching menu item that has its Text attribute equal to the supplied text.
		/// </summary>
		/// <param name="Text">The text of the menu item to remove.</param>
		/// <returns>True if a menu item was removed, False otherwise.</returns>
		public bool RemoveMenuItem(string Text)
		{
			bool	returnStatus = false;

			// The loop breaks right after removing an item, so the collection is never enumerated
			// again after it has changed. Only the first match is removed.
			foreach (MenuItemControl item in menu.MenuItems)
			{
				if (item.Text == Text)
				{
					menu.RemoveItem(item);
					returnStatus = true;
					break;
				}
			}

			return returnStatus;
		}

		/// <summary>
		/// Adds an item to the menu.
		/// </summary>
		/// <param name="Text"></param>
		/// <param name="Data"></param>
		/// <returns></returns>
		public bool AddMenuItem(string Text, string Data)
		{	
			// EnsureChildControls runs first so that the menu exists and is set up before any item
			// is added to it.
			this.EnsureChildControls();
			bool	returnStatus = false;

			// Empty text or data adds nothing and returns false. A null argument throws.
			if ((Text.Length > 0) && (Data.Length > 0))
			{
				MenuItemControl	menuItem = new MenuItemControl();
				menuItem.Text = Text;
				menuItem.Value=Data;
				menu.MenuItems.Add(menuItem);

				returnStatus = true;
			}

			return returnStatus;
		}

		/// <summary>
		/// Adds an item to the menu.
		/// </summary>
		/// <param name="Text"></param>
		/// <param name="Data"></param>
		/// <param name="ReturnMenuItem"></param>
		/// <returns></returns>
		public MenuItemControl AddMenuItem(string Text, string Data, bool ReturnMenuItem)
		{
			this.EnsureChildControls();
			// A new item is always returned. With empty text or data it is returned without being
			// added to the menu.
			MenuItemControl	menuItem = new MenuItemControl();

			if ((Text.Length > 0) && (Data.Length > 0))
			{
				menuItem.Text = Text;
				menuItem.Value=Data;
				menu.MenuItems.Add(menuItem);
			}

			return menuItem;
		}

		/// <summary>
		/// Adds an item to the menu.
		/// </summary>
		/// <param name="menuItem">A menu item control.</param>
		/// <returns></returns>
		public bool AddMenuItem(MenuItemControl menuItem)
		{
			this.EnsureChildControls();
			menu.MenuItems.Add(menuItem);
			return true;
		}

		/// <summary>
		/// Returns actual collection of menu items in control.
		/// </summary>
		[ 
			PersistenceMode(PersistenceMode.InnerDefaultProperty), 
			DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
			NotifyParentProperty (true) 
		]
		public MenuItemControlCollection MenuItems 
		{
			get 
			{
				return this.menu.MenuItems; 
			}
		}

		/// <summary>
		/// Renders the contents of the server control to the specified HTML writer.
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			// Any click on the document hides the menu unless the button itself set clicked on the
			// client for that same click.
			ScriptManager.ClientEvents.Add("document", "click", "if(!#thisObj.clicked) #thisObj.menu.hide(); else #thisObj.clicked = false;");

			// In read-only mode no select or click handlers are wired, so the button shows but
			// does nothing.
			if (!ReadOnly)
			{
				if ((this.ClientSideOnMenuButtonItemSelect != null)  && (this.ClientSideOnMenuButtonItemSelect != String.Empty))
				{
					this.menu.ClientSideOnItemSelect = this.ClientSideOnMenuButtonItemSelect;
				}
				if (!string.IsNullOrEmpty(this.ClientSideOnMenuButtonClick))
				{
					if (this.IconUrl != null)
					{
						// The default item is used only when it exists. For example, with 3 items
						// and DefaultItemIndex 3 no click handler is added. A negative index gets
						// past this test and throws when the item is read.
						if (this.menu.MenuItems.Count > _defaultIndex)
						{
							// The item text and value are escaped before they are placed inside
							// double-quoted JavaScript strings.
							ScriptManager.ClientEvents.Add(this.cell1, "click", this.ClientSideOnMenuButtonClick + "(\"" + HttpUtility.JavaScriptStringEncode(this.menu.MenuItems[_defaultIndex].Text) + "\", \"" + HttpUtility.JavaScriptStringEncode(this.menu.MenuItems[_defaultIndex].Value) + "\");");
						}
						this.ScriptManager.ClientObjects.AddControl("imageCell", this.cell1, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
					}

					if (this.menu.MenuItems.Count > _defaultIndex)
					{
						ScriptManager.ClientEvents.Add(cell2, "click", this.ClientSideOnMenuButtonClick + "(\"" + HttpUtility.JavaScriptStringEncode(this.menu.MenuItems[_defaultIndex].Text) + "\", \"" + HttpUtility.JavaScriptStringEncode(this.menu.MenuItems[_defaultIndex].Value) + "\");");
						ScriptManager.ClientEvents.Add(cell2, "keypress", "if (getKeyCode(e) == 32) " + this.ClientSideOnMenuButtonClick + "(\"" + HttpUtility.JavaScriptStringEncode(this.menu.MenuItems[_defaultIndex].Text) + "\", \"" + HttpUtility.JavaScriptStringEncode(this.menu.MenuItems[_defaultIndex].Value) + "\")");

					}
				}
			}
			// Everything is registered before the base tag renders, so the script manager has it
			// when it writes its output.
			base.RenderBeginTag(writer);
		}

	}
}
