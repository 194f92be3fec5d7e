/*
 * Summary control that counts the contracts assigned to the resource in ResourceGuid, grouped by
 * contract type. CreateChildControls clears and rebuilds everything: a banner, then either a grey
 * message when the query returns no rows, or a table with a heading row, one row per contract type
 * and a totals row. Each count is a link to one report, filtered by contract type and resource
 * guid. A failure while querying or building is logged and rethrown wrapped.
 */
namespace Brareza.AssetContractCommon.Summary
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Brareza.Database.DataAccessLayer;
	using Brareza.AssetContractCommon.Summary.DataAccessLayer;
	using Brareza.AssetContractCommon.Controls;
	using Brareza.NS.Utilities;

	/// <summary>
	/// Summary Control for user guid
	/// </summary>
	[Guid("6FCE82A0-20EE-4d51-8348-5669935DA498")]
	public class AssignedContractsSummaryCtrl : Control, INamingContainer, IResourceSummaryCtrl
	{
		protected AssignedContractsSummaryCtrlStrings resMgr = new AssignedContractsSummaryCtrlStrings();

		/// <summary>
		/// Each property reads its text from the resources tied to AssignedContractsSummaryCtrl,
		/// the type passed to the base constructor.
		/// </summary>
		protected class AssignedContractsSummaryCtrlStrings : BrarezaResourceManager
		{
			public string COUNT_CONTRACTS
			{get{return GetString( "count_contracts");}}
			public string NO_CONTRACTS
			{get{return GetString( "no_contracts");}}
			public string CONTRACT_TYPE_NAME
			{get{return GetString( "contract_type_name");}}
			public string COUNT_ASS_CONTRACTS
			{get{return GetString( "count_ass_contracts");}}
			public string TOTALS
			{get{return GetString( "totals");}}		
			
			public AssignedContractsSummaryCtrlStrings() 
				: base( typeof( AssignedContractsSummaryCtrl ))
			{}
		}
	
		#region member variables & declaration

		private const string BASE_ASSET_URL = "/Brareza/Reporting/Report.aspx";

		private Guid m_resGuid;

		public Guid ResourceGuid
		{
			get{ return m_resGuid; }
			set{ m_resGuid = value; }
		}

		#endregion

		#region Child Control Overrides

		protected override void CreateChildControls()
		{
			// Clearing first keeps a repeated call from adding a second copy of the layout.
			Controls.Clear();
			base.CreateChildControls();
            
			// Control Layout elements
			HtmlTable tblFrame = new HtmlTable();
			Controls.Add( tblFrame );
			tblFrame.Width = "100%";
			HtmlTableRow row = new HtmlTableRow();
			tblFrame.Rows.Add( row );

			// Banner
			HtmlTableCell c = new HtmlTableCell();
			row.Cells.Add( c );
			c.Attributes.Add( "class", "rmGroupBanner" );

			// The resource text is HTML-encoded before it goes into InnerHtml.
			string strBanner = string.Format( "<span>{0}</span>", HttpUtility.HtmlEncode( resMgr.COUNT_CONTRACTS) ); // "Count of assigned contracts"
			c.InnerHtml = strBanner;

			// Top Line
			LiteralControl topline1	= new LiteralControl( );
			topline1.Text = "<br>";
			Controls.Add( topline1 );
			
		
			try
			{
				// Each row carries a contract type Name, Guid and Count for this resource.
				TypedRecordset<AssignedContractRow>  rset = SummaryDAL.Instance.spCMDB_AssignedContractSummary(m_resGuid);

				if (rset.Count == 0)
				{
					string strTemp = resMgr.NO_CONTRACTS; //"No contracts have been assigned to this user."
					Label lblTemp = new Label();
					lblTemp.Text = strTemp;		
					lblTemp.Width = new Unit( "90%" );
					lblTemp.ForeColor = Color.DimGray;
					Controls.Add(lblTemp);
					Controls.Add(topline1);
				}
				else if (rset.Count > 0)
				{
					HtmlTable tblTable;
					tblTable = new HtmlTable();
					Controls.Add( tblTable );
					this.TableHeadings(tblTable);

					// The total is the sum of the row counts. For example, rows of 2 and 3 give a
					// totals link reading 5.
					int totalcount = 0;
					foreach (AssignedContractRow oRow in rset)
					{
						this.InsertTableRow( tblTable, oRow.Name, oRow.Guid, oRow.Count);
						totalcount += oRow.Count;
					}
					// add totals	
					this.InsertTableTotals(tblTable,totalcount);
				}
			}
			catch (Exception ex)
			{

				// Logs the message, then rethrows wrapped, with the original exception kept as the
				// inner exception.
				Brareza.NS.Logging.EventLog.ReportError("An unexpected exception has occurred, Exception: " + ex.Message + ")", "CountAssignedContracts");
				throw new Brareza.NS.Exceptions.BrireRenException("An unexpected exception has occurred in CountAssignedContracts ", ex);
			}
			ChildControlsCreated = true;
		}


		private void TableHeadings(HtmlTable tblTable)
		{	
			// headings
			HtmlTableRow row = new HtmlTableRow();
			row.Style.Add("font-weight","bold");
			tblTable.Rows.Add( row );
			HtmlTableCell col1  = new HtmlTableCell();
			col1.Width="1%";
			row.Cells.Add(col1);
			HtmlTableCell col2  = new HtmlTableCell();
			row.Cells.Add(col2);
			col2.Width="50%";
			col2.InnerText=resMgr.CONTRACT_TYPE_NAME; //"Contract type name";
			HtmlTableCell col3  = new HtmlTableCell();
			col3.InnerText=resMgr.COUNT_ASS_CONTRACTS; //"Count assigned contracts";
			row.Cells.Add(col3);						
			
		}	

		/// <summary>
		/// strResourceType is set as inner text, so it is HTML-encoded. The count cell receives raw
		/// link markup.
		/// </summary>
		private void InsertTableRow(HtmlTable tblTable, string strResourceType, Guid resourceTypeGuid, int num)
		{	
			HtmlTableRow row = new HtmlTableRow();
			tblTable.Rows.Add( row );

			HtmlTableCell col1  = new HtmlTableCell();
			col1.Width="1%";
			row.Cells.Add(col1);

			HtmlTableCell col2 = new HtmlTableCell();
			col2.InnerText = strResourceType;
			row.Cells.Add(col2);

			HtmlTableCell col3  = new HtmlTableCell();
			col3.InnerHtml= GetActiveSpecificContractListAnchor(m_resGuid, resourceTypeGuid, num);
			row.Cells.Add(col3);												
		}

		private void InsertTableTotals(HtmlTable tblTable,int totalCount)
		{	
			HtmlTableRow row = new HtmlTableRow();
			row.Style.Add("font-weight","bold");
			tblTable.Rows.Add( row );

			HtmlTableCell col1  = new HtmlTableCell();
			col1.Width="1%";
			row.Cells.Add(col1);
			HtmlTableCell col2 = new HtmlTableCell();
			col2.InnerText = resMgr.TOTALS; //"Totals";
			row.Cells.Add(col2);
			HtmlTableCell col3  = new HtmlTableCell();
			col3.InnerHtml= GetActiveContractListAnchor(m_resGuid, totalCount);
			row.Cells.Add(col3);		
		}
		#endregion
		
		/// <summary>
		/// The totals link passes Guid.Empty as the contract type filter.
		/// </summary>
		private string GetActiveContractListAnchor( Guid userFilter, int nCount )
		{
			Guid filterTypeGuid = Guid.Empty;
			return GetActiveSpecificContractListAnchor(userFilter, filterTypeGuid, nCount );
		}

		/// <summary>
		/// The parameter string is URL-encoded and reads
		/// ContractTypeGuid:[type],ResourceGuid:[resource]. The link text is the count, and the
		/// target name is _ActiveContractList.
		/// </summary>
		private string GetActiveSpecificContractListAnchor( Guid userFilter, Guid ContractTypeFilter, int nCount )
		{			
			Guid ActiveContracts = new Guid("4D657422-A910-45f6-A039-386C3DEF6B8A");
			ReportLinkCtrl ctrl = new ReportLinkCtrl(
				nCount.ToString( ),
				ActiveContracts,
				string.Format( @"&Parameters=ContractTypeGuid%3A%5B{0}%5D%2CResourceGuid%3A%5B{1}%5D", ContractTypeFilter.ToString(), userFilter.ToString()),
				"_ActiveContractList"
				);
			return ctrl.ToString( );
		}

	}

}
