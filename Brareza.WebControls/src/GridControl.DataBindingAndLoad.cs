using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel.Design;
using System.Security.Principal;

using ComponentArt.Web.UI;
using System.Resources;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
    /// <summary>
    /// Brareza Grid Control
    /// </summary>
    public partial class GridControl : BrarezaCompositeControl, IPersonalization
    {
        /// <summary>
        /// The ItemDelete Event. This event fires after the data has had its data source created. 
        /// </summary>
        [
        Bindable(true),
        Localizable(false),
        Category("Brareza"),
        Description("ItemDelete event.  Fires after a delete request is made."),
        DefaultValue("")
        ]
        public event ComponentArt.Web.UI.Grid.GridItemEventHandler ItemDelete
        {
            add
            { Grid.DeleteCommand += value; }
            remove
            { Grid.DeleteCommand -= value; }
        }

        /// <summary>
        /// Binds the grid.
        /// </summary>
        public override void DataBind()
        {
            DoGridDataBind();
        }

        private void DoGridDataBind()
        {
            // When automatic data keys are on and the key field is "awc_dkf", a hidden "awc_dkf"
            // column is added before binding so the grid has a field to key rows on. When another
            // key field is chosen, any leftover "awc_dkf" column is removed. This only happens
            // once the control has columns of its own.
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "DataBind"))
            {
                if (EnableAutomaticDataKeyField)
                {
                    if (GridControlColumns.Count > 0 && !GridControlColumns.Contains(awc_dkfCol) && DataKeyField == "awc_dkf")
                    {
                        awc_dkfCol.Visible = false;
                        awc_dkfCol.DataField = "awc_dkf";
                        GridControlColumns.Add(awc_dkfCol);
                    }
                    if (DataKeyField != "awc_dkf")
                    {
                        // The loop breaks right after Remove, because changing the collection
                        // while a foreach is still walking it would throw on the next step.
                        foreach (GridControlColumn tmpColumn in GridControlColumns)
                        {
                            if (tmpColumn.DataField == "awc_dkf")
                            {
                                GridControlColumns.Remove(tmpColumn);
                                break;
                            }
                        }
                    }
                }
                // The filter and sort are rebuilt from session on every bind and cut down to
                // columns the cached data actually has. A stale clause for a column that no longer
                // exists never reaches the grid. Each is assigned only when it differs from what
                // the grid already holds.
                string filter = GetSanitizedFilter();
                if (filter != Grid.Filter)
                {
                    Grid.Filter = filter;
                }
                String sort = GetSanitizedSort();
                if (sort != Grid.Sort)
                {
                    Grid.Sort = sort;
                }
                // A negative record offset skips the bind altogether.
                if (Grid.RecordOffset >= 0)
                {
                    Grid.DataBind();
                }
                // After binding, the key column stays hidden. The copy whose heading is still
                // "awc_dkf" is dropped only while the shared awc_dkfCol instance is also in the
                // collection, so one key column remains. Errors here are swallowed so a column
                // problem cannot fail the bind.
                if (EnableAutomaticDataKeyField)
                {
                    try
                    {
                        foreach (GridControlColumn tmpColumn in GridControlColumns)
                        {
                            try
                            {
                                if (tmpColumn.DataField == "awc_dkf")
                                {
                                    tmpColumn.Visible = false;
                                    if (tmpColumn.HeadingText == "awc_dkf" && GridControlColumns.Contains(awc_dkfCol))
                                    {
                                        GridControlColumns.Remove(tmpColumn);
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            // In manual paging the grid does not count rows itself, so the total is pushed after
            // every bind.
            if (EnableManualPagingMode)
            {
                SetGridRecordCount();
            }
        }

        /// <summary>
        /// Saves the data source.
        /// </summary>
        private void SaveDataSource(ref object dataSource)
        {
            // This normalises every accepted source into a DataSet before caching. A DataSet is
            // kept as the same object, a DataTable is copied, and a DataView is turned into a new
            // table. An IList becomes a one-column table of strings. Any other type ends up as an
            // empty DataSet with no tables.
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "SaveDataSource"))
            {
                DataSet tmpDataSet = new DataSet();
                if (dataSource is System.Collections.IList)
                {
                    // An IList carries no column names, so the grid's first column names the table
                    // column. That is why binding to a list with no columns at all throws.
                    if (Grid.Levels.Count > 0)
                    {
                        if (Grid.Levels[0].Columns.Count == 0)
                        {
                            if (GridControlColumns.Count > 0)
                            {
                                foreach (GridControlColumn column in GridControlColumns)
                                {
                                    Grid.Levels[0].Columns.Add(column.CAGridColumn);
                                }
                            }
                            else
                            {
                                throw new Exception("Grid columns must be set before binding to an IList");
                            }
                        }
                        tmpDataSet.Tables.Add(GetDataTableFromIList((IList)dataSource));
                    }
                    else
                    {
                        throw new Exception("Grid columns must be set before binding to an IList");
                    }
                }
                else if (dataSource is System.Data.DataView || dataSource is DataSet || dataSource is DataTable)
                {
                    if (dataSource is System.Data.DataView)
                    {
                        tmpDataSet.Tables.Add(((System.Data.DataView)dataSource).ToTable());
                    }
                    else if (dataSource is DataSet)
                    {
                        tmpDataSet = (DataSet)dataSource;
                    }
                    else
                    {
                        tmpDataSet.Tables.Add(((DataTable)dataSource).Copy());
                    }
                }
                // The key column is added only when the control generates its own keys and the
                // caller has not named a real key field.
                if (EnableAutomaticDataKeyField && DataKeyField == "awc_dkf")
                {
                    AddDataKeyColumn(tmpDataSet);
                }
                // we got something!
                this.ContextCachedDataSet = tmpDataSet;
                // In manual paging the grid gets each page from OnNeedDataSource, so the whole set
                // is not handed to it here.
                if (!(EnableManualPagingMode))
                {
                    Grid.DataSource = ContextCachedDataSet;
                }
                DoGridDataBind();
            }
        }

        /// <summary>
        /// This runs only when the first table has no "awc_dkf" column yet, so an existing key
        /// column is never overwritten. Each key is minutes, seconds and milliseconds of one shared
        /// timestamp, followed by the row position. For example, at 05:12.347, row 0 gets
        /// "05123470" and row 11 gets "051234711". The fixed seven-digit prefix makes the keys
        /// unique within the table. They are not unique across separate loads.
        /// </summary>
        private void AddDataKeyColumn(DataSet dataSet)
        {
            if (!(dataSet.Tables[0].Columns.Contains("awc_dkf")))
            {
                DataColumn column = new DataColumn("awc_dkf", typeof(string));
                column.DefaultValue = "xx";
                dataSet.Tables[0].Columns.Add(column);
                // now, manually populate the column to make sure they are all unique
                DateTime tmpdate = DateTime.Now;
                int tmpcount = 0;
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    row["awc_dkf"] = tmpdate.ToString("mmssfff") + tmpcount.ToString();
                    tmpcount++;
                }
            }
        }

        /// <summary>
        /// An empty list, or a grid with no levels, gives a table with no columns and no rows.
        /// Every item must be a string, or the foreach cast throws.
        /// </summary>
        private DataTable GetDataTableFromIList(IList aIList)
        {
            DataTable tmpTable = new DataTable();
            if (aIList.Count > 0 && Grid.Levels.Count > 0)
            {
                DataColumn tmpColumn = new DataColumn();
                tmpColumn.ColumnName = Grid.Levels[0].Columns[0].DataField;
                tmpTable.Columns.Add(tmpColumn);
                foreach (string tmpObj in aIList)
                {
                    DataRow tmpRow = tmpTable.NewRow();
                    tmpRow[0] = tmpObj;
                    tmpTable.Rows.Add(tmpRow);
                }
            }
            return tmpTable;
        }

        /// <summary>
        /// Gets the proper name of the session key.
        /// </summary>
        /// <returns></returns>
        private string GetProperSessionKeyName()
        {
            // The key is page URL without query string, control UniqueID, KeyModifier and user
            // name. So each user on each page gets a separate cache entry. It returns null when
            // UniqueID is empty, and callers then fall back to the in-memory data set.
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "GetProperSessionKeyName"))
            {
                if (!string.IsNullOrEmpty(this.UniqueID))
                {
                    // strip out the get parameters, otherwise we'll be changing session keys every time our dynamic get params change
                    string url = this.Context.Request.Url.ToString();
                    if (url.IndexOf("?") > 0)
                    {
                        url = url.Substring(0, url.IndexOf("?"));
                    }
                    string dataSourceKey = url + "_" + UniqueID + KeyModifier
                       + Context.User.Identity.Name + "_GridDSSessionKey";
                    // The first key built in this control's lifetime is remembered. If a later key
                    // differs, for example after KeyModifier or the user name changes, the session
                    // maps the new key to the first one. Later lookups then keep reaching the data
                    // stored under the first key.
                    if (string.IsNullOrEmpty(FirstDataSourceKeyName))
                    {
                        FirstDataSourceKeyName = dataSourceKey;
                    }
                    else if (FirstDataSourceKeyName != dataSourceKey)
                    {
                        Context.Session[dataSourceKey] = FirstDataSourceKeyName;
                    }
                    if (Context.Session[dataSourceKey] != null && Context.Session[dataSourceKey] is string)
                    {
                        return (string)Context.Session[dataSourceKey];
                    }
                    else
                    {
                        return dataSourceKey;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the cached grid data.  This is a per-user
        /// cached data. 
        /// </summary>
        /// <value>The cached grid data.</value>
        private object ContextCachedDataSet
        {
            // A write through the setter is only staged in InternalDataSet and marked dirty. The
            // next read copies it into the ASP.NET cache with a 20 minute sliding expiration and
            // returns it. Null is cached as an empty DataSet with no tables, and such an entry is
            // read back as null. That lets a cleared cache ask the data provider again.
            get
            {
                using (CodeProfiler.StartProfiling(this.GetType().FullName, "GetCachedGridData"))
                {
                    string key = GetProperSessionKeyName();
                    if (string.IsNullOrEmpty(key))
                    {
                        return InternalDataSet;
                    }
                    else
                    {
                        if (SessionDirty)
                        {
                            if (InternalDataSet == null)
                            {
                                Context.Cache.Insert(key, new DataSet(), null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 20, 0));
                            }
                            else
                            {
                                this.Context.Cache.Insert(key, InternalDataSet, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 20, 0));
                            }
                            SessionDirty = false;
                            return InternalDataSet;
                        }
                        // The cached value can also be missing or expired, and then this returns
                        // null.
                        DataSet tmp = (DataSet)this.Context.Cache[key];
                        if (tmp != null && tmp.Tables.Count == 0)
                        {
                            return null;
                        }
                        return this.Context.Cache[key];
                    }
                }
            }
            set
            {
                // The cast throws for anything that is not a DataSet, so only DataSets or null may
                // be assigned.
                if (value == null)
                {
                    InternalDataSet = null;
                }
                else
                {
                    InternalDataSet = (DataSet)value;
                }
                SessionDirty = true;
            }
        }

        private object GetDataSource()
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "GetDataSource"))
            {
                // If we have no data stored in our datasource
                // and we have a data provider, then we ask the data provider for our
                // data
                if (ContextCachedDataSet == null && DataProvider != null)
                {
                    using (CodeProfiler.StartProfiling(this.GetType().FullName, "GetGridData"))
                    {
                        DataSet tmpDataSet = DataProvider.GetGridData();

                        if (EnableAutomaticDataKeyField && DataKeyField == "awc_dkf")
                        {
                            AddDataKeyColumn(tmpDataSet);
                        }
                        this.ContextCachedDataSet = tmpDataSet;
                        if (EnableManualPagingMode)
                        {
                            // In manual paging the provider's full row count is recorded for the
                            // pager before any filter is applied.
                            ManualPagingRecordCount = tmpDataSet.Tables[0].Rows.Count;
                        }
                    }
                }
                return ContextCachedDataSet;
            }
        }

        /// <summary>
        /// Clears the grid data cache.  This forces
        /// the control to re-request the grid data, and should
        /// be used if there is data that the control has cached
        /// and it is an old copy.
        /// </summary>
        public void ClearGridDataCache()
        {
            // Setting null caches an empty DataSet on the next read, which reads back as null. The
            // next GetDataSource therefore goes back to the data provider.
            this.ContextCachedDataSet = null;
        }

        /// <summary>
        /// Clears the grid columns.  After calling this method the grid will have no columns.
        /// </summary>
        public void ClearGridColumns()
        {
            // clear both the collection we set at runtime and the boilerplate collection
            this.GridControlColumns.Clear();
            // This assumes at least one grid level exists and throws if there is none.
            this.Grid.Levels[0].Columns.Clear();
        }

        /// <summary>
        /// Gets the tag key for the outer container.
        /// </summary>
        /// <value></value>
        /// <returns>A control tag key.</returns>
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Add the grid control to the grid cell.
        /// This is separate so that the grid cell can be accessed outside
        /// of the CompositeControl framework
        /// </summary>
        private void AddGridControl()
        {
            // With the internal callback the grid sits inside the cell it refreshes. The column
            // callback div is moved out of that cell and replaced by a hidden placeholder at index
            // 0, with the same "columnCallback" ID.
            if (UseInternalGridCallback)
            {
                // if we use the internal call back, then we need to make sure the grid is inside the covering div, so it 
                // can update its content while the call back calls out
                _GridCell.Controls.Add(Grid);
                // and since we've added the content back, we need to add another div to call back on
                _GridCell.Controls.Remove(columnCallback);
                HtmlGenericControl colCallBack = new HtmlGenericControl();
                colCallBack.ID = "columnCallback";
                colCallBack.Style.Add(HtmlTextWriterStyle.Display, "none");
                _GridCell.Controls.AddAt(0, colCallBack);
            }
        }

        /// <summary>
        /// Gets the templated control.
        /// </summary>
        /// <param name="colIndex">Index of the col.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="controlId">The control id.</param>
        /// <returns></returns>
        public System.Web.UI.Control GetTemplatedControl(int colIndex, int rowIndex, string controlId)
        {
            return Grid.FindControl(0, colIndex, rowIndex, controlId);
        }

        /// <summary>
        /// Handles the <see cref="E:System.Web.UI.Control.Load"></see> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
           // The sort saved in session wins over any markup value, so a sort survives postbacks
           // and fresh page loads for this user.
           object tmp = Context.Session[getSortSessionKeyName() + "_Column"];
           if (tmp != null && tmp is string)
           {
             SortBy = (string)tmp;
           }
           tmp = Context.Session[getSortSessionKeyName() + "_Direction"];
           if (tmp != null && tmp is System.Web.UI.WebControls.SortDirection)
           {
             SortOrder = (System.Web.UI.WebControls.SortDirection)tmp;
           }
           if (SortBy != null && SortBy.Length > 0)
           {
             Grid.Sort = SortBy + " " + (SortOrder == System.Web.UI.WebControls.SortDirection.Ascending ? "ASC" : "DESC");
           }
            // feed through the paging mode
           if (EnableManualPagingMode)
           {
               // Manual paging needs the on-demand group handlers, because the grid only ever
               // holds one page of rows.
               Grid.ManualPaging = true;
               Grid.NeedGroupData+=new ComponentArt.Web.UI.Grid.NeedGroupDataEventHandler(Grid_NeedGroupData);
               Grid.NeedGroups+=new ComponentArt.Web.UI.Grid.NeedGroupsEventHandler(Grid_NeedGroups);
               Grid.GroupingMode = ComponentArt.Web.UI.GridGroupingMode.OnDemandManual;
           }
           else
           {
               Grid.ManualPaging = false;
           }
           using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
           {
            // make sure thw grid is added
            AddGridControl();
            // I dislike having to do this in the load function because it might not be done as early as I wish, but it is
            // due to some strangeness with how .NET locks down sub objects of an element once it has been added so
            // we need adion later than when child controls are added before we can give it custom call backs.
            if (!UseInternalGridCallback && columnCallback != null)
            {
                // Custom callback handlers are attached here rather than in child control
                // creation, and only when the grid does not use the internal callback.
                foreach (ComponentArt.Web.UI.CallBack.CallbackEventHandler handler in _ColumnUpdateCallbackHandler)
                {
                   columnCallback.Callback += handler;
                }
            }
            if (this.Page.IsPostBack)
            {
               // The client keeps the advanced search state in hidden fields. Anything but "shown"
               // collapses the panel, and a criteria count that does not parse falls back to 0.
               if (advancedSearchStateHiddenField.Value == "shown")
               {
                   ShowAdvancedSearchContent = true;
               }
               else
               {
                   ShowAdvancedSearchContent = false;
               }
               try
               {
                   CriteriaCount = int.Parse(advancedSearchCriteriaCountHiddenField.Value);
               }
               catch (Exception)
               {
                   CriteriaCount = 0;
               }
               if (refreshIntervalHiddenField.Value.Length > 0)
               {
                  int refreshinterval = int.Parse(refreshIntervalHiddenField.Value);
                  // A negative refresh interval is ignored, and the previous value stays.
                  if (refreshinterval >= 0)
                  {
                     RefreshInterval = refreshinterval;
                  }
               }
               if (autoRefreshHiddenField.Value.Length > 0)
               {
                  // Only the text "true", in any case and ignoring spaces, turns auto refresh on.
                  // Any other non-empty value turns it off.
                  string value = autoRefreshHiddenField.Value.Trim().ToLower();
                  AutoRefresh = value.Equals("true");
               }
            }
            // only perform the synchronization once - we don't want to have to save this collection so duplicates
            // aren't created on post back
            if (Grid.Levels[0].Columns.Count > 0 && this.GridControlColumns.Count == 0)
            {
               // The columns are synchronised only while the runtime collection is empty. The
               // collection is not saved across requests, so this avoids adding duplicates on
               // postback.
               this.GridControlColumns.SynchronizeColumns();
            }
            foreach (Control control in AdvancedSearchHeaderControls)
            {
                advancedSearchHeaderControlsCell.Controls.Add(control);
            }
            // add additional toolbar buttons
            if (AdditionalRightControls.Count > 0)
            {
                foreach (Control extraControl in AdditionalRightControls)
                {
                    TableCell tmpCell = new TableCell();
                    tmpCell.Controls.Add(extraControl);
                    tableAdditionalRightControls.Rows[0].Cells.Add(tmpCell);
                }
            }
            if (ShowAddRemoveColumns)
            {
                foreach (GridAddRemoveColumnItem column in GridAddRemoveColumnItems)
                {
                    ComponentArt.Web.UI.MenuItem columnMenuItem = new ComponentArt.Web.UI.MenuItem();
                    if (!string.IsNullOrEmpty(column.HeaderText))
                    {
                        columnMenuItem.Text = column.HeaderText;
                    }
                    else
                    {
                        columnMenuItem.Text = column.DataField;
                    }
                    // Each menu item toggles its column by the displayed text, which is the header
                    // text or, without one, the data field.
                    columnMenuItem.ClientSideCommand = ClientID + ".toggleColumnVisibility('" + HttpUtility.JavaScriptStringEncode(columnMenuItem.Text) + "');";
                    // all items get added to the 'parent' sub menu
                    columnMenu.Items[0].Items.Add(columnMenuItem);
                }
            }
            // add the action menu
            deleteButtonSeparator.ID = "deleteButtonSeparator";
            // now, add the rest of our toolbar buttons
            bool showSeparator = false;
            // The separator before Delete is shown only if some button is visible already, or if
            // Actions or Edit was added. It is never the first toolbar item.
            foreach (Control ctrl in Toolbar.ToolbarButtons)
            {
                if (ctrl.Visible)
                {
                    showSeparator = true;
                    break;
                }
            }
            if (ShowActions)
            {
                showSeparator = true;
                actionsButton.RightIconUrl = ResourceDealer.GetResourceLink("drop_down.gif", "MenuButtonControl");
                actionsButton.DisabledRightIconUrl = ResourceDealer.GetResourceLink("drop_down_disabled.gif", "Common");
                actionsButton.Text = this.rm.GetString("actions");
                actionsButton.ID = "ATR_Act";
                actionsButton.ToolTip = this.rm.GetString("actionsTip");
                actionsButton.LeftIconUrl = ResourceDealer.GetResourceLink("icon_actions.gif", "ToolbarControl");
                actionsButton.DisabledLeftIconUrl = ResourceDealer.GetResourceLink("icon_actions_disabled.gif", "ToolbarControl");
                actionsButton.Enabled = EnableActionsButton;
                Toolbar.ToolbarButtons.Add(actionsButton);
            }
            if (ShowEdit)
            {
                showSeparator = true;
                editButton.IconUrl = ResourceDealer.GetResourceLink("icon_edit.gif", "ToolbarControl");
                editButton.DisabledIconUrl = ResourceDealer.GetResourceLink("icon_edit_disabled.gif", "ToolbarControl");
                editButton.IconHoverUrl = ResourceDealer.GetResourceLink("icon_edit_hover.gif", "ToolbarControl");
                editButton.ToolTip = rm.GetString("editTip");
                editButton.ID = "btnToolbarEdit";
                editButton.Enabled = EnableEditButton;
                Toolbar.ToolbarButtons.Add(editButton);
            }
            if (ShowDelete)
            {
                if (this.Toolbar.ToolbarButtons.Count > 0)
                {
                    if (showSeparator)
                    {
                        this.Toolbar.ToolbarButtons.Add(deleteButtonSeparator);
                    }
                }
                deleteButton.IconUrl = ResourceDealer.GetResourceLink("icon_delete.gif", "ToolbarControl");
                deleteButton.IconHoverUrl = ResourceDealer.GetResourceLink("icon_delete_hover.gif", "ToolbarControl");
                deleteButton.ToolTip = rm.GetString("deleteTip");
                deleteButton.ID = "btnToolbarDelete";
                deleteButton.DisabledIconUrl = ResourceDealer.GetResourceLink("icon_delete_disabled.gif", "ToolbarControl");
                deleteButton.CssClassHover = "ToolbarButtonHover";
                deleteButton.Enabled = EnableDeleteButton;
                Toolbar.ToolbarButtons.Add(deleteButton);
               }
               // check for our details panel toggle button
               if (EnableDetailsPanel && ShowDetailsCheckbox)
               {
                  showDetailsPanelCheckbox.ID = "chkShowDetailsPanel";
                  showDetailsPanelCheckbox.Text = this.rm.GetString("ShowDetails");
                  showDetailsPanelCheckbox.ToolTip = rm.GetString("ShowDetailsTip");
                  Toolbar.MiddleControls.Add(showDetailsPanelCheckbox);
            }
            // check for our add remove column info
            if (!ShowAddRemoveColumns)
            {
                // Optional toolbar parts are built in OnInit for every request and removed here
                // when switched off. The layout is then the same each time before trimming.
                tableSearch.Rows[0].Cells.Remove(addRemoveColumnsCell);
            }
            // check for search
            if (!AllowSearching)
            {
                this.Toolbar.RightControls.Remove(tableSearch);
            }
            // check for grouping
            if (!AllowGrouping || !EnableManualPagingMode)
            {
               groupByCell.Controls.Remove(groupByColumns);
               tableSearch.Rows[0].Cells.Remove(groupByCell);
            }
            // check for search text
            if (!ShowSearch)
            {
                innerSearchTable.Rows[0].Cells.Remove(searchTextBoxCell);
            }
            // remove our additional controls from the toolbar
            if (AdditionalRightControls.Count <= 0)
            {
                this.Toolbar.RightControls.Remove(tableAdditionalRightControls);
            }
            // automatic data keys cannot perform paraxial updates.  For now, we will ban these
            if (_DataKeyField == "awc_dkf" && EnableAutomaticDataKeyField || _DataKeyField != "awc_dkf" && !string.IsNullOrEmpty(_DataKeyField))
            {
               Grid.Levels[0].DataKeyField = _DataKeyField;
            }
            if (EnableManualPagingMode)
            {
               // check if we have a sort, if we do then set it...
               tmp = Context.Session[getSortSessionKeyName() + "_Column"];
               if (tmp != null && tmp is string)
               {
                   SortBy = (string)tmp;
               }
               tmp = Context.Session[getSortSessionKeyName() + "_Direction"];
               if (tmp != null && tmp is System.Web.UI.WebControls.SortDirection)
               {
                  SortOrder = (System.Web.UI.WebControls.SortDirection)tmp;
               }
               // In manual paging, sort and filter are read back here because OnNeedDataSource
               // builds each page from SortBy and FilterBy.
               FilterBy = GetSessionCachedFilter();
            }
            // Now, make sure anything else gets performed
            base.OnLoad(e);
         }
        }

        /// <summary>
        /// Handles the <see cref="E:System.Web.UI.Control.Init"></see> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnInit"))
            {
                // first, check if we are a brand new request.  If we are, make sure that our stored
                // cached filter is wipped.
                if (EnableManualPagingMode && !IsCallback)
                {
                    FilterBy = "";
                    string cachedKey = GetProperSessionKeyName() + "_StoredFilter";
                    this.Context.Session[cachedKey] = "";
                }
                if (!this.Page.IsPostBack && !IsCallback)
                {
                    // same with wiping any cached data
                    ClearGridDataCache();
                    string cachedkey = GetProperSessionKeyName() + "_StoredFilter";
                    this.Context.Session[cachedkey] = "";
                }


                // Child controls must exist before the search and refresh tables are built into
                // the toolbar.
                EnsureChildControls();
                // special case the search box
                if (Toolbar.RightControls.Count > 0)
                {
                    ToolbarSeparatorControl sepCtrl = new ToolbarSeparatorControl();
                    Toolbar.RightControls.Add(sepCtrl);
                }

                //Changes to make the search bar look like the bar on the left, which has a border...
                tableSearch.BorderWidth = new Unit("0px");
                tableSearch.BorderColor = System.Drawing.Color.Green;
                tableSearch.CellPadding = 0;
                tableSearch.CellSpacing = 0;
                tableSearch.Attributes.Add("padding", "0px");
                //I just copied pretty much what was done with the andvance search bar, maybe it could have been done better
                TableRow trSearch = new TableRow();

                addRemoveColumnsCell = new TableCell();
                addRemoveColumnsCell.ID = "gctcAddRemoveColumnsCell";
                addRemoveColumnsCell.Controls.Add(columnMenu);
                trSearch.Cells.Add(addRemoveColumnsCell);
                groupByCell = new TableCell();
                groupByCell.Controls.Add(groupByColumns);
                trSearch.Cells.Add(groupByCell);
                searchCell = new TableCell();
                trSearch.Cells.Add(searchCell);

                innerSearchTable = new Table();
                innerSearchTable.BorderWidth = new Unit("0px");
                innerSearchTable.CellPadding = 0;
                innerSearchTable.CellSpacing = 0;
                TableRow innerRow = new TableRow();


                searchTextBoxCell = new TableCell();
                searchTextBox.ID = "SearchBox";
                searchTextBox.Text = this.SearchText;
                // The search box starts with the SearchText prompt, and focusing it empties the
                // box only while it still shows that prompt.
                searchTextBox.Attributes.Add("onfocus", "this.value == '" + SearchText + "' ? this.value = '' : '';");
                searchTextBoxCell.Controls.Add(searchTextBox);
                innerRow.Cells.Add(searchTextBoxCell);
                //open search button
                advancedSearchCell = new TableCell();
                advancedSearchCell.Attributes.Add("style", "padding:0px;");
                advancedSearchCell.Width = new Unit("1px");
                advancedSearchCell.ToolTip = rm.GetString("AdvancedSearch");
                advancedSearchCell.Controls.Add(advancedSearchButton);
                innerRow.Cells.Add(advancedSearchCell);
                innerSearchTable.Rows.Add(innerRow);
                searchCell.Controls.Add(innerSearchTable);
                tableSearch.Rows.Add(trSearch);
                // now, move over our search elements:
                this.Toolbar.RightControls.Add(tableSearch);               

                tableRefresh = new Table();
                tableRefresh.CellPadding = 0;
                tableRefresh.CellSpacing = 0;
                tableRefresh.BorderWidth = 0;

                TableRow trRefresh = new TableRow();
                refreshButtonCell.ID = "RefreshCell";
                refreshButtonCell.Attributes.Add("style", "padding-left:6px;");
                refreshButtonCell.Controls.Add(caRefreshMenu);
                caRefreshMenu.ToolTip = rm.GetString("Refresh");
                trRefresh.Cells.Add(refreshButtonCell);

                refreshDropdownCell.ID = "RefreshDropdownCell";
                refreshDropdownCell.Attributes.Add("style", "padding-left:0px;");
                refreshDropdownCell.Controls.Add(caRefreshMenuDropdown);
                trRefresh.Cells.Add(refreshDropdownCell);

                tableRefresh.Rows.Add(trRefresh);
                Toolbar.RightControls.Add(tableRefresh);
                
                //moved below the search

                this.Toolbar.RightControls.Add(tableAdditionalRightControls);
                base.OnInit(e);
            }
        }

        /// <summary>
        /// Clears the grid search.
        /// </summary>
        public void ClearSearch()
        {
            SearchText = rm.GetString("SearchText");
            Grid.Filter = string.Empty;
            ((System.Data.DataSet)GetDataSource()).Tables[0].DefaultView.RowFilter = string.Empty;
            this.Grid.DataBind();
            if (EnableManualPagingMode)
            {
                ManualPagingRecordCount = ((DataSet)DataSource).Tables[0].Rows.Count;
                SetGridRecordCount();
            }
        }

        #region event handlers
        /// <summary>
        /// Event for the Group the grid event.
        /// </summary>
        private void OnGroup(Object sender, GridGroupCommandEventArgs oArgs)
        {
            Grid.GroupBy = oArgs.GroupExpression;
        }

        /// <summary>
        /// Gets the sanitized filter.
        /// </summary>
        /// <returns></returns>
        private string GetSanitizedFilter()
        {
            string filter = GetSessionCachedFilter();
            // finally, we will need to verify our filter and perform a sanitization
            // operation on it
            string[] splitFilters = filter.Split(new string[] { " OR " }, StringSplitOptions.None);

            List<string> trueFilters = new List<string>();
            // Now, see if we have that column
            DataSet tmpDataSet = (DataSet)GetDataSource();
            if (tmpDataSet != null && tmpDataSet.Tables.Count > 0)
            {
                foreach (string filterString in splitFilters)
                {
                    // should look like: ([Test Column] LIKE '%22%')
                    // get the index of the left bracket...
                    int firstLeftBracket = filterString.IndexOf("[") + 1;
                    int firstRightBracket = filterString.IndexOf("]") - 1;
                    int tmpLength = firstRightBracket - firstLeftBracket + 1;
                    if (tmpLength > 0)
                    {
                        string columnName = filterString.Substring(firstLeftBracket, tmpLength);
                        if (tmpDataSet.Tables[0].Columns.Contains(columnName))
                        {
                            trueFilters.Add(filterString);
                        }
                    }
                }
            }

            string filterReturn = "";
            for (int c = 0; c < trueFilters.Count; c++)
            {
                filterReturn += trueFilters[c];
                if (c < trueFilters.Count - 1)
                {
                    filterReturn += " OR ";
                }
            }
            return filterReturn;
        }

        /// <summary>
        /// Gets the sanitized Sort.
        /// </summary>
        /// <returns></returns>
        private string GetSanitizedSort()
        {
            // The text after the last space must be exactly ASC or DESC, and the text before it
            // must name a column of the first table. For example, "Name DESC" splits at 4 into
            // "Name" and "DESC". Anything else gives an empty sort.
            string sort = GetSessionCachedSort();
            // finally, we will need to verify our sort and perform a sanitization
            // operation on it
            string[] splitSort = new string[2];
            // do a quick and dirty split on the last value in the string.  Strings will look like
            // columnname ASC
            int index = sort.LastIndexOf(" ");
            if (index > 0 && index < sort.Length - 1)
            {
                splitSort[1] = sort.Substring(index + 1);
                if (splitSort[1] == "ASC" || splitSort[1] == "DESC")
                {
                    splitSort[0] = sort.Substring(0, index);
                }
            }
            // Now, see if we have that column
            if (splitSort[0] != null)
            {
                // do we have that column in our filter?
                DataSet tmpDataSet = (DataSet)GetDataSource();
                if (tmpDataSet != null && tmpDataSet.Tables.Count > 0 && tmpDataSet.Tables[0].Columns.Contains(splitSort[0]))
                {
                    return sort;
                }
            }
            return "";
        }

        private string GetSessionCachedFilter()
        {
            string filter = string.Empty;
            // lets presume no one is using a column named "existingcolumnstring"
            string cachedKey = GetProperSessionKeyName() + "_StoredFilter";
            object tmp = Context.Session[cachedKey];
            if (tmp != null && tmp is string)
            {
                filter = (string)tmp;
            }
            return filter;
        }

        private string GetSessionCachedSort()
        {
            string sort = string.Empty;
            string cachedKeyColumnName = getSortSessionKeyName() + "_Column";
            string cachedKeyColumnDirection = getSortSessionKeyName() + "_Direction";
            object tmp = Context.Session[cachedKeyColumnName];
            object tmpDirection = Context.Session[cachedKeyColumnDirection];
            if (tmp is string && !string.IsNullOrEmpty((string)tmp))
            {
                sort = (string)tmp;
                // The direction text comes from SortOrder, not from the stored session value. When
                // the stored direction is not a SortDirection, it is ASC.
                if (tmpDirection is System.Web.UI.WebControls.SortDirection && tmpDirection != null)
                {
                    sort += " " + (SortOrder == System.Web.UI.WebControls.SortDirection.Ascending ? "ASC" : "DESC");
                }
                else
                {
                    sort += " ASC";
                }
            }
            return sort;
        }

        /// <summary>
        /// Event for the Filter the grid event.
        /// </summary>
        private void OnFilter(Object sender, GridFilterCommandEventArgs oArgs)
        {
            //for some reason the component art code doesn't take this into account
            string filter = oArgs.FilterExpression;
            // The column name is put in brackets, so names with spaces still parse in a DataTable
            // filter. For example, "(Test Column LIKE '%22%')" becomes "([Test Column] LIKE
            // '%22%')". It is then stored in session, where GetSanitizedFilter reads it back.
            filter = System.Text.RegularExpressions.Regex.Replace(filter, @"\((.*?) LIKE '\%(.*?)\%'\)", "([$1] LIKE '%$2%')");
            string cachedKey = GetProperSessionKeyName() + "_StoredFilter";
            this.Context.Session[cachedKey] = filter;
            Grid.Filter = filter;
            FilterBy = filter;
        }

        /// <summary>
        /// Event for the Page Index Changed grid event.
        /// </summary>
        private void OnPageIndexChanged(Object sender, GridPageIndexChangedEventArgs args)
        {
            Grid.CurrentPageIndex = args.NewIndex;
        }

        /// <summary>
        /// Event for the Scroll grid event.
        /// </summary>
        private void OnScroll(Object sender, GridScrollEventArgs args)
        {
            Grid.RecordOffset = args.RecordOffset;
        }

        /// <summary>
        /// Event for the Sort grid event.
        /// </summary>
        private void OnSort(Object sender, GridSortCommandEventArgs args)
        {
            // Only a sort expression ending in ASC or DESC, with a non-empty column, is saved to
            // session. The direction is saved as a SortDirection value.
            Grid.Sort = args.SortExpression;
            // store the column and sort order for later retrieval
            int index = args.SortExpression.LastIndexOf(" ");
            if (index > 0 && index < args.SortExpression.Length - 1)
            {
                string tmpSort = args.SortExpression.Substring(index + 1);
                if (tmpSort == "ASC" || tmpSort == "DESC")
                {
                    string column = args.SortExpression.Substring(0, index);
                    if (column.Length > 0)
                    {
                        Context.Session[getSortSessionKeyName() + "_Column"] = column;
                        Context.Session[getSortSessionKeyName() + "_Direction"] = (tmpSort == "ASC" ? System.Web.UI.WebControls.SortDirection.Ascending : System.Web.UI.WebControls.SortDirection.Descending);
                        SortBy = column;
                        SortOrder = (tmpSort == "ASC" ? System.Web.UI.WebControls.SortDirection.Ascending : System.Web.UI.WebControls.SortDirection.Descending);
                    }
                }
            }
            System.Data.DataSet sortDataSet = (System.Data.DataSet)GetDataSource();
            if (sortDataSet != null)
            {
                sortDataSet.Tables[0].DefaultView.Sort = args.SortExpression;
            }
        }

        /// <summary>
        /// Event for the Need Data Source grid event.
        /// </summary>
        private void OnNeedDataSource(Object sender, EventArgs oArgs)
        {
            // Manual paging cuts the data down to one page here. Rows are filtered and sorted into
            // a copy first, so the cached data is not changed by paging.
            if (EnableManualPagingMode)
            {
                DataSet tmpDataSet = (DataSet)GetDataSource();
                if (tmpDataSet != null)
                {
                    DataSet newDataSet = new DataSet();
                    // first, filter the data...
                    if (!string.IsNullOrEmpty(SortBy) || !string.IsNullOrEmpty(FilterBy))
                    {
                        string sor = "";
                        if (!string.IsNullOrEmpty(SortBy))
                        {
                            sor = SortBy + " " + (SortOrder == System.Web.UI.WebControls.SortDirection.Ascending ? "ASC" : "DESC");
                        }
                        DataRow[] tmpRows = tmpDataSet.Tables[0].Select(FilterBy, sor);
                        newDataSet = tmpDataSet.Clone();
                        foreach (DataRow row in tmpRows)
                        {
                            newDataSet.Tables[0].ImportRow(row);
                        }
                    }
                    else {
                        newDataSet = tmpDataSet.Copy();
                    }
                    // NEW rowcounter stuff

                    ManualPagingRecordCount = newDataSet.Tables[0].Rows.Count;
                    // An offset at or past the end moves back one page from the end, but not below
                    // zero. For example, with 100 rows, offset 120 and page size 10, the offset
                    // becomes 90.
                    if (Grid.RecordOffset >= newDataSet.Tables[0].Rows.Count)
                    {
                        Grid.RecordOffset = Math.Max(0, newDataSet.Tables[0].Rows.Count - Grid.PageSize);
                    }
                    // should look like this:
                    // ____________oooooo______
                    // so, first, slim down the top:
                    int tmp = Math.Min(newDataSet.Tables[0].Rows.Count,
                       Grid.RecordOffset + Grid.PageSize);
                    // now, delete the bottom
                    int count = newDataSet.Tables[0].Rows.Count - tmp;
                    for (int c = 0; c < count; c++)
                    {
                        newDataSet.Tables[0].Rows.RemoveAt(tmp);
                    }
                    for (int c = 0; c < Grid.RecordOffset; c++)
                    {
                        newDataSet.Tables[0].Rows.RemoveAt(0);
                    }

                    Grid.DataSource = newDataSet;
                }
            }
            else
            {
                // Without manual paging the whole cached set is bound, and the grid pages it
                // itself.
                ContextCachedDataSet = GetDataSource();
                Grid.DataSource = ContextCachedDataSet;
            }
        }

        /// <summary>
        /// Event for the Need Rebind grid event.
        /// </summary>
        private void OnNeedRebind(Object sender, EventArgs oArgs)
        {
            // A rebind rebuilds the filter and sort from session, so changes made in event
            // handlers are checked against the cached columns.
            DoGridDataBind();
            if (EnableManualPagingMode)
            {
                SetGridRecordCount();
            }
        }
        #endregion

    }
}
