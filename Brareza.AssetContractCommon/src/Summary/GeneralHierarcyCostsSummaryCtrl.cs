/*
 * Shows rolled-up asset counts and costs for a cost center or location hierarchy on a summary
 * page. CreateChildControls works out which of the two item kinds the resource guid refers to and
 * stores that in m_name. It then builds a header with an asset-type drop-down, and
 * createRollUpCost calls a stored procedure and fills a second table through TableHeadings,
 * InsertTableRow and InsertTableTotals. The selected asset type comes from post-back data exposed
 * by the hosting page, with a default asset type as the fallback. The resource guid survives
 * post-backs in view state, and the cost column appears only when the asset product is installed.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Runtime.InteropServices;

using Brareza.Resource.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.Summary.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.Database;
using Brareza.Database.DataAccessLayer;
using System.Collections.Specialized;

namespace Brareza.AssetContractCommon.Summary
{
	// BEGIN AUTOCODE
	[Guid("44cb8c55-7e7a-4160-9cb6-d20d1a2b4780")]
	// END AUTOCODE
	public class GeneralHierarcyCostsSummaryCtrl: Control, INamingContainer, IResourceSummaryCtrl
	{
		
		#region Protected class(es)
		/// <summary>
		/// Resource lookup class for this control's localized strings; callers use GetString with
		/// "txtstr_" keys.
		/// </summary>
		protected class GeneralHierarcyCostsSummaryCtrlStrings : BrarezaResourceManager
		{
			public GeneralHierarcyCostsSummaryCtrlStrings() : base(typeof(GeneralHierarcyCostsSummaryCtrl)) { }
		}
		#endregion

		#region Private Fields
		/// <summary>
		/// Target page for the count links built in GetAssetListAnchor.
		/// </summary>
		private const string BASE_ASSET_URL = "/Brareza/AssetContractCommon/AssetListPage.aspx";
		/// <summary>
		/// Static, so the resource manager created on first access through ResMgr is reused by
		/// every instance of the control.
		/// </summary>
		private static GeneralHierarcyCostsSummaryCtrlStrings m_resMgr;
		private string m_name = String.Empty;
		private Guid m_resGuid = Guid.Empty;
		private Guid m_assetTypeGuid = Guid.Empty;
		/// <summary>
		/// Asset-type filter; its ClientID is part of the key used to look up the posted value.
		/// </summary>
		private DropDownList m_ddlAssetType = new DropDownList();
		
		#endregion

		#region Public Fields/Properties
		GeneralHierarcyCostsSummaryCtrlStrings ResMgr
		{
			get
			{
				if(m_resMgr == null)
					m_resMgr = new GeneralHierarcyCostsSummaryCtrlStrings();
				return m_resMgr;
			}
		}
		public Guid ResourceGuid
		{
			get { return m_resGuid; }
			set { m_resGuid = value; }
		}
		public Guid AssetTypeGuid
		{
			get { return m_assetTypeGuid; }
			set { m_assetTypeGuid = value; }
		}
		#endregion Public Fields

		#region Protected methods
		/// <summary>
		/// Implementation and call order is very important! First Call the base class nad restore, then 
		/// restore any other ViewState you want restored. 
		/// </summary>
		/// <param name="savedState"></param>
		protected override void LoadViewState(object savedState) 
		{
			// Reads the same slots SaveViewState writes: slot 0 holds the base control state and
			// slot 1 the resource guid. A null saved state leaves m_resGuid at whatever the setter
			// or field default gave it.
			if (savedState != null) 
			{
				object[] allStates = (object[]) savedState;
				if (allStates[0]!= null)
					base.LoadViewState(allStates[0]);
				if (allStates[1] != null)
					m_resGuid = (Guid)allStates[1];
			}
		}

		/// <summary>
		/// Implementation and call order is very important! First Call the base class nad save,
		/// then save any other ViewState you want restored. 
		/// </summary>
		/// <returns></returns>
		protected override object SaveViewState() 
		{
			// Slot order must match LoadViewState; only slots 0 and 1 are filled here.
			object[] allStates = new object[15];

			
			allStates[0] = base.SaveViewState();
			allStates[1] = m_resGuid;
			
			return allStates;  
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			
			base.CreateChildControls ();

			// Determine type of item based on the resource guid
			Item resourceItem = Item.GetItem(m_resGuid) as Brareza.AssetContractCommon.ResourceTypeDefinition.General.CostCenter;
			if(resourceItem == null)
			{
				resourceItem = Item.GetItem(m_resGuid) as Brareza.AssetContractCommon.ResourceTypeDefinition.General.Location;
				if(resourceItem == null)
				{
					throw new InvalidResourceGuidException();
				}
				m_name = "Location";
			}
			else
			{
				m_name = "CostCenter";
			}

			HtmlTable tblOuter = new HtmlTable();
			this.Controls.Add(tblOuter);
			tblOuter.Width = "100%";

			// Add Table Header
			HtmlTableRow rowHeader = new HtmlTableRow();
			tblOuter.Rows.Add( rowHeader );

			HtmlTableCell tdLabel = new HtmlTableCell();
			rowHeader.Cells.Add( tdLabel );

			rowHeader.Attributes.Add("class","rmGroupBanner");
			tdLabel.Width = "40%";
			tdLabel.InnerHtml = String.Format("<span>{0}</span>", Page.Server.HtmlEncode(ResMgr.GetString("txtstr_rolledupcosts")));

			// Add Asset Type drop down label
			HtmlTableCell tdLabel2 = new HtmlTableCell();
			rowHeader.Cells.Add(tdLabel2);
			tdLabel2.InnerText = ResMgr.GetString("txtstr_type");
			tdLabel2.Align = "middle";

			HtmlTableCell tdAssetTypes = new HtmlTableCell();
			rowHeader.Cells.Add( tdAssetTypes );
			//dropdown for asset type filter
			m_ddlAssetType.ID = "IdAssetType";
			m_ddlAssetType.AutoPostBack = true;
			
			// If not first load of the page, check for postback events
			string sPostbackElementId = String.Format("{0}:{1}", ClientID, m_ddlAssetType.ClientID);
			ISummaryPagePostBackDataHandler pageSummaryCtrlHandler = Page as ISummaryPagePostBackDataHandler;
			string pageHiddenControlId = String.Empty;
			string sAssetTypeGuid = String.Empty;

			if (pageSummaryCtrlHandler != null)
			{
				pageHiddenControlId = pageSummaryCtrlHandler.PageHiddenControlId;
				NameValueCollection nvcSummaryCategoryPostBackData = pageSummaryCtrlHandler.PostBackData;
				if (nvcSummaryCategoryPostBackData != null)
				{
					//only get the post back value if the drop down control matches
					sAssetTypeGuid = nvcSummaryCategoryPostBackData[sPostbackElementId];
				}
				// An absent or empty posted value falls back to the default asset type. When the
				// page does not implement the handler interface, AssetTypeGuid keeps its earlier
				// value, which is Guid.Empty unless a caller set it.
				AssetTypeGuid = String.IsNullOrEmpty(sAssetTypeGuid) ? AssetConstants.constAssetTypeGuid : new Guid(sAssetTypeGuid) ;
			}
			string sOnChange = String.Format("SummaryCtrlDropDown_OnChange('{0}', '{1}');", sPostbackElementId, pageHiddenControlId);
			m_ddlAssetType.Attributes.Add("onchange", sOnChange);
			// Adds a startup script tag that loads the helper script, keyed by this control's type
			// and a fixed name.
			if (!Page.ClientScript.IsClientScriptBlockRegistered(this.GetType(), "GeneralHierarcyCostsSummaryCtrl_EventHandler"))
			{
				Page.ClientScript.RegisterStartupScript(this.GetType(), "GeneralHierarcyCostsSummaryCtrl_EventHandler", "<script src='/Brareza/AssetContractCommon/Include/DataClassValidationHelpers.js' type='text/javascript'></script>");
			}
			
			tdAssetTypes.Controls.Add( m_ddlAssetType );

			// Any exception from loading the types, selecting the value or building the roll-up is
			// logged, and the control still marks its children as created.
			try
			{
				// Get the asset type data only on first load of the page.
				if ( Page.IsPostBack == false )
				{
					// Items are loaded only on the first request; on post-back the drop-down keeps
					// its earlier items.
					TypedRecordset<ResourceTypeRow> typedRecordSet = DataAccessLayer<SummaryDAL>.Instance.spCMDB_GetResourceTypesByBaseType(AssetConstants.constAssetTypeGuid, System.Globalization.CultureInfo.CurrentUICulture.Name);
					foreach (ResourceTypeRow resourceTypeRowItem in typedRecordSet)
						m_ddlAssetType.Items.Add( new ListItem(resourceTypeRowItem.ResourceTypeName, resourceTypeRowItem.ResourceTypeGuid.ToString() ));
				}
				// Selecting the stored type before building the roll-up lets GetAssetListAnchor
				// put the same value into the "Type" query parameter.
				m_ddlAssetType.SelectedValue = AssetTypeGuid.ToString();
				createRollUpCost(AssetTypeGuid);
				
			}
			catch( Exception ex)
			{
				EventLog.ReportException("An unexpected exception has occurred, Exception: "+ ex.Message, ex);			
			}
			
			ChildControlsCreated = true;
		}

		/// <summary>
		/// Parses the selected value and does nothing for Guid.Empty. If no item carries that
		/// value, the default asset type is used before the roll-up table is rebuilt.
		/// </summary>
		private void m_ddlAssetType_SelectedIndexChanged(object sender, EventArgs args)
		{
			Guid guidX = new Guid(this.m_ddlAssetType.SelectedItem.Value);
			if (guidX != Guid.Empty)
			{
				ListItem anItem = this.m_ddlAssetType.Items.FindByValue(guidX.ToString());
				if (anItem == null)
					guidX = AssetConstants.constAssetTypeGuid;
				createRollUpCost(guidX);
			}
		}

		#endregion

		#region Private methods
		/// <summary>
		/// Appends a second table after the header table and fills it from spAssetRolledUpCosts. If
		/// the call fails and the asset product is missing, a grey "no asset cost" label and a line
		/// break are added; if the product is installed, the error is logged. In both cases the
		/// method returns with the table left empty.
		/// </summary>
		private void createRollUpCost(Guid assetTypeGuid)
		{
			// Create table
			HtmlTable tblOuter = new HtmlTable();
			this.Controls.Add(tblOuter);

			// Loc/CC label is rolled up costs
			bool hasAssetInstalled = GeneralUtilities.IsProductInstalled(AssetConstants.AssetProductGuid);

			SqlDataReader reader = null;
			string noAssetCost = ResMgr.GetString("txtstr_no_asset_cost");
			try
			{
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand cmd = (SqlCommand)context.CreateCommand();
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "spAssetRolledUpCosts";
					cmd.Parameters.AddWithValue("@rootResourceGuid", ResourceGuid);
					// @calcType is 1 for a cost center and 0 for a location;
					// @assetResourceTypeGuid is sent only for a non-empty type, so Guid.Empty asks
					// for no type filter.
					if ( string.Compare(m_name, "CostCenter", true) == 0)
						cmd.Parameters.AddWithValue("@calcType", 1);
					else
						cmd.Parameters.AddWithValue("@calcType", 0);
					if (assetTypeGuid != Guid.Empty)
					{
						cmd.Parameters.AddWithValue("@assetResourceTypeGuid", assetTypeGuid);
					} // if
					try
					{
						reader = cmd.ExecuteReader();
					}
					catch( Exception e)
					{
						//when Financials is not installed, we do not want this to cause an exception on the client side
						if (!hasAssetInstalled)
						{
							//if i don't do this don't even show the error message ignore it
							Label financialsMsg = new Label();
							financialsMsg.Text = noAssetCost;
							financialsMsg.Width = new Unit("90%");
							financialsMsg.ForeColor = Color.DimGray;
							this.Controls.Add(financialsMsg);

							//add line break to trick formatting logic to correctly format rest 
							LiteralControl br = new LiteralControl();
							br.Text = "<br>";
							this.Controls.Add(br);
						}
						else
						{
							// log the errors
							EventLog.ReportError("An unexpected exception has occurred , Exception: "+ e.Message + ")", "GeneralHierarcyCostsSummaryCtrl::createRollUpCost");
						}

						//we are done		
						return;
					}
					
					TableHeadings(tblOuter);
					
					int nSumOfCountCostItems = 0;
					double dblTotalCost = 0;
					if ( reader != null )
					{
						if ( reader.HasRows == true)
						{
							// Columns by position: 0 resource guid, 1 name, 2 tree level, 3 item
							// count, 4 the count used for totals, 5 the row's cost and 6 the
							// summed cost used for totals.
							while( reader.Read() )
							{
								Guid gdResourceGuid = reader.GetGuid(0);
								string sName = reader.GetString(1);
								int nLevel = reader.GetInt32(2);
								int nCountCostItems = reader.GetInt32(3);
								int level = reader.GetInt32(4);
								double dCost = reader.GetDouble(5);
								double dSummedCosts = reader.GetDouble(6);
															
								// Update totals  
								if(nLevel==1)
								{
									nSumOfCountCostItems = level;
									dblTotalCost = dSummedCosts;
								}
								
								// The row's own cost, column 5, fills the parameter named
								// dSummedCosts.
								InsertTableRow(tblOuter, gdResourceGuid, sName, nCountCostItems, dCost, nLevel, hasAssetInstalled);							
							}
						}
						reader.Close();
					}
					
					InsertTableTotals( tblOuter, nSumOfCountCostItems, dblTotalCost);
				}
			}
			catch( Exception e)
			{
				// log the errors
				EventLog.ReportError("An unexpected exception has occurred , Exception: "+ e.Message + ")", "GeneralHierarcyCostsSummaryCtrl::createRollUpCost");
			}
			finally
			{
				// Closes the reader if an exception left it open; the normal path already closed
				// it after the loop.
				if (reader != null && !reader.IsClosed)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Writes the bold header row. The name heading uses the key "txtstr_" plus the lower-cased
		/// m_name, for example "txtstr_costcenter", and the cost heading is added under the same
		/// installed-product check as the row and totals cells, so the columns line up.
		/// </summary>
		private void TableHeadings( HtmlTable tblTable )
		{		
			// Create header row
			HtmlTableRow rowHeader = new HtmlTableRow();
			rowHeader.Style.Add("font-weight", "bold");
			tblTable.Rows.Add( rowHeader );

			HtmlTableCell tdBlank = new HtmlTableCell();
			tdBlank.Width = "1%";
			rowHeader.Cells.Add( tdBlank );

			HtmlTableCell tdResourceName = new HtmlTableCell();
			rowHeader.Cells.Add( tdResourceName );
			tdResourceName.Width = "35%";
			tdResourceName.InnerText = ResMgr.GetString( "txtstr_"+m_name.ToLower() );

			HtmlTableCell tdCountCostItems = new HtmlTableCell();
			tdCountCostItems.InnerText = ResMgr.GetString( "txtstr_countassignedassets" );
			rowHeader.Cells.Add( tdCountCostItems );

			tdBlank = new HtmlTableCell();
			tdBlank.Width = "1%";
			rowHeader.Cells.Add( tdBlank );

			if (GeneralUtilities.IsProductInstalled(AssetConstants.AssetProductGuid))
			{
				HtmlTableCell tdSummedCosts = new HtmlTableCell();
				tdSummedCosts.InnerText = ResMgr.GetString( "txtstr_summedcosts" );
				rowHeader.Cells.Add( tdSummedCosts );
			}
		}

		/// <summary>
		/// Adds one hierarchy row, indenting the name with two non-breaking spaces per level above
		/// 1, so level 3 gets four. The HTML-encoded name links to the edit page, and the count
		/// cell comes from GetAssetListAnchor.
		/// </summary>
		private void InsertTableRow( HtmlTable tblTable, Guid resourceGuid, string resourceName, int nCountCostItems, double dSummedCosts, int nLevel, bool hasAssetInstalled )
		{
			string editcreateUrl = GeneralConstants.constUrlEditCreateResourcePage;
			HtmlTableRow rowHeader = new HtmlTableRow();
			tblTable.Rows.Add( rowHeader );

			HtmlTableCell tdEmpty = new HtmlTableCell();
			tdEmpty.Width = "1%";
			rowHeader.Cells.Add(tdEmpty);
						
			string resourceURL = String.Format("<a href='{0}?itemguid={1}' target='_DataEdit'>{2}</a>", editcreateUrl,
				resourceGuid, Page.Server.HtmlEncode(resourceName) );

			HtmlTableCell tdResourceName = new HtmlTableCell();
			for( int i = 1; i < nLevel; i++ )
				tdResourceName.InnerHtml += "&nbsp;&nbsp;";
			tdResourceName.InnerHtml += resourceURL;
			
			rowHeader.Cells.Add( tdResourceName );

			HtmlTableCell tdCostItems = new HtmlTableCell();
			tdCostItems.Style[HtmlTextWriterStyle.TextAlign] = "right";
			
			tdCostItems.InnerHtml = GetAssetListAnchor(resourceGuid, nCountCostItems);
			
			rowHeader.Cells.Add( tdCostItems );

			// Create empty table cell
			tdEmpty = new HtmlTableCell();
			tdEmpty.Width = "1%";
			rowHeader.Cells.Add(tdEmpty);

			if (GeneralUtilities.IsProductInstalled(AssetConstants.AssetProductGuid))
			{
				HtmlTableCell tdOutCost = new HtmlTableCell();
				tdOutCost.Style[HtmlTextWriterStyle.TextAlign] = "right";
				// "f2" gives two decimals in the current culture, so 1234.5 shows as 1234.50.
				tdOutCost.InnerText = dSummedCosts.ToString("f2");
				rowHeader.Cells.Add( tdOutCost );
			}
		}

		/// <summary>
		/// Turns the count into a link to the asset list page carrying the report, relationship and
		/// query-field guids for the current m_name, the resource guid twice and the drop-down's
		/// selected type. Any m_name not matched by a case returns the bare count with no link.
		/// </summary>
		private string GetAssetListAnchor(Guid resourceGuid, int nCountCostItems)
		{
			string reportGuid, queryFieldGuid;
			string relationshipValue;
			switch(m_name)
			{
				case "Department": 
					reportGuid = "5151CC60-B2A5-4c52-8FE1-89975A846F2E";//AssetDepartmentListReport
					relationshipValue = "";
					queryFieldGuid = "1466e770-4413-4517-a89d-6599b8a7f144";
					break;
				case "Location":
					reportGuid = "47FAAB39-CA51-429d-AAE6-3AC0AD7C1B72";//AssetLocationListReport
					relationshipValue = "03E525D8-43B1-4AE3-8592-9A9E5AE9C8C0";
					queryFieldGuid = "05DE450F-39EA-4AAE-8C5F-77817889C27C";
					break;
				case "CostCenter":
					reportGuid = "F664978C-1133-40bf-8C9A-AE41BCFA7DB6";//AssetCostCenterListReport
					relationshipValue = "03E525D8-43B1-4AE3-8592-9A9E5AE9C8C0";
					queryFieldGuid = "9BC22D17-C0CF-45D5-9A8F-D62BBAFD955D";
					break;
				default:
					return nCountCostItems.ToString();
			}
			return string.Format("<a target=\"_AssetList\" href=\"{0}\">{1}</a>", 
				BASE_ASSET_URL + "?reportGuid=" + reportGuid + 
				"&" + m_name + "=" + resourceGuid + 
				"&resourceType=" + relationshipValue + 
				"&baseResourceTypeGuid=B9EE0AB2-AE0E-4867-BF4C-41D4A382163B&" + queryFieldGuid + "=" + resourceGuid +
				"&Type=" + this.m_ddlAssetType.SelectedValue, 
				nCountCostItems); 
		}

		/// <summary>
		/// Adds the bold totals row with the same cell layout as TableHeadings, using the level-1
		/// values gathered in createRollUpCost.
		/// </summary>
		private void InsertTableTotals( HtmlTable tblTable, int nCountCostItems, double dSummedCosts )
		{
			HtmlTableRow htrTotal = new HtmlTableRow();
			htrTotal.Style.Add("font-weight", "bold");
			tblTable.Rows.Add( htrTotal );

			HtmlTableCell tdBlank = new HtmlTableCell();
			tdBlank.Width = "1%";
			htrTotal.Cells.Add(tdBlank);

			HtmlTableCell tdTotalText = new HtmlTableCell();
			tdTotalText.InnerText = ResMgr.GetString( "txtstr_totals" );
			htrTotal.Cells.Add( tdTotalText );

			HtmlTableCell tdTotalCostItems = new HtmlTableCell();
			tdTotalCostItems.Style[HtmlTextWriterStyle.TextAlign] = "right";
			tdTotalCostItems.InnerText = nCountCostItems.ToString();
			htrTotal.Cells.Add( tdTotalCostItems );

			// Create empty table cell
			tdBlank = new HtmlTableCell();
			tdBlank.Width = "1%";
			htrTotal.Cells.Add(tdBlank);

			if (GeneralUtilities.IsProductInstalled(AssetConstants.AssetProductGuid))
			{
				HtmlTableCell tdTotalCost = new HtmlTableCell();
				tdTotalCost.Style[HtmlTextWriterStyle.TextAlign] = "right";
				tdTotalCost.InnerText = dSummedCosts.ToString("f2");
				htrTotal.Cells.Add( tdTotalCost );
			}
		}
		#endregion
	}
}
