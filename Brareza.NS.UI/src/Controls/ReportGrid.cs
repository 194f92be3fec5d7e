/*
 * Shows a report's DataTable or DataSet in one of two child grids: an ActiveX flex grid, or an
 * ASP.NET DataGrid used as the fallback. AllowActiveX picks between them on each request from a
 * registry value, the UseActiveX query string, the browser's ActiveX support and a stored flag.
 * The data source, table index, selection, page size and delayed query are kept on the flex grid
 * even when the DataGrid is the one rendered. DataBind generates and localises columns and then
 * binds the active grid. Between postbacks, SaveViewState stores the data source and any
 * code-added columns in ReportPageCache under a GUID key, and LoadViewState reads them back. Row
 * clicks post back "Select:n" or "DoubleClick:n", while sorting, searching and paging all end in a
 * fresh DataBind.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Web.Services.Protocols;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.ContextMenus;
using Brareza.NS.UI.Controls.ViewControls;
using Brareza.NS.Utilities;
using static Brareza.NS.Utilities.ReportCache;
using Microsoft.Win32;
using ICacheImp = Brareza.NS.UI.Controls.ICacheImp;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// The ReportGrid control provides functionality for display of datagrid-related information for the
    /// Reports functionality, with particular emphasis on the timing-savings inherent in not passing the 
    /// selection information to the parent document.
    ///  
    /// The properties have analogous datagrid properties to provide transparency between these base
    /// classes.
    /// </summary>
    [ToolboxData("<{0}:ReportGrid runat=server></{0}:ReportGrid>")]
    [Obsolete("6.0 reporting will be removed at some future point.")]
    [Guid("2b0f9b55-519e-45c3-ba59-3ae79a0c5189")]
    public class ReportGrid : PageCacheControl, INamingContainer, IPostBackEventHandler, IPagingGrid, IHandleDelayedQuery
    {
        public const string ColumnLocalizationPrefix = "column.";
        /// <summary>
        /// AllowActiveX reads this key and value under HKEY_LOCAL_MACHINE. If the value exists at
        /// all, ActiveX is off, whatever any other setting says.
        /// </summary>
        private const string regKey = @"SOFTWARE\Brareza\eXpress\Notification Server";
        private const string regValue = "NoActiveXGrid";
        /// <summary>
        /// When true, ItemDataBound wires each DataGrid data row's click and double-click to a
        /// postback to this control.
        /// </summary>
        bool m_allowDownlevelAutoPostBack = true;
        bool m_bAllowContextMenu = true;
        /// <summary>
        /// Holds the category context menu. It is hidden in ActiveX mode and whenever no row is
        /// selected.
        /// </summary>
        Panel m_dataGidPanel;
        CategoryMenuCtrl m_categoryMenuCtrl;
        /// <summary>
        /// Holds BaseGuid. DataBind uses it to translate header text and also hands it to the flex
        /// grid.
        /// </summary>
        ColumnLocalizer columnLocalizer = new ColumnLocalizer();

        /// <summary>
        /// Key of this control's entry in ReportPageCache. It is created as a new GUID string on
        /// the first save and carried through view state, so later postbacks reuse the same entry.
        /// </summary>
        private string sessionID;

        #region Variables
        private string m_strReportID;
        private bool m_localiseColumnHeadings = true;

        /// <summary>
        /// Created in the constructor. Besides rendering the ActiveX grid, it stores DataSource,
        /// DataSourceTableIndex, selection, page size and the delayed query for both display modes.
        /// </summary>
        public FlexGridCtrl flexGrid;
        protected DataGrid m_dataGrid;
        private bool myAutoGenerateColumns = true;
        private bool myIsSelectable = true;
        /// <summary>
        /// The stored preference. It is only the last fallback in the AllowActiveX getter, and it
        /// is persisted through ViewState.
        /// </summary>
        private bool myAllowActiveX = true;
        /// <summary>
        /// Backing delegates for the public events. They are raised by the grid handlers and by
        /// RaisePostBackEvent.
        /// </summary>
        private EventHandler				doubleClick;
        private EventHandler				selectedIndexChanged;
        private DataGridPageChangedEventHandler	pageIndexChanged;
        private DataGridSortCommandEventHandler	sortCommand;
        #endregion

        #region Events
        /// <summary>
        /// Event triggered when the row is double-clicked. If AllowActiveX is not true then events must be be enabled using this.AllowPostBack = true;
        /// </summary>
        public event EventHandler DoubleClick
        {
            add {doubleClick += value;}
            remove {doubleClick -= value;}
        }
        /// <summary>
        /// Raises DoubleClick with this control as sender. It is called from the DoubleClick branch
        /// of RaisePostBackEvent.
        /// </summary>
        protected virtual void OnDoubleClick(EventArgs e)  
        {
            if (doubleClick != null)  
            {
                doubleClick(this, e);
            }
        }
        /// <summary>
        /// Event triggered when the selected index changes. Note that the grid must be bound before any data is transferred.
        /// </summary>
        public event EventHandler SelectedIndexChanged
        {
            add {selectedIndexChanged += value;}
            remove {selectedIndexChanged -= value;}
        }        
        /// <summary>
        /// Raises SelectedIndexChanged without comparing the two grids' indexes, unlike
        /// OnDataGridSelectedIndexChanged and OnFlexGridSelectedIndexChanged.
        /// </summary>
        protected void OnSelectedIndexChanged(EventArgs e)  
        {
            if (selectedIndexChanged != null)  
            {
                selectedIndexChanged(this, e);
            }
        }
        /// <summary>
        /// Event triggered when the page index changes. Note that the grid must be bound before any data is transferred.
        /// </summary>
        public event DataGridPageChangedEventHandler PageIndexChanged
        {
            add {pageIndexChanged += value;}
            remove {pageIndexChanged -= value;}
        }
        /// <summary>
        /// Event triggered before changing the sort order of the displayed items. Note that the grid must be bound before any data is transferred.
        /// </summary>
        public event DataGridSortCommandEventHandler SortCommand
        {
            add {sortCommand += value;}
            remove {sortCommand -= value;}
        }

        #endregion

        /// <summary>
        /// Runs EnsureChildControls before handing out the DataGrid, so any child creation done by
        /// the base class is complete before the grid is used.
        /// </summary>
        private DataGrid EnsuredDataGrid
        {
            get 
            {
                EnsureChildControls();
                return m_dataGrid;    
            }
        }

		/// <summary>
		/// Gets or sets a bool indicating whether a context menu is potentially applicable for the grid.  If so, the context menu will retrieved and added to overall rendering.
		/// </summary>
		public bool AllowContextMenu
		{
			get { return m_bAllowContextMenu; }
			set { m_bAllowContextMenu = value; }
		}

        /// <summary>
        /// Gets or sets a bool indicating whether the grid should post back explicitly, either down-level or otherwise.
        /// </summary>
        public bool AllowDownlevelAutoPostBack 
        {
            get { return m_allowDownlevelAutoPostBack; }
            set { m_allowDownlevelAutoPostBack = value; } 
        }

        /// <summary>
        /// Gets controls
        /// </summary>
        public override ControlCollection Controls
        {
            get 
            {
                // Child controls are ensured before the collection is exposed, so callers see the
                // finished child set.
                EnsureChildControls();
                return base.Controls;
            }
        }

        /// <summary>
        /// Gets or sets a string indicating the resource path the grid is working with
        /// </summary>
        public string ReportID 
        {
            get { return m_strReportID; }
            set { m_strReportID = value; }
        }

        /// <summary>
        /// Gets or sets a boolean indicating whether the grid will allow multiple selection.
        /// </summary>
        public bool SingleSelect
        {
            // The value is inverted: SingleSelect true means AllowSelection false on the flex
            // grid. The DataGrid is not affected.
            get { return !flexGrid.AllowSelection; }
            set { flexGrid.AllowSelection = !value; }
        }

        /// <summary> Gets or sets the base Guid used for the localisation of the columns </summary>		
        [ Category("Data"), Bindable(true), DefaultValue(""), Description("The base Guid used for the localisation of the columns")]
        public Guid BaseGuid
        {
            get { return columnLocalizer.BaseGuid; }
            set { columnLocalizer.BaseGuid = value; }
        }


        /// <summary> Gets or sets the base Guid used for the localisation of the columns </summary>		
        [ Category("Data"), Bindable(true), DefaultValue(""), Obsolete, Description("The base Guid used for the localisation of the columns")]
        public string BaseName
        {
            get { return BaseGuid.ToString(); }
            // Parses the text with new Guid(string), which throws FormatException for text that is
            // not a GUID.
            set { BaseGuid = new Guid(value); }
        }

        /// <summary>Will the column headings be localized</summary>
        [ Category("Behaviour"),  Bindable(true), DefaultValue("true"), Description("Will the column headings be localized")]
        public bool LocalizeColumnHeadings
        {
            get { return m_localiseColumnHeadings; }
            set { m_localiseColumnHeadings = value; }
        }

        /// <summary> Gets a list of columns that are to be hidden from the user. </summary>
        [ Category("Data"), Bindable(true), DefaultValue("")]
        public StringCollection HiddenColumns
        {
            // The list is kept on the flex grid, but DataBind also uses it in DataGrid mode to
            // hide bound columns whose DataField it contains.
            get {return flexGrid.HiddenColumns;}
        }

        /// <summary>
        /// Gets or sets the selected index.
        /// </summary>
        public int SelectedIndex
        {
            get 
            {
                EnsureChildControls();
                // Reads the index from whichever grid is active. The setter below writes both
                // grids so they stay in step if the mode changes.
                return (AllowActiveX == false) ? m_dataGrid.SelectedIndex : flexGrid.SelectedIndex;
            }
            set 
            {
                EnsureChildControls();
				m_dataGrid.SelectedIndex = value;
                flexGrid.SelectedIndex = value;
            }
        }

        /// <summary>
        /// The element ID of the hidden control that stored the selected binary index value.
        /// </summary>
        public string SelectedIndexClientID
        {
            get 
            {
                return flexGrid.SelectedIndexClientID;
            }
        }
        /// <summary>
        /// The element ID of the hidden control that stored the comma-delimited list of selected index values.
        /// </summary>
        public string SelectedDataViewRowsClientID
        {
            get 
            {
                return flexGrid.SelectedDataViewRowsClientID;
            }
        }

        /// <summary>
        /// Gets the selected rows.
        /// </summary>
        public int[] SelectedRows
        {
            get
            {
                EnsureChildControls();
                // Always comes from the flex grid, even when the DataGrid is the one displayed.
                return flexGrid.SelectedRows;
            }
        }

        /// <summary>
        /// Gets the actual selected rows.
        /// </summary>
        public DataRow[] SelectedDataRows
        {
            get
            {
                EnsureChildControls();
                return flexGrid.SelectedDataRows;
            }
        }

        /// <summary> Gets the page columns </summary>
        [Bindable(true), Category("Data")]
        public DataGridColumnCollection Columns
        {
            get 
            {
                return EnsuredDataGrid.Columns;    
            }
        }

        /// <summary> Gets the data grid items </summary>
        [Bindable(true), Category("Data")]
        public DataGridItemCollection Items
        {
            get 
            {
                return EnsuredDataGrid.Items;    
            }
        }

        /// <summary> Gets or sets whether a postback is to be triggered on double click </summary>
        [DefaultValue("false"), Bindable(true), Category("Behavior")]
        [Description("Allows a postback for a double click on a row.")]
        public bool AllowDoubleClickPostBack
        {
            get { return flexGrid.AllowDoubleClickPostBack; }
            set { flexGrid.AllowDoubleClickPostBack = value; }
        }

        /// <summary> Gets or sets whether auto generate columns is to be used </summary>
        [DefaultValue("true"), Description("Automatically generate columns?"), Category("Behavior"), Bindable(true)]
        public bool AutoGenerateColumns
        {
            get { return myAutoGenerateColumns; }
            set { myAutoGenerateColumns = value; }
        }
        
        /// <summary> Gets or sets whether to use the web service or not</summary>
        [Description("Use the web service pass data to the client"), Bindable(true), Category("Behavior"), DefaultValue("true")]
        public bool UseWebService
        {
            // Only the getter ensures child controls. The setter can still work because the flex
            // grid already exists from the constructor.
            get 
            {
                EnsureChildControls();
                return flexGrid.UseWebService; 
            }
            set 
            { 
                flexGrid.UseWebService = value;
            }
        }
        
        /// <summary>
        /// Gets the data grid
        /// </summary>
        [ Category("Data"), Bindable(true) ]
        public DataGrid DataGrid
        {
            get { return EnsuredDataGrid; }
        }

        /// <summary>
        /// Gets the page count for the grid
        /// </summary>
        public int PageCount
        {
            // Reports the page count of the active grid only.
            get { return (AllowActiveX == false) ? EnsuredDataGrid.PageCount : flexGrid.PageCount;}
        }

        /// <summary>
        /// Gets or sets the page size
        /// </summary>
        [ Category("Data"), Bindable(true) ]
        public int PageSize
        {
            get { return (AllowActiveX == false) ? EnsuredDataGrid.PageSize : flexGrid.PageSize; }
            set
            { 
                EnsureChildControls();
                flexGrid.PageSize = value;
                // The DataGrid needs a positive page size, so a value below 1 becomes the row
                // count, at least 1, which puts every row on one page. For example, 0 with 250
                // rows gives 250, and 0 with no rows gives 1. The flex grid keeps the raw value.
                EnsuredDataGrid.PageSize = value < 1 ? Math.Max(RowCount, 1) : value ;
            }
        }

        /// <summary>
        /// Gets / sets the current grid page index
        /// </summary>
        public int CurrentPageIndex
        {
            get { return (AllowActiveX == false) ? EnsuredDataGrid.CurrentPageIndex : flexGrid.CurrentPage; }
            set 
            {
                // Clears the active grid's selection before switching pages, so a row index from
                // the old page does not carry over. Only the active grid is changed.
                if(AllowActiveX == true)
                {
                    flexGrid.SelectedIndex = -1;
                    flexGrid.CurrentPage = value;
                }
                else
                {
                    m_dataGrid.SelectedIndex = -1;
                    m_dataGrid.CurrentPageIndex = value;
                }
            }
        }

        /// <summary>
        /// Gets selected item
        /// </summary>
        public DataGridItem SelectedItem
        {
            get 
            {
                // SelectedItem exists only on the DataGrid, so asking for it in ActiveX mode
                // throws BrireRenException.
                if (AllowActiveX)
                    throw new BrireRenException("The selectItem property is not valid if called while rendering a grid as ActiveX.");
                return EnsuredDataGrid.SelectedItem; 
            }
        }

        /// allow paging?
        /// <summary>
        /// Gets or sets paging abilities
        /// </summary>
        [DefaultValue("true"), Bindable(true), Category("Behavior"), Description("Allow paging?")]
        public bool AllowPaging
        {
            get 
            {
                // Paging and sorting flags live only on the DataGrid. OnInit forces both to true.
                return EnsuredDataGrid.AllowPaging;
            }
            set 
            {
                EnsuredDataGrid.AllowPaging = value;
            }
        }
        
        /// allow sorting?
        /// <summary>
        /// Gets or sets sorting ability
        /// </summary>
        [DefaultValue("true"), Description("Allow sorting?"), Bindable(true), Category("Behavior")]
        public bool AllowSorting
        {
            get 
            {
                return EnsuredDataGrid.AllowSorting;
            }
            set 
            {
                EnsuredDataGrid.AllowSorting = value;
            }
        }

        /// <summary>
        /// OnInit called by runtime
        /// </summary>
        /// <param name="e">event arguments</param>
        protected override void OnInit(EventArgs e)
        {
            // The cache monitor over ReportPageCache is added and checked with
            // ThrowExceptionIfTimedOut before any other initialisation runs.
            CacheMonitorCtrl monitorCtrl = new CacheMonitorCtrl(new ICacheImp[] {ReportPageCache});
            Controls.Add(monitorCtrl);
            monitorCtrl.ThrowExceptionIfTimedOut();
            
            base.OnInit(e);
            // The resource manager is keyed by the type that declares OnInit. FindAndSelect uses
            // it for its "Nothing found" and "Search failed" texts.
            resourceManager = new Brareza.NS.Utilities.BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
            // Records whether the DataGrid already had columns at Init. SaveViewState caches
            // columns only when it did not, because columns that existed at Init are created again
            // by the page on each request.
            aspxPageCreatedColumns = m_dataGrid != null && m_dataGrid.Columns != null && m_dataGrid.Columns.Count > 0;

            // Both flags are forced to true on every Init.
            AllowPaging = true;
            AllowSorting = true;

            // Connects the public PageIndexChanged event to ChangePage. A DataGrid pager click
            // goes through OnDataGridPageIndexChanged, then pageIndexChanged, then ChangePage,
            // which sets the page and rebinds.
            PageIndexChanged +=new DataGridPageChangedEventHandler(reportGrid_PageIndexChanged);
        }

        /// <summary>
        /// Default constructor, constructs flexgrid and datagrid
        /// </summary>
        public ReportGrid()
        {
            // The flex grid must exist first because CreateDataGrid ends by setting
            // flexGrid.SelectedIndex. Reversing these two calls would dereference a null field.
            CreateActiveXGrid();
            CreateDataGrid();
        }

        /// <summary>
        /// Loads View state and optionally combines it's grid cache
        /// </summary>
        /// <param name="_viewState"></param>
        protected override void LoadViewState(object _viewState)
        {
            try
            {
                EnsureChildControls();

                // The state must be the three-element array that SaveViewState returns: the base
                // state, whether a data source existed, and the cache key.
                object[] viewState = (object[])_viewState;
                object baseViewState = viewState[0];
                bool loadSelf = (bool)viewState[1];
                sessionID = (string)viewState[2];

                base.LoadViewState(baseViewState);
                // These entries were written into the ViewState bag before base.SaveViewState, so
                // they are available only after base.LoadViewState has run.
                myAllowActiveX = (Boolean)ViewState["myAllowActiveX"];
                myAutoGenerateColumns = (Boolean)ViewState["myAutoGenerateColumns"];

                // Only when a data source was cached are the data source, table index,
                // generated-column list and code-added columns restored from the ReportPageCache
                // entry.
                if (loadSelf )
                {
                    ServiceData serviceData = (ServiceData) ReportPageCache[sessionID];
                    DataSource = serviceData.DataSource;
                    DataSourceTableIndex = serviceData.DataSourceTableIndex;
                    myAutoGeneratedColumns = serviceData.AutoGeneratedColumns;
                    ArrayList columns = serviceData.Columns;

                    // Columns added in code on the previous request are not recreated by the page,
                    // so they are put back on the DataGrid from the cache entry.
                    if (columns != null)
                        foreach (DataGridColumn column in columns)
                            DataGrid.Columns.Add(column);

                    // In ActiveX mode the grid is rebound at once, and the page index that
                    // OnPreRender saved in ViewState is then restored.
                    if (myAllowActiveX == true)
                    {
                        DataBind();

                        if (ViewState["CurrentPage"] != null)
                            CurrentPageIndex = (int) ViewState["CurrentPage"];
                    }
                }
            }
            catch( GridViewCtrl.NoVisibleColumns e)
            {
                // A NoVisibleColumns exception raised while rebinding is shown as an error message
                // instead of failing the request.
                DisplayErrorMessage(e.Message, null);
            }
        }

        /// <summary>
        /// Save state, also saves columns if necessary.
        /// </summary>
        /// <returns></returns>
        protected override object SaveViewState()
        {
            // The key is created on the first save and then kept for the life of the control's
            // state.
            if (sessionID == null)
                sessionID = System.Guid.NewGuid().ToString();

            ViewState["myAllowActiveX"] = myAllowActiveX;
            ViewState["myAutoGenerateColumns"] = myAutoGenerateColumns;

            // The two flags above must already be in ViewState at this point, or they would be
            // missing from the saved base state.
            object baseViewState = base.SaveViewState();

            object dataSource = null;
            int dataSourceTableIndex = 0;
            ArrayList columns = null;
            ArrayList autoGeneratedColumns = null;

            if (DataSource != null)
            {
                dataSource = DataSource;
                dataSourceTableIndex = DataSourceTableIndex;
            }
            // Columns that existed at Init are skipped. The generated-column list is cached only
            // together with the column list.
            if (m_dataGrid != null && !aspxPageCreatedColumns && m_dataGrid.Columns.Count > 0)
            {
    			ArrayList list = new ArrayList();
	    		foreach (DataGridColumn column in m_dataGrid.Columns)
			    	list.Add(column);

                columns = list;
                autoGeneratedColumns = myAutoGeneratedColumns;
            }

            // Written on every save, even when the data source is null, and it replaces any
            // earlier entry under the same key.
            ReportPageCache[sessionID] = new ServiceData(dataSource, dataSourceTableIndex, columns, autoGeneratedColumns);

            // The second element tells LoadViewState whether to read the cache entry back.
            return new object[] {baseViewState, DataSource != null, sessionID};
        }

        #region Private Member Functions
        /// <summary>
        /// Sets up the flex grid that is displayed when ActiveX is enabled.
        /// </summary>
        protected virtual void CreateActiveXGrid()
        {
            // The flex grid gets this control as its owner and a fixed ID, so its client ID inside
            // this naming container is predictable.
            flexGrid = new FlexGridCtrl(this);
            flexGrid.ID = "flexGrid";
            Controls.Add(flexGrid);

            flexGrid.AllowSorting = true;
            // The flex grid's events are routed into this control. A column click triggers a
            // server-side Sort.
            flexGrid.SelectedIndexChanged += new EventHandler(OnFlexGridSelectedIndexChanged);
            flexGrid.DoubleClick += new EventHandler(OnFlexGridDoubleClick);
            flexGrid.ColumnClick += new FlexGridCtrl.SelectedColumnEventHandler(OnFlexGridColumnClick);
        }

        /// <summary>
        /// Sets up the datagrid that is displayed when ActiveX is disabled;
        /// </summary>
        protected virtual void CreateDataGrid()
        {
            m_dataGrid = new DataGrid();
            m_dataGidPanel = new Panel();
            m_categoryMenuCtrl =new CategoryMenuCtrl();
            m_categoryMenuCtrl.PerformBrowserTest = false;

            m_dataGrid.ID = "m_dataGrid";
            m_dataGrid.Style["cursor"] = "pointer";
            m_dataGrid.BorderWidth = Unit.Pixel(0);
            m_dataGrid.BorderStyle = BorderStyle.None;
            m_dataGrid.Width = Unit.Percentage(100);
            m_dataGrid.CellPadding = 0;
            m_dataGrid.CssClass = "AltListBorder";
            m_dataGrid.Attributes.Add("Width", "100%");
            m_dataGrid.PagerStyle.Mode = PagerMode.NextPrev;
            m_dataGrid.PagerStyle.NextPageText = "Next";
            m_dataGrid.PagerStyle.PrevPageText = "Prev";
            // The built-in pager is hidden. Paging is driven through ChangePage and the flex grid
            // instead, and HidePager always reports true.
            m_dataGrid.PagerStyle.Visible = false;

            // Each default CSS class is applied only when the style does not already have one.
            if (m_dataGrid.ItemStyle.CssClass==string.Empty)
                m_dataGrid.ItemStyle.CssClass = "RowAltLight";

            if (m_dataGrid.SelectedItemStyle.CssClass==string.Empty)
                m_dataGrid.SelectedItemStyle.CssClass = "RowAltSelected";

            if (m_dataGrid.HeaderStyle.CssClass==string.Empty)
                m_dataGrid.HeaderStyle.CssClass = "Header";

            if (m_dataGrid.AlternatingItemStyle.CssClass == string.Empty)
                m_dataGrid.AlternatingItemStyle.CssClass = "RowAltDark";
            
            m_dataGrid.BorderStyle = BorderStyle.Solid;
            // Copies whatever ItemVAlignment holds at construction time into the DataGrid's item
            // style.
            m_dataGrid.ItemStyle.VerticalAlign = ItemVAlignment;
            
            // The children are ordered as: flex grid, menu panel, opening div literal, DataGrid,
            // closing div literal. Render fills in the opening tag, so the DataGrid sits inside a
            // scrolling div.
            m_dataGidPanel.Controls.Add(m_categoryMenuCtrl);
            Controls.Add(m_dataGidPanel);
            
            divStart = new LiteralControl();
            divStart.ID = "divStart";
            Controls.Add(divStart);
            Controls.Add(m_dataGrid);
            divEnd = new LiteralControl("</div>");
            Controls.Add(divEnd);
            
            m_dataGrid.SelectedIndexChanged += new EventHandler(OnDataGridSelectedIndexChanged);
            m_dataGrid.PageIndexChanged += new DataGridPageChangedEventHandler(OnDataGridPageIndexChanged);
            m_dataGrid.SortCommand += new DataGridSortCommandEventHandler(OnDataGridSortCommand);
            // ItemDataBound attaches the click and double-click postback scripts to each data row.
            m_dataGrid.ItemDataBound +=new DataGridItemEventHandler(ItemDataBound);
            m_dataGrid.EnableViewState = true;
            
            // Both grids start with no selection.
            flexGrid.SelectedIndex = -1;
            // The DataGrid never generates columns itself. Generated columns come from
            // AddAutoGeneratedColumns, which tracks them so they can be replaced when the table's
            // shape changes.
            m_dataGrid.AutoGenerateColumns = false;
        }
        void OnFlexGridDoubleClick(object o, EventArgs e)
        {
            // Re-raised with this control as sender rather than the flex grid.
            if (doubleClick != null)  
            {
                doubleClick(this, e);
            }
        }
        void OnFlexGridColumnClick(object o, FlexGridCtrl.ColumnClickEventArgs e)
        {
            // The flex grid's column number is passed to Sort. Sort uses the same number to index
            // both the table's columns and the DataGrid's columns.
            int nCol = e.column;
            Sort(nCol);
        }
        #endregion

        #region Public Properties
        /// <summary> Gets or sets whether the report is to be searchable </summary>
        [DefaultValue("false"), Category("Behaviour"), Bindable(true)]
        public bool IsSearchable
        {
            get { return myIsSearchable; }
            set { myIsSearchable = value; }
        }
        /// <summary>
        /// Cell vertical alignment of the cell
        /// </summary>
        [Category("Behaviour"), Bindable(true), DefaultValue(VerticalAlign.NotSet)]
        public VerticalAlign ItemVAlignment
        {
            get { return mCellAlignment; }
            set { mCellAlignment = value; }
        }
        /// <summary> Gets or sets whether the report is to be filterable </summary>
        [DefaultValue("false"), Category("Behaviour"), Bindable(true)]
        public bool IsFilterable
        {
            get { return myIsFilterable; }
            set { myIsFilterable = value; }
        }
        /// <summary> Gets or sets whether the report is to be selectable </summary>
        [DefaultValue("true"), Category("Behaviour"), Bindable(true)]
        public bool IsSelectable
        {
            get { return myIsSelectable; }
            set { myIsSelectable = value; }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Gets the table associated with the Datasource.
        /// </summary>
        public DataTable Table
        {
            // Returns a DataTable source directly. For a DataSet it returns the table at
            // DataSourceTableIndex, provided the set has any tables. In every other case,
            // including a null source, it returns null.
            get 
            {
                if (DataSource != null)
                {
                    DataTable dt = DataSource as DataTable;
                    if (dt != null) 
                    {
                        return dt;
                    } 
                    DataSet ds = DataSource as DataSet;
                    if (ds != null)
                    {
                        if (ds.Tables.Count > 0)
                        {
                            return ds.Tables[DataSourceTableIndex];
                        }
                    }
                }
                return null;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Compares the tracked generated columns with the table's columns by position and name. If
        /// they match, it keeps them. Otherwise it removes the old generated columns and adds one
        /// BoundColumn per table column, after any other columns already on the grid. For example,
        /// tracked [A,B] against table [A,C] differs at index 1, so both are removed and A and C
        /// are added.
        /// </summary>
        private void AddAutoGeneratedColumns()
        {
            DataTable table = Table;
            if (table == null)
                return;

            bool ensureColumnsPresent = false;
            // A table with no columns, or a different column count, always forces a rebuild. A
            // table with no columns removes the old generated columns and adds none.
            if (table.Columns.Count > 0 && myAutoGeneratedColumns.Count == table.Columns.Count)
            {
                for (int iColumn = 0 ; iColumn != myAutoGeneratedColumns.Count ; iColumn ++)
                {
                    BoundColumn boundColumn = (BoundColumn)myAutoGeneratedColumns[iColumn];
                    if (boundColumn.DataField != table.Columns[iColumn].ColumnName)
                    {
                        ensureColumnsPresent = true;
                        break;
                    }
                }
            }
            else
            {
                ensureColumnsPresent = true;
            }
            
            if (ensureColumnsPresent == true)
            {
                // Removing only the tracked columns leaves columns from markup or other code in
                // place.
                foreach (BoundColumn boundColumn in myAutoGeneratedColumns)
                {
                    DataGrid.Columns.Remove(boundColumn);
                }
                myAutoGeneratedColumns.Clear();

                foreach (DataColumn col in table.Columns) 
                {
                    BoundColumn boundCol = new BoundColumn();
                    boundCol.DataField = col.ColumnName;
                    boundCol.HeaderText = col.ColumnName;
					
                    new DataColumn(col.ColumnName, col.DataType);
                    m_dataGrid.Columns.Add(boundCol);
                    myAutoGeneratedColumns.Add(boundCol);
                }
            }
        }

        private void ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            // Pager, header and footer rows are skipped, so only data rows get postback handlers.
            ListItemType listItemType = e.Item.ItemType;

	        if (listItemType == ListItemType.Pager ||
                listItemType == ListItemType.Header ||
                listItemType ==  ListItemType.Footer)
                return;

            string sItemIndex = e.Item.ItemIndex.ToString();

            if (m_allowDownlevelAutoPostBack)
            {
                // ItemIndex is the row's position within the current page. RaisePostBackEvent
                // splits the argument on ':' to read the command and that index.
                e.Item.Attributes["onclick"] = Page.ClientScript.GetPostBackClientHyperlink(this, "Select:" + sItemIndex);
                e.Item.Attributes["ondblclick"] = Page.ClientScript.GetPostBackClientHyperlink(this, "DoubleClick:" + sItemIndex);
            }
        }
        #endregion

        #region Data Source
        /// <summary>
        /// The source is stored on the flex grid. For a DataTable that belongs to a DataSet, the
        /// table's position in that set becomes DataSourceTableIndex; otherwise the index is 0. For
        /// example, the third table of its set gives 2, while DataSource still holds the DataTable
        /// itself.
        /// </summary>
        public object DataSource
        {
            get { return flexGrid.DataSource; }
            set 
            {
                flexGrid.DataSource = value; 
                if (value is DataTable && ((DataTable)value).DataSet != null)
                {
                    DataTable dt = value as DataTable;
                    DataSourceTableIndex = dt.DataSet.Tables.IndexOf(dt);
                }
                else
                    DataSourceTableIndex = 0;

            }
        }

        public int DataSourceTableIndex
        {
            get { return flexGrid.DataSourceTableIndex; }
            set { flexGrid.DataSourceTableIndex = value; }
        }

        /// <summary>
        /// Gets data for the control
        /// </summary>
        public override void DataBind()
        {
            // Raises DataBinding first, which IPagingGrid.DataBinding subscribers also receive.
            base.OnDataBinding(EventArgs.Empty);

            if(DelayedQueryObject != null && AllowActiveX == false)
            {
                // In DataGrid mode the delayed query runs synchronously, and its Result replaces
                // DataSource, which also recomputes the table index.
                DelayedQueryObject.Run();
                DataSource = DelayedQueryObject.Result;
            }

            #region Auto Gen columns
            if (AutoGenerateColumns) 
            {
                // The tracking list is created on the first bind with auto-generation on. When
                // auto-generation is off, the list is dropped.
                if (myAutoGeneratedColumns == null)
                    myAutoGeneratedColumns = new ArrayList();

                AddAutoGeneratedColumns();
            } 
            else 
            {
                myAutoGeneratedColumns = null;
            }
            #endregion 

            #region LocalizeColumnHeadings
            if (LocalizeColumnHeadings) 
            {
                // Every DataGrid column's header, markup columns included, goes through the
                // localizer before either grid binds.
                foreach(DataGridColumn column in DataGrid.Columns) 
                {
                    column.HeaderText = columnLocalizer.LocaliseColumnName(column.HeaderText);
                }
            }
            #endregion

            if (AllowActiveX == true)
            {
                flexGrid.ColumnLocalizer = columnLocalizer;
                flexGrid.DataBind();
            }
            else
            {
                // The DataGrid is bound to DefaultView, so a sort set by Sort on the table's
                // default view shows up in the rendered rows. Any source that is neither null nor
                // a DataTable is cast to DataSet.
                if (DataSource == null)
                    EnsuredDataGrid.DataSource = null;
                else if (DataSource is DataTable)
                    EnsuredDataGrid.DataSource = ((DataTable)DataSource).DefaultView;
                else
                    EnsuredDataGrid.DataSource = ((DataSet)DataSource).Tables[DataSourceTableIndex].DefaultView;
            
                bool allColumnsHidden=false;
                m_dataGrid.DataBind();

                foreach(DataGridColumn column in m_dataGrid.Columns) 
                {
                    BoundColumn boundColumn = column as BoundColumn;
            
                    if (boundColumn != null) 
                    {
                        // Columns listed in HiddenColumns, or whose DataField starts with an
                        // underscore such as "_id", are hidden.
                        if (HiddenColumns.Contains(boundColumn.DataField))
                            boundColumn.Visible = false;

                        if (boundColumn.DataField.StartsWith("_"))
                            boundColumn.Visible = false;
                    }

                    if( column.Visible ) 
                        allColumnsHidden = true;
                }

                // NoVisibleColumns is thrown when no DataGrid column remains visible and no
                // delayed query is set.
                if(DelayedQueryObject == null && allColumnsHidden == false)
                {
                    throw new GridViewCtrl.NoVisibleColumns();
                }

                // Every column's header takes the grid-level header CSS class.
                foreach (DataGridColumn col in m_dataGrid.Columns)
                    col.HeaderStyle.CssClass = m_dataGrid.HeaderStyle.CssClass;
            }
            
            // Selection is cleared on both grids after every bind. Callers that want a selection,
            // such as FindAndSelectRow, must set it after rebinding.
            SelectedIndex = -1;
        }

        private void OnDataGridSelectedIndexChanged(object o, EventArgs e)  
        {
            // Raised only while the DataGrid is shown and only when its new index differs from the
            // flex grid's copy.
            if (m_dataGrid.Visible && flexGrid.SelectedIndex != m_dataGrid.SelectedIndex && selectedIndexChanged != null)  
            {
                selectedIndexChanged(this, e);
            }
        }
        private void OnDataGridSortCommand(object o, DataGridSortCommandEventArgs e)  
        {
            if (m_dataGrid.Visible && sortCommand != null)  
            {
                sortCommand(this, e);
            }
        }
        private void OnDataGridPageIndexChanged(object o, DataGridPageChangedEventArgs e)  
        {
            if (m_dataGrid.Visible && pageIndexChanged != null)  
            {
                // Passes on the original sender, the DataGrid, unlike the other handlers, which
                // pass this control.
                pageIndexChanged(o, e);
            }
        }
        private void OnFlexGridSelectedIndexChanged(object o, EventArgs e)  
        {
            // The same check as the DataGrid handler, but from the flex grid's side.
            if (flexGrid.Visible && flexGrid.SelectedIndex != m_dataGrid.SelectedIndex && selectedIndexChanged != null)  
            {
                selectedIndexChanged(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets whether an Active X grid is to be used
        /// </summary>
        [DefaultValue("true"), Bindable(true), Category("Behavior")]
        [Description("Allow an active X grid to be rendered. This is overridden by the Registry setting 'NoActiveXGrid', or the query string 'UseActiveX'")]
        public bool AllowActiveX
		{
			// Checked in order. A registry value present means false. Otherwise a UseActiveX query
			// value decides: exactly "false" gives false, and any other value, such as "0" or
			// "False", gives true. Otherwise a browser without ActiveX support gives false. Only
			// then is the stored flag used. The registry is opened on every read.
			get 
			{
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
                {
                    if (key != null && key.GetValue(regValue) != null)
                        return false;
                }

                if (Page != null)
                {
                    if (Page.Request.QueryString != null && Page.Request.QueryString["UseActiveX"] != null)
                    {
                        if (Page.Request.QueryString["UseActiveX"] == "false")
                            return false;
                        return true;
                    }

                    if (!Page.Request.Browser.ActiveXControls)
                        return false;
                }

                return myAllowActiveX;
            }
			// The setter changes only the stored flag, which any of the earlier checks can
			// override.
			set {myAllowActiveX = value;}
        }

        /// <summary>
        /// OnPreRender called by runtime
        /// </summary>
        /// <param name="e">event arguments</param>
        protected override void OnPreRender(EventArgs e)
        {
            // The browser is checked again here. With UseActiveX=true on a browser lacking ActiveX
            // support, AllowActiveX is true, yet the DataGrid branch below runs.
            if (AllowActiveX && Page.Request.Browser.ActiveXControls)
            {
                flexGrid.Visible = true;
                m_dataGrid.Visible = false;
                m_dataGidPanel.Visible = false;
                divStart.Visible = false;
                divEnd.Visible = false;
                
                // Taking the DataGrid out of the control tree keeps it from rendering.
                Controls.Remove(m_dataGrid);
            }
            else
            {
                flexGrid.Visible = false;
                m_dataGrid.Visible = true;
                m_dataGidPanel.Visible = true;
                divStart.Visible = true;
                divEnd.Visible = true;
                ContextMenus.GridViewContextMenuFactory factory;
                // A context menu is built only when a row is selected and the view has rows.
                // Otherwise the menu panel is hidden.
                if (-1 != SelectedIndex && RowCount > 0)
                {
                    if (AllowContextMenu)
                    {
                        factory = new ContextMenus.GridViewContextMenuFactory();
                        Brareza.NS.ItemManagement.IContextMenuFactory _factory = factory;
                        // The menu is requested using the current session and request details,
                        // together with the URL, the selected index, ReportID and PageGuid.
                        HttpStateArgs StateArgs = new HttpStateArgs();
                        StateArgs.strSessionID = Context.Session.SessionID;
                        StateArgs.nSessionTimeout = Context.Session.Timeout;
                        StateArgs.bIsNewSession = Context.Session.IsNewSession;
                        StateArgs.RequestUrl = Context.Request.Url;
                        StateArgs.BrowserLevel = Brareza.NS.Presentation.BrowserSupport.GetLevel(Context.Request.Browser);
                        ContextMenu menu = _factory.GetContextMenu(Context.Request.Url.ToString(), SelectedIndex.ToString(), ReportID, PageGuid, StateArgs);
                        if (menu != null)
                        {
                            // The Collection and Item targets are gathered as hashtable keys and
                            // passed as a list to PurgeUnwantedMenuItems.
                            Hashtable excludeTable = new Hashtable();
                            excludeTable[ContextMenuItemTarget.Collection] = true;
                            excludeTable[ContextMenuItemTarget.Item] = true;
                            menu.PurgeUnwantedMenuItems(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<ContextMenuItemTarget>(excludeTable.Keys)));
                            m_categoryMenuCtrl.SourceContextMenu = menu;
                        }
                    }
                }
                else
                    m_dataGidPanel.Visible = false;
            }
            base.OnPreRender(e);

            if(AllowActiveX && Page.Request.Browser.ActiveXControls)
            {
                // Saves the flex grid page index, which LoadViewState restores after rebinding on
                // the next postback.
                ViewState["CurrentPage"] = CurrentPageIndex;
                Controls.Remove(m_dataGrid);
            }
        }

        #region Render
        /// <summary>
        /// Render called by runtime, presents all tables
        /// </summary>
        /// <param name="writer">html text writer</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // The wrapper div uses the control's Width and Height in ActiveX mode or when Height
            // is positive. Otherwise the height is fixed at 300.
            if(AllowActiveX)
                divStart.Text = String.Format("<div id='tempPanel' style='overflow: auto; width:{0}; height:{1}'>", Width.ToString(), Height.ToString());
            else if(Height.Value > 0)
                divStart.Text = String.Format("<div id='tempPanel' style='overflow: auto; width:{0}; height:{1}'>", Width.ToString(), Height.ToString());
            else
                divStart.Text = String.Format("<div id='tempPanel' style='overflow: auto; width:{0}; height:300'>", Width.ToString());

            base.Render(writer);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Finds the specified string in the datasource.
        /// </summary>
        /// <param name="matchString">The string to match.</param>
        /// <param name="isRegex">True if the string is a regular expression.</param>
        public bool FindAndSelect(string matchString, bool isRegex)
        {
            DataTable table = null;

            if (DataSource is DataSet)
            {
                table = ((DataSet)DataSource).Tables[DataSourceTableIndex];
            }
            else if (DataSource is DataTable) 
            {
                table = (DataTable) DataSource;
            }
            else 
            {
                // Any other source, including null, is rejected with BrireRenException.
                throw new BrireRenException("ReportGrid must be bound to either a dataset or dataTable.");
            }                

            DataView  view = table.DefaultView;

            int startRow;

            // Converts the page-relative selection to an absolute row. For example, PageSize 20,
            // page 2 and selection 5 give 45.
            int realSelected = SelectedIndex + (CurrentPageIndex < 0 ? 0 : CurrentPageIndex) * PageSize;
            // With no selection, or with the selection on the last row, the search starts at 0,
            // and the wrap-around pass then covers no rows.
            if (SelectedIndex > -1 && realSelected < view.Count - 1)
            {
                startRow = realSelected + 1;
            }
            else 
            {
                startRow = 0;
            }

            // Only BoundColumn fields are searched. Each is looked up in the table by its
            // DataField name.
            ArrayList dataColumns = new ArrayList();
            foreach (DataGridColumn col in this.Columns) 
            {
                BoundColumn boundColumn = col as BoundColumn;
                if (boundColumn != null) 
                {
                    dataColumns.Add(table.Columns[boundColumn.DataField]);
                }
            }

            try 
            {
                // The second pass covers rows 0 to startRow and runs only if the first pass finds
                // nothing. The currently selected row is therefore checked last.
                if (FindAndSelectRow(startRow, view.Count, view, dataColumns, isRegex, matchString) || FindAndSelectRow(0, startRow, view, dataColumns, isRegex, matchString) == true) 
                {
                    return true;
                }
                else 
                {
                    // "Nothing found" is the resource key whose text is shown when neither pass
                    // matches.
                    DisplayErrorMessage(resourceManager.GetString("Nothing found"), null );
                    return false;
                }
            }
            catch (Exception ex) 
            {
                string reasonText = string.Format(resourceManager.GetString("Search failed"), ex.Message);
                DisplayErrorMessage(reasonText, null );
                return false;
            }
        }

        /// <summary>
        /// Scans view rows from startRow up to, but not including, endRow in view order. On the
        /// first matching cell it changes page and selects the row. For example, PageSize 20 and
        /// i=45 give page 2 and SelectedIndex 5.
        /// </summary>
        private bool FindAndSelectRow(int startRow, int endRow, DataView view, ArrayList dataColumns, bool isRegex, string matchString) 
        {
            Regex regex = null;
            if(isRegex)
                regex = new Regex(matchString);

            for (int i = startRow; i < endRow; i++) 
            {
                DataRow row = view[i].Row;
                foreach (DataColumn col in dataColumns) 
                {
                    string value = row[col].ToString();
                    // The plain substring test is case-insensitive because both sides are
                    // lower-cased.
                    if ((isRegex && regex.IsMatch(value)) || value.ToLower().IndexOf(matchString.ToLower()) != -1) 
                    {
                        if (PageSize > 0)
                        {
                            ChangePage(i / PageSize);
                            // Set after ChangePage, because the DataBind inside ChangePage resets
                            // the selection to -1.
                            SelectedIndex = i - PageSize * CurrentPageIndex;
                        }
                        else
                        {
                            // With PageSize 0 or less, all rows sit on page 0, so the absolute
                            // index is used as the selection.
                            ChangePage(0);
                            SelectedIndex = i;
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Sort
        /// <summary>
        /// Toggles the clicked column's direction and makes it the primary sort key, keeping the
        /// other keys after it. For example, with "[Name] ASC, [Size] DESC", clicking Size gives
        /// "[Size] ASC, [Name] ASC", and clicking Date gives "[Date] ASC, [Name] ASC, [Size] DESC".
        /// </summary>
        private void Sort(int column)
        {
            string direction = "";

            DataTable table = null;

            if (DataSource is DataSet)
            {
                table = ((DataSet)DataSource).Tables[DataSourceTableIndex];
            }
            else if (DataSource is DataTable)
            {
                table = (DataTable)DataSource;
            }
            else
            {
                throw new BrireRenException("ReportGrid must be bound to either a dataset or dataTable.");
            }


            string sortAttachment = "";
            string sortString = "";
            // Brackets let column names with spaces work in DataView.Sort. They also stop "[Name]"
            // from matching a "[Name2] ..." entry in the StartsWith test below.
            string dataColumnName = "[" + table.Columns[column].ColumnName + "]";

            string sortOrder = table.DefaultView.Sort;

            if (sortOrder != string.Empty)
            {
                string[] columnSortStrings = sortOrder.Split(',');
                foreach (string columnSort in columnSortStrings)
                {
                    string cs = columnSort.Trim();
                    if (cs.Length > 0)
                    {
                        if (cs.StartsWith(dataColumnName))
                        {
                            // An existing entry ending in ASC flips to DESC. Anything else flips
                            // to ASC.
                            direction = ((cs.EndsWith("ASC")) ? "DESC" : "ASC");
                            sortString = dataColumnName + " " + direction;
                        }
                        else
                        {
                            sortAttachment += ", " + cs;
                        }
                    }
                }
                if (sortString == "")
                {
                    direction = "ASC";
                    sortString = dataColumnName + " " + direction;
                }
                sortOrder = sortString + sortAttachment;

                this.m_dataGrid.Columns[column].SortExpression = sortString;
            }
            else 
            {
                direction = "ASC";
                sortOrder = dataColumnName + " " + direction;
            }

            table.DefaultView.Sort = sortOrder;

            // Returns to the first page. The CurrentPageIndex setter also clears the selection.
            CurrentPageIndex = 0;
            foreach (DataGridColumn col in this.m_dataGrid.Columns)
                col.SortExpression = "";
            // After the clearing loop, only the clicked column keeps a SortExpression, and it
            // holds just the direction word.
            this.m_dataGrid.Columns[column].SortExpression = direction;

            // Reassigning the table recomputes DataSourceTableIndex. DataBind then rebinds to the
            // re-sorted DefaultView.
            DataSource = table;
            DataBind();
        }

        #endregion

        #region ErrorDisplay

        /// <summary>
        /// Logs only when logMessage is not null, and every call in this class passes null. If the
        /// page implements IErrorPage, the message goes to that page's error control; otherwise a
        /// Label is appended after this control's children.
        /// </summary>
        private void DisplayErrorMessage(string message, string logMessage)
        {
            if (logMessage != null) 
            {
                EventLog.ReportInfo("ReportGrid produced error: " + logMessage, "ReportCtrl/DisplayErrorMessage");
            }

            if (Page is IErrorPage)
            {
                ((IErrorPage)Page).GetErrorControl().ErrorsMessages.Add(message);
            } 
            else 
            {
                Label l = new Label();
                l.Text = message;
                Controls.Add(l);
            }
        }
        #endregion
        #region IPostBackEventHandler member
		/// <summary>
		/// The argument has the form "Command:index" from ItemDataBound, where the index is
		/// relative to the current page. Unknown commands are ignored. A double-click selects the
		/// row and raises SelectedIndexChanged before DoubleClick.
		/// </summary>
		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
            string[] args = eventArgument.Split(':');
			string strCommand = args[0];
			string strIndex = args[1];

			switch (strCommand)
			{
				case "Select":
				    SelectedIndex = Convert.ToInt32(strIndex);
					OnSelectedIndexChanged(EventArgs.Empty);
					break;

				case "DoubleClick":
					SelectedIndex = Convert.ToInt32(strIndex);
					OnSelectedIndexChanged(EventArgs.Empty);
					OnDoubleClick(EventArgs.Empty);
					break;
			}
		}
        #endregion
        #region IPagingGrid
        /// <summary>
        /// Counts the rows of the default view, so any filter on it applies. Returns 0 when there
        /// is no table.
        /// </summary>
        public int RowCount
        {
            get
            {
                if(Table == null)
                    return 0;

                return Table.DefaultView.Count;
            }
        }

        /// <summary>
        /// Setting the page clears the selection, and DataBind then rebinds the grid to show the
        /// new page.
        /// </summary>
        public void ChangePage(int pageNumber)
        {
            CurrentPageIndex = pageNumber;
            DataBind();
        }
        public bool HidePager
        {
            // Always reports true, and assignments are ignored.
            get{return true;}
            set{}
        }

        private void reportGrid_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
        {
            ChangePage(e.NewPageIndex);
        }

        #endregion

        #region private fields
        /// <summary>
        /// Set in OnInit. When true, SaveViewState leaves the DataGrid's columns out of the cache.
        /// </summary>
        private bool aspxPageCreatedColumns;
        private LiteralControl divStart;
        private LiteralControl divEnd;
        private BrarezaResourceManager resourceManager;
        /// <summary>
        /// The BoundColumns that AddAutoGeneratedColumns added. It is null when auto-generation is
        /// off and is restored from the cache entry on postback.
        /// </summary>
        private ArrayList myAutoGeneratedColumns;
        private bool myIsSearchable;
        private VerticalAlign mCellAlignment;
        private bool myIsFilterable;
        #endregion

        /// <summary>
        /// Stored on the flex grid. DataBind runs it only in DataGrid mode, and while one is set,
        /// NoVisibleColumns is not thrown.
        /// </summary>
        public QueryBase.DelayedQuery DelayedQueryObject
        {
            get{return flexGrid.DelayedQueryObject;}
            set{flexGrid.DelayedQueryObject = value;}
        }

        public void RegisterPostFillScript(string name, string script)
        {
            flexGrid.RegisterPostFillScript(name, script);
        }

        #region IPagingGrid Members

        event EventHandler IPagingGrid.DataBinding
        {
            // Forwards to Control.DataBinding, which the base.OnDataBinding call at the start of
            // DataBind raises.
            add {this.DataBinding += value;}
            remove {this.DataBinding -= value;}
        }
        #endregion

        #region ServiceData class
		/// <summary>
		/// Container class for passing the data for the grid around. Used when the grid is disconnected
		/// </summary>
		[Serializable()]
		public class ServiceData : IReportObject
		{
		    /// <summary>
		    /// Used by Size as a fixed per-cell cost estimate.
		    /// </summary>
		    private const int ApproxBytesPerCell = 20;

			private object			m_dataSource;
			private int				m_dataSourceTableIndex;
			private ArrayList		m_columns;
            private ArrayList       m_autoGeneratedColumns;

			private ReportObjectData    m_reportObjectData = new ReportObjectData();
			/// <summary>
			/// Shared across all instances. It goes up in the constructor and down in the
			/// finalizer, and each change is logged as a profile event.
			/// </summary>
			private static int s_instanceCount = 0;
			public ServiceData(object dataSource, int dataSourceTableIndex, ArrayList columns, ArrayList autoGeneratedColumns) 
			{
				m_dataSource = dataSource;
				m_dataSourceTableIndex = dataSourceTableIndex;
				m_columns = columns;
			    m_autoGeneratedColumns = autoGeneratedColumns;
				s_instanceCount ++;
				EventLog.ReportProfile(string.Format("ReportGrid.ServiceData increasing reference count {0}.", s_instanceCount));

			}

			/// <summary>
			/// Runs when the garbage collector finalizes an instance, not when the cache drops it.
			/// </summary>
			~ServiceData()
			{
				s_instanceCount --;
				EventLog.ReportProfile(string.Format("ReportGrid.ServiceData decreasing reference count {0}.", s_instanceCount));
			}

			public object DataSource { get {return m_dataSource;}}
			public int DataSourceTableIndex { get {return m_dataSourceTableIndex;}}
			public ArrayList Columns {get {return m_columns;}}
            public ArrayList AutoGeneratedColumns {get {return m_autoGeneratedColumns;}}


			/// <summary>
			/// Gets the ReportObjectData for the report
			/// </summary>
			public ReportObjectData ReportObjectData
			{
				get { return(m_reportObjectData); }
			}
			
			/// <summary>
			/// Look at the datasource and guess how much memory we are using. Note that strings require extra memory, both when the DataTable
            /// is cached and also on view.
			/// </summary>
			public long Size
			{
				get 
				{
					long size = 0;
					DataTable dataSource = null;

                    if(m_dataSource != null)
					{
						if (m_dataSource is DataTable) 
						{
							dataSource = (DataTable)m_dataSource;
						} 
						else if (m_dataSource is DataSet) 
						{
							DataSet data = (DataSet)m_dataSource;
							if (data.Tables.Count > m_dataSourceTableIndex) 
							{
								dataSource = data.Tables[m_dataSourceTableIndex];
							}
						}
					}

					if (dataSource != null) 
					{
					    size = dataSource.Columns.Count * dataSource.Rows.Count * ApproxBytesPerCell;

					}
					return size;
				}
			}
		}
        #endregion
    }
}
