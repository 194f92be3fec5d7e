/*
 * Shows the state of virtualization layers for one or more software packages and turns the choices
 * a user makes into delivery items. On the first request, Page_Load reads each package named in
 * the itemGuid parameter and works out its layer GUID. PopulateSVStatusInfoDataSet then queries
 * the per-computer layer status and fills a DataSet. That DataSet is kept in ViewState and bound
 * to a report grid, whose display is capped at ten rows. When Apply is clicked, btnOk_Click reads
 * '@'-separated hidden fields filled in by the page script. For each selected row it saves a
 * package, a program with an SVSCMD.exe command line, a hidden one-resource collection and a task
 * scheduled to run as soon as possible.
 */
namespace Brareza.SV.Web.ManageSV
{
    #region references

    using System;
    using System.Resources;
    using System.ComponentModel;
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.IO;
    using System.Text;
    using System.Data.SqlClient;
    using Brareza.SV.Resources;
    using Brareza.SV.Tasks;
    using Brareza.SV.Utilities;
    using Brareza.NS;
    using Brareza.NS.StandardItems;
    using Brareza.NS.StandardItems.SoftwareDelivery;
    using Brareza.NS.StandardItems.Collection;
    using Brareza.NS.StandardItems.Policies;
    using Brareza.NS.StandardItems.NSMessaging;
    using Brareza.NS.ItemManagement;
    using Brareza.Resource;
    using Brareza.NS.Logging;
    using Brareza.NS.Utilities;
    using Brareza.NS.Configuration;
    using Brareza.SV.Constants;

    using System.Web.UI;

	using Brareza.NS.StandardItems.Query;
	using Brareza.NS.UI.Controls;
	using Brareza.NS.UI;
    #endregion

	/// <summary>
	/// Code-behind page whose fields hold resource-derived column names, the shared DataSet and the
	/// controls it fills, for one load-and-bind pass or one apply pass per request.
	/// </summary>
	public class managePackage2 : System.Web.UI.Page
	{
        /// <summary>
        /// Localized strings for this page come from this manager, including the column names and
        /// the action labels compared in btnOk_Click.
        /// </summary>
        protected ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(managePackage2));
	    protected System.Web.UI.HtmlControls.HtmlInputHidden txtRowNo;
	    /// <summary>
	    /// Holds only the rows left visible after sorting and filtering; BindDataSet uses its row
	    /// count to decide whether the report shows its no-results view.
	    /// </summary>
	    protected DataTable dtFilterTable;	// Datatable describing the items that are currently
	    /// <summary>
	    /// Filled once on the first request and stored in ViewState, so later postbacks read it
	    /// back rather than querying again.
	    /// </summary>
	    protected DataSet dsSVItemInfo		= new DataSet("SVStatusItemInfo");
	    private string g_strSortOrder		= ""; // string describing the sort criteria
	    /// <summary>
	    /// A value of "10" or "25" is read as a row limit by FilterItemInfoDataView, not as a
	    /// RowFilter expression.
	    /// </summary>
	    private string g_strFilterExpr		= "10"; // string describing the filter criteria
	    protected System.Guid guidAdvItem	= System.Guid.Empty;
	    private string m_sComputerName		= string.Empty;
	    private string m_sStatus			= string.Empty;  
	    private string m_sAttemptTime		= string.Empty;
	    private string m_sUserName			= string.Empty;
	    private string m_sFailed			= string.Empty;
	    private string m_sNotRun			= string.Empty;
	    /// <summary>
	    /// Set from the CloseMe request parameter; "True" makes Page_Load skip all data work.
	    /// </summary>
	    protected string m_CloseME			= string.Empty;
	    private string m_sSuccess			= string.Empty;
	    protected ListBox lstSV;
	    protected System.Web.UI.WebControls.HyperLink hlinkSVState;
	    protected System.Web.UI.WebControls.Label lblGuid;
	    protected System.Web.UI.HtmlControls.HtmlInputHidden txtSVText;
	    protected System.Web.UI.HtmlControls.HtmlInputHidden txtSVGuid;
	    protected System.Web.UI.HtmlControls.HtmlInputHidden txtSVName;
	    protected System.Web.UI.HtmlControls.HtmlInputHidden txtClearAll;
	    protected System.Web.UI.WebControls.TextBox lblType;
	    /// <summary>
	    /// These fields hold localized column names read from resources on every non-closing load,
	    /// so the table schema and the row writes must use the same values.
	    /// </summary>
	    private string m_ComputerName;
	    private string m_SVTaskState;
	    private string m_SVGuid;
	    private string m_ResourceGuid;
	    private string m_SVName;
	    private string m_PackageName;
	    private string m_Type;
	    protected FlexGridCtrl flx;
	    protected System.Web.UI.HtmlControls.HtmlInputHidden txtResourceGuid;
	    protected System.Web.UI.WebControls.Label Label1;
	    protected ReportCtrl ReportControl;
	    protected AutoResizeButton btnOk;
	    protected AutoResizeButton btnCancel;
	    protected ErrorCtrl errorControl;
	    protected System.Web.UI.HtmlControls.HtmlInputHidden txtDataSetChangeValues;
	    protected System.Web.UI.HtmlControls.HtmlInputHidden txtCompName;
	    /// <summary>
	    /// Report source built from the full item table in BindDataSet.
	    /// </summary>
	    private DummyReport dummyRep;

		/// <summary>
		/// Runs on every request, with two paths: on the close path only the hidden close marker is
		/// set, and otherwise the column names are loaded and, on a first request only, the data is
		/// queried and bound.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			m_CloseME = Request.Params["CloseMe"];
			if (m_CloseME == "True")
			{
				// The client script is expected to read this hidden value; no data is loaded on
				// this path.
				txtClearAll.Value = "Close";
			}
			else
			{
				btnOk.Attributes.Add("onclick", "javascript:CheckChanged();");
				btnCancel.Attributes.Add("onclick", "javascript:CloseWindow();");

				// Column names must be read before CreateSchemaAndPopulateDataSet, because the
				// schema and every row write are keyed by them.
				m_ComputerName = m_resMgr.GetString("m_ComputerName");
				m_SVTaskState = m_resMgr.GetString("m_SVTaskState");
				m_SVGuid = m_resMgr.GetString("m_SVGuid");
                m_ResourceGuid = m_resMgr.GetString("m_ResourceGuid");
				m_SVName = m_resMgr.GetString("m_SVName");
				m_PackageName = m_resMgr.GetString("m_PackageName");
				m_Type = m_resMgr.GetString("m_Type");
				// Postbacks skip the query; the grid relies on the report control's own state and
				// the DataSet in ViewState.
				if(!IsPostBack)
				{
				    btnOk.Text = m_resMgr.GetString("Apply");
				    btnCancel.Text = m_resMgr.GetString("Cancel");
					// itemGuid can hold several comma-separated GUIDs; only the label takes the
					// first one.
					Item PackageItem = (Item)Brareza.NS.ItemManagement.Item.GetItem(new Guid(Request.Params["itemGuid"].Split(',')[0]));
					Label1.Text = PackageItem.Name; 
					CreateSchemaAndPopulateDataSet();
				}
			}
		    // Added on both paths, so the state-change message shows on every load.
		    errorControl.StatusMessages.Add(m_resMgr.GetString("StateChangeMsg"));
            // Used for Resize 
            flx = (FlexGridCtrl)ReportControl.Controls[4].Controls[0].Controls[3].Controls[0];
            
            btnOk.Attributes.Add("onclick", "javascript:CheckChanged();");
            ReportControl.Attributes.Add("onclick", "javascript:ShowSVState();");
		}
        /// <summary>
        /// Initializes a new DataSet schema to hold the SW resource and its status
        /// </summary>
        private void CreateSchemaAndPopulateDataSet() 
        {
            // The order matters: the columns must exist before rows are added, and the DataSet
            // must be in ViewState before binding. BindDataSet undoes its temporary deletions
            // before the state is saved.
            CreateItemInfoDataSetSchema(dsSVItemInfo);
            PopulateSVStatusInfoDataSet();
            // ViewState is serialized after Load, so the rows removed by the ten-row cap are
            // already restored by RejectChanges at that point.
            ViewState["dsSVItemInfo"] = dsSVItemInfo; //During sorting the dataset is got from this viewstate
            BindDataSet();
        }
        /// <summary>
        /// Craete the schema for the dataset with column names
        /// </summary>
        /// <param name="dsItemInfo">DataSet to create schema for</param>
        private void CreateItemInfoDataSetSchema(DataSet dsItemInfo)
        {
            // The table is created only if it is missing, but the columns are added on every call,
            // so this must run once per DataSet.
            if (!dsItemInfo.Tables.Contains("Item Info"))
            {
                dsItemInfo.Tables.Add("Item Info");
            }
            // Columns are added to the dsSVItemInfo field whatever DataSet is passed; the only
            // caller passes that same field.
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_ComputerName);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_SVTaskState);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_SVGuid);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_ResourceGuid);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_SVName);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_PackageName);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_Type);
            // Holds the same localized Active or Inactive text as the state column.
            dsSVItemInfo.Tables["Item Info"].Columns.Add("Temp");// this is used later on for searching 
        }
        /// <summary>
        /// Get the status from the database and add it to the dataset 
        /// </summary>
        private void PopulateSVStatusInfoDataSet()
        {
            // Declared outside the try so the finally block can close it whether or not the query
            // succeeds.
            System.Data.SqlClient.SqlConnection conn = null;
            try
            {
				conn = Brareza.NS.Utilities.DbUtils.CreateConnection();
				if(conn == null)
				{
					throw new Exception(m_resMgr.GetString("ErrOpenDBConn"));
				}

                string strsSQLCmd = ",";
                char[] seperator = strsSQLCmd.ToCharArray();
                // Each comma-separated GUID is resolved in turn; one bad entry throws and ends the
                // whole load through the catch below.
                string [] arrItemGuid = Request.Params["itemGuid"].Split(seperator);
                string tempItemGuid = "";
                string sStatusQuery = "";
                FileInfo fleInfo;
                string strLayerGuidString="";
                string sFilePath = "";
                string strItemName="";
                System.Collections.Hashtable htPackageNames = new System.Collections.Hashtable();
                // The loop builds two things: a comma-terminated list of layer GUIDs for the
                // stored procedure, and a table from layer GUID to package name used when naming
                // rows.
                for(int i=0; i < arrItemGuid.Length; i++)
                {
                    SVPackage ResourceItem = null;
                    ResourceItem = (SVPackage)Brareza.NS.ItemManagement.Item.GetItem(new Guid( arrItemGuid[i].ToString().Trim() )); 
                   
                    if( ResourceItem != null )
                    {
                        string sFile="";
                        strItemName = ResourceItem.Name;
                        // The package file path joins a directory and the file name, adding a
                        // backslash only when the directory lacks one; fileExisting packages use
                        // PackageDirectory and others use Location.
                        if( ResourceItem.SourceType == SourceType.fileExisting ){
                            if( ResourceItem.PackageDirectory.EndsWith("\\"))
                            {
                                sFile = ResourceItem.PackageDirectory+ResourceItem.SVFileName;
                            }
                            else
                            {
                                sFile = ResourceItem.PackageDirectory+"\\"+ResourceItem.SVFileName;
                            }

                        }else
                        {
                            if( ResourceItem.Location.EndsWith("\\"))
                            {
                                sFile = ResourceItem.Location+ResourceItem.SVFileName;
                            }
                            else
                            {
                                sFile = ResourceItem.Location+"\\"+ResourceItem.SVFileName;
                            }
                        }
						// Length throws FileNotFoundException when the file is missing; the outer
						// catch then logs and shows it and the grid stays empty.
						fleInfo = new FileInfo(sFile);
                        // A package with both a location and a file name has its layer GUID read
                        // from the file; otherwise the GUID is taken from its first program's
                        // command line.
                        if( ResourceItem.Location.Trim() != "" && ResourceItem.SVFileName.Trim() != "" )
                        {
                            // 2147483648 is 2^31 bytes; files below that size are read with the
                            // Layer class, and larger ones through the FSLUTILLib COM utility.
                            if(fleInfo.Length<2147483648)
                            {
                                Brareza.SV.Utilities.Layer lyrNew = new Brareza.SV.Utilities.Layer(sFile);
                                strLayerGuidString = lyrNew.GUID.ToString("D");
                            }
                            else
                            {
                                FSLUTILLib.FSLUtilityClass fslExeVB;
                                fslExeVB = new FSLUTILLib.FSLUtilityClass();
                                fslExeVB.GetFSLGUID(sFile,ref strLayerGuidString);
                                fslExeVB=null;
                            }
                            // Round-tripping through Guid normalizes the text, so "ABC…" and
                            // "abc…" send the same value. Each entry ends with a comma, which is
                            // stripped before the query.
                            tempItemGuid += new Guid(strLayerGuidString.Trim()).ToString()+",";
                            // The table is keyed by Guid rather than by string, so the lookup from
                            // the reader's VSPGuid matches however the database formats it.
                            htPackageNames[new Guid(strLayerGuidString.Trim())] = strItemName;
                        }
                        else
                        {
                            ProgramItem Prog;
                            // Only the first program of the package is used.
                            Prog = (ProgramItem)Brareza.NS.ItemManagement.Item.GetItem(new Guid( ((PackageItem)ResourceItem).ProgramGuids[0].ToString() ) );
                            string strCmdLine = string.Empty;
                            strCmdLine = Prog.CommandLine;
                            string strTemp = " ";
                            char[] separators = strTemp.ToCharArray();
                            string [] commandLine = strCmdLine.ToString().Split(separators);  
                            string strTempLayer = "";
                            // The first space-separated token that parses as a GUID is taken; the
                            // last token is never tested. For "SVSCMD.exe {g} \"Activate\"", the
                            // token at index 1 parses and the loop stops.
                            for(int j=0; j < commandLine.Length-1; j++)
                            {
                                try
                                {
                                    strTempLayer = new Guid(commandLine[j]).ToString();
                                    break;
                                }
                                catch(Exception p)
                                {
                                    // A token that is not a GUID is skipped; if none parse,
                                    // strTempLayer stays empty and the Guid constructor below
                                    // throws into the outer catch.
                                    string strTmp = p.Message;
                                }
                            }
                            tempItemGuid += new Guid(strTempLayer.Trim()).ToString() + ",";
                            htPackageNames[new Guid(strTempLayer.Trim())] = strItemName;
                        }
                    }
                }

				SqlCommand sqlcommand = new SqlCommand();
				sqlcommand.Connection = conn;
				sqlcommand.CommandType = CommandType.StoredProcedure;
				sqlcommand.CommandText = "sp_ManagePackage";
				SqlParameter param = sqlcommand.Parameters.Add("@Guids", SqlDbType.VarChar, 8000);
                // Drops the trailing comma: "g1,g2," becomes "g1,g2". If no package was resolved
                // the string is empty, Substring throws, and the outer catch reports it.
                param.Value = tempItemGuid.Substring(0,tempItemGuid.Length-1).ToString();
				SqlParameter paramfilter = sqlcommand.Parameters.Add("@Param", SqlDbType.Int);
				paramfilter.Value = 1;
                // Each result row becomes one grid row describing one layer on one computer.
                SqlDataReader reader = sqlcommand.ExecuteReader();
                while(reader.Read())
                {
                    DataRow drItemInfo = dsSVItemInfo.Tables["Item Info"].NewRow();
                    drItemInfo[m_ComputerName] = reader["Name"];
                    // The database value is compared without regard to case or surrounding spaces,
                    // and the state is shown in localized text.
                    if( reader["Active"].ToString().ToLower().Trim() == "active")
                    {
                        drItemInfo[m_SVTaskState] =  m_resMgr.GetString("Active");
                        drItemInfo["Temp"] = m_resMgr.GetString("Active");
                    }
                    else
                    {
                        drItemInfo[m_SVTaskState] = m_resMgr.GetString("Inactive");
                        drItemInfo["Temp"] = m_resMgr.GetString("Inactive");
                    }
                    drItemInfo[m_SVGuid] = reader["VSPGuid"].ToString();
                    drItemInfo[m_ResourceGuid] = reader["ResourceGuid"].ToString();
                    drItemInfo[m_SVName] = reader["VSPName"].ToString();
                    // Each row gets the name of the package whose layer it reports.
                    drItemInfo[m_PackageName] = Convert.ToString(htPackageNames[new Guid(reader["VSPGuid"].ToString())]).Trim();
                    // Rows of type "data" are marked "Not" and all others "Show"; the client
                    // script reads these markers.
                    if( reader["Type"].ToString().ToLower().Trim() == "data")
                    {
                        drItemInfo[m_Type] = "Not";
                    }
                    else
                    {
                        drItemInfo[m_Type] = "Show";
                    }
                    dsSVItemInfo.Tables["Item Info"].Rows.Add(drItemInfo); // add row to the Unowned/Advertised table
                }
            }
            catch(Exception e)
            {
                // Errors are logged and also shown on the page; any rows added before the failure
                // stay in the table.
                EventLog.ReportError(string.Format("{0} {1}", m_resMgr.GetString("errPopulateDataset") , e.Message) , m_resMgr.GetString("DisplaySWDItemStatusInfo"));
                errorControl.ErrorsMessages.Add(e.Message);
            }
            finally
            {
                // Only the connection is closed here; the reader is not closed separately.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Add the data to the flex grid
        /// </summary>
        private void BindDataSet()
        {
		    try
		    {
                // After AcceptChanges every row is Unchanged, which lets RejectChanges later
                // restore exactly the rows the view deletes.
                dsSVItemInfo.Tables["Item Info"].AcceptChanges();
			    DataView dvItemInfo = dsSVItemInfo.Tables["Item Info"].DefaultView;
			    dtFilterTable = new DataTable(); 
			    // Clone copies only the schema, so dtFilterTable starts empty with the same
			    // columns.
			    dtFilterTable = dsSVItemInfo.Tables["Item Info"].Clone();	//new data table 
			    // filter and sort the view here and add all items in this viewto the filter table
			    FilterItemInfoDataView(dvItemInfo,g_strSortOrder, g_strFilterExpr);
			    // With RowStateFilter set to CurrentRows, rows deleted by the cap are left out, so
			    // at most ten rows are copied under the default filter.
			    foreach ( DataRowView currRow in dvItemInfo )
			    {
				    dtFilterTable.Rows.Add(currRow.Row.ItemArray);
			    }
		    //  call to the dummy report class
			    dummyRep = new DummyReport(dsSVItemInfo.Tables[0] );
			    ReportControl.Width = Unit.Pixel(630);
			    ReportControl.DataSource = dummyRep;
			    ReportControl.DataBind();
			    // Only this check uses dtFilterTable.
			    if(dtFilterTable.Rows.Count == 0)
			    {
				    ReportControl.ShowDelayQueryViewIfNoResults = true;
			    }
			    // used for resize 
			    FlexGridCtrl flxGrid = (FlexGridCtrl)ReportControl.Controls[4].Controls[0].Controls[3].Controls[0];
			    ReportControl.Visible = true;
                // Undoes the deletions made by DeleteExtraViewItem, so the DataSet kept in
                // ViewState still holds every queried row.
                dsSVItemInfo.Tables["Item Info"].RejectChanges();
		    }
            catch (Exception e)
            {
                EventLog.ReportError(string.Format("{0} {1}", m_resMgr.GetString("errBindDataset") , e.Message) , m_resMgr.GetString("DisplaySWDItemStatusInfo"));
            }
		}
        /// <summary>
        /// Filters all the Items based on the parameters set
        /// </summary>
        /// <param name="dvItemInfo">DataView object consisting of all items</param>
        /// <param name="strSortExpr">sort string</param>
        /// <param name="strFilterExpr">filter string</param>
        private void FilterItemInfoDataView(DataView dvItemInfo, string strSortExpr, string strFilterExpr)
        {
            //Sort the view
            dvItemInfo.Sort = strSortExpr;
            //Filtering the view
            if( !strFilterExpr.Equals(string.Empty) )
            {
                // A filter beginning with "1" or "2" goes to int.Parse; for example "12" parses
                // but is not a limit, so it passes on unchanged as a RowFilter, while "1x" throws
                // into BindDataSet's catch.
                if( strFilterExpr.StartsWith("2") || strFilterExpr.StartsWith("1") )
                {
                    if( int.Parse(strFilterExpr) == 25 || int.Parse(strFilterExpr) == 10 )
                    {
                        // For a limit the rows beyond it are deleted and the filter is cleared, so
                        // "10" on 14 rows leaves the first 10 and applies no expression.
                        DeleteExtraViewItem(dvItemInfo,strFilterExpr);
                        strFilterExpr = "";
                    }
                }
            }
            // An empty string shows all rows.
            dvItemInfo.RowFilter=strFilterExpr;
            // Added rows are listed explicitly alongside current rows; deleted rows stay hidden.
            dvItemInfo.RowStateFilter = DataViewRowState.Added | DataViewRowState.CurrentRows;
			return;
        }
        /// <summary>
        /// Deletes rows from the end of the view until at most the given count remain, marking them
        /// Deleted in the underlying table.
        /// </summary>
        private void DeleteExtraViewItem(DataView dvItemInfo, string strFilterExpr) 
        {
            int iRowCount = dvItemInfo.Count;
            dvItemInfo.AllowDelete = true;
            // With 14 rows and "10", indexes 13, 12, 11 and 10 are deleted. Each deletion drops a
            // row from the view, so the next last index stays valid.
            while(iRowCount > int.Parse(strFilterExpr))
            {
				dvItemInfo.Delete(iRowCount-1);
                iRowCount--;
            }
        }

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must run before base.OnInit so the Click and Load handlers are
		/// attached before the Load event fires.
		/// </summary>
		override protected void OnInit(EventArgs e)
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
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        /// <summary>
        /// Each hidden field holds '@'-separated values in the same order, and index i of every
        /// array describes the same grid row.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {	
            try
            {
			    string strTemp = "@";
			    char[] separator = strTemp.ToCharArray();
			    // A value such as "g1@g2@" splits into three parts, the last one empty.
			    string [] arrCompName = txtCompName.Value.Split(separator);
			    string [] arrSVItemGuid = txtSVGuid.Value.Split(separator);
			    string [] arrSVText = txtSVText.Value.Split(separator);
			    string [] arrSVName = txtSVName.Value.Split(separator);
                string[] arrResourceGuid = txtResourceGuid.Value.Split(separator);
                dsSVItemInfo = (DataSet)ViewState["dsSVItemInfo"];
                // Stops one short of the array length, so with "g1@g2@" only two rows are
                // processed and the trailing empty part is skipped.
                for(int i=0;i < arrSVItemGuid.Length-1;i++)
			    {
				    Brareza.SV.Resources.SVPackage SVPackage = null;
                    SVPackage = Item.CreateInstance(typeof(Brareza.SV.Resources.SVPackage).GUID) as Brareza.SV.Resources.SVPackage;
				    SVPackage.Create(Brareza.SV.Constants.Guids.Product);
				    // Package, program, task and collection all get the same name, built as
				    // "computer - layer name-action".
				    SVPackage.Name= arrCompName[i].ToString() + " - " + arrSVName[i] + "-" + arrSVText[i];
				    SVPackage.SourceType = SourceType.fileExisting;
				    // The package points straight at the layer GUID from the grid rather than at a
				    // file.
				    SVPackage.SVLayerGuid = new Guid((arrSVItemGuid[i].ToString().Trim()));

				    ProgramItem Program;
				    Program = Item.CreateInstance(typeof(ProgramItem).GUID) as ProgramItem;
				    Program.Create(Brareza.SV.Constants.Guids.Product);
				    Program.PackageGuid = SVPackage.Guid;
				    Program.Name = arrCompName[i]+ " - "+ arrSVName[i] +"-"+arrSVText[i];
				    Program.Description ="";
                    Program.StartWindow = StartWindow.Minimized;
                    Program.ProgramCanRun = RunRestriction.None;
                    Program.IsInteractive = false;
                    Program.ExecutionContext = ExecutionContext.SystemAccount;
				    // The posted action text is matched, ignoring case, against localized labels.
				    // If none match, CommandLine is not set.
				    string strSVText = (arrSVText[i].Trim()).ToLower();
				    if( strSVText == m_resMgr.GetString("SettingsActivate").ToLower()) 
				    {
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Activate\"";
				    }
				    else if( strSVText == m_resMgr.GetString("SettingsDeactivate").ToLower())
				    {
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Deactivate\"";
				    }
				    else if( strSVText == m_resMgr.GetString("SettingsRefresh").ToLower())
				    {
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Reset\"";
				    }
				    else if( strSVText == m_resMgr.GetString("SettingsDelete").ToLower())
				    {
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Delete\"";
				    }
				    else  if( strSVText == m_resMgr.GetString("SettingsRefreshActivate").ToLower())
				    {
					    // Combined actions pass Reset first, then the second verb.
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Reset\" \"Activate\"";
				    }
				    else  if( strSVText == m_resMgr.GetString("SettingsDeactivateRefresh").ToLower())
				    {
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Reset\" \"Deactivate\"";
				    }
				    else  if( strSVText == m_resMgr.GetString("SettingsDeleteForce").ToLower())
				    {
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Delete\" -Force";
				    }
				    else  if( strSVText == m_resMgr.GetString("SettingsRefreshForce").ToLower())
				    {
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Reset\" -Force";
				    }
				    else  if( strSVText == m_resMgr.GetString("SettingsDeactivateForce").ToLower())
				    {
					    Program.CommandLine = "SVSCMD.exe " + arrSVItemGuid[i]+" \"Deactivate\" -Force";
				    }                            
				    // The program is saved before the package references it, so its Guid is final
				    // when it is linked.
				    Program.Save();
				    SVPackage.References.Add(Program.Guid,"packagecontainsprogram", ItemReferenceType.RelatedChild);
				    SVPackage.ProgramGuids.Add( Program.Guid );
				    // The package is saved only when IsCreated reports true.
				    if (SVPackage.IsCreated) SVPackage.Save();
						
				    SVTask Task = null;
                    Task = Item.CreateInstance(typeof(SVTask).GUID) as SVTask;
				    Task.Create(Brareza.SV.Constants.Guids.Product);
				    Task.Name =arrCompName[i]+" - "+arrSVName[i] +"-"+arrSVText[i];
				    Task.MoveToFolder(Brareza.SV.Constants.Guids.SVTasksFolder);
					    
				    // Each task gets its own new collection that holds only the target computer's
				    // resource.
				    Guid guidCollection=GetCollectionForResource(new Guid(arrResourceGuid[i].Trim()),Task.Name);
                    Task.AppliesToCollections.Add(guidCollection, ClientConfigPolicy.PolicyAppliesToCollectionHint, ItemReferenceType.RelatedChild);
				    Task.ProgramGuid = Program.Guid;
                    Task.Enabled = true;
                    // The begin date is the server's local time in 24-hour format.
                    Task.ClientScheduleXml = "<schedule  name=\"ASAP\"><Trigger Type=\"-1\" Duration=\"0\" Interval=\"0\" KillAtEnd=\"0\" Disabled=\"0\" Description=\"As soon as possible\"><BeginDate>"+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+"</BeginDate></Trigger></schedule>";
				    Task.Save();
			    }
			    
            } 
			catch(Exception dbex)
			{
				// Returning here skips the redirect; items saved in earlier loop passes are not
				// removed.
				EventLog.ReportException(dbex.Message, dbex);
				errorControl.ErrorsMessages.Add(dbex.Message);
				return;
			}
			// The window is sent to close only when every item was created; on a failure the
			// page stays open with the error, and items saved before it are kept.
			Response.Redirect("manageShowSVState.aspx?CloseMe=True");
        }
		
		/// <summary>
		/// Builds and saves a hidden, automatically updated collection for a single resource,
		/// refreshes its membership, and returns its Guid.
		/// </summary>
		private System.Guid GetCollectionForResource(System.Guid guidResource,string ItemName)
		{

			Brareza.SV.Utilities.CollectionItem Collection = (Brareza.SV.Utilities.CollectionItem)Item.CreateInstance(Brareza.SV.Constants.Guids.CollectionItemClassGuid);
			if (Collection == null)
			{
				EventLog.ReportError( "Failed in creating new collection for the requested resoutrce.", "SWManagement | ApplicationInventoryItem | GetCollectionForResource");
			}
			
			// The collection is named after the task, which ties the two together by name.
			Collection.Name = ItemName;
			Collection.IsManualUpdate = false;
			// The Hidden flag is combined with any attributes the new instance already has.
			Collection.ItemAttributes |= ItemAttributes.Hidden;
			Collection.IncludeResources.Add(guidResource);
			
			// The reference uses the "collectionforresource" type to link the collection to its
			// resource.
			ItemReference reference = new ItemReference(guidResource, "collectionforresource");
			Collection.References.Add(reference);
			
			// save it
			Collection.Create(Brareza.SV.Constants.Guids.Product);
			// The properties are set before Create and Save, so they are included in the saved
			// collection.
			Collection.Save();

			// The message carries the saved collection's Guid. It is passed to UpdateMembership
			// and then raised.
			ResourceCollectionChangedMessage message = new ResourceCollectionChangedMessage();
			message.CollectionGuid = Collection.Guid;
			Collection.UpdateMembership(message);

			message.Raise();
			
			// The caller links the task to the collection through this Guid.
			return Collection.Guid;
		  
		}
	}
}
