using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using ComponentArt.Web.UI;
using System.Web.UI;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Xml;
using Brareza.WebControls.Secure;
using Brareza.WebControls;
using Brareza.Common;
using Brareza.Profiling.CodeProfiling;
using System.Xml.Schema;
using System.Runtime.InteropServices;

namespace Brareza.WebControls
{
	/// <summary>
	/// This control provides an outlined grid control that also has a treeview for groups.
	/// It can be used either in a virtual dialog or statically on the page.
	/// </summary>
	[ToolboxData("<{0}:SelectorControlBase runat=server></{0}:SelectorControlBase>"), Guid("E0945439-667F-4370-905A-CE4344AA3251")]
    [System.Drawing.ToolboxBitmap(typeof(SelectorControlBase), "SelectorControlBase.SelectorControlBase.bmp")]
    [Designer(typeof(SelectorControlBaseDesigner))]
    [RenderCssAndJSFiles(true, true)]
    public class SelectorControlBase : BrarezaCompositeControl, IGridProvider, IProvider
    {
        #region Private Fields
        /// <summary>
        /// Single flag behind both ReadOnly and the inverted Enabled property, so setting either
        /// one changes the other; OnPreRender disables buttons from it and RenderBeginTag sends its
        /// inverse to the client as "enabled".
        /// </summary>
        private bool _ReadOnly;
        /// <summary>
        /// Defaults to 0 and is sent to the client as "idColumn" in RenderBeginTag only when it is
        /// zero or more, so a negative value leaves the client setting untouched.
        /// </summary>
        private int _IdColumnNumber;
        /// <summary>
        /// Defaults to 1 and is sent as "nameColumn" under the same zero-or-more rule as the id
        /// column number.
        /// </summary>
        private int _NameColumnNumber = 1;
        /// <summary>
        /// Data field of the single name column that OnLoad adds when the main grid has no data
        /// provider at load time, which is the ResourceTargetBuilderControl case.
        /// </summary>
        internal string NameColumnDataField = "Col1";
        /// <summary>
        /// Sent to the client in lowercase as "setReturnValue" so the script receives a JavaScript
        /// true or false literal.
        /// </summary>
        private bool _SetDialogModeReturnValue = true;
        /// <summary>
        /// Default address of the open/save page; it reaches the client as "openSaveUrl" only when
        /// EnableOpenSave is on.
        /// </summary>
        private string _OpenSaveUrl = "/brareza/ns/admin/dialogs/OpenSaveControlStandAlone.aspx";
        /// <summary>
        /// StandAlone by default; the mode decides whether the built pieces go inside
        /// selectorWindow (StandAlone) or straight into this control (Dialog, Static), and it is
        /// sent to the client in lowercase as "mode".
        /// </summary>
        private SelectorModes _OperatingMode = SelectorModes.StandAlone;
        /// <summary>
        /// Gates both adding the OK and Cancel buttons to the bottom bar and registering their
        /// click scripts, so turning it off removes the buttons and their handlers together.
        /// </summary>
        private bool _ShowOkCancelButtons = true;
        /// <summary>
        /// Only stored and returned by SelectedObjectId within this class.
        /// </summary>
        private string _SelectedObjectId = string.Empty;
        #endregion

        /// <summary>
        /// Provides the data provider for this control
        /// </summary>
        public ISelectorProvider DataProvider;

		/// <summary>
		/// Gets/Sets the XML to be used for the treeview portion of the control
		/// </summary>
        [Localizable(false), Category("Brareza"), Bindable(true), DefaultValue(""), Description("")]
        [Obsolete("This property is no longer used. (Obsoleted on 08/23/2007)")]
        public XmlDocument TreeXML;

		/// <summary>
		/// Gets/Sets whether to show the selected count text at the bottom.
		/// </summary>
        [Localizable(false), Category("Brareza"), Bindable(true), DefaultValue(""), 
        Description("Enables / Disables the selected count text at the bottom.")]
        public bool EnableSelectedCount;
        /// <summary>
        /// Gets/Sets whether to only have the status panel inform you of the total records found.
        /// This allows the server controls on the page to be enabled/disabled as their containing grid
        /// changes
        /// </summary>
        [Localizable(false), Category("Brareza"), Bindable(true), DefaultValue(""), 
        Description("Enables / Disables the selected count text at the bottom.")]
        public bool EnableSelectedCountRepresentsTotal;
        [Category("Brareza"), Description("Enable / Disables the out of Wording text."), Bindable(true), DefaultValue(""), Localizable(false)]
        public bool EnableOutOfWording;
        /// <summary>
        /// Tells whether to do a client-side grid callback instead of doing a server-side postback when the
        /// page first loads.  This is more efficient for grids that have many rows, but for pages with a lot
        /// of controls on it, it can cause IE to hang for a little bit. So, when this property is false (the
        /// most likely scenario), controls inside the toolbar control (like AddDropDownControl) can run their
        /// first data bind server-side when they may be able to run it client-side.
        /// </summary>
        [Localizable(false), Category("Brareza"), Bindable(true), DefaultValue(""), 
        Description(""), Obsolete("This property is no longer used. (Obsoleted on 08/23/2007)")]
        public bool EnableClientSideInitiatedFirstLoad;

        private bool _EnableStaticPositioning = false;
		/// <summary>
		/// False by default, which keeps the client-side okButton visible and hides the postback
		/// OkSubmit button in RenderBeginTag; true swaps which of the two is hidden.
		/// </summary>
		private bool _EnablePostbackOnOkClick = false;
		/// <summary>
		/// Sent to the client as "saveOnOkClick" in lowercase.
		/// </summary>
		private bool _EnableSavingOnOkClick = false;
        /// <summary>
        /// True by default; sent to the client as "autoNameOnSave".
        /// </summary>
        private bool _EnableAutoNamingOnSave = true;
        /// <summary>
        /// Null means "not set": the EditingTitle getter then copies Title into it on first read.
        /// </summary>
        private string _EditingTitle = null;

        #region Picklist changes
        /// <summary>
        /// Column to show in the picklist column (for string array input)
        /// </summary>
        public string PicklistColumnName;
        /// <summary>
        /// Column number from the left grid that is shown in the picklist
        /// </summary>
        [Description("PicklistColumnIndex is the column number from the left grid that should show up in the picklist.")]
        [Localizable(false), Bindable(true), Category("Brareza"), DefaultValue("")]
        public int PicklistColumnIndex = 1;
        #endregion

        /// <summary>
        /// Heading texts for the grid columns
        /// </summary>
        public IList<string> GridColumnNames = new List<string>();

        #region OpenSave
        /// <summary>
        /// Adds Open and Save As toolbar buttons: on the picklist toolbar when UsePicklist is on,
        /// otherwise on the main grid toolbar; it also makes RenderBeginTag-time client setup
        /// receive "openSaveUrl" during OnLoad.
        /// </summary>
        public bool EnableOpenSave;
        #endregion

        #region DropDown
        /// <summary>
        /// When on, OnLoad puts a labelled drop-down holding GroupTree into the grid toolbar and
        /// RenderBeginTag wires tree node selection to the client refreshGrid function.
        /// </summary>
        public bool EnableFolderDropDown;
        #endregion

        #region Client-side callback function declarations

		/// <summary>
		/// Gets/Sets the client-side function to run when the Ok button is clicked on the selector.
		/// The function must accept 1 arguement that will be an array of row guids.
		/// (new function(eventArgs){})
		/// </summary>
        [Localizable(true), Bindable(true), Category("Brareza"), DefaultValue(""), 
        Description("Gets/Sets the name of a client-side event handler that runs when the Ok button is clicked.")]
        public string ClientSideOnOkClick;
		
		/// <summary>
		/// Gets/Sets the client-side function to run when the client-side saveItem function completes.
		/// </summary>
        [Category("Brareza"), Bindable(true), Localizable(true), DefaultValue(""), 
        Description("Gets/Sets the name of a client-side event handler that runs when the client-side saveItem function completes.")]
        public string ClientSideOnSaveComplete;
		
		/// <summary>
		/// Gets/Sets the client-side function to run when the Cancel button is clicked on the selector.
		/// </summary>
        [Bindable(true), Localizable(true), Category("Brareza"), DefaultValue(""), 
        Description("Gets/Sets the name of a client-side event handler that runs when the Ok button is clicked.")]
        public string ClientSideOnCancelClick;

        #endregion
		
		/// <summary>
		/// Only stored and returned by SelectedNodeGuid within this class.
		/// </summary>
		private Guid _SelectedNodeGuid = Guid.Empty;

		#region Protected Fields
		/// <summary>
		/// Sent to the client as the quoted string "refCount"; protected so derived controls can
		/// assign it before rendering, since nothing here changes it from 0.
		/// </summary>
		protected int refCount = 0;
        [Description("Sets the height for the advanced filter section.  The section will scroll vertically.")]
        [Bindable(true), Category("Brareza"), Localizable(true), DefaultValue("")]
        public Unit AdvancedFilterHeight;
        /// <summary>
        /// Empty by default; OnLoad only copies it to the window header when it is non-empty,
        /// leaving the window's own header text otherwise.
        /// </summary>
        private string _WindowTitle = string.Empty;
        /// <summary>
        /// Empty by default; OnLoad then falls back to a blank icon resource for the window title.
        /// </summary>
        private string _WindowIconUrl = string.Empty;
        /// <summary>
        /// Becomes GroupSelect's default text only when non-empty.
        /// </summary>
        private string _SelectText = string.Empty;
        /// <summary>
        /// Backing flag for UsePicklist; kept consistent with AllowMultipleSelect by both setters.
        /// </summary>
        private bool _UsePicklist;
        private bool _UseStatusPanel;
        /// <summary>
        /// Virtual window that hosts everything in StandAlone mode; Visible, Left, Top, Width,
        /// MinWidth, MinHeight and DisableBackground all read and write this object rather than
        /// this control.
        /// </summary>
        protected VirtualWindowControl selectorWindow = new VirtualWindowControl();
        /// <summary>
        /// Main grid; its ID is always this control's ID plus "_mainGrid", reapplied by OnInit and
        /// the ID setter.
        /// </summary>
        protected GridControl grid = new GridControl();
        private VirtualWindowControl TreeFloater = new VirtualWindowControl();
        /// <summary>
        /// Drop-down that hosts GroupTree in the grid toolbar when EnableFolderDropDown is on.
        /// </summary>
        private CustomDropDownControl GroupSelect = new CustomDropDownControl();
        /// <summary>
        /// Folder tree whose data comes from DataProvider.TreeDataProvider; BindTreeControl marks
        /// it for rebinding.
        /// </summary>
        private TreeViewControl GroupTree = new TreeViewControl();
        /// <summary>
        /// Label in the bottom bar that holds the count; registered on the client as
        /// "selectedNumberCell".
        /// </summary>
        private LabelControl selectedNumber = new LabelControl();
        /// <summary>
        /// Text placed before the folder drop-down as "TreeType: ".
        /// </summary>
        public string TreeType = string.Empty;
        /// <summary>
        /// Plural word substituted for {ResourceType} in the selected-count text.
        /// </summary>
        public string ResourceType = string.Empty;
        public string ResourceTypeSingle = string.Empty;
        private string _AvailableResourceTypeText = string.Empty;
        private string _SelectedResourceTypeText = string.Empty;
        private string _NoResourceTypeFoundText = string.Empty;
        private string _NoResourceTypeSelectedText = string.Empty;
        /// <summary>
        /// Client-side OK button; its click either starts okCallback (picklist mode) or calls
        /// singleGridSubmit, and it is hidden when EnablePostbackOnOkClick is on.
        /// </summary>
        private HtmlInputButton okButton = new HtmlInputButton();
        /// <summary>
        /// Server-side OK button whose Click raises OkClicked through OkSubmit_Click on postback;
        /// hidden unless EnablePostbackOnOkClick is on.
        /// </summary>
        public Button OkSubmit = new System.Web.UI.WebControls.Button();
        private HtmlInputButton cancelButton = new HtmlInputButton();
        /// <summary>
        /// Hidden callback used by the OK flow; OnOkCallback writes the chosen ids and names into
        /// it and the client okClicked function runs when it completes.
        /// </summary>
        private CallBack okCallback = new CallBack();
        /// <summary>
        /// Hidden callback whose server handler saves an open/save XML document; the client
        /// saveComplete function runs when it completes.
        /// </summary>
        private CallBack saveCallback = new CallBack();
        #region Picklist changes
        private VirtualWindowControl openSaveWindow = new VirtualWindowControl();
        /// <summary>
        /// Right-hand picklist grid; its data comes from this control through GetGridData and its
        /// ID is this control's ID plus "_picklistGrid".
        /// </summary>
        protected GridControl picklist = new GridControl();
        #endregion
        private LabelControl lblAdvancedSearch = new LabelControl();
        /// <summary>
        /// Save As button placed on the main grid toolbar when open/save is on without a picklist.
        /// </summary>
        private ToolbarButtonControl saveButton = new ToolbarButtonControl();
        /// <summary>
        /// Open button placed on the main grid toolbar in the same case as saveButton.
        /// </summary>
        private ToolbarButtonControl openButton1 = new ToolbarButtonControl();
        /// <summary>
        /// Save As button placed on the picklist toolbar when open/save is on with a picklist.
        /// </summary>
        private ToolbarButtonControl saveAsButton = new ToolbarButtonControl();
        /// <summary>
        /// Open button placed on the picklist toolbar in the same case as saveAsButton.
        /// </summary>
        private ToolbarButtonControl openButton = new ToolbarButtonControl();
        /// <summary>
        /// The four move buttons exist on every instance but are only added to the page in picklist
        /// mode; each calls a client method and returns false to stop a form submit.
        /// </summary>
        private HtmlInputButton addAll = new HtmlInputButton();
        private HtmlInputButton delButton = new HtmlInputButton();
        private HtmlInputButton addButton = new HtmlInputButton();
        private HtmlInputButton delAll = new HtmlInputButton();
        /// <summary>
        /// Only added to the page when UseStatusPanel is on; if it holds any panels at render time
        /// the client showStatusPanel script is queued.
        /// </summary>
        private StatusPanelControl _StatusPanel = new StatusPanelControl();
        /// <summary>
        /// DataSet that GetGridData hands to the picklist grid; the constructor adds
        /// picklistDataTable as its only table.
        /// </summary>
        private DataSet picklistData = new DataSet();
        /// <summary>
        /// Working picklist rows keyed on ItemGuid; in picklist mode OnLoad replaces this reference
        /// with the first table of the picklist's DataSource, and every picklist callback command
        /// edits it.
        /// </summary>
        private DataTable picklistDataTable = new DataTable();
        #endregion
        #region Private Fields
        /// <summary>
        /// Sent to the client as "openedItemName" when OpenedId is set; nothing in this class
        /// assigns it, so derived controls supply it.
        /// </summary>
        protected string name = string.Empty;
        /// <summary>
        /// Selected rows for the non-picklist case, keyed on ItemGuid; LeftGridSelectedItems adds
        /// to it and OnOkCallback rebuilds it.
        /// </summary>
        private DataTable _SelectedItems = new DataTable();
        /// <summary>
        /// Default of 20 rows, applied by OnLoad to both the main grid and the picklist.
        /// </summary>
        private int _GridPageSize = 20;
        private string _Title = string.Empty;
        /// <summary>
        /// GetCurrentMethod here returns the SelectorControlBase constructor running the
        /// initializer, so resources are looked up under SelectorControlBase's name and assembly
        /// even for derived controls.
        /// </summary>
        protected System.Resources.ResourceManager Resources = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
        #endregion


		#region Constructors
		/// <summary>
		/// Sets up the collections for the selected items
		/// </summary>
		public SelectorControlBase()
		{
            // Every default text comes from the resource manager at construction; callers may
            // overwrite any of them afterwards, and OnLoad reads the current values.
            PicklistColumnName = Resources.GetString("name");
            EnableScriptManager = true;
            // Goes through the MinWidth setter into selectorWindow, which already exists because
            // field initializers run before the constructor body.
            MinWidth = 900;
            TreeType = Resources.GetString("Group");
            SelectText = Resources.GetString("selectOne");
            ResourceType = Resources.GetString("items");
            ResourceTypeSingle = Resources.GetString("item");
            AvailableResourceTypeText = Resources.GetString("availResType");
            SelectedResourceTypeText = Resources.GetString("selectedResType");
            NoResourceTypeFoundText = Resources.GetString("NoResTypeFound");
            NoResourceTypeSelectedText = Resources.GetString("NoResTypeSelected");
            //left (selected items)
            _SelectedItems.Columns.Add("ItemGuid");
            _SelectedItems.Columns.Add("Name");
            _SelectedItems.PrimaryKey = new DataColumn[] { _SelectedItems.Columns["ItemGuid"] };

            // Same two-column, ItemGuid-keyed shape as the selected items table, so picklist
            // callbacks can use Rows.Contains on it.
            picklistDataTable.Columns.Add("ItemGuid");
            picklistDataTable.Columns.Add("Name");
            picklistDataTable.PrimaryKey = new DataColumn[] { picklistDataTable.Columns["ItemGuid"] };
            // Putting the table inside picklistData is what makes GetGridData return these rows to
            // the picklist grid.
            picklistData.Tables.Add(picklistDataTable);
		}
		#endregion

		#region Public Properties
        /// <summary>
        /// Gets/Sets whether the control should be enabled
        /// </summary>
        [Category("Brareza"), Localizable(false), Description("This property is meant to be used by a HierarchyControl or a ReadOnlyControl on the page.  Setting this property manually without having one of those controls will result in not all controls being disabled/enabled correctly.")]
        public bool Enabled
        {
            // Enabled stores the inverse, so Enabled = false is the same as ReadOnly = true.
            set { _ReadOnly = !value; }
            get { return (! _ReadOnly); }
        }
        /// <summary>
        /// Provides an array of the keys for selected items in the grid
        /// </summary>
        [Localizable(false), Category("Brareza"), Description("Provides an array of the keys for selected items in the grid")]
        public string[] SelectedKeys
        {
            // Comes straight from the main grid, so it reflects only the main grid's selection,
            // never the picklist.
            get { return grid.SelectedKeys; }
        }
        /// <summary>
        /// Gets/Sets whether the control is read-only
        /// </summary>
        [Category("Brareza"), Localizable(false), Description("This property is meant to be used by a HierarchyControl or a ReadOnlyControl on the page.  Setting this property manually without having one of those controls will result in not all controls being disabled/enabled correctly.")]
        public bool ReadOnly
        {
            set { _ReadOnly = value; }
            get { return _ReadOnly; }
        }
        /// <summary>
        /// Provides access to the toolbar control above the main grid
        /// </summary>
        [Category("Brareza"), Localizable(false), Description("The toolbar control above the main grid.")]
        public ToolbarControl GridToolbar
        {
            // Returns the main grid's toolbar, which OnLoad also fills with the folder drop-down
            // and, without a picklist, the open/save buttons.
            get { return grid.Toolbar; }
        }

        /// <summary>
        /// Gets/Sets the title for the virtual window in stand-alone mode
        /// </summary>
        [Bindable(true), Localizable(false), Category("Brareza"), DefaultValue(""), Description("Gets/sets the title for the virtual window in stand-alone mode")]
        public string WindowTitle
        {
            get { return _WindowTitle; }
            set { _WindowTitle = value; }
        }
        /// <summary>
        /// Gets/Sets the icon for the virtual window in stand-alone mode
        /// </summary>
        [Bindable(true), Localizable(false), Category("Brareza"), DefaultValue(""), Description("Gets/sets the icon for the virtual window in stand-alone mode")]
        public string WindowIconUrl
        {
            get { return _WindowIconUrl; }
            set { _WindowIconUrl = value; }
        }
        /// <summary>
        /// Gets/Sets the name of a client-side event handler to run when the advanced search clear button is clicked.
        /// </summary>
        [Bindable(true), Localizable(false), Category("Brareza"), DefaultValue(""), Description("Gets or sets the name of the client side function to run when the advanced search clear button is clicked.")]
        public string ClientSideOnAdvancedSearchClearButtonClick
        {
            // Stored on the main grid rather than in this control, so the value lives with the
            // grid.
            get { return grid.ClientSideOnAdvancedSearchClearButtonClick;}
            set { grid.ClientSideOnAdvancedSearchClearButtonClick = value; }
        }
        /// <summary>
        /// Gets or sets the column number which holds the names of the rows in the grid
        /// </summary>
        [Localizable(false), Category("Brareza"), Description("Gets or sets the column number that stores the name of row items in the grid")]
        public int NameColumnNumber
        {
            // Plain storage; RenderBeginTag sends it only if it is zero or more.
            get { return _NameColumnNumber; }
            set { _NameColumnNumber = value; }
        }
        /// <summary>
        /// Gets or sets the column number which holds the ids of the rows in the grid
        /// </summary>
        [Localizable(false), Category("Brareza"), Description("Gets or sets the column number that stores the id of row items in the grid")]
        public int IdColumnNumber
        {
            // Plain storage with the same zero-or-more rule in RenderBeginTag.
            get { return _IdColumnNumber; }
            set { _IdColumnNumber = value; }
        }

        /// <summary>
        /// Gets/Sets whether the control should be visible.
        /// </summary>
        [Category("Brareza"), Description("Gets/Sets whether the control should be visible"), DefaultValue(false)]
        public bool Visible
        {
            // Only the hosting window's visibility is read or written; this control's own Control
            // visibility is not involved.
            get { return selectorWindow.Visible; }
            set { selectorWindow.Visible = value; }
        }
        /// <summary>
        /// Gets/Sets whether to show the clear button in the advanced search area.
        /// </summary>
        public bool ShowAdvancedSearchClear
        {
            // Forwarded to the main grid without any check.
            set { grid.ShowAdvancedSearchClear = value; }
            get { return grid.ShowAdvancedSearchClear; }
        }

        public bool SetDialogModeReturnValue
        {
            // Plain storage; see the field for how the client receives it.
            set { _SetDialogModeReturnValue = value; }
            get { return _SetDialogModeReturnValue; }
        }

        /// <summary>
        /// Gets/Sets whether the advanced search should be shown with close button.
        /// </summary>
        public bool ShowAdvancedSearchClose
        {
            // Forwarded to the main grid without any check.
            set { grid.ShowAdvancedSearchClose = value; }
            get { return grid.ShowAdvancedSearchClose; }
        }
        /// <summary>
        /// Gets/Sets the height for the advanced search area.
        /// </summary>
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty), Description("The height of the advanced search content area.")]
        public Unit AdvancedSearchHeight
        {
            // Forwarded to the main grid; the picklist keeps its own advanced search hidden.
            set { grid.AdvancedSearchHeight = value; }
            get { return grid.AdvancedSearchHeight; }
        }
        /// <summary>
        /// Gets/Sets the text that is shown in the advanced search area.
        /// </summary>
        [Localizable(false), Bindable(true), Category("Brareza"), DefaultValue(""), Description("The text that will show up in the advanced search area.")]
        public string AdvancedSearchHeaderText
        {
            // Forwarded to the main grid.
            set { grid.AdvancedSearchHeaderText = value; }
            get { return grid.AdvancedSearchHeaderText; }
        }
        /// <summary>
        /// Gets/Sets whether the advanced search area is shown or not.
        /// </summary>
        [Bindable(true), Category("Brareza"), DefaultValue(false), Localizable(false), Description("Gets or sets whether the advanced search content area is visible.")]
        public bool ShowAdvancedSearchContent
        {
            // Forwarded to the main grid.
            set { grid.ShowAdvancedSearchContent = value; }
            get { return grid.ShowAdvancedSearchContent; }
        }
        /// <summary>
        /// Gets/Sets a collection of controls to place besides the advanced search title area.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(false), Description("A collection of controls that come after the header text in the advanced search section.")]
        public ControlCollection AdvancedSearchHeaderControls
        {
            // Forwarded to the main grid's collection, so controls added here render inside the
            // grid.
            set { grid.AdvancedSearchHeaderControls = value; }
            get { return grid.AdvancedSearchHeaderControls; }
        }

        /// <summary>
        /// Gets/Sets whether to show the advance search button in the toolbar.
        /// </summary>
        [Bindable(true), DefaultValue(true), Localizable(false), Category("Brareza"), Description("Whether to show the grid's advanced search button in the toolbar.")]
        public bool ShowAdvancedSearchButton
        {
            // Forwarded to the main grid; OnLoad separately forces it off on the picklist.
            set { grid.ShowAdvancedSearchButton = value; }
            get { return grid.ShowAdvancedSearchButton; }
        }
        /// <summary>
        /// Gets/Sets the text to show the criteriaCount.
        /// </summary>
        [Bindable(true), DefaultValue("defined criteria"), Localizable(false), Category("Brareza"), Description("gets/sets the advanced search criteria label text.  This is displayed in the advaned search title area next to the criteria count.")]
        public string CriteriaCountText
        {
            // Forwarded to the main grid.
            set { grid.CriteriaCountText = value; }
            get { return grid.CriteriaCountText; }
        }
        /// <summary>
        /// Gets/Sets the url for the open/save window.
        /// </summary>
        [Category("Brareza"), Description("gets/sets the url of the open/save dialog page")]
        public string OpenSaveUrl
        {
            // Plain storage; see the field for when it reaches the client.
            set { _OpenSaveUrl = value; }
            get { return _OpenSaveUrl; }
        }
        /// <summary>
        /// Gets/Sets the number of criteria that have been defined.
        /// </summary>
        [Bindable(true), DefaultValue("0"), Category("Brareza"), Description("gets/sets the advanced search criteria count.  This is displayed in the advaned search title area."), Localizable(false)]
        public int CriteriaCount
        {
            // Forwarded to the main grid.
            set { grid.CriteriaCount = value; }
            get { return grid.CriteriaCount;}
        }
        /// <summary>
        /// Gets the collection of controls that go into the advanced search area.
        /// </summary>
        [Description("A collection of controls in the advanced search area under the toolbar.")]
        public ControlCollection AdvancedSearchControls
        {
            // The returned collection belongs to the main grid, so adding controls to it places
            // them in the grid's advanced search area.
            get { return grid.AdvancedSearchControls; }
        }

        /// <summary>
        /// Gets/Sets whether to operate as a stand-alone control, or in a target dialog, and will umodify/save the object that it is displaying.
        /// </summary>
        [Bindable(true), Localizable(false), Category("Brareza"), DefaultValue(""), Description("The operating mode of the control.")]
        public SelectorModes OperatingMode
        {
            // Must be set before OnLoad, which builds a different control tree for each mode.
            set { _OperatingMode = value; }
            get { return _OperatingMode; }
        }
        /// <summary>
        /// Gets/Sets whether this Selector control will support selecting multiple values
        /// </summary>
        [Bindable(true), Localizable(false), Category("Brareza"), DefaultValue(""), Description("Gets/Sets whether to allow multiple items to be selected at the same time.")]
        public bool AllowMultipleSelect
        {
            set
            {
                // Single selection cannot feed a picklist, so switching multiple selection off
                // also switches the picklist off; UsePicklist only calls back here when turned on,
                // so the two setters never loop.
                if (value == false)
                {
                    UsePicklist = false;
                }
                // The value itself lives on the main grid, which the getter reads back.
                grid.AllowMultipleSelect = value;
            }
            get { return grid.AllowMultipleSelect; }
        }
        /// <summary>
        /// Gets/Sets the data source provider class as an assembly qualified name
        /// </summary>
        public string DataProviderType
        {
            set
            {
                // The string is an assembly-qualified type name; passing true makes GetType throw
                // when the type cannot be found instead of returning null.
                Type newType = Type.GetType(value, true);
                System.Reflection.ConstructorInfo constructor;
                try
                {
                    // An empty Type array asks for the public parameterless constructor.
                    constructor = newType.GetConstructor(new Type[0]);
                }
                catch (Exception e)
                {
                    throw e;
                }
                // The created object must implement ISelectorProvider or the cast throws; there is
                // no getter, and the result is read back through the DataProvider field.
                DataProvider = (ISelectorProvider)constructor.Invoke(new object[0]);

            }
        }
        /// <summary>
        /// Gets/Sets whether to show the OK and cancel buttons
        /// </summary>
        [Category("Brareza"), Description("Enables whether the Ok and cancel buttons will be shown."), Bindable(true), Localizable(false), DefaultValue("")]
        public bool ShowOkCancelButtons
        {
            // Plain storage; OnLoad and RenderBeginTag read it when adding and wiring the buttons.
            set { _ShowOkCancelButtons = value; }
            get { return _ShowOkCancelButtons; }
        }
        /// <summary>
        /// Gets/Sets whether to have the control appear in a dialog (virtual window) or statically positioned on the page.
        /// </summary>
        [Description("Gets/Sets whether to have the control appear in a virtual dialog or static on a page.")]
        [Category("Brareza"), Bindable(true), DefaultValue(""), Localizable(false)]
        public bool EnableStaticPositioning
        {
            // Plain storage; nothing in this class reads it.
            set { _EnableStaticPositioning = value; }
            get { return _EnableStaticPositioning; }
        }
        /// <summary>
        /// Gets/Sets the minimum height that the virtual dialog can resize to.
        /// </summary>
        [Category("Brareza"), Description("The minimum height that the window can be in pixels."), DefaultValue(""), Localizable(false), Bindable(true)]
        public int MinHeight
        {
            set 
            {
                // Written straight to the window; a value of 0 or less makes the getter fall back
                // to its built-in defaults.
                selectorWindow.MinHeight = value; 
            }
            get 
            {
                // An explicit positive minimum on the window always wins over the defaults below.
                if (selectorWindow.MinHeight > 0) return selectorWindow.MinHeight;
                // Needs Page, so this getter only works once the control is on a page; a missing
                // user agent counts as not containing "msie".
                bool agtIE6 = (Page.Request.UserAgent ?? string.Empty).ToLower().IndexOf("msie") == -1 ? false : true;
                if (agtIE6)
                {
                    // Any agent string containing "msie" gets 500 pixels, e.g. "Mozilla/4.0
                    // (compatible; MSIE 8.0)" lowercases to contain "msie".
                    return 500;
                }
                else
                {
                    // Every other browser gets 493 pixels; OnLoad writes the chosen value back to
                    // the window in StandAlone mode.
                    return 493;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the minimum width that the virtual dialog can resize to.
        /// </summary>
        [Category("Brareza"), Description("The minimum width that the window can be in pixels."), DefaultValue(""), Bindable(true), Localizable(false)]
        public int MinWidth
        {
            // Written to the window; the constructor sets 900 this way.
            set { selectorWindow.MinWidth = value; }
            // A window minimum of 0 or less reads back as 900, matching the constructor's value.
            get { if (selectorWindow.MinWidth > 0) return selectorWindow.MinWidth; return 900; }
        }
        /// <summary>
        /// Gets/Sets whether to disable the background.  Used to show dialog boxes.
        /// </summary>
        [Bindable(true), Category("Brareza"), DefaultValue(""), Localizable(false), Description("Gets/Sets if you want to disable the background.")]
        public bool DisableBackground
        {
            set
            {
                // Child controls are ensured before the window is touched, in both the setter and
                // the getter.
                this.EnsureChildControls();
                selectorWindow.DisableBackground = value;
            }
            get
            {
                this.EnsureChildControls();
                return selectorWindow.DisableBackground;
            }
        }

        //this holds the selected node in the catalog tree
        [Localizable(false), Bindable(true), Category("Brareza"), DefaultValue(""), Description("Gets/Sets the guid of the selected object.")]
        public string SelectedObjectId
        {
            // Plain storage of the selected id string.
            set { _SelectedObjectId = value; }
            get { return _SelectedObjectId; }
        }
        [DefaultValue(""), Category("Brareza"), Bindable(true), Localizable(false), Description("Gets/Sets the guid of the selected object.")]
        public string OpenedId
        {
            // Plain storage; when non-empty RenderBeginTag sends it as "openedItemId" along with
            // the name field.
            set { _OpenedId = value; }
            get { return _OpenedId; }
        }
        [Bindable(true), Category("Brareza"), DefaultValue(""), Description("Gets/Sets the guid of the object to replace when saving  This is used by the ResourceTargetViewControl."), Localizable(false)]
        public string ReplacedId
        {
            // Plain storage; when non-empty RenderBeginTag sends it as "replacedItemId".
            set { _ReplacedId = value; }
            get { return _ReplacedId; }
        }
        private string _OpenedId = string.Empty;
        private string _ReplacedId = string.Empty;

        [Category("Brareza"), Bindable(true), DefaultValue(""), Description("Gets/Sets the empty grid text"), Localizable(false)]
        public string EmptyGridText
        {
            get { return _EmptyGridText;}
            set 
            {
                // Escaped for JavaScript on the way in, so the getter returns the escaped text and
                // OnLoad passes it to the grid unchanged.
                _EmptyGridText = Escaping.Escape(value, EscapeFor.JavaScript); 
            }
        }
        private string _EmptyGridText = string.Empty;

        /// <summary>
        /// gets/sets whether to cause postback on ok click
        /// </summary>
        [Bindable(true), Localizable(false), Category("Brareza"), DefaultValue(""), Description("Gets/Sets whether to cause postback on OK click.")]
        public bool EnablePostbackOnOkClick
        {
            // Plain storage; RenderBeginTag hides okButton when true and OkSubmit when false, and
            // only wires okButton's submit script when false.
            set { _EnablePostbackOnOkClick = value; }
            get { return _EnablePostbackOnOkClick; }
        }
		/// <summary>
		/// Gets whether to run the client-side saveItem function when the Ok button is clicked.
		/// </summary>
        [Category("Brareza"), Bindable(true), Localizable(false), DefaultValue(""), Description("Gets whether the selector should run the client-side function saveItem when OK is clicked.")]
        public bool EnableSavingOnOkClick
        {
            // Plain storage; sent to the client as "saveOnOkClick".
            set { _EnableSavingOnOkClick = value; }
            get { return _EnableSavingOnOkClick; }
        }

        [Bindable(true), Localizable(false), Category("Brareza"), DefaultValue(""), Description("Gets/Sets whether the name of the item to be saved should be automatically generated during a saveItem function.")]
        public bool EnableAutoNamingOnSave
        {
            // Plain storage; sent to the client as "autoNameOnSave".
            get { return _EnableAutoNamingOnSave; }
            set { _EnableAutoNamingOnSave = value; }
        }

		/// <summary>
		/// Gets/Sets the text displayed in the dialog title control when editing an item.
		/// </summary>
        [Localizable(false), Bindable(true), Category("Brareza"), DefaultValue(""), Description("Gets/Sets the text to show in the dialog title control when editing an item.")]
        public string EditingTitle
        {
            // Setting null restores the fallback to Title on the next read.
            set { _EditingTitle = value; }
            get
            {
                // The first read with no explicit value copies the current Title into the field,
                // so later Title changes no longer show here: with Title "A", a read gives "A",
                // and after Title becomes "B" this still returns "A".
                _EditingTitle = _EditingTitle != null ? _EditingTitle : Title;
                return _EditingTitle;
            }
        }

		/// <summary>
		/// Gets whether the selector control is being initialized using a callback.
		/// </summary>
        [Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Gets whether the selector is in a callback.")]
        public bool IsCallback
		{
            // Child controls are ensured first because the answer comes from the main grid; OnInit
            // uses this to decide whether to clear the caches.
            get { EnsureChildControls(); return grid.IsCallback; }
		}
        /// <summary>
        /// Gets/Sets the starting X coordinate for the control
        /// </summary>
        [Localizable(true), Bindable(true), Category("Brareza"), DefaultValue("0"), Description("Gets/Sets the starting X coordinate for the selector window.")]
        public Unit Left
        {
            // Stored on the window; RenderBeginTag sends it as "startX" only when it is not
            // Unit.Empty.
            set { selectorWindow.Left = value; }
            get { return selectorWindow.Left; }

        }
        /// <summary>
        /// Gets/Sets the starting Y coordinate for the control
        /// </summary>
        [Localizable(true), Bindable(true), Category("Brareza"), DefaultValue("0"), Description("Gets/Sets the starting Y coordinate for the selector window.")]
        public Unit Top
        {
            set
            {
                // Stored on the window; RenderBeginTag sends it as "startY" only when it is not
                // Unit.Empty.
                selectorWindow.Top = value;
            }

            get { return selectorWindow.Top; }

        }
        /// <summary>
        /// Gets/Sets the width for the control.
        /// </summary>
        [Localizable(true), Bindable(true), Category("Brareza"), DefaultValue("600"), Description("Gets/Sets the width of the selector window.")]
        public override Unit Width
        {
            set
            {
                // Overrides the control width so it sizes the hosting window, not this control's
                // own style.
                selectorWindow.Width = value;
            }
            get { return selectorWindow.Width; }

        }
        /// <summary>
		/// Gets/Sets the node Guid for the tree control to start with
		/// </summary>
        [Description("The guid of the selected node for the tree."), Bindable(true), DefaultValue(""), Category("Brareza"), Localizable(false)]
        public Guid SelectedNodeGuid
		{
			// Plain storage; nothing in this class reads it.
			set { _SelectedNodeGuid = value; }
			get { return _SelectedNodeGuid; }
		}

		/// <summary>
		/// Gets/Sets the data to use for the selected items
		/// </summary>
        [Localizable(true), DefaultValue(""), Bindable(true), Category("Brareza"), Description("Gets/Sets the selected items.")]
        public DataTable SelectedItems
        {
            set
            {
                // In picklist mode the assigned table is also kept in session under
                // "SelectorPicklist_" plus the control ID.
                if (UsePicklist)
                {
                    Context.Session["SelectorPicklist_" + this.ID] = value;
                }
                // The field is replaced in every mode, but in picklist mode the getter returns
                // picklistDataTable rather than this table.
                _SelectedItems = value;
            }
            get
            {
                using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "GetSelectedItems"))
                {
                    // In picklist mode the selection is whatever rows the picklist currently
                    // holds.
                    if (UsePicklist)
                    {
                        return picklistDataTable;
                    }

                    // Otherwise the main grid's current selection is merged into the stored table
                    // first.
                    return LeftGridSelectedItems;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the data to use for the selected items
        /// </summary>
        public DataTable LeftGridSelectedItems
        {
            get
            {
                // Each selected grid item is merged into _SelectedItems; rows are only ever added
                // here, so earlier selections stay in the table across reads until OnOkCallback
                // clears it.
                foreach (GridItem ri in grid.SelectedItems)
                {
                    //check and see what type the data item is.  If its an array object then its from custom data provider
                    if (ri.DataItem.GetType() == typeof(object[]))
                    {
                        // The ItemGuid primary key lets Contains skip a row already in the table,
                        // e.g. selecting row "g1" twice leaves one "g1" row.
                        if (!_SelectedItems.Rows.Contains(((object[])ri.DataItem)[0]))
                        {
                            DataRow dr = _SelectedItems.NewRow();
                            dr["ItemGuid"] = ((object[])ri.DataItem)[0];
                            dr["Name"] = ((object[])ri.DataItem)[1];
                            _SelectedItems.Rows.Add(dr);
                        }
                    }
                    else if (ri.DataItem.GetType() == typeof(DataRow))
                    {
                        //if not its from a sqldataprovider
                        if (!_SelectedItems.Rows.Contains(((DataRow)ri.DataItem)[0]))
                        {
                            DataRow dr = _SelectedItems.NewRow();
                            dr["ItemGuid"] = ((DataRow)ri.DataItem)[0];
                            dr["Name"] = ((DataRow)ri.DataItem)[1];
                            _SelectedItems.Rows.Add(dr);
                        }
                    }
                }
                // The same table instance is returned each time, so callers see later additions.
                return _SelectedItems;
            }
        }
		/// <summary>
		/// Gets/Sets the page size of the control
		/// </summary>
        [Bindable(true), Localizable(true), Category("Brareza"), DefaultValue(""), Description("Gets/Sets the number of rows for the grid.")]
        public int GridPageSize
        {
            // Plain storage; OnLoad applies it to both grids.
            set { _GridPageSize = value; }
            get { return _GridPageSize; }
        }
		/// <summary>
		/// Gets/Sets the title used for this control when
        /// it's displayed in a virtual dialog
		/// </summary>
        [Bindable(true), Localizable(false), Category("Brareza"), DefaultValue(""), Description("Gets/Sets the title at the top of the control.")]
        public string Title
        {
            // Plain storage; used as the dialog title text, the default EditingTitle and,
            // HTML-encoded, the client "defaultTitle".
            set { _Title = value; }
            get { return _Title; }
        }
		#endregion
        #region Protected Properties
        /// <summary>
        /// Overriden to set the ids for the grid and picklist
        /// </summary>
        public override string ID
        {
            // Reading is unchanged; only the setter adds behavior.
            get { return base.ID; }
            set
            {
                // Both child grid IDs are renamed with the new ID so their client ids stay tied to
                // this control; RenderBeginTag relies on this when it temporarily suffixes the ID.
                base.ID = value;
                grid.ID = value + "_mainGrid";
                picklist.ID = value + "_picklistGrid";
            }
        }
        /// <summary>
        /// Gets/Sets the first text showing in the drop down list.
        /// </summary>
        public string SelectText
        {
            set
            {
                // Plain storage; OnLoad uses it as the drop-down default text only when non-empty.
                _SelectText = value;
            }
            get { return _SelectText; }
        }

        #region Picklist changes
        /// <summary>
        /// Gets/Sets whether to use the picklist control at the right of the grid
        /// </summary>
        public bool UsePicklist
        {
            set {
                // A picklist needs multiple selection on the main grid, so enabling it enables
                // that too.
                if (value)
                {
                    AllowMultipleSelect = true;
                }
                // Turning the picklist off does not turn multiple selection off.
                _UsePicklist = value;
            }
            get { return _UsePicklist; }
        }
        /// <summary>
        /// Gets/Sets whether to use the status panel control to show error/warning messages.
        /// ONLY WORKS WHEN USED STATIC!
        /// </summary>
        public bool UseStatusPanel
        {
            // Plain storage; OnLoad adds and registers the status panel only when it is on.
            set { _UseStatusPanel = value; }
            get { return _UseStatusPanel; }
        }
        #endregion

        #region New Strings
        [Description("Gets/Sets the text for the 'Available resources' label")]
        public string AvailableResourceTypeText
        {
            // Label text above the main grid in picklist mode, shown with a trailing colon.
            set { _AvailableResourceTypeText = value; }
            get { return _AvailableResourceTypeText; }
        }
        [Description("Gets/Sets the text for the 'Selected resources' label")]
        public string SelectedResourceTypeText
        {
            // Label text above the picklist, shown with a trailing colon.
            set { _SelectedResourceTypeText = value; }
            get { return _SelectedResourceTypeText; }
        }
        [Description("Gets/Sets the text for the 'No Resources Found' label")]
        public string NoResourceTypeFoundText
        {
            // Used as the main grid's empty text whenever EmptyGridText is empty.
            set { _NoResourceTypeFoundText = value; }
            get { return _NoResourceTypeFoundText; }
        }
        [Description("Gets/Sets the text for the 'No Resources Selected' label")]
        public string NoResourceTypeSelectedText
        {
            // Used as the picklist's empty text.
            set { _NoResourceTypeSelectedText = value; }
            get { return _NoResourceTypeSelectedText; }
        }
        #endregion
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the StatusPanel object.
        /// </summary>
        [Description("Provides access to a StatusPanelControl at the top of the SelectorControlBase which can be used to inform the user of error and warning conditions.")]
        [Category("Brareza"), Bindable(true), DefaultValue(""), Localizable(false)]
        public StatusPanelControl StatusPanel
        {
            // Always the same instance; it only reaches the page when UseStatusPanel is on.
            get { return _StatusPanel; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Adds attributes to render to the html element
        /// </summary>
        /// <param name="writer"></param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The outer element is always rendered with static positioning, added before the base
            // attributes are written.
            Style.Add(HtmlTextWriterStyle.Position, "static");
            base.AddAttributesToRender(writer);
        }

        /// <summary>
        /// Gets the tag used for display
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                // The whole control renders inside a div.
                return HtmlTextWriterTag.Div;
            }
        }
        /// <summary>
        /// Clears the grid up server side.  This method should be used when modifying the datatable
        /// of the selected items to make sure the grid is cleared.
        /// </summary>
        public void ClearDataCache()
        {
            // Drops both cached data and column definitions on both grids; OnLoad re-adds the
            // columns on every request, so they are rebuilt from the current data.
            grid.ClearGridDataCache();
            grid.ClearGridColumns();
            picklist.ClearGridDataCache();
            picklist.ClearGridColumns();
        }
        /// <summary>
        /// Rebind the tree control. 
        /// </summary>
        public void BindTreeControl()
        {
            // Only flags the tree; the actual rebind is left to the tree control.
            using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "BindTreeControl"))
            {
                GroupTree.NeedsRebind = true;
            }
        }
        #region Picklist changes
        /// <summary>
        /// Clears the grid up server side for the picklist.  This method should be used when modifying the datatable
        /// of the selected items to make sure the grid is cleared.
        /// </summary>
        public void ClearPicklistDataCache()
        {
            // Unlike ClearDataCache, this keeps the picklist columns and both main grid caches.
            picklist.ClearGridDataCache();
        }
        #endregion
        #endregion
        #region Protected Methods
        /// <summary>
        /// Overriden to create the selector control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // The grid IDs and data key fields are fixed before base.OnInit, so they are set
            // before the grids initialise through the base call.
            grid.ID = this.ID + "_mainGrid";
            grid.EnableContextMenu = false;
            grid.DataKeyField = "ItemGuid";
            picklist.DataKeyField = "ItemGuid";
            picklist.ID = this.ID + "_picklistGrid";
            // Only on a first, non-callback request are the grid caches cleared, so later
            // postbacks and callbacks keep their cached data.
            if (!Page.IsPostBack && !IsCallback)
            {
                ClearDataCache();
            }
            base.OnInit(e);
        }
        /// <summary>
        /// Creates the client-side object.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // Both toolbars are fixed at 25 pixels high on every load.
            picklist.Toolbar.Height = Unit.Pixel(25);
            grid.Toolbar.Height = Unit.Pixel(25);
            // The profiler scope covers the whole layout build and is disposed when it ends.
            using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                #region Picklist changes
                if (UsePicklist)
                {
                    // The picklist asks this control for its data, so GetGridData supplies
                    // picklistData.
                    picklist.DataProvider = this;
                    // Requires the picklist's DataSource to be a DataSet with a table; from here
                    // on picklistDataTable is that table, which the picklist callbacks edit and
                    // OnPreRender binds.
                    picklistDataTable = ((DataSet)picklist.DataSource).Tables[0];
                }
                #endregion

                // A window manager with the fixed ID "vwmc" is added on every load, before the
                // data provider check.
                VirtualWindowManagerControl vwmc = new VirtualWindowManagerControl();
                vwmc.ID = "vwmc";
                Controls.Add(vwmc);

                // Nothing is laid out without a provider; the grid, tree, open/save and
                // selected-id code all read through it.
                if (DataProvider == null)
                {
                    throw new Exception("Selector: You must provide a data provider for the selector.");
                }

                if (OperatingMode == SelectorModes.StandAlone)
                {
                    #region Setup VirtualWindow
                    // An empty WindowTitle leaves the window header untouched.
                    if (!string.IsNullOrEmpty(WindowTitle))
                    {
                        selectorWindow.HeaderText = WindowTitle;
                    }
                    if (!string.IsNullOrEmpty(WindowIconUrl))
                    {
                        selectorWindow.TitleIconUrl = WindowIconUrl;
                    }
                    else
                    {
                        // Without a custom icon the window gets a blank icon resource.
                        selectorWindow.TitleIconUrl = ResourceDealer.GetResourceLink("emptyIcon.gif", "VirtualWindowControl");
                    }
                    // Scrolling is off on the window; the grids scroll instead, their scrollbar
                    // mode being set on later.
                    selectorWindow.EnableHorizontalScrolling = false;
                    selectorWindow.EnableVerticalScrolling = false;
                    selectorWindow.EnableFixedSizingAfterLoad = true;
                    // Writes the computed default (500 or 493) back into the window when no
                    // positive minimum was set.
                    selectorWindow.MinHeight = MinHeight;
                    #endregion
                }
                if ((OperatingMode == SelectorModes.StandAlone) || (OperatingMode == SelectorModes.Dialog))
                {
                    #region Setup the standard dialog stuff
                    // StandAlone and Dialog both get a title control registered on the client as
                    // "dialogTitle"; Static mode gets a border instead.
                    DialogTitleControl dtc = new DialogTitleControl();
                    dtc.ID = "dtc";
                    ScriptManager.ClientObjects.AddControl("dialogTitle", dtc, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                    dtc.Text = this.Title;
                    if (OperatingMode == SelectorModes.StandAlone)
                    {
                        // StandAlone puts the title inside the window; Dialog puts it directly in
                        // this control.
                        selectorWindow.Controls.Add(dtc);
                    }
                    else if (OperatingMode == SelectorModes.Dialog)
                    {
                        Controls.Add(dtc);
                    }
                    #endregion
                }
                else
                {
                    // Static mode draws a silver border around the whole control.
                    this.Style.Add("border", "1px solid silver");
                }
                #region StatusPanel
                if (UseStatusPanel)
                {
                    // The panel is padded 13 pixels on each side and registered as the client
                    // object "statusPanel".
                    _StatusPanel.ID = "spc";
                    _StatusPanel.Style.Add("padding-left", "13px");
                    _StatusPanel.Style.Add("padding-right", "13px");
                    ScriptManager.ClientObjects.AddControl("statusPanel", _StatusPanel, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                    // Three warning texts are sent to the client as quoted strings for its
                    // reference warning display.
                    ScriptManager.ClientObjects.ModifyClientObject("refWarning1", "\"" + this.Resources.GetString("refWarning1") + "\"");
                    ScriptManager.ClientObjects.ModifyClientObject("refWarning2", "\"" + this.Resources.GetString("refWarning2") + "\"");
                    ScriptManager.ClientObjects.ModifyClientObject("refWarning3", "\"" + this.Resources.GetString("refWarning3") + "\"");
                    // The panel follows the same placement rule as the title: inside the window in
                    // StandAlone mode, directly in the control otherwise.
                    if (OperatingMode == SelectorModes.StandAlone)
                        selectorWindow.Controls.Add(_StatusPanel);
                    else
                        Controls.Add(_StatusPanel);

                    ScriptManager.ClientObjects.ModifyClientObject("refWarning1", "\"" + this.Resources.GetString("refWarning1") + "\"");
                }
                #endregion


                // The grid area is a div registered on the client as the HTML element "gridDiv".
                HtmlGenericControl gridDiv = new HtmlGenericControl("div");
                gridDiv.ID = "gridDiv";
                if (OperatingMode != SelectorModes.Static)
                {
                    // Outside Static mode the div is absolutely positioned 40 pixels from the top,
                    // 42 from the bottom and 11 from each side of its container.
                    gridDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                    gridDiv.Style.Add(HtmlTextWriterStyle.Top, "40px");
                    gridDiv.Style.Add("bottom", "42px");
                    gridDiv.Style.Add("left", "11px");
                    gridDiv.Style.Add("right", "11px");
                }
                ScriptManager.ClientObjects.AddControl("gridDiv", gridDiv, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
                HtmlTable table = new HtmlTable();
                HtmlTableRow row = new HtmlTableRow();
                table.Style.Add(HtmlTextWriterStyle.Width, "100%");
                // Only agents containing "msie 6.0" skip the 100% table height; every other agent
                // gets it.
                bool agtIE6 = (Page.Request.UserAgent ?? string.Empty).ToLower().IndexOf("msie 6.0") == -1 ? false : true;
                if (!agtIE6)
                {
                    table.Style.Add(HtmlTextWriterStyle.Height, "100%");
                }

                // The layout table is white and relatively positioned so absolutely placed grid
                // parts are measured against it.
                table.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
                table.Style.Add(HtmlTextWriterStyle.Position, "relative");

                #region Picklist changes
                if (UsePicklist)
                {
                    // In picklist mode a title row precedes the grid row, with three cells that
                    // line up with the main grid, the move buttons and the picklist below.
                    HtmlTableRow colTitleRow = new HtmlTableRow();
                    HtmlTableCell availColTitle = new HtmlTableCell();
                    availColTitle.Style.Add(HtmlTextWriterStyle.Padding, "2px 0px 3px 3px");
                    availColTitle.Style.Add(HtmlTextWriterStyle.Height, "16px");
                    LabelControl availTitle = new LabelControl();
                    availTitle.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    availTitle.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
                    availTitle.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                    availTitle.Text = AvailableResourceTypeText + ":";
                    availColTitle.Controls.Add(availTitle);
                    colTitleRow.Cells.Add(availColTitle);
                    //add a spacer between the two titles that corresponds to the size of the control below
                    HtmlTableCell spacerCell = new HtmlTableCell();
                    colTitleRow.Cells.Add(spacerCell);
                    //add the right column with label
                    HtmlTableCell selColTitle = new HtmlTableCell();
                    selColTitle.Style.Add(HtmlTextWriterStyle.Padding, "2px 0px 3px 3px");
                    selColTitle.Style.Add(HtmlTextWriterStyle.Height, "16px");
                    LabelControl selTitle = new LabelControl();
                    selTitle.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    selTitle.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
                    selTitle.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                    selTitle.Text = SelectedResourceTypeText + ":";
                    selColTitle.Controls.Add(selTitle);
                    colTitleRow.Cells.Add(selColTitle);
                    table.Rows.Add(colTitleRow);
                }
                #endregion

                // Cell that holds the main grid, aligned to the top with a silver border.
                HtmlTableCell cell = new HtmlTableCell();
                cell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
                cell.Style.Add(HtmlTextWriterStyle.Position, "relative");
                cell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                cell.Style.Add("border", "1px solid silver");



                // Small two-cell table holding the folder label and the drop-down; it goes into
                // the grid toolbar's left controls.
                HtmlTable cellTable = new HtmlTable();
                cellTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                HtmlTableRow cellRow = new HtmlTableRow();
                HtmlTableCell labelCell = new HtmlTableCell();
                labelCell.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");
                HtmlTableCell comboCell = new HtmlTableCell();
                if (EnableFolderDropDown)
                {
                    // The label shows TreeType followed by ": ", e.g. "Group: ".
                    LabelControl label = new LabelControl();
                    label.Text = TreeType + ": ";
                    label.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                    label.Style.Add(HtmlTextWriterStyle.MarginLeft, "5px");
                    label.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                    label.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    label.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                    labelCell.Controls.Add(label);

                    #region Add the select folder control
                    // The drop-down is 200 pixels wide, opens 400 pixels wide and at most 400
                    // pixels high.
                    GroupSelect.ID = "groupSelect";
                    GroupSelect.Width = Unit.Pixel(200);
                    GroupSelect.DropDownWidth = Unit.Pixel(400);
                    if (!string.IsNullOrEmpty(this.SelectText))
                        GroupSelect.DefaultText = this.SelectText;
                    GroupSelect.EnableBackgroundShadow = false;
                    GroupSelect.DropDownMaxHeight = 400;
                    // The tree is read-only in the drop-down: no drag-and-drop and no node
                    // editing.
                    GroupTree.EnableDragAndDrop = false;
                    GroupTree.EnableNodeEditing = false;
                    using (CodeProfiler cptd = CodeProfiler.StartProfiling(this.GetType().FullName, "TreeDataProvider"))
                    {
                        // The tree takes its nodes from the selector provider's tree provider.
                        GroupTree.DataProvider = DataProvider.TreeDataProvider;
                    }
                    GroupTree.ID = "groupTree";
                    // Registered as "groupTree" so RenderBeginTag's script can reach the tree
                    // element to set its overflow.
                    ScriptManager.ClientObjects.AddControl("groupTree", GroupTree, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                    GroupSelect.Controls.Add(GroupTree);
                    comboCell.Controls.Add(GroupSelect);
                    #endregion
                    cellRow.Cells.Add(labelCell);
                    cellRow.Cells.Add(comboCell);
                    cellTable.Rows.Add(cellRow);
                    // Both cells go into the table only in this branch, so without the drop-down
                    // nothing is added to the toolbar.
                    grid.Toolbar.LeftControls.Add(cellTable);
                }


                // The main grid is stripped to a plain list: no edit, refresh, delete, grouping or
                // column picker, with its own internal callbacks and scrollbars always on.
                grid.PageSize = GridPageSize;
                grid.ShowEdit = false;
                grid.ShowRefresh = false;
                grid.ShowDelete = false;
                grid.AllowGrouping = false;
                grid.ShowAddRemoveColumns = false;
                grid.UseInternalGridCallback = true;
                grid.ScrollbarMode = ScrollbarModes.On;
                // The caller's escaped empty text wins; otherwise the resource text for "nothing
                // found" is used.
                if (string.IsNullOrEmpty(EmptyGridText))
                {
                    grid.EmptyGridText = this.NoResourceTypeFoundText;
                }
                else
                {
                    grid.EmptyGridText = this.EmptyGridText;
                }
                using (CodeProfiler cppsvr = CodeProfiler.StartProfiling(this.GetType().FullName, "GridDataProvider"))
                {
                    // A ResourceTargetBuilderControl loads with no grid provider, which sends
                    // OnLoad down the single-name-column branch and makes grid_GridBeforeCallback
                    // clear the cache; OnOkCallback assigns the provider later.
                    if (!(this is ResourceTargetBuilderControl))
                    {
                        grid.DataProvider = DataProvider.GridDataProvider;
                    }
                    else
                    {
                        grid.DataProvider = null;
                    }
                }
                // Every main grid callback first passes through grid_GridBeforeCallback, which
                // applies folder selection and filter XML.
                grid.GridBeforeCallback += new GridCallbackEventHandler(grid_GridBeforeCallback);

                cell.Controls.Add(grid);
                row.Cells.Add(cell);

                #region Picklist changes
                if (UsePicklist)
                {
                    // Middle column holding the four move buttons stacked and centred, 30 pixels
                    // wide, with padding that keeps them clear of the grid headers and footers.
                    HtmlTableCell addButtonsCell = new HtmlTableCell();
                    addButtonsCell.Style.Add(HtmlTextWriterStyle.Padding, "42px 3px 60px 3px");
                    addButtonsCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    addButtonsCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
                    addButtonsCell.Style.Add(HtmlTextWriterStyle.Width, "30px");
                    addAll.Style.Add(HtmlTextWriterStyle.Margin, "auto");
                    addAll.Style.Add(HtmlTextWriterStyle.Display, "block");
                    addAll.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                    addAll.Style.Add(HtmlTextWriterStyle.Width, "30px");
                    // Each button calls a method on the client object named by ClientID and
                    // returns false so the page does not submit.
                    addAll.Attributes.Add("onclick", ClientID + ".addAllItems(); return false;");
                    addAll.Value = ">>";
                    addButtonsCell.Controls.Add(addAll);
                    addButton.Style.Add(HtmlTextWriterStyle.Margin, "auto");
                    addButton.Style.Add(HtmlTextWriterStyle.Display, "block");
                    addButton.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                    addButton.Style.Add(HtmlTextWriterStyle.Width, "30px");
                    addButton.Attributes.Add("onclick", ClientID + ".addItems(); return false;");
                    addButton.Value = ">";
                    addButtonsCell.Controls.Add(addButton);
                    delButton.Style.Add(HtmlTextWriterStyle.Margin, "auto");
                    delButton.Style.Add(HtmlTextWriterStyle.Display, "block");
                    delButton.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                    delButton.Style.Add(HtmlTextWriterStyle.Width, "30px");
                    delButton.Attributes.Add("onclick", ClientID + ".removeItems(); return false;");
                    delButton.Value = "<";
                    addButtonsCell.Controls.Add(delButton);
                    delAll.Style.Add(HtmlTextWriterStyle.Margin, "auto");
                    delAll.Style.Add(HtmlTextWriterStyle.Display, "block");
                    delAll.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                    delAll.Style.Add(HtmlTextWriterStyle.Width, "30px");
                    delAll.Attributes.Add("onclick", ClientID + ".removeAllItems(); return false;");
                    delAll.Value = "<<";
                    addButtonsCell.Controls.Add(delAll);

                    // Right-hand cell for the picklist, 260 pixels wide on a light blue
                    // background.
                    HtmlTableCell rightListCell = new HtmlTableCell();
                    rightListCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
                    rightListCell.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    rightListCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "aliceblue");
                    rightListCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                    rightListCell.Style.Add("border", "1px solid silver");
                    rightListCell.Style.Add(HtmlTextWriterStyle.Width, "260px");
                    if (EnableOpenSave)
                    {
                        // Save As and Open both call openOpenSaveWindow; their Value, "save" or
                        // "open", is the only difference between them.
                        saveAsButton.LeftIconUrl = ResourceDealer.GetResourceLink("icon_save.gif", "ToolbarControl");
                        saveAsButton.Text = this.Resources.GetString("SaveAs");
                        saveAsButton.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
                        saveAsButton.Style.Add(HtmlTextWriterStyle.PaddingRight, "3px");
                        saveAsButton.Style.Add(HtmlTextWriterStyle.PaddingLeft, "3px");
                        saveAsButton.Value = "save";
                        saveAsButton.ClientSideOnClick = this.ClientID + ".openOpenSaveWindow";
                        picklist.Toolbar.ToolbarButtons.Add(saveAsButton);

                        // A separator keeps the two buttons apart on the picklist toolbar.
                        ToolbarSeparatorControl sep = new ToolbarSeparatorControl();
                        picklist.Toolbar.ToolbarButtons.Add(sep);

                        openButton.Text = this.Resources.GetString("open");
                        openButton.LeftIconUrl = ResourceDealer.GetResourceLink("icon_open.gif", "ToolbarControl");
                        openButton.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
                        openButton.Value = "open";
                        openButton.ClientSideOnClick = this.ClientID + ".openOpenSaveWindow";
                        picklist.Toolbar.ToolbarButtons.Add(openButton);
                    }
                    // The picklist is a bare list: no view state, search, edit, grouping, context
                    // menu or delete, and it does not fill its container.
                    picklist.PageSize = GridPageSize;
                    picklist.EnableViewState = false;
                    picklist.ShowEdit = false;
                    picklist.ShowRefresh = false;
                    picklist.ShowAdvancedSearchButton = false;
                    picklist.ShowSearch = false;
                    picklist.AllowGrouping = false;
                    picklist.EnableContextMenu = false;
                    picklist.AllowEdit = false;
                    picklist.ShowDelete = false;
                    picklist.FillContainer = false;
                    picklist.UseInternalGridCallback = true;
                    picklist.DataKeyField = "ItemGuid";
                    picklist.ScrollbarMode = ScrollbarModes.On;

                    // Shown when no items have been moved to the picklist.
                    picklist.EmptyGridText = NoResourceTypeSelectedText;
                    picklist.CssClassRow = "SelectorRow";
                    picklist.CssClassAlternatingRow = "SelectorRowEvens";
                    //add the datakey column
                    GridControlColumn idColumn = new GridControlColumn();
                    idColumn.Visible = false;
                    idColumn.EnableSearching = false;
                    idColumn.DataField = "ItemGuid";
                    picklist.GridControlColumns.Add(idColumn);
                    //add the other column
                    GridControlColumn nameColumn = new GridControlColumn();
                    nameColumn.DataField = "Name";
                    nameColumn.HeadingText = PicklistColumnName;
                    picklist.GridControlColumns.Add(nameColumn);

                    rightListCell.Controls.Add(picklist);
                    row.Cells.Add(addButtonsCell);
                    row.Cells.Add(rightListCell);
                    // Picklist callbacks are interpreted as commands by
                    // picklist_GridBeforeCallback.
                    picklist.GridBeforeCallback += new GridCallbackEventHandler(picklist_GridBeforeCallback);
                    // Double-clicking a picklist row removes it, and each picklist callback
                    // completion refreshes the count.
                    picklist.ClientSideOnRowDoubleClick = this.ClientID + ".removeItems";
                    picklist.ClientSideOnCallbackComplete = this.ClientID + ".updateSelectedCount";
                }
                else if (!EnableSelectedCountRepresentsTotal)
                {
                    // Without a picklist, and when the count shows selections rather than a total,
                    // each cell click refreshes the count.
                    grid.ClientSideOnCellClick = this.ClientID + ".updateSelectedCount";
                }
                #endregion

                table.Rows.Add(row);
                gridDiv.Controls.Add(table);
                // StandAlone puts the grid area inside the window; the other modes put it directly
                // in this control.
                if (OperatingMode == SelectorModes.StandAlone)
                {
                    selectorWindow.Controls.Add(gridDiv);
                }
                else
                {
                    Controls.Add(gridDiv);
                }

                // The first main grid column is always a hidden, unsearchable ItemGuid key column,
                // which is why the loop below starts at data column 1.
                GridControlColumn gcc = new GridControlColumn();
                gcc.Visible = false;
                gcc.DataField = "ItemGuid";
                gcc.EnableSearching = false;
                grid.GridControlColumns.Add(gcc);
                grid.DataKeyField = gcc.DataField;
                // Callback ids for the grid's context menu use the ItemGuid value.
                grid.UseDataKeyFieldValueForContextMenuCallbackIDs = true;

                if (grid.DataProvider != null)
                {
                    // Every data column after the first becomes a visible grid column; the grid's
                    // DataSource must be a DataSet whose first table holds the key in column 0.
                    for (int i = 1; i < ((DataSet)grid.DataSource).Tables[0].Columns.Count; i++)
                    {
                        GridControlColumn cc = new GridControlColumn();
                        cc.DataField = ((DataSet)grid.DataSource).Tables[0].Columns[i].ColumnName;
                        // A heading from GridColumnNames is used when the list reaches this
                        // column, e.g. columns ItemGuid, Name, Created with GridColumnNames
                        // ["Title"] give the headings "Title" and "Created".
                        if (GridColumnNames.Count >= i)
                        {
                            cc.HeadingText = GridColumnNames[i - 1];
                        }
                        else
                        {

                            string name;
                            name = ((DataSet)grid.DataSource).Tables[0].Columns[i].ColumnName;
                            // A column literally named "Name" gets the localised name heading; any
                            // other column uses its own name as the heading.
                            if (name.Equals("Name"))
                                cc.HeadingText = this.Resources.GetString("name");
                            else
                                cc.HeadingText = ((DataSet)grid.DataSource).Tables[0].Columns[i].ColumnName;
                        }
                        grid.GridControlColumns.Add(cc);
                    }
                }
                else
                {
                    // Without a grid provider only one visible column is added, bound to
                    // NameColumnDataField, with the first GridColumnNames entry or the localised
                    // name as its heading.
                    GridControlColumn nameCol = new GridControlColumn();
                    nameCol.DataField = this.NameColumnDataField;
                    if (GridColumnNames.Count >= 1)
                    {
                        nameCol.HeadingText = GridColumnNames[0];
                    }
                    else
                    {
                        nameCol.HeadingText = this.Resources.GetString("name");
                    }
                    grid.GridControlColumns.Add(nameCol);
                }

                #region OpenSave
                // Without a picklist the open/save buttons go on the main grid toolbar instead.
                if (!UsePicklist && EnableOpenSave)
                {
                    // A separator is added first only when the folder drop-down is already in the
                    // toolbar.
                    if (EnableFolderDropDown)
                    {
                        ToolbarSeparatorControl sepc = new ToolbarSeparatorControl();
                        grid.Toolbar.ToolbarButtons.Add(sepc);
                    }
                    openButton1.Text = this.Resources.GetString("open");
                    openButton1.LeftIconUrl = ResourceDealer.GetResourceLink("icon_open.gif", "ToolbarControl");
                    openButton1.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
                    openButton1.Value = "open";
                    openButton1.ClientSideOnClick = this.ClientID + ".openOpenSaveWindow";
                    grid.Toolbar.ToolbarButtons.Add(openButton1);

                    ToolbarSeparatorControl sep1 = new ToolbarSeparatorControl();
                    grid.Toolbar.ToolbarButtons.Add(sep1);

                    saveButton.LeftIconUrl = ResourceDealer.GetResourceLink("icon_save.gif", "ToolbarControl");
                    saveButton.Text = this.Resources.GetString("SaveAs");
                    saveButton.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
                    saveButton.Style.Add(HtmlTextWriterStyle.PaddingRight, "3px");
                    saveButton.Style.Add(HtmlTextWriterStyle.PaddingLeft, "3px");
                    saveButton.Value = "save";
                    saveButton.ClientSideOnClick = this.ClientID + ".openOpenSaveWindow";
                    grid.Toolbar.ToolbarButtons.Add(saveButton);
                }
                #endregion
                // Bottom bar holding the count text and the OK and Cancel buttons, right-aligned
                // on a light grey strip.
                HtmlGenericControl bottomBar = new HtmlGenericControl("div");
                bottomBar.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                bottomBar.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                bottomBar.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                bottomBar.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
                bottomBar.Style.Add(HtmlTextWriterStyle.PaddingBottom, "5px");
                bottomBar.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");
                bottomBar.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                bottomBar.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                bottomBar.Style.Add("border-top", "1px solid lightgrey");
                bottomBar.Style.Add("bottom","0px");
                    bottomBar.Style.Add(HtmlTextWriterStyle.Width, "100%");
                // Outside Static mode the bar is absolutely positioned at the bottom of its
                // container.
                if (OperatingMode != SelectorModes.Static)
                {
                    bottomBar.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                }
               
                if (EnableSelectedCount)
                {
                    // The count starts at 0; only when it represents a total, outside a grid
                    // callback, and with a data source, does it start at the grid's row count,
                    // e.g. a first table of 37 rows gives "37".
                    string initialValue = "0";
                    if (EnableSelectedCountRepresentsTotal)
                    {
                        if (!grid.IsCallback)
                        {
                            if (grid.DataSource != null)
                            {
                                initialValue = ((DataSet)grid.DataSource).Tables[0].Rows.Count.ToString();
                            }
                        }
                    }
                    selectedNumber.ID = "selectedNumber";
                    if (EnableSelectedCountRepresentsTotal)
                    {
                        selectedNumber.Text = initialValue;
                    }
                    else
                    {
                        selectedNumber.Text = "0";
                    }

                    // Agents containing "msie" get the count labels nudged by a 4-pixel vertical
                    // alignment.
                    bool agtIE5 = (Page.Request.UserAgent ?? string.Empty).ToLower().IndexOf("msie") == -1 ? false : true;
                    if (agtIE5)
                    {
                        selectedNumber.Style.Add(HtmlTextWriterStyle.VerticalAlign, "4px");
                    }
                    LabelControl selectedLabel = new LabelControl();
                    LabelControl selectedLabel2 = new LabelControl();
                    if (agtIE5)
                    {
                        selectedLabel.Style.Add(HtmlTextWriterStyle.VerticalAlign, "4px");
                        selectedLabel2.Style.Add(HtmlTextWriterStyle.VerticalAlign, "4px");
                    }
                    // The resource format must contain {NumberValue}; the number placeholder
                    // becomes a marker first so the text can be split around it.
                    string format = this.Resources.GetString("SelectedItemsFormatString");
                    //{NumberValue}  {SelectedString}  {ResourceType}
                    format = format.Replace("{NumberValue}", "#~#Num#~#");
                    format = format.Replace("{ResourceType}", this.ResourceType);
                    format = format.Replace("{SelectedString}", this.Resources.GetString("selected"));
                    // The text before the marker goes in the first label; e.g. "{NumberValue}
                    // {ResourceType} {SelectedString}" with "items" and "selected" becomes
                    // "#~#Num#~# items selected", giving "" here.
                    selectedLabel.Text = format.Substring(0, format.IndexOf("#~#Num#~#"));
                    bottomBar.Controls.Add(selectedLabel);

                    // This final assignment decides the shown value, overriding the earlier ones.
                    selectedNumber.Text = initialValue;

                    bottomBar.Controls.Add(selectedNumber);
                    // The marker is 9 characters, so the text after it goes in the second label, "
                    // items selected" in the example above.
                    selectedLabel2.Text = format.Substring(format.IndexOf("#~#Num#~#") + 9);
                    bottomBar.Controls.Add(selectedLabel2);
                }

                #region OK Button
                // The OK and please-wait texts are sent to the client so the script can swap the
                // button text while waiting.
                okButton.ID = "okButton";
                ScriptManager.ClientObjects.ModifyClientObject("pleaseWaitText", "\"" + this.Resources.GetString("pleaseWait") + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("okText", "\"" + this.Resources.GetString("ok") + "\"");
                okButton.Value = this.Resources.GetString("ok");
                okButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
                okButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                okButton.Style.Add(HtmlTextWriterStyle.MarginRight, "3px");
                okButton.Style.Add(HtmlTextWriterStyle.MarginLeft, "10px");

                #region OK Button
                // Both OK buttons are always built; RenderBeginTag hides one of them according to
                // EnablePostbackOnOkClick.
                OkSubmit.ID = "okSubmit";
                OkSubmit.Text = this.Resources.GetString("ok");
                OkSubmit.Style.Add(HtmlTextWriterStyle.Width, "75px");
                OkSubmit.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                OkSubmit.Style.Add(HtmlTextWriterStyle.MarginRight, "3px");
                OkSubmit.Style.Add(HtmlTextWriterStyle.MarginLeft, "10px");
                // A postback from this button runs OkSubmit_Click, which raises OkClicked from
                // SelectedItems.
                OkSubmit.Click += new EventHandler(OkSubmit_Click);
                #endregion
                #endregion
                #region Cancel Button
                // The cancel button has no server handler; its click script is built in
                // RenderBeginTag.
                cancelButton.ID = "cancelButton";
                cancelButton.Value = this.Resources.GetString("cancel");
                cancelButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
                cancelButton.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
                cancelButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                #endregion

                if (ShowOkCancelButtons)
                {
                    // okButton is registered on the client and shows the waiting text on click,
                    // before any submit handler added in RenderBeginTag.
                    ScriptManager.ClientObjects.AddControl("okButton", okButton, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    ScriptManager.ClientEvents.Add(okButton, "click", "#thisObj.setOkWaitText()");
                    bottomBar.Controls.Add(okButton);
                    bottomBar.Controls.Add(OkSubmit);
                    bottomBar.Controls.Add(cancelButton);
                }
                // StandAlone puts the bar inside the window; Dialog and Static put it directly in
                // this control.
                if (OperatingMode == SelectorModes.StandAlone)
                {
                    selectorWindow.Controls.Add(bottomBar);
                }
                if ((OperatingMode == SelectorModes.Dialog) || (OperatingMode == SelectorModes.Static))
                {
                    Controls.Add(bottomBar);
                }
                #region Callbacks
                // Both callbacks are hidden and given an empty content container; their handlers
                // write the results the client reads on completion.
                okCallback.ID = "okCallback";
                okCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
                okCallback.Content = new CallBackContent();
                okCallback.Callback += new CallBack.CallbackEventHandler(OnOkCallback);
                Controls.Add(okCallback);

                saveCallback.ID = "saveCallback";
                saveCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
                saveCallback.Content = new CallBackContent();
                saveCallback.Callback += new CallBack.CallbackEventHandler(saveCallback_Callback);
                Controls.Add(saveCallback);
                #endregion
                #region Setting client-object properties

                if (EnableOpenSave)
                {
                    // The URL is quoted and sent as "openSaveUrl" only when open/save is on.
                    ScriptManager.ClientObjects.ModifyClientObject("openSaveUrl", "\"" + OpenSaveUrl + "\"");
                }
                #endregion

                if (OperatingMode == SelectorModes.StandAlone)
                {
                    // The window is added last, after every piece has been placed inside it.
                    Controls.Add(selectorWindow);
                }

                // The base load runs only after the whole child tree has been built.
                base.OnLoad(e);
            }
        }

		/// <summary>
		/// Creates the client-side object
		/// </summary>
		/// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            if (ReadOnly)
            {
                #region disable the controls
                // In read-only mode the grid is made read-only and the OK button is disabled.
                grid.ReadOnly = ReadOnly;
                okButton.Attributes.Add("disabled", "true");
                if (UsePicklist)
                {
                    // In picklist mode the four move buttons and, with open/save, the picklist
                    // toolbar buttons are disabled too.
                    addAll.Attributes.Add("disabled", "true");
                    delButton.Disabled = true;
                    addButton.Disabled = true;
                    delAll.Disabled = true;
                    if (EnableOpenSave)
                    {
                        saveAsButton.Enabled = false;
                        openButton.Enabled = false;
                    }
                }

                // Without a picklist the open/save buttons on the main grid toolbar are disabled
                // instead.
                if (!UsePicklist && EnableOpenSave)
                {
                    saveButton.Enabled = false;
                    openButton1.Enabled = false;
                }
                #endregion
            }
            #region Picklist Changes
            if (UsePicklist)
            {
                // The picklist is bound on every prerender to picklistDataTable, so changes made
                // by this request's picklist commands are what it shows.
                picklist.DataSource = picklistDataTable;
            }
            #endregion
            base.OnPreRender(e);
        }

        /// <summary>
        /// Overriden to render the style sheet information for static controls.
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
            {
                // The whole control uses 11-pixel Verdana-style text.
                Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, arial, Sans-serif");

                if (OperatingMode == SelectorModes.Dialog)
                {
                    #region Output CSS stylesheet over body
                    // In Dialog mode the control fills the page height, and a style block written
                    // before the tag makes html, body and form full-height with no margins or
                    // scrollbars.
                    Style.Add(HtmlTextWriterStyle.Height, "100%");
                    writer.WriteLine("<style type=\"text/css\">");
                    writer.WriteLine("HTML{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");
                    writer.WriteLine("body{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");
                    writer.WriteLine("form{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");
                    writer.WriteLine("</style>");
                    #endregion
                }
                // The advanced search label opens the main grid's advanced search on click.
                lblAdvancedSearch.Attributes.Add("onclick", grid.ClientID + ".showAdvancedSearch();");
                #region Hide controls
                // Exactly one OK button is visible: the server OkSubmit when postback on OK is
                // enabled, otherwise the client okButton.
                if (EnablePostbackOnOkClick)
                {
                    okButton.Style.Add(HtmlTextWriterStyle.Display, "none");
                }
                else
                {
                    OkSubmit.Style.Add(HtmlTextWriterStyle.Display, "none");
                }
                #endregion
                #region Setup client-side stuff
                if (OperatingMode == SelectorModes.StandAlone)
                {
                    // The window is a client object only in StandAlone mode, where it exists on
                    // the page.
                    ScriptManager.ClientObjects.AddControl("selectorWindow", selectorWindow, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                }

                ScriptManager.ClientObjects.AddControl("grid", grid, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                if (EnableFolderDropDown)
                {
                    ScriptManager.ClientObjects.AddControl("groupSelect", GroupSelect, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                    // A global function named from ClientID forwards the selected tree node to the
                    // client object's refreshGrid, and the tree's node select handler is set to
                    // that name.
                    writer.WriteLine("<script type='text/javascript'>function " + this.ClientID + "_refreshGrid(node){" + this.ClientID + ".refreshGrid(node);}</script>");
                    GroupTree.ClientSideOnNodeSelect = ClientID + "_refreshGrid";
                    // The drop-down tree element is given visible overflow so it is not clipped.
                    ScriptManager.ClientObjects.ExecuteScript("$awc_get(window.#thisObj.groupTree.tree.ClientControlId).style.overflow = 'visible'");
                }

                #region Picklist changes
                if (UsePicklist)
                {
                    // Double-clicking a main grid row adds it to the picklist.
                    ScriptManager.ClientObjects.AddControl("picklist", picklist, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                    grid.ClientSideOnRowDoubleClick = ClientID + ".addItems";

                }
                #endregion
                if (IdColumnNumber >= 0)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("idColumn", IdColumnNumber.ToString());
                }
                if (NameColumnNumber >= 0)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("nameColumn", NameColumnNumber.ToString());
                }
                ScriptManager.ClientObjects.AddControl("okCallback", okCallback, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                ScriptManager.ClientObjects.AddControl("saveCallback", saveCallback, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                // Each setting below is sent to the client object; strings are wrapped in double
                // quotes and booleans lowercased so they arrive as JavaScript literals.
                ScriptManager.ClientObjects.ModifyClientObject("advancedFilterHeight", "\"" + AdvancedFilterHeight + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("editingTitle", "\"" + this.EditingTitle + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("mode", "\"" + OperatingMode.ToString().ToLower() + "\"");
                // The title is HTML-encoded and sent with a trailing space.
                ScriptManager.ClientObjects.ModifyClientObject("defaultTitle", "\"" + HttpUtility.HtmlEncode(Title) + " \"");
                // The count is sent as a quoted string, not a number.
                ScriptManager.ClientObjects.ModifyClientObject("refCount", "\"" + refCount.ToString() + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("enabled", (!ReadOnly).ToString().ToLower());
                string invalidGridString = Resources.GetString("invalidGridString");
                ScriptManager.ClientObjects.ModifyClientObject("invalidGridString", "\"" + invalidGridString + "\"");

                string questionMark = Resources.GetString("unknownValue");
                ScriptManager.ClientObjects.ModifyClientObject("questionMark", "\"" + questionMark + "\"");

                // Id and name of an opened item are only sent when an id is set.
                if (!string.IsNullOrEmpty(OpenedId))
                {
                    ScriptManager.ClientObjects.ModifyClientObject("openedItemId", "\"" + this.OpenedId + "\"");
                    ScriptManager.ClientObjects.ModifyClientObject("openedItemName", "\"" + this.name + "\"");
                }
                if (!string.IsNullOrEmpty(ReplacedId))
                {
                    ScriptManager.ClientObjects.ModifyClientObject("replacedItemId", "\"" + this.ReplacedId + "\"");
                }


                // The count label is registered as an element only when the count is shown.
                if (EnableSelectedCount)
                {
                    ScriptManager.ClientObjects.AddControl("selectedNumberCell", selectedNumber, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
                }
                string selectedItemId;
                using (CodeProfiler cpprop = CodeProfiler.StartProfiling(this.GetType().FullName, "SelectedId"))
                {
                    // Read from DataProvider.GridDataProvider directly, so it needs that provider
                    // even when the main grid has none, as with ResourceTargetBuilderControl.
                    selectedItemId = DataProvider.GridDataProvider.SelectedId;
                }
                // A null id becomes empty, and the value is escaped for JavaScript before quoting;
                // the same value also becomes the default group id.
                selectedItemId = Escaping.Escape(selectedItemId ?? string.Empty, EscapeFor.JavaScript);
                ScriptManager.ClientObjects.ModifyClientObject("selectedId", "\"" + selectedItemId + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("defaultGroupId", "\"" + selectedItemId + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("promptNameString", "\"" + this.Resources.GetString("promptName") + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("newItemConfirm", "\"" + this.Resources.GetString("newItemConfirm") + "\"");
                #region Picklist changes
                // The picklist column index is sent unquoted as a number.
                ScriptManager.ClientObjects.ModifyClientObject("picklistColumn", PicklistColumnIndex.ToString());
                #endregion
                // Start coordinates are only sent when set; Unit.Empty leaves them out.
                if (Left != Unit.Empty)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("startX", "\"" + this.Left.ToString() + "\"");
                }
                if (Top != Unit.Empty)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("startY", "\"" + this.Top.ToString() + "\"");
                }
                // These three booleans are lowercased so they become JavaScript true or false.
                ScriptManager.ClientObjects.ModifyClientObject("saveOnOkClick", EnableSavingOnOkClick.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("setReturnValue", SetDialogModeReturnValue.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("autoNameOnSave", EnableAutoNamingOnSave.ToString().ToLower());
                if (this.ClientSideOnOkClick != null)
                {
                    // The OK handler is sent unquoted, as a function reference or expression,
                    // while the save-complete handler below is sent as a quoted string.
                    ScriptManager.ClientObjects.ModifyClientObject("clientSideOnOkClick", ClientSideOnOkClick);
                }
                if (this.ClientSideOnSaveComplete != null)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("clientSideOnSaveComplete", "\"" + ClientSideOnSaveComplete + "\"");
                }

                // When the count shows selections, the client recomputes it at startup.
                if (!EnableSelectedCountRepresentsTotal)
                {
                    ScriptManager.ClientObjects.ExecuteScript("#thisObj.updateSelectedCount()");
                }
                ScriptManager.ClientObjects.ExecuteScript("#thisObj.displayReferenceWarning()");
                // Every keyup on the document is passed to the client keyPressed method.
                ScriptManager.ClientEvents.Add("document", "keyup", "#thisObj.keyPressed(e);");
                // When either callback finishes, the matching client method reads the result:
                // okClicked for OK, saveComplete for saving.
                okCallback.ClientEvents.CallbackComplete = new ClientEvent("function(){" + ClientID + ".okClicked();}");
                saveCallback.ClientEvents.CallbackComplete = new ClientEvent("function(){" + ClientID + ".saveComplete();}");
                #endregion
                #region Selected item count code when allowing more than 1 item
                if (EnableSelectedCount)
                {
                    // Writes a global function that refreshes the total and, when the count
                    // represents the total, updates it to the record count; the main grid calls it
                    // after each callback.
                    writer.Write("<script type=\"text/javascript\">function " + this.ClientID + "_updateTotalCount(){" + this.ClientID + ".updateTotalCount(); ");
                    if (EnableSelectedCountRepresentsTotal)
                    {
                        writer.Write(this.ClientID + ".updateToRecordCount(); ");
                    }
                    writer.WriteLine("}</script>");
                    grid.ClientSideOnCallbackComplete = ClientID + "_updateTotalCount";
                }
                #endregion
                // The client submit script is wired only when the OK button is visible and not in
                // postback mode.
                if (! EnablePostbackOnOkClick && ShowOkCancelButtons)
                {
                    // In picklist mode OK just starts okCallback, because the server reads the
                    // selection from the picklist table; otherwise the client singleGridSubmit
                    // script runs.
                    if (this.UsePicklist)
                        this.ScriptManager.ClientEvents.Add(this.okButton, "click", "#thisObj.okCallback.callback();");
                    else
                        ScriptManager.ClientEvents.Add(okButton, "click", "#thisObj.singleGridSubmit();");
                }
                // Cancel always hides the control, then calls the caller's handler with no
                // arguments when one is named, then in Dialog mode runs the dialog cancel script.
                string cancelJS = "#thisObj.hide(); ";
                if (ClientSideOnCancelClick != null && ClientSideOnCancelClick != string.Empty)
                {
                    cancelJS = cancelJS + this.ClientSideOnCancelClick + "(); ";
                }

                if (OperatingMode == SelectorModes.Dialog)
                {
                    cancelJS += "#thisObj.onDialogCancel();";
                }
                if (ShowOkCancelButtons)
                {
                    ScriptManager.ClientEvents.Add(cancelButton, "click", cancelJS);
                }

                // The outer div is rendered under the ID plus "_dom"; the ID setter also renames
                // both grids, and stripping the suffix afterwards restores every ID, e.g. "sel"
                // becomes "sel_dom" and "sel_dom_mainGrid", then "sel" and "sel_mainGrid".
                ID = ID + "_dom";
                base.RenderBeginTag(writer);
                ID = ID.Replace("_dom", "");
				#region Status Panel
			    // The status panel is shown on the client only when panels were added to it.
			    if(_StatusPanel.Panels.Count > 0) {
			        ScriptManager.ClientObjects.ExecuteScript("#thisObj.showStatusPanel()");
			    }
				#endregion
            }
        }
        private void grid_GridBeforeCallback(GridControlCallbackEventArgs args)
        {
            // Filter and folder handling only apply when the grid has a provider; otherwise the
            // cache is cleared so the grid fetches again.
            if (grid.DataProvider != null)
            {
                // An empty parameter or the text "undefined" skips the folder change.
                if (!string.IsNullOrEmpty(args.Parameter) && args.Parameter != "undefined")
                {
                    // A parameter starting "SELECTEDID~~" carries a folder id after its
                    // 12-character prefix, e.g. "SELECTEDID~~abc" sets SelectedId to "abc", and
                    // the cache is cleared so the grid reloads that folder's rows.
                    if (args.Parameter.IndexOf("SELECTEDID~~")==0)
                    {
                        grid.DataProvider.SelectedId = args.Parameters[0].Substring(12);
                        grid.ClearGridDataCache();
                    }
                }
                // A non-empty second parameter is filter XML, loaded into the provider's FilterXml
                // before the grid reads data.
                if ((args.Parameters != null) && (args.Parameters.Length > 1))
                {
                    if (!string.IsNullOrEmpty(args.Parameters[1]))
                    {
                        try
                        {
                            using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "gridFilterXml"))
                            {
                                // A null resolver stops the parser from fetching any external
                                // resource the XML refers to; malformed XML makes LoadXml throw.
                                grid.DataProvider.FilterXml.XmlResolver = null;
                                grid.DataProvider.FilterXml.LoadXml(args.Parameters[1]);
                            }
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
            else
            {
                grid.ClearGridDataCache();
            }
        }
        /// <summary>
        /// Raised both by the postback OK button and by the OK callback, with the chosen ids and
        /// names.
        /// </summary>
        public event SelectorEventHandler OkClicked;

        private void OkSubmit_Click(object sender, EventArgs e)
        {
            // The selection comes from SelectedItems, so it is the picklist table in picklist mode
            // and the merged main grid selection otherwise; the ItemGuid and Name values are cast
            // to string.
            SelectorEventArgs args = new SelectorEventArgs();
            args.selectedGuids = new string[SelectedItems.Rows.Count];
            args.selectedNames = new string[SelectedItems.Rows.Count];

            for (int i = 0; i < SelectedItems.Rows.Count; i++)
            {
                args.selectedGuids[i] = (string)SelectedItems.Rows[i]["ItemGuid"];
                args.selectedNames[i] = (string)SelectedItems.Rows[i]["Name"];
            }
            // The arrays are built whether or not anyone handles the event.
            if (OkClicked != null)
            {
                OkClicked(this, args);
            }
        }

        private void OnOkCallback(object sender, CallBackEventArgs e)
        {
            // A ResourceTargetBuilderControl loads without a grid provider, so it gets one here
            // before the cached grid data is read below.
            if (this is ResourceTargetBuilderControl)
            {
                grid.DataProvider = DataProvider.GridDataProvider;
            }

            string[] itemGuids = null;
            string[] itemNames = null;
            string allItems = "";
            string allNames = "";
            #region Set the External vars
            // In picklist mode the ids and names are taken in row order from the picklist table.
            if (UsePicklist)
            {
                itemGuids = new string[SelectedItems.Rows.Count];
                itemNames = new string[SelectedItems.Rows.Count];

                int i = 0;
                foreach (DataRow dr in SelectedItems.Rows)
                {
                    itemGuids[i] = dr["ItemGuid"].ToString();
                    itemNames[i] = dr["Name"].ToString();

                    i++;
                }
            }
            else
            {
                // Otherwise the first parameter holds the ids joined by "~~~", e.g. "a~~~b" gives
                // ["a", "b"], and an empty string gives one empty id.
                itemGuids = e.Parameters[0].Split(new string[] { "~~~" }, StringSplitOptions.None);
                itemNames = new string[itemGuids.Length];
                #region Cached Data
                // The second parameter sets the provider's selected folder before DataSource is
                // read, so names come from that folder's rows.
                grid.DataProvider.SelectedId = e.Parameters[1];
                DataSet ds = (DataSet)grid.DataSource;
                for (int i = 0; i < itemGuids.Length; i++)
                {
                    string id = itemGuids[i];
                    // Each id is matched against column 0 of every row and named from column 1; an
                    // id with no match keeps a null name.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if (row.ItemArray[0].ToString().Equals(id))
                        {
                            itemNames[i] = row.ItemArray[1].ToString();
                        }
                    }
                }
                #endregion
            }
            // String.Join turns null names into empty text, so the lists stay aligned.
            allItems = String.Join("~~~", itemGuids);
            allNames = String.Join("~~~", itemNames);
            #endregion

            // The reply is ids and names joined by "~+~", e.g. ids a, b and names X, Y give
            // "a~~~b~+~X~~~Y", which the client okClicked reads once the callback completes.
            string returnValue = allItems + "~+~" + allNames;
            okCallback.Content.Controls.Add(new LiteralControl(returnValue));
            okCallback.Content.RenderControl(e.Output);

            if (OkClicked != null)
            {
                SelectorEventArgs args = new SelectorEventArgs();
                args.selectedGuids = itemGuids;
                args.selectedNames = itemNames;
                // In picklist mode the event is raised at once, since SelectedItems already is the
                // picklist table.
                if (UsePicklist)
                {
                    OkClicked(this, args);
                    return;
                }
                // Otherwise the stored selection is replaced by the callback's ids and names; an
                // id repeated in the list would break the ItemGuid primary key and throw; this
                // rebuild only happens when OkClicked has a handler.
                _SelectedItems.Clear();
                for (int i = 0; i < itemGuids.Length; i++)
                {
                    DataRow dr = _SelectedItems.NewRow();
                    dr["ItemGuid"] = itemGuids[i];
                    dr["Name"] = itemNames[i];
                    _SelectedItems.Rows.Add(dr);
                }
                OkClicked(this, args);
            }
        }

        internal string GetNameFromGrid(string id)
        {
            // Looks up the value of data column 1 in the main grid's cached rows for the row whose
            // ItemGuid matches.
            return grid.GetValueFromCachedData("ItemGuid", id, 1);
        }

        private void saveCallback_Callback(object sender, CallBackEventArgs e)
        {
            // The fifth parameter is the XML to save; the resolver is cleared before loading so no
            // external resources are fetched.
            XmlDocument callbackDoc = new XmlDocument();
            callbackDoc.XmlResolver = null;
            callbackDoc.LoadXml(e.Parameters[4]);
            ((XmlElement)callbackDoc.FirstChild).SetAttribute("name", e.Parameters[2]);
            // The second parameter is the target id or "new": an existing id marks the document
            // "old" with that id, while "new" marks it "new" with the fourth parameter as its
            // collection id; the third parameter is the name and the sixth the auto-named flag,
            // all set on the first node, which must be an element.
            if (e.Parameters[1] != "new")
            {
                ((XmlElement)callbackDoc.FirstChild).SetAttribute("type", "old");
                ((XmlElement)callbackDoc.FirstChild).SetAttribute("id", e.Parameters[1]);
            }
            else
            {
                ((XmlElement)callbackDoc.FirstChild).SetAttribute("type", "new");
                ((XmlElement)callbackDoc.FirstChild).SetAttribute("collectionId", e.Parameters[3]);
            }
            ((XmlElement)callbackDoc.FirstChild).SetAttribute("autoNamed", e.Parameters[5]);
            
            string returnValue;
            using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "OpenSaveSaveObject"))
            {
                // The provider's reply is written back unchanged for the client saveComplete
                // handler.
                returnValue = DataProvider.OpenSaveDataProvider.SaveObject(callbackDoc);
            }
            e.Output.Write(returnValue);
        }

        private void picklist_GridBeforeCallback(GridControlCallbackEventArgs e)
        {
            // A picklist callback without parameters changes nothing.
            if (e.Parameters != null && e.Parameters.Length > 0)
            {
                // The first parameter names the command and the rest are its arguments.
                string parameter = e.Parameters[0];
                #region Parse the callback parameter
                switch (parameter)
                {
                    case "remove":
                        // Every other parameter is an id to remove; in picklist mode SelectedItems
                        // is picklistDataTable, so the row found is removed from the table being
                        // enumerated.
                        foreach (string s in e.Parameters)
                        {
                            if (s != "remove")
                            {
                                foreach (DataRow dr in SelectedItems.Rows)
                                {
                                    if ((string)dr["ItemGuid"] == s)
                                    {
                                        picklistDataTable.Rows.Remove(dr);
                                        // Leaving the inner loop right after removing is what
                                        // keeps the enumeration of the changed collection from
                                        // failing.
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case "removeAll":
                        // Empties the picklist; the table's columns and key stay.
                        picklistDataTable.Clear();
                        break;
                    case "addAll":
                        // The optional second parameter is a search text, lowercased so matching
                        // ignores case.
                        string searchValue = string.Empty;
                        if (e.Parameters.Length > 1)
                        {
                            searchValue = (!string.IsNullOrEmpty(e.Parameters[1])) ? e.Parameters[1].ToLower() : string.Empty;
                        }
                        // Every row of the main grid's first data table is considered, not only
                        // the shown page.
                        foreach (DataRow dr in ((DataSet)grid.DataSource).Tables[0].Rows)
                        {
                            bool f = false;
                            if (!string.IsNullOrEmpty(searchValue))
                            {
                                // With a search text a row qualifies when any column's text
                                // contains it, e.g. search "ab" matches a row whose name is "Abc".
                                for (int i = 0, l = ((DataSet)grid.DataSource).Tables[0].Columns.Count; i < l; i++)
                                {
                                    if (dr[i].ToString().ToLower().IndexOf(searchValue) >= 0)
                                    {
                                        f = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                f = true;
                            }

                            // Rows already in the picklist are skipped, so "add all" never
                            // duplicates a key.
                            if (!picklistDataTable.Rows.Contains(dr["ItemGuid"]))
                            {
                                if (f)
                                {
                                    DataRow newRow = picklistDataTable.NewRow();
                                    newRow["ItemGuid"] = dr["ItemGuid"];
                                    // The name comes from column PicklistColumnIndex of the main
                                    // grid row, 1 by default.
                                    newRow["Name"] = dr[this.PicklistColumnIndex];
                                    picklistDataTable.Rows.Add(newRow);
                                }
                            }
                        }
                        break;
                        #region openSave
                    case "loadXml":
                        // The second parameter is XML whose root "items" holds elements with
                        // "value" and "text" attributes; it replaces the whole picklist, and every
                        // child of the root must be such an element.
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(e.Parameters[1]);
                        picklistDataTable.Clear();
                        foreach (XmlElement item in doc.SelectSingleNode("items").ChildNodes)
                        {
                            DataRow dr = picklistDataTable.NewRow();
                            dr["ItemGuid"] = item.Attributes["value"].Value;
                            dr["Name"] = item.Attributes["text"].Value;
                            picklistDataTable.Rows.Add(dr);
                        }
                        break;
                    case "loadObject":
                        // Opening needs both the data provider and its open/save provider; either
                        // missing throws before anything changes.
                        if (DataProvider == null)
                        {
                            throw new Exception("SelectorControlBase: There is no data provider assigned.");
                        }
                        if (DataProvider.OpenSaveDataProvider == null)
                        {
                            throw new Exception("SelectorControlBase: There is no OpenSaveDataProvider assigned.");
                        }
                        XmlDocument doc1;
                        using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "OpenSaveOpenObject"))
                        {
                            // The second parameter is the id of the stored object to open; the
                            // provider returns the same "items" XML shape as loadXml.
                            doc1 = DataProvider.OpenSaveDataProvider.OpenObject(e.Parameters[1]);
                        }
                        // In picklist mode this clears picklistDataTable, which the loop then
                        // refills.
                        SelectedItems.Clear();
                        foreach (XmlElement item in doc1.SelectSingleNode("items").ChildNodes)
                        {
                            DataRow dr = picklistDataTable.NewRow();
                            dr["ItemGuid"] = item.Attributes["value"].Value;
                            dr["Name"] = item.Attributes["text"].Value;
                            picklistDataTable.Rows.Add(dr);
                        }
                        break;
                    case "save":
                        XmlDocument newSaveDoc = new XmlDocument();
                        // Builds an "items" root with the second parameter as its value and the
                        // third as its name, holding one item per picklist row with its name as
                        // text and its id as value.
                        XmlElement root = newSaveDoc.CreateElement("items");
                        root.SetAttribute("value", e.Parameters[1]);
                        root.SetAttribute("name", e.Parameters[2]);
                        newSaveDoc.AppendChild(root);
                        foreach (DataRow dr in picklistDataTable.Rows)
                        {
                            XmlElement item = newSaveDoc.CreateElement("item");
                            item.SetAttribute("text", (string)dr["Name"]);
                            item.SetAttribute("value", (string)dr["ItemGuid"]);
                            root.AppendChild(item);
                        }
                        // The provider checks run only after the document is built; the provider's
                        // reply is not passed back here, unlike saveCallback_Callback.
                        if (DataProvider == null)
                        {
                            throw new Exception("SelectorControlBase: There is no data provider assigned.");
                        }
                        if (DataProvider.OpenSaveDataProvider == null)
                        {
                            throw new Exception("SelectorControlBase: There is no OpenSaveDataProvider assigned.");
                        }
                        using (CodeProfiler cp = CodeProfiler.StartProfiling(this.GetType().FullName, "OpenSaveSaveObject"))
                        {
                            DataProvider.OpenSaveDataProvider.SaveObject(newSaveDoc);
                        }
                        break;
                    case "addItems":
                        #region New itemadd code
                        string[] itemGuids = null;
                        if (e.Parameters.Length > 1)
                        {
                            // The second parameter lists the ids to add, joined by "#~#", with
                            // empty entries dropped; e.g. "g1#~##~#g2" gives ["g1", "g2"].
                            itemGuids = e.Parameters[1].Split(new string[] { "#~#" }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        {
                            string addSearchValue = string.Empty;
                            // The optional third parameter is a search text, lowercased for a
                            // case-insensitive match.
                            if (e.Parameters.Length > 2)
                            {
                                addSearchValue = (!string.IsNullOrEmpty(e.Parameters[2])) ? e.Parameters[2].ToLower() : string.Empty;
                            }
                            #region newmethod
                            if (itemGuids != null)
                            {
                                foreach (string currentItemGuid in itemGuids)
                                {
                                    if (!string.IsNullOrEmpty(currentItemGuid))
                                    {
                                        // Ids already in the picklist are skipped.
                                        if (!picklistDataTable.Rows.Contains(currentItemGuid))
                                        {
                                            bool f = false;
                                            if (!string.IsNullOrEmpty(addSearchValue))
                                            {
                                                for (int i = 0; i < ((DataSet)grid.DataSource).Tables[0].Columns.Count; i++)
                                                {
                                                    // With a search text the id's row is found in the
                                                    // main grid data, quotes doubled for the filter
                                                    // expression, and any column containing the text
                                                    // qualifies it; the id must exist there or indexing
                                                    // the empty result throws.
                                                    if (((DataSet)grid.DataSource).Tables[0].Select("ItemGuid = '" + currentItemGuid.Replace("'", "''") + "'")[0][i].ToString().ToLower().IndexOf(addSearchValue) >= 0)
                                                    {
                                                        f = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                f = true;
                                            }
                                            if (f)
                                            {
                                                // The name is read from the grid's cached data at
                                                // column PicklistColumnIndex for that id.
                                                string currentItemName = grid.GetValueFromCachedData("ItemGuid", currentItemGuid, PicklistColumnIndex);
                                                DataRow newRow = picklistDataTable.NewRow();
                                                newRow["ItemGuid"] = currentItemGuid;
                                                newRow["Name"] = currentItemName;
                                                picklistDataTable.Rows.Add(newRow);
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
        #endregion
                        }
                        break;
                        #endregion
                }
                #endregion
            }
        }

        #endregion

        #region IGridProvider Members
        /// <summary>
        /// This methods is NOT implemented(used) for this type of control!
        /// </summary>
        public IMenuProvider ContextMenuDataProvider
        {
            // Every member in this group throws on access; only the two GetGridData overloads
            // return data.
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// This methods is NOT implemented(used) for this type of control!
        /// </summary>
        public string SelectedId
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// This methods is NOT implemented(used) for this type of control!
        /// </summary>
        public XmlDocument FilterXml
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// This methods is NOT implemented(used) for this type of control!
        /// </summary>
        public bool IsGridDataComplete
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Gets the picklist grid datasource
        /// </summary>
        /// <returns></returns>
        public DataSet GetGridData()
        {
            // Returns the DataSet built in the constructor, whose table is the picklist's working
            // table.
            return picklistData;
        }

        /// <summary>
        /// Returns the picklist grid datasource; the id is not used.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataSet GetGridData(string id)
        {
            // The id is ignored, so every call returns the same picklist data.
            return GetGridData();
        }
        #endregion
    }
}
