/*
 * Builds a composite grid control around a wrapped evo.Grid and answers that grid's grouping,
 * sorting, paging, data binding and callback events on the server. The constructor forces child
 * control creation, applies default settings and attaches the grid events to handlers in this
 * class. Grouping and key lookups filter the DataSet returned by GetDataSource with
 * DataTable.Select. On each callback Grid_BeforeCallback rebinds the grid. Grid_AfterCallback then
 * fixes the record count, applies range multi-selection using sort state read back from session,
 * and notifies subscribers. Most public properties store a value and push it into a child control,
 * and several of them also switch advanced search on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.Profiling;
using Brareza.WebControls.Secure;

using evo = ComponentArt.Web.UI;
using brareza = Brareza.WebControls;
using CodeProfiling = Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
    #region CONTROL DEFINITION

    public partial class GridControl : BrarezaCompositeControl, IPersonalization
    {

        #endregion CONTROL DEFINITION

        #region private members

        /// <summary>
        /// Used as Grid.RecordCount by SetGridRecordCount when EnableManualPagingMode is on, in
        /// place of counting rows in the data source.
        /// </summary>
        private int ManualPagingRecordCount;
        private string _CriteriaCountFormatString;
        private string _KeyModifier = string.Empty;
        private bool _UseInternalCallbacks;
        private GridControlServerTemplateCollection _GridControlServerTemplates;
        private GridControlClientTemplateCollection _GridControlClientTemplates;
        private string _ScrollPopupClientTemplateId;
        private Unit _AdvancedSearchHeight;
        private bool _enableAdvancedSearch;
        private bool _showAdvancedSearchContent;
        private ControlCollection _advancedSearchHeaderControls;
        private bool _ShowAdvancedSearchClear = true;
        private bool _ShowAdvancedSearchClose = true;
        private string _AdvancedSearchHeaderText = string.Empty;
        private string _criteriaCountText;
        private int _criteriaCount;
        private bool _UsingCustomizedCssForSelectedRow;
        private bool _UsingCustomizedCssForAlternatingRow;
        private bool _UsingCustomizedCssForRow;
        private bool _UsingCustomizedCssForGridItemHover;
        private string _ClientSideOnDeleteButtonClick;
        private string _clientSideOnEditButtonClick;
        private string _ClientSideOnCellClick;
        private string _clientSideOnRowDoubleClick;
        private string _clientSideOnCallbackComplete;
        private string _ClientSideOnDetailsPanelShown;
        private string _ClientSideOnDetailsPanelHidden;
        private bool _EnableSpecialCaseColumnSizing;
        private IGridProvider _DataProvider;
        private int _columnCount;
        private bool _allowDelete;
        private bool _allowUpdate;
        private bool _EnableContextMenu;
        private bool _UseDataKeyFieldValueForContextMenuCallbackIDs;        
        private IMenuProvider _ContextMenuDataProvider;
        private ControlCollection _additionalRightControls;                
        private bool _readOnly;
        /// <summary>
        /// Created when the field is initialized rather than in child control creation, so
        /// AdvancedSearchControls, AdvancedSearchHeaderText and EnableAdvancedSearchExpanded can
        /// read or write it at any point, even before EnsureChildControls has run.
        /// </summary>
        private ExpandableSectionControl expAdvancedSearch = new ExpandableSectionControl();
		
		/// <summary>
        /// Gets or sets whether the session cache of the grid data should be emptied on callback.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets whether the session cache of the grid data should be emptied on callback."), DefaultValue(false), Localizable(false), Bindable(true)]
        public bool EnableDataSourceResetOnCallback = false; 
		
        private bool _EnableManualPagingMode;
        private bool _allowGrouping;
        private bool _showActions;
        private bool _showDelete;
        private bool _showEdit;
        private bool _showAddRemoveColumns;
        private bool _enableActionsButton;
        private GridControlColumnCollection _gridControlColumns;

        //event handlers
        private GridDataBindEventHandler _DataBind;
        private GridPreCallbackEventHandler _GridPreCallback;
        private GridControlPreCallbackEventHandler _GridControlPreCallback;
        private GridPostCallbackEventHandler _GridPostCallback;
        private GridControlPostCallbackEventHandler _GridControlPostCallback;
        /// <summary>
        /// _DoGridCallbackExecuted is invoked at the end of Grid_AfterCallback and
        /// _DoGridCallbackBeingExecuted at the start of Grid_BeforeCallback, each with the grid's
        /// CallbackParameter; a null delegate means no subscriber and nothing is raised.
        /// </summary>
        private GridCallbackEventHandler _DoGridCallbackExecuted;
        private GridCallbackEventHandler _DoGridCallbackBeingExecuted;

        #region PRIVATE CONTROLS
        /// <summary>
        /// Internal, so other types in this assembly can reach the wrapped grid directly; the
        /// constructor dereferences it straight after EnsureChildControls.
        /// </summary>
        internal evo.Grid Grid;
        private evo.GridLevel caGridLevel;
        private evo.Menu columnMenu;
        private evo.CallBack caCallback;
        private evo.CallBack columnCallback;

        //toolbar items
        private ToolbarButtonControl advancedSearchButton;
        private ToolbarButtonControl caRefreshMenu;
        private evo.Menu caRefreshMenuDropdown;
        private DropDownList groupByColumns;
        private Table tableSearch;
        private Table tableRefresh;
        private Table innerSearchTable;
        private TableCell addRemoveColumnsCell;
        private TableCell groupByCell;
        private TableCell searchCell;
        private TableCell searchTextBoxCell;
        private TableCell advancedSearchCell;
        private TableCell advancedSearchHeaderControlsCell;
        private MenuControl menu;
        private HiddenField refreshIntervalHiddenField;
        private HiddenField autoRefreshHiddenField;
        private Table tableAdditionalRightControls;

        //layout
        private HtmlTable _GridLayoutTable;
        private HtmlTableRow _ToolbarRow;
        private HtmlTableRow _AdvancedSearchRow;
        private HtmlTableRow _GridRow;
        private HtmlTableRow _InvalidRow;
        private HtmlTableCell _AdvancedSearchCell;
        private HtmlTableRow _NestedGridLayoutRow;
        private HtmlTableCell _ToolbarCell;
        private HtmlTableCell _GridCell;
        private HtmlTableCell _DetailsPanelCell;
        private Panel _DetailsPanel;
        private HtmlGenericControl _DetailsPanelIFrame;

        private Table containerTable = new Table();
        private brareza.Secure.TextBoxControl searchTextBox = new brareza.Secure.TextBoxControl();
        private TableCell ClearCloseCell = new TableCell();
        private TableCell refreshButtonCell = new TableCell();
        private TableCell refreshDropdownCell = new TableCell();
        private HiddenField advancedSearchStateHiddenField = new HiddenField();
        private HiddenField advancedSearchCriteriaCountHiddenField = new HiddenField();
        private brareza.Secure.LabelControl criteriaCountLabel = new brareza.Secure.LabelControl();
        private brareza.Secure.LabelControl criteriaCountTextLabel = new brareza.Secure.LabelControl();
        private HtmlGenericControl _ExpandedSearchClearButton = new HtmlGenericControl("div");
        private HtmlGenericControl _ExpandedSearchCloseButton = new HtmlGenericControl("div");
        private CheckBox refreshCheck = new CheckBox();
        private brareza.Secure.TextBoxControl autoRefreshTextBox = new brareza.Secure.TextBoxControl();
        private ToolbarButtonControl actionsButton = new ToolbarButtonControl();
        private ToolbarButtonControl editButton = new ToolbarButtonControl();
        private ToolbarButtonControl deleteButton = new ToolbarButtonControl();
        private CheckBox showDetailsPanelCheckbox = new CheckBox();
        private Panel detailsPanel = new Panel();
        private TableCell critCountCell = new TableCell();
        private ToolbarSeparatorControl deleteButtonSeparator = new ToolbarSeparatorControl();
        private GridControlColumn awc_dkfCol = new GridControlColumn();
        #endregion

        /// <summary>
        /// Static, so one Random instance is shared by every GridControl in the process; the
        /// constructor creates it only while it is still null, seeded with the current millisecond,
        /// which is a value from 0 to 999.
        /// </summary>
        private static Random rndm;
        private bool SessionDirty;
        private DataSet InternalDataSet;
        private string _RefData;
        private int CounterReload;
        private int ReloadInterval;
        private bool _showAdvancedSearchButton = true;
        private int _SearchTimeout = 500;
        private string _cssClassSearch = "Search";
        private string _cssClassGroupBy = "GroupBy";
        private bool _UseFormattedDataCells = true;
        private string _clientSideOnAdvancedSearchClearButtonClick = "";
        private string _clientSideOnAdvancedSearchCloseButtonClick = "";
        private bool _ShowColumnHeaders = true;
        private bool _AllowSorting = true;
        /// <summary>
        /// Default name of the key column that BuildGridDataKeys reads from every row; multi-select
        /// ranges in Grid_AfterCallback match against these key values.
        /// </summary>
        private string _DataKeyField = "awc_dkf";
        private bool _EnableAutomaticDataKeyField = true;
        private bool _showRefresh = true;
        private bool _showAutoRefresh = true;
        private List<evo.CallBack.CallbackEventHandler> _ColumnUpdateCallbackHandler = new List<ComponentArt.Web.UI.CallBack.CallbackEventHandler>();
        /// <summary>
        /// Runs in the field initializer of this class, so GetCurrentMethod is a GridControl
        /// constructor and resources are looked up against GridControl even when a subclass is
        /// built; GetString resolves using the current UI culture.
        /// </summary>
        private ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
        private string _groupBy = string.Empty;
        private string FirstDataSourceKeyName = "";

        #endregion private members

        #region public methods

        public GridControl()
        {
            // The profiling scope wraps the whole construction, including child control creation,
            // default settings and event wiring.
            using (CodeProfiling.CodeProfiler.StartProfiling(GetType().FullName, "Constructor"))
            {
                // Only the first GridControl created in the process gets here with a null value;
                // later instances reuse the same generator.
                if (rndm == null)
                    rndm = new Random(DateTime.Now.Millisecond);

                // Child controls are needed from here on, because the lines below set properties
                // that may forward to them and dereference Grid directly; moving this call lower
                // would leave Grid unset when it is first used.
                EnsureChildControls();

                EnableViewState = true;

                Width = new Unit("100%"); //grid width
                EnableEditOnItemClick = false; //disable edit button
                AllowEdit = true;
                AllowDelete = true;
                AllowUpdate = false;
                AllowMultipleSelect = true;
                EnableContextMenu = false;

                CssClassScrollBar = "ScrollBar";
                CssClassScrollGrip = "ScrollGrip";
                CssClass = "Grid";
                CssClassHeaderRow = "HeadingRow";
                CssClassHeaderCell = "HeadingCell";
                CssClassHeadingText = "HeadingCellText";

                ScrollbarMode = ScrollbarModes.On;
                FillContainer = true;
                SortAscendingImageUrl = ResourceDealer.GetResourceLink("asc.gif", "GridControl");
                SortDescendingImageUrl = ResourceDealer.GetResourceLink("desc.gif", "GridControl");

                ShowSearch = true;
                ShowRefresh = true;
                ShowDelete = true;
                ShowEdit = true;
                ShowAddRemoveColumns = false;
                // The search caption and, further down, the group continuation texts come from rm,
                // so they follow the resource set of the current UI culture.
                SearchText = rm.GetString("SearchText");

                CssClassEditCell = "EditDataCell";
                CssClassEditField = "EditDataField";
                CssClassGroupHeading = "GroupHeading";
                CssClassDataCell = "DataCell";

                // Twenty rows per page unless the page overrides it later in the lifecycle.
                PageSize = 20;

                EnableDeleteButton = false;
                EnableEditButton = false;

                ShowAdvancedSearchContent = false;
                ReadOnly = false;

                EnablePostBackOnEditButtonClick = false;
                EnablePostBackOnDeleteButtonClick = false;

                //Changing language of the text shown in grouping directions
                Grid.GroupContinuedText = rm.GetString("GroupContinued");
                Grid.GroupContinuingText = rm.GetString("GroupContinuing");

                //delegating datasource grid events
                Grid.SortCommand += new ComponentArt.Web.UI.Grid.SortCommandEventHandler(OnSort);
                ((Control)Grid).DataBinding += new EventHandler(OnGridDataBind);
                // Each handler is attached once per instance here, so the same handlers serve
                // every request without being registered again later.
                Grid.NeedRebind += new ComponentArt.Web.UI.Grid.NeedRebindEventHandler(OnNeedRebind);
                Grid.NeedDataSource += new ComponentArt.Web.UI.Grid.NeedDataSourceEventHandler(OnNeedDataSource);
                Grid.PageIndexChanged += new ComponentArt.Web.UI.Grid.PageIndexChangedEventHandler(OnPageIndexChanged);
                Grid.Scroll += new ComponentArt.Web.UI.Grid.ScrollEventHandler(OnScroll);
                Grid.GroupCommand += new ComponentArt.Web.UI.Grid.GroupCommandEventHandler(OnGroup);
                Grid.FilterCommand += new ComponentArt.Web.UI.Grid.FilterCommandEventHandler(OnFilter);
                Grid.BeforeCallback += new ComponentArt.Web.UI.Grid.BeforeCallbackEventHandler(Grid_BeforeCallback);
                Grid.AfterCallback += new ComponentArt.Web.UI.Grid.AfterCallbackEventHandler(Grid_AfterCallback);

                // Session key for refresh data, derived from the same base name that
                // Grid_AfterCallback uses for the "_Column" and "_Direction" sort entries.
                _RefData = this.getSortSessionKeyName() + "_RefreshData";
                // Runs last, after every default has been set, so the grid starts with its column
                // collection cleared.
                ClearGridColumns();               
            }
        }

        #region Grouping Methods

        /// <summary>
        /// Returns the distinct values of one column among the rows that match whereString, in the
        /// order that orderBy gives them. The first occurrence of each value is kept, so the list
        /// is already sorted for paging in Grid_NeedGroups.
        /// </summary>
        private ArrayList GetDistinctGroups(string columnToSelect, string whereString, string orderBy)
        {
            ArrayList groups = new ArrayList();

            DataSet myDataSet = (DataSet)GetDataSource();

            DataRow[] GroupingFilteredRows = myDataSet.Tables[0].Select(whereString, orderBy);

            // Select accepts bracketed names, but the row indexer needs the bare column name; for
            // example "[Region]" becomes "Region".
            string shortColumnName = columnToSelect.Replace("[", "").Replace("]", "");

            foreach (DataRow row in GroupingFilteredRows)
            {
                object o = row[shortColumnName];

                // ArrayList.Contains compares with Equals, so boxed values such as two equal ints
                // or equal strings count as one group. Each check scans the whole list built so
                // far.
                if (!groups.Contains(o))
                {
                    groups.Add(o);
                }
            }

            return groups;
        }


        /// <summary>
        /// Supplies one page of group values. It combines the grid's where clause with its Filter,
        /// collects every distinct value of the group column in the requested direction, then
        /// copies only the slice the grid asked for.
        /// </summary>
        private void Grid_NeedGroups(object sender, ComponentArt.Web.UI.GridNeedGroupsEventArgs e)
        {
            //get the information we need from event arguments
            string whereClause;

            // An empty where clause makes Select return every row, apart from any Filter added
            // below.
            if (e.Where.IsEmpty)
                whereClause = "";
            else
                whereClause = e.Where.ToSqlString();

            //apply any user filter so the groups match the group data
            if (Grid.Filter.Length > 0)
                whereClause = whereClause.Length > 0 ? whereClause + " AND (" + Grid.Filter + ")" : Grid.Filter;

            //get list of groups in recordset
            ArrayList allGroups = GetDistinctGroups(e.GroupColumn, whereClause, e.GroupColumn + " " + e.GroupDirection);

            //get only the ones we need for this page
            for (int i = e.Offset; i < Math.Min(allGroups.Count, e.Offset + e.Count); i++)
            {
                e.Groups.Add(allGroups[i]); // add the group to the page
            }

            // TotalCount is the number of distinct groups, not rows, so the grid can size its
            // group paging.
            e.TotalCount = allGroups.Count; //number of groups in recordset
        }

        /// <summary>
        /// Supplies the rows for a group as a new DataSet. It rewrites the grid's where clause so
        /// that literal brackets and wildcard characters survive DataColumn expression parsing,
        /// appends the user Filter, then copies the matching rows in SortExpression order.
        /// </summary>
        private void Grid_NeedGroupData(object sender, ComponentArt.Web.UI.GridNeedGroupDataEventArgs e)
        {

            string whereClause;
            if (e.Where.IsEmpty)
                whereClause = "";
            else
                whereClause = e.Where.ToSqlString();

            //Mask our havens characters from regex...
            whereClause = System.Text.RegularExpressions.Regex.Replace(whereClause, @"\[\[", "#colDelim1#");
            whereClause = System.Text.RegularExpressions.Regex.Replace(whereClause, @"\]\]", "#colDelim2#");
            whereClause = System.Text.RegularExpressions.Regex.Replace(whereClause, @"\[", "#brakL#");
            // A single "]" becomes "[]]" and, on the next line, a single "[" becomes "[[]". In
            // DataColumn LIKE patterns a character wrapped in brackets is matched literally.
            whereClause = System.Text.RegularExpressions.Regex.Replace(whereClause, @"\]", @"[]]");
            whereClause = System.Text.RegularExpressions.Regex.Replace(whereClause, @"#brakL#", @"[[]");

            // Unmask the haven's characters
            whereClause = whereClause.Replace(@"#colDelim1#", "[");
            // Trace for "[[Name]] = 'a[b]'". The double brackets become placeholders, giving
            // "#colDelim1#Name#colDelim2# = 'a[b]'". The lone brackets then give "'a[[]b[]]'".
            // Unmasking gives "[Name] = 'a[[]b[]]'", so the column name keeps one bracket pair and
            // the value's brackets are escaped.
            whereClause = whereClause.Replace(@"#colDelim2#", "]");

            // convert Wildcard
            whereClause = whereClause.Replace("*", "[*]");
            // Each of these characters is wrapped in brackets in the same way, so "50%" becomes
            // "50[%]". This runs after the bracket escaping, so the brackets added here are not
            // escaped again.
            whereClause = whereClause.Replace("+", "[+]");
            whereClause = whereClause.Replace("?", "[?]");
            whereClause = whereClause.Replace("&", "[&]");
            whereClause = whereClause.Replace(">", "[>]");
            whereClause = whereClause.Replace("<", "[<]");
            whereClause = whereClause.Replace("\"", "[\"]");
            whereClause = whereClause.Replace("%", "[%]");

            //Concatinate a "Filter" which a user can supply in addition to
            //grouping. 
            //This prevents a user from getting incorrect record count & rows.
            if (Grid.Filter.Length > 0)
            {
                // The user Filter is added in parentheses so that its own AND or OR terms bind
                // together against the grouping clause.
                whereClause = whereClause + " AND (";
                whereClause = whereClause + Grid.Filter;
                whereClause = whereClause + ")";
            }
            
            DataSet myDataSet = (DataSet)GetDataSource();
            // The new table copies only the column names and data types, not keys or constraints.
            // Rows are then copied value by value, so the grid receives a separate DataSet rather
            // than rows from the cached one.
            DataSet newDS = new DataSet();
            DataTable dt = new DataTable();
            DataColumn newCol;

            foreach (DataColumn col in myDataSet.Tables[0].Columns)
            {
                newCol = new DataColumn();
                newCol.DataType = col.DataType;
                newCol.ColumnName = col.ColumnName;
                dt.Columns.Add(newCol);
            }
            // Rows come back in the order of e.SortExpression, and that order is kept by adding
            // them to dt one by one.
            DataRow[] GroupingFilteredRows = myDataSet.Tables[0].Select(whereClause, e.SortExpression);
            DataRow row;
            foreach (DataRow rw in GroupingFilteredRows)
            {
                row = dt.NewRow();
                foreach (DataColumn col in dt.Columns)
                {
                    row[col.ColumnName] = rw[col.ColumnName];
                }
                dt.Rows.Add(row);
            }
            newDS.Tables.Add(dt);
            e.DataSource = newDS;
        }
        #endregion

        /// <summary>
        /// Returns the DataKeyField value of every row that passes FilterBy, in display order. That
        /// is the sort expression's order when one is given, and the table's own row order
        /// otherwise. An empty DataKeyField returns an empty list.
        /// </summary>
        private ArrayList BuildGridDataKeys(string sortExpression)
        {
            ArrayList dataKeys = new ArrayList();

            if (!String.IsNullOrEmpty(this.DataKeyField))
            {
                DataSet data = (DataSet)GetDataSource();
                if (!String.IsNullOrEmpty(sortExpression))
                {
                    DataRow[] rows;
                    // Select applies both the filter and the sort in one step, so the key order
                    // matches what the grid shows after a server sort.
                    rows = data.Tables[0].Select(this.FilterBy, sortExpression);
                    foreach (DataRow dataRow in rows)
                    {
                        dataKeys.Add(dataRow[DataKeyField]);
                    }
                }
                else
                {
                    // NOTE:
                    //  Must select according to order in the table -AND-
                    //  Must apply filter from the grid.
                    DataRow[] filterResult = data.Tables[0].Select(this.FilterBy);
                    // Select does not promise table order, so its result is only used as a
                    // membership set while walking Rows in order. Contains compares the same
                    // DataRow objects by reference, and each check scans the whole filtered list.
                    List<DataRow> filteredRowsList = new List<DataRow>(filterResult);
                    foreach (DataRow dataRow in data.Tables[0].Rows)
                    {
                        if (filteredRowsList.Contains(dataRow))
                        {
                            dataKeys.Add(dataRow[DataKeyField]);
                        }
                    }
                }
            }

            return dataKeys;
        }

        /// <summary>
        /// Sets Grid.RecordCount from the row count of the data source's single table, or from
        /// ManualPagingRecordCount when manual paging is on.
        /// </summary>
        private void SetGridRecordCount()
        {

            if (!this.EnableManualPagingMode)
            {
                object myDataSource = GetDataSource();

                // A null data source, or a DataSet with zero or more than one table, gives a count
                // of 0 instead of guessing which table to count.
                if (myDataSource != null && ((DataSet)myDataSource).Tables.Count == 1)
                {
                    Grid.RecordCount = ((DataSet)GetDataSource()).Tables[0].Rows.Count;
                }
                else
                {
                    Grid.RecordCount = 0;
                }
            }
            else
            {
                Grid.RecordCount = this.ManualPagingRecordCount;
            }

        }

        private void Grid_AfterCallback(object sender, System.EventArgs e)
        {
            // In manual paging mode the record count is set again after each callback, so a
            // ManualPagingRecordCount changed during the callback reaches the grid.
            if (this.EnableManualPagingMode)
            {
                SetGridRecordCount();
            }

            if (!String.IsNullOrEmpty(Grid.CallbackParameter))
            {
                string callback = Grid.CallbackParameter;
                // RemoveEmptyEntries drops empty pieces between separators. For example
                // "MULTISELECT~~~+~~~7~~~+~~~12" splits into three parts: the command, start key
                // "7" and end key "12".
                string[] parsedCallback = callback.Split(new string[] { "~~~+~~~" }, StringSplitOptions.RemoveEmptyEntries);

                //callback format: "MULTISELECT~~~+~~~<dataKey(start)>~~~+~~~<dataKey(end)>~~~+~~~<dataKeyToSkip1>~+~<dataKeyToSkip2>~+...<dataKeyToSkipN>
                if (parsedCallback.Length >= 3 && parsedCallback[0] == "MULTISELECT")
                {
                    string startingDataKeyValue = parsedCallback[1];
                    string endingDataKeyValue = parsedCallback[2];
                    List<string> dataKeyValuesToSkip;

                    if (parsedCallback.Length > 3)
                    {
                        // The optional fourth part holds the keys to leave out, joined by "~+~";
                        // "3~+~5" gives a skip list of "3" and "5".
                        string[] dataKeyValuesArr = parsedCallback[3].Split(new string[] { "~+~" }, StringSplitOptions.RemoveEmptyEntries);
                        dataKeyValuesToSkip = new List<string>(dataKeyValuesArr);
                    }
                    else
                        dataKeyValuesToSkip = new List<string>();

                    // Sort state is read back from session so that the key order used for the
                    // range matches the sort the user last applied; a missing or non-string entry
                    // leaves SortBy unchanged.
                    object sortColObj = this.Context.Session[this.getSortSessionKeyName() + "_Column"];
                    if (sortColObj != null && sortColObj is string)
                        this.SortBy = (string)sortColObj;

                    object sortDirObj = this.Context.Session[this.getSortSessionKeyName() + "_Direction"];
                    if (sortDirObj != null && sortDirObj is string)
                        this.SortOrder = ((string)sortDirObj == "ASC") ? SortDirection.Ascending : SortDirection.Descending;

                    // # 34165: implementing server sorting
                    //
                    // - order of page index [*sort order*] filter order
                    if(this.SortBy != null && this.SortBy.Length > 0)
                    {
                        // Grid.Sort becomes, for example, "Name DESC", which BuildGridDataKeys
                        // then passes to DataTable.Select as the sort expression.
                        Grid.Sort = this.SortBy + " " + (SortOrder == SortDirection.Ascending ? "ASC" : "DESC");
                    }

                    //all we need is the list of DataKeys of the selected items, which doesn't depend on what are the SelectedItemIndices of those records
                    ArrayList gridDataKeys = this.BuildGridDataKeys(Grid.Sort);

                    bool selectKeys = false;
                    ArrayList selectedKeys = new ArrayList();

                    // The range runs from whichever boundary key comes first to the other one,
                    // both ends included, and skipped keys are left out. When the start and end
                    // keys are the same, only that row is selected. When only one boundary is
                    // found, selection runs to the end of the list.
                    for (int i = 0; i < gridDataKeys.Count; i++)
                    {
                        if (gridDataKeys[i].ToString().Equals(startingDataKeyValue))
                        {
                            if (!dataKeyValuesToSkip.Contains(gridDataKeys[i].ToString()))
                                selectedKeys.Add(gridDataKeys[i]);

                            if (selectKeys || startingDataKeyValue == endingDataKeyValue)
                                break;

                            selectKeys = true;
                        }
                        else if (gridDataKeys[i].ToString().Equals(endingDataKeyValue))
                        {
                            if (!dataKeyValuesToSkip.Contains(gridDataKeys[i].ToString()))
                                selectedKeys.Add(gridDataKeys[i]);

                            if (selectKeys)
                                break;

                            selectKeys = true;
                        }
                        else if (selectKeys && !dataKeyValuesToSkip.Contains(gridDataKeys[i].ToString()))
                        {
                            selectedKeys.Add(gridDataKeys[i]);
                        }
                    }

                    // The key list, which may be empty, is handed to the grid in one call.
                    Grid.SelectAllKeys(selectedKeys.ToArray());
                }
            }

            // Runs for every callback, whether or not it was a MULTISELECT request, after any
            // selection has been applied.
            if (_DoGridCallbackExecuted != null)
            {
                _DoGridCallbackExecuted(new GridControlCallbackEventArgs(Grid.CallbackParameter));
            }
        }

        /// <summary>
        /// Raises the before-callback notification first, so subscribers can change state such as
        /// paging settings before the grid is given data and rebound.
        /// </summary>
        private void Grid_BeforeCallback(object sender, System.EventArgs e)
        {
            if (_DoGridCallbackBeingExecuted != null)
            {
                _DoGridCallbackBeingExecuted(new GridControlCallbackEventArgs(Grid.CallbackParameter));
            }
           
            // In manual paging mode the data source is left to the bind step rather than assigned
            // from GetDataSource here.
            if (!this.EnableManualPagingMode)
            {
                Grid.DataSource = GetDataSource();
            }

            DoGridDataBind();

        }
       
        /// <summary>
        /// Runs when the wrapped grid data binds. It synchronizes the column collection first and
        /// then calls the _DataBind delegate, so subscribers see the synchronized columns.
        /// </summary>
        private void OnGridDataBind(object sender, EventArgs e)
        {
            using (CodeProfiling.CodeProfiler.StartProfiling(GetType().FullName, "OnGridDataBind"))
            {
                if (GridControlColumns != null)
                {
                    GridControlColumns.SynchronizeColumns();
                }

                if (_DataBind != null)
                {
                    _DataBind();
                }
            }
        }
        #endregion public methods

        #region public properties

        public string CriteriaCountFormatString
        {
            get { return _CriteriaCountFormatString; }
            set { _CriteriaCountFormatString = value; }
        }
        
		[Description("This property should not normally be used.  It is only needed for further identifiction between grids on pages with identical urls. When using this property ensure that it is set as soon as possible in the page lifecycle.")]
        public string KeyModifier
        {
            get { return _KeyModifier; }
            set { _KeyModifier = value; }
        }

        [Browsable(false), Description("If set to true, the CA grid will not be wrapped inside of CallbackControls.  Instead, the CA grid's internal callback mechanism will be used to perform callbacks.  This will help with state maintenance accross callbacks, and will help ensure events get fired at the beginning and end of callbacks appropriately. "), PersistenceMode(PersistenceMode.InnerProperty)]
        public bool UseInternalGridCallback
        {
            get { return _UseInternalCallbacks; }
            set { _UseInternalCallbacks = value; }
        }

        /// <summary>
        /// Collection of GridServerTemplate controls.
        /// </summary>
        [Description("Collection of GridServerTemplate controls."), Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
        public evo.GridServerTemplateCollection ServerTemplates
        {
            get
            {
                return Grid.ServerTemplates;
            }
        }

        /// <summary>
        /// Returns a GridControlServerTemplateCollection containing all the server templates defined for this grid.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridControlServerTemplateCollection GridControlServerTemplates
        {
            get
            {
                return this._GridControlServerTemplates;
            }
        }

        /// <summary>
        /// Used to access the grid's ClientTemplates, usable for such things as setting a custom ScrollPopupClientTemplate
        /// </summary>
        [Description("Used to access the grid's ClientTemplates, usable for such things as setting a custom ScrollPopupClientTemplate"), Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
        public evo.ClientTemplateCollection ClientTemplates
        {
            get
            {
                return Grid.ClientTemplates;
            }
        }

        /// <summary>
        /// Returns a GridControlClentTemplateCollection containing all client templates defined for this grid.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridControlClientTemplateCollection GridControlClientTemplates
        {
            get
            {
                return this._GridControlClientTemplates;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(false)]
        [Description("Determines which client template (in the ClientTemplates ArrayList) will be  used for the ScrollPopupClientTemplate")]
        public string ScrollPopupClientTemplateId
        {
            get { return this._ScrollPopupClientTemplateId; }
            // The value is always stored, but only a non-empty id is forwarded to the grid.
            // Setting null or "" leaves the grid with whatever template id it already had.
            set
            {
                this._ScrollPopupClientTemplateId = value;
                if (value != null && value.Length > 0)
                    Grid.ScrollPopupClientTemplateId = value;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(false)]
        [Description("A collection of controls in the advanced search area under the toolbar.")]
        public ControlCollection AdvancedSearchControls
        {
            get
            {
                // Returns the expandable section's own collection, so controls added here become
                // children of expAdvancedSearch.
                return expAdvancedSearch.Controls;
            }
        }

        public bool ShowAdvancedSearchClear
        {
            get { return _ShowAdvancedSearchClear; }
            set { _ShowAdvancedSearchClear = value; }
        }
        public bool ShowAdvancedSearchClose
        {
            get { return _ShowAdvancedSearchClose; }
            set { _ShowAdvancedSearchClose = value; }
        }
        /// <summary>
        /// The height of the advanced search content area.
        /// </summary>
        [Browsable(false), Description("The height of the advanced search content area."), PersistenceMode(PersistenceMode.InnerProperty)]
        public Unit AdvancedSearchHeight
        {
            get { return _AdvancedSearchHeight; }
            // Setting a height also turns advanced search on, so a height given in markup is
            // enough to show the area.
            set { this.EnableAdvancedSearch = true; _AdvancedSearchHeight = value; }
        }
        /// <summary>
        /// The text that will show up in the advanced search area.
        /// </summary>
        [Category("Brareza"), Description("The text that will show up in the advanced search area."), DefaultValue(""), Localizable(false), Bindable(true)]
        public string AdvancedSearchHeaderText
        {
            get { return _AdvancedSearchHeaderText; }
            // One assignment updates the stored text, enables advanced search and sets the
            // expandable section's header.
            set { _AdvancedSearchHeaderText = value; this.EnableAdvancedSearch = true; expAdvancedSearch.HeaderText = value; }
        }
        /// <summary>
        /// Gets or sets whether the advanced search content area is expanded or collapsed.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets whether the advanced search content area is expanded or collapsed."), DefaultValue(false), Localizable(false), Bindable(true)]
        public bool EnableAdvancedSearchExpanded
        {
            // No field of its own; the value lives on expAdvancedSearch.Expanded.
            get { return expAdvancedSearch.Expanded; }
            set { expAdvancedSearch.Expanded = value; }
        }

        /// <summary>
        /// Gets or sets whether the advanced search functionality is enabled.  If AdvancedSearchHeaderControls.Count > 0 when rendering grid, then the advancedsearch features will be enabled even if this value is false.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets whether the advanced search functionality is enabled."), DefaultValue(false), Localizable(false), Bindable(true)]
        public bool EnableAdvancedSearch
        {
            // Several setters below set this to true, but none of them sets it back to false, so
            // once any of them enables it, it stays enabled until set here.
            get { return _enableAdvancedSearch; }
            set { _enableAdvancedSearch = value; }
        }
        /// <summary>
        /// Gets or sets whether the advanced search content area is visible.
        /// </summary>
        [Category("Brareza"), Description("Gets or sets whether the advanced search content area is visible."), DefaultValue(false), Localizable(false), Bindable(true)]
        public bool ShowAdvancedSearchContent
        {
            get { return _showAdvancedSearchContent; }
            // Only true switches advanced search on; false hides the content but leaves
            // EnableAdvancedSearch as it was.
            set
            {
                _showAdvancedSearchContent = value;
                if (value == true)
                {
                    this.EnableAdvancedSearch = true;
                }
                // The state also goes into a hidden field as "shown" or "hidden" so that it is
                // sent to the browser.
                advancedSearchStateHiddenField.Value = value ? "shown" : "hidden";
            }
        }
        /// <summary>
        /// A collection of controls that come after the header text in the advanced search section.
        /// </summary>
        [Browsable(false), Description("A collection of controls that come after the header text in the advanced search section."), PersistenceMode(PersistenceMode.InnerProperty)]
        public ControlCollection AdvancedSearchHeaderControls
        {
            get
            {
                // Created on first read, so the getter does not return null and markup can add
                // controls without assigning a collection first.
                if (_advancedSearchHeaderControls == null)
                {
                    this._advancedSearchHeaderControls = new ControlCollection(this);
                }
                return _advancedSearchHeaderControls;
            }
            set
            {
                // The assigned collection replaces the one held; if null is assigned, the next
                // read creates a new empty collection owned by this control.
                this.EnableAdvancedSearch = true;
                if (_advancedSearchHeaderControls == null)
                {
                    this._advancedSearchHeaderControls = new ControlCollection(this);
                }
                _advancedSearchHeaderControls = value;
            }
        }
        /// <summary>
        /// Whether to show the grid's advanced search button in the toolbar.
        /// </summary>
        [Category("Brareza"), Description("Whether to show the grid's advanced search button in the toolbar."), DefaultValue(true), Localizable(false), Bindable(true)]
        public bool ShowAdvancedSearchButton
        {
            get { return _showAdvancedSearchButton; }
            // The field starts as true without going through this setter, so the default alone
            // does not enable advanced search; only an explicit true does.
            set
            {
                if (value == true)
                {
                    this.EnableAdvancedSearch = true;
                }
                this._showAdvancedSearchButton = value;
            }
        }

        /// <summary>
        /// Collection of WebControls to put into the 'advanced search' dropdown.
        /// </summary>
        [Category("Brareza"), Description("Collection of WebControls to put into the 'advanced search' dropdown."), DefaultValue(""), Localizable(false), Bindable(true)]
        [PersistenceMode(PersistenceMode.InnerDefaultProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Obsolete("AdvancedSearchItems is no longer used by GridControl.  10/19/2007.")]
        public ArrayList AdvancedSearchItems
        {
            // Returns the list created with the field, which nothing else in this class reads.
            get { return _advancedSearchItems; }
        }

        private ArrayList _advancedSearchItems = new ArrayList();

        /// <summary>
        /// gets/sets the advanced search criteria label text.  This is displayed in the advaned search title area next to the criteria count.
        /// </summary>
        [Bindable(true), Category("Brareza"), Description("gets/sets the advanced search criteria label text.  This is displayed in the advaned search title area next to the criteria count."), DefaultValue("defined criteria"), Localizable(false)]
        public string CriteriaCountText
        {
            get { return _criteriaCountText; }
            // The label text is updated together with the stored value, so the two stay in step.
            set { _criteriaCountText = value; criteriaCountTextLabel.Text = value; }
        }
        /// <summary>
        /// gets/sets the advanced search criteria count.  This is displayed in the advaned search title area.
        /// </summary>
        [Bindable(true), Category("Brareza"), Description("gets/sets the advanced search criteria count.  This is displayed in the advaned search title area."), DefaultValue("0"), Localizable(false)]
        public int CriteriaCount
        {
            get { return _criteriaCount; }
            // The count is written as text into both a hidden field and a label; setting 3 puts
            // "3" in each.
            set { _criteriaCount = value; advancedSearchCriteriaCountHiddenField.Value = value.ToString(); criteriaCountLabel.Text = value.ToString(); }
        }
        /// <summary>
        /// Gets or sets whether the grid is searchable.
        /// </summary>
        [Bindable(true), Category("Brareza"), Description("Gets or sets whether the grid is searchable."), DefaultValue(true), Localizable(false)]
        public bool AllowSearching
        {
            // Defaults to true through the field initializer below.
            get { return _allowSearching; }
            set { _allowSearching = value; }
        }
        private bool _allowSearching = true;

        #endregion public properties
    }
}
