/*
 * Wraps a ComponentArt Grid in a server control. The control builds the grid during construction,
 * gives it fixed defaults and one styled level, and passes almost every property and method
 * straight to it. The grid's events are raised again with this control as the sender. Across the
 * page life cycle, OnInit builds the personalization callback string and OnLoad sets the slider
 * popup for the current running mode. DataBind binds the grid, then hides and styles its columns.
 * PreRender registers the client script blocks, and Render writes a constructor call followed by
 * the grid. LoadUserSettings restores column widths, page size, column order and grouping from
 * saved XML.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Web;
using ComponentArt.Web.UI;
using System.Collections.Specialized;
using System.Xml;
using System.Resources;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// GuidAttribute gives the type a fixed identifier for COM interop. ToolboxData is the markup a
	/// designer inserts, with {0} replaced by the registered tag prefix.
	/// </summary>
	[Guid("CCC679BC-F25A-4a7f-BDB6-42E97876AFF2")]
	[DefaultProperty("DataSource")]
	[ToolboxData("<{0}:GridComponent runat=\"server\" ></{0}:GridComponent>")]
       
	public class GridCtrl: System.Web.UI.WebControls.WebControl, INamingContainer, IUserSettings
	{
		/// <summary>
		/// Only the ResMgr getter assigns this field. The only other code that reads it directly is
		/// RenderScriptSaveUserSettings.
		/// </summary>
		[NonSerialized] private Brareza.NS.Utilities.BrarezaResourceManager m_resMgr;
		/// <summary>
		/// The wrapped grid exists as soon as the object does, so forwarding properties that do not
		/// index Levels[0] work even before child controls are created.
		/// </summary>
		private ComponentArt.Web.UI.Grid m_reportingGrid =  new	ComponentArt.Web.UI.Grid();
		/// <summary>
		/// InitGridLevel configures this level and adds it to the grid's Levels collection, where
		/// it becomes the level the Levels[0] references use.
		/// </summary>
		private ComponentArt.Web.UI.GridLevel m_gridLevel = new ComponentArt.Web.UI.GridLevel();
		/// <summary>
		/// Only stored on this control. No shown code passes it to the grid.
		/// </summary>
		private string m_strReportID =		  string.Empty;
		/// <summary>
		/// Only stored here, through UniquePersonalizationPageCtrlID. Nothing in this control reads
		/// it.
		/// </summary>
		private string m_CtrlPageUniquePersonalizationID= string.Empty;
		/// <summary>
		/// OnInit overwrites this with the generated SaveGridSettingsWebService call, so any value
		/// assigned before Init is replaced.
		/// </summary>
		private string m_ClientSideOnPersonalizationCallBack= string.Empty;
		/// <summary>
		/// Holds the last grouping value read by LoadUserSettings. Because it is a field and not a
		/// local, it keeps that value across later LoadUserSettings calls.
		/// </summary>
		private string m_sGroupBy = string.Empty;
		/// <summary>
		/// Assigned once in InitializeGrid and read only by InitGridLevel to build the sort image
		/// URLs.
		/// </summary>
		private string m_baseImagePath = string.Empty;
		/// <summary>
		/// DataField names to hide on each DataBind. It starts empty, so by default no column is
		/// hidden.
		/// </summary>
		private StringCollection m_hiddenColumns = new StringCollection();

		/// <summary>
		/// Child controls are created here, so InitializeGrid's defaults are in place before page
		/// markup or code sets any property.
		/// </summary>
		[
		 Description("Default Constructor")
		]
		public	GridCtrl()
		{
			// Because of this call, InitializeGrid runs during construction. It reads three
			// resource strings through ResMgr, so the resource manager must be reachable when the
			// control is created.
			EnsureChildControls();
		}

		/// <summary>
		/// The collection is kept by reference. Changes the caller makes before DataBind affect
		/// which columns are hidden, and passing null makes SetHiddenColumns throw.
		/// </summary>
		public GridCtrl(StringCollection hiddenColumns) : this()
		{
			// The chained constructor has already run InitializeGrid, so this assignment only
			// affects what later DataBind calls hide.
			m_hiddenColumns = hiddenColumns;
		}

		/// <summary>
		/// InitializeGrid adds the grid to Controls and applies all defaults.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// EnsureChildControls calls this only while ChildControlsCreated is false. The
			// constructor and OnInit both request it, yet the grid is added and its handlers are
			// wired only once per instance.
			InitializeGrid();
		}

		/// <summary>
		/// EnsureChildControls runs first so the grid is already in the control tree. Its ClientID
		/// then reflects this naming container when the callback script is built.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			this.EnsureChildControls();
			// Produces a quoted JavaScript call string with the grid's client ID embedded. For
			// example, for client ID "ctl1_g" it produces 'SaveGridSettingsWebService("ctl1_g");'.
			ClientSideOnPersonalizationCallBack = string.Format("'SaveGridSettingsWebService(\"{0}\");'",this.GridClientID);
			// The base call raises Init, so Init handlers attached to this control already see the
			// generated callback string.
			base.OnInit(e);
		}

		/// <summary>
		/// The running mode is checked after the base load, so it reflects a RunningMode value the
		/// page set during its own load.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			AdjustToRunningMode();
		}
		
		#region Grid Properties
		/// <summary>
		/// Apart from ReportID, every property in this region reads and writes the inner grid, not
		/// fields of this control. DefaultValue attributes guide only designer serialization.
		/// Starting values at run time are the ones InitializeGrid assigns, for example
		/// AutoPostBackOnSelect starts as false.
		/// </summary>
		[ DefaultValue(true), Description("Whether to perform a postback when an item is selected.")]
		public bool AutoPostBackOnSelect
		{
			get { return m_reportingGrid.AutoPostBackOnSelect; }
			set { m_reportingGrid.AutoPostBackOnSelect = value; }
		}

		[DefaultValue(true)]		
		public bool AllowColumnReordering
		{
			// Levels[0] exists only after InitGridLevel has run, so this property and
			// ColumnDisplayOrder must not be used before child controls are created.
			get { return m_reportingGrid.Levels[0].AllowReordering; }
			set { m_reportingGrid.Levels[0].AllowReordering = value; }
		}

		[DefaultValue(10), Description("The height (in pixels) of the grouping sort order images.")]
		public int GroupBySortImageHeight
		{
			get { return m_reportingGrid.GroupBySortImageHeight; }
			set { m_reportingGrid.GroupBySortImageHeight = value; }
		}

		[Description("The width (in pixels) of the grouping sort order images."), DefaultValue(10)]
		public int GroupBySortImageWidth
		{
			get { return m_reportingGrid.GroupBySortImageWidth; }
			set { m_reportingGrid.GroupBySortImageWidth = value; }
		}

		[Description("The folder which contains the tree line images for hierarchical displays."), DefaultValue("")]
		public string TreeLineImagesFolderUrl 
		{
			get { return m_reportingGrid.TreeLineImagesFolderUrl; }
			set { m_reportingGrid.TreeLineImagesFolderUrl = value; }
		}

		[Description("The CssClass to apply to the pager text."), DefaultValue("")]
		public string PagerTextCssClass 
		{
			get { return m_reportingGrid.PagerTextCssClass; }
			set { m_reportingGrid.PagerTextCssClass = value; }
		}

		[Description("The CssClass to use for the Grid header."), DefaultValue("")]
		public string HeaderCssClass 
		{
			get { return m_reportingGrid.HeaderCssClass; }
			set { m_reportingGrid.HeaderCssClass = value; }
		}
	
		[Description("Whether to pre-expand all groups."), Category("Behavior"), DefaultValue(false)]
		public bool PreExpandOnGroup 
		{
			get 
			{
				return m_reportingGrid.PreExpandOnGroup;
			}
			set 
			{
				m_reportingGrid.PreExpandOnGroup = value;
			}
		}	
	
		/// <summary>
		/// The value is kept in m_strReportID and not on the grid.
		/// </summary>
		[ Description("The Report ID for this session")]
		public string ReportID
		{
			get{return m_strReportID; }
			set{ m_strReportID = value;}
		}

		
		/// <summary>
		/// This override sends the value to the inner grid only. The wrapper's inherited Enabled
		/// state is left as it was.
		/// </summary>
		[ DefaultValue(true), Description("Should this control be enabled.") ]
		public override bool Enabled 
		{
			get { return m_reportingGrid.Enabled; }
			set { m_reportingGrid.Enabled = value; }
		}
	
		/// <summary>
		/// The inner grid's ClientID, which carries this naming container's prefix. It is placed in
		/// the OnInit callback string and passed as {0} to the script block in RegisterScriptBlock.
		/// </summary>
		[ Description("The client-side ID of the Grid.") ]
		public string GridClientID 
		{
			get 
			{
				return m_reportingGrid.ClientID;
			}
		}
	
		[ Description("Get the selected items collection."), Bindable(true) ]
		public GridItemCollection SelectedItems 
		{
			get { return m_reportingGrid.SelectedItems; }
		}
	
		/// <summary>
		/// Height and Width go to the inner grid. Render writes only the grid, so sizing this
		/// control means sizing the grid.
		/// </summary>
		[Description("Set or Get Grid height.")]
		public override System.Web.UI.WebControls.Unit Height 
		{
			get { return m_reportingGrid.Height; }
			set { m_reportingGrid.Height = value; }
		}
		
		[ Description("Set or Get the Grid width.") ]
		public override System.Web.UI.WebControls.Unit Width 
		{
			get { return m_reportingGrid.Width; }
			set { m_reportingGrid.Width = value; }
		}
		
		[ Description("Whether to render the search box."), DefaultValue(false) ]
		public bool ShowSearchBox 
		{
			get { return m_reportingGrid.ShowSearchBox; }
			set { m_reportingGrid.ShowSearchBox = value; }
		}

		[ Description("Whether to automatically set focus to the search box."), DefaultValue(false), Category("Behavior") ]
		public bool AutoFocusSearchBox 
		{
			get { return m_reportingGrid.AutoFocusSearchBox; }
			set { m_reportingGrid.AutoFocusSearchBox = value; }
		}

		[ Description("The search term to apply to the data."), DefaultValue("") ]
		public string Search 
		{
			get { return m_reportingGrid.Search; }
			set { m_reportingGrid.Search = value; }
		}
	
		[Description("The CssClass to apply to the search box"), DefaultValue("")]
		public string SearchBoxCssClass 
		{
			get { return m_reportingGrid.SearchBoxCssClass; }
			set { m_reportingGrid.SearchBoxCssClass = value; }
		}

		/// <summary>
		/// AdjustToRunningMode reads this value during OnLoad. Changing it after Load does not
		/// update the slider popup settings chosen for the previous mode.
		/// </summary>
		[ Description("The running mode to use for this Grid. Default: Callback")]
		[DefaultValue(ComponentArt.Web.UI.GridRunningMode.Callback)]
		public GridRunningMode RunningMode 
		{
			get { return m_reportingGrid.RunningMode; }
			set { m_reportingGrid.RunningMode = value; }
		}
		
		/// <summary>
		/// InitializeGrid sets this to null, so the page must assign a source before calling
		/// DataBind.
		/// </summary>
		[DefaultValue(null), Description("The DataSource to bind to.")]
		public object DataSource 
		{
			get { return m_reportingGrid.DataSource; }
			set 
			{
				m_reportingGrid.DataSource =value;
			}
		}

		[Description("The ID of the data source to bind to."), DefaultValue("")]
		public string DataSourceID 
		{
			get { return m_reportingGrid.DataSourceID; }
			set { m_reportingGrid.DataSourceID = value; }
		}
	
		/// <summary>
		/// Forwarded to the grid, and InitializeGrid sets it to 0.
		/// </summary>
		[ Description("Index value of the control"), DefaultValue(0) ]
		public override short TabIndex
		{
			get { return m_reportingGrid.TabIndex; }
			set { m_reportingGrid.TabIndex = value; }
		}
		
		[ DefaultValue(false), Description("Whether to take on the dimensions of the containing element.") ]
		public bool FillContainer 
		{
			get { return m_reportingGrid.FillContainer; }
			set { m_reportingGrid.FillContainer = value; }
		}
		
		[ Description("Allow multiple selection."), DefaultValue(true) ]
		public bool AllowMultipleSelect 
		{
			get { return m_reportingGrid.AllowMultipleSelect; }
			set { m_reportingGrid.AllowMultipleSelect = value; }
		}

		/// <summary>
		/// Browsable(false) hides it from the designer property grid. LoadUserSettings writes it
		/// from the saved "order" attribute.
		/// </summary>
		[Browsable(false)]
		public string ColumnDisplayOrder 
		{
			get { return m_reportingGrid.Levels[0].ColumnDisplayOrder; }
			set { m_reportingGrid.Levels[0].ColumnDisplayOrder = value; }
		}
		
		/// <summary>
		/// InitializeGrid does not set this, so it starts at the grid's own value unless
		/// LoadUserSettings restores a saved size.
		/// </summary>
		[ Description("Number of items to render per page of the Grid. Default:20"), DefaultValue(20) ]
		public int PageSize
		{
			get { return m_reportingGrid.PageSize; }
			set { m_reportingGrid.PageSize = value; }
		}

		[Description("Whether to automatically adjust page size to height of grid"), DefaultValue(false)]
		public bool AutoAdjustPageSize 
		{
			get { return m_reportingGrid.AutoAdjustPageSize; }
			set { m_reportingGrid.AutoAdjustPageSize = value; }
		}

		/// <summary>
		/// InitializeGrid sets this to 10.
		/// </summary>
		[Description("Page size to use for grouped data"), DefaultValue(20)]
		public int GroupingPageSize 
		{
			get { return m_reportingGrid.GroupingPageSize; }
			set { m_reportingGrid.GroupingPageSize = value; }
		}

		[ Description("Number of pages in this Grid.") ]
		public int PageCount 
		{
			get { return m_reportingGrid.PageCount; }
		}

		[ Description("Whether to allow paging in this grid"), DefaultValue(true) ]
		public bool AllowPaging 
		{
			get { return m_reportingGrid.AllowPaging; }
			set { m_reportingGrid.AllowPaging = value; }
		}

		
		/// <summary>
		/// Each string property from here through the client-side handlers passes a client function
		/// or handler identifier to the grid unchanged.
		/// </summary>
		[ Description("The ID of the client-side handler for the OnContextMenu (right click) event.") , DefaultValue("")]
		public string OnContextMenu
		{
			get { return m_reportingGrid.OnContextMenu; }
			set { m_reportingGrid.OnContextMenu = value; }
		}
		
		[ DefaultValue(false), Description("Allow editing of data in this grid. Default:false.") ]
		public bool AllowEditing 
		{
			get { return m_reportingGrid.AllowEditing; }
			set { m_reportingGrid.AllowEditing = value; }
		}

		[Description("Whether to allow horizontal scrolling of this Grid."), DefaultValue(true)]
		public bool AllowHorizontalScrolling 
		{
			get { return m_reportingGrid.AllowHorizontalScrolling; }
			set { m_reportingGrid.AllowHorizontalScrolling = value; }
		}

		[ Description("Whether to allow text selection in this Grid."), DefaultValue("false") ]
		public bool AllowTextSelection 
		{
			get { return m_reportingGrid.AllowTextSelection; }
			set { m_reportingGrid.AllowTextSelection = value; }
		}
	
		[ Description("Whether to perform a callback when an item is checked or unchecked."), DefaultValue(false) ]
		public bool AutoCallBackOnCheckChanged 
		{
			get { return m_reportingGrid.AutoCallBackOnCheckChanged; }
			set { m_reportingGrid.AutoCallBackOnCheckChanged = value; }
		}
		
		[ Description("Spacing to apply between cells in the Grid."), DefaultValue(1) ]
		public int CellSpacing 
		{
			get { return m_reportingGrid.CellSpacing;
			}
			set 
			{
				m_reportingGrid.CellSpacing = value;
			}
		}

		
		[ Description("Identifier of client-side function to call before a callback is performed."), DefaultValue("") ]
		public string ClientSideOnBeforeCallback 
		{
			get { return m_reportingGrid.ClientSideOnBeforeCallback; }
			set { m_reportingGrid.ClientSideOnBeforeCallback = value; }
		}
		
		[ Description("Identifier of client-side function to call after a callback completes."), DefaultValue("") ]
		public string ClientSideOnAfterCallback
		{
			get { return m_reportingGrid.ClientSideOnAfterCallback; }
			set { m_reportingGrid.ClientSideOnAfterCallback = value; }
		}
		
		[ Description("Identifier of client-side function to call when a callback error occurs."), DefaultValue("") ]
		public string ClientSideOnCallbackError 
		{
			get { return m_reportingGrid.ClientSideOnCallbackError; }
			set { m_reportingGrid.ClientSideOnCallbackError = value; }
		}
		
		[ Description("Identifier of client-side function to call when a checkbox is checked or unchecked."), DefaultValue("") ]
		public string ClientSideOnCheckChanged 
		{
			get { return m_reportingGrid.ClientSideOnCheckChanged; }
			set { m_reportingGrid.ClientSideOnCheckChanged = value; }
		}

		[ DefaultValue(""), Description("Identifier of client-side function to call when an item is double-clicked.")]
		public string ClientSideOnDoubleClick
		{
			get { return m_reportingGrid.ClientSideOnDoubleClick; }
			set { m_reportingGrid.ClientSideOnDoubleClick = value; }
		}
		
		[ Description("Identifier of client-side function to call when the data is grouped."), DefaultValue("") ]
		public string ClientSideOnGroup 
		{
			get { return m_reportingGrid.ClientSideOnGroup; }
			set { m_reportingGrid.ClientSideOnGroup = value; }
		}

		[ DefaultValue(""), Description("Identifier of client-side function to call when a paging request is made.") ]
		public string ClientSideOnPage
		{
			get { return m_reportingGrid.ClientSideOnPage; }
			set { m_reportingGrid.ClientSideOnPage = value; }
		}
		
		[ Description("Identifier of client-side function to call when an item is selected."), DefaultValue("") ]
		public string ClientSideOnSelect 
		{
			get { return m_reportingGrid.ClientSideOnSelect; }
			set { m_reportingGrid.ClientSideOnSelect = value; }
		}
		
		[ DefaultValue(""), Description("Identifier of client-side function to call when a sort request is made.") ]
		public string ClientSideOnSort 
		{
			get { return m_reportingGrid.ClientSideOnSort; }
			set { m_reportingGrid.ClientSideOnSort = value; }
		}
		
		/// <summary>
		/// Sort, Filter and GroupBy pass their expressions to the grid as given, with no checks
		/// here.
		/// </summary>
		[ Description("The sort order (SQL ORDER BY expression) to use on the data."), DefaultValue("") ]
		public string Sort 
		{
			get { return m_reportingGrid.Sort; }
			set { m_reportingGrid.Sort = value; }
		}
		
		[ Description("The current page of data that the Grid is on. Default: 0."), DefaultValue(0) ]
		public int CurrentPageIndex
		{
			get { return m_reportingGrid.CurrentPageIndex; }
			set { m_reportingGrid.CurrentPageIndex = value; }
		}
		
		[ Description("Text to render to indicate that the Grid has no data."), DefaultValue("No data was found for this query.") ]
		public string EmptyGridText 
		{
			get { return m_reportingGrid.EmptyGridText; }
			set 
			{
				m_reportingGrid.EmptyGridText = value;
								 
			}
		}

		[ Description("The filter (SQL WHERE expression) to apply to the data."), DefaultValue("") ]
		public string Filter 
		{
			get { return m_reportingGrid.Filter; }
			set { m_reportingGrid.Filter = value; }
		}
		
		/// <summary>
		/// LoadUserSettings may set this to a value like "Name Desc", built from the saved
		/// grouping.
		/// </summary>
		[ Description("The grouping (SQL GROUP BY expression) to use on the data."), DefaultValue("") ]
		public string GroupBy 
		{
			get { return m_reportingGrid.GroupBy; }
			set { m_reportingGrid.GroupBy = value; }
		}

		[ DefaultValue(""), Description("The ID of the client template to use for the drop-to-group panel on the Grid.") ]
		public string GroupByClientTemplateId 
		{
			get { return m_reportingGrid.GroupByClientTemplateId; }
			set { m_reportingGrid.GroupByClientTemplateId = value; }
		}

		[ DefaultValue(""), Description("The CssClass to use for the drop-to-group panel on the Grid.") ]
		public string GroupByCssClass 
		{
			get { return m_reportingGrid.GroupByCssClass; }
			set { m_reportingGrid.GroupByCssClass = value;}
		}

		[ Description("Whether to enable manual paging in this Grid. Default: false"), DefaultValue(false) ]
		public bool ManualPaging 
		{
			get { return m_reportingGrid.ManualPaging; }
			set { m_reportingGrid.ManualPaging = value; }
		}
		
		[ Description("Whether to pre-load all levels. Default: true."), DefaultValue(true) ]
		public bool PreloadLevels 
		{
			get { return m_reportingGrid.PreloadLevels; }
			set { m_reportingGrid.PreloadLevels = value; }
		}
		
		[ Description("The number of items (records) that this Grid contains.") ]
		public int RecordCount 
		{
			get { return m_reportingGrid.RecordCount; }
			set { m_reportingGrid.RecordCount = value; }
		}
		
		/// <summary>
		/// Grid_Scroll also writes this when a Scroll handler is attached.
		/// </summary>
		[ Description("The offset to render items from. Setting this will override the paging mechanism. Default: -1"), DefaultValue(-1) ]
		public int RecordOffset 
		{
			get { return m_reportingGrid.RecordOffset; }
			set { m_reportingGrid.RecordOffset = value; }
		}

		[ Description("Whether to display the vertical scroll bar. Default: off"), DefaultValue(GridScrollBarMode.Off) ]
		public GridScrollBarMode ScrollBar 
		{
			get { return m_reportingGrid.ScrollBar; }
			set { m_reportingGrid.ScrollBar = value; }
		}

		[ Description("The folder which contains images for the scroll bar."), DefaultValue("") ]
		public string ScrollImagesFolderUrl
		{
			get { return m_reportingGrid.ScrollImagesFolderUrl; }
			set { m_reportingGrid.ScrollImagesFolderUrl = value; }
		}
		
		/// <summary>
		/// InitializeGrid sets this to "/Brareza/images/" and builds several folder URLs from it
		/// once. Changing it later does not rebuild those URLs.
		/// </summary>
		[ Description("The base to use for URLs of images used in this Grid."), DefaultValue("") ]
		public string ImagesBaseUrl 
		{
			get { return m_reportingGrid.ImagesBaseUrl; }
			set { m_reportingGrid.ImagesBaseUrl = value; }
		}

		[ Description("The URL of the folder which contains pager images."), DefaultValue("") ]
		public string PagerImagesFolderUrl 
		{
			get { return m_reportingGrid.PagerImagesFolderUrl; }
			set { m_reportingGrid.PagerImagesFolderUrl = value; }
		}
		
		[ Description("The type of pager to render. Default: Numbered"), DefaultValue(GridPagerStyle.Numbered) ]
		public GridPagerStyle PagerStyle 
		{
			get { return m_reportingGrid.PagerStyle; }
			set { m_reportingGrid.PagerStyle = value; }
		}

		[ Description("Whether to perform searches every time a key is pressed inside the search box. Default: false."), DefaultValue(false) ]
		public bool SearchOnKeyPress 
		{
			get { return m_reportingGrid.SearchOnKeyPress; }
			set { m_reportingGrid.SearchOnKeyPress = value; }
		}

		[ Description("The text to render next to the search box."), DefaultValue("Search:") ]
		public string SearchText 
		{
			get { return m_reportingGrid.SearchText; }
			set { m_reportingGrid.SearchText = value; }
		}

		[ Description("The CssClass to apply to text in the search area."), DefaultValue("")]
		public string SearchTextCssClass 
		{
			get { return m_reportingGrid.SearchTextCssClass; }
			set { m_reportingGrid.SearchTextCssClass = value; }
		}
		
		[ Description("Whether the data source is self-referencing. Default: false."), DefaultValue(false) ]
		public bool SelfReferencing 
		{
			get { return m_reportingGrid.SelfReferencing; }
			set { m_reportingGrid.SelfReferencing = value; }
		}
		
		[ Description("Whether to render the Grid header. Default: true."), DefaultValue(true) ]
		public bool ShowHeader 
		{
			get { return m_reportingGrid.ShowHeader; }
			set { m_reportingGrid.ShowHeader = value; }
		}
		
		[ Description("Whether to render the Grid footer."), DefaultValue(true) ]
		public bool ShowFooter 
		{
			get { return m_reportingGrid.ShowFooter; }
			set { m_reportingGrid.ShowFooter = value; }
		}

		[ Description("The width (in pixels) of pager buttons."), DefaultValue(30) ]
		public int PagerButtonWidth 
		{
			get { return m_reportingGrid.PagerButtonWidth; }
			set { m_reportingGrid.PagerButtonWidth = value; }
		}
		
		[ Description("The height (in pixels) of pager buttons."), DefaultValue(20) ]
		public int PagerButtonHeight 
		{
			get { return m_reportingGrid.PagerButtonHeight; }
			set { m_reportingGrid.PagerButtonHeight = value; }
		}

		[ Description("The width (in pixels) of the tree line images."), DefaultValue(0) ]
		public int TreeLineImageWidth 
		{
			get { return m_reportingGrid.TreeLineImageWidth; }
			set { m_reportingGrid.TreeLineImageWidth = value; }
		}

		[ Description("The height (in pixels) of the tree line images."), DefaultValue(0) ]
		public int TreeLineImageHeight 
		{
			get { return m_reportingGrid.TreeLineImageHeight; }
			set { m_reportingGrid.TreeLineImageHeight = value; }
		}
		
		[ Description("The width (in pixels) of the slider grip."), DefaultValue(0) ]
		public int SliderGripWidth 
		{
			get { return m_reportingGrid.SliderGripWidth; }
			set { m_reportingGrid.SliderGripWidth = value; }
		}

		[ Description("The width (in pixels) of the slider. Default: 300."), DefaultValue(300) ]
		public int SliderWidth 
		{
			get { return m_reportingGrid.SliderWidth; }
			set { m_reportingGrid.SliderWidth = value; }
		}

		[ Description("The height (in pixels) of the slider. Default: 20."), DefaultValue(20) ]
		public int SliderHeight 
		{
			get { return m_reportingGrid.SliderHeight; }
			set { m_reportingGrid.SliderHeight = value; }
		}
		
		[ Description("The ID of the client template to use for the slider popup."), DefaultValue("") ]
		public string SliderPopupClientTemplateId 
		{
			get { return m_reportingGrid.SliderPopupClientTemplateId; }
			set { m_reportingGrid.SliderPopupClientTemplateId = value; }
		}

		[ Description("The X offset (in pixels) to use when displaying the slider popup. Default: 0"), DefaultValue(0) ]
		public int SliderPopupOffsetX 
		{
			get { return m_reportingGrid.SliderPopupOffsetX; }
			set { m_reportingGrid.SliderPopupOffsetX = value; }
		}
		
		/// <summary>
		/// InitializeGrid sets this to 20.
		/// </summary>
		[ Description("The width (in pixels) of the indent cells in a hierarchical Grid. Default: 16"), DefaultValue(2) ]
		public int IndentCellWidth
		{
			get { return m_reportingGrid.IndentCellWidth; }
			set { m_reportingGrid.IndentCellWidth = value; }
		}

		[ Description("Whether to enable keyboard control of this Grid."), DefaultValue(true) ]
		public bool KeyboardEnabled 
		{
			get { return m_reportingGrid.KeyboardEnabled; }
			set { m_reportingGrid.KeyboardEnabled = value; }
		}
		
		[ Description("Identifier of client-side function to call when the Grid is done loading."), DefaultValue("") ]
		public string ClientSideOnLoad 
		{
			get { return m_reportingGrid.ClientSideOnLoad; }
			set { m_reportingGrid.ClientSideOnLoad = value; }
		}
		
		/// <summary>
		/// Exposes the grid's own collection. Its first entry is the level InitGridLevel adds.
		/// </summary>
		[ Browsable(false), PersistenceMode(PersistenceMode.InnerProperty), Description("The collection of GridLevels in this Grid.") ]
		public GridLevelCollection Levels 
		{
			get { return m_reportingGrid.Levels; }
		}

		[ DefaultValue(""), Description("The CssClass to apply to the drop-to-group feedback text.") ]
		public string GroupByTextCssClass 
		{
			get { return m_reportingGrid.GroupByTextCssClass; }
			set { m_reportingGrid.GroupByTextCssClass = value; }
		}
		
		[ Description("The URL of the image to use for indicating that the grouping sort order is ascending."), DefaultValue("") ]
		public string GroupBySortAscendingImageUrl 
		{
			get { return m_reportingGrid.GroupBySortAscendingImageUrl; }
			set { m_reportingGrid.GroupBySortAscendingImageUrl = value; }
		}
		
		[ Description("The URL of the image to use for indicating that the grouping sort order is descending."), DefaultValue("") ]
		public string GroupBySortDescendingImageUrl 
		{
			get { return m_reportingGrid.GroupBySortDescendingImageUrl; }
			set { m_reportingGrid.GroupBySortDescendingImageUrl = value; }
		}

		[ Description("The CssClass to apply to the grouping notification text."), DefaultValue("") ]
		public string GroupingNotificationTextCssClass 
		{
			get { return m_reportingGrid.GroupingNotificationTextCssClass; }
			set { m_reportingGrid.GroupingNotificationTextCssClass = value; }
		}

		[Description("The text to use for indicating drop-to-group functionality."), DefaultValue("Drag a column to this area to group by it.") ]
		public string GroupingNotificationText 
		{
			get 
			{
				return m_reportingGrid.GroupingNotificationText; 
			}
			set { m_reportingGrid.GroupingNotificationText = value; }
		}
		
		[ Description("Whether to render scrollbar top and bottom images."), DefaultValue(false) ]
		public bool ScrollTopBottomImagesEnabled 
		{
			get { return m_reportingGrid.ScrollTopBottomImagesEnabled; }
			set { m_reportingGrid.ScrollTopBottomImagesEnabled = value; }
		}
		
		[ Description("The width (in pixels) of the scrollbar top and bottom images."), DefaultValue(2) ]
		public int ScrollTopBottomImageWidth 
		{
			get { return m_reportingGrid.ScrollTopBottomImageWidth; }
			set { m_reportingGrid.ScrollTopBottomImageWidth = value; }
		}

		[ Description("The ID of the client template to use for the scroll popup."), DefaultValue("") ]
		public string ScrollPopupClientTemplateId 
		{
			get 
			{
				return m_reportingGrid.ScrollPopupClientTemplateId; 
			}
			set 
			{
				m_reportingGrid.ScrollPopupClientTemplateId = value; 
			}
		}
		
		[Description("The CssClass to apply to the scroll grip."), DefaultValue("") ]
		public string ScrollGripCssClass 
		{
			get { return m_reportingGrid.ScrollGripCssClass; }
			set { m_reportingGrid.ScrollGripCssClass = value; }
		}

		/// <summary>
		/// Items and IsCallback are read-only views of the grid's state and are hidden from the
		/// designer.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The collection of GridItems in this Grid.")]
		public GridItemCollection	Items 
		{
			get { return m_reportingGrid.Items; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Whether we are currently in a callback request.") ]
		public bool IsCallback 
		{
			get { return m_reportingGrid.IsCallback; }
		}

		[ Description("The CssClass to apply to the scroll bar."), DefaultValue("") ]
		public string ScrollBarCssClass 
		{
			get { return m_reportingGrid.ScrollBarCssClass; }
			set { m_reportingGrid.ScrollBarCssClass = value; }
		}
		
		[ Description("The height (in pixels) of the scrollbar top and bottom images."), DefaultValue(0) ]
		public int ScrollTopBottomImageHeight 
		{
			get { return m_reportingGrid.ScrollTopBottomImageHeight; }
			set { m_reportingGrid.ScrollTopBottomImageHeight = value; }
		}

		[ Description("The width (in pixels) of the vertical scroll bar. Default: 19."), DefaultValue(19) ]
		public int ScrollBarWidth 
		{
			get { return m_reportingGrid.ScrollBarWidth; }
			set { m_reportingGrid.ScrollBarWidth = value; }
		}

		[ Description("The CssClass to use on the footer of the Grid."), DefaultValue("") ]
		public string FooterCssClass 
		{
			get { return m_reportingGrid.FooterCssClass; }
			set { m_reportingGrid.FooterCssClass = value; }
		}
		
		#endregion Grid Properties
		
		#region Grid Methods
		
		/// <summary>
		/// Collapses an item at the given level. The single-argument overload below always uses
		/// level 0.
		/// </summary>
		public bool Collapse(GridItem oItem, int iLevel)
		{
			return m_reportingGrid.Collapse(oItem, iLevel);
		}
		
		/// <summary>
		/// Looks up a control inside the grid's templates by level, column and item position.
		/// </summary>
		public System.Web.UI.Control FindControl(int iLevelIndex, int iColumnIndex, int iItemIndex, string sControlId)
		{
			return m_reportingGrid.FindControl(iLevelIndex, iColumnIndex, iItemIndex, sControlId);
		}
		
		/// <summary>
		/// Overrides Control.FindControl so that lookups by ID search the inner grid instead of
		/// this control's own naming scope.
		/// </summary>
		public override System.Web.UI.Control FindControl(string sId)
		{			
			return m_reportingGrid.FindControl(sId);
		}

		/// <summary>
		/// Same lookup as the four-argument overload, without a level index.
		/// </summary>
		public System.Web.UI.Control FindControl(int iColumnIndex, int iItemIndex, string sControlId)
		{
			return m_reportingGrid.FindControl(iColumnIndex, iItemIndex, sControlId);
		}

		public GridItemCollection GetCheckedItems(GridColumn oColumn)
		{
			return m_reportingGrid.GetCheckedItems(oColumn);
		}
		
		public bool IsExpanded(GridItem oItem)
		{
			return m_reportingGrid.IsExpanded(oItem);
		}
		
		/// <summary>
		/// Fixes the level at 0, the level InitGridLevel adds.
		/// </summary>
		public bool Collapse(GridItem oItem)
		{
			return m_reportingGrid.Collapse(oItem, 0);
		}
		
		public void CollapseAll()
		{
			m_reportingGrid.CollapseAll();
		}
		
		/// <summary>
		/// The grid is bound before InitColumnLevel, because the column styling needs the columns
		/// that binding creates.
		/// </summary>
		public override void DataBind()
		{
			m_reportingGrid.DataBind();
			// Runs on every DataBind, so hidden columns and first-column classes are applied again
			// after each rebind.
			InitColumnLevel();
		}

		public bool Expand(GridItem oItem, int iLevel)
		{
			return m_reportingGrid.Expand(oItem, iLevel);
		}
		
		/// <summary>
		/// Like Collapse(oItem), this fixes the level at 0.
		/// </summary>
		public bool Expand(GridItem oItem)
		{
			return m_reportingGrid.Expand(oItem, 0);
		}
		
		public void ExpandAll()
		{
			m_reportingGrid.ExpandAll();
		}
		
		/// <summary>
		/// Expands items down to the given depth. The parameterless overload expands everything.
		/// </summary>
		public void ExpandAll(int iDepth)
		{
			m_reportingGrid.ExpandAll(iDepth);
		}
		
		public bool Select(GridItem oItem)
		{
			return  m_reportingGrid.Select(oItem);
		}

		public void UnCheckAll()
		{
			m_reportingGrid.UnCheckAll();
		}
		
		public void UnSelectAll()
		{
			m_reportingGrid.UnSelectAll();
		}
		#endregion Grid Methods
		
		#region Initialization Methods
		
		/// <summary>
		/// Defaults that the page can override afterwards. ImagesBaseUrl is set first, because the
		/// image folder URLs below are built from it.
		/// </summary>
		private void InitializeGrid() 
		{ 
			// Adding the grid before any other step places it under this naming container, which
			// is what gives GridClientID its prefixed value.
			this.Controls.Add(m_reportingGrid);

			// The base path is read here because InitGridLevel, called later in this method,
			// builds the sort image URLs from it.
			m_baseImagePath = Server.BaseBrarezaUrl;

			ImagesBaseUrl = "/Brareza/images/";
			AllowHorizontalScrolling = true;
			AllowMultipleSelect = false;
			AllowPaging = true;
			AllowTextSelection = false;
			AutoPostBackOnSelect = false;
			AllowEditing = false;
			AutoCallBackOnCheckChanged = false;
			AutoFocusSearchBox = false;
			AutoAdjustPageSize = false;
			CellSpacing = 1;
			// CssClass is not overridden by this control, so this sets the wrapper's inherited
			// value and not a grid property.
			CssClass = "Grid";
			DataSource = null;
			Enabled = true;
			// Resource lookups here and below run during construction through the lazily created
			// ResMgr.
			EmptyGridText = (string)ResMgr.GetString("EmptyGridTxt");
			EnableViewState = true;
			FillContainer = false;
			FooterCssClass = "GridFooter";
			GroupingPageSize = 10;
			GroupByCssClass = "GroupByCell";
			GroupByTextCssClass = "GroupByText";
			// With the base URL set above, this resolves to "/Brareza/images/group_asc.gif", and
			// the descending image to "/Brareza/images/group_desc.gif".
			GroupBySortAscendingImageUrl = ImagesBaseUrl + "group_asc.gif";
			GroupBySortDescendingImageUrl = ImagesBaseUrl + "group_desc.gif";	
			GroupingNotificationTextCssClass = "GridHeaderText";
			GroupingNotificationText = (string)ResMgr.GetString("GroupingTxt");
			GroupBySortImageWidth = 10;
			GroupBySortImageHeight = 10;
			HeaderCssClass = "GridHeader";
			IndentCellWidth = 20;
			ManualPaging = false;
			// Resolves to "/Brareza/images/pager/". The scroller and tree-line folders below
			// follow the same pattern.
			PagerImagesFolderUrl = ImagesBaseUrl + "pager/";
			PagerButtonWidth = 41;
			PagerButtonHeight = 22;
			PreExpandOnGroup = true;
			// The default RunningMode is Client, not the Callback shown in the property's
			// DefaultValue attribute.
			RunningMode = ComponentArt.Web.UI.GridRunningMode.Client;
			ShowSearchBox = true;
			ShowHeader = true;
			ShowFooter = false;
			SearchText = (string)ResMgr.GetString("SearchTxt");
			SearchTextCssClass = "GridHeaderText";
			SearchOnKeyPress = true;
			ScrollBar = GridScrollBarMode.Off;
			ScrollTopBottomImagesEnabled = true;
			ScrollTopBottomImageWidth = 16;
			ScrollTopBottomImageHeight = 2;
			ScrollImagesFolderUrl = ImagesBaseUrl + "scroller/";
			ScrollBarCssClass = "ScrollBar";
			ScrollGripCssClass = "ScrollGrip";
			ScrollBarWidth = 19;
			SliderHeight = 15;
			SliderWidth = 150;
			SliderGripWidth = 10;
			// For the Client, Callback and Server running modes, AdjustToRunningMode replaces this
			// value at load time.
			SliderPopupOffsetX=100;
			TabIndex = 0;
			TreeLineImagesFolderUrl = ImagesBaseUrl + "lines/";
			TreeLineImageWidth = 22;
			TreeLineImageHeight = 19;
		
			// The level is configured and added only after the grid-wide settings. Level-0
			// accessors such as AllowColumnReordering and ColumnDisplayOrder index Levels[0], so
			// they fail if they are used before this call.
			InitGridLevel();
			// Handlers are wired last, after all defaults are assigned. Setting the defaults above
			// raises none of this control's events.
			WireGridEvents();
		}
		
		/// <summary>
		/// Slider popup settings depend on the running mode. They are applied at load time, so they
		/// override the SliderPopupOffsetX of 100 set in InitializeGrid. Client mode uses the
		/// "SliderTemplate" popup at offset 20. Callback and Server modes clear the template and
		/// use offset 72.
		/// </summary>
		private void AdjustToRunningMode() 
		{
			// Only these three modes are handled. Any other value leaves the template and offset
			// as InitializeGrid set them.
			switch (m_reportingGrid.RunningMode) 
			{
				case ComponentArt.Web.UI.GridRunningMode.Client:
				{
					m_reportingGrid.SliderPopupClientTemplateId = "SliderTemplate";
					m_reportingGrid.SliderPopupOffsetX = 20;
					break;
				}
				case ComponentArt.Web.UI.GridRunningMode.Callback:
				{
					// The Callback and Server cases apply identical settings.
					m_reportingGrid.SliderPopupClientTemplateId = null;
					m_reportingGrid.SliderPopupOffsetX = 72;
					break;
				}
				case ComponentArt.Web.UI.GridRunningMode.Server:
				{
					m_reportingGrid.SliderPopupClientTemplateId = null;
					m_reportingGrid.SliderPopupOffsetX = 72;
					break;
				}
			}			
		}

		/// <summary>
		/// Forwards the grid's events to this control's own events.
		/// </summary>
		private void WireGridEvents() 
		{
			// The method-group handlers from here take (sender, args) and match the grid's
			// delegate types directly.
			m_reportingGrid.PageIndexChanged += new ComponentArt.Web.UI.Grid.PageIndexChangedEventHandler(OnPageIndexChanged);
			m_reportingGrid.SortCommand += new ComponentArt.Web.UI.Grid.SortCommandEventHandler(OnSortCommand);
			m_reportingGrid.NeedRebind += new ComponentArt.Web.UI.Grid.NeedRebindEventHandler(OnNeedRebind);
			m_reportingGrid.NeedDataSource += new ComponentArt.Web.UI.Grid.NeedDataSourceEventHandler(OnNeedDataSource);
			m_reportingGrid.FilterCommand += new ComponentArt.Web.UI.Grid.FilterCommandEventHandler(OnFilterCommand);
			m_reportingGrid.GroupCommand += new ComponentArt.Web.UI.Grid.GroupCommandEventHandler(OnGroupCommand);
			m_reportingGrid.ItemContentCreated += new ComponentArt.Web.UI.Grid.ItemContentCreatedEventHandler(OnItemContentCreated);
			m_reportingGrid.Scroll += new ComponentArt.Web.UI.Grid.ScrollEventHandler(OnScroll);
			m_reportingGrid.ColumnReorder += new ComponentArt.Web.UI.Grid.ColumnReorderEventHandler(OnColumnReorder);
			// These four On* methods take only the args, so anonymous delegates adapt them and
			// drop the grid's own sender.
			m_reportingGrid.ItemCheckChanged += delegate(object s, ComponentArt.Web.UI.GridItemCheckChangedEventArgs a) { OnItemCheckChanged(a); };
			m_reportingGrid.ItemCommand += delegate(object s, ComponentArt.Web.UI.GridItemCommandEventArgs a) { OnItemCommand(a); };
			m_reportingGrid.ItemDataBound += delegate(object s, ComponentArt.Web.UI.GridItemDataBoundEventArgs a) { OnItemDataBound(a); };
			m_reportingGrid.NeedChildDataSource += delegate(object s, ComponentArt.Web.UI.GridNeedChildDataSourceEventArgs a) { OnNeedChildDataSource(a); };
		}

		/// <summary>
		/// Builds the single level that all Levels[0] references rely on. Adding it is the last
		/// step, after all of its styling is set.
		/// </summary>
		private void InitGridLevel() 
		{
			// Grouping is turned on per level here, and the drop-to-group panel styling is set on
			// the grid in InitializeGrid.
			m_gridLevel.AllowGrouping = true;
			m_gridLevel.AlternatingRowCssClass = "AlternatingRow";
			m_gridLevel.DataCellCssClass = "DataCell";
			m_gridLevel.ColumnReorderIndicatorImageUrl = "reorder.gif";
			m_gridLevel.GroupHeadingCssClass = "GroupHeading";
			m_gridLevel.HeadingCellCssClass = "HeadingCell";
			m_gridLevel.HeadingCellHoverCssClass = "HeadingCellHover";
			m_gridLevel.HeadingCellActiveCssClass = "HeadingCellActive";
			m_gridLevel.HeadingCellCssClass = "HeadingCell";
			m_gridLevel.HeadingTextCssClass = "HeadingCellText";
			m_gridLevel.HoverRowCssClass = "HoverRow";
			m_gridLevel.HeadingRowCssClass = "HeadingRow";
			m_gridLevel.HeadingSelectorCellCssClass = "HeadingSelectorCell";
			m_gridLevel.RowCssClass = "Row";
			// Table headings and selector cells are turned off for this level.
			m_gridLevel.ShowTableHeading = false;
			m_gridLevel.ShowSelectorCells = false;
		    m_gridLevel.SelectorCellCssClass = "SelectorCell";
			m_gridLevel.SelectedRowCssClass = "SelectedRow";
			// These URLs are formed by plain concatenation, so m_baseImagePath must end with a
			// slash. For example, a base of "/app/" gives "/app/Images/asc.gif".
			m_gridLevel.SortAscendingImageUrl = m_baseImagePath + "Images/asc.gif";
			m_gridLevel.SortDescendingImageUrl = m_baseImagePath + "Images/desce.gif";
			// The sort indicator images are sized at 9 by 5 pixels.
			m_gridLevel.SortImageWidth = 9;
			m_gridLevel.SortImageHeight = 5;
			m_reportingGrid.Levels.Add(m_gridLevel);
		}

		/// <summary>
		/// Runs after binding, because the columns must exist before they can be hidden and styled.
		/// Hiding happens first so that the "first" styling goes to the first column still visible.
		/// </summary>
		private void InitColumnLevel() 
		{
			// Reset on each call, so every DataBind picks the first visible column again.
			bool isFirstColumn = true;

			SetHiddenColumns(m_hiddenColumns);

			// Columns are walked in collection order, which is the order used to decide which
			// column counts as first.
			for (int i = 0; i < m_reportingGrid.Levels[0].Columns.Count; i++)
			{
				if (m_reportingGrid.Levels[0].Columns[i].Visible)
				{
					// Only the first visible column gets the First* classes. If every column is
					// hidden, no column gets them.
					if (isFirstColumn)
					{
						m_reportingGrid.Levels[0].Columns[i].DataCellCssClass = "FirstDataCell";
						m_reportingGrid.Levels[0].Columns[i].HeadingCellCssClass = "FirstHeadingCell";
						isFirstColumn = false;
					}

					// Every visible column gets the same heading text class and grip image. Hidden
					// columns keep whatever classes they already had.
					m_reportingGrid.Levels[0].Columns[i].HeadingTextCssClass = "HeadingCellText";
					m_reportingGrid.Levels[0].Columns[i].HeadingGripImageUrl = "header_grip.gif";
				}
			}
		}

		/// <summary>
		/// Hides every level-0 column whose DataField appears in the collection. The comparison is
		/// the exact string match of StringCollection.Contains. An empty collection leaves all
		/// columns as they are.
		/// </summary>
		private void SetHiddenColumns(StringCollection hidenColumns)
		{
			// Hiding only ever sets Visible to false. A column hidden by an earlier DataBind stays
			// hidden even after its name is removed from the collection.
			if (hidenColumns.Count > 0)
			{
				foreach (GridColumn column in m_reportingGrid.Levels[0].Columns)
				{					
					if (hidenColumns.Contains(column.DataField.ToString()))
					{
						column.Visible = false;
					}
				}
			}			
		}
		#endregion Initialization Methods

		#region Grid Events

		// PageIndexChanged
		[Description("Fires after the page is changed.")]
		public event PageIndexChangedEventHandler PageIndexChanged;
		/// <summary>
		/// The delegate types are nested in GridCtrl, so subscribers refer to them as
		/// GridCtrl.PageIndexChangedEventHandler and so on.
		/// </summary>
		public delegate void PageIndexChangedEventHandler(object sender, GridPageIndexChangedEventArgs args);
		
		/// <summary>
		/// Re-raises the event with this control as the sender, so page handlers see the wrapper
		/// rather than the inner grid.
		/// </summary>
		public void OnPageIndexChanged(object sender, ComponentArt.Web.UI.GridPageIndexChangedEventArgs args)
		{ 
			// Each forwarding method here raises its event only when it has subscribers. Without
			// subscribers, the inner event is absorbed.
			if (PageIndexChanged != null)
			{
				// A new args object is built from NewIndex alone. Handlers therefore receive a
				// separate object, not the grid's own args.
				PageIndexChanged(this, new GridPageIndexChangedEventArgs(args.NewIndex));
			}
		}


		// SortCommand
		[Description("Fires after a sort request is made.")]
		public event SortCommandEventHandler SortCommand;
		public delegate void SortCommandEventHandler(object sender, GridSortCommandEventArgs e);

		/// <summary>
		/// Only the sort expression is carried over to the new args.
		/// </summary>
		public void OnSortCommand(object sender, ComponentArt.Web.UI.GridSortCommandEventArgs args)
		{ 
			if (SortCommand != null)
			{
				SortCommand(this, new GridSortCommandEventArgs(args.SortExpression));
			}  
		}

		// ItemContentCreated
		[Description("Fires when a server template is instantiated for a cell in a GridItem.")]
		public event ItemContentCreatedEventHandler ItemContentCreated;
		public delegate void ItemContentCreatedEventHandler(object sender, GridItemContentCreatedEventArgs args);		
		
		private void OnItemContentCreated(object sender, ComponentArt.Web.UI.GridItemContentCreatedEventArgs args)
		{
			if (ItemContentCreated != null)
			{
				// Item, column and content are copied into a new args object.
				ItemContentCreated(this, new GridItemContentCreatedEventArgs(args.Item, args.Column, args.Content));
			}
		}


		// FilterCommand
		[Description("Fires after a filter request is made.")]
		public event FilterCommandEventHandler FilterCommand;
		public delegate void FilterCommandEventHandler(object sender, GridFilterCommandEventArgs args);

		private void OnFilterCommand(object sender, ComponentArt.Web.UI.GridFilterCommandEventArgs args)
		{
			if (FilterCommand != null)
			{
				// Only the filter expression is carried over.
				FilterCommand(this, new GridFilterCommandEventArgs(args.FilterExpression));
			}
		}

		[Description("Fires after a series of events which require a rebinding.")]
		public event NeedRebindEventHandler NeedRebind;
		public delegate void NeedRebindEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Unlike most re-raisers here, this passes the grid's args object through unchanged. Being
		/// protected and virtual, a subclass can override it.
		/// </summary>
		protected virtual void OnNeedRebind(object sender, EventArgs args) 
		{
			if (NeedRebind != null) 
			{
				NeedRebind(this, args);
			}
		}


		// NeedDataSource      
		[Description("Fires when the DataSource needs to be set.")]
		public event NeedDataSourceEventHandler NeedDataSource;
		public delegate void NeedDataSourceEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Passes the args through unchanged, like OnNeedRebind.
		/// </summary>
		protected virtual void OnNeedDataSource(object sender, EventArgs e) 
		{
			if (NeedDataSource != null) 
			{
				NeedDataSource(this, e);
			}
		}


		// Grid_Scroll
		[Description("Fires after the grid is scrolled.")]
		public event ScrollEventHandler Scroll;
		public delegate void ScrollEventHandler(object sender, ComponentArt.Web.UI.GridScrollEventArgs args);

		/// <summary>
		/// Stores the offset through Grid_Scroll, then re-raises the event with this control as the
		/// sender.
		/// </summary>
		private void OnScroll(object sender, ComponentArt.Web.UI.GridScrollEventArgs args)
		{
			// Grid_Scroll runs only inside this check, so RecordOffset is stored only when at
			// least one Scroll handler is attached.
			if (Scroll != null)
			{
				// Grid_Scroll and the Scroll subscribers each receive their own args object, with
				// the same RecordOffset.
				Grid_Scroll(this, new GridScrollEventArgs(args.RecordOffset));
				Scroll(this, new GridScrollEventArgs(args.RecordOffset));
			}
		}

		/// <summary>
		/// Stores the scrolled offset back on the grid, so the next render starts from that record.
		/// </summary>
		protected void Grid_Scroll(object sender, GridScrollEventArgs args)
		{
			// RecordOffset forwards to the inner grid, so the offset is stored on the grid itself.
			RecordOffset = args.RecordOffset;
		}

		[Description("Fires after the column order is changed.")]
		public event ColumnReorderEventHandler ColumnReorder;
		public delegate void ColumnReorderEventHandler(object sender, ComponentArt.Web.UI.GridColumnReorderEventArgs args);

		private void OnColumnReorder(object sender, ComponentArt.Web.UI.GridColumnReorderEventArgs args)
		{
			if (ColumnReorder != null)
			{
				// Carries both the old and the new column index over to the new args.
				ColumnReorder(this, new GridColumnReorderEventArgs(args.OldIndex, args.NewIndex));
			}
		}

		// ItemCheckChanged
		[Description("Fires after an item is checked or unchecked.")]
		public event ItemCheckChangedEventHandler ItemCheckChanged;
		public delegate void ItemCheckChangedEventHandler(object sender, ComponentArt.Web.UI.GridItemCheckChangedEventArgs args);

		private void OnItemCheckChanged(ComponentArt.Web.UI.GridItemCheckChangedEventArgs args)
		{
			if (ItemCheckChanged != null)
			{
				// Carries item, column and checked state over to the new args.
				ItemCheckChanged(this, new GridItemCheckChangedEventArgs(args.Item, args.Column, args.Checked));
			}
		}

		// ItemCommand
		[Description("Fires after a control belonging to this item causes a postback.")]
		public event ItemCommandEventHandler ItemCommand;
		public delegate void ItemCommandEventHandler(object sender, ComponentArt.Web.UI.GridItemCommandEventArgs args);

		private void OnItemCommand(ComponentArt.Web.UI.GridItemCommandEventArgs args)
		{
			if (ItemCommand != null)
			{
				// Carries the item and the control that caused the postback.
				ItemCommand(this, new GridItemCommandEventArgs(args.Item, args.Control));
			}
		}

		// ItemDataBound
		[Description("Fires after a data item is bound to a GridItem.")]
		public event ItemDataBoundEventHandler ItemDataBound;
		public delegate void ItemDataBoundEventHandler(object sender, ComponentArt.Web.UI.GridItemDataBoundEventArgs args);

		private void OnItemDataBound(ComponentArt.Web.UI.GridItemDataBoundEventArgs args)
		{
			if (ItemDataBound != null)
			{
				// Carries the item and the bound data item.
				ItemDataBound(this, new GridItemDataBoundEventArgs(args.Item, args.DataItem));
			}
		}

		// GroupCommand
		[Description("Fires after a group request is made.")]
		public event GroupCommandEventHandler GroupCommand;
		public delegate void GroupCommandEventHandler(object sender, ComponentArt.Web.UI.GridGroupCommandEventArgs args);
     
		private void OnGroupCommand(object sender, ComponentArt.Web.UI.GridGroupCommandEventArgs args)
		{
			if (GroupCommand != null)
			{
				// Only the group expression is carried over.
				GroupCommand(this, new GridGroupCommandEventArgs(args.GroupExpression));
			}  
		}


		// NeedChildDataSource
		[Description("Fires when the child DataSource of a GridItem needs to be set.")]
		public event NeedChildDataSourceEventHandler NeedChildDataSource;
		public delegate void NeedChildDataSourceEventHandler(object sender, ComponentArt.Web.UI.GridNeedChildDataSourceEventArgs e);

		private void OnNeedChildDataSource(ComponentArt.Web.UI.GridNeedChildDataSourceEventArgs args)
		{
			if (NeedChildDataSource != null)
			{
				// Only the item is carried over. The handler supplies the child source through
				// that item.
				NeedChildDataSource(this, new GridNeedChildDataSourceEventArgs(args.Item));
			}
		}
		#endregion Grid Events
		
		/// <summary>
		/// The script line creates window[ClientID] from the constructor BrarezaGridComponent_
		/// plus ClientID. That constructor must come from the block registered in OnPreRender,
		/// which is emitted earlier in the page. The grid is rendered directly, so the wrapper's
		/// own tag and attributes are not written.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{ 
			output.Write("<script language=\"javascript\">\n");
			// For a ClientID of "ctl1", this writes: window.ctl1 = new
			// window.BrarezaGridComponent_ctl1('ctl1'); The ID is concatenated as is, both into
			// the names and into the quoted argument.
			output.Write("window." + this.ClientID + " = new window.BrarezaGridComponent_" + this.ClientID + "('" + this.ClientID + "');\n"); 
			output.Write("</script>\n"); 
			
			// The script is written before the grid's markup, so when the browser runs that line
			// inline, the grid's elements have not yet been parsed.
			m_reportingGrid.RenderControl(output);
		}
		/// <summary>
		/// The base PreRender runs before the scripts are registered, and both registrations happen
		/// before Render writes the constructor call.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Page.ClientScript requires the control to sit on a page. A detached control has a
			// null Page, and this line would then throw.
			ClientScriptManager csm = Page.ClientScript;
	
			base.OnPreRender (e);
			RegisterScriptBlock(csm);
			RenderScriptSaveUserSettings(csm);
		}

		/// <summary>
		/// Uses the three-argument RegisterClientScriptBlock, which adds no script tags, so the
		/// resource text must contain its own. ASP.NET ignores a second registration with the same
		/// type and key.
		/// </summary>
		protected void RegisterScriptBlock(System.Web.UI.ClientScriptManager csm)
		{

			// The resource text is a format string. Placeholder {0} receives the grid's client ID
			// and {1} receives this control's client ID, so any literal braces in the script must
			// be doubled.
			string ScriptBlock = (string)ResMgr.GetString("StatusCtrl_Code_nonlocalized");
			// For example, a grid client ID of "ctl1_g" and a control client ID of "ctl1" fill {0}
			// and {1} with those strings.
			ScriptBlock = string.Format(ScriptBlock, GridClientID, this.ClientID);
			// The key includes this control's ClientID, so each instance on a page registers its
			// own block.
			csm.RegisterClientScriptBlock(this.GetType(), "_JSGridScriptBlock_" + this.ClientID, ScriptBlock);
		}

		/// <summary>
		/// This uses a fixed key, so the block is registered once per page no matter how many grids
		/// are on it. It reads m_resMgr directly, so ResMgr must already have created the manager,
		/// which InitializeGrid does.
		/// </summary>
		public void RenderScriptSaveUserSettings(ClientScriptManager csmGrid)
		{
			// Also uses the overload without script tags, so the "ScriptBlock_grid" resource must
			// carry its own tags.
			csmGrid.RegisterClientScriptBlock(this.GetType(),"_ScriptBlock_grid",m_resMgr.GetString("ScriptBlock_grid"));
		}

		/// <summary>
		/// Applies saved personalization XML to the grid. A null string leaves every setting
		/// unchanged. Any failure is caught and logged at info level, so a malformed document
		/// leaves the settings that were already applied before the failure in place.
		/// </summary>
		public void LoadUserSettings(string properties) 
		{
			try 
			{					
				// Only null is skipped. An empty or whitespace string reaches LoadXml, throws, and
				// is logged as a failure.
				if (properties != null)
				{
					XmlDocument xmlDoc = new XmlDocument();
					// Clearing the resolver stops LoadXml from fetching external entities or DTDs
					// named in the saved XML.
					xmlDoc.XmlResolver = null;
					xmlDoc.LoadXml(properties);
					// A relative name in SelectSingleNode matches only direct children of the root
					// element, and the root's own name is not checked. An expected shape is
					// <Grid><Columns><C width="120"/></Columns><PageSize
					// size="50"/><ColumnDisplayOrder order="..."/><GroupingOrder grouping="Name
					// 1"/></Grid>.
					XmlNode columns = xmlDoc.DocumentElement.SelectSingleNode("Columns");

					// PageSize, column order and grouping are read only inside this block, so a
					// document without a Columns node restores none of them.
					if (columns != null)
					{
						// Widths are matched to columns by position, not by name. The Nth child of
						// Columns sets the width of the Nth column of level 0. More children than
						// columns throws and ends the restore, and a missing or non-numeric width
						// attribute makes int.Parse throw.
						int columnIndex = 0;
						// Every child of Columns is cast to XmlElement, so a comment or text node
						// among them fails the cast and ends the restore.
						foreach (XmlElement column in columns)
						{
							// For example, width="120" on the first child sets the width of
							// level-0 column 0 to 120.
							m_reportingGrid.Levels[0].Columns[columnIndex].Width = int.Parse(column.GetAttribute("width"));
							columnIndex++;
						}

						// Set PageSize
						if (xmlDoc.DocumentElement.SelectSingleNode("PageSize") != null)
							PageSize = int.Parse(xmlDoc.DocumentElement.SelectSingleNode("PageSize").Attributes["size"].Value);

						//Set Column Order						
						if (xmlDoc.DocumentElement.SelectSingleNode("ColumnDisplayOrder") != null)
							ColumnDisplayOrder = xmlDoc.DocumentElement.SelectSingleNode("ColumnDisplayOrder").Attributes["order"].Value;						
						
						//Set Grouping
						if (xmlDoc.DocumentElement.SelectSingleNode("GroupingOrder") != null)
							m_sGroupBy = xmlDoc.DocumentElement.SelectSingleNode("GroupingOrder").Attributes["grouping"].Value;

						// The saved grouping is a column name and a direction flag separated by
						// one space. For example "Name 1" becomes the GroupBy "Name Desc", and
						// "Name 0" becomes "Name Asc". Any value other than "1" counts as
						// ascending.
						string[] groupBy;
						// m_sGroupBy persists between calls. If a later document has Columns but
						// no GroupingOrder, the grouping read by an earlier call is applied again.
						if (m_sGroupBy != string.Empty)
						{
							// Splitting on a single space means a doubled space, as in "Name  1",
							// also yields more than two parts.
							groupBy = m_sGroupBy.Split(' ');
							// A name containing a space splits into more than two parts, so that
							// grouping is skipped rather than applied.
							if(groupBy.Length == 2) // must contain a column name and sort order
							{
								// Grouping is restored only if the column is visible, which keeps
								// hidden columns from being grouped on.
								if (m_reportingGrid.Levels[0].Columns[groupBy[0].ToString()].Visible)
									GroupBy = groupBy[0] + " " + (groupBy[1].ToString() == "1" ? "Desc" : "Asc");
							}
						}
					}

					// Logged for any parsed document, including one without a Columns node, where
					// nothing was restored.
					EventLog.ReportVerbose(String.Format("Successfully loaded Grid personalize settings for {0}.", m_reportingGrid.UniqueID));	
				}
			}
			catch(Exception err) 
			{				
				// The exception message goes into the log, but the caller is never told that the
				// restore failed.
				EventLog.ReportInfo(String.Format("Failed to load Grid personalize settings for {0}. Error:{1}", m_reportingGrid.UniqueID, err.Message));	
			}
		}

		/// <summary>
		/// A plain stored value. Nothing in this control reads it.
		/// </summary>
		public string UniquePersonalizationPageCtrlID 
		{
			get {return m_CtrlPageUniquePersonalizationID;}
			set{ m_CtrlPageUniquePersonalizationID = value;}
		}

		/// <summary>
		/// Holds whatever OnInit last built unless it is assigned later. The value is not forwarded
		/// to the grid.
		/// </summary>
		public string ClientSideOnPersonalizationCallBack 
		{
			get {return m_ClientSideOnPersonalizationCallBack;}
			set{ m_ClientSideOnPersonalizationCallBack = value;}
		}

		#region Internal Properties
		/// <summary>
		/// Creates the resource manager lazily under a lock on this instance. The field is not
		/// serialized, so it can be null again and is recreated on first use.
		/// </summary>
		private Brareza.NS.Utilities.BrarezaResourceManager ResMgr 
		{
			get {
				// Locking on this instance serializes only callers of the same control. Separate
				// instances each create their own manager through GetResourceManager.
				lock(this)
				{
					if(m_resMgr==null)
					{
						m_resMgr = Brareza.NS.Utilities.BrarezaResourceManager.GetResourceManager();
					}
				}//lock(this)
				// The field is read after the lock is released. Once it is assigned, only a null
				// reset (as after deserialization) creates a new manager.
				return m_resMgr;
			}
		}
		#endregion Internal Properties
	}
}
