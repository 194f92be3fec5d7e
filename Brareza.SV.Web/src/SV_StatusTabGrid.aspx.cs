/*
 * Shows which computers have run, failed or not yet run the item whose Guid arrives in the
 * TaskGuid parameter, in a paged report grid. On the first request the page builds a table whose
 * column names come from localized resources, fills it from one SQL batch, keeps the whole DataSet
 * in ViewState and binds it. On postback it restores the DataSet, sort and filter from ViewState,
 * turns any tbDateFilter choice into a DataView filter or row limit, and rebinds. Each bind copies
 * the rows the view keeps into a fresh table for the report, and undoes any trimming so the stored
 * rows stay whole.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS.UI.Controls;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Utilities;
using System.Text;
 
namespace Brareza.SV.Web
{
	public partial class advStatusTabGrid : System.Web.UI.Page
	{
		protected Brareza.NS.UI.Controls.ReportCtrl reportControl;
		protected Brareza.NS.UI.Controls.ErrorCtrl errorControl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divNoRecord;
		/// <summary>
		/// Receives the FlexGrid id after a bind, so the hosting page can address the grid.
		/// </summary>
		public System.Web.UI.HtmlControls.HtmlInputHidden tbGridID;
		/// <summary>
		/// Rebuilt on every bind from the view's surviving rows; this table is what the report
		/// displays, not the stored DataSet.
		/// </summary>
		protected System.Data.DataTable dtFilterTable;
		/// <summary>
		/// Resources are looked up against this page type; the strings become column names and
		/// status values, so the schema, the query parameters and the filters all share them.
		/// </summary>
		protected Brareza.SV.Resources.ResourceManagerEx m_resMgr = new Resources.ResourceManagerEx ( typeof ( advStatusTabGrid ) );
	
		/// <summary>
		/// Runs before Page_Load, so the localized column names and status words are set before the
		/// schema is built, the query parameters are filled and the filter strings are formed.
		/// </summary>
		private void Page_Init(object sender, EventArgs e)
		{
			m_sComputerName = m_resMgr.GetString("dgdHeaderComputerName");
			m_sStatus = m_resMgr.GetString("Status");
			m_sAttemptTime = m_resMgr.GetString("dgdHeaderAttemptTime");
			m_sUserName = m_resMgr.GetString("User Name");
			m_sFailed=m_resMgr.GetString("Failed");
			m_sNotRun=m_resMgr.GetString("NotRun");
			m_sSuccess=m_resMgr.GetString("Success");	
		}

		/// <summary>
		/// Holds one table, "Item Info"; on postbacks it is replaced by the copy restored from
		/// ViewState.
		/// </summary>
		protected DataSet dsSVItemInfo = new DataSet("SVStatusItemInfo");
		private string g_strSortOrder = "";
		/// <summary>
		/// Starts as "10", so the first render is cut to ten rows; with the empty sort these are
		/// the first ten in the order the rows were added.
		/// </summary>
		private string g_strFilterExpr = "10";
		protected Guid guidAdvItem = Guid.Empty;
		private string m_sComputerName = String.Empty;
		private string m_sStatus = String.Empty;
		private string m_sAttemptTime = String.Empty;
		private string m_sUserName = String.Empty;
		private string m_sFailed = String.Empty;
		private string m_sNotRun = String.Empty;
		private string m_sSuccess = String.Empty;
	    
		private void Page_Load(object sender, EventArgs e)
		{
			// A TaskGuid that is not a well-formed Guid makes the Guid constructor throw here.
			if (Request.Params["TaskGuid"] != null)
				guidAdvItem = new Guid(Request.Params["TaskGuid"]);
			if (!IsPostBack)
			{
				// The early return keeps the first request away from ViewState, which holds
				// nothing yet.
				CreateSchemaAndPopulateDataSet();
				return;
			}
			// A postback works on the rows, sort and filter kept in ViewState.
			dsSVItemInfo = (DataSet)ViewState["dsSVItemInfo"];
			// Falls back to the field defaults (empty sort, "10") when nothing was stored.
			g_strSortOrder = (string)ViewState["strSortOrder"] ?? g_strSortOrder;
			g_strFilterExpr = (string)ViewState["strFilterExpr"] ?? g_strFilterExpr;
			// A non-empty tbDateFilter form value is a new filter choice; that path stores it and
			// binds, so BindDataSet runs once per request either way.
			if (!string.IsNullOrEmpty(Request["tbDateFilter"]))
				ddDateFilterSelectionChanged(Request["tbDateFilter"]);
			else
				BindDataSet();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent must run first, because base.OnInit raises Init and Page_Init
			// only runs if it is already attached.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ID = "advStatusTabGrid";
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.Page_Init);
		}
		#endregion

		#region Bind DataSet
		private void BindDataSet()
		{
			try
			{			
				// AcceptChanges marks every row Unchanged, so rows deleted for a row limit can be
				// brought back by RejectChanges at the end; that keeps the DataSet later saved in
				// ViewState complete.
				dsSVItemInfo.Tables["Item Info"].AcceptChanges();
				DataView dvItemInfo = dsSVItemInfo.Tables["Item Info"].DefaultView;
				dtFilterTable = new DataTable();
				// Clone copies only the schema, including the typed AttemptTimeEx column, so rows
				// can be added from ItemArray in the same column order.
				dtFilterTable = dsSVItemInfo.Tables["Item Info"].Clone();
				FilterItemInfoDataView(dvItemInfo, g_strSortOrder, g_strFilterExpr);
				// The view now leaves out deleted rows, so only rows kept by the filter or the row
				// limit are copied.
				foreach(DataRowView dr in dvItemInfo)
				{
					dtFilterTable.Rows.Add(dr.Row.ItemArray);
				}
				DummyReport myReport = new DummyReport(dtFilterTable);
				// AttemptTimeEx exists so the date filters and count limits have a typed column to
				// compare and sort by, and it is not shown in the grid.
				myReport.HiddenColumns.Add("AttemptTimeEx");
				
				// An empty result shows the no-record message instead of an empty grid.
				if(myReport.HaveResults && dtFilterTable.Rows.Count > 0)
				{					
					reportControl.DataSource = myReport;

					// After DataBind the report has built its child controls, which the positional
					// lookup below relies on to find the FlexGridCtrl.
					reportControl.DataBind();

					// Check if the control created is a FlexGridCtrl control.
					if ( reportControl.Controls[4].Controls[0].Controls[3].Controls[0] is Brareza.NS.UI.Controls.FlexGridCtrl )
					{
						// Send the FlexGrid reference id to the parent so the sorting plays nice
						string sGridId = ( (Brareza.NS.UI.Controls.FlexGridCtrl)(reportControl.Controls[4].Controls[0].Controls[3].Controls[0] )).gridId;

						tbGridID.Value = sGridId;
						
						// Now that the grid is there register our script to resize the grid
						StringBuilder sb = new StringBuilder ();
						
						// The script element's for and event attributes tie it to the grid
						// element's resize, calling the parent window's ResizeDataGrid; the grid
						// id is known only after binding.
						sb.Append ( "<script for=\"" );
						sb.Append ( sGridId );
						sb.Append ( "\" event=\"onresize\" language=\"javascript\">window.parent.ResizeDataGrid();</script>" );
                    
						// The fixed key means this script is registered at most once per response.
						this.Page.RegisterStartupScript ( "scriptForGridResize" , sb.ToString () );
					}
					divNoRecord.Visible = false;
					reportControl.Visible = true;
					// Toolbars are hidden while paging stays on, so only the grid and its pager
					// show.
					reportControl.ToolbarsVisible = false;
					reportControl.PagingVisible = true;
				}
				else
				{
                    errorControl.StatusMessages.Add ( m_resMgr.GetString("lblNoRecordMessage") );
					divNoRecord.Visible = true;
					reportControl.Visible = false;
				}
				dsSVItemInfo.Tables["Item Info"].RejectChanges();
			}
			catch(Exception e)
			{
				// Failures are only logged with the localized prefix; the page still renders with
				// whatever visibility was set before the exception.
				Brareza.NS.Logging.EventLog.ReportError(
					String.Format("{0} {1}",m_resMgr.GetString("errBindDataset"),e.Message), 
					m_resMgr.GetString("DisplaySWDItemStatusInfo"));
			}
		}
		#endregion

		/// <summary>
		/// Applies the sort and filter to the view. The strings "10" and "25" are row limits, not
		/// expressions: the view is trimmed to that many rows and RowFilter is cleared. Any other
		/// string, empty included, becomes the RowFilter as is. Example: "25" on a 40-row view
		/// sorted by AttemptTimeEx Desc leaves the 25 newest attempts.
		/// </summary>
		private void FilterItemInfoDataView(DataView dvItemInfo, string strSortExpr, string strFilterExpr )
		{
			// Sort is set before trimming so DeleteExtraViewItem removes rows from the end of the
			// sorted order.
			dvItemInfo.Sort = strSortExpr;
			if(!strFilterExpr.Equals(String.Empty))
			{
				if(strFilterExpr.StartsWith("2") || strFilterExpr.StartsWith("1"))
				{
					if(Int32.Parse(strFilterExpr) == 25 || Int32.Parse(strFilterExpr) == 10)
					{
						DeleteExtraViewItem(dvItemInfo, strFilterExpr);
						strFilterExpr = "";
					}			
				}
			}	
			dvItemInfo.RowFilter = strFilterExpr;
			// CurrentRows hides rows marked Deleted, so trimmed rows drop out of the view that
			// BindDataSet copies.
			dvItemInfo.RowStateFilter = DataViewRowState.CurrentRows;
		}
		
		/// <summary>
		/// Deletes from the last view position backward until the view holds the limit. Example: 14
		/// rows with limit 10 deletes positions 13, 12, 11 and 10. Each deletion only marks the row
		/// Deleted, which BindDataSet later reverses with RejectChanges.
		/// </summary>
		private void DeleteExtraViewItem(DataView dvItemInfo, string strFilterExpr)
		{
			int nRowCount = dvItemInfo.Count;
			// AllowDelete is set so DataView.Delete accepts the calls.
			dvItemInfo.AllowDelete = true;  
			while(nRowCount > Int32.Parse(strFilterExpr) )
			{							
				dvItemInfo.Delete(nRowCount-1);						
				nRowCount--;
			}
		}

		/// <summary>
		/// Order matters: the schema must exist before rows are written by column index, and
		/// ViewState holds a reference to the DataSet, so what is saved at the end of the request
		/// is the state left after BindDataSet restores any trimmed rows.
		/// </summary>
		private void CreateSchemaAndPopulateDataSet()		
		{

			CreateItemInfoDataSetSchema(dsSVItemInfo);
			PopulateSWDStatusInfoDataSet();
			this.ViewState["dsSVItemInfo"] = dsSVItemInfo;			          
			BindDataSet();
		}
		
		#region Query methods	
		
		// Populate the Data set that will bind to our data grid in result mode.
		private void PopulateSWDStatusInfoDataSet()
		{
			// Fills "Item Info" from one SQL batch for guidAdvItem. When the
			// Evt_BrireRen_SWD_Execution table exists, it unions computers in a collection
			// referenced from the item through the collection hint that have no execution event
			// for it, given the not-run status, with computers that have execution events, marked
			// success when the event status contains 'Command executed' and failed otherwise.
			bool bDataExists=false;
			SqlConnection sqlConnection = null;

            // Build the SQL Query.
			StringBuilder sb=new StringBuilder();
			sb.Append(" IF EXISTS (SELECT * from dbo.sysobjects where id = object_id(N'[dbo].[Evt_BrireRen_SWD_Execution]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) ");
			sb.Append(" SELECT DISTINCT Wrksta.Name As [Computer Name] , ");
			sb.Append("@NotRun");
			// Not-run rows get a NULL attempt time and a fixed 1900 AttemptTimeEx, so they sort
			// after any real attempt under a descending sort and fall outside the recent date
			// ranges.
			sb.Append(" As Status, NULL AS [Attempt Time], '01/01/1900' As AttemptTimeEx , NULL As [User Name] FROM ItemReference IR ");
			sb.Append(" INNER JOIN CollectionMembership CM ON ");
			sb.Append(" IR.ChildItemGuid = CM.CollectionGuid ");
			sb.Append(" INNER JOIN Wrksta ON ");
			sb.Append(" CM.ResourceGuid = Wrksta.Guid ");
			// Both sides are lowercased, so the hint matches regardless of case.
			sb.Append(" WHERE LOWER(IR.Hint) = '");
			sb.Append(AdvertisementItem.CollectionReferenceHint.ToLower());
			sb.Append("' AND ParentItemGuid = @AdvertisementGuid ");
			sb.Append(" AND Wrksta.Guid NOT IN (SELECT _ResourceGuid FROM Evt_BrireRen_SWD_Execution ");
			sb.Append(" WHERE AdvertisementId = @AdvertisementGuid ) ");
			sb.Append(" UNION ");
			sb.Append(" Select DISTINCT Wrksta.Name As [Computer Name], ");
			sb.Append(" CASE WHEN EX.Status LIKE '%Command executed%' THEN  ");
			// The status words are passed as parameters, so the result carries the same localized
			// strings the page later matches with LIKE.
			sb.Append(" @Success ");
			sb.Append(" ELSE  ");
			sb.Append(" @Failed ");
			sb.Append(" END AS 'Status', ");
			sb.Append(" EX.Start  as [Attempt Time], EX.Start As AttemptTimeEx, EX.LoggedInUser As [User Name] ");
			sb.Append(" From Evt_BrireRen_SWD_Execution EX ");
			sb.Append(" INNER JOIN ItemReference IR ON ");
			sb.Append(" EX.AdvertisementId = IR.ParentItemGuid ");
			sb.Append(" INNER JOIN Wrksta ON ");
			sb.Append(" EX._ResourceGuid = Wrksta.Guid ");
			sb.Append(" WHERE LOWER(IR.Hint) = '");
			sb.Append(AdvertisementItem.CollectionReferenceHint.ToLower());
			sb.Append("' AND ParentItemGuid = @AdvertisementGuid ");
			sb.Append(" ELSE ");
			sb.Append(" SELECT DISTINCT Wrksta.Name As [Computer Name], ");
			sb.Append("@NotRun");
			sb.Append(" As Status, NULL AS [Attempt Time], '01/01/1900' As AttemptTimeEx, NULL As [User Name]FROM ItemReference IR ");
			sb.Append(" INNER JOIN CollectionMembership CM ON ");
			sb.Append(" IR.ChildItemGuid = CM.CollectionGuid ");
			sb.Append(" INNER JOIN Wrksta ON ");
			sb.Append(" CM.ResourceGuid = Wrksta.Guid ");
			sb.Append(" WHERE LOWER(IR.Hint) = '");
			sb.Append(AdvertisementItem.CollectionReferenceHint.ToLower());
			sb.Append("' AND ParentItemGuid = @AdvertisementGuid ");
			sb.Append(" UNION ");
			sb.Append(" Select DISTINCT Wrksta.Name As [Computer Name], ");
			sb.Append(" CASE WHEN EX.Status LIKE '%Command executed%' THEN  ");
			sb.Append(" @Success ");
			sb.Append(" ELSE  ");
			sb.Append(" @Failed ");
			sb.Append(" END AS 'Status', ");
			sb.Append(" EX.Start  as [Attempt Time], EX.Start As AttemptTimeEx, EX.LoggedInUser As [User Name]");
			sb.Append(" From Evt_BrireRen_SWD_Execution EX ");
			sb.Append(" INNER JOIN ItemReference IR ON ");
			sb.Append(" EX.AdvertisementId = IR.ParentItemGuid ");
			sb.Append(" INNER JOIN Wrksta ON ");
			sb.Append(" EX._ResourceGuid = Wrksta.Guid ");
			sb.Append(" WHERE LOWER(IR.Hint) = '");
			sb.Append(AdvertisementItem.CollectionReferenceHint.ToLower());
			sb.Append("' AND ParentItemGuid = @AdvertisementGuid  ORDER BY [Computer Name],Status,[Attempt Time],[User Name]");
  
			try
			{                
				sqlConnection = DbUtils.CreateConnection();
				if ( sqlConnection == null )
				{
					throw new Exception ( m_resMgr.GetString ( "ErrOpenDBConn" ) );
				}
			
				SqlCommand sqlCommand = new SqlCommand( sb.ToString () , sqlConnection );
				SqlParameter param = sqlCommand.Parameters.Add ("@AdvertisementGuid", System.Data.SqlDbType.UniqueIdentifier);
				param.Value = guidAdvItem;
				// Null resource strings are sent as empty strings, since a parameter whose Value
				// is null counts as not supplied.
				sqlCommand.Parameters.Add ("@NotRun", System.Data.SqlDbType.NVarChar).Value = m_sNotRun == null ? String.Empty : m_sNotRun;
				sqlCommand.Parameters.Add ("@Success", System.Data.SqlDbType.NVarChar).Value = m_sSuccess == null ? String.Empty : m_sSuccess;
				sqlCommand.Parameters.Add ("@Failed", System.Data.SqlDbType.NVarChar).Value = m_sFailed == null ? String.Empty : m_sFailed;
				SqlDataReader dataReader = sqlCommand.ExecuteReader();
                
				// Fill the data set with result rows of the query.
				while( dataReader.Read() )
				{
					DataRow drItemInfo = dsSVItemInfo.Tables["Item Info"].NewRow();  
					// Values are written by position (0 name, 1 status, 2 attempt time, 3
					// AttemptTimeEx), matching the column order CreateItemInfoDataSetSchema
					// creates.
					drItemInfo[0] = dataReader.GetString( 0 );
					if(dataReader.GetString( 1 ) == m_sNotRun || dataReader.IsDBNull( 1 ))
						drItemInfo[1] = m_sNotRun;
					else
						drItemInfo[1] = dataReader.GetString( 1 );
					// A missing attempt time shows as "-----" in the untyped Attempt Time column,
					// while the typed AttemptTimeEx below gets DBNull, so date comparisons and
					// sorting still work.
					if(dataReader.IsDBNull(2))
						drItemInfo[2] = "-----";
					else
						drItemInfo[2] = dataReader.GetValue(2);
					if(dataReader.IsDBNull(3))
						drItemInfo[3] = DBNull.Value;
					else
						drItemInfo[3] = dataReader.GetValue(3);
					dsSVItemInfo.Tables["Item Info"].Rows.Add( drItemInfo );
					bDataExists = true;
				}              
				// BindDataSet, which runs after this, sets divNoRecord again from the filtered row
				// count.
				divNoRecord.Visible = !(bDataExists);
			}
			catch(Exception e)
			{
                Brareza.NS.Logging.EventLog.ReportError(String.Format("{0} {1}",m_resMgr.GetString("errPopulateDataset" ),e.Message), m_resMgr.GetString("DisplaySWDItemStatusInfo"));                
			}
			finally
			{
				// The connection is closed whether the query succeeded or its failure was logged.
				if ( sqlConnection != null )
					sqlConnection.Close();
			}
		}
		#endregion

		#region Create DataSet and Table
		/// <summary>
		/// Creates the "Item Info" table and its four columns only when missing, so a second call
		/// on the same DataSet adds nothing. The first three columns are named by the localized
		/// header strings, which become the grid headers; AttemptTimeEx is typed DateTime so date
		/// filters and sorts compare dates, not text.
		/// </summary>
		private void CreateItemInfoDataSetSchema(DataSet dsItemInfo)
		{            		
			if(!dsItemInfo.Tables.Contains("Item Info"))
				dsItemInfo.Tables.Add("Item Info");
			if(!dsItemInfo.Tables[0].Columns.Contains(m_sComputerName))
				dsItemInfo.Tables[0].Columns.Add(m_sComputerName);			            
			if(!dsItemInfo.Tables[0].Columns.Contains(m_sStatus))
				dsItemInfo.Tables[0].Columns.Add(m_sStatus);			            		
			if(!dsItemInfo.Tables[0].Columns.Contains(m_sAttemptTime))
				dsItemInfo.Tables[0].Columns.Add(m_sAttemptTime);            
			if(!dsItemInfo.Tables[0].Columns.Contains("AttemptTimeEx"))
				dsItemInfo.Tables[0].Columns.Add("AttemptTimeEx", typeof(DateTime));
		}
		#endregion
		#region Gets Filter expression based on Filter combobox selected value
		/// <summary>
		/// Maps a filter choice to a DataView RowFilter expression or a row-limit string. Dates go
		/// inside # delimiters in en-US form, the form DataView expressions read whatever the
		/// server culture is. Status choices use LIKE against the localized status column. An
		/// unrecognized value returns an empty string, which shows all rows.
		/// </summary>
		private string GetFilterExpression(string strFilterItemValue)
		{
			CultureInfo Cinfo = new CultureInfo("en-US");
			StringBuilder sb = new StringBuilder();
			int iDayOfWeek;
			if ( strFilterItemValue == "Today")
			{
				sb.Append("[AttemptTimeEx] >= # ");
				sb.Append(DateTime.Today.ToString(Cinfo));
				sb.Append("# AND [AttemptTimeEx] < # ");
				sb.Append(DateTime.Today.AddDays(1).ToString(Cinfo));
				sb.Append("#");
			}
			else if( strFilterItemValue == "Yesterday")
			{
				sb.Append("[AttemptTimeEx] < # ");
				sb.Append(DateTime.Today.ToString(Cinfo));
				sb.Append("# AND [AttemptTimeEx] >= # ");
				sb.Append(DateTime.Today.AddDays(-1).ToString(Cinfo));
				sb.Append("#");
			}
			else if( strFilterItemValue == "Past Week")
			{
				// Past Week covers the previous Monday to Sunday week. On a Wednesday (day 3), it
				// keeps times from today-9 up to, but not including, today-2, so the Sunday just gone is whole.
				iDayOfWeek = MyDayOfWeek(DateTime.Today.DayOfWeek);
				sb.Append("[AttemptTimeEx] >= # ");
				sb.Append(DateTime.Today.AddDays(-iDayOfWeek-6).ToString(Cinfo));
				sb.Append("# AND [AttemptTimeEx] < # ");
				sb.Append(DateTime.Today.AddDays(-iDayOfWeek+1).ToString(Cinfo));
				sb.Append("#");
			}
			else if( strFilterItemValue == "Past Month")
			{
				int iDayOfMonth = DateTime.Today.Day;
				sb.Append("[AttemptTimeEx] >= # ");
				// This covers the whole previous calendar month. On 15 March it keeps times from
				// 1 February up to, but not including, 1 March.
				sb.Append(DateTime.Today.AddDays(1-iDayOfMonth).AddMonths(-1).ToString(Cinfo));
				sb.Append("# AND [AttemptTimeEx] < # ");
				sb.Append(DateTime.Today.AddDays(1-iDayOfMonth).ToString(Cinfo));
				sb.Append("#");
			}
			else if( strFilterItemValue == "Last 10")
			{
				// These are row limits, not expressions; FilterItemInfoDataView recognizes "10"
				// and "25" and trims the view instead of filtering it.
				sb.Append("10");
			}
			else if( strFilterItemValue == "Last 25")
			{
				sb.Append("25");
			}
			else if( strFilterItemValue == "Failed")
			{
				// The column name is the localized resource string, the same name
				// CreateItemInfoDataSetSchema gave the column.
				sb.Append(String.Format("{0} Like '%{1}%'", m_sStatus, m_sFailed));
			}
			else if( strFilterItemValue == "Not Run")
			{
				sb.Append(String.Format("{0} Like '%{1}%'", m_sStatus, m_sNotRun));
			}
			else if( strFilterItemValue == "Successful")
			{
				sb.Append(String.Format("{0} Like '%{1}%'", m_sStatus, m_sSuccess));
			}						
			return sb.ToString();
		}
		#endregion
		/// <summary>
		/// Maps DayOfWeek to 1 for Monday through 7 for Sunday, unlike the enum where Sunday is 0,
		/// so weeks count from Monday. On a Sunday the Past Week range runs from today-13 up to
		/// today-6, the Monday of the current week.
		/// </summary>
		private int MyDayOfWeek(DayOfWeek dowToday)
		{
			int iDayOfWeek = 0;
			switch(dowToday)
			{
				case DayOfWeek.Friday:
					iDayOfWeek = 5;
					break;
				case DayOfWeek.Monday:
					iDayOfWeek = 1;
					break;
				case DayOfWeek.Saturday:
					iDayOfWeek = 6;
					break;
				case DayOfWeek.Sunday:
					iDayOfWeek = 7;
					break;
				case DayOfWeek.Thursday:
					iDayOfWeek = 4;
					break;
				case DayOfWeek.Tuesday:
					iDayOfWeek = 2;
					break;
				case DayOfWeek.Wednesday:
					iDayOfWeek = 3;
					break;
			}
			return iDayOfWeek;
		}

		/// <summary>
		/// Handles a filter picked in tbDateFilter: builds the expression, stores it in ViewState
		/// for later postbacks and rebinds. Only Last 10 and Last 25 change the sort, to
		/// AttemptTimeEx descending, so trimming keeps the newest attempts; other choices keep the
		/// sort already stored.
		/// </summary>
		private void ddDateFilterSelectionChanged(string strSelectedValue)
		{
			string strFilterItemValue = strSelectedValue;
			g_strFilterExpr = GetFilterExpression(strFilterItemValue);
			if(strFilterItemValue == "Last 10" || strFilterItemValue == "Last 25")
			{
				g_strSortOrder = String.Format("[{0}] Desc","AttemptTimeEx");
				this.ViewState["strSortOrder"] = g_strSortOrder;
			}			
			this.ViewState["strFilterExpr"] = g_strFilterExpr;					
			BindDataSet();
		}
		
	}
}
