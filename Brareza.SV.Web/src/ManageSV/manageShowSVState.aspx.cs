/*
 * Lists the layers of the item named by the itemGuid request parameter, with each layer's active
 * state, and turns the states chosen in the browser into items that run SVSCMD.exe against each
 * layer. On the first request Page_Load reads the layers through the sp_ManagePackage stored
 * procedure into a DataSet, keeps it in ViewState and binds it to the report control, with the
 * view trimmed to ten rows. Apply posts back '@'-separated task names, states and layer GUIDs in
 * hidden fields. For each entry btnOk_Click builds a package, a program with the matching command
 * line, a one-resource collection and an immediately scheduled task. After a successful apply the
 * page redirects to itself with CloseMe=True, and that request only marks txtClearAll with Close.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.Resource;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.UI.Controls;
using Brareza.SV;
using Brareza.SV.Resources;
using Brareza.SV.Tasks;
using Brareza.SV.Utilities;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.NSMessaging;
using Brareza.NS.Messaging;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SV.Constants;

namespace Brareza.SV.Web.ManageSV
{
	public class manageShowSVState : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbGridID;
        protected System.Web.UI.WebControls.Label lblMessage;
         protected System.Data.DataTable dtFilterTable;
        protected System.Web.UI.WebControls.ListBox lstSV;
        protected System.Web.UI.WebControls.HyperLink hlinkSVState;
        protected Brareza.NS.UI.Controls.AutoResizeButton btnOk;
        protected Brareza.NS.UI.Controls.AutoResizeButton btnCancel;
        protected System.Web.UI.WebControls.Label lblGuid;
        protected System.Web.UI.HtmlControls.HtmlInputHidden txtSVText;
        protected System.Web.UI.HtmlControls.HtmlInputHidden txtSVState;
        protected System.Web.UI.HtmlControls.HtmlInputHidden txtSVIndex;
        protected System.Web.UI.HtmlControls.HtmlInputHidden txtClearAll;
        protected System.Web.UI.WebControls.TextBox txtType;

        //Resource Manager
        protected ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(manageShowSVState));

        //DataSet declarations
        protected System.Data.DataSet dsSVItemInfo = new DataSet("SVStatusItemInfo");

        /// <summary>
        /// Column names for the grid, filled from resources in Page_Load on every non-close
        /// request; CreateItemInfoDataSetSchema needs them set before it runs.
        /// </summary>
        private string m_SVTaskName;
        private string m_SVTaskState;
        private string m_SVGuid;
        /// <summary>
        /// An empty sort keeps the DataView in table order, which is the order the stored procedure
        /// returned the rows.
        /// </summary>
        private string g_strSortOrder = "";
        /// <summary>
        /// FilterItemInfoDataView reads this as a row limit rather than a filter expression: the
        /// value 10 keeps only the first ten rows of the view.
        /// </summary>
        private string g_strFilterExpr = "10";

        protected Guid guidAdvItem = Guid.Empty;
        private string m_sComputerName = string.Empty;
        private string m_sStatus = string.Empty;
        private string m_sAttemptTime = string.Empty;
        private string m_sUserName = string.Empty;

        private string m_sFailed = string.Empty;
        private string m_sNotRun = string.Empty;

        /// <summary>
        /// Only the exact string True puts Page_Load into its close branch; any other value,
        /// including a missing parameter, takes the normal path.
        /// </summary>
        protected string m_CloseME = string.Empty;
        private string m_sSuccess = string.Empty;
        protected Brareza.NS.UI.Controls.ReportCtrl ReportControl;
        protected Brareza.NS.UI.Controls.ErrorCtrl errorControl;
        protected Brareza.NS.UI.Controls.FlexGridCtrl flx;
        /// <summary>
        /// These hidden fields come back on Apply as '@'-separated lists that btnOk_Click pairs up
        /// by position.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden txtSVStateOriginal;
        protected System.Web.UI.HtmlControls.HtmlInputHidden txtResourceGuid;
        protected System.Web.UI.HtmlControls.HtmlInputHidden txtTaskName;
        protected System.Web.UI.HtmlControls.HtmlInputHidden txtSVGuid;
        

        private void Page_Load(object sender, System.EventArgs e)
        {
            m_CloseME = Request.Params["CloseMe"];
            if (m_CloseME == "True")
            {
                // On the redirected request the page does no grid work and only marks txtClearAll
                // with "Close"; btnOk_Click redirects here with CloseMe=True once applying
                // succeeded.
                txtClearAll.Value = "Close";
            }
            else
            {
                btnOk.Attributes.Add("onclick", "javascript:CheckChanged();");
                btnCancel.Attributes.Add("onclick", "javascript:CloseWindow();");
                ReportControl.Attributes.Add("onclick", "javascript:ShowSVState();");
                // The column-name fields are not kept between requests, so they are read again
                // here on postbacks too; the schema built on the first request used these same
                // strings.
                m_SVTaskName = m_resMgr.GetString("m_SVTaskName");
                m_SVTaskState = m_resMgr.GetString("m_SVTaskState");
                m_SVGuid = m_resMgr.GetString("m_SVGuid");
                m_Type = m_resMgr.GetString("m_Type");

                if (!IsPostBack)
                {
                    btnOk.Text = m_resMgr.GetString("Apply");
                    btnCancel.Text = m_resMgr.GetString("Cancel");
                    // itemGuid must be a valid GUID string; new Guid throws on a missing or
                    // malformed value, and nothing on this path catches the exception.
                    Item it = (Item)Brareza.NS.ItemManagement.Item.GetItem(new Guid(Request.Params["itemGuid"]));
                    lblMessage.Text = it.Name;
                    // The DataSet is only built on the first request; postbacks rely on the copy
                    // saved in ViewState.
                    CreateSchemaAndPopulateDataSet();
                }

                // Reaches the grid by fixed child positions inside the report control, so any
                // change to that control's layout makes the indexing or the cast throw.
                flx = (FlexGridCtrl)ReportControl.Controls[4].Controls[0].Controls[3].Controls[0];
   
            }
            // This status message is added on every request, including the close request.
            errorControl.StatusMessages.Add(m_resMgr.GetString("StateChangeMsg"));
        }

		#region Code behind for SWDItemStatusInfoDataSet

        /// <summary>
        /// Names the column that holds Show or Not for each layer; the value is derived from the
        /// row's Type.
        /// </summary>
        private string m_Type;
        /// <summary>
        /// Fills the DataSet with the SV item information and binds the filtered values to the datagrid
        /// </summary>
		private void CreateSchemaAndPopulateDataSet()
		{
            //-- Create the dataset schema
            CreateItemInfoDataSetSchema(this.dsSVItemInfo);

            //-- Populate the SW and Script status information Dataset
            PopulateSVStatusInfoDataSet();

            //-- Store the populated DataSet "dsSVItemInfo" in the ViewState.
            this.ViewState["dsSVItemInfo"] = dsSVItemInfo;
                
            //-- Display Filtered Grid.
            BindDataSet();
        }

        private void CreateItemInfoDataSetSchema(DataSet dsItemInfo)
        {
            //-- Add "Item Info" table if not exists.
            if (!dsItemInfo.Tables.Contains("Item Info"))
            {
                dsItemInfo.Tables.Add("Item Info");
            }

            // Columns are added to the field's table rather than to the dsItemInfo argument; the
            // one call site passes that same field. Column order matters because
            // PopulateSVStatusInfoDataSet writes the first three columns by position.
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_SVTaskName);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_SVTaskState);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_SVGuid);
            dsSVItemInfo.Tables["Item Info"].Columns.Add(m_Type);

            // Temp carries a second copy of the localized state string that is written into column
            // 1.
            dsSVItemInfo.Tables["Item Info"].Columns.Add("Temp");

        }

		/// <summary>
		/// Fills the item info table with the state of each layer of the item
		/// </summary>
		private void PopulateSVStatusInfoDataSet()
		{
            System.Data.SqlClient.SqlConnection connection = null;
            try
            {
                connection = DbUtils.CreateConnection();
                if (connection == null)
                {
                    throw new Exception(m_resMgr.GetString("ErrOpenDBConn"));
                }
                System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand();
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                // The stored procedure takes the item GUID as @Guids and a fixed @Param of 2. Each
                // returned row describes one layer through VSPName, Active, VSPGuid and Type.
                command.CommandText = "sp_ManagePackage";
                System.Data.SqlClient.SqlParameter p1 = command.Parameters.Add("@Guids", System.Data.SqlDbType.NVarChar, 8000);
                p1.Value = Request.Params["itemGuid"].ToString();
                System.Data.SqlClient.SqlParameter p2 = command.Parameters.Add("@Param", System.Data.SqlDbType.Int);
                p2.Value = 2;
                System.Data.SqlClient.SqlDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    System.Data.DataRow row = dsSVItemInfo.Tables["Item Info"].NewRow();

                    row[0] = rdr["VSPName"].ToString();
                    // Active is compared trimmed and case-insensitively, so " ACTIVE " counts as
                    // active. Anything else, including an empty value, is shown as Inactive.
                    if (rdr["Active"].ToString().ToLower().Trim() == "active")
                    {
                        row[1] = m_resMgr.GetString("Active");
                        row["Temp"] = m_resMgr.GetString("Active");
                    }
                    else
                   {
                        row[1] = m_resMgr.GetString("Inactive");
                        row["Temp"] = m_resMgr.GetString("Inactive");
                   }

                    row[2] = rdr["VSPGuid"].ToString();
                    // Layers whose Type is data get Not and every other type gets Show; the flag
                    // is stored under the resource-named m_Type column.
                    if (rdr["Type"].ToString().ToLower().Trim() == "data")
                    {
                        row[m_Type] = "Not";
                    }
                    else
                    {
                        row[m_Type] = "Show";
                    }
                    dsSVItemInfo.Tables["Item Info"].Rows.Add(row);
                }
            }
            //Exception Handling Code
            catch (Exception e)
            {
                // Errors are logged and shown; the grid is then built from whatever rows were read
                // before the failure.
                EventLog.ReportError(string.Format("{0} {1}", m_resMgr.GetString("errPopulateDataset"), e.Message),
                    m_resMgr.GetString("DisplaySWDItemStatusInfo"));
                errorControl.ErrorsMessages.Add(e.Message);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
		}

        /// <summary>
        /// Binds a Dataset to a Datagrid
        /// </summary>
        private void BindDataSet()
        {
            try
            {
                // AcceptChanges marks every populated row Unchanged. Because of this, the
                // RejectChanges at the end only undoes the deletions made by the filter instead of
                // removing the newly added rows.
                dsSVItemInfo.Tables["Item Info"].AcceptChanges();
                DataView dvItemInfo = (dsSVItemInfo.Tables["Item Info"].DefaultView);
                dtFilterTable = new DataTable();
                dtFilterTable = dsSVItemInfo.Tables["Item Info"].Clone();
                // With the default filter of 10, the view is trimmed to its first ten rows through
                // DeleteExtraViewItem.
                this.FilterItemInfoDataView(dvItemInfo, g_strSortOrder, g_strFilterExpr);

                // RowStateFilter hides the rows the filter deleted, so dtFilterTable receives only
                // the rows still visible, at most ten with the default filter.
                foreach (DataRowView dvRow in dvItemInfo)
                {
                    //-- Copy rows based on the Filter Expression.
                    dtFilterTable.Rows.Add(dvRow.Row.ItemArray);
                }

                // The report is built from the first table of the DataSet, which is the same Item
                // Info table the view filtered.
                Brareza.NS.StandardItems.Query.DummyReport dummyReport = new Brareza.NS.StandardItems.Query.DummyReport(dsSVItemInfo.Tables[0]);
                ReportControl.Width = 630;
                ReportControl.DataSource = dummyReport;
                ReportControl.DataBind();

                Brareza.NS.UI.Controls.FlexGridCtrl flx = (Brareza.NS.UI.Controls.FlexGridCtrl)ReportControl.Controls[4].Controls[0].Controls[3].Controls[0];

				ReportControl.Visible = true;
				// Restores the rows the filter deleted, so the table kept in ViewState again holds
				// every layer read from the database.
				dsSVItemInfo.Tables["Item Info"].RejectChanges();
            }
            //Exception Handling Code
            catch (Exception e)
            {
                // Binding errors are only logged; unlike population errors, they are not added to
                // errorControl.
                EventLog.ReportError(string.Format("{0} {1}", m_resMgr.GetString("errBindDataset"), e.Message),
                    m_resMgr.GetString("DisplaySWDItemStatusInfo"));
            }

        }

        /// <summary>
        /// This method filters the values in the dataView.
        /// </summary>
        private void FilterItemInfoDataView(DataView dvItemInfo, string strSortExpr, string strFilterExpr)
        {
            //-- Set the sort order of the DataView.
            dvItemInfo.Sort = strSortExpr;
            
            //-- Filter rows based on the FilterExpr value.
            if (!strFilterExpr.Equals(string.Empty))
            {
                // Only the row limits 10 and 25 are handled here. Rows beyond the limit are
                // deleted and the filter is cleared, so that RowFilter does not read the number as
                // an expression. Any other value is applied as a RowFilter expression.
                if (strFilterExpr.StartsWith("2") || strFilterExpr.StartsWith("1"))
                {
                    if (int.Parse(strFilterExpr) == 25 || int.Parse(strFilterExpr) == 10)
                    {
                        DeleteExtraViewItem(dvItemInfo, strFilterExpr);
                        strFilterExpr = "";
                    }
                }
            }
            dvItemInfo.RowFilter = strFilterExpr;
            // This state filter excludes Deleted rows, which is how the rows removed by
            // DeleteExtraViewItem disappear from the view.
            dvItemInfo.RowStateFilter = DataViewRowState.Unchanged | DataViewRowState.Added | DataViewRowState.ModifiedCurrent;
        }

        private void DeleteExtraViewItem(DataView dvItemInfo, string strFilterExpr)
        {
            int i = 0;
            i = dvItemInfo.Count;
            dvItemInfo.AllowDelete = true;
            // Deletes from the end of the view so that earlier indexes stay valid. Example: with
            // 13 rows and a limit of 10, i runs 13, 12, 11 and deletes view indexes 12, 11 and 10;
            // with 10 rows or fewer, nothing is deleted.
            for (; i > int.Parse(strFilterExpr); i--)
            {
                dvItemInfo.Delete(i - 1);
            }
        }

        #endregion
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load and Click handlers are
			// attached before the page raises those events.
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

		private void btnOk_Click(object sender, System.EventArgs e)
		{
            try
            {
                // Each hidden field is split on '@'. Example: the states "Activate@Delete@" split
                // into three parts, the last one empty, and the loop below handles two entries
                // because it stops one short of the array length.
                string strSplit = "@";
                char[] c = strSplit.ToCharArray();
                string[] tbTaskName = txtTaskName.Value.Split(c);
                string[] tbState = txtSVState.Value.Split(c);
                string[] tbStateOriginal = txtSVStateOriginal.Value.Split(c);
                // Task names and layer GUIDs are indexed with the same i as the states, so each
                // list needs at least as many entries; a shorter list throws, and the exception is
                // caught below.
                string[] tbGuiid = txtSVGuid.Value.Split(c);

                string ResourceGuid = Request.Params["itemGuid"].ToString();
                Item m_Item = (Item)Item.GetItem(new Guid(Request.Params["itemGuid"]));
                dsSVItemInfo = (DataSet)this.ViewState["dsSVItemInfo"];

                // Each entry produces its own package, program, collection and task, all named
                // item-task-state, for example ItemA-Layer1-Activate. Items saved in earlier
                // iterations stay saved if a later iteration throws.
                for (int i = 0; i < tbState.Length - 1; i++)
                {
                    SVPackage pkg = null;
					pkg = Item.CreateInstance(typeof(SVPackage).GUID) as SVPackage;
					pkg.Create(Brareza.SV.Constants.Guids.Product);
					pkg.Name = m_Item.Name + "-" + tbTaskName[i].ToString() + "-" + tbState[i];
					((PackageItem)pkg).SourceType = SourceType.Url;
					// The layer GUID both links the package to the layer and becomes the first
					// argument of the command line.
					Guid layerGuid = new Guid(tbGuiid[i].ToString().Trim());
					pkg.SVLayerGuid = layerGuid;
					string strLayerGuid = layerGuid.ToString();
                    ProgramItem pi = Item.CreateInstance(typeof(ProgramItem).GUID) as ProgramItem;
                    pi.Create(Brareza.SV.Constants.Guids.Product);
                    pi.PackageGuid = pkg.Guid;
                    pi.Name = m_Item.Name + "-" + tbTaskName[i].ToString() + "-" + tbState[i];
                    pi.Description = "";
                    pi.StartWindow = (StartWindow)2;
                    pi.ProgramCanRun = (RunRestriction)1;
                    pi.IsInteractive = false;
                    pi.ExecutionContext = (ExecutionContext)1;
                    // The posted state is trimmed and lower-cased, then matched against the
                    // lower-cased resource string for each action. A state that matches none of
                    // them leaves CommandLine unset.
                    string strActiveState = tbState[i].Trim().ToLower();

                    if (strActiveState == m_resMgr.GetString("SettingsActivate").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Activate\"";
                    }
                    else if (strActiveState == m_resMgr.GetString("SettingsDeactivate").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Deactivate\"";
                    }
                    else if (strActiveState == m_resMgr.GetString("SettingsRefresh").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Reset\"";
                    }
                    else if (strActiveState == m_resMgr.GetString("SettingsDelete").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Delete\"";
                    }
                    else if (strActiveState == m_resMgr.GetString("SettingsRefreshActivate").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Reset\" \"Activate\"";
                    }
                    else if (strActiveState == m_resMgr.GetString("SettingsDeactivateRefresh").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Reset\" \"Deactivate\"";
                    }
                    else if (strActiveState == m_resMgr.GetString("SettingsDeleteForce").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Delete\" -Force";
                    }
                    else if (strActiveState == m_resMgr.GetString("SettingsRefreshForce").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Reset\" -Force";
                    }
                    else if (strActiveState == m_resMgr.GetString("SettingsDeactivateForce").ToLower())
                    {
                        pi.CommandLine = "SVSCMD.exe " + strLayerGuid + " \"Deactivate\" -Force";
                    }


                    pi.Save();

                    pkg.References.Add(pi.Guid, "packagecontainsprogram", ItemReferenceType.RelatedChild);
                    pkg.ProgramGuids.Add(pi.Guid);

                    // The package is saved only when IsCreated reports it as created.
                    if (pkg.IsCreated)
                    {
                        pkg.Save();
                    }

                    SVTask t = null;
                    t = Item.CreateInstance(typeof(SVTask).GUID) as SVTask;
                    t.Create(Brareza.SV.Constants.Guids.Product);
                    t.Name = m_Item.Name + "-" + tbTaskName[i].ToString() + "-" + tbState[i];
                    t.MoveToFolder(Guids.SVTasksFolder);
                    // A new collection containing only this resource is created for every task and
                    // named after the task, so the task targets exactly that one resource.
                    Guid guidCollection = GetCollectionForResource(new Guid(ResourceGuid.Trim()), t.Name);
                    t.AppliesToCollections.Add(guidCollection, ClientConfigPolicy.PolicyAppliesToCollectionHint, ItemReferenceType.RelatedChild);
                    t.ProgramGuid = pi.Guid;
                    t.Enabled = true;
                    // The begin date is the server's local time in 24-hour format.
                    t.ClientScheduleXml = "<schedule  name=\"ASAP\"><Trigger Type=\"-1\" Duration=\"0\" Interval=\"0\" KillAtEnd=\"0\" Disabled=\"0\" Description=\"As soon as possible\"><BeginDate>" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</BeginDate></Trigger></schedule>";
                    t.Save();
                }
            }
            catch (Exception eT)
            {
                // On any failure the error is logged and shown, and the method returns without
                // redirecting, so the page stays open with the message.
                Brareza.NS.Logging.EventLog.ReportException(eT.Message, eT);
                errorControl.ErrorsMessages.Add(eT.Message);
                return;
            }
            //-- Refresh page.
            Response.Redirect("manageShowSVState.aspx?CloseMe=True");

		}

        /// <summary>
        /// Creates a collection holding the given resource.
        /// </summary>
        private Guid GetCollectionForResource(Guid guidResource, string ItemName)
        {
            CollectionItem ci = (CollectionItem)Brareza.NS.ItemManagement.Item.CreateInstance(Guids.CollectionItemClassGuid);
            // A null result is only logged; the method carries on.
            if (ci == null)
            {
                Brareza.NS.Logging.EventLog.ReportError("Failed in creating new collection for the requested resoutrce.",
                                                        "SWManagement | ApplicationInventoryItem | GetCollectionForResource");
            }
            ci.Name = ItemName;
            ci.IsManualUpdate = false;
            // OR-ing in Shared keeps any attribute bits already set on the new collection.
            ci.ItemAttributes = ci.ItemAttributes | ItemAttributes.Shared;
            //-- Addes the computers to the collection.
            ci.IncludeResources.Add(guidResource);
            // The resource is both an included member and the target of a collectionforresource
            // reference.
            ItemReference ciRef = new ItemReference(guidResource, "collectionforresource");
            ci.References.Add(ciRef);

            // Create and Save run after the name, members and reference are set, and the
            // membership update below uses the saved collection's Guid.
            ci.Create(Guids.Product);
            ci.Save();
            // The change message gets the collection's Guid, is passed to UpdateMembership and is
            // then raised.
            ResourceCollectionChangedMessage nsm = new ResourceCollectionChangedMessage();

            nsm.CollectionGuid = ci.Guid;
            ci.UpdateMembership(nsm);
            nsm.Raise();
            return ci.Guid;
        }
    }
}
