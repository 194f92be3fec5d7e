/*
 * Shows a grid of software tasks and lets the user edit, rerun or clone them. Each row comes from
 * the stored procedure sp_SVWizardAndStatus and is reshaped into a DataSet whose column names are
 * localized resource strings. The rows are bound to a grid and narrowed through the DataView
 * RowFilter, built from a dropdown value and three posted task-type flags. Page_Init must fill the
 * column-name fields before Page_Load builds the schema, runs the query and builds filters,
 * because all three index columns by those names. On postback, hidden form fields set by client
 * script pick the action: navigate to a task's edit page, prepend a new run-now trigger to a
 * task's schedule XML, or clone a task onto a new collection of the resources that failed it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Xml;
using System.Web.UI;
using System.Text;
using System.Globalization;
using System.Threading;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.UI;
using Brareza.NS.UI.ContextMenus;
using Brareza.SV.Utilities;
using Brareza.SV.Constants;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.ViewControls;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.NSMessaging;
using Brareza.NS.StandardItems.Query;
using Brareza.SV.Tasks;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Reporting;
using Brareza.NS.Messaging;
using Brareza.NS.Presentation;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.SV.Resources;

namespace Brareza.SV.Web.Wizard 
{
	/// <summary>
	/// LaunchSVWizard is the page where SV Wizard Task or SV Task Status is launched.
	/// </summary>
	public class LaunchSVWizard : Brareza.NS.UI.Controls.PageCachePage
	{
        /// <summary>
        /// Set in Page_Load on every request: true when the user's effective privileges contain
        /// guidSWRDefinition, false otherwise.
        /// </summary>
        protected bool m_chkSWDInstall;
		/// <summary>
		/// Filled on first load by FillDDLists; each item's value is one of the fixed keys that
		/// GetFilterExpression compares against, such as "Past Week".
		/// </summary>
		protected DropDownList ddDateFilter;
		/// <summary>
		/// This and the next two check boxes are visible only when the same privilege check that
		/// sets m_chkSWDInstall succeeds; their captions are set in Page_Init.
		/// </summary>
		protected CheckBox chkRequestedByUser;
		protected CheckBox chkApprovedByAdministrator;
		protected CheckBox chkScheduledByAdministrator;
        /// <summary>
        /// HTML element that holds hidden fields to get Javascript value in Server side.
        /// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHidden;
		#region User Declaration
		/// <summary>
        /// myContextToolBar toolbar to hold the local Tasks Menu
		/// </summary>
        protected ToolBar contextToolBar;
		/// <summary>
        /// myViewAddToolBar toolbar to hold the view buttons.
		/// </summary>
        protected ToolBar viewAddToolBar;

        /// <summary>
        /// Button to display the local Tasks menu
        /// </summary>
        private ToolBarButton tbContextRightClick;        
        /// <summary>
        /// Control that the report gets displayed in.
        /// </summary>
        protected GridViewCtrl gridViewCtrl;
        /// <summary>
        /// HTML element that holds hidden fields to get Grid control ID in Server side.        
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbGridID;
        /// <summary>
        /// The control on the ASP.NET page that allows displaying errors on the page.
        /// </summary>
        protected ErrorCtrl errorControl;
        

        /// <summary>
        /// Builds the startup script blocks that bind grid Click and DblClick events to client
        /// functions in Page_Load.
        /// </summary>
        private StringBuilder script;
        /// <summary>
        /// Represent a collection of security privileges.
        /// </summary>
        protected PrivilegeCollection privileges;
        #endregion        

        #region Private Variables
                
        /// <summary>
        /// ResourceManagerEx object to get the encapsulated ResourceManager object for strings used the resource file LaunchSVWizard.
        /// </summary>
        protected ResourceManagerEx resMgrSVWizard = new ResourceManagerEx(typeof(LaunchSVWizard));
        /// <summary>
        /// ResourceManagerEx object to get the encapsulated ResourceManager object for strings used in the resource file SVTaskStatusGrid.
        /// </summary>
        protected ResourceManagerEx resMgrSVWizardStatusGrid = new ResourceManagerEx(typeof(SVTaskStatusGrid));
        /// <summary>
        /// Data set to store the data about the grid
        /// </summary>
        protected DataSet dsSVItemInfo = new DataSet("SVTaskItemInfo");        
        /// <summary>
        /// Stays false in this class, so the middle part of every HiddenGuid value written by
        /// GetData is "False".
        /// </summary>
        private bool m_bReRun = false;
        /// <summary>
        /// Static, so one value is shared by every instance of the page; CloneSVTaskAndNavigate
        /// assigns it from resources right before ReturnNextRerunSVTaskName formats a name with it.
        /// </summary>
        private static string NAME_FORMAT = string.Empty;
        /// <summary>
        /// Holds value of column name
        /// </summary>
        private string strTaskName = string.Empty;
		/// <summary>
		/// Holds value of column name
		/// </summary>
		private string strState = string.Empty;
		/// <summary>
		/// Holds value of column name
		/// </summary>
		private string strAppliesTo = string.Empty;
		/// <summary>
		/// Holds value of column name
		/// </summary>
		private string strFailures = string.Empty;
		/// <summary>
		/// Holds value of column name
		/// </summary>
		private string strNotRun = string.Empty;
		/// <summary>
		/// Holds value of column name
		/// </summary>
		private string strSuccess = string.Empty;
		/// <summary>
		/// Holds value of column name
		/// </summary>
		private string strScheduleOn = string.Empty;
		/// <summary>
		/// Holds value of column name
		/// </summary>
		private string strCreatedOn = string.Empty;        
        /// <summary>
        /// NavigationCtrl1
        /// </summary>
        protected NavigationCtrl NavigationCtrl1;
        #endregion

        /// <summary>
        /// this property gets the myViewAddToolBar whose value is viewAddToolBar ToolBar controller at this class
        /// </summary>
        public ToolBar myViewAddToolBar 
		{
			get 
			{
                return this.viewAddToolBar;
			}
		}
		/// <summary>
		/// this property gets the myContextToolBar whose value is contextToolBar ToolBar controller at this class
		/// </summary>
		public ToolBar myContextToolBar
		{
			get 
			{
				return contextToolBar;
			}
		}
		/// <summary>
		/// this property gets set the tbContextRightClick object which is ToolBarButton instance
		/// </summary>
		public ToolBarButton mytbContextRightClick
		{
			// Page_Init replaces this with a newly created tree right-click button before adding
			// it to the context toolbar.
			get { return tbContextRightClick; }
			set { tbContextRightClick = value; }
		}

		#region Page Methods

		/// <summary>
		/// Override OnInIt event of Page
		/// </summary>
        /// <param name="e">EventArgs</param>
		protected override void OnInit(EventArgs e)
		{
			// Handlers are attached before base.OnInit runs, because base.OnInit raises the Init
			// event; in the other order Page_Init would not run for this request.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{    
			this.Load += new EventHandler(Page_Load);
			this.Init += new EventHandler(Page_Init);	
        }


		/// <summary>
		/// Page Load event
		/// </summary>
		/// <param name="sender"><see cref="Object"/> </param>
		/// <param name="e"><see cref="EventArgs"/> </param>
		private void Page_Load(object sender, System.EventArgs e)
		{
		    // Privileges are read fresh on each request and kept in the protected field.
		    privileges = PrivilegePermission.GetEffectivePrivileges(); 

            // Shows or hides the three task-type check boxes together, and records the result in
            // m_chkSWDInstall.
            if (privileges.Contains(Brareza.SV.Constants.Guids.guidSWRDefinition))
            {
                chkApprovedByAdministrator.Visible = true;
                chkRequestedByUser.Visible = true;
                chkScheduledByAdministrator.Visible = true;
                m_chkSWDInstall = true;
            }
            else
            {
                m_chkSWDInstall = false;
                chkApprovedByAdministrator.Visible = false;
                chkRequestedByUser.Visible = false;
                chkScheduledByAdministrator.Visible = false;
            }

			// Of the exceptions thrown in this block, only ArgumentOutOfRangeException surfaces,
			// rethrown as the cache-timeout exception type; all others are swallowed without
			// logging here.
			try
			{
				// Marks the response as not cacheable, so every visit re-runs the query.
				NoCache();
				
				// Runs on every request, after Page_Init has set the localized column names; the
				// Contains checks inside make a repeated call add nothing.
				CreateItemInfoDataSetSchema(dsSVItemInfo);

				// First visit: fill the filter list, query and bind the grid, register the context
				// menu factory, then apply the default "Last 10" filter.
				if (!Page.IsPostBack) 
				{
					FillDDLists();

					// InitializeReport Object
					DummyReport myReport = null;
					DataTable dtItemInfo	=	new DataTable();

					// GetData returns an empty table, not null, when the query fails, so the
					// report is still created and the grid binds with no rows.
					dtItemInfo		=	this.GetData();

                    if(dtItemInfo != null)
                    {
                        myReport = new DummyReport(dtItemInfo);
                    }

					// Create View
					Brareza.NS.StandardItems.Query.GridView myView = new Brareza.NS.StandardItems.Query.GridView();

					// ItemGuid stays in the data for row lookups but is not shown as a column.
					myView.HiddenColumns.Add("ItemGuid");
					myReport.Queries.ActiveQuery.Views.Add(myView);
					this.gridViewCtrl.View = myView;

					this.gridViewCtrl.DataSource = myReport;
					this.gridViewCtrl.DataBind();

					// The grid finds its context menu factory by this GUID; the factory instance
					// is stored under the same GUID, lowercased, in the session-local cache when
					// local web services are used, or in the global page cache otherwise.
					this.gridViewCtrl.Grid.flexGrid.ContextMenuFactoryGuid = typeof(IVLContextMenuFactory).GUID;

					if(Brareza.Common.UIUtilities.UseLocalWebServices())
					{
						this.LocalSessionCache[typeof(IVLContextMenuFactory).GUID.ToString().ToLower()] = new IVLContextMenuFactory();
					}
					else
					{
						this.GlobalPageCache[typeof(IVLContextMenuFactory).GUID.ToString().ToLower()] = new IVLContextMenuFactory();
					}

					// "Last 10" becomes "[ID] <= 10", plus any task-type clause, which keeps the
					// first ten rows in the order the stored procedure returned them.
					string f = "Last 10";
					string g = this.GetFilterExpression(f);
					
					this.ApplyFilter(g);
					
				}
				else
				{

					// Each postback action is driven by its own hidden form field. Several can run
					// in one request, in this order: edit, rerun, clone, then re-filter.
					if(Request["tbGuidtoEdit"] != null)
					{
						string strGuid = Request["tbGuidtoEdit"];;
						if (strGuid != "")
						{
                            // A value that is not a valid GUID makes the constructor throw, and
                            // the outer catch swallows it.
                            Guid itemGuid = new Guid(strGuid.Trim());
							AdvertisementItem itemAvd = Item.GetItem(itemGuid) as AdvertisementItem;
							Guid guidFolder = itemAvd.ParentFolderGuid;
									
							// Builds the item page URL with a fresh frame name ("content" plus a
							// GUID with its hyphens removed) and the console, tab and tree GUIDs
							// from the navigation control.
							string navUrl = Brareza.SV.Utilities.PathService.GetNSVirtualDir() + "/" + "Item.aspx?" + "ContentFrame=" + "content" +  Guid.NewGuid().ToString().Replace("-","") + "&Guid=" + itemGuid + "&ConsoleGuid=" + NavigationCtrl1.NSConsoleGuid + "&TabGuid=" + NavigationCtrl1.NSTasksTabGuid + "&TreeGuid=" + NavigationCtrl1.NSTasksTreeGuid + "&ItemGuid=" + itemGuid + "&ParentGuid=" + guidFolder.ToString();
							// The client function SVTaskTypeFunction receives the URL once the
							// page has loaded in the browser.
							this.Page.RegisterStartupScript("", String.Format("<script language='javascript'>SVTaskTypeFunction('{0}');</script>", navUrl));					
						}
					}

					// Rerun adds a new trigger to the task's schedule, enables it and saves it;
					// see RerunOfRunOnceASAPTasks.
					if (Request["tbGuidForRerunOnceTasks"] != null)
					{
						string strGuid = Request["tbGuidForRerunOnceTasks"];;
						if (strGuid != "") 
						{
							RerunOfRunOnceASAPTasks(strGuid);
						}
					}

                    // Cloning saves a new disabled copy of the task that targets its failed
                    // resources, then opens the copy for editing.
                    if(Request["tbGuidToClone"] != null)
                    {
                        string strGuid = Request["tbGuidToClone"];
                        if (strGuid != "")
                            CloneSVTaskAndNavigate(strGuid);
                    }

					// The posted filter key is turned into a row filter again on each postback,
					// replacing the previous one.
					if (Request["tbDateFilter"] != null)
					{
						string strFilterItemValue = Request["tbDateFilter"];
						string f = this.GetFilterExpression(strFilterItemValue);
						this.ApplyFilter(f);
					}
				}

				//when grid is wrapped with the VL toolbar we have to add Click and DblClick event manually as VL toolbar returns the iframe window.
				if (this.gridViewCtrl.Controls.Count > 0)
				{
					// Relies on the grid control's child layout: if the first child of its fourth
					// child is a FlexGridCtrl, its client id is stored in tbGridID for client
					// script.
					if (this.gridViewCtrl.Controls[3].Controls[0] is FlexGridCtrl)
						this.tbGridID.Value = ((FlexGridCtrl)this.gridViewCtrl.Controls[3].Controls[0]).gridId;
					script = new StringBuilder();
					// An HTML script block with "for" and "event" attributes runs its body when
					// the element with that id raises the named event; here Click calls
					// OnGridSelectItem.
					script.Append ("<script for=\"");
					script.Append(this.tbGridID.Value);
					script.Append("\" event=\"Click\" language=\"javascript\">OnGridSelectItem();</script>");
       
					// The two registrations use different keys, so both blocks are emitted.
					this.Page.RegisterStartupScript("scriptForGrid", script.ToString());              
					script.Append("<script for=\"");
					script.Append(this.tbGridID.Value);
					script.Append("\" event=\"DblClick\" language=\"javascript\">OpenSVTask();</script>");
       
					this.Page.RegisterStartupScript("scriptForGridDoubleClick", script.ToString());                
				}
			}
			catch(Exception ex)
			{
				// Any other exception type is dropped and the page renders with whatever state was
				// reached.
				if (ex is System.ArgumentOutOfRangeException)
					throw new BrireRenCacheTimeOutException();
			}
		}

		/// <summary>
		/// This method fetches the strings for the column headers of the grid, and assigns the toolbars, javascript functions.
		/// </summary>
		private void Page_Init(object sender, System.EventArgs e)
		{
			// These localized strings become the grid's column names. GetData,
			// CreateItemInfoDataSetSchema and GetFilterExpression all index columns by them, and
			// Init runs before Load, so they are ready in time.
			strTaskName = this.resMgrSVWizard.GetString("SWDWizard.dgdHeaderTaskName");
			strState = this.resMgrSVWizard.GetString("Status");
			strAppliesTo = this.resMgrSVWizard.GetString("SWDWizard.dgdHeaderAppliedOn");
			strFailures = this.resMgrSVWizard.GetString("Failure");
			strNotRun = this.resMgrSVWizard.GetString("NotRun");
			strSuccess = this.resMgrSVWizard.GetString("Success");
			strScheduleOn = this.resMgrSVWizard.GetString("SWDWizard.dgdHeaderScheduleOn");
			strCreatedOn = this.resMgrSVWizard.GetString("SWDWizard.dgdHeaderCreatedOn");

			// The Contains check keeps this text from being added to the status messages twice.
			if (!this.errorControl.StatusMessages.Contains(this.resMgrSVWizard.GetString("lblNoRecordMessage")))
				this.errorControl.StatusMessages.Add(this.resMgrSVWizard.GetString("lblNoRecordMessage"));
            
			// Creates the right-click button, gives it a fixed ID and places it on the context
			// toolbar.
			this.mytbContextRightClick = ToolBarButton.NewTreeRightClickButton(this.Page);
			this.mytbContextRightClick.ID = "tbContextRightClick";
			this.myContextToolBar.Add(this.mytbContextRightClick);
            
			// Lets the grid control add its own view buttons to the view toolbar.
			this.gridViewCtrl.OnAddButtonsToToolBar(this.myViewAddToolBar);  

			chkRequestedByUser.Text = this.resMgrSVWizard.GetString("chkRequestedByUser");  
			chkApprovedByAdministrator.Text = this.resMgrSVWizard.GetString("ApprovedByAdministrator");  
			chkScheduledByAdministrator.Text = this.resMgrSVWizard.GetString("chkScheduledByAdministrator");  
			
			// Ten localized labels and access keys are joined with a trailing ";" after each one,
			// for example "A;B;…;", and passed to client script through tbHidden. Client code may
			// depend on this order.
			StringBuilder AccessibilityKeys = new StringBuilder();
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("lblReRun")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("lblRefresh")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("lblEditSWDTask")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("lblRerunRunOnceTask")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("lblSWDTaskDetails")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("AccessKeyTaskEdit")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("AccessKeyTaskClone")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("AccessKeyTaskRerun")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("AccessKeyTaskStatus")));
			AccessibilityKeys.AppendFormat("{0};", (this.resMgrSVWizard.GetString("AccessKeyTaskRefresh")));
		
			this.tbHidden.Value = AccessibilityKeys.ToString();
		}
		#endregion

        #region DataGrid Methods


		/// <summary>
		///  Create the dataset to be associated with control 
		/// </summary>
		private void CreateItemInfoDataSetSchema(DataSet dsItemInfo)
		{
			// The DataSet starts empty, so "Item Info" is its first table and the Tables[0]
			// lookups below refer to it.
			if( ! dsItemInfo.Tables.Contains("Item Info"))
				dsItemInfo.Tables.Add("Item Info");

			//Add Column in DataSet
			if( !dsItemInfo.Tables[0].Columns.Contains("ItemGuid") )//Guid of ADItem
				 dsItemInfo.Tables[0].Columns.Add("ItemGuid",typeof(System.Guid));

			// Column names come from resources; if two resources returned the same text, the
			// second Contains check would skip adding it and both fields would name one column.
			if( !dsItemInfo.Tables[0].Columns.Contains(strTaskName) )//Task Name
				dsItemInfo.Tables[0].Columns.Add(strTaskName);

			if(! dsItemInfo.Tables[0].Columns.Contains(strState) )//State
				dsItemInfo.Tables[0].Columns.Add(strState);

			if( ! dsItemInfo.Tables[0].Columns.Contains(strAppliesTo) )//Applied on
				dsItemInfo.Tables[0].Columns.Add(strAppliesTo); 

			if( !dsItemInfo.Tables[0].Columns.Contains(strFailures) )//Failed
				dsItemInfo.Tables[0].Columns.Add(strFailures);

			if( !dsItemInfo.Tables[0].Columns.Contains(strNotRun) )//Not Run
				dsItemInfo.Tables[0].Columns.Add(strNotRun);

			if( !dsItemInfo.Tables[0].Columns.Contains(strSuccess) )//Success
				dsItemInfo.Tables[0].Columns.Add(strSuccess);

			if( !dsItemInfo.Tables[0].Columns.Contains(strScheduleOn) )//Schedule on
				dsItemInfo.Tables[0].Columns.Add(strScheduleOn);

			// Typed as DateTime so the date-range filters compare dates rather than text.
			if( !dsItemInfo.Tables[0].Columns.Contains(strCreatedOn) ) //ModifiedDate
				dsItemInfo.Tables[0].Columns.Add(strCreatedOn,typeof(System.DateTime));

			// HiddenGuid packs "taskGuid:rerunFlag:removeAfterRun", filled in GetData.
			if( !dsItemInfo.Tables[0].Columns.Contains("HiddenGuid") ) //HiddenGuid
				dsItemInfo.Tables[0].Columns.Add("HiddenGuid");

			if( !dsItemInfo.Tables[0].Columns.Contains("RunOnceASAPStatus") ) //RunOnceASAPStatus
				dsItemInfo.Tables[0].Columns.Add("RunOnceASAPStatus");

            if( !dsItemInfo.Tables[0].Columns.Contains("TaskType") ) //TaskType
                dsItemInfo.Tables[0].Columns.Add("TaskType");

            // ID holds each row's 1-based position from GetData and is what the "Last 10" and
            // "Last 25" filters compare against.
            if (!dsItemInfo.Tables[0].Columns.Contains("ID")) //ID
                dsItemInfo.Tables[0].Columns.Add("ID");
		}
        
		/// <summary>
		/// Fetch the data to  be shown in the grid
		/// </summary>
		/// <returns> Table::bind the grid control </returns>
		private DataTable GetData()
		{
            // Stays an empty table unless the whole load succeeds; it is what gets returned after
            // a logged failure.
            DataTable dtSVItemInfo =new DataTable ();
			try
			{
				// The procedure runs inside a serializable transaction, which is committed only
				// after all rows have been copied.
				using(DatabaseContext context = DatabaseContext.GetContext(true,IsolationLevel.Serializable))
				{
					IDbCommand cmd= context.CreateCommand();
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "sp_SVWizardAndStatus";
					
					// A culture with an empty name, such as the invariant culture, is sent to the
					// procedure as "en-US".
					CultureInfo cult =	System.Threading.Thread.CurrentThread.CurrentUICulture;
					IDbDataParameter cultParam = SVDbUtils.AddParameter(cmd,"@Culture",DbType.String);
					if(cult.Name == string.Empty || cult.Name == null)
					{
						cultParam.Value = "en-US";
					}
					else
					{
						cultParam.Value	= cult.Name;
					}
					
					IDataAdapter adapter =	context.CreateDataAdapter(cmd);
					DataSet dsStatus	=	new DataSet();
					adapter.Fill(dsStatus);

					// Each procedure row is copied into a new row of the shared "Item Info" table
					// with localized and derived values.
					for(int i  = 0 ; i < dsStatus.Tables[0].Rows.Count ; i++)
					{
						DataRow rowStatus = dsStatus.Tables[0].Rows[i];

						DataRow dRow = dsSVItemInfo.Tables["Item Info"].NewRow();

                        // The first row returned gets ID 1, the tenth gets ID 10.
                        dRow["ID"] = i + 1;
						dRow[strTaskName] = rowStatus["Name"];
						dRow[strState] = rowStatus["State"]; 
						// A State of "1" shows the localized "Enabled" text; any other value,
						// including null, shows "Disabled".
						if(dRow[strState].ToString().Equals("1"))
						{
							dRow[strState] = this.resMgrSVWizard.GetString("Enabled");
						}
						else
						{
							dRow[strState] = (this.resMgrSVWizard.GetString("Disabled"));
						}
						dRow[strAppliesTo] = rowStatus["AppliesTo"];
						// DBNull.ToString() is empty, so a null AppliesTo shows the localized
						// no-collection text.
						if(dRow[strAppliesTo]==null||dRow[strAppliesTo].ToString()==string.Empty) 
						{
							dRow[strAppliesTo] = this.resMgrSVWizard.GetString("SWDWizard.lblNoCollection");
						}
						
						// Formatting DBNull gives an empty string, which is replaced by an empty
						// schedule element that contains no Trigger nodes.
						string strClientScheduleXml = string.Format("{0}",rowStatus["ScheduleXML"]);
						if (strClientScheduleXml == null || strClientScheduleXml == string.Empty)
						{
							strClientScheduleXml ="<schedule />";
						}
                                           
						string strGuid = rowStatus["Guid"].ToString();
                        // A Guid value that does not parse throws here, and the catch below logs
                        // it and returns the still-empty table.
                        Guid guidAdv = new Guid(strGuid);

						dRow[strSuccess] = rowStatus["Success"];
						dRow[strFailures] = rowStatus["Failed"];
						dRow[strNotRun] = rowStatus["NotRun"];
						dRow[strCreatedOn] = rowStatus["Created On"];
						string strRemoveAfterRun =  string.Format("{0}",rowStatus["RemoveAfterRun"]); 
						// Case-sensitive comparison: only the exact text "true" gives a HiddenGuid
						// such as "<guid>:False:True"; everything else ends in ":False".
						if( strRemoveAfterRun == "true" ) 
						{
							dRow["HiddenGuid"] = string.Format("{0}:{1}:True",strGuid,m_bReRun);  
						}
						else
						{
							dRow["HiddenGuid"] = string.Format("{0}:{1}:False",strGuid,m_bReRun);  
						}

						// Turns the schedule XML into display text; malformed XML throws from here
						// and ends the load through the catch below.
						dRow[strScheduleOn] = GetScheduleDescFromScheduleXML(strClientScheduleXml);

						// This is flag if it is Run once and ASAP tasks
						dRow["RunOnceASAPStatus"] = GetRunOnceASAPStatus(strClientScheduleXml); 

                        dRow["TaskType"] = rowStatus["TaskType"];

                        dRow["ItemGuid"] = rowStatus["Guid"];

						dsSVItemInfo.Tables["Item Info"].Rows.Add(dRow);
					}
					// The grid gets a copy, so it does not share rows with dsSVItemInfo.
					dtSVItemInfo = dsSVItemInfo.Tables ["Item Info"].Copy ();

					context.Commit();
				}
			}
			catch(Exception e)
			{
				// Failures are only logged; the caller still receives a table.
				Brareza.NS.Logging.EventLog.ReportError("Unable to fetch the data : " + e.Message + ", " + e.StackTrace); 
			}
            return dtSVItemInfo;
		}
    
        /// <summary>
        /// Get the where condition string for the selection of the filter item in the Filter drop down select condition based on the selection of filter item.
        /// </summary>
        /// <param name="strFilterItemValue">Filter item selected</param>
        /// <returns>String containing the where condition expression.</returns>
        private string GetFilterExpression(string strFilterItemValue)
        {
			// Dates are written in en-US month/day/year form inside the #…# literals that DataView
			// row filters parse.
			CultureInfo strCult = new CultureInfo ("en-US");                        
            StringBuilder strFilterExpr = new StringBuilder(); 
			// Today gives "[Created] >= #today# AND [Created] < #tomorrow#", where Created stands
			// for the localized column name and both bounds fall at midnight.
			if (strFilterItemValue == "Today")
			{
				strFilterExpr.Append ("[");
				strFilterExpr.Append (strCreatedOn);
                strFilterExpr.Append("] >= # ");	
				strFilterExpr.Append(System.DateTime.Today.ToString(strCult));
				strFilterExpr.Append("# AND [");
				strFilterExpr.Append (strCreatedOn);
                strFilterExpr.Append("] < # ");
                strFilterExpr.Append(System.DateTime.Today.AddDays(1).ToString(strCult));
                strFilterExpr.Append("#");
			}
			else if (strFilterItemValue == "Yesterday")
			{
				strFilterExpr.Append ("[");
				strFilterExpr.Append (strCreatedOn);
				strFilterExpr.Append("] < # ");	
				strFilterExpr.Append(System.DateTime.Today.ToString(strCult));
				strFilterExpr.Append("# AND [");
				strFilterExpr.Append (strCreatedOn);
				strFilterExpr.Append("] >= # ");
				strFilterExpr.Append(System.DateTime.Today.AddDays(-1).ToString(strCult));
				strFilterExpr.Append("#");
			}
			else if (strFilterItemValue == "Past Week")
			{
                System.DateTime dtNow = System.DateTime.Today;
				
				// MyDayOfWeek numbers Monday 1 through Sunday 7. On a Wednesday, n = 3, so the
				// range runs from 9 days ago to 2 days ago exclusive, which is Monday through
				// Sunday of the previous week.
				int nDaysFromCurrentDay = this.MyDayOfWeek(dtNow.DayOfWeek);
			
				strFilterExpr.Append ("[");
				strFilterExpr.Append (strCreatedOn);
				strFilterExpr.Append("] >= # ");	
				strFilterExpr.Append(System.DateTime.Today.AddDays(-nDaysFromCurrentDay - 6).ToString(strCult));
				strFilterExpr.Append("# AND [");
				strFilterExpr.Append (strCreatedOn);
				strFilterExpr.Append("] < # ");	
				strFilterExpr.Append (System.DateTime.Today.AddDays(-nDaysFromCurrentDay + 1).ToString(strCult));
				strFilterExpr.Append("#");
			}
			else if (strFilterItemValue == "Past Month")
			{
				strFilterExpr.Append ("[");
				strFilterExpr.Append (strCreatedOn);
				strFilterExpr.Append("] >= # ");	
				// Moving back one month and then subtracting that date's day number lands on the
				// last day of the month before it; adding one day gives the first day of the
				// previous month. For the 15th of a month, going back to the 15th of the previous
				// month and subtracting 15 days lands on the last day of the month before that,
				// and one more day reaches the previous month's 1st.
				strFilterExpr.Append(System.DateTime.Today.AddMonths(-1).AddDays(-System.DateTime.Today.AddMonths(-1).Day).AddDays(1).ToString(strCult));
				strFilterExpr.Append("# AND [");
				strFilterExpr.Append (strCreatedOn);
				strFilterExpr.Append("] < # ");	
				// The end bound is the first day of the current month, exclusive: today minus its
				// own day number, plus one day.
				strFilterExpr.Append(System.DateTime.Today.AddDays(-System.DateTime.Today.Day).AddDays(1).ToString(strCult));
				strFilterExpr.Append("#");
			}
			else if (strFilterItemValue == "Last 10")
			{
                // ID is the row's position from GetData, so this keeps the first ten rows.
                strFilterExpr.Append("[ID] <= 10");
			}
			else if (strFilterItemValue == "Last 25")
			{
				strFilterExpr.Append ("[ID] <= 25");			
			}
			else if (strFilterItemValue == "Currently Active")
			{
				// Compares the unbracketed State column against the literal 'Enabled'.
				strFilterExpr.Append (" ");
				strFilterExpr.Append (strState);
				strFilterExpr.Append (" = 'Enabled'");				
			}			
			else if (strFilterItemValue == "Failed")
			{
				strFilterExpr.Append ("[");
				strFilterExpr.Append (strFailures);
				strFilterExpr.Append ("] > 0");
			}
			else if (strFilterItemValue == "Not Run")
			{
				strFilterExpr.Append ("[");
				strFilterExpr.Append (strNotRun);
				strFilterExpr.Append ("] > 0");
			}
			else if (strFilterItemValue == "Successful")
			{
				strFilterExpr.Append (" ");
				strFilterExpr.Append (strSuccess);
				strFilterExpr.Append (" > 0");
			}

			string strRequestedByUser = string.Empty;
			string strApprovedByAdministrator = string.Empty;
			string strScheduledByAdministrator = string.Empty;
			// A missing field leaves an empty string, which matches neither "true" nor "false", so
			// it adds no type clause.
			if (Request["tbRequestedByUser"] != null)
				strRequestedByUser = Request["tbRequestedByUser"];
			if (Request["tbApprovedByAdministrator"] != null)
				strApprovedByAdministrator = Request["tbApprovedByAdministrator"];
			if (Request["tbScheduledByAdministrator"] != null)
				strScheduledByAdministrator = Request["tbScheduledByAdministrator"];

			// Checked types are joined with OR in one parenthesized clause and ANDed with any
			// earlier condition. With requested and scheduled checked this gives " ( TaskType =
			// 'RequestedByUser' OR TaskType = 'ScheduledByAdministrator' ) ".
			if( strRequestedByUser == "true" ||  strApprovedByAdministrator == "true" || strScheduledByAdministrator == "true")
			{	
				if(strFilterExpr.Length > 0 )
				{
					strFilterExpr = strFilterExpr.Append(" AND ");
				}
                strFilterExpr = strFilterExpr.Append(" (");
				if(strRequestedByUser == "true")
					strFilterExpr = strFilterExpr.Append(" TaskType = 'RequestedByUser'");
				if(strApprovedByAdministrator == "true")
				{
					if(strRequestedByUser == "true")
						strFilterExpr = strFilterExpr.Append(" OR TaskType = 'ApprovedByAdministrator'");
					else
						strFilterExpr = strFilterExpr.Append(" TaskType = 'ApprovedByAdministrator'");
				}
				if(strScheduledByAdministrator == "true")
				{
					if(strRequestedByUser == "true" || strApprovedByAdministrator == "true")
						strFilterExpr = strFilterExpr.Append(" OR TaskType = 'ScheduledByAdministrator'");
					else
						strFilterExpr = strFilterExpr.Append(" TaskType = 'ScheduledByAdministrator'");
				}
				strFilterExpr = strFilterExpr.Append(" ) ");

			}
					
			// Only when all three fields are posted as "false" are rows of those three task types
			// excluded.
			if(strRequestedByUser == "false"  &&  strApprovedByAdministrator == "false"  && strScheduledByAdministrator == "false")
			{
                if(strFilterExpr.Length > 0)
                    strFilterExpr = strFilterExpr.Append(" AND (TaskType <> 'RequestedByUser' AND TaskType <> 'ApprovedByAdministrator' AND TaskType <> 'ScheduledByAdministrator')");
                else
                    strFilterExpr = strFilterExpr.Append(" (TaskType <> 'RequestedByUser' AND TaskType <> 'ApprovedByAdministrator' AND TaskType <> 'ScheduledByAdministrator')");

			}		
			
			// An empty result clears the row filter, so every row is shown.
			return strFilterExpr.ToString();
		}

        /// <summary>
        /// Returns the number which represent the day of the week.
        /// </summary>
        /// <param name="dowToday"></param>
        /// <returns>returns the number which represent the day of the week.</returns>
		int MyDayOfWeek(System.DayOfWeek dowToday)
		{
			// Unlike DayOfWeek, where Sunday is 0, this numbering puts Sunday last at 7, which is
			// what the Past Week arithmetic needs.
			int nDay = 0;
			switch(dowToday)
			{
				case DayOfWeek.Friday:
					nDay = 5;
					break;
				case DayOfWeek.Monday:
					nDay = 1;
					break;
				case DayOfWeek.Saturday:
					nDay = 6;
					break;
				case DayOfWeek.Sunday:	
					nDay = 7;
					break;
				case DayOfWeek.Thursday:
					nDay = 4;
					break;
				case DayOfWeek.Tuesday:
					nDay = 2;
					break;
				case DayOfWeek.Wednesday:
					nDay = 3;
					break;
			}
			return nDay;
		}

        /// <summary>
        /// Applies the filter on the data if there is any filter condition selected in the Filter drop down.
        /// The filter is set as the row filter of the grid table's default view.
        /// </summary>
        /// <param name="strFilterExpr"> Contains the expression to apply </param>
        private void ApplyFilter(string strFilterExpr)
        {			            
            // Setting RowFilter replaces any earlier filter on the grid table's default view.
            DataView dataView = this.gridViewCtrl.Grid.Table.DefaultView;
			dataView.RowFilter = strFilterExpr;
			// Only current rows are shown, so deleted and original row versions are excluded.
			this.gridViewCtrl.Grid.Table.DefaultView.RowStateFilter = DataViewRowState.CurrentRows ;			
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// This method determines the "Schedule on" column strings from the "Schedule XML" column.
		/// </summary>
		private string GetScheduleDescFromScheduleXML(string strClientScheduleXml)
		{
            XmlDocument ClientScheduleDoc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities.
            ClientScheduleDoc.XmlResolver = null;
            // This call is outside the try below, so malformed XML throws to the caller; only the
            // node selection is guarded.
            ClientScheduleDoc.LoadXml(strClientScheduleXml);
			XmlNodeList oTriggerList = null;
				
			string customSchedule = string.Empty;  
            string scheduledtask = string.Empty;
			try
			{
				// "//Trigger" matches Trigger elements at any depth, not only under the root.
				oTriggerList = ClientScheduleDoc.SelectNodes("//Trigger");
			}
			catch(XmlException)
			{
				oTriggerList = null;
			}
			if(oTriggerList==null || oTriggerList.Count == 0)
			{
				// When no triggers are found, the localized "no custom schedule" text is returned.
				return this.resMgrSVWizard.GetString("SWDWizard.lblNoCustSchedule");
			}
			else
			{
				foreach(XmlElement customXmlNode in oTriggerList)
				{
					// Type -1 triggers set scheduledtask, and the last one wins; it uses the
					// trigger's Description, or a localized fallback when that is empty.
					// Descriptions of all other triggers are joined with "; ".
					if (customXmlNode.GetAttribute("Type").Equals("-1"))
						if (customXmlNode.GetAttribute("Description") == string.Empty)
							scheduledtask = this.resMgrSVWizard.GetString("Summary.ScheduledTask2");
						else
                            scheduledtask = customXmlNode.GetAttribute("Description");
					else
						if(customSchedule.Equals(string.Empty))
							customSchedule = customXmlNode.GetAttribute("Description");
						else
							customSchedule = customSchedule + "; " + customXmlNode.GetAttribute("Description");
				}
			}
			
			// "; " is used as a separator only when both parts are non-empty. For example, "X"
			// with "A; B" gives "X; A; B", and "" with "A" gives "A".
			if (customSchedule.Equals(string.Empty) || scheduledtask.Equals(string.Empty) ) 
				return scheduledtask + customSchedule;
			else
                return scheduledtask + "; " + customSchedule; 		    
		}
       
		/// <summary>
		/// This method determines the Boolean value from the "Schedule XML" column.
		/// This boolean is used to find whether the "Run once ASAP" button in the toolbar has to shown in the context menu depending on selection of row in the grid.
		/// </summary>
		private bool GetRunOnceASAPStatus(string strClientScheduleXml)
		{
			// The result is true only when the triggers include at least one of Type -1 or 0 and
			// none of any other type. For example, {-1, 0} gives true, {-1, 2} gives false and
			// none gives false.
			bool RerunOfRunOnceASAPTasks  = false;
			bool Run_Once_ASAP_Exists = false;
			bool Other_Types_Exists = false;
			bool CalendarType_Exists = false;
            XmlDocument ClientScheduleDoc = null ;
            XmlNodeList oTriggerList = null;
            				
			try
			{
                ClientScheduleDoc = new XmlDocument();
                ClientScheduleDoc.XmlResolver = null;
                ClientScheduleDoc.LoadXml(strClientScheduleXml);                
				oTriggerList = ClientScheduleDoc.SelectNodes("//Trigger");
			}
			catch(XmlException)
			{
                // Unlike GetScheduleDescFromScheduleXML, a parse failure here is caught and the
                // method returns false.
                oTriggerList = null;
			}
			if(oTriggerList==null || oTriggerList.Count == 0)
			{
				return RerunOfRunOnceASAPTasks;
			}
			
			foreach(XmlElement customXmlNode in oTriggerList)
			{
				if (customXmlNode.GetAttribute("Type")  == "-1")
					Run_Once_ASAP_Exists = true;
				else if(customXmlNode.GetAttribute("Type")  == "0")
					CalendarType_Exists = true;
				else 
					Other_Types_Exists = true;
			}
			
			if(Run_Once_ASAP_Exists == true || CalendarType_Exists == true)
			{
				if(Other_Types_Exists == false)
				{
					RerunOfRunOnceASAPTasks = true;
				}
				else
				{
					RerunOfRunOnceASAPTasks = false;
				}
			}
            else
            {
                RerunOfRunOnceASAPTasks = false;
            }
			return RerunOfRunOnceASAPTasks;		
		}
        /// <summary>
        /// This method needs to be used to determine how many resources the task is applied on at any instance, to be shown on the Task Status form.
        /// </summary>
		private int GetAppliedResourceCount(Guid guidAdv , DateTime dtLastExecTime)
		{
			// Counts distinct resources in the collections the task references (matched by the
			// collection hint), excluding those with an execution event for the task at or after
			// dtLastExecTime. It returns 0 when an error is logged.
			int totalResourcesTasksAre_Applied_On = 0 ;

			try
			{
				using (DatabaseContext context = DatabaseContext.GetContext()) 
				{
					StringBuilder strQuery = new StringBuilder();

					strQuery.Append("SELECT Count(DISTINCT RS.ResourceId) FROM ItemReference IR ");
					strQuery.Append("    INNER JOIN CollectionMembership CM ON ");
					strQuery.Append("      IR.ChildItemGuid = CM.CollectionGuid ");
					strQuery.Append("    INNER JOIN vResource RS ON ");
					strQuery.Append("      CM.ResourceGuid = RS.Guid ");
					// The hint is lowercased on both sides, so the match ignores case.
					strQuery.Append("WHERE LOWER(IR.Hint) = '"+ AdvertisementItem.CollectionReferenceHint.ToLower() +"' ");
					strQuery.Append("    AND ParentItemGuid = @AdvertisementGuid ");
					strQuery.Append("    AND RS.ResourceId NOT IN ( SELECT WrkstaId FROM BrireRenEvt_BrireRen_SWD_Execution ");
					strQuery.Append("                       WHERE AdvertisementId = @AdvertisementGuid AND BrireRenEvt_BrireRen_SWD_Execution._eventTime >= @LastExecTime) ");
					IDbCommand cmd = context.CreateCommand(strQuery.ToString());
		
					IDbDataParameter paramAdv = SVDbUtils.AddParameter(cmd,"@AdvertisementGuid", DbType.Guid );
					paramAdv.Value = guidAdv;
					IDbDataParameter paramLastExecTime = SVDbUtils.AddParameter(cmd,"@LastExecTime", DbType.DateTime );
					paramLastExecTime.Value = dtLastExecTime;
				
					if(cmd.ExecuteScalar()!=null)
						totalResourcesTasksAre_Applied_On = int.Parse(cmd.ExecuteScalar().ToString());
					else
						totalResourcesTasksAre_Applied_On = 0;
				}
			}
			catch(Exception Ex)
			{
				EventLog.ReportError(string.Format("Failed in retrieving count of the resource on which task is applied: {0}",Ex.Message),"SoftwareManagement | Utilities");
			}
			return totalResourcesTasksAre_Applied_On;
		}

        /// <summary>
        /// Fill the drop down lists for Filter dropdown.
        /// </summary>
		private void FillDDLists()
		{
			//Fill Filter Drop Down
			ddDateFilter.Items.Clear();
			// Display texts are localized, but the values are fixed English keys that
			// GetFilterExpression compares against.
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("Today"),"Today"));
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("Yesterday"),"Yesterday"));
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("PastWeek"),"Past Week"));
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("PastMonth"),"Past Month"));
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("Last10"),"Last 10"));
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("Last25"),"Last 25"));
			// "All" has no branch in GetFilterExpression, so it adds no date or count condition.
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("All"),"All"));
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("Failed"),"Failed"));
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("NotRun"),"Not Run"));
			ddDateFilter.Items.Add(new ListItem(this.resMgrSVWizard.GetString("Successful"),"Successful"));

			// ListItem equality compares both Text and Value, so this finds the "Last 10" entry
			// added above.
			ddDateFilter.SelectedIndex = ddDateFilter.Items.IndexOf(new ListItem(this.resMgrSVWizard.GetString("Last10"),"Last 10"));
		}

        ///<summary>
        ///This method creates the copy of already existing task and navigates to the edit screen of the newly created task.
        /// </summary>
        private void CloneSVTaskAndNavigate(string strGuid)
        {
            Guid itemGuid;
            Guid guidResCollection = Guid.Empty;
            itemGuid = new Guid(strGuid);
            // The direct cast throws if the item is not an SVTask.
            SVTask item = (SVTask)Item.GetItem(itemGuid);
            Guid guidFolder = item.ParentFolderGuid;
            if(item != null)
            {
                string name;
                // The original name is saved before any change, because the new name is derived
                // from it.
                name = item.Name;
                // The collection of resources that failed this task is built from the original
                // task's Guid, before Clone is called.
                guidResCollection = CreateNewResourceCollection(item.Guid);
                // Clone is called on the loaded object, and the changes below and the Save are
                // applied to that same object.
                item.Clone();
                // The copy targets only the new collection of failed resources, referenced with
                // the collection hint.
                item.AppliesToCollections.Clear();
                item.AppliesToCollections.Add(guidResCollection,AdvertisementItem.CollectionReferenceHint,ItemReferenceType.RelatedChild);
                item.References.Add(new ItemReference(guidResCollection,AdvertisementItem.CollectionReferenceHint));
                // NAME_FORMAT must be set before ReturnNextRerunSVTaskName, which uses it for
                // names that do not yet carry the rerun marker.
                NAME_FORMAT = this.resMgrSVWizard.GetString("SWDRerunTaskName_Format");
                item.Name = ReturnNextRerunSVTaskName(name,item.Guid);

				// This task is disabled by default 
				item.Enabled = false;

                item.Save();
                // The URL uses item.Guid as read after Save, with the original task's parent
                // folder.
                string navUrl = Brareza.SV.Utilities.PathService.GetNSVirtualDir() + "/" + "Item.aspx?" + "ContentFrame=" + "content" +  Guid.NewGuid().ToString().Replace("-","") + "&Guid=" + item.Guid + "&ConsoleGuid=" + NavigationCtrl1.NSConsoleGuid + "&TabGuid=" + NavigationCtrl1.NSTasksTabGuid + "&TreeGuid=" + NavigationCtrl1.NSTasksTreeGuid + "&ItemGuid=" + item.Guid + "&ParentGuid=" + guidFolder.ToString();
                this.Page.RegisterStartupScript("", String.Format("<script language='javascript'>SVTaskTypeFunction('{0}');</script>", navUrl));					
            }
        }

        /// <summary>
        /// This method creates a new resource collection, as needed for cloning the task.
        /// </summary>
        private Guid CreateNewResourceCollection(Guid guidAdv)
        {
            DataTable dtResource = null;
            try
            {
                // Selects each distinct resource with an execution event for this task whose
                // Status contains "Failed".
                string strQuery = @"SELECT DISTINCT vResource.[Guid]
									FROM BrireRenEvt_BrireRen_SWD_Execution
										INNER JOIN vResource ON
										BrireRenEvt_BrireRen_SWD_Execution.WrkstaId = vResource.[ResourceId]
									WHERE BrireRenEvt_BrireRen_SWD_Execution.AdvertisementId = @GuidAdvertisement	
									AND BrireRenEvt_BrireRen_SWD_Execution.Status LIKE '%Failed%'";
                
                using (DatabaseContext context = DatabaseContext.GetContext()) 
                {
                    IDbCommand cmd = context.CreateCommand(strQuery); 
                    IDbDataParameter paramGuidAdv = SVDbUtils.AddParameter(cmd,"@GuidAdvertisement", DbType.Guid ); 
                    paramGuidAdv.Value = guidAdv; 
                    IDbDataAdapter adapter = context.CreateDataAdapter(cmd);
                    DataSet dsFailedResources = new DataSet(); 
                    
                    dtResource = new DataTable("FailedResources");
                    adapter.Fill(dsFailedResources);
                    dtResource = dsFailedResources.Tables[0];
                }

                // Creates a new collection item from its class GUID; a null result is logged in
                // the else branch below.
                ResourceCollection collection = (ResourceCollection)Item.CreateInstance(new Guid("{B8B666E1-FED3-4482-8D5A-0895658317B2}"));
                if(collection != null)
                {
                    collection.IsManualUpdate = false;
                    collection.ItemAttributes |= ItemAttributes.Autogenerated;
                    // The name comes from the latest existing collection name with its number
                    // incremented by one.
                    collection.Name = this.GetUniqueResourceCollectionName();
                    foreach(DataRow dRow in dtResource.Rows)
                    {
                        // Each failed resource is added to the collection and also referenced with
                        // the hint "collectionforresource".
                        collection.IncludeResources.Add((Guid)dRow["Guid"]);
                        ItemReference reference = new ItemReference((Guid)dRow["Guid"],"collectionforresource",ItemReferenceType.RelatedChild);
                        collection.References.Add(reference);
                    }
                    // Create is called before Save, and both are needed before the collection is
                    // announced.
                    collection.Create(Brareza.SV.Constants.Guids.Product);
                    collection.Save();

                    // reset collection
                    ResourceCollectionChangedMessage msg = new ResourceCollectionChangedMessage();
                    msg.CollectionGuid = collection.Guid;
                    msg.Raise();
                    return collection.Guid;

                }
                else
                {
                    EventLog.ReportError("Failed in creating new collection for the resources that failed to run SV tasks.","Virtual Software | Task Re-Run | CreateNewResourceCollection");
                }
            }
            catch(Exception ex)
            {
                EventLog.ReportError(string.Format("{0} {1}" , resMgrSVWizard.GetString("SWDWizard.errSVStatus") , ex.Message), resMgrSVWizard.GetString("SWDWizard.errCategory"));
            }
            // Reached on a logged failure; callers receive Guid.Empty.
            return Guid.Empty;
        }

        /// <summary>
        /// This method creates a Unique Name for the resource collection, as needed for cloning the task.
        /// </summary>
        private string GetUniqueResourceCollectionName()
        {
            string strResCollectionName = "";
            int nPosition;
            string strPostFixNumeral = "";
            int intOrdinal;
            string strCollectionNameToBe="";

            try
            {
                string strQuery ;

                // Finds the newest Item whose Name starts with the localized prefix; the text
                // after its first space is taken as the last sequence number.
                strQuery = "SELECT TOP 1 Name FROM Item WHERE Name LIKE '"+this.resMgrSVWizard.GetString("ResourceCollectionName_ValidateString")+"%' ORDER BY CreatedDate DESC"; 
                // Gets the latest collection name; the number after the first space is the last sequence number

                using (DatabaseContext context = DatabaseContext.GetContext()) 
                {
                    IDbCommand cmd = context.CreateCommand(strQuery); 
                  
                    if(cmd.ExecuteScalar()!=null)
                    {
                        strResCollectionName = cmd.ExecuteScalar().ToString();

                        // For a latest name like "Prefix 7", the number after the space gives 8,
                        // which is formatted into the localized pattern. With no match the number
                        // is "1". If the text after the space is not a number, the parse throws
                        // and the latest name fetched is returned instead.
                        nPosition=strResCollectionName.IndexOf(" ");
                        strPostFixNumeral = strResCollectionName.Substring(nPosition + 1); // Gets the seq numeral part
                        intOrdinal = int.Parse(strPostFixNumeral) + 1;
                        strCollectionNameToBe = string.Format(this.resMgrSVWizard.GetString("ResourceCollectionName_Format"), intOrdinal.ToString());

                    }
                    else
                    {
                        strCollectionNameToBe = string.Format(this.resMgrSVWizard.GetString("ResourceCollectionName_Format"), "1");   

                    }
                }
                return strCollectionNameToBe;
            }
            catch(Exception Ex)
            {
                EventLog.ReportError(string.Format("Failed in creating unique name for Resource Collection: {0}",Ex.Message),"SoftwareManagement | Utilities");
            }
            // Reached only after a logged exception; it returns the latest name fetched, or "" if
            // the query failed.
            return strResCollectionName;
        }

        /// <summary>
        /// This method accepts the SV Task name as parameter and increments the number in the SVTask name (used for cloned tasks) to determine the next SV Task name.
        /// </summary>
        private string ReturnNextRerunSVTaskName(string strSearchSVTaskName, Guid guidItemAdv)
        {
            string strSVTaskName ="";
            int nPosition;
            string strPreFixNumeral = "";
            int intOrdinal;
            string strSVTaskNameToBe="";
            string strPostFix = "";
            try
            {
                using (DatabaseContext context = DatabaseContext.GetContext()) 
                {
                    // IndexOf > 0 means the rerun marker appears after the start of the name, so
                    // it was already a rerun name; strPostFix keeps the text from the marker to
                    // the end.
                    if(strSearchSVTaskName.IndexOf(this.resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString")) > 0)
                    {
                        strPostFix = strSearchSVTaskName.Substring(strSearchSVTaskName.IndexOf(this.resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString")));
                    }

                    string strQuery = "SELECT TOP 1 Name FROM Item WHERE Name LIKE @NamePattern ORDER BY CreatedDate DESC";
                    string strNamePattern = "";
                    if(strSearchSVTaskName.IndexOf(this.resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString")) > 0)
                    {
                        // Reruns of a rerun look for any name containing the same postfix; first
                        // reruns look for the marker followed by the original name.
                        strNamePattern = "%" + strPostFix + "%"; 
                    }
                    else
                    {
                        strNamePattern = "%" + this.resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString") + "%" + strSearchSVTaskName + "%"; 
                    }

                    IDbCommand cmd = context.CreateCommand(strQuery); 
                    IDbDataParameter paramNamePattern = SVDbUtils.AddParameter(cmd,"@NamePattern", DbType.String );
                    paramNamePattern.Value = strNamePattern;
                    if(cmd.ExecuteScalar()!=null)
                    {
                        strSVTaskName = cmd.ExecuteScalar().ToString();

                        nPosition=strSVTaskName.IndexOf(" ");
                        // The newest match is expected to start with an ordinal such as "2nd". The
                        // first space is at index 3, so Substring(0, 1) gives "2", which becomes 3
                        // and then "3rd".
                        strPreFixNumeral = strSVTaskName.Substring(0,nPosition - 2); // Gets the seq numeral part
                        intOrdinal = int.Parse(strPreFixNumeral) + 1;
                        strSVTaskNameToBe = AttachOrdinalSuffix(intOrdinal);
                    }
                    else
                    {
                        // Without a previous rerun the ordinal starts at "1st".
                        strSVTaskNameToBe = AttachOrdinalSuffix(1);   
                        strSVTaskName = strSearchSVTaskName;
                    }
                }
            }
            catch(Exception Ex)
            {
                EventLog.ReportError(string.Format("Failed in creating unique name for Resource Collection: {0}",Ex.Message),"SoftwareManagement | Utilities");
            }

            // Names that already carried the marker become "<ordinal> <postfix>"; others go
            // through NAME_FORMAT with the ordinal and the original name.
            if(strSearchSVTaskName.IndexOf(this.resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString")) > 0)
                return (strSVTaskNameToBe + " " + strPostFix);
            else
                return string.Format(NAME_FORMAT, strSVTaskNameToBe, strSearchSVTaskName);
        }

        /// <summary>
        /// This method performs the rerun of run once and ASAP tasks
        /// 
        /// </summary>
        private void RerunOfRunOnceASAPTasks(string strGuid)
		{			
			Guid itemGuid = new Guid(strGuid);
			// The direct cast throws if the item is not an SVTask; a null item skips the whole
			// rerun.
			SVTask item = (SVTask)Item.GetItem(itemGuid);
			if(item != null)
			{				
				// Adding one more node to the ClientSchedule XML
                XmlDocument ClientScheduleDoc = new XmlDocument();
				ClientScheduleDoc.XmlResolver = null;
				ClientScheduleDoc.LoadXml(item.ClientScheduleXml);
				XmlNode oRootNode = ClientScheduleDoc.DocumentElement;
				string oldTriggerXml = oRootNode.InnerXml.ToString();
				string newTriggerXml = GenerateClientScheduleXml();
				// The new trigger is prepended, so it comes before the existing triggers under the
				// original root element.
				oRootNode.InnerXml = newTriggerXml + oldTriggerXml;
				item.ClientScheduleXml = oRootNode.OuterXml;
				
				// Enabling the Task.
				if(item.Enabled == false)
				{
					// Rerunning always leaves the task enabled, with schedule retry allowed.
					item.Enabled = true;
				}

                // Configure for Rerun
                item.AllowScheduleRetry = true;

                item.Save();

				// Tickling the collections
				if (item.Enabled ==true)
                {
					// Collections are tickled only after Save, so they see the updated schedule.
					Brareza.SV.Utilities.ItemUtilities.TickleCollections(item.AppliesToCollections);
                }

			}		
		}
		
        /// <summary>
        /// This method generates the ClientScheduleXml for the specified SVTask.
        /// </summary>
		private string GenerateClientScheduleXml()
		{
			// Builds a single Trigger fragment with no XML declaration, so it can be inserted into
			// another document through InnerXml.
			System.IO.StringWriter strClientScheduleXaml = null;
			System.Xml.XmlTextWriter xmlTextWriter = null;	
			strClientScheduleXaml = new System.IO.StringWriter();
			xmlTextWriter = new System.Xml.XmlTextWriter(strClientScheduleXaml);
			xmlTextWriter.Formatting = System.Xml.Formatting.Indented;

			xmlTextWriter.WriteStartElement("Trigger");
			// Type 0 with zero duration and interval; GetRunOnceASAPStatus treats Type 0 as a
			// run-once kind.
			xmlTextWriter.WriteAttributeString("Type","0");
			xmlTextWriter.WriteAttributeString("Duration","0");
			xmlTextWriter.WriteAttributeString("Interval","0");
			xmlTextWriter.WriteAttributeString("KillAtEnd","0");
			xmlTextWriter.WriteAttributeString("Disabled","0");

			StringBuilder sbDescription = new StringBuilder();
			sbDescription.Append("At ");
			// Uses local server time, taken once, so the description and BeginDate match.
			System.DateTime dtNS = System.DateTime.Now;
			//set description
			if(dtNS.Hour>12 )
			{
				// At 13:05:09 the description reads "At 01:05:09 PM on <long date>". Hour 0 shows
				// "12" with AM, and hour 12 shows "12" with PM.
				sbDescription.Append(this.DoubleDigits(dtNS.Hour-12));
			}
			else if(dtNS.Hour==0)
			{
				sbDescription.Append("12");
			}
			else
			{
				sbDescription.Append(this.DoubleDigits(dtNS.Hour));
			}
			sbDescription.Append(":");
			sbDescription.Append(this.DoubleDigits(dtNS.Minute));
			sbDescription.Append(":");
			sbDescription.Append(this.DoubleDigits(dtNS.Second));
			if(dtNS.Hour >= 12)
			{
				sbDescription.Append( " PM");
			}
			else
			{
				sbDescription.Append(" AM");
			}

			sbDescription.Append(" on ");
			sbDescription.Append(dtNS.ToLongDateString());

			// BeginDate uses the 24-hour clock, for example "…-…-… 13:05:09" for the same moment.
			string strStartDate = dtNS.Year + "-" + this.DoubleDigits(dtNS.Month) + "-" + this.DoubleDigits(dtNS.Day) + " " + this.DoubleDigits(dtNS.Hour) + ":" + this.DoubleDigits(dtNS.Minute) + ":" + this.DoubleDigits(dtNS.Second);

			xmlTextWriter.WriteAttributeString("Description" , sbDescription.ToString());

			xmlTextWriter.WriteElementString("BeginDate",strStartDate);

			xmlTextWriter.WriteEndElement();

			return strClientScheduleXaml.ToString();
		}

		/// <summary>
		/// returns the double digits form of this number.
		/// </summary>
		/// <param name="parmNumber"></param>
		/// <returns></returns>
		private string DoubleDigits(int parmNumber)
		{
			// Only one-character results are padded: 7 gives "07", while 12 and -5 are unchanged.
			string strNumber = "" + parmNumber;
			if(strNumber.Length == 1)
			{
				return ("0" + strNumber);
			}
			return strNumber;
		}

        /// <summary>
        /// This accepts the number and adds 'st' or 'nd' or the specific ordinal suffix based on the number.
        /// </summary>
        /// <param name="intNumber">Specific number to which ordinal suffix has to be appended.</param>
        /// <returns>Original number with appended ordinal suffix</returns>
        private string AttachOrdinalSuffix(int intNumber)
		{
			// Zero and negatives give an empty string. Any number whose last two digits are 10 to
			// 19 takes "th", so 112 gives "112th". Otherwise the last digit decides: 21 gives
			// "21st", 102 gives "102nd", 23 gives "23rd".
			if (intNumber <=0)
				return "";
			int modHundred;
			int modTen;
			string strOrdinal = ""; 
			modHundred = intNumber % 100;
			modTen = intNumber % 10;
			if(modHundred >= 10 && modHundred <= 19 )
			{
				strOrdinal = intNumber.ToString() + "th";
				return strOrdinal ;
			}
			switch(modTen)
			{
				case 0:
					strOrdinal = intNumber.ToString() + "th";
					break;
				case 1:
					strOrdinal = intNumber.ToString() + "st";
					break;
				case 2:
					strOrdinal = intNumber.ToString() + "nd";
					break;
				case 3:
					strOrdinal = intNumber.ToString() + "rd";
					break;
				case 4:
					strOrdinal = intNumber.ToString() + "th";
					break;
				case 5:
					strOrdinal = intNumber.ToString() + "th";
					break;
				case 6:
					strOrdinal = intNumber.ToString() + "th";
					break;
				case 7:
					strOrdinal = intNumber.ToString() + "th";
					break;
				case 8:
					strOrdinal = intNumber.ToString() + "th";
					break;
				case 9:
					strOrdinal = intNumber.ToString() + "th";
					break;
			}
			return strOrdinal;
		}

        /// <summary>
        /// Sets the properties of the responses.
        /// </summary>
        private void NoCache()
		{	
			Response.Expires = 0;
			Response.ExpiresAbsolute = System.DateTime.Now;
			Response.AddHeader("Pragma", "no-cache");
			Response.AddHeader("Cache-control", "private");
			Response.CacheControl = "no-cache";	
		}
		#endregion
        
	}
}
