/*
 * Builds the advanced download options editor for a software delivery task as a server control. It
 * covers where the package is stored on the client, whether the download follows client defaults
 * or a custom run-from-server/run-locally choice, and how long after last use the package is
 * deleted. CreateChildControls lays out three stacked sections in nested tables and wires click
 * handlers to browser script that PreRender registers with the page. ResetControl copies the
 * task's AdvancedOptions into the controls and SaveTaskValues copies them back, so the two must
 * stay symmetric. Cleanup is shown in days but stored in minutes, with -1 meaning no cleanup.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Resources;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement;
using Brareza.NS.Exceptions;
using Brareza.NS;
using Brareza.DotNetLib.UI.Web;
using Brareza.Common;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.SoftwareManagement.SoftwareDelivery;


namespace Brareza.SoftwareManagement.Tasks
{
    /// <summary>
    /// Summary description for DSWAdvancedDownloadEditCtrl.
    /// </summary>
    [Guid("F8A5B57F-82AC-4d8a-B200-DC8A2431E0A0")]
    public class DSWAdvancedDownloadEditCtrl : System.Web.UI.WebControls.WebControl, INamingContainer, ITaskEditControl
    {
        /// <summary>
        /// Task being edited, replaced by each call to ResetControl, SaveTaskValues or
        /// SetTaskInstance. It is always cast to ISWDAdvancedOptionsTask, so a non-null task of any
        /// other type fails at the cast.
        /// </summary>
        ISWDAdvancedOptionsTask m_task;
        BrarezaResourceManager m_resMgr = new BrarezaResourceManager(typeof(DSWAdvancedDownloadEditCtrl));
        RadioButton m_rbDefaultSettings = new RadioButton();
        RadioButton m_rbCustomSettings = new RadioButton();
        /// <summary>
        /// Declared as CheckBox but created as RadioButton, which derives from CheckBox. Sharing
        /// the group name with m_cbRunLocally makes the browser keep at most one of the two
        /// selected.
        /// </summary>
        CheckBox m_cbRunFromServer = new RadioButton { GroupName = "groupdownload" };
        CheckBox m_cbRunLocally = new RadioButton { GroupName = "groupdownload" };
        InitializedViewControl m_initialized = new InitializedViewControl();
        RadioButton m_rdoAgentCache = new RadioButton();
        RadioButton m_rdoLocDest = new RadioButton();
        TextBox m_txtLocDest = new TextBox();
        CheckBox m_chkDelPackFromComp = new CheckBox();
        /// <summary>
        /// Holds cleanup delays as day counts in its item values. FillDDLists fills it, and
        /// SaveTaskValues turns the selected value into minutes.
        /// </summary>
        DropDownList m_ddlUnusedDelete = new DropDownList();

        public DSWAdvancedDownloadEditCtrl()
        {}

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Script registration waits for PreRender because the generated script embeds client
            // IDs of the child controls, and those depend on the control's place in the page tree.
            PreRender += new EventHandler(DSWAdvancedEditCtrl_PreRender);
        }


        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            
            // The body tag calls PageLoadScript, defined in the script block registered in
            // PreRender, so the enabled state of the run options matches the selected radio button
            // when the page loads.
            Controls.Add(new LiteralControl("<body onload=PageLoadScript()>"));

            Table euiTable = new Table();
            euiTable.Width = Unit.Percentage(100);
            euiTable.CellSpacing = 0;
            euiTable.CellPadding = 0;
            Controls.Add(euiTable);

            // The indexes used throughout treat the first argument as the column count and the
            // second as the row count. Here that gives one column and six rows, with even rows
            // holding spacers and odd rows the three sections.
            TableHelper.SetupTable(euiTable, 1, 6);
            euiTable.Rows[0].Cells[0].Text = "&nbsp;";

            BuildPackageDestinationOptions(euiTable.Rows[1].Cells[0]);
            euiTable.Rows[2].Cells[0].Text = "&nbsp;";

            BuildRunOptionsSection(euiTable.Rows[3].Cells[0]);
            euiTable.Rows[4].Cells[0].Text = "&nbsp;";

            BuildCleanupOptionsSection(euiTable.Rows[5].Cells[0]);

            m_initialized.ID = "m_advDownloadOptionsIntialized";
            Controls.Add(m_initialized);
            Controls.Add(new LiteralControl("</body>"));

            // Items are added once the drop-down is built, so ResetControl, which calls
            // EnsureChildControls first, can select among them.
            FillDDLists();

            // Add onlick event to custom settings radiobutton
            m_rbCustomSettings.Attributes.Add("onclick", "javascript:manageRBControls()");
            // Each radio button in both groups calls manageRBControls on click, so the run options
            // and destination text box are re-enabled or disabled whenever either choice changes.
            m_rbDefaultSettings.Attributes.Add("onclick", "javascript:manageRBControls()");
            m_rdoLocDest.Attributes.Add("onclick", "javascript:manageRBControls()");
            m_rdoAgentCache.Attributes.Add("onclick", "javascript:manageRBControls()");
            // Only the delete check box drives the drop-down's enabled state, through
            // manageCBControls.
            m_chkDelPackFromComp.Attributes.Add("onclick", "javascript:manageCBControls()");
        }

        /// <summary>
        /// Builds the package destination section: a label, the agent cache/custom location radio
        /// pair, and the indented location text box.
        /// </summary>
        protected void BuildPackageDestinationOptions(TableCell currentCell)
        {
            // A null cell throws at once, before any table is built.
            if (currentCell == null)
                throw new BrireRenNullReferenceException();

            Table euiTable = new Table();
            currentCell.Controls.Add(euiTable);

            TableHelper.SetupTable(euiTable, 1, 3);
            euiTable.Width = Unit.Percentage(100);
            euiTable.CellSpacing = 0;
            euiTable.CellPadding = 0;

            euiTable.Rows[0].VerticalAlign = VerticalAlign.Top;
            euiTable.Rows[1].VerticalAlign = VerticalAlign.Top;
            euiTable.Rows[2].VerticalAlign = VerticalAlign.Top;

            Label lblLocation = new Label();
            lblLocation.ID = "lblLocation";
            lblLocation.Text = m_resMgr.GetString("lblLocation");
            euiTable.Rows[0].Cells[0].Controls.Add(lblLocation);

            Table radioTable = new Table();
            euiTable.Rows[1].Cells[0].Controls.Add(radioTable);

            TableHelper.SetupTable(radioTable, 1, 2);
            radioTable.CellPadding = 0;
            radioTable.CellSpacing = 0;

            m_rdoAgentCache.ID = "m_rdoAgentCache";
            m_rdoAgentCache.Text = m_resMgr.GetString("m_rdoAgentCache");
            m_rdoAgentCache.AccessKey = UIUtilities.GetAccessKey(m_rdoAgentCache.Text);
            // The shared group name makes the agent cache and custom location buttons mutually
            // exclusive; SaveTaskValues reads which one is checked.
            m_rdoAgentCache.GroupName = "PackageLocation";
            radioTable.Rows[0].Cells[0].Controls.Add(m_rdoAgentCache);

            m_rdoLocDest.ID = "m_rdoLocDest";
            m_rdoLocDest.Text = m_resMgr.GetString("m_rdoLocDest");
            m_rdoLocDest.AccessKey = UIUtilities.GetAccessKey(m_rdoLocDest.Text);
            m_rdoLocDest.GroupName = "PackageLocation";
            radioTable.Rows[1].Cells[0].Controls.Add(m_rdoLocDest);

            Table textBoxTable = new Table();
            euiTable.Rows[2].Cells[0].Controls.Add(textBoxTable);

            TableHelper.SetupTable(textBoxTable, 2, 1);
            textBoxTable.CellPadding = 0;
            textBoxTable.CellSpacing = 0;

            // The fixed-width first cell indents the text box under the custom location radio
            // button.
            textBoxTable.Rows[0].Cells[0].Width = Unit.Pixel(23);
            textBoxTable.Rows[0].Cells[1].Width = Unit.Empty;

            m_txtLocDest.ID = "m_txtLocDest";
            m_txtLocDest.Width = Unit.Pixel(350);
            textBoxTable.Rows[0].Cells[1].Controls.Add(m_txtLocDest);
        }

        /// <summary>
        /// Builds the run options section: a label, the default/custom radio pair, and the
        /// run-from-server and run-locally buttons in a nested table.
        /// </summary>
        protected void BuildRunOptionsSection(TableCell currentCell)
        {
            if (currentCell == null)
                throw new BrireRenNullReferenceException();

            Table euiTable = new Table();
            euiTable.Width = Unit.Percentage(100);
            euiTable.CellSpacing = 0;
            euiTable.CellPadding = 0;
            currentCell.Controls.Add(euiTable);

            TableHelper.SetupTable(euiTable, 1, 4);
            euiTable.Rows[0].VerticalAlign = VerticalAlign.Top;
            euiTable.Rows[1].VerticalAlign = VerticalAlign.Top;
            euiTable.Rows[2].VerticalAlign = VerticalAlign.Top;
            euiTable.Rows[3].VerticalAlign = VerticalAlign.Top;

            Label lblDownloadUsing = new Label
                                     {
                                         ID = "lblDownloadUsing",
                                         Text = m_resMgr.GetString("lblDownloadUsing")
                                     };
            euiTable.Rows[0].Cells[0].Controls.Add(lblDownloadUsing);

            Table radioTable = new Table
                               {
                                   CellPadding = 0,
                                   CellSpacing = 0
                               };
            euiTable.Rows[1].Cells[0].Controls.Add(radioTable);
            
            TableHelper.SetupTable(radioTable, 1, 2);

            m_rbDefaultSettings.ID = "m_rbDefaultSettings";
            m_rbDefaultSettings.Text = m_resMgr.GetString("UseDefault");
            m_rbDefaultSettings.AccessKey = UIUtilities.GetAccessKey(m_rbDefaultSettings.Text);
            // Default settings versus custom settings; only custom leaves the run-from-server and
            // run-locally buttons enabled in the browser.
            m_rbDefaultSettings.GroupName = "AgentOptions";
            radioTable.Rows[0].Cells[0].Controls.Add(m_rbDefaultSettings);
            
            m_rbCustomSettings.ID = "m_rbCustomSettings";
            m_rbCustomSettings.Text = m_resMgr.GetString("UseCustom");
            m_rbCustomSettings.AccessKey = UIUtilities.GetAccessKey(m_rbCustomSettings.Text);
            m_rbCustomSettings.GroupName = "AgentOptions";
            radioTable.Rows[1].Cells[0].Controls.Add(m_rbCustomSettings);

            Table checkBoxTable = new Table
                                  {
                                      CellPadding = 0,
                                      CellSpacing = 0
                                  };
            euiTable.Rows[2].Cells[0].Controls.Add(checkBoxTable);
            
            TableHelper.SetupTable(checkBoxTable, 2, 4);
                      
            // The 17-pixel first column indents the run options beneath the custom settings
            // button.
            checkBoxTable.Rows[0].Cells[0].Width = Unit.Pixel(17);
            checkBoxTable.Rows[0].Cells[1].Width = Unit.Empty;
            checkBoxTable.Rows[1].Cells[1].Width = Unit.Empty;

            m_cbRunFromServer.ID = "m_cbRunFromServer";
            m_cbRunFromServer.Text = m_resMgr.GetString("cbRunFromServer");
            m_cbRunFromServer.AccessKey = UIUtilities.GetAccessKey(m_cbRunFromServer.Text);
            checkBoxTable.Rows[0].Cells[1].Controls.Add(m_cbRunFromServer);            
            checkBoxTable.Rows[1].Cells[1].Style.Add(HtmlTextWriterStyle.PaddingLeft, "20px");
            
            m_cbRunLocally.ID = "m_cbRunLocally";
            m_cbRunLocally.Text = m_resMgr.GetString("cbRunLocally");
            m_cbRunLocally.AccessKey = UIUtilities.GetAccessKey(m_cbRunLocally.Text);
            checkBoxTable.Rows[2].Cells[1].Controls.Add(m_cbRunLocally);
            checkBoxTable.Rows[3].Cells[1].Style.Add(HtmlTextWriterStyle.PaddingLeft, "20px");

            Table euiTable2 = new Table();
            euiTable.Rows[3].Cells[0].Controls.Add(euiTable2);
        }

        /// <summary>
        /// Builds the cleanup section: a label and one row holding the delete check box, a spacer
        /// cell, and the delay drop-down.
        /// </summary>
        protected void BuildCleanupOptionsSection(TableCell currentCell)
        {
            if (currentCell == null)
                throw new BrireRenNullReferenceException();

            Table euiTable = new Table();
            currentCell.Controls.Add(euiTable);
            
            TableHelper.SetupTable(euiTable, 1, 2);
            euiTable.Width = Unit.Percentage(100);
            euiTable.CellSpacing = 0;
            euiTable.CellPadding = 0;

            euiTable.Rows[0].VerticalAlign = VerticalAlign.Top;
            euiTable.Rows[1].VerticalAlign = VerticalAlign.Top;

            Label lblDeletePackage = new Label();
            lblDeletePackage.ID = "lblDeletePackage";
            lblDeletePackage.Text = m_resMgr.GetString("lblDeletePackage");
            euiTable.Rows[0].Cells[0].Controls.Add(lblDeletePackage);

            Table cbddlTable = new Table();
            euiTable.Rows[1].Cells[0].Controls.Add(cbddlTable);
            
            TableHelper.SetupTable(cbddlTable, 3, 1);
            cbddlTable.CellPadding = 0;
            cbddlTable.CellSpacing = 0;
                       
            // Its checked state decides whether CleanupPackageAfter gets the drop-down's delay or
            // -1.
            m_chkDelPackFromComp.ID = "m_chkDelPackFromComp";
            m_chkDelPackFromComp.Text = m_resMgr.GetString("m_chkDelPackFromComp");
            cbddlTable.Rows[0].Cells[0].Controls.Add(m_chkDelPackFromComp);
            
            cbddlTable.Rows[0].Cells[1].Text = "&nbsp;&nbsp;";

            m_ddlUnusedDelete.ID = "m_ddlUnusedDelete";
            m_ddlUnusedDelete.CssClass = "EditDisplay";
            m_ddlUnusedDelete.Text = m_resMgr.GetString("m_ddlUnusedDelete");
            cbddlTable.Rows[0].Cells[2].Controls.Add(m_ddlUnusedDelete);
        }

        private void FillDDLists()
        {
            // Item values are days (0, 1, 2, 3, 7, 14, 30, 365). They must match what ResetControl
            // computes by dividing stored minutes by 1440, or the stored value has no item to
            // select.
            m_ddlUnusedDelete.Items.Add(new ListItem(string.Format(m_resMgr.GetString("days0")) + " " + m_resMgr.GetString("immediately"), "0"));
            m_ddlUnusedDelete.Items.Add(new ListItem(string.Format(m_resMgr.GetString("day1")), "1"));
            m_ddlUnusedDelete.Items.Add(new ListItem(string.Format(m_resMgr.GetString("day2")), "2"));
            m_ddlUnusedDelete.Items.Add(new ListItem(string.Format(m_resMgr.GetString("day3")), "3"));
            m_ddlUnusedDelete.Items.Add(new ListItem(string.Format(m_resMgr.GetString("week")), "7"));
            m_ddlUnusedDelete.Items.Add(new ListItem(string.Format(m_resMgr.GetString("weeks")), "14"));
            m_ddlUnusedDelete.Items.Add(new ListItem(string.Format(m_resMgr.GetString("month")), "30"));
            m_ddlUnusedDelete.Items.Add(new ListItem(string.Format(m_resMgr.GetString("year")), "365"));
        }


        private void DSWAdvancedEditCtrl_PreRender(object sender, EventArgs e)
        {
            // Asks the browser to size the hosting window on startup; this runs on every
            // PreRender, unlike the guarded block below.
            Page.ClientScript.RegisterStartupScript(typeof(string), "SMFStartup", "<script>setWindowSize(475, 500)</script>");

            // The guard checks the key before registering, so the shared function block is not
            // added again under a key already registered.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("PageScripts"))
            {
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "PageScripts", GeneratePageScripts());
            }
        }


        private string GeneratePageScripts()
        {
            // manageRBControls enables the two run options only when custom settings is checked
            // and disables them when default is checked. It enables the destination text box only
            // while the custom location button is checked.
            string scriptInit = @"<script language='javascript'>
function manageRBControls(){
if (document.getElementById('" + m_rbCustomSettings.ClientID + @"').checked) {
document.getElementById('" + m_cbRunLocally.ClientID + @"').disabled = false;
document.getElementById('" + m_cbRunFromServer.ClientID + @"').disabled = false;
} 
else if (document.getElementById('" + m_rbDefaultSettings.ClientID + @"').checked) {
document.getElementById('" + m_cbRunLocally.ClientID + @"').disabled = true;
document.getElementById('" + m_cbRunFromServer.ClientID + @"').disabled = true;
}
if (document.getElementById('" + m_rdoLocDest.ClientID + @"').checked){
document.getElementById('" + m_txtLocDest.ClientID + @"').disabled = false;
}
else 
{
document.getElementById('" + m_txtLocDest.ClientID + @"').disabled = true;
}
}";

            // manageCBControls mirrors the delete check box onto the drop-down: checked enables
            // it, unchecked disables it.
            string enableOverCheckBox = @"function manageCBControls(){
if (document.getElementById('" + m_chkDelPackFromComp.ClientID + @"').checked) {
document.getElementById('" + m_ddlUnusedDelete.ClientID + @"').disabled = false;
 }
else {document.getElementById('" + m_ddlUnusedDelete.ClientID + @"').disabled = true;
}
}
";

            // PageLoadScript repeats the default/custom check from manageRBControls for the run
            // options only, setting their state on load before any click.
            string pageLoad = @"function PageLoadScript(){ 
if (document.getElementById('" + m_rbDefaultSettings.ClientID + @"').checked) 
 {document.getElementById('" + m_cbRunFromServer.ClientID + @"').disabled = true;
document.getElementById('" + m_cbRunLocally.ClientID + @"').disabled = true;
 } else {document.getElementById('" + m_cbRunFromServer.ClientID + @"').disabled = false;
document.getElementById('" + m_cbRunLocally.ClientID + @"').disabled = false;
}
}function SWMngPass_OnEnter(){event.srcElement.select();}
function SWMngPass_OnExit() {var obj = event.srcElement; obj.value = obj.value;}
</script>";
            string scriptAll;
            scriptAll = scriptInit + enableOverCheckBox + pageLoad;
            return scriptAll;
        }


        #region ITaskEditControl implementation

        /// <summary>
        /// Dialog title text, looked up from resources on each read.
        /// </summary>
        public string ControlDescription
        {
            get
            {
                return m_resMgr.GetString("DialogHeader");
            }
        }

        public void ResetControl(IBaseTask task)
        {
            // A null task throws before m_task is touched, so the previous task stays in place.
            if (task == null)
                throw new BrireRenNullReferenceException("Failed to reset controls: Task was null");

            m_task = (ISWDAdvancedOptionsTask)task;
            // The drop-down must be filled before a value is selected in it; without this call a
            // reset before CreateChildControls would find no items to match.
            EnsureChildControls();

            ISWDAdvancedOptions advOptions = m_task.AdvancedOptions;

            // An empty or null destination means the agent cache; any other text selects the
            // custom location and fills the text box.
            if (string.IsNullOrEmpty(advOptions.PackageDestinationOnClient))
            {
                m_rdoAgentCache.Checked = true;
            }
            else
            {
                m_rdoLocDest.Checked = true;
                m_txtLocDest.Text = advOptions.PackageDestinationOnClient;
            }

            if (advOptions.UseClientDefaults)
            {
                m_rbDefaultSettings.Checked = true;
            }
            else
            {
                m_rbCustomSettings.Checked = true;
            }

            // The two run buttons are always set as opposites from LocalDownload, even when
            // default settings are used, so switching to custom in the browser shows the stored
            // choice.
            m_cbRunFromServer.Checked = !advOptions.LocalDownload;
            m_cbRunLocally.Checked = !m_cbRunFromServer.Checked;

            // -1 means cleanup is off; any other value is minutes, converted to days by integer
            // division. For example, 10080 / 1440 = 7 selects the week item, while 2000 would give
            // 1.
            if (advOptions.CleanupPackageAfter == -1)
            {
                m_chkDelPackFromComp.Checked = false;
            }
            else
            {
                m_chkDelPackFromComp.Checked = true;
                m_ddlUnusedDelete.SelectedValue = (advOptions.CleanupPackageAfter / 1440).ToString();
            }

        }



        /// <summary>
        /// Reads the control state into the task's AdvancedOptions without calling
        /// EnsureChildControls, so the controls must already hold the values posted back from the
        /// browser.
        /// </summary>
        public void SaveTaskValues(IBaseTask task)
        {
            if (task == null)
                throw new BrireRenNullReferenceException("Failed to Save task values: task was null");

            m_task = (ISWDAdvancedOptionsTask)task;

            ISWDAdvancedOptions advOptions = m_task.AdvancedOptions;

            // If neither destination button is checked, PackageDestinationOnClient keeps its old
            // value; an empty string stands for the agent cache, matching ResetControl.
            if (m_rdoAgentCache.Checked)
            {
                advOptions.PackageDestinationOnClient = "";
            }
            else if (m_rdoLocDest.Checked)
            {
                advOptions.PackageDestinationOnClient = m_txtLocDest.Text;
            }

            // Default settings also resets both speed thresholds and leaves LocalDownload
            // unchanged; custom settings only updates LocalDownload from the run-locally button.
            // If neither is checked, nothing here changes.
            if (m_rbDefaultSettings.Checked)
            {
                advOptions.UseClientDefaults = true;
                advOptions.MinimumSpeedForServerExecution = SWDTaskBasedPolicy.ExecuteSpeedOptions.Never;
                advOptions.MinimumSpeedToStartDownloads = SWDTaskBasedPolicy.DownloadSpeedOptions.None;
            }
            else if (m_rbCustomSettings.Checked)
            {
                advOptions.UseClientDefaults = false;
                advOptions.LocalDownload = m_cbRunLocally.Checked;
            }
            if (m_chkDelPackFromComp.Checked)
            {
                // The drop-down value is days, so "14" becomes 14 * 60 * 24 = 20160 minutes;
                // int.Parse throws if the selected value is not an integer.
                advOptions.CleanupPackageAfter = int.Parse(m_ddlUnusedDelete.SelectedValue);
                // Convert days to minutes
                advOptions.CleanupPackageAfter = (advOptions.CleanupPackageAfter * 60 * 24);
            }
            else
            {
                // -1 marks cleanup as disabled, which ResetControl reads back as an unchecked box.
                advOptions.CleanupPackageAfter = -1;
            }

        }

        public void SetTaskInstance(IBaseTask task)
        {
            // Unlike the other two methods, this sets m_task without a null check and without
            // touching any control.
            m_task = (ISWDAdvancedOptionsTask)task;
        }

        #endregion
    }
}
