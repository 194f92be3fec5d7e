/*
 * Shows a report's results in a pivot table control and lets a user with write permission save the
 * pivot layout back into the report. CreateChildControls builds the pivot control, an update link
 * and a hidden input; the link's client onclick copies the pivot's xmlData into the hidden input
 * before posting back, and btnUpdate_Click stores that XML in the report's current PivotView,
 * saves the report and rebinds. On each render OnPreRender feeds the pivot the view's XML, the
 * active query and the server and database from the current connection string when the report has
 * results, and registers drilldown and hide scripts. DataSource must be a Report and View a
 * PivotView.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Query;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.NS.UI.Controls.ViewControls;

namespace Brareza.NS.UI.Controls.ViewControls
{
    /// <summary>
    /// Uses a pivot component to dispay and config views
    /// </summary>
    [Guid("c8caaac9-e0ce-4e8e-9d81-30a5ce072eae")]
    [Obsolete("6.0 reporting will be removed at some future point.")]
    public class PivotViewCtrl : BaseViewCtrl, IViewControl
    {
        private PivotTableCtrl pivotTableCtrl;
        private LinkButton btnUpdate;
        /// <summary>
        /// Set through DataSource; it must be assigned before OnPreRender, which reads HaveResults
        /// from it without a null check.
        /// </summary>
        private Report m_DataSource;
        private Brareza.NS.StandardItems.Query.PivotView m_View;
        private int m_index;
        private HtmlInputHidden pivotConfigXml;
        [NonSerialized]
        private BrarezaResourceManager m_resMgr;

        public override IReport DataSource
        {
            get
            {
                return m_DataSource;
            }
            set
            {
                // An IReport that is not a Report fails this cast with InvalidCastException; the
                // View setter casts to PivotView the same way.
                m_DataSource = (Report)value;
            }
        }
        public override IView View
        {
            get { return m_View; }
            set { m_View = (PivotView)value; }
        }

        public override int index
        {
            get
            {
                return m_index;
            }
            set
            {
                m_index = value;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            pivotTableCtrl = new PivotTableCtrl();
            pivotTableCtrl.ID = "pivot";
            this.Controls.Add(pivotTableCtrl);
            LiteralControl text = new LiteralControl();
            this.Controls.Add(text);
            text.Text = "<br>";
            btnUpdate = new LinkButton();
            btnUpdate.Text = ResourceMgr.GetString("btnUpdate");
            btnUpdate.ToolTip = ResourceMgr.GetString("btnUpdate_tooltip");
            btnUpdate.Click += new EventHandler(btnUpdate_Click);
            btnUpdate.ID = "btnUpdate";
            this.Controls.Add(btnUpdate);
            pivotConfigXml = new HtmlInputHidden();
            pivotConfigXml.ID = "pivotConfigXml";
            this.Controls.Add(pivotConfigXml);


            // Copies the pivot element's xmlData into the hidden input and returns true so the
            // link still posts back; when the element has no xmlData the input receives the text
            // "undefined", which btnUpdate_Click reports as missing configuration.
            btnUpdate.Attributes["onclick"] = string.Format("document.forms[0].{0}.value = document.forms[0].{1}.xmlData; return true;", pivotConfigXml.ClientID, pivotTableCtrl.ClientID);

        }

        /// <summary>
        /// Makes sure the pivot control and inputs exist before the base binding runs;
        /// btnUpdate_Click calls this after saving.
        /// </summary>
        public override void DataBind()
        {
            EnsureChildControls();
            base.DataBind();
        }
        /// <summary>
        /// Reads the layout from m_View and the SQL from the report's active query. The connection
        /// string is split on ';' and each part on '='; parts without '=' are skipped and double
        /// quotes are trimmed from values. For example "Data Source=\"srv\";Initial Catalog=db"
        /// gives Server "srv" and DataBase "db"; a connection string that uses other key names
        /// leaves both null.
        /// </summary>
        private void GetDataFromSource()
        {
            pivotTableCtrl.ConfigureXml = m_View.PivotXml;
            pivotTableCtrl.QueryString = ((Report)DataSource).Queries.ActiveQuery.ResolvedQueryString;
            string connectionString = Brareza.NS.ContextManagement.DatabaseContext.GetContext().Connection.ConnectionString;
            string[] settings = connectionString.Split(";".ToCharArray());
            char[] trimChars = "\"".ToCharArray();
            System.Collections.Specialized.NameValueCollection connectionSettings = new System.Collections.Specialized.NameValueCollection();

            foreach (string setting in settings)
            {
                string[] parts = setting.Split("=".ToCharArray());
                if (parts.Length >= 2)
                {
                    connectionSettings.Add(parts[0], parts[1].Trim(trimChars));
                }
            }
            pivotTableCtrl.Server = connectionSettings["Data Source"];
            pivotTableCtrl.DataBase = connectionSettings["Initial Catalog"];
        }
        /// <summary>
        /// Only the first drilldown of the active query is used, and nothing is registered when
        /// there is none. The URL is resolved against the request's base path and the active
        /// parameters; for "/r.aspx" the script appends "?" then the escaped column name, "=" and
        /// the escaped names, and for "/r.aspx?a=1" it appends "&amp;" instead. The script relies
        /// on columnName and names being defined where the pivot control runs it.
        /// </summary>
        private void AddDrilldownScript()
        {
            Report report = (Report)DataSource;
            Brareza.NS.StandardItems.Query.QueryBase currentQuery = report.Queries.ActiveQuery;
            if (currentQuery.Drilldowns.Count > 0)
            {
                Drilldown drill = currentQuery.Drilldowns[0];
                drill.FillSpecialParameter(report.Guid);
                Uri drillUrl = null;
                Uri uri = new Uri(UIUtilities.BasePath(Page.Request.Url.ToString()));
                drillUrl = drill.GetUrl(uri, null, report.Queries.ActiveParameters);
                string path = drillUrl.PathAndQuery;
                string divider = "&";
                if (path.IndexOf('?') == -1)
                {
                    divider = "?";
                }
                string wndCmd = string.Empty;
                string cmdFmt = "var szUrl = '{0}';szUrl = szUrl + '{1}' + escape(columnName) + '=' + escape(names);";
                cmdFmt = string.Format(cmdFmt, path, divider);
                StringBuilder cmdScript = new StringBuilder();
                cmdScript.Append(cmdFmt);
                // Modal drilldowns open through openMDB, new-window ones in a "_blank" window, and
                // all others replace the current page.
                if (drill.IsModalWindow)
                {
                    cmdScript.Append("var szFeatures='large'; var szArguments = '';");
                    cmdScript.Append("openMDB(szUrl, szArguments, szFeatures);");
                    wndCmd = cmdScript.ToString();
                }
                else if (drill.IsNewWindow)
                {
                    cmdScript.Append("window.open(szUrl, '_blank');");
                }
                else
                {
                    cmdScript.Append("window.open(szUrl, '_self');");
                }
                // makes sure the script library is loaded; it is in the ascx too.
                cmdScript.Append("</script><script language=\"javascript\" src=\"/Brareza/NS/includes/aexsg.js\" type=\"text/javascript\">");
                // The appended tags end the script block the handler is written into and open one
                // that loads the library file; the key includes UniqueID so each instance
                // registers its own handler.
                wndCmd = cmdScript.ToString();
                pivotTableCtrl.RegisterOnDblClickScript("pivotViewCtrl" + this.UniqueID, wndCmd);

            }
        }
        /// <summary>
        /// bug 8530
        /// </summary>
        /// <remarks>
        /// This functionallity allows for the child asp:Table IDs to be referenced
        /// in the postback (edit) session. When we hide the updatebtn in the
        /// OnPreRender, we need the hashed ctrlID so we added this function to
        /// add the ids as controls to be hidden via javascript.
        /// </remarks>
        private void AddHideControlScript()
        {
            // Defines HideControlsForChildren, which hides the update link by its client ID
            // through document.all.
            string strHideScript = "<script language=\"javascript\">" + "function HideControlsForChildren(){ " + "document.all." + btnUpdate.ClientID + ".style.visibility = 'hidden'; }" + "</script>";
            string strScriptKey = "HideControlScipt";

            if (!Page.ClientScript.IsStartupScriptRegistered(typeof(PivotViewCtrl), strHideScript))
                Page.ClientScript.RegisterStartupScript(typeof(PivotViewCtrl), strScriptKey, strHideScript);
        }

        protected override void OnPreRender(EventArgs e)
        {

            // Without results the pivot, hidden input and link are all hidden and no connection
            // details are read.
            if (m_DataSource.HaveResults)
            {

                GetDataFromSource();
                pivotTableCtrl.Visible = true;
                pivotConfigXml.Visible = true;
                btnUpdate.Visible = true;
            }
            else
            {

                pivotTableCtrl.Visible = false;
                pivotConfigXml.Visible = false;
                btnUpdate.Visible = false;
            }
            // The update link stays hidden without write permission or when the report is
            // NoModify.
            if (!CanUpdatePivotView())
                btnUpdate.Visible = false;
            base.OnPreRender(e);
            // These are set after base.OnPreRender so the base's enabling pass cannot turn them
            // back on; both are dereferenced directly, so OnAddButtonsToToolBar must have run
            // first, while copy and right-click keep whatever the base decided.
            FindButton.Enabled = false; //temp fix for 8626.
            FindAgainButton.Enabled = false;
            AddDrilldownScript();
            AddHideControlScript();

        }
        /// <summary>
        /// Returns the pivot button with the fixed ID "Pivot"; BaseViewCtrl.ViewButton calls this
        /// once and caches it.
        /// </summary>
        protected override ToolBarButton CreateToolBarButton()
        {
            ToolBarButton newButton = ToolBarButton.NewPivotButton(this.Page);
            newButton.ID = "Pivot";
            return newButton;
        }

        /// <summary>
        /// The cast assumes the data source is also an Item. Both tests must pass, and Write
        /// permission is checked through SecurityCache against the item's Guid.
        /// </summary>
        private bool CanUpdatePivotView()
        {
            Item item = (Item)DataSource;
            bool isSecuritySetting = false;
            // Editing is allowed only when the NoModify attribute is not set.
            if ((item.ItemAttributes & ItemAttributes.NoModify) != ItemAttributes.NoModify)
                isSecuritySetting = true;
            return SecurityCache.Demand(item.Guid, SecurityPermissionConstant.Write) && isSecuritySetting;
        }

        /// <summary>
        /// Repeats the permission rule that OnPreRender used for the link's visibility, so nothing
        /// is saved when it fails.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            if (!CanUpdatePivotView())
            {
                return;
            }
            // An empty value means nothing was posted and is ignored; "undefined" is what the
            // onclick script writes when the pivot offered no xmlData.
            if (pivotConfigXml.Value != string.Empty)
            {
                if (pivotConfigXml.Value != "undefined")
                {
                    string s = pivotConfigXml.Value;
                    Brareza.NS.StandardItems.Query.Report r = (Brareza.NS.StandardItems.Query.Report)DataSource;
                    ((PivotView)r.Queries.ActiveQuery.Views.CurrentView).PivotXml = s;
                    // The report is saved with the new XML in its current view, and m_View gets
                    // the same XML because GetDataFromSource reads the layout from m_View on the
                    // next render; DataBind then rebinds the children.
                    r.Save();
                    m_View.PivotXml = s;//bug 9222
                    DataBind();
                }
                else
                {
                    // On a page without IErrorPage the missing-configuration case passes without
                    // any message.
                    if (this.Page is IErrorPage)
                    {
                        StringCollection errorsMessages = ((IErrorPage)this.Page).GetErrorControl().ErrorsMessages;
                        errorsMessages.Add(resourceManager.GetString("PivotConfigurationMissing"));
                    }
                }
            }
        }
        /// <summary>
        /// Created on first use under a lock on this instance; the field is NonSerialized, so a
        /// deserialized control rebuilds it here.
        /// </summary>
        private BrarezaResourceManager ResourceMgr
        {
            get
            {
                lock (this)
                {
                    if (m_resMgr == null)
                        m_resMgr = BrarezaResourceManager.GetResourceManager();
                }
                return m_resMgr;
            }
        }

    }
}
