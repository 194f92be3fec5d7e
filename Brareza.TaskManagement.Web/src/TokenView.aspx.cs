/*
 * Lists every simple token item in a paged grid and keeps a selected token scrolled into view.
 * CreateChildControls gives the grid GetDataTable as its data source, and GetDataTable builds a
 * name-sorted table once per page instance through GetGridData and keeps it in _gridData. Grid
 * callbacks pass through grid_OnPreGridCallback to HandleGridCallback, which can delete the
 * selected token or refresh; on success both the page's table and the grid's cache are dropped.
 * The selection comes from callback parameters or from personalization through LoadUserSettings,
 * and EnsureSelectionVisible moves the grid's RecordOffset so that row is on the shown page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Common.Delegates;
using Brareza.Diagnostics.Utility;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.UI;
using Brareza.NS.UI.DataProviders;
using Brareza.Profiling.CodeProfiling;

using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Tokens;
using Brareza.WebControls;
using ComponentArt.Web.UI;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.TaskManagement.Web
{
    /// <summary>
    /// This GUID is what typeof(TokenView).GUID returns, and both the personalization provider and
    /// the help control's page ID are built from it.
    /// </summary>
    [Guid("87fc27f0-832f-474b-9b1b-ade931d190c9")]
    public class TokenView : BrarezaPageInstanceCachePage, IPersonalization
    {
        #region Consts and delegates
        /// <summary>
        /// Used as the profiling category for the grid loading and selection methods.
        /// </summary>
        private const string LogCategory = "TokenView";
        #endregion Consts and delegates

        #region Page Controls

        /// <summary>
        /// ASP.NET fills these protected fields from the controls with matching IDs in the page
        /// markup.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected PersonalizationControl pszControl;
        protected HelpControl m_helpControl;
        protected VirtualWindowManagerControl windowManager;
        protected PageDirtyControl m_basePageDirtyCtrl;
        protected DialogTitleControl dialogTitle;
        /// <summary>
        /// Its DataProvider calls GetDataTable, and each data bind raises GridOnGridDataBind.
        /// </summary>
        protected GridControl gridTokens;
        protected GridControlServerTemplate tImgName;
        protected ToolbarButtonControl tbAdd;
        protected PageTitleControl pageTitle;
        protected StatusPanelControl m_statusPanel;
        protected System.Web.UI.WebControls.Label expSql;
        protected HtmlInputButton btnSaveChanges;
        protected HtmlInputButton btnCancelChanges;
        protected HtmlInputButton btnTokenTest;
        protected VirtualWindowControl vwt;
        protected HtmlInputButton btnTestSubsOK;
        protected HtmlInputButton btnTestSubsCancel;
        /// <summary>
        /// The OK/Cancel banner is shown only in dialog mode.
        /// </summary>
        protected DialogBannerBottomControl m_okCancel;
        protected TaskManagementPersonalizationControl m_basePersonalization;

        #endregion Page Controls


        #region Public Read-only properties

        public string PageTitle
        {
            // Escaped as an HTML value so it can be written into markup.
            get { return Resources.GetString("tokenViewTitle", EscapeFor.HtmlValue); }
        }


        public string TokenChangedText
        {
            // Backslash-escaped so it can be placed inside a quoted script string.
            get { return Resources.GetString("tokenChangedText", EscapeFor.Backslash); }
        }

        public string CsrfToken
        {
            // The global:: prefix is needed because inside this class the bare name CsrfToken
            // would resolve to this property and not to the class.
            get { return Escaping.Escape(global::Brareza.TaskManagement.CsrfToken.FullToken, EscapeFor.Backslash); }
        }
		
		#endregion
		
		#region Page Properties

        #region Protected

        /// <summary>
        /// Guid.Empty means that nothing is selected. It is set from the callback parameters or
        /// from personalization, and it is reset after a delete.
        /// </summary>
        protected Guid SelectedGuid = Guid.Empty;
        
        #endregion Protected

        #region Private

        /// <summary>
        /// Set through HandleGridCallback's out parameter or by LoadUserSettings. It lets
        /// EnsureSelectionVisible run even during a postback or callback.
        /// </summary>
        private bool _forceRescroll = false;
        /// <summary>
        /// Becomes true once the selection has been brought into view, so later calls in the same
        /// request leave the grid offset alone.
        /// </summary>
        private bool _scrolled2Selected = false;
        /// <summary>
        /// Null until IsDialogMode first reads the query string.
        /// </summary>
        private bool? _isDialogMode = null;
        /// <summary>
        /// Cached table wrapper returned by GetGridData. It is cleared only by
        /// ClearPageGridDataCache.
        /// </summary>
        private GridData _gridData;

        #endregion Private
		#endregion Page Properties
		
		#region Page Computed Properties

        #region Protected Ro Props

        protected bool IsDialogMode
        {
            get
            {
                // The DialogMode query value is parsed only once for each page instance.
                if (!_isDialogMode.HasValue)
                    _isDialogMode = BoolOps.Str2Bool(Request.QueryString["DialogMode"]);
                return _isDialogMode.Value;
            }
        }

        #endregion Protected Ro Props

        #region Public Props

        public static bool HasPermission
        {
            // Static and not cached, so each read checks the privilege again.
            get { return SecurityMonitor.IsEffectivePrivilege(SecurityPrivilegeConstant.EditSqlDirectly); }
        }

        #endregion Public Props
		
		#endregion Page Computed Properties

		#region Overrides
		
		protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Keying the provider by this page's type GUID keeps its saved settings apart from
            // those of other pages.
            pszControl.PersonalizationProvider = new NSPersonalizationProvider(
                typeof(TokenView).GUID);

            pageTitle.DataProvider = new TokenViewPageTitleProvider();

            // The grid pulls its rows through this delegate, so every bind goes through the cache
            // in GetGridData.
            SimpleGridProvider provider = new SimpleGridProvider(GetDataTable);
            provider.ContextMenuDataProvider = new NSMenuProvider();
            gridTokens.DataProvider = provider;
            // After each bind the selection is brought back into view.
            gridTokens.GridDataBind += new GridDataBindEventHandler(GridOnGridDataBind);

            tbAdd.Text = Resources.GetString("createNewToken");
            expSql.Text = Resources.GetString("tokenSqlHeader");

            vwt.Title = Resources.GetString("titleTestTokenWithSubstitutes");
            btnTestSubsOK.Value = Resources.GetString("ok");
            btnTestSubsCancel.Value = Resources.GetString("cancel");
        }

        /// <summary>
        /// Creates a datable based on the gridData displayed on the screen
        /// </summary>
        /// <returns></returns>
        private DataTable GetDataTable()
        {
			  // Returns the table from the cached GridData, building it first if needed.
			  return GetGridData().GetGridData();
        }

        /// <summary>
        /// Builds the GridData object for the tokens grid from the token items
        /// and keeps it until the cache is cleared.
        /// </summary>
        /// <returns>GridData object associated with the tokens grid.</returns>
        private GridData GetGridData()
        {
            try
            {
                // Built once per page instance; later calls return the same object until
                // ClearPageGridDataCache sets it to null.
                if (_gridData == null)
                {
                    // Go through ItemHelper to avoid Security checks since
                    // all authenticated users should see the list of tokens.
                    // Sorting by name should always force
                    // a well-established order of tokens.
                    using (CodeProfiler.StartProfiling(LogCategory, "GetGridData"))
                    {
                        List<IItem> tokens =
                            ItemHelper.GetItemsByClass(typeof(BaseToken).GUID).ToList();
                        // The row order set here is the order GetIndex scans, so the RecordOffset
                        // values worked out in EnsureVisible depend on it.
                        tokens.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

                        DataTable dt = new DataTable();
                        // Guid must stay the first column, because GetIndex reads view[row][0] and
                        // casts it to Guid.
                        dt.Columns.Add("Guid", typeof(Guid));
                        dt.Columns.Add("Name", typeof(String));
                        dt.Columns.Add("_Description", typeof(String));
                        dt.Columns.Add("_Attributes", typeof(Int32));
                        dt.Columns.Add("_ItemImage", typeof(String));
                        dt.Columns.Add("_SqlStatement", typeof(String));
                        dt.Columns.Add("_BaseTokenName", typeof(String));
                        // BeginLoadData suspends notifications, index upkeep and constraints
                        // during the bulk add. The finally block makes sure EndLoadData runs even
                        // if a row fails.
                        dt.BeginLoadData();
                        try
                        {
                            foreach (IItem tokenItem in tokens)
                            {
                                // The cast throws if an item of this class is not a BaseToken. The
                                // catch below logs that and rethrows.
                                BaseToken token = (BaseToken)tokenItem;
                                // Only SimpleToken items get rows, so the grid can show fewer rows
                                // than there are token items.
                                if (token is SimpleToken)
                                {
                                    DataRow dr = dt.NewRow();

                                    SimpleToken simple = token as SimpleToken;
                                    dr["Guid"] = simple.Guid;
                                    dr["Name"] = simple.Name;
                                    dr["_Description"] = simple.Description;
                                    dr["_Attributes"] = (int)simple.ItemAttributes;
                                    dr["_ItemImage"] = simple.GetTreeNodeImage(Brareza.NS.ItemManagement.TreeNodeImage.Default);
                                    dr["_SqlStatement"] = simple.SqlStatement;
                                    dr["_BaseTokenName"] = simple.BaseTokenName;

                                    dt.Rows.Add(dr);
                                }
                            }
                        }
                        finally
                        {
                            dt.EndLoadData();
                        }
                        _gridData = new GridData(dt);
                        // Sets the localized heading for the Name column.
                        _gridData.SetLocalizedColumnName("Name", Resources.GetString("name"));
                    }
                }
                return _gridData;
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown with the original stack trace.
                EventLog.ReportException("Failed to load token view data.", ex);
                throw;
            }
        }

		#endregion Overrides


        #region Evented Methods

        // Page Load event        
        protected void Page_Load(Object sender, EventArgs e)
        {
            // redirect the user to an access denied page if not have edit sql directly
            // permissions set
            if (!HasPermission)
                Response.Redirect("/Brareza/TaskManagement/UnauthorizedAccess.aspx");

            EnsureChildControls();
            // A page holds 17 rows in dialog mode and 26 otherwise. EnsureVisible also uses this
            // size to center the selection.
            gridTokens.PageSize = IsDialogMode ? 17 : 26;

            // The buttons do not post back; Close runs the client-side onClose() instead.
            m_okCancel.ConfirmationControl.Type = PageConfirmationType.OkCancel;
            m_okCancel.ConfirmationControl.EnablePostbackOnButtonClick = false;
            m_okCancel.ConfirmationControl.ButtonClose.ClientSideOnClick = "onClose()";

            dialogTitle.Text = Resources.GetString("tokenViewTitle");
            dialogTitle.ToolTip = Resources.GetString("tokenDescription");

            // The Name column is found by a case-insensitive match on DataField and gets the
            // localized heading.
            foreach (GridControlColumn column in gridTokens.GridControlColumns)
            {
                if (string.Compare(column.DataField, "Name", StringComparison.OrdinalIgnoreCase) == 0)
                    column.HeadingText = Resources.GetString("name");
            }

            btnTokenTest.Value = Resources.GetString("tokenSqlTest");
            btnSaveChanges.Value = Resources.GetString("saveChanges");
            btnCancelChanges.Value = Resources.GetString("cancel");

            if (!IsDialogMode)
                m_okCancel.Visible = false;

            try
            {
                // A second EnsureChildControls call does nothing once the child controls exist.
                EnsureChildControls();
                // The grid is always rebound, but its data cache is cleared only on a first GET
                // and not during a postback or either kind of callback. Any failure is logged and
                // the page keeps loading.
                PopulateGrid(true, !IsPostBack && !IsCallback && !gridTokens.IsCallback);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Page failed to load.", ex);
            }
        }

        private void PopulateGrid(bool rebind, bool repopulate)
        {
            using (CodeProfiler.StartProfiling(LogCategory, "GetGridData"))
            {
                // This clears only the grid control's cache; the page's own _gridData is cleared
                // separately by ClearPageGridDataCache.
                if (repopulate)
                    gridTokens.ClearGridDataCache();

                if (rebind)
                    gridTokens.DataBind();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The help page ID is the page's type GUID wrapped in braces.
            m_helpControl.PageID = @"{" + typeof(TokenView).GUID + @"}";
            m_helpControl.ProductID = Constants.Guids.Product.ToString();

            // Passes rebind as true, so the grid is rebound if the selection needs a new offset at
            // pre-render.
            EnsureSelectionVisible(true);
        }

        protected void grid_OnPreGridCallback(object sender, CallBackEventArgs args)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(this, "OnPreGridCallback"))
            {
                // StartProfiling can return null, and the callback argument is attached only when
                // a profiler exists.
                if (profiler != null)
                    CodeProfiler.Attach(profiler, "args", args.Parameter);
                try
                {
                    // _forceRescroll is passed as the out argument, so the callback's result
                    // directly decides whether the selection is scrolled to again.
                    if (HandleGridCallback(args.Parameters, out _forceRescroll))
                    {
                        // Both caches are cleared, so the next bind rebuilds the table from the
                        // token items and a deleted token no longer appears. PopulateGrid does not
                        // call DataBind here.
                        ClearPageGridDataCache();
                        PopulateGrid(false, true);
                    }
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to create page controls.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Makes sure that the next calls to GetGridData return data freshly built from the
        /// token items.
        /// </summary>
        private void ClearPageGridDataCache()
        {
            _gridData = null;
        }

        #endregion Evented Methods

        #region Protected Methods
        private bool HandleGridCallback(string [] parameters, out  bool rescroll)
        {
            // Stays false for an unknown command or a failure.
            rescroll = false;

            try
            {
                // parameters[0] is the command and the optional parameters[1] is the selected
                // GUID. For example, ["refresh"] sets SelectedGuid to Empty and returns true. An
                // empty array makes parameters[0] throw, and like any failure here it is logged
                // and the method returns false.
                SelectedGuid = parameters.Length > 1 ? GuidOps.Str2Guid(parameters[1]) : Guid.Empty;
                switch (parameters[0].ToLowerInvariant())
                {
                    case "delete":
                        HandleDelete(parameters);
                        rescroll = true;
                        return true;
                    case "refresh":
                        rescroll = true;
                        return true;
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Grid callback failed.", ex);
            }
            // Returned for unknown commands, so nothing gets reloaded.
            return false;
        }

        private void HandleDelete(string[] args)
        {
            // With no selection the delete does nothing, although the caller still reloads the
            // grid.
            if (SelectedGuid != Guid.Empty)
            {
                Item.DeleteItem(SelectedGuid);
                // Cleared so that nothing tries to scroll to the removed row.
                SelectedGuid = Guid.Empty;
            }
        }

        private void GridOnGridDataBind()
        {
            // Repositions the grid only when a rescroll was forced; in that case it also rebinds.
            EnsureSelectionVisible(_forceRescroll);
        }

        private void EnsureSelectionVisible(bool rebind)
        {
            // Skips the work if the selection was already reached in this request. During a
            // postback or callback it also skips unless a rescroll was forced, while a first GET
            // always tries.
            if (_scrolled2Selected ||
                !_forceRescroll && (IsPostBack || IsCallback || gridTokens.IsCallback))
                return;

            if (SelectedGuid == Guid.Empty)
                return;

            // Records whether the selection was found, so later calls in this request do nothing.
            _scrolled2Selected = EnsureSelectionVisible(gridTokens, SelectedGuid, rebind);
        }

        internal static bool EnsureSelectionVisible(GridControl grid, Guid selection, bool rebind)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "EnsureSelectionVisible", true))
            {
                DataView view = GetDataView(grid);
                // Returns false when the grid has no DataSet or DataTable source.
                if (view == null)
                    return false;

                return EnsureVisible(grid, view, selection, rebind);
            }
        }

        private static bool EnsureVisible(GridControl grid, DataView view, Guid selection, bool rebind)
        {
            // Returns -1 if the GUID is not in the view, for example a deleted token or one that
            // is not a SimpleToken.
            int index = GetIndex(view, selection);
            if (index < 0)
                return false;

            // make sure the current page contains the selection
            if (InVisibleRange(grid, index))
                return true;

            // Example with PageSize 26 and 100 rows, where index 80 is not on the page: 80-13
            // gives 67, and 67+26=93 is below 100, so rows 67 to 92 are shown. For index 95 the
            // result is 82, and 82+26=108 reaches 100, so the offset becomes 100-26=74. With 10
            // rows and index 5, the value 5-13 gives 10-26=-16, and Math.Max turns that into 0.
            index -= (grid.PageSize/2); // try to center the selection
            int remainingCount = index + grid.PageSize;
            if (remainingCount >= view.Count)
                index = view.Count - grid.PageSize; // make sure we don't have
                                                    // selection at bottom of list
                                                    // with lots of empty rows at bottom

            index = Math.Max(0, index); // make sure index is valid

            // Rebinds only when the offset actually changes and the caller asked for it.
            if (grid.RecordOffset != index)
            {
                grid.RecordOffset = index;
                if (rebind)
                    grid.DataBind();
            }

            // Returns true whenever the row exists, even if the offset was already correct.
            return true;
        }

        private static bool InVisibleRange(GridControl grid, int index)
        {
            // The visible range is RecordOffset up to but not including RecordOffset+PageSize;
            // with offset 26 and size 26 that is rows 26 to 51.
            if (index < grid.RecordOffset)
                return false;

            if (index >= grid.RecordOffset + grid.PageSize)
                return false;

            return true;
        }

        private static int GetIndex(DataView view, Guid selectedTrustee)
        {
            // the grid only data binds a subset of the grid, the page
            // offset from the RecordOffset
            for (int row = 0; row < view.Count; row++)
            {
                // A linear scan over the view in its current order. A first column that is not a
                // Guid would make the cast throw.
                Guid guid = (Guid)view[row][0];
                if (guid == selectedTrustee)
                    return row;
            }

            return -1;
        }

        private static DataView GetDataView(GridControl grid)
        {
            // Only a DataSet or a DataTable source is handled; any other type gives a null view
            // through the as cast.
            object source = grid.DataSource;
            if (source == null)
                return null;

            DataSet ds = source as DataSet;
            if (ds != null)
                return GetDataView(FirstTable(ds));

            DataTable dt = source as DataTable;
            return GetDataView(dt);
        }

        public static bool IsNullOrEmpty(DataTable dt)
        {
            // A table with no rows counts as empty.
            return dt == null || !(dt.Rows.Count > 0);
        }

        public static bool IsNullOrEmpty(DataSet ds)
        {
            // A DataSet counts as empty only when it has no tables; whether those tables have rows
            // is not checked.
            return ds == null || !(ds.Tables.Count > 0);
        }

        public static DataTable FirstTable(DataSet ds)
        {
            return IsNullOrEmpty(ds) ? null : ds.Tables[0];
        }

        private static DataView GetDataView(DataTable dt)
        {
            if (dt == null)
                return null;

            // Uses the table's DefaultView, so any sort or filter set on it decides the row
            // indexes.
            return dt.DefaultView;
        }

        #endregion Protected Methods

        #region IPeronalizationData Members

        public void LoadUserSettings(string properties)
        {
            try
            {
                // Applied only on a first GET with saved settings present; the saved settings
                // string is read as the selected GUID.
                if (!IsPostBack && !IsCallback && !gridTokens.IsCallback &&
                    !String.IsNullOrEmpty(properties))
                {
                    EnsureChildControls();
    
                    Guid guid = GuidOps.Str2Guid(properties);
                    // Only a changed GUID resets the flags, which makes the grid scroll to the new
                    // selection once.
                    if (SelectedGuid != guid)
                    {
                        _scrolled2Selected = false;
                        _forceRescroll = true;
                        SelectedGuid = guid;
                    }
                }
            }
            catch (Exception ex)
            {
                // A personalization failure is logged but not rethrown, so the page still loads.
                EventLog.ReportException("Failed to perform personalization.", ex);
            }
        }

        public string ClientSideOnPersonalizationCallBack
        {
            get
            {
                // Names the client function that the personalization control calls to collect
                // settings.
                return "pszGetSettings();";
            }
        }

		#endregion


    }
}
