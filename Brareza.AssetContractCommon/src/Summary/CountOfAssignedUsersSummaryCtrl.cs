/*
 * ASP.NET server controls that render an "assigned users" summary panel for the resource held in
 * ResourceGuid. The abstract base builds the shared frame: a banner table with the subclass title,
 * a line break, whatever the subclass's GenerateSummaryDetails adds, and a closing break. The
 * department variant reads a rolled-up recordset from the summary data layer with ResourceGuid. It
 * renders a heading row, one indented row per returned department and a totals row, and links
 * non-zero counts to reports. It adds a cost column only when the asset product is installed. The
 * company variant shows a single report link with the user count, or a plain zero.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.Database;
using Brareza.AssetContractCommon.Summary.DataAccessLayer;
using Brareza.NS;
using Brareza.AssetContractCommon.ResourceTypeDefinition.Asset;
using Brareza.NS.Logging;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General;
using Brareza.NS.DataAccessLayer;
using Brareza.AssetContractCommon.Utilities;
using Brareza.AssetContractCommon.Controls;
using Brareza.NS.Utilities;
using System.Resources;


namespace Brareza.AssetContractCommon.Summary
{
    /// <summary>
    /// Uses the template-method pattern: CreateChildControls fixes the layout and calls
    /// GenerateSummaryDetails for the subclass-specific body, and each subclass supplies its title
    /// through ControlTitle.
    /// </summary>
    public abstract class CountOfAssignedUsersSummaryCtrl : Control, INamingContainer, IResourceSummaryCtrl
    {

        #region Member Variables
        /// <summary>
        /// The manager is keyed to the base type, so every subclass resolves its strings (titles,
        /// headings, link texts) from the same resource set.
        /// </summary>
        protected BrarezaResourceManager m_ResMgr = new BrarezaResourceManager(typeof(CountOfAssignedUsersSummaryCtrl));

        /// <summary>
        /// Stays Guid.Empty until the host sets ResourceGuid, and both subclasses query with this
        /// value, so it must be set before child controls are built.
        /// </summary>
        private Guid m_ResGuid;
        #endregion
        #region Accessors
        public abstract string ControlTitle { get; }
        public Guid ResourceGuid
        {
            get { return m_ResGuid; }
            set { m_ResGuid = value; }
        }
        #endregion

        #region CreateChildControls
        /// <summary>
        /// Clearing first means a rebuild does not duplicate controls. The banner table is added
        /// before the subclass body, so the title always renders above the details.
        /// </summary>
        protected override void CreateChildControls()
        {
            Controls.Clear();
            base.CreateChildControls();
            System.Web.UI.HtmlControls.HtmlTable TableContent = new System.Web.UI.HtmlControls.HtmlTable();

            this.Controls.Add(TableContent);
            TableContent.Width = "100%";

            System.Web.UI.HtmlControls.HtmlTableRow oRow = new System.Web.UI.HtmlControls.HtmlTableRow();
            TableContent.Rows.Add(oRow);

            System.Web.UI.HtmlControls.HtmlTableCell oCell = new System.Web.UI.HtmlControls.HtmlTableCell();
            oRow.Cells.Add(oCell);
            oCell.Attributes.Add("class", "rmGroupBanner");
            // ControlTitle goes into the span as raw HTML, so markup in the localized title is
            // rendered rather than shown as text.
            oCell.InnerHtml = string.Format("<span>{0}</span>", ControlTitle);

            LiteralControl oLine = new LiteralControl();
            oLine.Text = "<br>";
            Controls.Add(oLine);

            // Whatever the subclass appends to Controls lands between the two line breaks.
            GenerateSummaryDetails();

            oLine = new LiteralControl();
            oLine.Text = "<br>";
            Controls.Add(oLine);

            // Marks the tree as built so a later EnsureChildControls does not call this method
            // again and rebuild the panel.
            ChildControlsCreated = true;
        } //CreateChildControls
        #endregion

        /// <summary>
        /// Implementations add their output directly to this control's Controls collection.
        /// </summary>
        protected abstract void GenerateSummaryDetails();

    }

    /// <summary>
    /// Shows per-department user counts, asset counts and, if the asset product is installed, asset
    /// costs in a hierarchy, with a totals row taken from the top-level row.
    /// </summary>
    public class DepartmentCountOfAssignedUsersSummaryCtrl : CountOfAssignedUsersSummaryCtrl
    {
        #region Member Variables
        /// <summary>
        /// Report GUID passed to ReportLinkCtrl for the asset-count links, with a Dept parameter
        /// set to the row's resource GUID.
        /// </summary>
        readonly Guid ASSETS_BY_OWNERS_DEPT_GUID = new Guid("349a491c-192b-4b7f-ba07-35c21fd01353");
        #endregion
        #region Accessors
        public override string ControlTitle
        {
            get { return m_ResMgr.GetString("txt_DepartmentSummaryTitle"); }
        }
        #endregion


        #region GenerateSummaryDetails
        /// <summary>
        /// The empty table is added to Controls before the query runs. If the fetch fails, the
        /// panel therefore still contains a table, just with no rows.
        /// </summary>
        protected override void GenerateSummaryDetails()
        {
            System.Web.UI.HtmlControls.HtmlTable TableContent = new System.Web.UI.HtmlControls.HtmlTable();

            this.Controls.Add(TableContent);
            try
            {
                // Get Rolledup results from the database
                Brareza.Database.DataAccessLayer.TypedRecordset<DepartmentAssignedUsersSummaryRow> rs = null;

                try
                {
                    // A failure here is logged and the method returns early. The outer catch is
                    // not reached, so the page renders without heading or totals rows.
                    rs = DataAccessLayer<SummaryDAL>.Instance.spDepartmentAssetRolledUpCosts(this.ResourceGuid);
                }
                catch (System.Exception ex) //ignore this exception. Database table might not be existed yet.
                {
                    EventLog.ReportException("Exception thrown when getting user count - ignoring.", ex);
                    return;
                }

                int nTotalUserCount = 0;
                int nTotalAssetCount = 0;
                double dSummedCost = 0.0;

                // Headings are added even when the recordset is empty, in which case the output is
                // the heading row plus a totals row of zeros.
                TableHeadings(TableContent);
                if (rs.Count > 0)
                {
                    // Rows are rendered in the order the recordset returns them. Each row's Level
                    // drives its indentation in InsertTableRow.
                    foreach (DepartmentAssignedUsersSummaryRow row in rs)
                    {
                        // Totals come from the Level 1 row's rollup columns rather than from
                        // summing rows. If several rows have Level 1, the last one wins; if none
                        // does, the totals stay 0, 0 and 0.0.
                        if (row.Level == 1)
                        {
                            nTotalUserCount = row.UserRollupCount;
                            nTotalAssetCount = row.AssetRollupCount;
                            dSummedCost = row.AssetRollupCost;
                        }

                        // Create a table row for each resource and insert into the table heading list
                        InsertTableRow(TableContent, row.Guid, row.Name, row.UserCount, row.AssetCount, row.AssetDirectCost, row.Level);
                    }
                }

                // Create a table row for each resource and insert into the table heading list
                InsertTableTotals(TableContent, nTotalUserCount, nTotalAssetCount, dSummedCost);
            }
            catch (System.Exception ex)
            {
                // Any error outside the data fetch (rendering, links, resource lookups) is logged
                // with its message and rethrown to the page.
                EventLog.ReportError("An exception has occurred while generating Department's assigned users rollup costs. " + ex.Message);
                throw;
            }
        }//GenerateSummaryDetails
        #endregion

        #region TableHeadings
        /// <summary>
        /// Column layout is a 1% spacer, the department name at 40%, the user count, a spacer, the
        /// asset count, a spacer and the optional cost. InsertTableRow and InsertTableTotals build
        /// the same sequence, so the columns line up.
        /// </summary>
        private void TableHeadings(System.Web.UI.HtmlControls.HtmlTable tblTable)
        {
            HtmlTableRow oRow = new HtmlTableRow();
            oRow.Style.Add("font-weight", "bold");
            tblTable.Rows.Add(oRow);

            HtmlTableCell oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oRow.Cells.Add(oCell);
            oCell.Width = "40%";
            oCell.InnerText = m_ResMgr.GetString("txt_Department");

            oCell = new HtmlTableCell();
            oCell.InnerText = m_ResMgr.GetString("txt_Count_Of_Assigned_User");
            oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.InnerText = m_ResMgr.GetString("txt_Count_Of_Assigned_Asset");
            oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            // The product check is repeated in InsertTableRow and InsertTableTotals, so the cost
            // column appears in every row or in none.
            if (GeneralUtilities.IsProductInstalled(AssetConstants.AssetProductGuid))
            {
                // if so add the costs header cell
                oCell = new HtmlTableCell();

                oCell.InnerText = m_ResMgr.GetString("txt_Summed_Asset_Cost");
                oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
                oRow.Cells.Add(oCell);
            }
        }//TableHeadings
        #endregion

        #region InsertTableRow
        /// <summary>
        /// nCountCostItems is the row's user count, dSummedCosts its direct asset cost and nIndex
        /// its hierarchy level, which sets indentation.
        /// </summary>
        private void InsertTableRow(System.Web.UI.HtmlControls.HtmlTable tblTable, Guid resourceGuid, string resourceName, int nCountCostItems, int nCountAsset, double dSummedCosts, int nIndex)
        {
            HtmlTableRow oRow = new HtmlTableRow();
            tblTable.Rows.Add(oRow);

            HtmlTableCell oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            string URLPath = GeneralConstants.constUrlEditCreateResourcePage;

            // The name is HTML-encoded before being placed in the anchor, and the link opens the
            // edit page in the named window _DataEdit with the resource GUID as itemguid.
            string strDeptName = string.Format("<a href='{0}?itemguid={1}' target='_DataEdit'>{2}</a>", URLPath, resourceGuid, HttpUtility.HtmlEncode(resourceName));
            oCell = new HtmlTableCell();
            //make a space "_" on web page
            int i;
            // Adds two non-breaking spaces per level above 1. For example, level 1 gets none and
            // level 3 gets four spaces before the link.
            for (i = 1; i < nIndex; i++)
                oCell.InnerHtml += "&nbsp;&nbsp;";
            oCell.InnerHtml += strDeptName;
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
            // Only a positive count becomes a link to the users report; zero or below is shown as
            // the literal text 0.
            if (nCountCostItems > 0)
                oCell.Controls.Add(GetUserListAnchor(resourceGuid, nCountCostItems));
            else
            {
                Literal literalControl = new Literal();
                literalControl.Text = "0";
                oCell.Controls.Add(literalControl);
            }
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
            // The asset count links to the report for the row's department; zero or below is shown
            // as plain 0.
            if (nCountAsset > 0)
            {
                ReportLinkCtrl oLinkGen = new ReportLinkCtrl();
                oCell.Controls.Add(GeneralHelpers.GetNewAnchor(nCountAsset.ToString(), oLinkGen.GetReportLink(ASSETS_BY_OWNERS_DEPT_GUID, String.Format("&Parameters=Dept:[{0}]", resourceGuid))));
            }
            else
            {
                Literal literalControl = new Literal();
                literalControl.Text = "0";
                oCell.Controls.Add(literalControl);
            }
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            if (GeneralUtilities.IsProductInstalled(AssetConstants.AssetProductGuid))
            {
                oCell = new HtmlTableCell();
                oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
                // The cost is formatted with the default double ToString, so it follows the
                // current culture and carries no currency symbol or fixed decimals.
                oCell.InnerText = dSummedCosts.ToString();
                oRow.Cells.Add(oCell);
            }
        }//InsertTableRow
        /// <summary>
        /// Builds an anchor whose text is the user count and whose URL opens the all-users report
        /// filtered by the Department parameter set to the resource GUID.
        /// </summary>
        private Control GetUserListAnchor(Guid resourceGuid, int nCountCostItems)
        {
            ReportLinkCtrl oLinkGen = new ReportLinkCtrl();
            return GeneralHelpers.GetNewAnchor(nCountCostItems.ToString(), oLinkGen.GetReportLink(GeneralConstants.constAllUsersReportGuid, String.Format("&Parameters=Department:[{0}]", resourceGuid)));
        }
        #endregion

        #region InsertTableTotals
        /// <summary>
        /// Renders the bold totals row with the same column sequence as the heading and data rows;
        /// the values are the Level 1 rollups passed in by GenerateSummaryDetails.
        /// </summary>
        private void InsertTableTotals(System.Web.UI.HtmlControls.HtmlTable tblTable, int nCountCostItems, int totalAssetCount, double dSummedCosts)
        {
            HtmlTableRow oRow = new HtmlTableRow();
            oRow.Style.Add("font-weight", "bold");
            tblTable.Rows.Add(oRow);

            HtmlTableCell oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.InnerText = m_ResMgr.GetString("txt_Total");
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.InnerText = nCountCostItems.ToString();
            oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.InnerText = totalAssetCount.ToString();
            oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
            oRow.Cells.Add(oCell);

            oCell = new HtmlTableCell();
            oCell.Width = "1%";
            oRow.Cells.Add(oCell);

            if (GeneralUtilities.IsProductInstalled(AssetConstants.AssetProductGuid))
            {
                // if so add the costs cell
                oCell = new HtmlTableCell();
                oCell.Style[HtmlTextWriterStyle.TextAlign] = "right";
                oCell.InnerText = dSummedCosts.ToString();
                oRow.Cells.Add(oCell);
            }
        }//InsertTableTotals
        #endregion

    }

    /// <summary>
    /// Shows a single count of users assigned to the company, with no table.
    /// </summary>
    public class CompanyCountOfAssignedUsersSummaryCtrl : CountOfAssignedUsersSummaryCtrl
    {
        #region Accessors
        public override string ControlTitle
        {
            get { return m_ResMgr.GetString("txt_CompanySummaryTitle"); }
        }
        #endregion

        #region GenerateSummaryDetails
        protected override void GenerateSummaryDetails()
        {
            // The count comes from CompanyHelper for the current ResourceGuid.
            int nCount = CompanyHelper.CountAssignedUsers(ResourceGuid);

            if (nCount > 0)
            {
                HyperLink anchor = new HyperLink();
                ReportLinkCtrl oLinkGen = new ReportLinkCtrl();

                // The localized text must contain a {0} placeholder for the count; it is preceded
                // by three non-breaking spaces, and the link opens the all-users report filtered
                // by Company in a new window.
                anchor.Text = string.Format("&nbsp;&nbsp;&nbsp;{0}", String.Format(m_ResMgr.GetString("txt_CompanyAssignedUsersLink"), nCount));
                anchor.ToolTip = m_ResMgr.GetString("txt_CompanyAssignedUsersLinkTip");
                anchor.NavigateUrl = oLinkGen.GetReportLink(GeneralConstants.constAllUsersReportGuid, string.Format("&Parameters=Company:[{0}]", ResourceGuid));
                anchor.Target = "_blank";
                this.Controls.Add(anchor);
            }
            else
            {
                // When the count is zero or less, plain text 0 is shown instead of a link.
                Literal literalControl = new Literal();
                literalControl.Text = "0";
                this.Controls.Add(literalControl);
            }
        }//GenerateSummaryDetails
        #endregion

    }
}
