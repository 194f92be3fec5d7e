/*
 * A web control that summarises the assets assigned to one resource, showing each asset's number
 * of cost items and summed cost. CreateChildControls first builds a banner with a link to a full
 * report filtered by ResourceGuid, then loads rows from a stored procedure. With no rows it shows
 * a localized message. Otherwise it adds a heading row, one row per asset through InsertTableRow,
 * and a bold totals row whose sums are gathered in the same loop. Visible text comes from the
 * nested resource manager, and a failure while loading or rendering is logged while any controls
 * already added stay in place.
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

    using Brareza.Common;
    using Brareza.AssetContractCommon.Controls;
    using Brareza.AssetContractCommon.Summary.DataAccessLayer;
    using Brareza.NS.DataAccessLayer;
    using Brareza.NS.Logging;
    using Brareza.NS.Security;
    using Brareza.NS;
    using Brareza.NS.Utilities;
    using Brareza.NS.ItemManagement;

    
    /// <summary>
	/// Summary description for AssignedAssetCostSummary.
	/// </summary>
    [Guid("4e5dde3d-160e-4339-a738-0bb3ec58c3be")]
	public class AssignedAssetCostSummary : Control, INamingContainer, Brareza.AssetContractCommon.Summary.IResourceSummaryCtrl
	{
        /// <summary>
        /// CreateChildControls uses this value both in the report link's query string and as the
        /// stored procedure argument.
        /// </summary>
        private Guid m_resGuid;
        public Guid ResourceGuid
        {
            get
            {
                return m_resGuid;
            }
            set
            {
                m_resGuid = value;
            }
        }

        /// <summary>
        /// Created together with the control, so each instance has its own string lookup.
        /// </summary>
        protected AssignedAssetCostSummaryStrings resMgr = new AssignedAssetCostSummaryStrings();
        
        /// <summary>
        /// Each property fetches its key from the resources on every access; nothing is cached.
        /// </summary>
        protected class AssignedAssetCostSummaryStrings : BrarezaResourceManager
        {
			public string ASSIGNED_ASSET { get { return GetString( "assigned_asset" ); } }
			public string CLICK_FULL_REPORT { get { return GetString( "click_full_report" ); } }
			public string FULL_REPORT { get { return GetString( "full_report" ); } }
            public string NO_ASSETS_ASSIGNED { get { return GetString( "no_assets_assigned" ); } }
            public string ASSET_TYPE { get { return GetString( "asset_type" ); } }
            public string ASSET_NAME { get { return GetString( "asset_name" ); } }
            public string ASSET_TAG { get { return GetString( "asset_tag" ); } }
            public string SERIAL_NUMBER { get { return GetString( "serial_number" ); } }
            public string SUMMED_COSTS { get { return GetString( "summed_costs" ); } }
            public string NUM_COST_ITEMS { get { return GetString( "num_cost_items" ); } }
            public string TOTALS { get { return GetString( "totals" ); } }

            /// <summary>
            /// Passing the control's type makes the keys resolve against AssignedAssetCostSummary's
            /// resources.
            /// </summary>
            public AssignedAssetCostSummaryStrings()
                : base(typeof(AssignedAssetCostSummary))
            {}
        }
        #region Child Controls

        protected override void CreateChildControls()
        {
            // Clearing first keeps a repeated call from adding a second copy of the control tree.
            Controls.Clear();
            base.CreateChildControls ();

            // create the table which will hold the three outer-most rows
            System.Web.UI.HtmlControls.HtmlTable outerTable = new HtmlTable();
            Controls.Add(outerTable);
            outerTable.Width = "100%";

            // "View asset details in full report" row
            System.Web.UI.HtmlControls.HtmlTableRow outerDetailsRow = new HtmlTableRow();
            outerTable.Rows.Add(outerDetailsRow);

            System.Web.UI.HtmlControls.HtmlTableCell outerDetailsCell = new HtmlTableCell ();
            outerDetailsRow.Cells.Add(outerDetailsCell);
            outerDetailsCell.Attributes.Add ("class", "rmGroupBanner");

            //Generate the report tag for the "Full Report" link
            Brareza.AssetContractCommon.Controls.ReportLinkCtrl rl = new ReportLinkCtrl();
            // Asks the link control for the URL of the report with this fixed guid and appends the
            // resource guid as a _Guid query parameter.
            string strFullReportUrl = rl.GetReportLink(new Guid("{355720ba-a540-4af4-97fd-930182d74891}"), false, "&_Guid=" + m_resGuid.ToString());

            // Note: Browsers seem to treat single and double quotes the same, as long as they match.
            // So Firefox won't handle the ToolTip properly if there are single quotes in it.  Though
            // IE, Netscape, and Opera all handle it properly.

            string asstAssigned = HttpUtility.HtmlEncode(resMgr.ASSIGNED_ASSET);
            string clickToolTip = HttpUtility.HtmlEncode(resMgr.CLICK_FULL_REPORT);
            string full = HttpUtility.HtmlEncode(resMgr.FULL_REPORT);
            // The link opens in a window named _new, with the encoded tooltip text in its ToolTip
            // attribute.
            string strFullReportLink = string.Format ("<span>{0}</span>&nbsp&nbsp<a href='{1}' ToolTip='{2}' style='font-size:smaller' target='_new'>{3}</a>", asstAssigned, strFullReportUrl, clickToolTip, full);

            outerDetailsCell.InnerHtml = strFullReportLink;

            // The empty-result branch adds this same instance again, which re-parents it and moves
            // the single line break below the label rather than creating a second one.
            LiteralControl lc = new LiteralControl ();
            lc.Text = "<br>";
            Controls.Add (lc);

            try
            {
                // Get list of rows that match our resource guid
                Brareza.Database.DataAccessLayer.TypedRecordset<Brareza.AssetContractCommon.Summary.DataAccessLayer.AssignedAssetCostRow> atbl = SummaryDAL.Instance.spCMDB_AssignedAssetCostSummary(m_resGuid);

                // An empty result shows the localized message in dim gray at 90% width instead of
                // a table.
                if (atbl.Count == 0)
                {
                    // Print a message saying there are no records
                    Label label1 = new Label();
                    string strNoAssets = resMgr.NO_ASSETS_ASSIGNED;

                    label1.Text = strNoAssets;
                    label1.Width = new Unit("90%");
                    label1.ForeColor = Color.DimGray;

                    Controls.Add(label1);
                    Controls.Add(lc);
                }
                else
                {
                    HtmlTable tblTable = new HtmlTable();
                    tblTable.Width = "100%";
                    Controls.Add(tblTable);

                    // Create headings for the table
                    TableHeadings(tblTable);

                    // Totals are summed in the same pass that renders the rows: rows with counts 2
                    // and 3 and costs 10.5 and 4 give totals of 5 and 14.5.
                    int numTotalCount = 0;
                    double dblTotalCost = 0;

                    //Go though each row and insert it into the table
                    foreach (Brareza.AssetContractCommon.Summary.DataAccessLayer.AssignedAssetCostRow row in atbl)
                    {
                        // Arguments follow InsertTableRow's parameter order, so SystemNumber fills
                        // the asset tag column and the resource type appears as its guid string.
                        InsertTableRow(
                            tblTable,
                            row.ResourceTypeGuid.ToString(),
                            row.Name,
                            row._Guid,
                            row.NumOfCount,
                            row.Cost,
                            row.SystemNumber,
                            row.SerialNumber
                            );

                        numTotalCount += row.NumOfCount;
                        // Costs are summed as double, so the total can carry binary rounding in
                        // its trailing digits.
                        dblTotalCost += row.Cost;
                    }

                    //Insert Totals row
                    InsertTableTotals(tblTable, numTotalCount, dblTotalCost);
                }
            }
            catch (Exception exc)
            {
                // Only exc.Message is logged, and the stack trace is dropped.
                EventLog.ReportError(@"An unexpected exception has occurred , Exception: " + exc.Message + ")", "CountAssignedContracts");
            }

            // Setting this flag stops EnsureChildControls from building the tree a second time in
            // the same request.
            ChildControlsCreated = true;
        }

        /// <summary>
        /// The heading cells must follow the column order used by InsertTableRow and
        /// InsertTableTotals: spacer, name, type, tag, serial, count, cost.
        /// </summary>
        private void TableHeadings(HtmlTable tblTable)
        {
            HtmlTableRow tblRow = new HtmlTableRow();
            tblRow.Style.Add("font-weight", "bold");
            tblTable.Rows.Add(tblRow);

            // A narrow empty spacer column at 1% width, matched by the first cell of every data
            // and totals row.
            HtmlTableCell tblCell = new HtmlTableCell();
            tblCell.Width = "1%";
            tblRow.Cells.Add(tblCell);

            // Asset Name
            tblCell = new HtmlTableCell();
            tblRow.Cells.Add(tblCell);
            tblCell.Width = "20%";
            tblCell.InnerText = resMgr.ASSET_NAME;

            // Asset Type
            tblCell = new HtmlTableCell();
            tblCell.InnerText = resMgr.ASSET_TYPE;
            tblRow.Cells.Add(tblCell);

            // Asset Tag
            tblCell = new HtmlTableCell();
            tblCell.InnerText = resMgr.ASSET_TAG;
            tblRow.Cells.Add(tblCell);

            // Serial Number
            tblCell = new HtmlTableCell();
            tblCell.InnerText = resMgr.SERIAL_NUMBER;
            tblRow.Cells.Add(tblCell);

            // Number of Cost Items
            tblCell = new HtmlTableCell();
            tblCell.InnerText = resMgr.NUM_COST_ITEMS;
            tblRow.Cells.Add(tblCell);

            // Summed Costs
            tblCell = new HtmlTableCell();
            tblCell.InnerText = resMgr.SUMMED_COSTS;
            tblRow.Cells.Add(tblCell);
        }

        /// <summary>
        /// Every value except the name goes in through InnerText, which encodes it. The name is
        /// encoded by hand because it sits inside an anchor set through InnerHtml.
        /// </summary>
        private void InsertTableRow(HtmlTable tblTable, string strResourceType, string strAssetName, Guid resGuid, int count, double cost, string strAssetTag, string strSerialNum)
        {
            HtmlTableRow tblRow = new HtmlTableRow();
            tblTable.Rows.Add(tblRow);

            HtmlTableCell tblCell = new HtmlTableCell();
            tblCell.Width = "1%";
            tblRow.Cells.Add(tblCell);

            //Insert a href asset name into a table
            string strEditUrl = Brareza.AssetContractCommon.GeneralConstants.constUrlEditCreateResourcePage;
            // The link opens the edit page for the asset's guid in a window named _DataEdit, in
            // the form page?itemguid=guid.
            string strHREF = string.Format("<a href='{0}?itemguid={1}' target='_DataEdit'>{2}</a>", strEditUrl, resGuid.ToString(), HttpUtility.HtmlEncode(strAssetName));

            tblCell = new HtmlTableCell();
            tblCell.InnerHtml = strHREF;
            tblRow.Cells.Add(tblCell);

            //Insert Resource Type
            tblCell = new HtmlTableCell();
            tblCell.InnerText = strResourceType;
            tblRow.Cells.Add(tblCell);

            //Insert Asset Tag
            tblCell = new HtmlTableCell();
            tblCell.InnerText = strAssetTag;
            tblRow.Cells.Add(tblCell);

            //Insert Serial Number
            tblCell = new HtmlTableCell();
            tblCell.InnerText = strSerialNum;
            tblRow.Cells.Add(tblCell);

            //Insert count into a table
            tblCell = new HtmlTableCell();
            tblCell.InnerText= count.ToString();
            tblRow.Cells.Add(tblCell);

            //Insert cost into a table
            tblCell = new HtmlTableCell();
            // ToString uses the current culture with no fixed decimal places, so 12.5 shows as
            // 12.5 and is never padded to 12.50.
            tblCell.InnerText = cost.ToString();
            tblRow.Cells.Add(tblCell);
        }

        /// <summary>
        /// After the spacer and label, three empty cells fill the type, tag and serial columns, so
        /// the totals line up under the count and cost headings.
        /// </summary>
        private void InsertTableTotals(HtmlTable tblTable, int totalCount, double totalCost)
        {
            HtmlTableRow tblRow = new HtmlTableRow();
            tblRow.Style.Add("font-weight", "bold");
            tblTable.Rows.Add(tblRow);

            HtmlTableCell tblCell = new HtmlTableCell();
            tblCell.Width = "1%";
            tblRow.Cells.Add(tblCell);

            tblCell = new HtmlTableCell();
            tblCell.InnerText = resMgr.TOTALS;
            tblRow.Cells.Add(tblCell);

            tblCell = new HtmlTableCell();
            tblCell.InnerText = "";
            tblRow.Cells.Add(tblCell);

            tblCell = new HtmlTableCell();
            tblCell.InnerText = "";
            tblRow.Cells.Add(tblCell);

            tblCell = new HtmlTableCell();
            tblCell.InnerText = "";
            tblRow.Cells.Add(tblCell);

            //Insert count into a table
            tblCell = new HtmlTableCell();
            tblCell.InnerText = totalCount.ToString();
            tblRow.Cells.Add(tblCell);

            //Insert cost into a table
            tblCell = new HtmlTableCell();
            tblCell.InnerText = totalCost.ToString();
            tblRow.Cells.Add(tblCell);
        }
        #endregion

    }
}
