using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Drawing;
using System.Reflection;
using ComponentArt.Web.UI;
using Brareza.WebControls;
using Brareza.Profiling.CodeProfiling;
using Brareza.Common;
using System.Drawing.Design;


namespace Brareza.WebControls
{
	/// <summary>
	/// Renders a menu control to the client.
	/// </summary>
	/// <example>
	/// <h3>
	/// In order to ensure proper skinning, various LookIds and/or CssClasses must be used.  
	/// LookIds are used for the menu items, which are able to have various features such as submenus or buttons.  
	/// CssClasses can be used for the group of menu items.
	/// Using the LookIds and CssClasses works this way: When the DefaultItemLook is created, it should have both a LookId and a CssClass applied to it.  
	/// The skinning JavaScript can pick out the the LookId and grab CSS style points for the background color and font color for the individual menu items. 
	/// It can also pick out the CssClass for menu item dividers and group backgrounds.  It is important to note that the naming of the LookIds and CssClasses for the individual 
	/// menu items must remain the same to ensure that they can be found with the skinning JavaScript. 
	/// The LookIds must be: DefaultItemLook, HoverItemLook, SubMenuItemLook, BreakItemLook
	/// 
	/// Example:
	/// 		Look.LookId = "DefaultItemLook"
	/// 
	/// The CssClass names must be : ContextMenuGroup, ContextMenuItem, ContextMenuItemHover, ContextMenuBreak
	/// 
	/// The skinning file for the MenuControl will look something like this:
	/// 
	/// .ContextMenuGroup {
	///		BACKGROUND-COLOR: #cccccc;
	///		POSITION: absolute
	///	}
	///	.ContextMenuItem {
	///		FONT-SIZE: 9pt;
	///		PADDING-BOTTOM: 4px;
	///		FONT-FAMILY: Tahoma, Verdana, Helvetica, Arial;
	///		CURSOR: hand;
	///		COLOR: #000000;
	///		PADDING-TOP: 3px
	///	}
	///	.ContextMenuItemHover {
	///		BACKGROUND-COLOR: #FFFFFF;
	///		FONT-SIZE: 9pt;
	///		PADDING-BOTTOM: 4px;
	///		FONT-FAMILY: Tahoma, Verdana, Helvetica, Arial;
	///		CURSOR: hand;
	///		COLOR: #333333;
	///		PADDING-TOP: 3px
	///	}
	///	.ContextMenuBreak {
	///		BACKGROUND-COLOR: #FF0000
	///	}
	///	.ContextMenuItemDisabled {
	///		FONT-SIZE: 9pt;
	///		PADDING-BOTTOM: 4px;
	///		FONT-FAMILY: Tahoma, Verdana, Helvetica, Arial;
	///		COLOR: #dddddd;
	///		PADDING-TOP: 3px
	///	}
	///	.ContextMenuItemHoverDisabled {
	///		BACKGROUND-COLOR: #FFFFFF;
	///		FONT-SIZE: 9pt;
	///		PADDING-BOTTOM: 4px;
	///		FONT-FAMILY: Tahoma, Verdana, Helvetica, Arial;
	///		COLOR:  #dddddd;
	///		PADDING-TOP: 3px
	///	}
	///</h3>
	///<h3>MenuControl and its menu items are shown in the example below:</h3>
	///<code>
	///	&lt;%@ Page Language="c#" AutoEventWireup="false"  CodeFile="Page.aspx.cs" Inherits="Page"%&gt;
	///&lt;%@ Register TagPrefix="ASW" Namespace="Brareza.WebControls" Assembly="Brareza.WebControls"%&gt;
	///	&lt;ASW:MenuControl runat="server" id="Menu1" OnItemSelected="Menu1_OnItemSelected" ClientSideOnItemSelect="ClientSideFunc"&gt;
	///		&lt;ASW:MenuItemControl runat="server" text="User File"&gt;
	///			&lt;ASW:MenuItemControl runat="server"  text="Open"&gt;&lt;/ASW:MenuItemControl&gt;
	///			&lt;ASW:MenuItemControl runat="server"  text="Print"&gt;&lt;/ASW:MenuItemControl&gt;
	///			&lt;ASW:MenuItemControl key="Exit" runat="server"  text="Exit" enabled=false&gt;
	///				&lt;ASW:MenuItemControl value="NewEntry" runat="server"  text="new entry"&gt;
	///					&lt;ASW:MenuItemControl runat="server"  text="sub new"&gt;&lt;/ASW:MenuItemControl&gt;
	///				&lt;/ASW:MenuItemControl&gt;
	///				&lt;ASW:MenuItemControl runat="server"  text="new"&gt;&lt;/ASW:MenuItemControl&gt;
	///			&lt;/ASW:MenuItemControl&gt;
	///		&lt;/ASW:MenuItemControl&gt;
	///		&lt;ASW:MenuItemControl runat="server"  text="Edit"&gt;
	///			&lt;ASW:MenuItemControl runat="server"  text="Cut"&gt;&lt;/ASW:MenuItemControl&gt;
	///			&lt;ASW:MenuItemControl runat="server"  text="Copy"&gt;&lt;/ASW:MenuItemControl&gt;
	///			&lt;ASW:MenuItemControl runat="server"  text="Paste"&gt;&lt;/ASW:MenuItemControl&gt;
	///		&lt;/ASW:MenuItemControl&gt;
	///	&lt;/ASW:MenuControl&gt;
	///</code>
	///<h3>This example is shown in the context of a page. The MenuControl is being placed into a "div" to make it
	///an element.  The user can then right-click the element to bring up the menu.</h3>
	///<code>
	///	&lt;%@ Import Namespace="Brareza.NS.StringResourceManagement"%&gt;
	///	&lt;%@ Page Language="C#"  CodeFile="Page.aspx.cs" Inherits="Page" Culture="Auto"%&gt;
	///	&lt;%@ Register Tagprefix="cc1" Namespace="Brareza.WebControls" Assembly="Brareza.WebControls"%&gt;
	///	&lt;html&gt;
	///		&lt;head&gt;
	///			&lt;script language="JavaScript"&gt;
	///				function SetText(){
	///				Label1.innerText = "time: " + new Date() ;
	///				Label2.innerText = Label2.innerText + 1;
	///				}
	///				function MenuSelect(menuControl, menuItem) {
	///				document.getElementById("ExecCommandResult").innerText = 'menu id: '+menuControl.ID+' item id: '+menuItem.ID+' text: '+menuItem.GetProperty('text'); 
	///				}
	///				function ClientSideFunc(item) {
	///				alert("Client Side function!! - item text: " + item.getText());
	///				}
	///			&lt;/script&gt;
	///			&lt;style&gt;
	///				.ContextMenuGroup
	///				{
	///				background-color:#e9e9e9;
	///				position:absolute;
	///				}
	///				.ContextMenuItem
	///				{
	///				color:#000000;
	///				padding-top:3px;
	///				padding-bottom:4px;
	///				font-size:7.5pt;
	///				font-family: Tahoma,Verdana,Helvetica,Arial;
	///				cursor:hand;
	///				}
	///				.ContextMenuItemActive
	///				{
	///				color:#FFFFFF;
	///				padding-top:3px;
	///				padding-bottom:4px;
	///				font-size:7.5pt;
	///				font-family: Tahoma,Verdana,Helvetica,Arial;
	///				background-color: Blue;
	///				cursor:hand;
	///				}
	///				.ContextMenuItemHover
	///				{
	///				color:#FFFFFF;
	///				padding-top:3px;
	///				padding-bottom:4px;
	///				font-size:7.5pt;
	///				font-family: Tahoma,Verdana,Helvetica,Arial;
	///				background-color: #0066cc;
	///				cursor:hand;
	///				}
	///				.ContextMenuBreak
	///				{
	///				background-color:#FF0000;
	///				}
	///			&lt;/style&gt;
	///			&lt;script language="JavaScript"&gt;
	///				function MenuSelect(menuControl, menuItem) {
	///				document.getElementById("ExecCommandResult").innerText = 'menu id: '+menuControl.ID+' item id: '+menuItem.ID+' text: '+menuItem.GetProperty('text'); 
	///				}
	///				function document.ondblclick(){contextMenu1.ShowContextMenu(event.clientX+document.body.scrollLeft , event.clientY+document.body.scrollTop);}
	///			&lt;/script&gt;
	///		&lt;/head&gt;
	///		&lt;body MS_POSITIONING="GridLayout"&gt;
	///			&lt;form id="Page" method="post" runat="server"&gt;
	///				&lt;ASPG:ContextMenu id="contextMenu1" runat="server" ClientSideOnItemSelect="ClientSideFunc" CssClass="ContextMenuGroup" CssClassActive="ContextMenuItemActive" CssClassHover="ContextMenuItemHover"
	///				ExpandDelay="0" ExpandDuration="1" ContextMenu="AlwaysOnPage"&gt;
	///					&lt;ASPG:MenuItem LookId="DefaultItemLook" ImageWidth="16" ImageHeight="16" LeftIconUrl="arrow_down.gif"&gt;
	///						&lt;ASPG:MenuItem Look-LeftImageUrl="file.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="User File"&gt;
	///							&lt;ASPG:MenuItem Look-LeftImageUrl="arrow_right.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="Open"&gt;
	///								&lt;ASPG:MenuItem Look-LeftImageUrl="arrow_right.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="Open1"&gt;&lt;/ASPG:MenuItem&gt;
	///							&lt;/ASPG:MenuItem&gt;
	///							&lt;ASPG:MenuItem Look-LeftImageUrl="printer.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="Print"&gt;&lt;/ASPG:MenuItem&gt;
	///							&lt;ASPG:MenuItem Look-LeftImageUrl="exit.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="Exit" enabled="false"&gt;
	///								&lt;ASPG:MenuItem value="NewEntry" Look-LeftImageUrl="arrow_right.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="new entry"&gt;
	///									&lt;ASPG:MenuItem Look-LeftImageUrl="arrow_right.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="sub new"&gt;&lt;/ASPG:MenuItem&gt;
	///								&lt;/ASPG:MenuItem&gt;
	///								&lt;ASPG:MenuItem Look-LeftImageUrl="file.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" OnClick="MenuLogOut_Click" text="OnClickTest"&gt;&lt;/ASPG:MenuItem&gt;
	///								&lt;ASPG:MenuItem Look-LeftImageUrl="file.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" OnClick="ClientSideFunc" text="ClientSideOnClickTest"&gt;&lt;/ASPG:MenuItem&gt;
	///							&lt;/ASPG:MenuItem&gt;
	///						&lt;/ASPG:MenuItem&gt;
	///						&lt;ASPG:MenuItem Look-LeftImageUrl="file.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="Edit"&gt;
	///							&lt;ASPG:MenuItem Look-LeftImageUrl="Cut.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="Cut"&gt;&lt;/ASPG:MenuItem&gt;
	///							&lt;ASPG:MenuItem Look-LeftImageUrl="Copy.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="Copy"&gt;&lt;/ASPG:MenuItem&gt;
	///							&lt;ASPG:MenuItem Look-LeftImageUrl="file.gif" Look-LeftImageHeight="16" Look-LeftImageWidth="16" text="Paste"&gt;&lt;/ASPG:MenuItem&gt;
	///						&lt;/ASPG:MenuItem&gt;
	///					&lt;/ASPG:MenuItem&gt;
	///				&lt;/ASPG:ContextMenu&gt;
	///				&lt;asp:Label id="Label1" runat="server"&gt;&lt;/asp:Label&gt;&lt;/asp:LinkButton&gt;
	///				&lt;asp:Label id="Label2" runat="server"&gt;0&lt;/asp:Label&gt;
	///				&lt;asp:literal id="ExecCommandResult" runat="server"&gt;Content will be loaded...&lt;/asp:literal&gt;
	///				&lt;DIV id="Div1" onclick="contextMenu1.ShowContextMenu(event.clientX+document.body.scrollLeft , event.clientY+document.body.scrollTop);" runat="server"&gt;Right click here &lt;/DIV&gt;
	///				&lt;DIV id="Div2" onclick="element.suspend(0.01);alert('Timeout is set to 3s');" runat="server"&gt;Slow down event.&lt;/DIV&gt;
	///			&lt;/form&gt;
	///		&lt;/body&gt;
	///	&lt;/html&gt;
	///</code>
	///<h3>The C-Sharp code behind the above page is shown below:</h3>
	///<code>
	///	using System;
	///	using Brareza.NS.Security;
	///	using Brareza.NS.Logging;
	///	using Brareza.WebControls;
	///	
	///	public class Page : Brareza.NS.SrmGui.BaseUI
	///	{
	///		#region Fields
	///		protected System.Web.UI.WebControls.Label Label2;
	///		protected Brareza.WebControls.MenuControl Menu1;
	///		protected System.Web.UI.WebControls.Literal ExecCommandResult;
	///		protected System.Web.UI.HtmlControls.HtmlGenericControl Div2;
	///		protected System.Web.UI.HtmlControls.HtmlGenericControl Div1;
	///		#endregion
	///		
	///		#region Event Handlers
	///		protected void Page_Load(object sender, System.EventArgs e) 
	///		{
	///		Label2.Text = DateTime.Now.ToString();
	///		}
	///		
	///		public void Menu1_OnItemSelected(MenuControl menu, MenuItemControl item)
	///		{
	///		ExecCommandResult.Text = "menu id: "+menu.ID+" item id: " +item.value.ToString()+" text: "+item.text;
	///		}
	///		#endregion
	///	}
	///</code>
	///</example>
	[ToolboxData("<{0}:MenuControl runat=server></{0}:MenuControl>")]
	[ToolboxBitmap(typeof(MenuControl), "MenuControl.MenuControl.bmp")]
	[RenderCssAndJSFiles(true, true)]
	[Designer(typeof(MenuControlDesigner))]
	[DefaultProperty("Text")]
	public class MenuControl : BrarezaCompositeControl
	{

		#region Declarations

		public IMenuProvider DataProvider;

		private ComponentArt.Web.UI.Menu menu = new ComponentArt.Web.UI.Menu();
		private CallBack menuCallback = new CallBack();
		/// <summary>
		/// The resources are looked up by this class's type. This is where "loadingMenu" is read
		/// from during rendering.
		/// </summary>
		private System.Resources.ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

		private string _ClientSideOnItemSelect = string.Empty;
		internal ComponentArt.Web.UI.ItemLook Look;
		internal ComponentArt.Web.UI.ItemLook DefaultItemLook;
		internal ComponentArt.Web.UI.ItemLook BreakItemLook;
		internal ComponentArt.Web.UI.ItemLook DisabledItemLook;
		private MenuControlType _MenuType = MenuControlType.AlwaysOnPage;
		private MenuItemControlCollection _MenuItems = new MenuItemControlCollection();
		private MenuOrientation _menuOrientation = MenuOrientation.Vertical;
		private bool _IconTheme = true;
		private bool _EnablePreloading = true;
		private string script = string.Empty;

		#endregion

		#region Constructor

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public MenuControl()
		{
			EnableScriptManager = true;
		}

		#endregion

		#region Public Properties

		#region Brareza Properties

		/// <summary>
		/// Gets or sets a value indicating whether clicking the MenuControl causes a postback.
		/// </summary>
		/// <value>Type: <see cref="System.Boolean"/>
		/// <br>Default: <b>false</b>.</br>
		/// </value>
		[Category("Brareza"),
		Bindable(true),
       DefaultValue(false),
        Localizable(false),
		Description("Indicates whether the MenuControl should cause a postback when clicked.")]
		public bool EnablePostBackOnSelect
		{
			get { return menu.AutoPostBackOnSelect; }
			set { menu.AutoPostBackOnSelect = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether clicking the MenuControl causes page
		/// validation to occur.
		/// </summary>
		/// <value>Type: <see cref="System.Boolean"/>
		/// <br>Default: <b>true</b>.</br>
		/// </value>
		[Bindable(true),
		Category("Brareza"),
		Description("Gets or sets a value indicating whether clicking the MenuControl causes page validation to occur."),
        DefaultValue(false),
        Localizable(false)]
		public bool EnableValidation
		{
			get { return menu.CausesValidation; }
			set { menu.CausesValidation = value; }
		}

		/// <summary>
		/// Client Side function to call when an item is selected
		/// </summary>
		/// <value>Type: <see cref="System.String"/>
		/// <br>Default: <b>string.Empty</b>.</br>
		/// </value>
		[Bindable(true),
		Description("Client Side function to call when an item is selected."),
		DefaultValue(""),
        Localizable(false),
		Category("Brareza")]
        public string ClientSideOnItemSelect
        {
            get 
            {
                // EnsureChildControls runs first so the inner menu is set up before this value is
                // read or written.
                EnsureChildControls();
                return _ClientSideOnItemSelect; 
            }
            set 
            {
                EnsureChildControls();
                _ClientSideOnItemSelect = value;
            }
        }

		/// <summary>
		/// Gets or sets a MenuControlType value that determines the type of Menu being created.
		/// </summary>
		/// <value>Type: <see cref="Brareza.WebControls.MenuControlType"/>
		/// <br>Default: <b>MenuControlType.None</b>.</br>
		/// </value>
		[Category("Brareza"),
        Bindable(true),
		Description("Gets or sets a MenuControlType value that determines the behavior of this control with regards to how the menu is shown to the user."),
        DefaultValue("None"),
        Localizable(false)]
		public MenuControlType MenuType
		{
			// Each MenuControlType maps to one library ContextMenuType. Unknown values fall back
			// to None, the same as AlwaysOnPage.
			get { return _MenuType; }
			set
			{
				_MenuType = value;
				switch(_MenuType)
				{
					case MenuControlType.RightClickElement:
						menu.ContextMenu = ContextMenuType.ControlSpecific;
						break;

					case MenuControlType.OpenWithScript:
						menu.ContextMenu = ContextMenuType.Custom;
						break;

					case MenuControlType.AlwaysOnPage:
						menu.ContextMenu = ContextMenuType.None;
						break;

					case MenuControlType.RightClickPage:
						menu.ContextMenu = ContextMenuType.Simple;
						break;

					default: 
						menu.ContextMenu = ContextMenuType.None; 
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the Cascading Style Sheet (CSS) class to be used for the 
		/// MenuControl.
		/// </summary>
		/// <value>Type: <see cref="System.String"/>
		/// <br>Default: <b>null</b>.</br>
		/// </value>
		[Category("Brareza"),
		Description("Gets or sets the name of the Cascading Style Sheet (CSS) class to be used for the MenuControl"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false)]
		public string CssClass
		{
			get { return menu.CssClass; }
			set { menu.CssClass = value; }
		}

		/// <summary>
		/// Gets or sets a value that determines whether the MenuControl is enabled.
		/// </summary>
		/// <value>Type: <see cref="System.Boolean"/>
		/// <br>Default: <b>true</b>.</br>
		/// </value>
		[Category("Brareza"),
        Bindable(true),
		Description("Gets or sets a value that determines whether the MenuControl is enabled."),
		DefaultValue(true),
        Localizable(false)]
		public override bool Enabled
		{
			get { return menu.Enabled; }
			set { menu.Enabled = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the server control persists its view state,
		/// and the view state of any child controls it contains, to the requesting client.
		/// </summary>
		/// <value>Type: <see cref="System.Boolean"/>
		/// <br>Default: <b>true</b>.</br>
		/// </value>
		[Category("Brareza"),
        Bindable(true),
		DefaultValue(""),
		Description("Gets or sets a value indicating whether the server control persists its view state, and the view state of any child controls it contains, to the requesting client."),
        Localizable(false)]
		public override bool EnableViewState
		{
			get { return menu.EnableViewState; }
			set { menu.EnableViewState = value; }
		}

		/// <summary>
		/// Gets or sets the client-side id of the control that invokes the context menu.  This
		/// only applies to MenuControlType.RightClickElement controls.
		/// </summary>
		/// <value>Type: <see cref="System.String"/>
		/// <br>Default: <b>empty string</b>.</br>
		/// </value>
		[Category("Brareza"),
		Description("Gets or sets the client-side id of the control that invokes the context menu. This only applies for MenuControlType.RightClickElement menus."),
		DefaultValue(""),
		Bindable(true),
		Localizable(false)]
		public string RightClickElementId
		{
			get 
            {
                // Reads and writes go straight to the library menu's ContextControlId, which
                // matters only for RightClickElement menus.
                EnsureChildControls();
                return menu.ContextControlId; 
            }
			set 
            {
                EnsureChildControls();
                menu.ContextControlId = value; 
            }
		}

		/// <summary>
		/// Gets access to the collection of MenuItemControls.
		/// </summary>
		/// <value>Type: MenuItemControlCollection</value>
		[Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets access to the collection of menu items to be displayed in this MenuControl."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerDefaultProperty),
        Localizable(false)]
		public MenuItemControlCollection MenuItems
		{
			get { return _MenuItems; }
		}

		/// <summary>
		///	Gets or sets whether to enable keyboard control of the Menu.
		/// </summary>
		[Category("Brareza"),
        Bindable(true),
		DefaultValue(true),
		Localizable(false),
		Description("Gets or sets whether to enable keyboard control of the Menu.")]
		public bool EnableKeyboard
		{
			get { return menu.KeyboardEnabled; }
			set { menu.KeyboardEnabled = value; }
		}

		/// <summary>
		/// The Orientation of the Menu.
		/// </summary>
		[
			Category("Brareza"),
            Bindable(true),
            DefaultValue("Vertical"),
			Description("Gets or sets a MenuOrientation value indicating the menu orientation (horizontal or vertical) of the menu."),
            Localizable(false)
		]
		public MenuOrientation Orientation
		{
			get { return _menuOrientation; }
			set { _menuOrientation = value; }
		}

		/// <summary>
		/// Gets or sets a value whether to enable scrolling of the menu of overflow.
		/// </summary>
		[Category("Brareza"),
        Bindable(true),
		Description("Gets or sets a value indicating whether to enable scrolling for this MenuControl's sub-menus."),
		DefaultValue(false),
        Localizable(false)]
		public bool EnableScrolling
		{
			get { return menu.ScrollingEnabled; }
			set { menu.ScrollingEnabled = value; }
		}

		/// <summary>
		/// Skin to apply to the control as listed in the custom skins file
		/// </summary>
		/// <value>Type: <see cref="System.String"/>
		/// <br>Default: <b>string.Empty</b>.</br>
		/// </value>
		[Category("Brareza"),
		Description("Gets or sets the skin to apply to the control."),
		DefaultValue(""),
		Bindable(true),
		Localizable(false)]
		public override string SkinID
		{
			get { return menu.SkinID;}
			set { menu.SkinID = value;}
		}

		/// <summary>
		/// Gets the style properties exposed by the WebControl base class.
		/// </summary>
		/// <value>Type: <see cref="System.Web.UI.CssStyleCollection"/>
		/// <br>Default: <b>null</b>.</br></value>
		[Category("Brareza"),
		Description("Gets a collection of text attributes that will be rendered as a style attribute on the MenuControl."),
		DefaultValue(""),
		Bindable(true),
        Localizable(false)]
		public CssStyleCollection Style
		{
			get { return menu.Style; }
		}

		/// <summary>
		/// Gets or sets the tool tip text displayed when the mouse hovers over the MenuControl.
		/// </summary>
		/// <value>Type: <see cref="System.String"/>
		/// <br>Default: <b>string.Empty</b>.</br>
		/// </value>
		[Category("Brareza"),
		Description("Gets or sets the text displayed when the mouse pointer hovers over the MenuControl."),
		DefaultValue(""),
        Bindable(true),
        Localizable(false)]
		public override string ToolTip
		{
			get { return menu.ToolTip; }
			set { menu.ToolTip = value; }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether the MenuControl should be rendered to
		/// the page.
		/// </summary>
		/// <value>Type: <see cref="System.Boolean"/>
		/// <br>Default: <b>true</b>.</br>
		/// </value>
		[Category("Brareza"),
        Bindable(true),
		Description("Gets or sets a value that indicates whether the MenuControl should be rendered to the page."),
		DefaultValue(true),
        Localizable(false)]
		public bool Visible
		{
			get { return menu.Visible; }
			set { menu.Visible = value; }
		}

        /// <summary>
        ///	Gets or sets whether to enable icon themes for menu item images.
        /// This property is currently not used.
        ///</summary>
		[Category("Brareza"),
        Bindable(true),
		DefaultValue(false),
		Localizable(false),
        Description("This property is currently ignored in <c>MenuControl</c>.")]
		public bool EnableIconTheme
		{
			get { return _IconTheme; }
			set { _IconTheme = value; }
		}

		/// <summary>
		/// Gets or sets whether the MenuItems are loaded when the MenuControl is sent to page 
		/// or through a callback after the page is loaded by the browser
		/// </summary>
		[
			Category("Brareza"),
            Bindable(true),
            DefaultValue(false),
			Description("Gets or sets whether menu items should be loaded when the MenuControl is sent to the page (true) or through a callback after the page is loaded by the browser (false)."),
            Localizable(false)
		]
		public bool EnablePreloading
		{
			get { return _EnablePreloading; }
			set { _EnablePreloading = value; }
		}

		/// <summary>
		/// Gets or sets a string that can be used to setup the MenuControl's data provider from
		/// the aspx page.
		/// </summary>
		[Description("Gets or sets a string that can be used to setup the MenuControl's data provider from the aspx page.")]
		public string DataProviderType
		{
			// Write-only. The value must be a name that Type.GetType can resolve; a type outside
			// this assembly and mscorlib needs its assembly-qualified name. An unresolved name
			// throws here, because throwOnError is true. The type must implement IMenuProvider and
			// have a public parameterless constructor.
			set
			{
				// Get the System.Type instance.
				Type t = Type.GetType(value, true);

				// Get the constructor
				ConstructorInfo constructor;
				try
				{
					constructor = t.GetConstructor(new Type[0]);
				}
				catch (Exception ex)
				{
					throw ex;
				}

				// Construct a new instance with the default constructor.
				DataProvider = (IMenuProvider) constructor.Invoke(new object[0]);
			}
		}

        #endregion

        #endregion


        #region Protected Methods


		/// <summary>
		/// Overridden to accomplish the following:
		/// -Ensures that child controls are set up before the page is rendered.
		/// </summary>
		/// <param name="e">An <seealso cref="System.EventArgs"/>.</param>
		/// <exclude/>
		protected override void OnInit(EventArgs e)
		{
			// Child controls are built during Init, so properties that forward to the inner menu
			// can be applied from markup and code before Load.
			this.EnsureChildControls();
			base.OnInit(e);
		}

		/// <summary>
		/// Overridden to accomplish the following:
		/// -Sets the initial state of the MenuControl.
		/// </summary>
		protected override void CreateChildControls()
		{
			using (CodeProfiler.StartProfiling(GetType().FullName, "CreateChildControls"))
			{
				// This is only the starting orientation. OnLoad sets menu.Orientation again from
				// the Orientation property.
				menu.Orientation = GroupOrientation.Horizontal;
				menu.DefaultGroupItemSpacing = Unit.Pixel(1);
				menu.EnableViewState = EnableViewState;
				menu.ExpandDuration = 20;
				menu.KeyboardEnabled = true;

				Look = new ItemLook();
				DefaultItemLook = new ItemLook();
				BreakItemLook = new ItemLook();


				// A fixed ID keeps the inner menu's ClientID stable and predictable under this
				// control's naming container.
				this.menu.ID = "Menu";

				Controls.Add(menu);
				base.CreateChildControls();
			}
		}

		/// <summary>
		/// Removes a menu item from the MenuItems Collection.
		/// </summary>
		/// <param name="item">An instance of a MenuitemControl.</param>
		public void RemoveItem(MenuItemControl item)
		{
			// Removes the item from both the server collection and the library menu, so the
			// rendered menu and MenuItems stay in sync.
			MenuItems.Remove(item);
            menu.Items.Remove(item.caMenuItem);
		}

		/// <summary>
		/// Overridden to accomplish the following:
		/// -Adds all of the menu items to the menu control.
		/// </summary>
		/// <param name="e">An <seealso cref="System.EventArgs"/>.</param>
		/// <exclude/>
		protected override void OnLoad(EventArgs e)
		{
			using (CodeProfiler.StartProfiling(GetType().FullName, "OnLoad"))
			{
				

				this.menuCallback.ID = "menuCallback";


				// The public Orientation is mapped to the opposite GroupOrientation of the
				// underlying menu. Horizontal becomes Vertical and Vertical becomes Horizontal.
				// The look setup below branches on Orientation, not on menu.Orientation, so
				// changing this pairing changes the layout but not the CSS classes.
				if((int)Orientation==(int)MenuOrientation.Horizontal)
					menu.Orientation=GroupOrientation.Vertical;
				else
					menu.Orientation=GroupOrientation.Horizontal;

				if(Orientation==MenuOrientation.Vertical)
				{
					menu.DefaultGroupCssClass = "ContextMenuGroup";

					DefaultItemLook.LookId = "DefaultItemLook";
					DefaultItemLook.CssClass = "ContextMenuItem";
					DefaultItemLook.HoverCssClass = "ContextMenuItemHover";
					DefaultItemLook.ExpandedCssClass = "ContextMenuItemHover";
					DefaultItemLook.LeftIconWidth = Unit.Pixel(20);
					DefaultItemLook.LeftIconHeight = Unit.Pixel(18);
					DefaultItemLook.LabelPaddingLeft = Unit.Pixel(10);
					DefaultItemLook.LabelPaddingRight= Unit.Pixel(10);
					DefaultItemLook.LabelPaddingTop= Unit.Pixel(3);
					DefaultItemLook.LabelPaddingBottom= Unit.Pixel(4);

					// The submenu look is cloned from the finished default look and then adds only
					// the arrow icon. Changes to DefaultItemLook made after this line do not reach
					// it.
					Look = DefaultItemLook.Clone() as ItemLook;
					Look.LookId = "SubMenuItemLook";
					Look.RightIconWidth = Unit.Pixel(15);
					Look.RightIconUrl = ResourceDealer.GetResourceLink("arrow_right.gif", "MenuControl");

					BreakItemLook.LookId = "BreakItemLook";
					BreakItemLook.CssClass = "ContextMenuBreak";
				}
				else
				{
					menu.CssClass = "MenuGroup";
					menu.DefaultGroupCssClass="ContextMenuGroup";

					DefaultItemLook.LookId = "DefaultItemLook";
					DefaultItemLook.CssClass = "MenuItem";
					DefaultItemLook.HoverCssClass = "MenuItemHover";
					DefaultItemLook.ExpandedCssClass = "MenuItemHover";
					DefaultItemLook.LeftIconWidth = Unit.Pixel(20);
					DefaultItemLook.LeftIconHeight = Unit.Pixel(18);
					DefaultItemLook.LabelPaddingLeft = Unit.Pixel(10);
					DefaultItemLook.LabelPaddingRight= Unit.Pixel(10);
					DefaultItemLook.LabelPaddingTop= Unit.Pixel(3);
					DefaultItemLook.LabelPaddingBottom= Unit.Pixel(4);

					Look = DefaultItemLook.Clone() as ItemLook;
					Look.LookId = "SubMenuItemLook";
					Look.RightIconUrl = ResourceDealer.GetResourceLink("arrow_down.gif", "MenuControl");

					BreakItemLook.LookId = "BreakItemLook";
                    BreakItemLook.ImageUrl = ResourceDealer.GetResourceLink("separator.gif", "MenuControl");
					BreakItemLook.ImageHeight = Unit.Pixel(16);
					BreakItemLook.ImageWidth = Unit.Pixel(9);
					BreakItemLook.CssClass = "ContextMenuBreak";
				}
				// The disabled look is cloned after the orientation branch, so it keeps the sizes
				// and padding of the default look and only changes the CSS classes.
				DisabledItemLook = DefaultItemLook.Clone() as ItemLook;
				DisabledItemLook.LookId = "DisabledItemLook";
				DisabledItemLook.CssClass = "ContextMenuItemDisabled";
				DisabledItemLook.HoverCssClass = "ContextMenuItemHoverDisabled";

				// LookIds are matched by name. Items and the client script refer to
				// "SubMenuItemLook", "BreakItemLook", "DefaultItemLook" and "DisabledItemLook", so
				// these ids and the skin CSS names must stay in step.
				menu.ItemLooks.Add(Look);
				menu.ItemLooks.Add(BreakItemLook);
				menu.ItemLooks.Add(DefaultItemLook);
				menu.ItemLooks.Add(DisabledItemLook);

				// The callback control is only a transport and is kept hidden on the page.
				this.menuCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
				this.menuCallback.Callback += new CallBack.CallbackEventHandler(menuCallback_Callback);

				Controls.Add(menuCallback);

				// An AlwaysOnPage menu is visible without any user action, so its items are always
				// sent with the page, whatever EnablePreloading was set to.
				if(MenuType==MenuControlType.AlwaysOnPage)
				{
					EnablePreloading = true;
				}


				if(EnablePreloading)
				{
					// During the menu callback request the items are not rebuilt here. The
					// callback handler produces them from the provider instead.
					if(!menuCallback.IsCallback)
					{
						// Clearing first keeps the items from doubling when the library menu
						// already holds items, for example from view state.
						menu.Items.Clear();

						//update the menu items from the list of key-value pairs
						if (this.DataProvider!= null)
						{
							using (CodeProfiler.StartProfiling(GetType().FullName, "GetMenu"))
							{
								// A provider replaces any items given in markup. A null result is
								// turned into an empty collection so the count check below works.
								_MenuItems = this.DataProvider.GetMenu();
							}

							//only update if it isn't null, ADIS section might have a set of menu items.  Allow no data provider.
							if (_MenuItems == null)
							{
								_MenuItems = new MenuItemControlCollection();
							}
						}

						// Only OpenWithScript menus may start empty, since script can fill them
						// later. Any other type with no items throws and stops the page.
						if(MenuItems.Count == 0 && MenuType.ToString() != "OpenWithScript")
						{
							throw new Exception("No menu items have been supplied.  At least one menu item must be supplied for this control to render.");
						}
		
						foreach(MenuItemControl item in MenuItems)
						{


							// Items are added as child controls so they take part in the page
							// lifecycle and get a ClientID, which CreateItemJS relies on.
							Controls.Add(item);
							// Children are attached only under enabled top-level items, so a
							// disabled top item shows no submenu. AddMenuItems below does not
							// check Enabled at deeper levels.
							if(item.Enabled && item.MenuItems.Count>0)
							{
								item.caMenuItem.LookId = "SubMenuItemLook";
								AddMenuItems(item.MenuItems, item.caMenuItem);
							}

							menu.Items.Add(item.caMenuItem);
						}
					}

					// Tells the client script that the items are already on the page, so it does
					// not request them through the callback.
					ScriptManager.ClientObjects.ModifyClientObject("menuLoaded", "true");
				}
				base.OnLoad(e);
			}
		}

		/// <summary>
		/// Recursively attaches a collection under a library parent item. Any item with children
		/// gets SubMenuItemLook, which shows the arrow icon.
		/// </summary>
		private void AddMenuItems(MenuItemControlCollection MenuItemCollection, ComponentArt.Web.UI.MenuItem parentItem)
		{
			using (CodeProfiler.StartProfiling(GetType().FullName, "AddMenuItems"))
			{
				foreach(MenuItemControl item in MenuItemCollection)
				{
					Controls.Add(item);
					parentItem.Items.Add(item.caMenuItem);
					if(item.MenuItems.Count>0)
					{
						item.caMenuItem.LookId = "SubMenuItemLook";
						AddMenuItems(item.MenuItems, item.caMenuItem);
					}
				}
			}

		}

		/// <summary>
		/// Explicitly tells the server control to render itself using the supplied 
		/// System.Web.UI.HtmlTextWriter object.
		/// </summary>
		/// <param name="writer">The HtmlTextWriter to render output to.</param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			using (CodeProfiler.StartProfiling(GetType().FullName, "RenderBeginTag"))
			{
				if(!string.IsNullOrEmpty(_ClientSideOnItemSelect))
				{
					// The client event name must match the function generated below as ClientID +
					// "_itemSelect".
					menu.ClientEvents.ItemSelect = new ClientEvent(ClientID+"_itemSelect");
				}

				// A provider that also implements IScriptProvider supplies markup or script that
				// is written straight into the output. It is written at most once per page. The
				// MD5 of its text serves as the key, so several MenuControls sharing one provider
				// script emit it only once.
				if(DataProvider is IScriptProvider)
				{
					script = ((IScriptProvider) DataProvider).Script;

					//encode the menu html data into bytes
					byte[] bytes = Encoding.ASCII.GetBytes(script);
					//hash the menu html bytes
					byte[] scriptHash = new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(bytes);
					//and convert it to a string
					string scriptKey = ByteArrayToString(scriptHash);


					// Registering an empty block under the hash key is only a marker for later
					// controls on the same page. The script itself has already gone out through
					// writer.Write. Registering the real script as well would emit it twice.
					if(!Page.ClientScript.IsClientScriptBlockRegistered(typeof(string),scriptKey))
					{
						//register the menu html
						writer.Write(script);
						//set the script hash to let this control know menu's already been rendered to the page.
						Page.ClientScript.RegisterClientScriptBlock(typeof(string),scriptKey,"");
					}
				}
				
				StringBuilder menuScript = new StringBuilder();
				menuScript.AppendLine("<script type='text/javascript'>");
				menuScript.AppendLine("function "+ClientID+"_menuCallbackComplete(){");
				menuScript.AppendLine(ClientID+".menuCallbackComplete();");
				menuScript.AppendLine("}");

				if(!string.IsNullOrEmpty(_ClientSideOnItemSelect))
				{
					// The wrapper resolves the configured name at run time and passes only the
					// selected item to it. The user function therefore takes one argument, not the
					// library's (menu, args).
					menuScript.AppendLine("function "+ClientID+"_itemSelect(menu, args){");
					menuScript.AppendLine("var func = eval("+_ClientSideOnItemSelect+");");
					menuScript.AppendLine("func(args.get_item());");
					menuScript.AppendLine("}");
				}


				menuScript.AppendLine("</script>");
				writer.Write(menuScript.ToString());

				ScriptManager.ClientObjects.AddDependancy("window.Brareza_WebControls_MenuItemControl");
				ScriptManager.ClientObjects.AddControl("menu",menu,ScriptManager.ClientObject.ServerControlType.ClientObject);
				// The loading text comes from this class's resources under "loadingMenu" and is
				// emitted as a quoted JavaScript string.
				ScriptManager.ClientObjects.ModifyClientObject("loadingText","\""+rm.GetString("loadingMenu") +"...\"");
				ScriptManager.ClientObjects.AddControl("menuCallback",menuCallback,ScriptManager.ClientObject.ServerControlType.ClientObject);


				// Client item objects are created only when items were preloaded. With callback
				// loading, the items do not exist on the client until the callback script adds
				// them.
				int nItemNumber = 0;
				if(EnablePreloading)
				{
					foreach(MenuItemControl thisMenuItem in MenuItems)
					{
						CreateItemJS(menuScript, thisMenuItem, this.ClientID, nItemNumber, "");
						nItemNumber++;	
					}
				}
				// The ID gets "_dom" appended only while the outer tag is written. This gives the
				// wrapper element a different id from the client object that the generated script
				// calls by ClientID. The ID is restored right after, so later script and callbacks
				// still use the plain ClientID.
				this.ID = this.ID + "_dom";
				base.RenderBeginTag(writer);
				this.ID = this.ID.Replace("_dom","");

			}
		}

		/// <summary>
		/// Registers one client-side Brareza_WebControls_MenuItemControl per item and pushes it
		/// onto its parent's menuItemControls. It then binds the object to the matching library
		/// item by index path and recurses depth-first into the children. The script parameter is
		/// passed through only; all output goes through ScriptManager.ClientObjects.ExecuteScript.
		/// </summary>
		private void CreateItemJS(StringBuilder script, MenuItemControl menuItem, string parentId, int nItemNumber, string strItems)
		{
			using (CodeProfiler.StartProfiling(GetType().FullName, "CreateItemJS"))
			{
				this.ScriptManager.ClientObjects.ExecuteScript("window."+ menuItem.ClientID + " = new Brareza_WebControls_MenuItemControl(" + this.menu.ClientID+");");

				this.ScriptManager.ClientObjects.ExecuteScript(parentId + ".menuItemControls.push(" + menuItem.ClientID + ")");
				// strItems accumulates the index path from the root menu. The second top item's
				// first child becomes ".Items(1).Items(0)". The client object for that child is
				// then bound to menuClientId.Items(1).Items(0). The numbers must follow the same
				// order as MenuItems and the items added to the menu in OnLoad.
				strItems = strItems + ".Items(" + nItemNumber + ")";

				this.ScriptManager.ClientObjects.ExecuteScript("window."+ menuItem.ClientID + ".menuItem = "+ this.menu.ClientID + strItems);

				this.ScriptManager.ClientObjects.ExecuteScript("window."+ menuItem.ClientID + ".setId('"+ menuItem.ClientID + "')");

				int childItemNumber = 0;
				foreach(MenuItemControl thisMenuItem in menuItem.MenuItems)
				{
					CreateItemJS(script, thisMenuItem, menuItem.ClientID, childItemNumber, strItems);
					childItemNumber++;	
				}
			}
		}

		/// <summary>
		/// The check is case-insensitive. Any parameter that starts with "&lt;SelectedItems&gt;" is
		/// parsed as a list, and anything else is taken as one id.
		/// </summary>
		private bool isSingleId(string s)
		{
			bool bIsSingleId = true;
			if(s.ToLower().StartsWith("<SelectedItems>".ToLower()))
			{
				bIsSingleId = false;
			}

			return bIsSingleId;
		}

		/// <summary>
		/// The root element must be the document's first node, because FirstChild is used. Only its
		/// direct children named "item" count, and their inner text becomes the id. Ids keep
		/// document order, and duplicates are kept. XmlResolver is null, so external entities and
		/// DTDs are not fetched.
		/// </summary>
		private List<string> getIdsFromStringXml(string xml)
		{
			List<string> idList = new List<string>();
			XmlDocument xd = new XmlDocument();
			xd.XmlResolver = null;
			xd.LoadXml(xml);
			XmlNode selectedItems = xd.FirstChild;
			foreach(XmlNode xn in selectedItems.ChildNodes)
			{
				if(xn.Name == "item")
				{
					string itemId = xn.InnerText;
					idList.Add(itemId);
				}
			}

			return idList;
		}

		/// <summary>
		/// Rebuilds the menu on the client from a callback. An empty parameter, or the text
		/// "undefined" sent by the browser when no argument was given, asks for the default menu. A
		/// single id goes to GetMenu(string). A &lt;SelectedItems&gt; XML list goes to
		/// GetMenu(List&lt;string&gt;). Without a DataProvider, _MenuItems keeps whatever the
		/// control already holds.
		/// </summary>
		private void menuCallback_Callback(Object sender, CallBackEventArgs e)
		{
			if(DataProvider!=null)
			{
				if(e.Parameter == "undefined" || string.IsNullOrEmpty(e.Parameter))
				{
					//this method wil be phased out and just use the default getMenu()
					//since there wil be no way to deliniate the context of the route menu call.
					using (CodeProfiler.StartProfiling(GetType().FullName, "GetMenu"))
					{
						_MenuItems = DataProvider.GetMenu();
					}
				}
				else if(isSingleId(e.Parameter))
				{
					using (CodeProfiler.StartProfiling(GetType().FullName, "GetMenu"))
					{
						_MenuItems = DataProvider.GetMenu(e.Parameter);
					}
				}
				else
				{
					List<string> selectedIds = getIdsFromStringXml(e.Parameter);
					using (CodeProfiler.StartProfiling(GetType().FullName, "GetMenu"))
					{
						_MenuItems = DataProvider.GetMenu(selectedIds);
					}
				}
			}
			
			StringBuilder script = new StringBuilder();
			
			script.AppendLine("<script type='text/javascript'>");
			// The client menu is cleared first, so each callback replaces the items rather than
			// adding to them.
			script.AppendLine(this.ClientID+".clear();");

			// An empty or missing result hides the menu instead of showing an empty group.
			if(_MenuItems!=null && _MenuItems.Count>0)
			{
				foreach(MenuItemControl newMenuItem in _MenuItems)
				{
					// An empty LookID is treated like null, and the item falls back to
					// DefaultItemLook below.
					string lookID = string.Empty;
					if(newMenuItem.LookID!=null && newMenuItem.LookID!=string.Empty)
					{
						lookID = newMenuItem.LookID;
					}

					script.AppendLine("var newItem = new ComponentArt_MenuItem();");

					if(newMenuItem.Value!=null)
					{
						script.AppendLine("newItem.set_id(\""+HttpUtility.JavaScriptStringEncode(newMenuItem.Value.ToString())+"\");");
					}
					if(newMenuItem.Text!=null)
					{
						script.AppendLine("newItem.setProperty('Text', \""+HttpUtility.JavaScriptStringEncode(newMenuItem.Text)+"\");");
					}
					
					if(newMenuItem.ClientSideOnClick!=null && newMenuItem.ClientSideOnClick!=string.Empty)
					{
						//add in (args) if it is omitted
						string clientFunc=string.Empty;
						// If the handler has no "(", the item's Value is passed as a quoted string
						// argument. For example, ClientSideOnClick "Open" with Value 5 becomes
						// Open("5"). A handler that already contains "(" is used exactly as
						// written.
						int firstOpenPar = newMenuItem.ClientSideOnClick.IndexOf("(");
						if(firstOpenPar==-1)
						{
							clientFunc = newMenuItem.ClientSideOnClick + "(\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(newMenuItem.Value)) + "\")";
						}
						else
						{
							clientFunc = newMenuItem.ClientSideOnClick;
						}
						// The command is embedded in a single-quoted JavaScript literal, so it is
						// escaped for that context rather than with JavaScriptStringEncode.
						script.AppendLine("newItem.setProperty('ClientSideCommand', '"+Escaping.Escape(clientFunc, EscapeFor.JavaScriptStringLiteral)+"');");
					}
					
					if(newMenuItem.LeftIconUrl!=null)
					{
						script.AppendLine("newItem.setProperty('Look-LeftIconUrl', \""+HttpUtility.JavaScriptStringEncode(newMenuItem.LeftIconUrl.ToString())+"\");");
					}
					if(newMenuItem.LeftIconHoverUrl!=null)
					{
						script.AppendLine("newItem.setProperty('Look-HoverLeftIconUrl', \""+HttpUtility.JavaScriptStringEncode(newMenuItem.LeftIconHoverUrl.ToString())+"\");");
					}
					if(newMenuItem.RightIconUrl!=null)
					{
						script.AppendLine("newItem.setProperty('Look-RightIconUrl', \""+HttpUtility.JavaScriptStringEncode(newMenuItem.RightIconUrl.ToString())+"\");");
					}
					
					if(lookID!=string.Empty)
					{
						script.AppendLine("newItem.set_lookId(\""+HttpUtility.JavaScriptStringEncode(lookID)+"\");");
					}
					else
					{
						script.AppendLine("newItem.set_lookId('DefaultItemLook');");
					}

					script.AppendLine(this.ClientID + ".menu.addItem(newItem);");
					script.AppendLine("newItem = null;");

					// The parent expression points at the item just added, as the last entry of
					// GetItems(). Children must therefore be appended right after their parent and
					// before the next sibling.
					appendChildren(newMenuItem, this.ClientID + ".menu.GetItems(" + this.ClientID + ".menu.GetItems().length - 1)", script);
				}
				// menuLoaded is set before showMenu so the client knows the items are now present.
				script.AppendLine(this.ClientID + ".menuLoaded = true; "+this.ClientID+".showMenu();");
			}
			else
			{
				script.AppendLine(this.ClientID + ".menu.hide();");
			}
			
			script.AppendLine("</script>");
			e.Output.Write(script);
		}

		private void appendChildren(MenuItemControl parentItem, string parentString, StringBuilder script)
		{
			foreach(MenuItemControl thisItem in parentItem.MenuItems)
			{
				script.AppendLine("var newItem = new ComponentArt_MenuItem();");

				if(thisItem.Value!=null)
				{
					script.AppendLine("newItem.set_id(\""+HttpUtility.JavaScriptStringEncode(thisItem.Value.ToString())+"\");");
				}
				else
				{
					// Child items always set every property, either to a value or to null. The
					// top-level loop above skips null properties instead.
					script.AppendLine("newItem.set_id(null);");
				}
				if(thisItem.Text != null)
				{
					script.AppendLine("newItem.setProperty('Text', \""+HttpUtility.JavaScriptStringEncode(thisItem.Text)+"\");");
				}
				else    // clear the text, in case somebody sets it to null
				{
					script.AppendLine("newItem.setProperty('Text', null);");
				}
				
				if(thisItem.ClientSideOnClick!=null && thisItem.ClientSideOnClick!=string.Empty)
				{
					script.AppendLine("newItem.setProperty('ClientSideCommand', '"+Escaping.Escape(thisItem.ClientSideOnClick, EscapeFor.JavaScriptStringLiteral)+"');");
				}
				else    // clear the event handler, in case somebody sets it to null
				{
					script.AppendLine("newItem.setProperty('ClientSideCommand', null);");
				}
				
				if(thisItem.LeftIconUrl!=null)
				{
					script.AppendLine("newItem.setProperty('Look-LeftIconUrl', \""+HttpUtility.JavaScriptStringEncode(thisItem.LeftIconUrl.ToString())+"\");");
				}
				else    // clear the icon, in case somebody sets it to null
				{
					script.AppendLine("newItem.setProperty('Look-LeftIconUrl', null);");
				}
				
				if(thisItem.LeftIconHoverUrl != null)
				{
					script.AppendLine("newItem.setProperty('Look-HoverLeftIconUrl', \""+HttpUtility.JavaScriptStringEncode(thisItem.LeftIconHoverUrl.ToString())+"\");");
				}
				else    // clear the hover icon, in case somebody sets it to null
				{
					script.AppendLine("newItem.setProperty('Look-HoverLeftIconUrl', null);");
				}
				
				if(thisItem.RightIconUrl!=null)
				{
					script.AppendLine("newItem.setProperty('Look-RightIconUrl', \""+HttpUtility.JavaScriptStringEncode(thisItem.RightIconUrl.ToString())+"\");");
				}
				else  // clear the child icon if set to null
				{
					script.AppendLine("newItem.setProperty('Look-RightIconUrl', null);");
				}
				
				if(thisItem.LookID!=null)
				{
					script.AppendLine("newItem.set_lookId(\""+HttpUtility.JavaScriptStringEncode(thisItem.LookID.ToString())+"\");");
				}
				else // clear the LookId, in case somebody sets it to null
				{
					// Null falls back to DefaultItemLook. An empty string, unlike at the top
					// level, is passed through as the look id.
					script.AppendLine("newItem.set_lookId('DefaultItemLook');");
				}
 
				script.AppendLine(parentString+".addItem(newItem);");
				script.AppendLine("newItem = null;");

				// This is the same "last added item" rule one level deeper. For example, the path
				// grows to X.GetItems(X.GetItems().length - 1) for each level.
				appendChildren(thisItem, parentString + ".GetItems(" + parentString + ".GetItems().length - 1)", script);
			}
		}

		/// <summary>
		/// Builds uppercase hex with two characters per byte. For example, bytes { 0x0A, 0xFF }
		/// give "0AFF". A 16-byte MD5 hash gives a 32-character key.
		/// </summary>
		private static string ByteArrayToString(byte[] arrInput)
		{
			int i;
			StringBuilder sOutput = new StringBuilder(arrInput.Length);
			for (i=0; i < arrInput.Length; i++) 
			{
				sOutput.Append(arrInput[i].ToString("X2"));
			}
			return sOutput.ToString();
		}
        #endregion

    }
}
