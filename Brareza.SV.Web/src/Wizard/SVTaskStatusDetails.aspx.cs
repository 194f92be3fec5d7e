using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Resources;
using Brareza.SV.Resources;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;
using Brareza.NS.ItemManagement;
using Brareza.SV;
using Brareza.SV.Utilities;
using Brareza.SV.Tasks;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.Query;

namespace Brareza.SV.Web.Wizard
{
	/// <summary>
	/// This page displays the Success or Failure Count of the AdvertisementItem
	/// </summary>
	public class SVTaskStatusDetails : System.Web.UI.Page, System.Web.UI.INamingContainer
	{
        protected System.Web.UI.WebControls.Label lblPageTitle;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnActiveTab;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbTaskGuid;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbTaskName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divNoRecord;
        protected Brareza.NS.UI.Controls.ReportCtrl reportControl;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divTabActive;
        protected Brareza.NS.UI.Controls.ErrorCtrl errorControl;

        protected ResourceManagerEx m_resMgrSVResourceDetails = new ResourceManagerEx(typeof(SVTaskStatusDetails));
        protected DataSet dsSVResourceInfo = new DataSet("SVTaskResourceInfo");
		private void Page_Load(object sender, System.EventArgs e)
		{

            string strTaskName = "";

            if (!this.Page.IsPostBack)
            {
                divNoRecord.Visible = false;

                if (Request.Params["TaskGuid"] != null)
                {
                    tbTaskGuid.Value = Request.Params["TaskGuid"].ToString();

                    // A TaskGuid that is not a valid GUID makes the Guid constructor throw before
                    // anything is shown; a cast failure throws if the item is not an
                    // AdvertisementItem.
                    AdvertisementItem advertisement = (AdvertisementItem)Item.GetItem(new Guid(Request.Params["TaskGuid"].ToString()));

                    strTaskName = string.Empty;
                    if (advertisement != null)
                    {
                        strTaskName = advertisement.Name;
                    }
                }

                if (Request.Params["StatusType"] != null)
                {
                    tbHdnActiveTab.Value = Request.Params["StatusType"].ToString();
                    if (Request.Params["StatusType"].ToString() == "Success")
                    {
                        lblPageTitle.Text = string.Format((string)m_resMgrSVResourceDetails.GetString("lblPageTitle"), (object)strTaskName, (object)m_resMgrSVResourceDetails.GetString("strSuccess"), (object)"");
                    }
                    else if (Request.Params["StatusType"].ToString() == "Failure")
                    {
                        lblPageTitle.Text = string.Format((string)m_resMgrSVResourceDetails.GetString("lblPageTitle"), (object)strTaskName, (object)m_resMgrSVResourceDetails.GetString("strFailures"), (object)m_resMgrSVResourceDetails.GetString("strFailuresEx"));
                    }
                    else if (Request.Params["StatusType"].ToString() == "NotRun")
                    {
                        lblPageTitle.Text = string.Format((string)m_resMgrSVResourceDetails.GetString("lblPageTitle"), (object)strTaskName, (object)m_resMgrSVResourceDetails.GetString("strNotRun"), (object)"");
                    }

                }
                else
                {
                    // Default it to Success ;
                    tbHdnActiveTab.Value = "Success";
                    lblPageTitle.Text = string.Format((string)m_resMgrSVResourceDetails.GetString("lblPageTitle"), (object)strTaskName, (object)m_resMgrSVResourceDetails.GetString("strSuccess"), (object)"");
                }

                CreateSchemaAndPopulateDataSet();
                ShowReport();
            }
            else
            {
                // On postback the table is restored from view state rather than queried again, so
                // the grid only reflects the database as of the first load.
                dsSVResourceInfo = (System.Data.DataSet)ViewState["vdsSVResourceInfo"];
            }

		}

        /// <summary>
        /// Displays Reports
        /// </summary>
        private void ShowReport()
        {
            HideControl();
            // ShowReport expects the "Resource Info" table to exist, so
            // CreateSchemaAndPopulateDataSet must run before it.
            DummyReport report = new DummyReport(dsSVResourceInfo.Tables["Resource Info"]);
            reportControl.Visible = report.HaveResults;
            if (report.HaveResults)
            {
                reportControl.DataSource = report;
                reportControl.DataBind();
                reportControl.ToolbarsVisible = true;
                reportControl.PagingVisible = true;
                divNoRecord.Visible = false;
            }
            else
            {
                errorControl.StatusMessages.Add((string)m_resMgrSVResourceDetails.GetString("lblNoRecordMessage"));
                divNoRecord.Visible = true;
            }
        }


        private void HideControl()
        {
            Brareza.NS.UI.Controls.ReportToolBar reportAdditionalToolBar = reportControl.AdditionalToolBar;
            // Cells 0, 1, 3 and 4 of the first top-table row are hidden; this relies on the report
            // control's toolbar row having at least five cells.
            TableRow tableRow = reportControl.TopTable.Rows[0];
            reportControl.TopTable.Rows[0].Cells[0].Visible = false;
            reportControl.TopTable.Rows[0].Cells[1].Visible = false;
            reportControl.TopTable.Rows[0].Cells[3].Visible = false;
            reportControl.TopTable.Rows[0].Cells[4].Visible = false;
        }
		#region Web Form Designer generated code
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
            this.Load += new System.EventHandler(this.Page_Load);
            this.Init += new System.EventHandler(this.Page_Init);

		}
		#endregion

        private void Page_Init(object sender, EventArgs e)
        {
            
        }
        /// <summary>
		/// Creates and Populates the Datatable based on the Current Status
		/// </summary>
		private void CreateSchemaAndPopulateDataSet()
		{
            
            string strStatus = "";
            Guid guidAdv;
            // Stays Guid.Empty when no TaskGuid is given, so the item lookup and the query then
            // match nothing.
            guidAdv = new Guid();
            
            if (Request.Params["StatusType"] != null)
            {
                strStatus = Request.Params["StatusType"].ToString();
            }
            else 
            {
                strStatus = "Success";
            }

			if (Request.Params["TaskGuid"] != null)
			{
				guidAdv = new Guid(Request.Params["TaskGuid"].ToString());
			}

			// Create Schema for the Datagrid
			CreateItemInfoDataSetSchema(strStatus,dsSVResourceInfo);

			// Populate Datagrid with required values
            PopulateSWDResourceInfoDataSet(strStatus,guidAdv);
			// Stored so a postback can rebuild the grid without another query; the whole DataSet
			// travels in the page's view state.
			ViewState["vdsSVResourceInfo"] = dsSVResourceInfo;

		}

		/// <summary>
		/// Populates DataTable which consists of Computer Names
		/// </summary>
		/// <operation>PopulateSWDResourceInfoDataSet</operation>  
        private void PopulateSWDResourceInfoDataSet(string strStatus, Guid guidAdv)
        {
            // Set the recordsexist flag FALSE by default.
            bool recordsexist = false; 

            StringBuilder objSQL = new StringBuilder();

            try
            {
                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    SVTask objTask = (SVTask)Brareza.NS.ItemManagement.Item.GetItem(guidAdv);
                    SVSchedule objSchedule = null;
                    // Without a task this stays at the current time, so only executions from now
                    // on would be counted.
                    DateTime dtMin = DateTime.Now;

                    if (objTask != null)
                    {
                        // We need this object to get / set the schedule times
                        objSchedule = new SVSchedule(objTask.ClientScheduleXml);
                       
                        DateTime dtLast = objSchedule.GetFirstExecutionTime();
                        
                        // if last execution time is in the future, we are passing the affected table date to infinity.
						// But, while checking for the column values of last sent / mtime use of Minimum datetime should be taken into account.
						// If we pass infinity value and DateTime.Now object, we get out of time range exception
                            if (DateTime.Now < dtLast)
                            {
                                if (objSchedule.IsScheduleRunASAP())
                                {
                                    dtMin = objSchedule.ReturnSQLMinDate();
                                }
                                else
                                {
                                    dtMin = objSchedule.GetLastExecutionTime(DateTime.Now);
                                }
                            }
                            else
                            {
                                dtMin = objSchedule.GetLastExecutionTime(DateTime.Now);
                            }

                            // DateTime.MinValue (year 1) is outside the range SQL datetime
                            // accepts, so it is replaced by the SQL minimum date before it is
                            // passed as a parameter.
                            if (dtMin.Equals(DateTime.MinValue))
                            {
                                dtMin = objSchedule.ReturnSQLMinDate();
                            }
                    }
   
                    // NotRun lists computers in the advertisement's target collections that have
                    // no execution event since the cutoff; the name is compared in lower case on
                    // both sides so hint casing does not matter.
                    if (strStatus == "NotRun")
                    {
                        objSQL.Append(" SELECT DISTINCT WS.Name FROM ItemReference IR ");
                        objSQL.Append("     INNER JOIN CollectionMembership CM ON ");
                        objSQL.Append("       IR.ChildItemGuid = CM.CollectionGuid ");
                        objSQL.Append("     INNER JOIN vResource RS ON ");
                        objSQL.Append("       CM.ResourceGuid = RS.Guid\t");
                        objSQL.Append("     INNER JOIN Wrksta WS ON ");
                        objSQL.Append("       RS.Guid = WS.Guid ");

                         objSQL.Append(" WHERE LOWER(IR.Hint) = '" + (AdvertisementItem.CollectionReferenceHint).ToLower() + "' AND ParentItemGuid = @AdvertisementGuid ");
                         objSQL.Append(" AND RS.ResourceId NOT IN (SELECT WrkstaId FROM BrireRenEvt_BrireRen_SWD_Execution ");
                         objSQL.Append("                      WHERE AdvertisementId = @AdvertisementGuid AND BrireRenEvt_BrireRen_SWD_Execution._eventTime >= @LastExecTime ) ");
                    }
                    else
                    {
                        // Success and Failure count matching execution events per computer since
                        // the cutoff, e.g. three successful runs on one computer give one row with
                        // count 3.
                        objSQL.Append(" Select WS.Name, COUNT(WS.Name) AS StatusCount From BrireRenEvt_BrireRen_SWD_Execution EX ");
                        objSQL.Append("     INNER JOIN vResource RS ON ");
                        objSQL.Append("     EX.WrkstaId = RS.ResourceId ");
                        objSQL.Append("     INNER JOIN Wrksta WS ON ");
                        objSQL.Append("     RS.Guid = WS.Guid ");

                        objSQL.Append(" WHERE EX.AdvertisementId  = @AdvertisementGuid AND EX._eventTime >= @LastExecTime");

                        // Any status other than Success or Failure adds no filter here, so all
                        // events since the cutoff are counted.
                        if (strStatus == "Success")
                        {
                            objSQL.Append(" AND LOWER(EX.Status) = 'command executed' ");
                        }
                        else if (strStatus == "Failure")
                        {
                            objSQL.Append(" AND LOWER(EX.Status) LIKE '%fail%' ");
                        }
                        objSQL.Append(" GROUP BY WS.Name ");
                    }

                    IDbCommand objCmd = dbContext.CreateCommand(objSQL.ToString());

                    // Both the advertisement GUID and the cutoff are bound as parameters; the same
                    // @AdvertisementGuid is used twice in the NotRun query.
                    IDbDataParameter objParam1 = SVDbUtils.AddParameter(objCmd, "@AdvertisementGuid", DbType.Guid);
                    objParam1.Value = guidAdv;

                    IDbDataParameter objParam3 = SVDbUtils.AddParameter(objCmd, "@LastExecTime", DbType.DateTime);
                    objParam3.Value = dtMin;
					
					IDataReader data = objCmd.ExecuteReader();

					while(data.Read())
					{                        
                        // Columns are filled by position: column 0 is the computer name and column
                        // 1 the count, matching the order added in CreateItemInfoDataSetSchema.
                        DataRow dr = dsSVResourceInfo.Tables["Resource Info"].NewRow();
                        dr[0] = data.GetString(0);
                        // The NotRun query returns only a name, and the schema has no Count column
                        // for that status.
                        if (strStatus != "NotRun")
                        {
                            dr[1] = data.GetValue(1).ToString();
                        }
                        dsSVResourceInfo.Tables["Resource Info"].Rows.Add(dr);
                        recordsexist = true;
					}
				}
                if (!recordsexist)
                {
                    divNoRecord.Visible = true;
                }
                else
                {
                    divNoRecord.Visible = false;
                }
            }
            catch (System.Exception exc)
            {
                // Log the error
                EventLog.ReportError(m_resMgrSVResourceDetails.GetString("errPopulateDataSet") + exc.Message, m_resMgrSVResourceDetails.GetString("errCategory"));
            }

        }

		/// <summary>
		/// Has things for creating Data set Schema for Item Information
		/// </summary>
		/// <operation>CreateItemInfoDataSetSchema</operation>
		private void CreateItemInfoDataSetSchema(string strStatus, DataSet dsItemInfo)
		{			
			// Each step is skipped if already present, so calling this again on the same DataSet
			// does not add duplicate tables or columns.
			if ( !dsItemInfo.Tables.Contains("Resource Info") )
			{
				dsItemInfo.Tables.Add("Resource Info");
			}

			// The name column is titled from a localized resource, so its header text follows the
			// current UI culture.
			if (!dsItemInfo.Tables[0].Columns.Contains(m_resMgrSVResourceDetails.GetString("dgdHeaderResourceName")))
			{
				dsItemInfo.Tables[0].Columns.Add(m_resMgrSVResourceDetails.GetString("dgdHeaderResourceName"));
			}

            if (strStatus != "NotRun")
            {
                if (!dsItemInfo.Tables[0].Columns.Contains("Count"))
                {
                    dsItemInfo.Tables[0].Columns.Add("Count");
                }
            }

		}
	}
}
