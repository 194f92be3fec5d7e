namespace Brareza.SV.Web.Wizard
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Xml;
	using Brareza.NS.ContextManagement;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.Logging;
	using Brareza.NS.Presentation;
	using Brareza.NS.StandardItems;
	using Brareza.NS.StandardItems.SoftwareDelivery;
	using Brareza.NS.StandardItems.Query;
	using Brareza.NS.UI.Controls;
	using Brareza.NS.UI.ContextMenus;
	using Brareza.SV.Constants;
	using Brareza.SV.Utilities;
	using Brareza.SV.Resources;
	using Brareza.NS.StandardItems.Collection;
	using Brareza.Common;
	using System.Globalization;
	using System.Resources;
	using System.Text;
	using Brareza.SV.Tasks;

	/// <summary>
	///		Displays the status of software virtualization tasks.
	/// </summary>
	public class SVTaskStatusGrid : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbGridID;
		protected Brareza.NS.UI.Controls.NavigationCtrl NavigationCtrl1;
		protected Brareza.NS.UI.Controls.ReportCtrl reportControl;
		protected Brareza.NS.UI.Controls.ErrorCtrl errorControl;
		protected Brareza.SV.Resources.ResourceManagerEx resMgrSVWizard;
		protected DataSet dsSVItemInfo;
		protected System.Web.UI.WebControls.CheckBox chkRequestedByUser;
		protected System.Web.UI.WebControls.CheckBox chkApprovedByAdministrator;
		protected System.Web.UI.WebControls.CheckBox chkScheduledByAdministrator;

		private Guid guidNSTasksTab = new Guid( "{40700AAA-3C3F-4319-B65A-90CDCD421035}" );
		private Guid guidNSTasksTree = new Guid( "{470b2faf-b3ac-47f9-a566-24d8d2017954}" );
		private static string NAME_FORMAT = String.Empty;

		private String strTaskName ;
		private String strState;
		private String strAppliesTo;
		private String strFailures;
		private String strNotRun;
		private String strSuccess;
		private String strScheduleOn;
		private String strCreatedOn;
		private Guid guidSVSolutionGuid = new Guid( "{b9490af8-03d8-4894-bb1b-9e025e2a7735}" );
		
		/// <summary>
		/// Set to true if the Task being Re-Run has failed on any one client and 
		/// false otherwise
		/// </summary>
		private bool m_bReRun = false;

		/// <summary>
		/// To hold count of success count
		/// </summary>
		private int intCountSuceeded = 0;

		/// <summary>
		/// To hold count of failure count
		/// </summary>
		private int intCountFailed = 0;

		/// <summary>
		/// To hold sort order string to sort the grid
		/// </summary>
		private string g_strSortOrder;

		/// <summary>
		/// To hold filter expression to filter grid items
		/// </summary>
		private string g_strFilterExpr;

		/// <summary>
		/// To hold java script to be used for registering clientside code
		/// </summary>
		private StringBuilder script;

		/// <summary>
		/// To hold filtered datatable from datagrid dataset
		/// </summary>
		protected DataTable dtFilterTable;

		/// <summary>
		/// To keep track of the no of records in the grid
		/// </summary>
		private bool bNoRecords;

		/// <summary>
		/// Initializes the control
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			ID = "SVTaskStatusGrid";
			this.Load += new System.EventHandler( this.Page_Load );
			this.Init += new System.EventHandler( this.Page_Init );
		}

		/// <summary>
		/// Will set up grid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void  Page_Init(object sender, EventArgs e)
		{
			//Load All the values for the columns once - to prevent database calls and for better performance.
			strTaskName =	resMgrSVWizard.GetString("SWDWizard.dgdHeaderTaskName");
			strState=resMgrSVWizard.GetString("SWDWizard.dgdHeaderState");
			strAppliesTo=resMgrSVWizard.GetString("SWDWizard.dgdHeaderAppliedOn");
			strFailures=resMgrSVWizard.GetString("Failure");
			strNotRun=resMgrSVWizard.GetString("NotRun");
			strSuccess=resMgrSVWizard.GetString("Success");
			strScheduleOn=resMgrSVWizard.GetString("SWDWizard.dgdHeaderScheduleOn");
			strCreatedOn=resMgrSVWizard.GetString("SWDWizard.dgdHeaderCreatedOn");

			//Load Labels of Filter Items
			chkRequestedByUser.Text = resMgrSVWizard.GetString("chkRequestedByUser");
			chkApprovedByAdministrator.Text = resMgrSVWizard.GetString("ApprovedByAdministrator");
			chkScheduledByAdministrator.Text = resMgrSVWizard.GetString("chkScheduledByAdministrator");

			//Set up grid and add new grid controller/toolbar to Wizard toolbars
			reportControl.ViewAddToolBar = ( (LaunchSVWizard) Page).myViewAddToolBar;
			reportControl.ToolbarsVisible = false;
			( (LaunchSVWizard) Page ).mytbContextRightClick = ToolBarButton.NewTreeRightClickButton( Page );
			( (LaunchSVWizard) Page ).mytbContextRightClick.ID = "tbContextRightClick";
			( (LaunchSVWizard) Page ).myContextToolBar.Add( ( (LaunchSVWizard) Page ).mytbContextRightClick );
		}

		void Page_Load(object sender, EventArgs e)
		{
			bool bDateFilterChanged = false;

			//Initialization
			tbGridID.Value = "";

			//Check if this is a Post Back condition			
			if (IsPostBack)
			{
				string strClearAll = Request["txtClearAll1"];
				// A postback that does not carry txtClearAll1 is not meant for this grid, so the
				// control skips all rebinding and script registration.
				if (strClearAll == null)
					return;
				
				//Retrive sort order and filter expression from the ViewState
				g_strSortOrder = (string) ViewState["strSortOrder"];
				g_strFilterExpr = (string) ViewState["strFilterExpr"];

				//Check if the particular postback is due to some action on the clear all button
				if (strClearAll=="")
				{
					// Every later step on this path reads dsSVItemInfo, so it must be restored
					// from ViewState before the selected task or the filters are handled.
					dsSVItemInfo = (DataSet) ViewState["dsSVItemInfo"];
					//Check which item is selected by user
					if (Request["tbGuidSelected"]!=null)
					{
						//Get the right Item Guid
						string strGuidSelected = Request["tbGuidSelected"];
						if (strGuidSelected!="")
						{
							//Convert to GUID type
							Guid guidSelected = new Guid(strGuidSelected.Trim());
							//Getting the AdvertisementItem object from the Guid
							AdvertisementItem objSVTaskItem= Item.GetItem(guidSelected) as AdvertisementItem;
							Guid guidParentCollectionItem = objSVTaskItem.ParentFolderGuid;

							// Placeholder {6} is a new dash-free Guid on each open, so the content
							// frame name is different every time a task is opened.
							String strSVTaskNaviagtion = string.Format("{0}/Item.aspx?ContentFrame=content{6}&Guid={4}&ConsoleGuid={1}&TabGuid={2}&TreeGuid={3}&ItemGuid={4}&ParentGuid={5}", PathService.GetNSVirtualDir(), 
								                                        NavigationCtrl1.NSConsoleGuid, 
                                                                        guidNSTasksTab,
																		guidNSTasksTree, 
                                                                        guidSelected,
                                                                        guidParentCollectionItem,System.Guid.NewGuid().ToString().Replace("-",""));

							//Register startup script to open up selected task
							Page.RegisterStartupScript(string.Empty, string.Format(@"<script language='javascript'>SVTaskTypeFunction('{0}');</script>", strSVTaskNaviagtion)); 
						}
					}

					//Check Whether date filter value has been changed and take proper actions
					//Deals with a post back from the dateFilter drop down list
					if (Request["tbDateFilter"] != null)
					{
						string strDateFilter = Request["tbDateFilter"];
						//Check if the drop down selection was empty
						if (strDateFilter.Trim() != "")
						{
							//Check if the the page got posted back because of a Refresh button click
							if (Request["tbRefresh"]!=null)
							{
								// Refresh resets the sort to newest first and rebuilds the rows
								// from the database into a fresh DataSet, while keeping the chosen
								// date filter.
								if ( Request["tbRefresh"].ToString().Trim() == "Refresh" )
								{
									g_strSortOrder = string.Format("[{0}] Desc", strCreatedOn );  
									ViewState["strSortOrder"]=g_strSortOrder;			
									
									g_strFilterExpr = GetFilterExpression(strDateFilter);
									ViewState["strFilterExpr"]=g_strFilterExpr;
									
									dsSVItemInfo = new DataSet("SVTaskItemInfo");
									CreateSchemaAndPopulateDataSet();
								}
								else
								{
									//Page got posted back due to the change in the indexes of date filter
									ddDateFilterSelectionChanged(strDateFilter);
									bDateFilterChanged = true;
								}
							}
							else
							{
								//Page got posted back due to the change in the indexes of date filter
								ddDateFilterSelectionChanged(strDateFilter);
								bDateFilterChanged = true;
							}
						}
					}

					//If the date filter index was not changed or even if the changed date drop down has a selection of
					//Last 25 or Last 10 and there is some change in the filter options -- Rebind the dataset
					if ((Request["tbRequestedByUser"]!=null || Request["tbApprovedByAdministrator"]!=null || 
						 Request["tbScheduledByAdministrator"]!=null)  && 
						(Request["tbRequestedByUser"].ToString().Trim() != string.Empty && 
						Request["tbApprovedByAdministrator"].ToString().Trim() != string.Empty && 
						Request["tbScheduledByAdministrator"].ToString().Trim() != string.Empty ) && 
						bDateFilterChanged==false )
					{
						BindDataSet();
					}
				}
				else
				{
					CreateSchemaAndPopulateDataSet();					
				}

				//If there are some records for the grid then register startup script for the grid
				if (bNoRecords == false)
				{
					try
					{
						if (reportControl.Controls.Count > 0)
						{
							// The grid is found by a fixed position inside the report control's
							// child tree. A different layout makes an index go out of range, which
							// is reported as a cache timeout.
							if ((reportControl.Controls[4].Controls[0].Controls[3].Controls[0] as FlexGridCtrl) != null)
							{  
								//Get the grid Id generated dynamically by report control
								string gridid = (reportControl.Controls[4].Controls[0].Controls[3].Controls[0] as FlexGridCtrl).gridId;

								//Register startup script to resize data grid after page is loaded
								// Set GridID Field to the grid ID so that we can find it later.
								tbGridID.Value = gridid;

								//Create the script...
								script = new StringBuilder();
								script.Append("<script for=\"");
								script.Append(tbGridID.Value);
								script.Append("\" event=\"Click\" language=\"javascript\">OnGridSelectItem();</script>");
								this.Page.RegisterStartupScript("scriptForGrid", script.ToString());
								script = new StringBuilder();


								script.Append("<script for=\"");
								script.Append(tbGridID.Value);
								script.Append("\" event=\"DblClick\" language=\"javascript\">NavigateToSVTask();</script>");
								this.Page.RegisterStartupScript("scriptForGridDoubleClick", script.ToString());								
								script = new StringBuilder();

								//Register the script for firing the onresize event of datagrid
								script.Append("<script for=\"");
								script.Append(tbGridID.Value);
								script.Append("\" event=\"onresize\" language=\"javascript\">ResizeDataGrid();</script>");
								this.Page.RegisterStartupScript("scriptForGridResize", script.ToString());

								//Set the context menu factory for right click context menu of the data grid							
								(reportControl.Controls[4].Controls[0].Controls[3].Controls[0] as FlexGridCtrl).ContextMenuFactoryGuid = typeof(Brareza.NS.UI.ContextMenus.IVLContextMenuFactory).GUID;
							
								//Get the current page cache object for given data grid control and set the context menu factory.
								reportControl.GlobalSessionCache[typeof(Brareza.NS.UI.ContextMenus.IVLContextMenuFactory).GUID.ToString().ToLower( )] = new Brareza.NS.UI.ContextMenus.IVLContextMenuFactory();						
							}
						}
					}
						//catch cache cleared exception and redirect to application default page to recreate the session.
					catch (Exception exception)
					{
						// Only an out-of-range index is turned into a cache timeout. Any other
						// exception while wiring the grid scripts is ignored and the page still
						// renders.
						if (exception is ArgumentOutOfRangeException)
						{
							throw new Brareza.NS.Exceptions.BrireRenCacheTimeOutException();
						}
					}
				}
			}
			else
			{
				//This is a fresh take on the grid
				//Set up initial sort order
				g_strSortOrder = string.Format("[{0}] Desc", strCreatedOn );  
				// On first load g_strFilterExpr has not been set yet, so ViewState stores null
				// here. Later postbacks read that value back as the filter expression.
				ViewState["strSortOrder"]=g_strSortOrder;
				ViewState["strFilterExpr"]=g_strFilterExpr;
				
				//populate the Taskstatus grid
				dsSVItemInfo = new DataSet("SVTaskItemInfo");
				CreateSchemaAndPopulateDataSet();
			}
		}

		/// <summary>
		/// Will create the required schema and populates the data set with SV status data
		/// </summary>
		private void CreateSchemaAndPopulateDataSet()
		{
			//create the schema required for the dataset
			try
			{
				// The schema is only added where it is missing, so this call does no harm on a
				// DataSet that already has the table and columns.
				CreateItemInfoDataSetSchema(dsSVItemInfo);

				//Populate Grid
				PopulateGrid();

				//Save DataSet in ViewState, bind dataset to grid for display
				ViewState["dsSVItemInfo"] = dsSVItemInfo;
				BindDataSet();
			}
			catch(Exception nsex)
			{
				// A failure while building or binding is written straight into the response
				// instead of being logged.
				Response.Write(nsex.Message);
			}
		}

		/// <summary>
		/// Will filter the data as per criteria mentioned in filters and then bind dataset to report control for display
		/// </summary>
		public void BindDataSet()
		{
			try
			{
				//Accept all changes so that report will display changes made
				dsSVItemInfo.Tables["Item Info"].AcceptChanges();

				//Get filtered data
				DataView oItemInfoDataView = dsSVItemInfo.Tables["Item Info"].DefaultView;
				FilterItemInfoDataView(oItemInfoDataView, g_strSortOrder,g_strFilterExpr);

				// The report control takes a table, not a DataView, so the sorted and filtered
				// view rows are copied into a clone that has the same schema.
				dtFilterTable = new DataTable();
				dtFilterTable = dsSVItemInfo.Tables["Item Info"].Clone();
				foreach (DataRowView drv in oItemInfoDataView)
				{
					dtFilterTable.ImportRow(drv.Row);
				}

				//Bind data to grid for display, report control doesnt support dataview.
				Report rep = new DummyReport(dtFilterTable);
				// With no rows the report is not bound at all. The no-records message is shown
				// once and the grid id is cleared, so the client scripts have no grid to attach
				// to.
				if ( rep.HaveResults && dtFilterTable.Rows.Count > 0)
				{
					reportControl.DataSource = rep;
					reportControl.DataBind();
					reportControl.PagingVisible = true;

					try
					{
						if (reportControl.Controls.Count > 0)
						{
							if ((reportControl.Controls[4].Controls[0].Controls[3].Controls[0] as FlexGridCtrl) != null)
							{  
								//Get the grid Id generated dynamically by report control
								string gridid = (reportControl.Controls[4].Controls[0].Controls[3].Controls[0] as FlexGridCtrl).gridId;

								//Register startup script to resize data grid after page is loaded
								// Set GridID Field to the grid ID so that we can find it later.
								tbGridID.Value = gridid;

								//Create the script...
								script = new StringBuilder();
								script.Append("<script for=\"");
								script.Append(tbGridID.Value);
								script.Append("\" event=\"Click\" language=\"javascript\">OnGridSelectItem();</script>");
								this.Page.RegisterStartupScript("scriptForGrid", script.ToString());
								script = new StringBuilder();


								script.Append("<script for=\"");
								script.Append(tbGridID.Value);
								script.Append("\" event=\"DblClick\" language=\"javascript\">NavigateToSVTask();</script>");
								this.Page.RegisterStartupScript("scriptForGridDoubleClick", script.ToString());								
								script = new StringBuilder();

								//Register the script for firing the onresize event of datagrid
								script.Append("<script for=\"");
								script.Append(tbGridID.Value);
								script.Append("\" event=\"onresize\" language=\"javascript\">ResizeDataGrid();</script>");
								this.Page.RegisterStartupScript("scriptForGridResize", script.ToString());

								//Set the context menu factory for right click context menu of the data grid							
								(reportControl.Controls[4].Controls[0].Controls[3].Controls[0] as FlexGridCtrl).ContextMenuFactoryGuid = typeof(Brareza.NS.UI.ContextMenus.IVLContextMenuFactory).GUID;
							
								//Get the current page cache object for given data grid control and set the context menu factory.
								reportControl.GlobalSessionCache[typeof(Brareza.NS.UI.ContextMenus.IVLContextMenuFactory).GUID.ToString().ToLower( )] = new Brareza.NS.UI.ContextMenus.IVLContextMenuFactory();						
							}
						}
					}
						//catch cache cleared exception and redirect to application default page to recreate the session.
					catch (Exception exception)
					{
						if (exception is ArgumentOutOfRangeException)
						{
							throw new Brareza.NS.Exceptions.BrireRenCacheTimeOutException();
						}
					}

					bNoRecords=false;
					errorControl.StatusMessages.Clear();
				}
				else
				{
					bNoRecords=true;
					if(!errorControl.StatusMessages.Contains(resMgrSVWizard.GetString("lblNoRecordMessage")))
					{
						errorControl.StatusMessages.Add(resMgrSVWizard.GetString("lblNoRecordMessage"));
					}
					tbGridID.Value = "";	
				}

				// This undoes the "Last N" deletions made through the view, so the table kept in
				// ViewState still has every task. It works because AcceptChanges ran before
				// filtering, so only the deletions count as pending changes.
				dsSVItemInfo.Tables["Item Info"].RejectChanges();
			}
			catch (Exception bdex)
			{
				EventLog.ReportError(string.Format("{0} {1}",resMgrSVWizard.GetString("errBindDataset") , bdex.Message), resMgrSVWizard.GetString("DisplaySWDItemStatusInfo"));
			}
		}


		/// <summary>
		/// Will define schema for data to be populated into the dataset
		/// </summary>
		/// <param name="dsItemInfo"></param>
		private void CreateItemInfoDataSetSchema(DataSet dsItemInfo)
		{
			if (!dsItemInfo.Tables.Contains("Item Info"))
			{
				dsItemInfo.Tables.Add("Item Info");
			}

			// Tables[0] is assumed to be "Item Info", which holds only while this DataSet contains
			// no other table.
			if (!dsItemInfo.Tables[0].Columns.Contains("ItemGuid"))
			{
				dsItemInfo.Tables[0].Columns.Add("ItemGuid",typeof(System.Guid));
			}

			//Add a column of TaskName
			if (!dsItemInfo.Tables[0].Columns.Contains(strTaskName))
			{
				// The visible columns are named by localized header text cached in Page_Init.
				// Filter and sort expressions therefore wrap them in brackets, and Page_Init must
				// run before this method.
				dsItemInfo.Tables[0].Columns.Add(strTaskName);
			}

			//Add a column of enabled
			if (!dsItemInfo.Tables[0].Columns.Contains(strState))
			{
				dsItemInfo.Tables[0].Columns.Add(strState);
			}

			//Add column of Applies to
			if (!dsItemInfo.Tables[0].Columns.Contains(strAppliesTo))
			{
				dsItemInfo.Tables[0].Columns.Add(strAppliesTo);
			}

			// Add the new failures column right after the ApplyTo column
			if (!dsItemInfo.Tables[0].Columns.Contains(strFailures))
			{
				// Use the resource manager so the names can be localized.
				dsItemInfo.Tables[0].Columns.Add(strFailures);				
			}

			// Add the new notRun column right after the Failures column
			if (!dsItemInfo.Tables[0].Columns.Contains(strNotRun))
			{
				// Use the resource manager so the names can be localized.
				dsItemInfo.Tables[0].Columns.Add(strNotRun);
			}

			//Add a success column
			if (!dsItemInfo.Tables[0].Columns.Contains(strSuccess))
			{
				dsItemInfo.Tables[0].Columns.Add(strSuccess);
			}

			//Add a schedule column
			if (!dsItemInfo.Tables[0].Columns.Contains(strScheduleOn))
			{
				dsItemInfo.Tables[0].Columns.Add(strScheduleOn);
			}

			//Add a column of Created On
			if (!dsItemInfo.Tables[0].Columns.Contains(strCreatedOn))
			{
				// Created On is typed as DateTime so that the date filters' #…# literals and the
				// descending sort compare dates, not text.
				dsItemInfo.Tables[0].Columns.Add(strCreatedOn,System.Type.GetType("System.DateTime"));
			}

			//Add a hidden column
			if (!dsItemInfo.Tables[0].Columns.Contains("HiddenGuid"))
			{
				dsItemInfo.Tables[0].Columns.Add("HiddenGuid");
			}

			//Add a RunOnceAsapStatus Column
			if (!dsItemInfo.Tables[0].Columns.Contains("RunOnceASAPStatus"))
			{
				dsItemInfo.Tables[0].Columns.Add("RunOnceASAPStatus");
			}

			//Add a TaskType Column
			if (!dsItemInfo.Tables[0].Columns.Contains("TaskType"))
			{
				dsItemInfo.Tables[0].Columns.Add("TaskType");
			}
		}

		/// <summary>
		/// This will fill data in the dataset. It gathers the data from the database.
		/// </summary>
		private void PopulateGrid()
		{
			try
			{
				DataRow workingRow;

				// Each stored procedure row must provide Name, State, AppliesTo, ScheduleXML,
				// Guid, Created On, RemoveAfterRun and TaskType.
				using( DatabaseContext db = DatabaseContext.GetContext(true) )
				{
					IDbCommand myCMD = db.CreateCommand();
					myCMD.CommandType = CommandType.StoredProcedure;
					myCMD.CommandText = "sp_SVWizardAndStatus";

					IDataAdapter myAdapter = db.CreateDataAdapter(myCMD);
					DataSet myDataSet = new DataSet();
					myAdapter.Fill(myDataSet);

					for(int i= 0 ; i < myDataSet.Tables[0].Rows.Count ; i++ )
					{
						//Create a new row in the data set
						workingRow = myDataSet.Tables[0].Rows[i];
						DataRow newRow = dsSVItemInfo.Tables["Item Info"].NewRow();						
						//Edit the row column by column
						//Assign Task Name
						newRow[strTaskName] = workingRow["Name"];
						
						//Assign State
						newRow[strState] = workingRow["State"];
						// The flag arrives as text, so only the exact text "True" shows as
						// enabled.
						if ( newRow[strState].ToString()=="True")
							newRow[strState] = resMgrSVWizard.GetString("Enabled");
						else
							newRow[strState] = resMgrSVWizard.GetString("Disabled");
					
						//Assign AppliesTo
						newRow[strAppliesTo] = workingRow["AppliesTo"];
						if (newRow[strAppliesTo] == null || newRow[strAppliesTo].ToString() == string.Empty )
						{
							newRow[strAppliesTo] = resMgrSVWizard.GetString("SWDWizard.lblNoCollection");
						}

						//Assign Schedule On And Get Computer Local Time corresponding to this schedule
						string strClientScheduleXml = string.Format("{0}",workingRow["ScheduleXML"]);
						//Add an empty schedule in case it is null
						if (strClientScheduleXml == null || strClientScheduleXml == string.Empty)
						{
							// A task without a schedule is given an empty schedule element, so the
							// XML parsing and the SVSchedule below get a valid document.
							strClientScheduleXml = "<schedule />";
						}
						//Create sv schedule object using schedule xml
						newRow[strScheduleOn] = GetScheduleDescFromScheduleXML(strClientScheduleXml);					
						//Get the last execution time from the schedule						
						SVSchedule sched = new SVSchedule(strClientScheduleXml);
						DateTime svTimeFirst;
						DateTime dtLastExecTime;
						svTimeFirst = sched.GetFirstExecutionTime();
						//if Current datetime is Later than first execution time then get last executed time using built in SV function GetLastExecutionTime()
						//if Current datetime is earlier than first execution time then check if the schedule is set to run schedule asap, if yes
						//LastExecutionTime will be Min Date Time value (0001-01-01 00:00:00) else read the scheduled date time and this datetime 
						//will become LastExecution time for that Task any client.

						if (System.DateTime.Now < svTimeFirst)
						{							
							if (sched.IsScheduleRunASAP())
							{
								dtLastExecTime = sched.ReturnSQLMinDate();
							}
							else
							{
								dtLastExecTime = sched.GetLastExecutionTime(System.DateTime.Now);
							}
						}
						else
						{							
							dtLastExecTime = sched.GetLastExecutionTime(System.DateTime.Now);
						}
						// DateTime.MinValue (year 1) is below the lowest value a SQL datetime
						// parameter accepts, so it is replaced with the schedule's SQL minimum
						// date before the queries below use it.
						if (dtLastExecTime.Equals(System.DateTime.MinValue))
						{							
							dtLastExecTime = sched.ReturnSQLMinDate();
						}

						//Get GUID of the Task Adv to help retrieve the execution status
						string strGuid=workingRow["Guid"].ToString();
						Guid myGuid = new Guid(strGuid);

						// BuildStatusString returns nothing. It leaves its results in
						// intCountSuceeded, intCountFailed and m_bReRun, so these fields must be
						// read only after this call and before the next row.
						BuildStatusString(myGuid,dtLastExecTime);
						
						newRow[strSuccess] = intCountSuceeded;
						newRow[strFailures] = intCountFailed;

						// Addition for showing number of not run resources for a spec, 
						//the number of resources the spec is applied to but no status messages have been logged
						newRow[strNotRun] = GetAppliedResourceCount(myGuid, dtLastExecTime);

						//Assign Created On
						newRow[strCreatedOn] = workingRow["Created On"];
						
						//Do operation on hidden column to save data to be read while navigating to finish screen or to display image indicating failures
						string strRemoveAfterRun = string.Format("{0}", workingRow["RemoveAfterRun"]);
						// HiddenGuid holds "guid:ReRun:RemoveAfterRun", for example "…:True:False"
						// when at least one client failed since the last execution. The "Failed"
						// filter matches on the ":True:" in the middle, so the order of these
						// parts must not change.
						if ( strRemoveAfterRun == "true")
							newRow["HiddenGuid"] = string.Format("{0}:{1}:True",strGuid,m_bReRun);
						else
							newRow["HiddenGuid"] = string.Format("{0}:{1}:False",strGuid,m_bReRun);
						
						//Assign RunOnceASAPStatus
						newRow["RunOnceASAPStatus"] = GetRunOnceASAPStatus(strClientScheduleXml);
						
						//Assign TaskType
						newRow["TaskType"] = workingRow["TaskType"];

						//ItemGuid
						newRow["ItemGuid"] = workingRow["Guid"];

						//commit the new row to the table
						dsSVItemInfo.Tables["Item Info"].Rows.Add(newRow);
					}
				}
			}
			catch(Exception popex)
			{
				// A failure ends the loop. Rows added before the failure stay in the table.
				EventLog.ReportError(string.Format("{0} {1}",resMgrSVWizard.GetString("errPopulateDataset") , popex.Message), resMgrSVWizard.GetString("DisplaySWDItemStatusInfo"));
			}
		}

		/// <summary>
		/// Returns description of schedule from the schedule xml of client state management
		/// </summary>
		/// <param name="strClientScheduleXml"></param>
		/// <returns></returns>
		private string GetScheduleDescFromScheduleXML(string strClientScheduleXml)
		{
			//Load Schedule XML
			XmlDocument xmlClientSchedule = new XmlDocument();
			// With no resolver, external entities and DTDs in the schedule XML are not fetched.
			xmlClientSchedule.XmlResolver = null;
			// Unlike the node selection below, a parse failure here is not caught inside this
			// method. It reaches PopulateGrid, which logs it.
			xmlClientSchedule.LoadXml(strClientScheduleXml);

            XmlNodeList xmltiggerList = null;
			String strScheduleDescription = string.Empty;
			String strRunASAPDescription = string.Empty;
			
			// Get the list of triggers
			try
			{
				xmltiggerList = xmlClientSchedule.SelectNodes("//Trigger");
			}
			catch (XmlException)
			{
				xmltiggerList = null;
			}

			//check for empty schedules
			if (xmltiggerList == null || xmltiggerList.Count == 0 )
			{
				return resMgrSVWizard.GetString("SWDWizard.lblNoCustSchedule");
			}
			else
			{
				foreach(XmlElement xmlTrigger in xmltiggerList)
				{
					//Check if the trigger is a RunOnceAsap trigger. If so construct its description
					//write it to RunOnceAsapSchedule string otherwise, concatenate all trigger descriptions
					if ( xmlTrigger.GetAttribute ("Type").Equals( "-1"))
					{
						//Check if description attribute is empty
						if(xmlTrigger.GetAttribute("Description") == string.Empty )
							strRunASAPDescription = "As soon as possible";
						else
							strRunASAPDescription = xmlTrigger.GetAttribute("Description");
					}
					else
					{
						if (strScheduleDescription.Equals( string.Empty ))
							strScheduleDescription = xmlTrigger.GetAttribute("Description");
						else
							strScheduleDescription = strScheduleDescription + "; " + xmlTrigger.GetAttribute("Description");
					}
				}

				if (strRunASAPDescription.Equals(String.Empty) || strScheduleDescription.Equals(String.Empty))
					return (strRunASAPDescription + strScheduleDescription);
				else
					return (strRunASAPDescription + "; " +strScheduleDescription);
			}
		}

		/// <summary>
		/// Will evaluate Whether the schedule consists of a run ONCE ASAP trigger
		/// </summary>
		/// <param name="strClientScheduleXml"></param>
		/// <returns></returns>
		private bool GetRunOnceASAPStatus(string strClientScheduleXml)
		{
			//Local declarations
			bool bRunOnceASAPStatus = false;
			bool bRunOnceTrigger = false;
			bool bRepeatTrigger = false;
			bool bRunASAPTrigger = false;
			XmlDocument xmlClientSchedule = null;
			XmlNodeList xmltiggerList= null;

			//Load XmlDocument
			try
			{
				xmlClientSchedule = new XmlDocument();
				xmlClientSchedule.XmlResolver = null;
				xmlClientSchedule.LoadXml(strClientScheduleXml);
				xmltiggerList = xmlClientSchedule.SelectNodes("//Trigger");
			}
			catch (XmlException)
			{
				xmltiggerList = null;
			}

			//check for empty schedules
			if (xmltiggerList == null || xmltiggerList.Count == 0 )
			{
				bRunOnceASAPStatus = false;
			}
			else
			{
				foreach(XmlElement xmlTrigger in xmltiggerList)
				{
					// Type "-1" and "0" count as one-time triggers. Any other type, including a
					// missing Type attribute, counts as repeating.
					if (xmlTrigger.GetAttribute ("Type") == "-1")
					{					
						bRunOnceTrigger = true;
					}
					else if (xmlTrigger.GetAttribute ("Type") == "0")
					{
						bRunASAPTrigger = true;
					}
					else
					{
						bRepeatTrigger = true;
					}
				}

				//if schedule has a runOnce trigger or a run ASAP trigger and if it does not have any repeat trigger, then set RunOnceAsapstatus to true                    
				if (((bRunOnceTrigger) || (bRunASAPTrigger))  &&  (! bRepeatTrigger))
				{
					bRunOnceASAPStatus = true;
				}
				else
				{
					bRunOnceASAPStatus = false;
				}
			}
			return bRunOnceASAPStatus;
		}


		/// <summary>
		/// Sorts and filters the item info view as per the sort expression, filter expression and task type filters
		/// </summary>
		/// <param name="dvItemInfo">The view to sort and filter.</param>
		/// <param name="strSortExpr">The sort expression.</param>
		/// <param name="strFilterExpr">Filter expression.</param>
		private  void FilterItemInfoDataView(DataView dvItemInfo, string strSortExpr,string strFilterExpr)
		{
			//Set Sort Order 
			dvItemInfo.Sort = strSortExpr;
	
			//Set Filter Expressions
			//Dont use special filter for DateVal as this comes from Drop down and there is no [DateVal] column ...						
			//Check if filter Expression is a drop down value
			if (strFilterExpr == null)
				strFilterExpr = String.Empty;
			if(!strFilterExpr.Equals(String.Empty))
			{
				// A numeric filter here can only come from the "Last 10" or "Last 25" choices,
				// which GetFilterExpression turns into the bare strings "10" and "25". Date and
				// state filters start with "[", a space or a column name, so they never reach
				// int.Parse. The number is used as a row count, not as a row filter, and is then
				// cleared so it is never set as RowFilter.
				if(strFilterExpr.StartsWith("2") || strFilterExpr.StartsWith("1"))
				{
					if (int.Parse(strFilterExpr) == 25 || int.Parse(strFilterExpr) == 10)
					{
						// The view must already be sorted by Created On descending (see
						// ddDateFilterSelectionChanged), because deletion is by position. For
						// example, with 40 rows and "Last 10", positions 39 down to 10 are deleted
						// and the 10 newest rows stay.
						DeleteExtraViewItem(dvItemInfo,strFilterExpr);
						strFilterExpr = "";
					}
				}
			}

			string strRequestedByUser = Request["tbRequestedByUser"];
			string strApprovedByAdministrator = Request["tbApprovedByAdministrator"];
			string strScheduledByAdministrator = Request["tbScheduledByAdministrator"];

			//Apply Filter Based on selection
			if((strRequestedByUser == "true") || (strApprovedByAdministrator == "true")|| (strScheduledByAdministrator == "true"))
			{
				if (strFilterExpr.Length > 0)
				{
					strFilterExpr += " AND ";
				}
				strFilterExpr += " (";
				if(strRequestedByUser == "true")
				{
					strFilterExpr += " TaskType = 'RequestedByUser'";
				}
				if(strApprovedByAdministrator == "true")
				{
					if(strRequestedByUser == "true")
					{
						strFilterExpr += " OR TaskType = 'ApprovedByAdministrator'";
					}
					else
					{
						strFilterExpr += " TaskType = 'ApprovedByAdministrator'";
					}
				}
				if(strScheduledByAdministrator == "true")
				{
					if(strRequestedByUser == "true" || strApprovedByAdministrator == "true")
					{
						strFilterExpr += " OR TaskType = 'ScheduledByAdministrator'";
					}
					else
					{
						strFilterExpr += " TaskType = 'ScheduledByAdministrator'";
					}
				}
				
				strFilterExpr += " ) ";
			}
			// When all three boxes are explicitly "false", only tasks of other origins are shown.
			// Fields that are absent match neither branch, so no type filter is applied.
			if((strRequestedByUser == "false") && (strApprovedByAdministrator == "false")&& (strScheduledByAdministrator == "false"))
			{

				if (strFilterExpr.Length > 0)
				{
					strFilterExpr += " AND (TaskType <> 'RequestedByUser' AND TaskType <> 'ApprovedByAdministrator' AND TaskType <> 'ScheduledByAdministrator')";
				}
				else
				{
					strFilterExpr += " (TaskType <> 'RequestedByUser' AND TaskType <> 'ApprovedByAdministrator' AND TaskType <> 'ScheduledByAdministrator')";
				}
			}

			dvItemInfo.RowFilter=strFilterExpr;

			//Filter to deal with no delete rows
			dvItemInfo.RowStateFilter= DataViewRowState.CurrentRows;
		}

		/// <summary>
		/// This will remove "extra" records from the view.
		/// </summary>
		/// <param name="dvItemInfo"></param>
		/// <param name="strFilterExpr"></param>
		private void DeleteExtraViewItem(DataView dvItemInfo, string strFilterExpr)
		{
			int n = dvItemInfo.Count;

			dvItemInfo.AllowDelete = true;

			// Delete the selected items first.
			for (; n > int.Parse(strFilterExpr); n-- )
			{
				dvItemInfo.Delete((n-1));
			}
		}

		/// <summary>
		/// This function will return a filter expression suitable to be inserted into the query.
		/// </summary>
		/// <param name="strFilterItemValue"></param>
		/// <returns></returns>
		private string GetFilterExpression(string strFilterItemValue)
		{
			//Get CultureInfo for a format provider
			CultureInfo culture = new CultureInfo("en-US");
			StringBuilder strBuilder = new StringBuilder();

			int dayoffset;
			// Today covers [today 00:00, tomorrow 00:00). Yesterday covers [yesterday 00:00, today
			// 00:00).
			if(strFilterItemValue =="Today")
			{
				strBuilder.Append("[");
				strBuilder.Append(strCreatedOn);
				strBuilder.Append("] >= # ");
				strBuilder.Append(System.DateTime.Today.ToString(culture));
				strBuilder.Append("# AND [");
				strBuilder.Append(strCreatedOn);
				strBuilder.Append("] < # ");
				strBuilder.Append(System.DateTime.Today.AddDays(1).ToString(culture));
				strBuilder.Append("#");
			}
			else if(strFilterItemValue == "Yesterday")
			{
				strBuilder.Append("[");
				strBuilder.Append(strCreatedOn);
				strBuilder.Append("] < # ");
				strBuilder.Append(System.DateTime.Today.ToString(culture));
				strBuilder.Append("# AND [");
				strBuilder.Append(strCreatedOn);
				strBuilder.Append("] >= # ");
				strBuilder.Append(System.DateTime.Today.AddDays(-(1)).ToString(culture));
				strBuilder.Append("#");
			}
			else if(strFilterItemValue =="Past Week")
			{
				// MyDayOfWeek counts Monday as 1 through Sunday as 7. On a Wednesday the offset is
				// 3, so the range is from Today-9 up to, but not including, Today-2.
				dayoffset =MyDayOfWeek(System.DateTime.Today.DayOfWeek);
				strBuilder.Append("[");
				strBuilder.Append(strCreatedOn);
				strBuilder.Append("] >= # ");
				strBuilder.Append(System.DateTime.Today.AddDays(-(dayoffset+6)).ToString(culture));
				strBuilder.Append("# AND [");
				strBuilder.Append(strCreatedOn);
				strBuilder.Append("] < # ");
				strBuilder.Append(System.DateTime.Today.AddDays(-(dayoffset-1)).ToString(culture));
				strBuilder.Append("#");
			}
			else if(strFilterItemValue =="Past Month")
			{
				strBuilder.Append("[");
				strBuilder.Append(strCreatedOn);
				strBuilder.Append("] >= # ");
				// The range runs from the first day of the previous month up to, but not
				// including, the first day of this month. For example, on 15 March this is from
				// 1 February up to 1 March.
				strBuilder.Append(System.DateTime.Today.AddMonths(-1).AddDays(-(System.DateTime.Today.AddMonths(-1).Day)).AddDays(1).ToString(culture));
				strBuilder.Append("# AND [");
				strBuilder.Append(strCreatedOn);
				strBuilder.Append("] < # ");
				strBuilder.Append(System.DateTime.Today.AddDays(-(System.DateTime.Today.Day)).AddDays(1).ToString(culture));
				strBuilder.Append("#");
			}
			else if(strFilterItemValue == "Last 10")
			{
				// We are simply defining the filter to be the number of items to
				// delete in the view.
				strBuilder.Append("10");
			}
			else if(strFilterItemValue == "Last 25")
			{
				// We are simply defining the filter to be the number of items to
				// delete in the view.
				strBuilder.Append("25");
			}
			else if(strFilterItemValue == "Currently Active")
			{
				strBuilder.Append(" ");
				strBuilder.Append(strState);
				strBuilder.Append(" = 'Enabled'");
			}
			else if(strFilterItemValue == "Failed")
			{
				// This matches the ReRun part of HiddenGuid, which is True when any client failed
				// since the last execution.
				strBuilder.Append("HiddenGuid LIKE '%:True:%'");
			}
			else if(strFilterItemValue == "Not Run")
			{
				strBuilder.Append("[");
				strBuilder.Append(strNotRun);
				strBuilder.Append("] > 0");
			}
			else if(strFilterItemValue == "Successful")
			{
				strBuilder.Append(" ");
				strBuilder.Append(strSuccess);
				strBuilder.Append(" > 0");
			}

			// An unknown choice gives an empty expression, which means no date or state filter.
			return strBuilder.ToString();
		}

		private int MyDayOfWeek(DayOfWeek dowToday)
		{
			int intDow = 0;

			switch (dowToday)
			{
				case DayOfWeek.Friday:
				{
					intDow =5;
					break;
				}
				case DayOfWeek.Monday:
				{
					intDow =1;
					break;
				}
				case DayOfWeek.Saturday:
				{
					intDow =6;
					break;
				}
				case DayOfWeek.Sunday:
				{
					intDow =7;
					break;
				}
				case DayOfWeek.Thursday:
				{
					intDow =4;
					break;
				}
				case DayOfWeek.Tuesday:
				{
					intDow =2;
					break;
				}
				case DayOfWeek.Wednesday:
				{
					intDow =3;
					break;
				}
			}
			return intDow;
		}


		/// <summary>
		/// This will compute the success and failure counts for the given advertisement since the last execution time.
		/// </summary>
		/// <param name="guidAdvertisement"></param>
		/// <param name="dtLastExecTime"></param>
		private void BuildStatusString(Guid guidAdvertisement, DateTime dtLastExecTime)
		{
			DataTable dtAdvData = null;

			// The counters are reset on every call because the same fields are shared across all
			// rows. If the query throws, whatever was counted before the exception is kept.
			intCountSuceeded = 0;
			intCountFailed = 0;
			m_bReRun = false;
			try
			{
				string strSQL = @"SELECT BrireRenEvt_BrireRen_SWD_Execution.WrkstaId, BrireRenEvt_BrireRen_SWD_Execution.Status
												FROM BrireRenEvt_BrireRen_SWD_Execution
												INNER JOIN vResource ON
												BrireRenEvt_BrireRen_SWD_Execution.WrkstaId = vResource.[ResourceId]
											WHERE BrireRenEvt_BrireRen_SWD_Execution.AdvertisementId = @GuidAdvertisement
											AND BrireRenEvt_BrireRen_SWD_Execution._eventTime >= @LastExecTime";
				using( DatabaseContext db = DatabaseContext.GetContext() )
				{	
					IDbCommand myCMD = db.CreateCommand(strSQL);
					IDbDataParameter ipId = SVDbUtils.AddParameter(myCMD, "@GuidAdvertisement", DbType.Guid);
					ipId.Value = guidAdvertisement;
					IDbDataParameter ipLastExecTimestamp = SVDbUtils.AddParameter(myCMD, "@LastExecTime", DbType.DateTime);
					ipLastExecTimestamp.Value = dtLastExecTime;

					IDataAdapter myAdapter = db.CreateDataAdapter(myCMD);
					DataSet myDataSet = new DataSet();
					dtAdvData = new DataTable("SVStatus");
					myAdapter.Fill(myDataSet);
					dtAdvData = myDataSet.Tables[0];

					foreach(DataRow oRow in dtAdvData.Rows)
					{
						// Only the exact status "Command executed" counts as a success. Any other
						// status, including an empty one, counts as a failure and marks the task
						// for re-run.
						if (oRow["Status"].ToString().Trim() == "Command executed")
						{
							intCountSuceeded++;
						}
						else
						{
							m_bReRun = true;
							intCountFailed++;
						}
					}
				}
			}
			catch (Exception bsex)
			{
				EventLog.ReportError(string.Format("{0} {1}",resMgrSVWizard.GetString("errSVStatus"), bsex.Message), resMgrSVWizard.GetString("DisplaySWDItemStatusInfo"));
			}
		}

		/// <summary>
		/// This function deals with a change in the indexes of drop down date filter
		/// </summary>
		/// <param name="strSelectedValue"></param>
		private void ddDateFilterSelectionChanged(string strSelectedValue) 
		{			
			string strSelected = strSelectedValue;

			//Get filter expression
			g_strFilterExpr = GetFilterExpression(strSelected);

			//Check if changed selection is last 10 or last 25
            if (strSelected=="Last 10" || strSelected=="Last 25")
			{
				//ORDER BY statement required to get records in descending order
				g_strSortOrder = string.Format("[{0}] Desc", strCreatedOn );  
				ViewState["strSortOrder"]=g_strSortOrder;			
			}

			//Save filter expression to ViewState			
			ViewState["strFilterExpr"]=g_strFilterExpr;

			//Sort and Filter
			BindDataSet();

		}
		
		/// <summary>
		/// Turns the given task into a disabled re-run task aimed at the resources that failed and navigates to it
		/// </summary>
		/// <param name="strGuid"></param>
		private void CloneSVTaskAndNavigate(string strGuid)
		{
			Guid itemGuid;
			string strName;

			Guid guidSVTaskCollection = new Guid();

			//Get Guid of the Task
			itemGuid = new Guid(strGuid);
			
			//Get Task
			SVTask objOriginalTask = (SVTask)Item.GetItem(itemGuid);
			if (objOriginalTask != null)
			{
				strName = objOriginalTask.Name;
				
				//Create a new resource collection, add resources to it and then only create a new Task object associated with this new collection
				guidSVTaskCollection = CreateNewResourceCollection(objOriginalTask.Guid);
				// Clone() is called before the edits below, and all the changes after it go to
				// objOriginalTask. That object's Guid is what is saved, added to the category and
				// opened.
				objOriginalTask.Clone();

				//Clear collections and add new collection in sv task object
				objOriginalTask.AppliesToCollections.Clear();
				objOriginalTask.AppliesToCollections.Add(guidSVTaskCollection, AdvertisementItem.CollectionReferenceHint, default(ItemReferenceType));
				objOriginalTask.References.Add(new Brareza.NS.ItemManagement.ItemReference(guidSVTaskCollection,AdvertisementItem.CollectionReferenceHint));

				//Set Name of the Task
				NAME_FORMAT = resMgrSVWizard.GetString("SWDRerunTaskName_Format");
				string strNewSVTaskName = ReturnNextRerunSVTaskName(strName);
				objOriginalTask.Name = strNewSVTaskName;

				//Save SV Task
				objOriginalTask.Enabled =false;
				objOriginalTask.Save();

				//Adding new task to Task Classification Category
				Category migSVTaskCategory = (Category)Item.GetItem(new Guid("{781a31cb-5bf2-464c-a6b6-f0f91ab861c9}"));
				migSVTaskCategory.Add(objOriginalTask.Guid);
				migSVTaskCategory.Save();

				//Navigate to the new task created
				NavigationCtrl1.Navigate(NavigationCtrl1.NSConsoleGuid, guidNSTasksTab, guidNSTasksTree, objOriginalTask.Guid);
			}
		}

		/// <summary>
		/// This would create a new resource collection holding the resources that failed to run the task.
		/// </summary>
		/// <returns>Guid of the new collection</returns>
		private Guid CreateNewResourceCollection(Guid guidAdv)
		{
			DataTable dtAdvData = null;
			try
			{
				string strSQL = @"SELECT Resource.[Guid]
									FROM BrireRenEvt_BrireRen_SWD_Execution
										INNER JOIN Resource ON
										BrireRenEvt_BrireRen_SWD_Execution.WrkstaId = Resource.[Id]
									WHERE BrireRenEvt_BrireRen_SWD_Execution.AdvertisementId = @GuidAdvertisement	
									AND BrireRenEvt_BrireRen_SWD_Execution.Status LIKE '%Failed%'";
				
				using( DatabaseContext db = DatabaseContext.GetContext() )
				{
					IDbCommand myCMD = db.CreateCommand(strSQL);
					IDbDataParameter ipId = SVDbUtils.AddParameter(myCMD, "@GuidAdvertisement", DbType.Guid);
					ipId.Value = guidAdv;

					IDataAdapter myAdapter = db.CreateDataAdapter(myCMD);
					DataSet myDataSet = new DataSet();
					dtAdvData = new DataTable("FailedResources");
					myAdapter.Fill(myDataSet);
					dtAdvData = myDataSet.Tables[0];
				}
				ResourceCollection collection;

				//Create a new collection
				collection = (ResourceCollection)Item.CreateInstance(new Guid("{B8B666E1-FED3-4482-8D5A-0895658317B2}"));
				if (collection == null)
				{
					EventLog.ReportError("Failed in creating new collection for the resources that failed to run SV tasks.", "Software Virtualization | Task Re-Run | CreateNewResourceCollection");
				}
				else
				{
					// The name must be set before Create, which saves the collection.
					collection.Name = GetUniqueResourceCollectionName();

					//Add all the resources returned in above query to this collection
					foreach(DataRow dr in dtAdvData.Rows)
					{
						collection.IncludeResources.Add((Guid)dr["Guid"]);
					}

					//Save the collection up. We will validate the ability to do this.
					collection.Create(Guids.Product);

					//Send a resource changed message to update the resource assignments for the collection.
					Brareza.NS.StandardItems.NSMessaging.ResourceCollectionChangedMessage msg = new Brareza.NS.StandardItems.NSMessaging.ResourceCollectionChangedMessage();
					msg.CollectionGuid = collection.Guid;
					msg.Raise();

					//The collection was created. Save it off to the new collection.
					//Set the new collection
					return (Guid)collection.Guid;
				}
			}
			catch (Exception crncex)
			{
				EventLog.ReportError(string.Format("{0} {1}",resMgrSVWizard.GetString("errSVStatus"),crncex.Message), resMgrSVWizard.GetString("DisplaySWDItemStatusInfo"));
			}

			// Guid.Empty is returned when the instance could not be created or any step threw.
			return Guid.Empty;
		}
	

		/// <summary>
		/// Checks a new resource collection Guid and make sure that the collection doesnt already exist. 
		/// If it doesnt then it will create a new collection for the resources that failed to run tasks.
		/// In any case whether Advanced collection new or old ,
		/// it will return Guid(If there is no resource returned from the query with SV Task Guid then Guid.Empty).
		/// </summary>
		/// <returns>Guid of the new/existing collection</returns>
		private Guid CheckCollectionForResource(Guid guidSVItem)
		{
			DataTable dtAdvData = null;
			try
			{
				string strSQL = @"SELECT Resource.[Guid]
									FROM BrireRenEvt_BrireRen_SWD_Execution
										INNER JOIN Resource ON
										BrireRenEvt_BrireRen_SWD_Execution.WrkstaId = Resource.[Id]
									WHERE BrireRenEvt_BrireRen_SWD_Execution.AdvertisementId = @GuidAdvertisement	
									AND BrireRenEvt_BrireRen_SWD_Execution.Status LIKE '%Failed%'";

				//get the resources that failed. These are the resources we will put in the collection
				using( DatabaseContext db = DatabaseContext.GetContext() )
				{
					IDbCommand myCMD = db.CreateCommand(strSQL);
					IDbDataParameter ipId = SVDbUtils.AddParameter(myCMD, "@GuidAdvertisement", DbType.Guid);
					ipId.Value = guidSVItem;

					IDataAdapter myAdapter = db.CreateDataAdapter(myCMD);
					DataSet myDataSet = new DataSet();
					dtAdvData = new DataTable("FailedResources");
					myAdapter.Fill(myDataSet);
					dtAdvData = myDataSet.Tables[0];
				}
					
				// A duplicate failure row adds the same Guid twice and raises resCount, so only
				// collections of that larger size are checked.
				GuidCollection gc = new GuidCollection(); // to hold failed resource guids
				int resCount = 0;
				//Add all the resources returned in above query to this collection
				foreach(DataRow dr in dtAdvData.Rows)
				{
					gc.Add((Guid)dr["Guid"]);
					resCount++;
				}

				//Run through the collections to find one with the same number of members
				//Verify that the same resources exist and then check the filter of each one.
				//Check for the number of members. First, ff there are more members than resources
				//then we know that this collection wont match, so dont waist time in verifying
				string strSQLCollection = @"Select CollectionGuid From CollectionMembership
											Group By CollectionGuid
											Having count(*) = @ResourceCount";
				bool bFound = false;
				// A separate context is used so that Item.GetItem can query while this reader is
				// still open. It is disposed in the finally block even on an early return.
				DatabaseContext dbCollection = DatabaseContext.GetContext( );
				try
				{
					//Let this command go on its own, so that we can build nested datareaders
					IDbCommand cmdCollection = dbCollection.CreateCommand(strSQLCollection);
					IDbDataParameter ipCount = SVDbUtils.AddParameter(cmdCollection, "@ResourceCount", DbType.Int32);
					ipCount.Value = resCount;

					IDataReader rdrMembership;
					rdrMembership = cmdCollection.ExecuteReader( );
					while(rdrMembership.Read( ))
					{
						bool bMatch=true;
						Guid cguid = rdrMembership.GetGuid(0);
						ResourceCollection rescollection;
						rescollection = (ResourceCollection)Item.GetItem(cguid);

						//get a guid collection of all the resources included
						//in this collection
						GuidCollection gcResources = rescollection.GetIncludeResources();
						
						//go through all the resources and match them up
						foreach(Guid curresguid in gc)
						{
							//if we find a resource guid that isnt
							//in the collection, set the match to false
							//and break out. Otherwise, leave as match.
							if (!gcResources.Contains(curresguid))
							{
								bMatch = false;
								break;
							}
						}

						//if a match has been found in all of the collection members
						//break out becuase we already found one. We are done.
						if ( bMatch == true )
						{
							bFound = true;
							rdrMembership.Close( );
							// The first matching collection is reused instead of creating a new
							// one.
							return cguid;
						}
					}
					rdrMembership.Close( );
				}
				finally
				{
					if( dbCollection != null )
					{
						dbCollection.Dispose();
					}
				}
				//If there is no such collection containing failed resources then Create New Collection; 
				if(bFound == false)
				{
					//Create a new collection
					ResourceCollection newCollection = (ResourceCollection)Item.CreateInstance(new Guid("{B8B666E1-FED3-4482-8D5A-0895658317B2}"));
					if (newCollection == null)
					{
						EventLog.ReportError("Failed in creating new collection for the resources that failed to run SVS tasks.", "Virtual Software | Task Re-Run | CreateNewResourceCollection");
					}
					else
					{
						//Add all the resources returned in above query to this collection
						foreach(DataRow dr in dtAdvData.Rows)
						{
							newCollection.IncludeResources.Add((Guid)dr["Guid"]);
						}
						newCollection.Create(Guids.Product);

						//Send a resource changed message to update the resource assignments for the collection.
						Brareza.NS.StandardItems.NSMessaging.ResourceCollectionChangedMessage msg = new Brareza.NS.StandardItems.NSMessaging.ResourceCollectionChangedMessage();
						msg.CollectionGuid = newCollection.Guid;
						msg.Raise();

						//The collection was created. Save it off to the new collection.
						//Set the new collection
						return newCollection.Guid;
					}
				}
			}
			catch (Exception crncex)
			{
				EventLog.ReportError(string.Format("{0} {1}",resMgrSVWizard.GetString("errSVStatus"),crncex.Message), resMgrSVWizard.GetString("DisplaySWDItemStatusInfo"));
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Searches database for the last created Resource collection and return its unique name
		/// </summary>
		/// <returns>string</returns>
		private String GetUniqueResourceCollectionName()
		{
			string strCollectionName = "";
			int intCollectionPos;
			string strSubStringLash = "";
			int intNumber;
			string strUniqueCollectionName = "";

			try
			{	
				using( DatabaseContext db = DatabaseContext.GetContext() )
				{	
					StringBuilder strSQL =  new StringBuilder();
					strSQL.Append("SELECT TOP 1 Name FROM Item WHERE Name LIKE '");
					strSQL.Append(resMgrSVWizard.GetString("ResourceCollectionName_ValidateString"));
					strSQL.Append("%' ORDER BY CreatedDate DESC");
					IDbCommand myCMD = db.CreateCommand(strSQL.ToString());
					// The part after the first space of the newest matching name is read as the
					// number. For example, "… 7" gives the next name number 8. The query is run
					// twice.
					if ( myCMD.ExecuteScalar() != null)
					{
						strCollectionName = myCMD.ExecuteScalar().ToString();
						intCollectionPos = strCollectionName.IndexOf(" ");
						strSubStringLash = strCollectionName.Substring(intCollectionPos+1);
						intNumber=int.Parse(strSubStringLash) + 1;
						strUniqueCollectionName = string.Format(resMgrSVWizard.GetString("ResourceCollectionName_Format"),intNumber);
					}
					else
					{
						// With no earlier collection, numbering starts at 1.
						strUniqueCollectionName = string.Format(resMgrSVWizard.GetString("ResourceCollectionName_Format"),"1");
					}					
				}
				return strUniqueCollectionName;				
			}
			catch(Exception gurncnex)
			{
				EventLog.ReportError(string.Format("Failed in creating unique name for Resource Collection: {0}",gurncnex.Message), "SoftwareManagement | Utilities");
			}
			// After an exception this returns the last name read, or "" if none was read.
			return strCollectionName;
		}

		/// <summary>
		/// It will return count of the resource on which Task has been applied
		/// </summary>
		/// <param name="guidAdv"></param>
		/// <param name="dtLastExecTime"></param>
		/// <returns></returns>
		private int GetAppliedResourceCount(Guid guidAdv, DateTime dtLastExecTime)
		{
			int intResCount = 0;
			try
			{
				using( DatabaseContext db = DatabaseContext.GetContext() )
				{
					StringBuilder strSQL = new StringBuilder();
					strSQL.Append("SELECT Count(DISTINCT RS.ResourceId) FROM ItemReference IR ");
					strSQL.Append("    INNER JOIN CollectionMembership CM ON ");
					strSQL.Append("      IR.ChildItemGuid = CM.CollectionGuid ");
					strSQL.Append("    INNER JOIN vResource RS ON ");
					strSQL.Append("      CM.ResourceGuid = RS.Guid ");
					strSQL.Append("WHERE LOWER(IR.Hint) = '" + AdvertisementItem.CollectionReferenceHint.ToLower() + "' ");
					strSQL.Append("    AND ParentItemGuid = @AdvertisementGuid ");
					// Not-run means a resource is in a collection the task applies to but has
					// logged no execution event for this task since the cut-off time. DISTINCT
					// keeps a resource that sits in several target collections from being counted
					// twice.
					strSQL.Append("    AND RS.ResourceId NOT IN ( SELECT WrkstaId FROM BrireRenEvt_BrireRen_SWD_Execution ");
					strSQL.Append("                       WHERE AdvertisementId = @AdvertisementGuid AND BrireRenEvt_BrireRen_SWD_Execution._eventTime >= @LastExecTime) ");
					IDbCommand myCMD = db.CreateCommand(strSQL.ToString());
					IDbDataParameter ipId = SVDbUtils.AddParameter(myCMD, "@AdvertisementGuid", DbType.Guid);
					ipId.Value = guidAdv;
					IDbDataParameter ipLastExecTimestamp = SVDbUtils.AddParameter(myCMD, "@LastExecTime", DbType.DateTime);
					ipLastExecTimestamp.Value = dtLastExecTime;
					if ( myCMD.ExecuteScalar() != null)
					{
						// ExecuteScalar runs the query a second time here. COUNT always returns a
						// row, so the null branch is only a guard.
						intResCount =int.Parse(myCMD.ExecuteScalar().ToString());
					}
					else
					{
						intResCount = 0;
					}
				}
			}
			catch(Exception gpncex)
			{
				EventLog.ReportError(string.Format("Failed in retrieving count of the resource on which task is applied: {0}",gpncex.Message), "SoftwareManagement | Utilities");
			}
			return intResCount;
		}

		/// <summary>
		/// Searches database for the last created SW Task and create the next Re-Run Task
		/// Search Results will become <<Re-Run Task 2>> .. <<Re-Run Task 3>> so on
		/// </summary>
		/// <param name="strSearchSVTaskName"></param>
		/// <returns></returns>
		private string ReturnNextRerunSVTaskName(string strSearchSVTaskName)
		{
			string strLatestRerunSVTaskName = "";
			int intRerunPos;
			string strSubStringLash = "";
			int intNumber;
			string strUniqueRerunSVTaskName = "";
			string strNewRerunString = "";
			
			try
			{
				using( DatabaseContext db = DatabaseContext.GetContext() )
				{	
					string strSQL ="SELECT TOP 1 Name FROM Item WHERE Name LIKE @NamePattern ORDER BY CreatedDate DESC";
					string strNamePattern = "";
					// A match only at index 0 does not count as containing the re-run text. In
					// that case the pattern is built as for a plain task name.
					if (strSearchSVTaskName.IndexOf(resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString"))>0)
					{
						//if supplied SWD Task Name already has [Re-Run Task ] string then Copy everything in SQL query after that substring.
						//This will help in cases like supplied SWD Task Name is [81 Re-Run Task 1 Test Task] and we dont create a 
						//[2nd Re-Run Task Re-Run Task 1 Test Task] but [81 Re-Run Task 1 Test Task]
						strNewRerunString = strSearchSVTaskName.Substring(strSearchSVTaskName.IndexOf(resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString")));
						strNamePattern = "%" + strNewRerunString + "%";
					}
					else
					{
						strNamePattern = "%" + resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString") +
						     "%" + strSearchSVTaskName + "%";
					}
					
					IDbCommand myCMD = db.CreateCommand(strSQL);
					IDbDataParameter ipName = SVDbUtils.AddParameter(myCMD, "@NamePattern", DbType.String);
					ipName.Value = strNamePattern;
					if ( myCMD.ExecuteScalar() != null)
					{
						strLatestRerunSVTaskName = myCMD.ExecuteScalar().ToString();
						//Trim to Get 2 from [Re-Run Task 2 Test SVS]
						intRerunPos = strLatestRerunSVTaskName.IndexOf(" ");
						//or some combinations, where CreatedDate didnt differ much, Get 2 from [Re-Run Task 2 Test SVS]
						strSubStringLash = strLatestRerunSVTaskName.Substring(0,intRerunPos-2);
						intNumber=int.Parse(strSubStringLash) + 1;					
						strUniqueRerunSVTaskName = AttachOrdinalSuffix(intNumber);
					}
					else
					{
						// With no earlier re-run, numbering starts at "1st".
						strUniqueRerunSVTaskName = AttachOrdinalSuffix(1);
						strLatestRerunSVTaskName = strSearchSVTaskName;
					}					
				}
			}
			catch(Exception gurncnex)
			{
				// After an exception the ordinal may still be "", so the returned name then has no
				// number.
				EventLog.ReportError(string.Format("Failed in creating unique name for Resource Collection: {0}",gurncnex.Message), "SoftwareManagement | Utilities");
			}

			//If SV Task name already contains ReRun Text then return SVTaskname else build it
			if (strSearchSVTaskName.IndexOf(resMgrSVWizard.GetString("SWDRerunTaskName_ValidateString"))>0)
			{
				return (strUniqueRerunSVTaskName + " " + strNewRerunString);
			}
			else
			{
				return string.Format(NAME_FORMAT, strUniqueRerunSVTaskName, strSearchSVTaskName );  				
			}
		}
		
		/// <summary>
		/// Will build string with ordinals for 13 = 13th and for 14 = 14th for example
		/// </summary>
		/// <param name="intNumber"></param>
		/// <returns></returns>
		private String AttachOrdinalSuffix (int intNumber)
		{
			int j,k;
			string strOrdinalString ="";

			// Zero and negative numbers get no ordinal text.
			if (intNumber <= 0)
			{
				return "";
			}
			j = intNumber % 100;
			k = intNumber % 10;
			// 11 to 19 in the last two digits always take "th". For example, 12 gives "12th" and
			// 112 gives "112th", while 22 gives "22nd".
			if ((j>= 10) && (j <= 19))
			{
					strOrdinalString = String.Format("{0}th",intNumber.ToString());
					return strOrdinalString;
			}

			// For example, 21 gives "21st", 103 gives "103rd" and 40 gives "40th".
			switch (k)
			{
				case 0:
				case 4:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
					strOrdinalString = String.Format("{0}th",intNumber.ToString());
					break;
				case 1:
					strOrdinalString = String.Format("{0}st",intNumber.ToString());
					break;
				case 2:
					strOrdinalString = String.Format("{0}nd",intNumber.ToString());
					break;
				case 3:
					strOrdinalString = String.Format("{0}rd",intNumber.ToString());
					break;
			}

			return strOrdinalString;
		}
	}
}
