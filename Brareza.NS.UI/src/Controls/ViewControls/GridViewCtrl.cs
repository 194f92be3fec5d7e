/*
 * Shows a report's last query results in a paging grid with a paging control below it, and
 * registers the client scripts for copy, context menus and web-service filling. On each view-state
 * save it puts a ServiceData snapshot (report, view, home guid, page index and size) into a page
 * cache keyed by ReportID. View state itself carries only ReportID and the base state. On load it
 * reads ReportID back and recovers the report from the same cache. ServiceData then answers later
 * client calls for row data, item guids, copy text and drilldown context menus.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Runtime.CompilerServices;
using Brareza.Common;
using Brareza.Common.UI;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Profiling;
using Brareza.WebControls;
using ResourceManager = System.Resources.ResourceManager;
using UIUtilities = Brareza.Common.UIUtilities;
using GridView = Brareza.NS.StandardItems.Query.GridView;
using Parameter = Brareza.NS.StandardItems.Query.Parameter;

namespace Brareza.NS.UI.Controls.ViewControls
{
	[Guid("a215da41-1978-4e28-a4db-84d07583ea39")]
	[Obsolete("6.0 reporting will be removed at some future point.")]
	public class GridViewCtrl : BaseViewCtrl, IViewControl, IHandleDelayedQuery
	{
		/// <summary>
		/// Shared fallback view used by DataBind and SaveViewState whenever no View has been
		/// assigned.
		/// </summary>
		public static GridView DefaultView
		{
			get
			{
				return defaultView;
			}
		}

		private int	m_index;
        /// <summary>
        /// Created in the constructor through CreateGridAndPaging, so it exists before OnInit,
        /// DataBind or any forwarding property touches it.
        /// </summary>
        private ReportPagingGrid grid;
        protected PagingCtrl pagingCtrl;
        
        /// <summary>
        /// Report whose LastResults are bound; after a postback it is recovered from the page cache
        /// in LoadViewState, or stays null if the cache no longer holds the entry.
        /// </summary>
        private Report m_DataSource;
		private GridView m_View;

		private static GridView defaultView;
		/// <summary>
		/// Runs once per type and hides the "Guid" column in the shared default view, so any
		/// binding that falls back to it hides that column.
		/// </summary>
		static GridViewCtrl()
		{
			defaultView = new GridView();
			defaultView.HiddenColumns.Add("Guid");
		}

        public class NoVisibleColumns : BrireRenException
        {
            /// <summary>
            /// Passes the text "No columns" together with GridViewCtrl's full type name and
            /// assembly to the base exception.
            /// </summary>
            public NoVisibleColumns() : base("No columns", null, typeof(GridViewCtrl).FullName, typeof(GridViewCtrl).Assembly) {}
        }
    
        //==================================================
        [Serializable()]
        public class ServiceData : MarshalByRefObject, Brareza.NS.Utilities.ReportCache.IReportObject
        {
            /// <summary>
            /// Rough cost of one result cell used by Size; for example 10 columns by 500 rows gives
            /// 10 * 500 * 20 = 100,000 bytes.
            /// </summary>
            const int ApproxBytesPerCell = 20;
            /// <summary>
            /// Shared across all instances: incremented in the constructor, decremented in the
            /// finalizer, and logged with each change.
            /// </summary>
            static int s_instanceCount = 0;
            Report report;
            IView view;
            Guid homeGuid;
            /// <summary>
            /// Page index and page size of the grid at the moment of saving, used by ViewToDataSet
            /// to turn a row on the shown page into a result-set row.
            /// </summary>
            public int nCurrentPageIndex;
            public int nCurrentPageSize;

            public string ErrorContextInfo
            {
                get
                {
                    // The "B" format writes the report guid inside braces after the quoted report
                    // name.
                    return string.Format("Report: \"{0}\" {1}.", report.Name, report.Guid.ToString("B"));
                }
            }

            public ServiceData(Report report, IView view, Guid homeGuid, int nCurrentPageIndex, int nCurrentPageSize)
            {
                this.report = report;
                this.view = view;
                this.homeGuid = homeGuid;
                this.nCurrentPageIndex = nCurrentPageIndex;
                this.nCurrentPageSize = nCurrentPageSize;

				// The field initializer for m_reportObjectData runs before this constructor body,
				// so the object is already present when touched here.
				m_reportObjectData.Touch();

                s_instanceCount++;
                EventLog.ReportProfile(string.Format("GridViewCtrl.ServiceData increasing reference count {0}.", s_instanceCount));
            }

            public int ViewToDataSet(int nViewRow)
            {
                // Pages are zero-based and of equal size: with page index 2, page size 200 and
                // view row 5 the result is 2 * 200 + 5 = 405.
                return this.nCurrentPageIndex * this.nCurrentPageSize + nViewRow;
            }

            public Guid GetItemGuidFromSelectedRow(int row)
            {
                // Stays Guid.Empty when the row is missing or when any exception is thrown while
                // reading it, because the catch below swallows every error.
                Guid itemGuid = Guid.Empty;

                try
                {
                    // The row number goes straight to GetDataRow, which indexes the default view
                    // of the results, not through ViewToDataSet.
                    System.Data.DataRow dataRow = GetDataRow(row);
                    if (dataRow != null)
                    {
                        ItemHelper.GetItemGuidFromDataRow(dataRow, out itemGuid);
                    }
                }
                catch
                {
                }

                return itemGuid;
            }

            public void GetContextMenu(Uri applicationUrl, int row, out string[] localisedTextArray, out string[] absUrlArray, out string[] targetArray, out string[] windowArray)
            {
				m_reportObjectData.Touch();
                // Uses the report and home guid captured at save time, so the menu reflects the
                // state of the page that created this object.
                GridViewCtrl.GetContextMenu(applicationUrl, report, row, homeGuid, out localisedTextArray, out absUrlArray, out targetArray, out windowArray);
            }


            public DataRow GetDataRow(int row)
            {
                // Indexes the DataTable's default view, so the row follows that view's sort and
                // filter order; a null LastResults or an out-of-range row throws here.
                return report.LastResults.DefaultView[row].Row;
            }

            public string GetResultsForCopy()
            {
				m_reportObjectData.Touch();

                // Without results the copy text is empty; otherwise the stored view decides which
                // columns appear and how they are formatted.
                if (report.LastResults != null)
                {
                    DataView dataView = report.LastResults.DefaultView;
                    return view.ToCopyString(dataView);
                }

                return string.Empty;
            }

            public Report Report
            {
                get
                {
                    return report;
                }
            }

            ~ServiceData()
            {
                s_instanceCount--;
                EventLog.ReportProfile(string.Format("GridViewCtrl.ServiceData decreasing reference count {0}.", s_instanceCount));
            }

            private Brareza.NS.Utilities.ReportCache.ReportObjectData m_reportObjectData = new Brareza.NS.Utilities.ReportCache.ReportObjectData();
            public Brareza.NS.Utilities.ReportCache.ReportObjectData ReportObjectData
            {
                get
                {
                    return m_reportObjectData;
                }
            }

            /// <summary>
            /// Size estimate: 0 when there is no report or no results, otherwise columns times rows
            /// times ApproxBytesPerCell.
            /// </summary>
            public long Size
            {
                get
                {
                    long cacheSize = 0;

                    if (report != null && report.LastResults != null)
                    {
                        cacheSize += report.LastResults.Columns.Count * report.LastResults.Rows.Count * ApproxBytesPerCell;
                    }

                    return cacheSize;
                }
            }
        }

		public GridViewCtrl()
		{
			// Building children here, not in CreateChildControls, guarantees grid and pagingCtrl
			// exist before OnInit attaches the paging handlers.
			CreateGridAndPaging();
		}
		
		protected override void OnInit(EventArgs e)
		{
            // The monitor watches both the local and the global page cache; it is added and
            // checked before base initialization, so an exception from ThrowExceptionIfTimedOut
            // stops init before any paging handler is attached.
            CacheMonitorCtrl cacheMon = new CacheMonitorCtrl(new ICacheImp[] { ReportPageCache, GlobalPageCache });
            Controls.Add(cacheMon);
            cacheMon.ThrowExceptionIfTimedOut();

			base.OnInit(e);

            //
            // Event handling code.
            //
            pagingCtrl.OnNextClick += new EventHandler(pagingCtrl_OnClick);
            pagingCtrl.OnBackClick += new EventHandler(pagingCtrl_OnClick);

            pagingCtrl.OnPageListSelectedIndexChanged += new EventHandler(pagingCtrl_OnSelectedIndexChanged);
            pagingCtrl.OnRecordsPerPageListSelectedIndexChanged += new EventHandler(pagingCtrl_OnSelectedIndexChanged);
        }

        protected override void OnLoad(EventArgs e)
        {
            if (grid != null && !grid.AllowActiveX)
            {
                // Without ActiveX the paging dropdowns are told to delay their binding, which is
                // set here before base.OnLoad runs.
                pagingCtrl.DelayDropdownBinding = true;
            }

            base.OnLoad (e);
        }

		public override void DataBind()
		{
			// Without a data source nothing is bound and the grid keeps its previous hidden-column
			// list.
			if (m_DataSource != null)
			{
				EnsureChildControls();

				GridView viewToBindDataSourceTo = m_View == null ? defaultView : m_View;

				// redo the column visible information
				grid.HiddenColumns.Clear();

                foreach (string column in viewToBindDataSourceTo.HiddenColumns)
                {
                    grid.HiddenColumns.Add(column);
                }
                
				if (m_DataSource.LastResults != null)
                {
                    // The grid receives the whole DataSet plus the index of the result table
                    // inside it, not the table itself.
                    grid.DataSource = m_DataSource.LastResults.DataSet;
                    grid.DataSourceTableIndex = m_DataSource.LastResultsTableIndex;

                    grid.DataBind();
                }
            }
		}

        // open up the signature so that it can be overriden
        protected override ToolBarButton CreateToolBarButton()
        {
            ToolBarButton button = ToolBarButton.NewTableButton(this.Page);

            button.ID = "grid_ToolBarButton";

            return button;
        }

        /// -----------------------------------------------------------------------------
		/// <summary>
		/// Add buttons to grid control
		/// </summary>
		/// <param name="toolBar"></param>
		public override void OnAddButtonsToToolBar(IToolBar toolBar)
		{
			base.OnAddButtonsToToolBar (toolBar);

            // Runs after the base adds its buttons, so all four buttons exist and are switched on
            // for grid views.
            CopyButton.Enabled = true;
            FindButton.Enabled = true;
            RightClickButton.Enabled = true;
            FindAgainButton.Enabled = true;
		}

        /// <summary>
        /// The grid receives the value being set, before base.Height is changed.
        /// </summary>
        public override Unit Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                // The grid's own height follows the control only for browsers with full support;
                // other browsers change only the outer control.
                if (BrowserSupport.GetLevel(Context.Request.Browser) == BrowserSupportLevel.Full)
                {
                    Grid.Height = value;
                }
                base.Height = value;
            }
        }

        public override void FindAndSelect(string searchString, bool useRegex)
	    {
		    grid.FindAndSelect(searchString, useRegex);
	    }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Registered on every prerender while the paging control is visible, so the client can
            // update paging figures after the grid fills.
            RegisterPagingUpdateScript();

            if( BrowserSupport.GetLevel( Page.Request.Browser ) == BrowserSupportLevel.Downlevel )
            {
    			// GetCurrentMethod's reflected type is the declaring class, so resources and
    			// script names use GridViewCtrl even when a derived control runs this code.
    			Type resourceType = MethodBase.GetCurrentMethod().ReflectedType;

    			RenderScriptVarsBlock(ResourceMgr, resourceType.FullName);
    			RenderScriptBlock(ResourceMgr, resourceType.FullName);
    			RenderStartupScriptBlock(ResourceMgr, resourceType.FullName);
    			RenderWebServiceBlock(ResourceMgr, resourceType.FullName);
            }

            // Right-click menus need ActiveX, so without it the right-click button is both hidden
            // and disabled.
            if (!grid.AllowActiveX)
            {
                SetVisible( m_gridRightClickButton, false );
                SetEnabled( m_gridRightClickButton, false );
            }

            if (CopyButton != null)
            {
                // The report ID is written inside single quotes into the client handler that
                // copies grid contents.
                CopyButton.ClientScript = string.Format("javascript: GridCopy('{0}'); return false;", ReportID);
            }
        }

        /// <summary>
        /// State is the two-slot array written by SaveViewState: slot 0 holds the ReportID and slot
        /// 1 holds the base state. Any failure is wrapped in an BrireRenException.
        /// </summary>
        protected override void LoadViewState(object savedState)
		{
			try
			{
				object[] state = (object[])savedState;

                // A ReportID already set by the page takes priority over the one stored in view
                // state.
                if (ReportID == null)                
				    ReportID = (string)state[0];	

				if (m_DataSource == null)
				{
                    ServiceData serviceData;
                    // The same switch as in SaveViewState picks the cache, so load reads from the
                    // cache that save wrote to.
                    if (UIUtilities.UseLocalWebServices())
						serviceData = (ServiceData) ReportPageCache[ReportID];
                    else   
                        serviceData = (ServiceData)GlobalPageCache[ReportID];
					// A missing cache entry leaves m_DataSource null, after which DataBind binds
					// nothing.
					if (serviceData != null)
						m_DataSource = serviceData.Report;
				}

				base.LoadViewState (state[1]);
			}
			catch (Exception ex)
			{
				throw new BrireRenException("Error loading view state in GridViewCtrl", ex);
			}
		}

		protected override object SaveViewState() 
		{
            Guid homeGuid;
            // A HomeGuid query parameter wins over the report's own guid; a value that is not a
            // valid guid makes the Guid constructor throw a FormatException.
            if (Page.Request.QueryString["HomeGuid"] != null)
            {
                homeGuid = new Guid(Page.Request.QueryString["HomeGuid"]);
            }
            else
            {
                // With neither a query parameter nor a report, the home guid is Guid.Empty.
                homeGuid = m_DataSource != null ? m_DataSource.Guid : Guid.Empty;
            }

            // A fresh snapshot replaces any previous cache entry for this ReportID on every save,
            // recording the grid's current page index and page size.
            ServiceData storedData = new ServiceData(m_DataSource, m_View == null ? defaultView : m_View, homeGuid, grid.CurrentPageIndex, grid.PageSize);

            if (UIUtilities.UseLocalWebServices())
            {
                ReportPageCache[ReportID] = storedData;
            }
            else
            {
                GlobalPageCache[ReportID] = storedData;
            }

            // this is the stuff we're storing in our view state
			object[] state = new object[2];
			state[0] = ReportID;
			state[1] = base.SaveViewState();
					
			return state;
		}

        void pagingCtrl_OnClick(object sender, EventArgs e)
        {
            if (grid != null && !grid.AllowActiveX)
            {
                DataBind();
            }
        }

        void pagingCtrl_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (grid != null && !grid.AllowActiveX)
            {
                DataBind();
            }
        }

		#region IViewControl Implementation

        public string BasePath
        {
            get
            {
                // The base path is derived from the request URL without its query string.
                return UIUtilities.BasePath(Page.Request.Url.GetLeftPart(UriPartial.Path));
            }
        }

	    public override IReport DataSource
		{
            get { return m_DataSource; }
            // The cast throws an InvalidCastException for any IReport that is not a Report.
            set { m_DataSource = (Report)value; }
		}
		
		public override IView View  
		{
            get { return m_View; }
            // The cast throws an InvalidCastException for any IView that is not a GridView.
            set { m_View = (GridView)value; }
		}
		
		public override int index 
		{
            get { return m_index; }
            set { m_index = value; }
		}
		
		public override Guid BaseGuid
		{
			get
			{
                // Guid reads and writes go straight to the grid; EnsureChildControls makes sure
                // the grid is ready first.
                EnsureChildControls();

				return grid.BaseGuid;
			}
			set
			{
                EnsureChildControls();

				grid.BaseGuid = value;
			}
		}		
		
 		[Obsolete]
		public override string BaseName
		{
			get
            {
                EnsureChildControls();

                // The name is just the grid's base guid as a string, and the setter parses it
                // back, throwing on text that is not a guid.
                return grid.BaseGuid.ToString();
            }
			set
            {
                EnsureChildControls();

                grid.BaseGuid = new Guid(value);
            }
		}
		
		public bool FitRowData
		{
			get
			{
				// Reads the inner flex grid directly; the grid always exists because the
				// constructor creates it.
				return grid.flexGrid.FitRowData;
			}
			set
			{
				grid.flexGrid.FitRowData = value;
			}
		}
		
		public ReportPagingGrid Grid
		{
			get
			{
                EnsureChildControls();

                return grid;
			}
		}
		
		public PagingCtrl PagingControl
		{
			get
			{
				return pagingCtrl;
			}
		}
		
		public override string ReportID
		{
			get
			{
				return base.ReportID;
			}
			set
			{
				// The base keeps the value and the grid receives the same ID, so the grid and the
				// scripts that use ReportID agree.
				base.ReportID = value;

                EnsureChildControls();

				grid.ReportID = ReportID;
			}
		}
		
        public bool SingleSelect
        {
            get
            {
                // Goes through Grid, not the field, so EnsureChildControls runs first.
                return Grid.SingleSelect;
            }
            set
            {
                Grid.SingleSelect = value;
            }
        }
        #endregion

        private void CreateGridAndPaging()
		{
            // The reflected type is fetched and discarded.
            _ = MethodBase.GetCurrentMethod().ReflectedType;

            base.CreateChildControls();

            //
			// Create controls and controls' layout.
			//
			// ********** row 1 - grid ************

//  Make the control layout look pretty.
            this.Controls.Add( new LiteralControl("\r\n\t\t\t\t<table width='100%' border='0' cellpadding='0' cellspacing='0'> \r\n\t\t\t\t\t<tr> <!-- grid -->\r\n\t\t\t\t\t\t<td width='100%'><span id='debugWindow'></span>") );
            grid = new ReportPagingGrid();
            grid.ID = "grid";
            grid.Width = System.Web.UI.WebControls.Unit.Percentage(100);

            // ActiveX starts on; the non-ActiveX branches in OnLoad, OnPreRender and the paging
            // handlers apply only after this is switched off.
            grid.AllowActiveX = true;
			grid.AutoGenerateColumns = true;

			// Saved row count: no setting gives 200 rows; zero or negative (for example "0") gives
			// grid page size 200 and flex grid page size -1; otherwise the saved number is used. A
			// non-numeric saved value makes Int32.Parse throw.
			object saved = UserSettings.LoadSettings("PagingRowsVisible");
			if (saved == null)
				grid.PageSize = 200;
			else
			{
				int savedRowCount = Int32.Parse(saved.ToString());
				if (savedRowCount <= 0)
				{
					grid.PageSize = 200;
					grid.flexGrid.PageSize = -1;
				}
				else
					grid.PageSize = savedRowCount;
			}

            // Usually null during construction, in which case the ReportID setter passes the value
            // to the grid later.
            if (ReportID != null)
				grid.ReportID = ReportID;
            this.Controls.Add( grid );
	        // Double clicks on the grid are raised again from this control through DoubleClick.
	        grid.DoubleClick += new EventHandler(grid_DoubleClick);
//  Make the control layout look pretty.
            this.Controls.Add( new LiteralControl("\r\n\t\t\t\t\t\t</td> \r\n\t\t\t\t\t</tr> \r\n\t\t\t\t\t<tr> \r\n\t\t\t\t\t\t<td> <!--paging -->") );
            pagingCtrl = new PagingCtrl();
            pagingCtrl.ID = "pagingCtrl";
            this.Controls.Add( pagingCtrl );
            // The paging control reads its paging state from the grid itself.
            pagingCtrl.DataSource = grid;
//  Make the control layout look pretty.
            this.Controls.Add( new LiteralControl("\r\n\t\t\t\t\t\t</td> \r\n\t\t\t\t\t</tr> \r\n\t\t\t\t</table>") );
		}

		protected void RenderScriptVarsBlock( ResourceManager rm, string typeName )
		{
			// Get the script vars block
			string scriptVarsBlock = rm.GetString( "PopupScriptVarsBlock_nonlocalized" );
			// A missing or empty resource stops rendering with an InvalidOperationException
			// instead of emitting a broken script.
			if(scriptVarsBlock == null || scriptVarsBlock.Length == 0)
			{
				throw new InvalidOperationException("ScriptVarsBlock resource not found");
			}
			// Placeholder {0} receives the client ID and {1} the localized context-menu error
			// text.
			scriptVarsBlock = string.Format(scriptVarsBlock, this.ClientID, rm.GetString("GetReportContextMenuError"));

			// output script vars block
            string scriptVarsBlockName = this.ClientID + "_ScriptVars";
            // Keyed by client ID, so each instance registers its variables once and several grids
            // on a page do not collide.
            if( !Page.ClientScript.IsClientScriptBlockRegistered( typeof(GridViewCtrl), scriptVarsBlockName ) )
            {
                Page.ClientScript.RegisterClientScriptBlock( typeof(GridViewCtrl), scriptVarsBlockName, scriptVarsBlock);
            }
		}

		protected void RenderScriptBlock( ResourceManager rm, string typeName )
		{
			// Get the script block
			string scriptBlock = rm.GetString( "PopupScriptBlock_nonlocalized" );
			if(scriptBlock == null || scriptBlock.Length == 0)
			{
				throw new InvalidOperationException("Script resource not found");
			}
            // Five values fill the template: client ID, base path, report ID, the client ID of the
            // selected-rows field and the page-guid function.
            scriptBlock = string.Format(scriptBlock, this.ClientID, this.BasePath, this.ReportID, grid.SelectedDataViewRowsClientID, PageGuidCtrl.BrarezaPageGuidFunction(this.Page));

			// output script block
            string scriptBlockName = this.ClientID + "_Script";
            if( !Page.ClientScript.IsClientScriptBlockRegistered( typeof(GridViewCtrl), scriptBlockName ) )
            {
                Page.ClientScript.RegisterClientScriptBlock( typeof(GridViewCtrl), scriptBlockName, scriptBlock);
            }

			// Render Grid's copy script block
			string applicationPath = UIUtilities.UseLocalWebServices() ? this.Page.Request.ApplicationPath.TrimEnd('/') + "/" : "/Brareza/NS/";
			string grid_Copy_ScriptBlock = rm.GetString("ScriptGridCopy_nonlocalized");
			string clipboardLoadingData = rm.GetString("ClipboardLoadingData");
			string clipboardCopyCompleted = rm.GetString("ClipboardCopyCompleted");
            grid_Copy_ScriptBlock = string.Format(grid_Copy_ScriptBlock, applicationPath, PageGuidCtrl.BrarezaPageGuidFunction(this.Page), clipboardLoadingData, clipboardCopyCompleted);

            // The copy script uses a fixed key, so ASP.NET keeps only the first registration per
            // page and every grid shares it.
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(GridViewCtrl), "ScriptGridCopy", grid_Copy_ScriptBlock);
		}

		protected void RenderWebServiceBlock( ResourceManager rm, string typeName )
		{
			string jsWebServiceBlock = "\r\n" +
				"<script language=\"javascript\" src=\"/Brareza/NS/includes/XMLHttpRequest.js\" type=\"text/javascript\"></script>\r\n" +
				"<script language=\"javascript\" src=\"/Brareza/NS/includes/webservicecall.js\" type=\"text/javascript\"></script>";
			// The two include files use a fixed key and are emitted once per page, however many
			// grids are present.
			if ( ! Page.ClientScript.IsClientScriptBlockRegistered( typeof(GridViewCtrl), "_JSWebServiceBlock" ) )
			{
				Page.ClientScript.RegisterClientScriptBlock( typeof(GridViewCtrl), "_JSWebServiceBlock", jsWebServiceBlock );
			}

			// Get the script block
			string scriptWebServiceBlock = rm.GetString( "PopupWebServiceBlock_nonlocalized" );
			if(scriptWebServiceBlock == null || scriptWebServiceBlock.Length == 0)
			{
				throw new InvalidOperationException("WebServiceBlock resource not found");
			}
			// The template's only placeholder receives the fixed includes folder.
			scriptWebServiceBlock = string.Format(scriptWebServiceBlock, "/Brareza/NS/Includes/");

			// output script block
			string scriptWebServiceBlockName = this.ClientID + "_WebService";
			if( !Page.ClientScript.IsStartupScriptRegistered( typeof(GridViewCtrl), scriptWebServiceBlockName ) )
			{
				Page.ClientScript.RegisterStartupScript( typeof(GridViewCtrl), scriptWebServiceBlockName, scriptWebServiceBlock);
			}
		}

		protected void RenderStartupScriptBlock( ResourceManager rm, string typeName )
		{
			// Get the script block
			string startupScriptBlock = rm.GetString( "PopupStartupScriptBlock_nonlocalized" );
			if(startupScriptBlock == null || startupScriptBlock.Length == 0)
			{
				throw new InvalidOperationException("StartupScript resource not found");
			}
			// Placeholder {1} is always empty; the others carry the client ID, the flex grid's
			// element ID and a lowercase true or false for web-service filling.
			startupScriptBlock = string.Format(startupScriptBlock, this.ClientID, string.Empty, grid.flexGrid.gridId, grid.UseWebService ? "true" : "false");

			// output script block
			string startupScriptBlockName = this.ClientID + "_StartupScriptBlock";
			if( !Page.ClientScript.IsStartupScriptRegistered( typeof(GridViewCtrl), startupScriptBlockName ) )
			{
				Page.ClientScript.RegisterStartupScript( typeof(GridViewCtrl), startupScriptBlockName, startupScriptBlock.ToString() );
			}
		}

        /// <summary>
        /// Registers additional grid fill-from-webservice scripts, which will
        /// be rendered in PostFill. This function can be called multiple times
        /// to register multiple named scripts, none will overwrite another.
        /// There is no particular promised order of script evaluation - a
        /// specified script may occur before or after the grid fill script.
        /// </summary>
        /// <param name="name">a unique identifier for the script.</param>
        /// <param name="script">the script itself.</param>
        public void RegisterPostFillScript(string name, string script)
        {
            grid.RegisterPostFillScript(name, script);
        }

        private void RegisterPagingUpdateScript()
        {
            if (pagingCtrl.Visible)
            {
                // The three names tell the generated script which client values hold the total
                // rows, rows per page and page number.
                string script = pagingCtrl.GetClientUpdatePagingScript("totalRows", "numberRows", "pageNumber");

                // Using the client ID as the name gives each grid one paging script.
                RegisterPostFillScript(this.ClientID, script);
            }
        }

        /// <summary>
        /// Returns four parallel arrays where index i of each describes the same menu entry; with
        /// no usable drilldowns all four are empty.
        /// </summary>
        public static void GetContextMenu(Uri applicationUrl, Report report, int row, Guid homeGuid, out string[] localisedTextArray, out string[] absUrlArray, out string[] targetArray, out string[] windowArray)
        {
			StringCollection _localisedTextArray = new StringCollection();
			StringCollection _absUrlArray = new StringCollection();
			StringCollection _targetArray = new StringCollection();
			StringCollection _windowArray = new StringCollection();

            string detailString;
            string localisedText;
            string absUrl;
            string targetWindow;
            string window;

            // A missing report is logged and then thrown, so callers never receive arrays in this
            // case.
            if (report == null)
            {
                detailString = "Attempted to get tyhe context menu for a report that does not exist in the Cache.";
                EventLog.ReportError(detailString, "ReportCtrl/GetContextMenu");
                throw new BrireRenException(detailString);
            }
            else
            {
                // The row is looked up in the default view, matching GetDataRow, and throws if the
                // index is out of range.
                DataRow selectedRow = report.LastResults.DefaultView[row].Row;

                foreach( Drilldown dd in report.Queries.ActiveDrilldowns )
                {
                    // Resource drilldowns should be not be ever show up in the right click.  They are accessed only via double click.
                    if ( ! Brareza.NS.StandardItems.Query.KnownDrilldown.Is_ResourceDrilldown(dd) )
                    {
                        GetContextMenuItemFromDrilldown(applicationUrl, dd, report, selectedRow, homeGuid, out localisedText, out absUrl, out targetWindow, out window);

						_localisedTextArray.Add(localisedText);
						_absUrlArray.Add(absUrl);
						_targetArray.Add(targetWindow);
						_windowArray.Add(window);
                    }
                }

				localisedTextArray = new string[ _localisedTextArray.Count ];
				absUrlArray = new string[ _absUrlArray.Count ];
				targetArray = new string[ _targetArray.Count ];
				windowArray = new string[ _windowArray.Count ];

				_localisedTextArray.CopyTo( localisedTextArray, 0 );
				_absUrlArray.CopyTo( absUrlArray, 0 );
				_targetArray.CopyTo( targetArray, 0 );
				_windowArray.CopyTo( windowArray, 0 );
            }
        }

        private static void GetContextMenuItemFromDrilldown(Uri applicationUrl, Drilldown dd, Report report, DataRow selectedRow, Guid homeGuid, out string localisedText, out string absUrl, out string targetWindow, out string window)
        {
            Uri ddUrl = null;
            // The report's active parameters and the report guid are given to the drilldown before
            // its URL is built.
            dd.AddReportParameters(report.Queries.ActiveParameters);
            dd.FillSpecialParameter(report.Guid);

            try
            {
                Uri basePath = new Uri(UIUtilities.BasePath(applicationUrl.GetLeftPart(UriPartial.Path)));
                ddUrl = dd.GetUrl(basePath, selectedRow, report.Queries.ActiveParameters);
                absUrl = ddUrl.AbsoluteUri;
            }
            catch (UriFormatException expt)
            {
                EventLog.ReportError(string.Format("Invalid URL for drilldown. Drill down Name: '{0}'  Target: '{1}' Exception Message: '{2}'  ReportGuid: '{3}'  ", dd.Name, dd.Target, expt.Message, report.Guid), "ReportCtrl/RunDrilldown");
                // An invalid URL is logged and leaves absUrl null; the entry is still returned,
                // and the HomeGuid step below is skipped.
                absUrl = null;
            }

            // Only new-window drilldowns get their own target name; every other kind opens in the
            // current frame.
            targetWindow = dd.IsNewWindow ? dd.NewWindowTarget : "_self";

            // Same-window, new-window and unrecognised drilldowns all produce NewWindow; only modal
            // drilldowns produce ModalDialog.
            if (dd.IsSameWindow)
            {
				window = ContextMenuItemTarget.NewWindow.ToString();
            }
            else if (dd.IsNewWindow)
            {
                window = ContextMenuItemTarget.NewWindow.ToString();
            }
            else if (dd.IsModalWindow)
            {
                window = ContextMenuItemTarget.ModalDialog.ToString();
            }
            else
            {
                window = ContextMenuItemTarget.NewWindow.ToString();
            }

            // The label comes from GetDrilldownName, which falls back to the drilldown target when
            // no better name is found.
            localisedText = GetDrilldownName(dd);

            // Runs only for URLs marked isdrilldown that lack HomeGuid; both checks are
            // case-sensitive.
            if (absUrl != null && absUrl.IndexOf("HomeGuid") == -1 && absUrl.IndexOf("isdrilldown") != -1)
            {
                absUrl = absUrl + "&HomeGuid=" + homeGuid.ToString("D");

                string newURl = applicationUrl.ToString();
                // The current page URL is rebuilt without any savedguid argument, matched
                // case-insensitively. For example "page.aspx?SavedGuid=x&a=1" becomes
                // "page.aspx?a=1"; if savedguid was the only argument, the result ends in a bare
                // "?".
                if (newURl.ToLower().IndexOf("savedguid") > 0)
                {
                    NameValueCollection collection = UIUtilities.ConstructUrlParamNameValueCollection(newURl);
                    newURl = applicationUrl.AbsoluteUri.Split('?')[0];
                    
                    if (collection.Keys.Count > 0)
                        newURl += "?";                    

                    bool appendAmpersand = false;
                    foreach (string s in collection.Keys)
                    {
                        if (s.ToLower() != "savedguid")
                        {
                            if (appendAmpersand)
                                newURl += "&";

                            newURl += s + "=" + collection[s];
                            appendAmpersand = true;
                        }
                    }
                }

                // The current page's arguments are then appended to the drilldown URL.
                absUrl = UIUtilities.AppendArgsToUrl(absUrl, newURl);
            }
        }

        /// <summary>
        /// Naming order: an explicit Name; for a known report drilldown targeting itself, "level N"
        /// from ReportLevel or else the "self" text; for one targeting another report, that
        /// report's name; finally the drilldown's Target.
        /// </summary>
        private static string GetDrilldownName(Drilldown drilldown)
        {
            BrarezaResourceManager resourceMgr = new BrarezaResourceManager(typeof(ReportCtrl));

            string drilldownName = null;

            if (drilldown.Name != null && drilldown.Name != String.Empty)
            {
                drilldownName = drilldown.Name;
            }
            else if (drilldown is KnownDrilldown)
            {
                KnownDrilldown kDrilldown = (KnownDrilldown) drilldown;

                // To preserve backwards compatability we'll assume that all
                // KnownDrilldowns not currently included in Brareza
                // at this release will be report drilldowns.  This won't be the
                // case forever, but it is for now.
                if (kDrilldown.IsReportDrilldown)
                {
                    Parameter repParam = drilldown.Parameters["Report"];

                    if (repParam != null)
                    {
                       if (repParam is SpecialParameter && ((SpecialParameter)repParam).SpecialType == SpecialParameter.Type.Self)
                        {
                            // For example a parameter string "ReportLevel=3&x=1" is cut at "&" to
                            // "ReportLevel=3", and dropping the 12 characters of "ReportLevel="
                            // leaves "3", giving the level text followed by 3.
                            int index = drilldown.ParameterString.IndexOf("ReportLevel=");
                            if (index != -1)
                            {
                                string subStr = drilldown.ParameterString.Substring(index);
                                int index2 = subStr.IndexOf("&");

                                if (index2 != -1)
                                {
                                    subStr = subStr.Substring(0, index2);
                                }
                                subStr = subStr.Substring(12); // length of 'ReportLevel='  

                                try
                                {
                                    int level = Convert.ToInt32(subStr);

                                    drilldownName = resourceMgr.GetString("level") + " " + level.ToString();
                                }
                                catch (FormatException)
                                {
                                    // fall through and do the next thing
                                }
                            }

                            if (drilldownName == null)
                            {
                                drilldownName = resourceMgr.GetString("self");
                            }
                        }
                       else
                       {
                            try
                            {
                                // The parameter value is read as a report guid and the report is
                                // loaded; a value that is not a guid falls through to the Target
                                // fallback.
                                Guid reportGuid = new Guid(repParam.Value);
                                Report report = (Report)Item.GetItem(reportGuid);

                                return report.Name;
                            }
                            catch (FormatException)
                            {
                                // fall through and do the next thing
                            }
                       }
                    }
                }
            }

            return drilldownName == null ? drilldown.Target : drilldownName;
        }
        
        //==================================================
        // Double click support.
        //
        public event EventHandler DoubleClick;

        [ Bindable(true), Category("Behavior"), DefaultValue("false"), Description("Allows a postback for a double click on a row.") ]
        public bool AllowDoubleClickPostBack
        {
            // Both accessors call EnsureChildControls before forwarding the flag to the grid.
            get { EnsureChildControls(); return grid.AllowDoubleClickPostBack; }
            set { EnsureChildControls(); grid.AllowDoubleClickPostBack  = value; }
        }

        void grid_DoubleClick(object sender, EventArgs e)
        {
            // Raised only when a handler is attached, with this control, not the grid, as sender.
            if( DoubleClick != null ) DoubleClick(this, e);
        }

        public Brareza.NS.StandardItems.Query.QueryBase.DelayedQuery DelayedQueryObject
        {
            get
            {
                // Forwards the delayed query to the grid after making sure the grid exists.
                EnsureChildControls();

                return grid.DelayedQueryObject;
            }

            set
            {
                EnsureChildControls();

                grid.DelayedQueryObject = value;
            }
        }

        /// <summary>
        /// Not serialized; ResourceMgr rebuilds it on first use, creating it only once per instance
        /// under a lock on this control.
        /// </summary>
        [NonSerialized]
        private BrarezaResourceManager m_resMgr;
        private BrarezaResourceManager ResourceMgr
        {
            get
            {
                lock( this )
                {
                    if( m_resMgr == null )
                    {
                        m_resMgr = new BrarezaResourceManager( MethodBase.GetCurrentMethod().ReflectedType);
                    }
                }

                return m_resMgr;
            }
        }
	}
}
