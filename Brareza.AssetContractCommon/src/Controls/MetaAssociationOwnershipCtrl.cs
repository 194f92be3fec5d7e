/*
 * Extends the association control with an ownership-percentage column per owner. On save the base
 * control stores the associations first; the grid is then checked: the percentages must form a
 * complete total, every owner must still exist, no owner may appear twice, and each percentage
 * must lie in 0 to 100. An auto-calculate toolbar button posts back and rescales the percentages
 * so they total 100, or splits 100 evenly when all are zero, then rebinds. OnPreRender registers
 * the client scripts and uses `calc`, so AddToolBarButtons must have run before it.
 */
using System;
using System.Resources;
using System.Data;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.Common;
using Brareza.Resource;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Utilities;
using System.Runtime.InteropServices;
namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// This Class is a subclass of the Associaiton Control with added functionality and usability. 
    /// Users owning resources could be defaulted with 0 Percentage. There is also a calculater that will round and correct the entries to 100% total automatically. 
    /// </summary>
    [Guid("31fc67cc-4281-46ca-bcbc-d4f38022e3c2")]
    public class MetaAssociationOwnershipCtrl : MetaAssociationControl, INamingContainer
    {
        protected readonly string OwnershipPercentageColumnName = "Ownership Percentage";
        /// <summary>
        /// Format template: {0} is the ClientID and {1} is CalcClientSideScript; doubled braces
        /// become literal braces, so the default yields a `_CalcClick` function whose body is
        /// `return true;;`.
        /// </summary>
        private string CalcJavascript = "\r\n            function {0}_CalcClick()\r\n\t\t    {{\t\t\r\n\t\t\t\t{1};\r\n\t\t\t}}\r\n        ";
        /// <summary>
        /// Default body of the client-side calc function; returning true lets the click go on to
        /// the postback.
        /// </summary>
        protected string CalcClientSideScript = "return true;";
        /// <summary>
        /// Format template with its own script tags: {0} is the ClientID and {1} is the SQL type of
        /// the percentage column, which is passed to ValidateCell on every cell change.
        /// </summary>
        protected string ValidateOwnershipPercentageScript = "\r\n\t\t\t\t\t<script src='/Brareza/AssetContractCommon/Include/DataClassValidationHelpers.js' type='text/javascript'></script>\r\n\t\t\t\t\t<script language=\"Javascript\">\t\t\t\t\t\t\r\n\t\t\t\t\t\tfunction {0}_Ownership_OnCellChanged(editCtrlId, nRow, nCol)\r\n\t\t\t\t\t\t{{\t\t\r\n\t\t\t\t\t\t\tValidateCell(editCtrlId, nRow, nCol, \"{1}\")\r\n\t\t\t\t\t\t}}\r\n\t\t\t\t\t</script>";
        private ToolbarButtonWithPostback calc;
        MetaAssociationOwnershipCtrlStrings m_resMgr = null;
        private MetaAssociationOwnershipCtrlStrings ResMgr
        {
            get
            {
                if (this.m_resMgr == null)
                {
                    this.m_resMgr = new MetaAssociationOwnershipCtrlStrings();
                }
                return this.m_resMgr;
            }
        }
        [Guid("f8d60fa2-45f3-41de-8b4e-19907d4705a2")]
        protected class MetaAssociationOwnershipCtrlStrings : BrarezaResourceManager
        {
            public MetaAssociationOwnershipCtrlStrings() :
                base(typeof(MetaAssociationOwnershipCtrl)) { }
            public string btnAutoCalculate
            {
                get { return GetString("btn_auto_calculate"); }
            }
            public string btnAutoCalculateToolTip
            {
                get { return GetString("btn_auto_calculate_ToolTip"); }
            }
            public string totPercentComplete
            {
                get { return GetString("tot_percent_complete"); }
            }
        }
        ///<summary>
        /// checks if all the owners have unique percentage defined (i.e. total of 100%) or not
        /// </summary>
        public override void saveAttribValues(DataTable dataTable)
        {
            base.saveAttribValues(dataTable);           

            // method to check if all the entered percentage add up to 100
            DataTable gridDT = GridControl.GridDataValues;
            if (!OwnershipHelper.IsOwnershipPercentageComplete(gridDT))
            {
                throw new Exception(ResMgr.totPercentComplete);
            }

            // Rows are read sorted by Owner, so any repeated owner lands next to its twin;
            // comparing each row with the previous one finds every duplicate.
            Guid previousResourceGuid = new Guid();
            foreach (DataRow gridDataRow in gridDT.Select("","Owner"))
            {
                Guid currentResourceGuid = new Guid(gridDataRow["Owner"].ToString());
                if (Item.GetItem(currentResourceGuid) == null)
                {
                    throw new Exception(String.Format(ResMgr.GetString("Owner_Removed"), ResourceDataClass.Name)); 
                }
                if (previousResourceGuid.Equals(currentResourceGuid))
                {
                    throw new Exception(ResourceDataClass.Name + ResMgr.GetString("Err_Msg_Validating_Same_Owners")); 
                }
                decimal percentage = Convert.ToDecimal(gridDataRow[OwnershipPercentageColumnName].ToString());
                // Both bounds are inclusive, so 0 and 100 are accepted.
                if (percentage < 0 || percentage > 100)
                {
                    throw new Exception(ResourceDataClass.Name + ResMgr.GetString("Err_Msg_Validating_Percentage")); 
                }
                previousResourceGuid = currentResourceGuid; 
            }
        }

        /// <summary>
        /// Adds "Auto Calculate" Button to the exisiting GridControl 
        /// </summary>
        protected override void AddToolBarButtons()
        {
            base.AddToolBarButtons();

            // The client script prepares the grid for postback and returns true, so the server
            // Click handler below runs with the edited values.
            calc = AddToolBarScriptButton("GridCtrl_BtnAutoCalculate",
                ResMgr.btnAutoCalculate, ResMgr.btnAutoCalculateToolTip,
                GridToolBarIconPath + "/calculate16.png",
                "_editableGridCtrl_PrepareAllForPostBack(); return true;");
            calc.RealEnablePostback = true;
            calc.Click += new EventHandler(m_oBtnAutoCalc_Click);
        }

        private void m_oBtnAutoCalc_Click(object sender, EventArgs e)
        {
            AutoCalculate(GridControl);
        }
        /// <summary>
        /// The Grids value is rounded in two steps: 
        /// - If the sum is not equal to 100 (probably because one or more of the original value were 0), 
        ///   The gridCtrl values are recalculated in ratio to reach the total close to 100.
        ///- The new value is then multipied by 100.00 to give the nearest value that has 2 decimal points.
        ///- The total is then printed in the corresponding grid ctrl cell.
        /// </summary>
        /// <param name="gridCtrl"></param>
        protected virtual void AutoCalculate(EditableGridControl gridCtrl)
        {
            DataTable gridDT = gridCtrl.GridDataValues;
            if (gridDT.Rows.Count == 0)
            {
                return;
            }
            // Nulls and negatives become 0 first, so every row takes part in the sum and negative
            // entries cannot lower the total.
            InsertZeroValForDBNull(gridDT);
            decimal total = Convert.ToDecimal(gridDT.Compute(string.Format("sum([{0}])", OwnershipPercentageColumnName), string.Format("[{0}] is not null", OwnershipPercentageColumnName)));
            //if all values are 0, set the percent equally
            if (total == 0)
            {
                HandleZeroSum(gridDT);
            }
            else
            {
                // Example: entries 30 and 30 give total 60 and ratio 100/60, so both rows become
                // 50.00.
                decimal ratio = 100 / total;
                PopulateRecalculatedGridCtrl(gridDT, ratio);
            }
            // AttribValues is set before DataBind; the click is a postback, so DataBind does not
            // copy the table from the resource item again and the recalculated values stay.
            AttribValues = gridDT;
            DataBind();
        }
        protected void InsertZeroValForDBNull(DataTable gridDT)
        {
            for (int row = 0, count = gridDT.Rows.Count; row < count; row++)
            {
                if (gridDT.Rows[row][OwnershipPercentageColumnName] == DBNull.Value || Convert.ToDecimal(gridDT.Rows[row][OwnershipPercentageColumnName]) < 0)
                {//if DB value NULL then insert 0.00 as Ownership percentage Value
                    gridDT.Rows[row][OwnershipPercentageColumnName] = 0;
                }
            }
        }
        protected void HandleZeroSum(DataTable gridDT)
        {
            decimal total = 0;
            int totRows = gridDT.Rows.Count;
            // Example with 3 rows: 100/3 rounds to 33.33, the first two rows get 33.33 each, and
            // the last row gets 100 - 66.66 = 33.34. With one row the loop is skipped and that row
            // gets 100.
            decimal AutoPercentageValue = Decimal.Round((Decimal.Divide(100, (decimal)totRows)), 2);
            for (int row = 0; row < totRows - 1; row++)
            {
                // Writes by column index 1, so this relies on the percentage column being the
                // second column of the table.
                gridDT.Rows[row][1] = AutoPercentageValue;
                total += AutoPercentageValue;
            }
            // When called from AutoCalculate the last row is never DBNull, because
            // InsertZeroValForDBNull has already replaced nulls with 0.
            if (!(gridDT.Rows[gridDT.Rows.Count - 1][OwnershipPercentageColumnName].Equals(DBNull.Value)))
            {
                gridDT.Rows[gridDT.Rows.Count - 1][OwnershipPercentageColumnName] = Decimal.Round((100 - total), 2);
            }
        }
        protected void PopulateRecalculatedGridCtrl(DataTable gridDT, decimal ratio)
        {
            decimal total = 0;
            int nonZeroRowNum = -1;
            for (int row = 0; row < gridDT.Rows.Count; row++)
            {
                // Rows at zero are left at zero; only rows that hold a share are scaled.
                if (!(Convert.ToDecimal(gridDT.Rows[row][OwnershipPercentageColumnName]) == 0))
                {
                    decimal value = Decimal.Round((Convert.ToDecimal(gridDT.Rows[row][OwnershipPercentageColumnName]) * ratio), 2);
                    total += value;
                    gridDT.Rows[row][1] = value;
                    nonZeroRowNum = row;
                }
            }
            // Rounding each row can leave the sum slightly off 100. Example: 1, 1, 1 scale to
            // 33.33 each, totalling 99.99, so the last non-zero row gets 0.01 added and becomes
            // 33.34. AutoCalculate calls this only when the total is non-zero, so nonZeroRowNum
            // has been set.
            if (!(total.Equals(100)))
            {
                gridDT.Rows[nonZeroRowNum][OwnershipPercentageColumnName] = (Convert.ToDecimal(gridDT.Rows[nonZeroRowNum][OwnershipPercentageColumnName])) + Decimal.Round((100 - total), 2);
            }
        }
        /// <summary>
        /// Save the View state values added by the base control.
        ///</summary>
        protected override System.Object SaveViewState()
        {
            // These values are stored before base.SaveViewState runs, so the base includes them in
            // the state it returns.
            ViewState["AdditionalPresentationColumnsVS"] = AdditionalPresentationColumns; 
            ViewState["ReadOnlyVS"] = ReadOnly; 
            return (base.SaveViewState()); 
        }
        /// <summary>
        ///  Load the View state values added by the base control.
        ///</summary>
        protected override void LoadViewState(Object savedState)
        {
            // The base state is loaded first; ViewState holds the two keys only after that.
            base.LoadViewState(savedState); //load state that base control added
            AdditionalPresentationColumns = (ListDictionary) this.ViewState["AdditionalPresentationColumnsVS"];
            ReadOnly = (bool) this.ViewState["ReadOnlyVS"];
        }
        protected override void CreateCellGridPane(HtmlTableCell oCell)
        {
            base.CreateCellGridPane(oCell);
            // Points grid cell changes at the function name registered in OnPreRender; both names
            // use the same ClientID prefix.
            GridControl.OnCellChangeScriptEventHandler = this.ClientID + "_Ownership_OnCellChanged";
		}
		protected override void OnPreRender(EventArgs e)
		{
            // The SQL type of the percentage column is passed to the client validator so it can
            // check entered values against that type.
            EditableGridControlColumn column = GridControl.getColumn(OwnershipPercentageColumnName);
            string columnSqlType =  column.sqlType;
                
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(string),
                this.ClientID + "_Ownership_OnCellChanged_key",
                string.Format(ValidateOwnershipPercentageScript, ClientID, columnSqlType));
                
            // The last argument, true, makes ASP.NET add the script tags. The block at 497 passes
            // no such flag because its template already has them.
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(string),
                this.ClientID + "calcClick",
                string.Format(CalcJavascript, ClientID, CalcClientSideScript), true);
                
            // Exposes this control's resource strings to client script under the name
            // MAOwnershipCtrl_LocStr.
            EditControlHelper.JavaScriptRenderResourceStringsNVC(ResMgr, this.Page, "MAOwnershipCtrl_LocStr");

            // Connects the calc button to the `_CalcClick` function registered just above.
            calc.ClientSideScript = string.Format("return {0}_CalcClick();", ClientID);
            base.OnPreRender(e);
        }
    }
}
