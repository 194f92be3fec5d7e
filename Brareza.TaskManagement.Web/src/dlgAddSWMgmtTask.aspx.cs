/*
 * Runs a dialog that creates or edits a software-management task, keeping the task in session
 * state across postbacks. The task type, optional target folder and edit mode come from the query
 * string. On the first request the session copy is cleared, then the task is loaded from TaskGuid
 * when editing or created from the type. CreateChildControls fills the name and description fields
 * and hosts the type's own edit control. Page_OnClickOK has that control copy its values into the
 * task before the task is saved or created and moved. A successful save writes the GUID into
 * client script that closes the dialog, and a failure puts the task back in session.
 */
using System;

using System.Data;



using System.Text;

using System.Web;

using System.Web.Security;

using System.Web.UI;

using System.Web.UI.WebControls;

using System.Web.UI.WebControls.WebParts;

using System.Web.UI.HtmlControls;



namespace Brareza.TaskManagement.Web {
    using Brareza.TaskManagement.Common;

    using Brareza.TaskManagement.UI;

    using Brareza.TaskManagement.UI.Exceptions;

    using Brareza.TaskManagement.TaskTypes;

    using Brareza.NS;

    using Brareza.NS.Utilities;

    using Brareza.NS.UI;

    using Brareza.NS.Logging;

    using Brareza.NS.Exceptions;

    using Brareza.WebControls;



    using Brareza.TaskManagement;

    using Brareza.NS.ItemManagement;
    using ItemAttribute = Brareza.NS.ItemManagement.ItemAttributes;












#pragma warning disable 0618

    [System.Runtime.InteropServices.Guid("15059721-a3e7-4539-9840-ba34d4991bbb")]

    public class dlgAddSWMgmtTask : BrarezaPage {

        /// <summary>
        /// Set only by a successful OK. CreateJavaScriptFuncs reads it at PreRender to append an
        /// immediate close call.
        /// </summary>
        protected bool                          m_bCloseDialog = false;

        protected BrarezaTaskType               m_TaskType = null;

        /// <summary>
        /// Per-request copy of the task; the session entry "SWMgmtCurrentTask" carries it between
        /// requests.
        /// </summary>
        protected IBaseTask                     m_task = null;

        /// <summary>
        /// GUID handed back to the opener. It stays Guid.Empty unless a save succeeds in this
        /// request, so cancelling returns the empty GUID string.
        /// </summary>
        protected System.Guid                   m_gTask = System.Guid.Empty;

        /// <summary>
        /// Cache for the parsed task type GUID. Empty means either not yet parsed or invalid, so an
        /// invalid value is parsed and logged again on every access.
        /// </summary>
        protected System.Guid                   m_gTaskType = System.Guid.Empty;



        /// <summary>
        /// Created in CreateTaskControls from the task's edit-control class; it stays null when
        /// there is no task.
        /// </summary>
        protected ITaskEditControl              m_taskEditCtrl = null;



        protected System.Web.UI.HtmlControls.HtmlButton m_taskAdvanced = null;



        protected HtmlHead               Head1;

        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected VirtualWindowManagerControl windowManager;

        protected HelpControl            ctrlHelp;

        protected PageDirtyControl       m_basePageDirtyCtrl;

        protected DialogTitleControl     ctrlDialogTitle;



        protected StatusPanelControl ctrlStatusPanel;



        protected HtmlImage              imgTask;

        protected TextBox                txtTaskName;

        protected TextBox                txtTaskDesc;

        protected SectionHeadingControl  lblTaskText;

        protected PlaceHolder            ctrlTaskPlaceHolder;

        protected HtmlInputHidden        hdnInit;

        protected PlaceHolder            ctrlAdvPlaceHolder;



        protected PageConfirmationControl ctrlPageConfirm;



        public Brareza.NS.Utilities.BrarezaResourceManager rm = new BrarezaResourceManager(typeof(dlgAddSWMgmtTask));



        /// <summary>
        /// Page.Request's indexer searches the query string, form, cookies and server variables. A
        /// missing or empty height gives "500", and any other text is returned unchecked.
        /// </summary>
        public string DialogHeight {

            get {

                string heightStr = this.Page.Request["height"];

                if ((heightStr == null) || (heightStr.Length == 0)) {

                    return "500";

                }

                return heightStr;

            }

        }

        /// <summary>
        /// Same lookup as DialogHeight, with "615" as the default.
        /// </summary>
        public string DialogWidth {

            get {

                string widthStr = this.Page.Request["width"];

                if ((widthStr == null) || (widthStr.Length == 0)) {

                    return "615";

                }

                return widthStr;

            }

        }

        /// <summary>
        /// Any parse failure, including a missing TaskFolder, yields Guid.Empty, which the OK
        /// handler takes as "do not move".
        /// </summary>
        private Guid SWMgmtParentFolder {

            get {

                try {

                    return new System.Guid(Request.QueryString["TaskFolder"]);

                }

                catch (System.Exception) {

                   return System.Guid.Empty;

                }

            }

        }

        /// <summary>
        /// Empty on the first request and "1" on any postback.
        /// </summary>
        public string ShouldResize {

            get {

                if (!Page.IsPostBack) {

                    return "";

                }

                return "1";

            }

        }

        private Guid SWMgmtTaskTypeGuid {

            get {

                // The cached value wins once parsing has succeeded; a missing or malformed
                // TaskType is logged and leaves Empty.
                if (!System.Guid.Empty.Equals(m_gTaskType)) {

                    return m_gTaskType;

                }

                try {

                    m_gTaskType = new System.Guid(Request.QueryString["TaskType"]);

                }

                catch (System.Exception e) {

                    Brareza.NS.Logging.EventLog.ReportError("A BrarezaTaskType guid was not specified: "+ e.Message);

                    m_gTaskType = System.Guid.Empty;

                }

                return m_gTaskType;

            }

        }

        /// <summary>
        /// Returns null and logs an error when no valid type GUID was given. A user denied access
        /// to the type is logged and redirected to the access-denied page.
        /// </summary>
        private BrarezaTaskType SWMgmtTaskType {

            get {

                if (m_TaskType != null) {

                    return m_TaskType;

                }

                if (System.Guid.Empty.Equals(SWMgmtTaskTypeGuid)) {

                    Brareza.NS.Logging.EventLog.ReportError("Unsupported task type was specified:" + SWMgmtTaskTypeGuid.ToString());

                    m_TaskType = null;

                    return m_TaskType;

                }

                else {

                    try {

                        m_TaskType = Item.GetItem<BrarezaTaskType>(SWMgmtTaskTypeGuid);

                    }

                    catch (BrireRenUnauthorizedAccessException accessEx) {

                        EventLog.ReportException("User does not have permission to access task type '" + SWMgmtTaskTypeGuid.ToString("B") + "'.", accessEx);

                        Response.Redirect("/Brareza/NS/access_denied.aspx");

                    }

                    return m_TaskType;

                }

            }

        }

        /// <summary>
        /// Lookup order is field, then session, then, only in edit mode, a load by TaskGuid. That
        /// load ignores security, and a task loaded this way can carry the AccessDenied attribute,
        /// which later disables its edit control and skips saving its values.
        /// </summary>
        private IBaseTask SWMgmtTask {

            get {

                if(m_task != null) {

                    return m_task;

                }



                m_task = (IBaseTask)Session["SWMgmtCurrentTask"];



                if (m_task == null && EditingTask) {

                    // determine which page requested is parameterized and load in the necessary task

                    try {

                        Guid taskGuid = new Guid(Page.Request.QueryString["TaskGuid"]);

                        if (Item.TryGetItem<IBaseTask>(taskGuid, ItemLoadFlags.IgnoreSecurity, out m_task)) {

                            Session["SWMgmtCurrentTask"] = m_task;

                            return m_task;

                        }

                        // Reached when TryGetItem finds no task. The catch just below turns this,
                        // or a bad TaskGuid, into a log entry and a null result.
                        throw new Exception("User does not have rights to edit task");

                    }

                    catch(System.Exception e) {

                        EventLog.ReportException("Failed to find task: ", e);

                        m_task = null;

                    }

                }

                return m_task;

            }

            // Writes through to session so the task, unsaved edits included, survives the next
            // postback; assigning null clears the entry.
            set {

                m_task = value;

                Session["SWMgmtCurrentTask"] = m_task;

            }

        }

        private bool CanUserEditNameDescFields {

            get {

                // determine if they just want to view a task and disallow editing name & description fields

                // though we will allow them to click advanced to allow viewing existing advanced settings

                string editName = Page.Request.QueryString["EditName"];

                // Only the exact value "1" enables the fields, so values such as "true" or "01"
                // leave them read-only.
                if(!String.IsNullOrEmpty(editName) && String.Compare(editName, "1") == 0) {

                    return true;

                }

                return false;

            }

        }

        private bool EditingTask {

            get {

                // determine which page requested is parameterized and load in the necessary task

                string edit = Page.Request.QueryString["Edit"];

                // Edit=1 exactly selects edit mode; any other value, or none, creates a new task.
                if(!String.IsNullOrEmpty(edit) && String.Compare(edit, "1") == 0) {

                    return true;

                }

                return false;

            }

        }

        override protected void CreateChildControls() {

            // The clear must come before the getter below runs, or a task left in session by an
            // earlier dialog would be reused. Postbacks and callbacks skip it so they keep the
            // task being edited.
            if (!Page.IsPostBack && !Page.IsCallback && !m_basePageDirtyCtrl.IsCallback) {

                // on first time through page; clear out the cached task

                this.SWMgmtTask = null;

            }

            base.CreateChildControls();

            // In edit mode the getter has already tried TaskGuid, so a failed load falls through
            // to creating a new task from the type.
            if (SWMgmtTask == null) {

                // Task hasn't been defined; create a new instance and associate

                // all information from querystring

                InitializeTaskControl();

            }

            // Checked again because InitializeTaskControl returns without caching a task when the
            // type can't be resolved.
            if (SWMgmtTask != null) {

                CreateTaskControls(SWMgmtTask);

            }

        }

        protected void Page_Load(object sender, System.EventArgs e) {

            this.ctrlStatusPanel.RemoveAllMessages();



            // making sure our controls for all of this are created.

            this.EnsureChildControls();

            // set our title

            if (EditingTask) {

                ctrlDialogTitle.Text = rm.GetString("ctrlDialogTitleEdit");

            } else {

                ctrlDialogTitle.Text = rm.GetString("ctrlDialogTitleAdd");

            }

            // set button handlers

            ctrlPageConfirm.ButtonOK.Click += new EventHandler(Page_OnClickOK);

            // Client handlers are given by function name; CreateJavaScriptFuncs emits both
            // functions at PreRender.
            ctrlPageConfirm.ButtonOK.ClientSideOnClick = "SWMgmtValidatePage";

            ctrlPageConfirm.ButtonCancel.ClientSideOnClick = "CloseSWMgmtTaskDialog";



            // pass the page name and the product id to the help control.

            if (SWMgmtTaskType != null) {

                // The help page ID is the type GUID wrapped in braces, and the icon comes from the
                // same type.
                ctrlHelp.PageID = string.Format("{{{0}}}", SWMgmtTaskType.Guid);

                ctrlHelp.ProductID = SWMgmtTaskType.ProductGuid.ToString();



                imgTask.Src = SWMgmtTaskType.LargeIconUrl;

            }

        }

        protected void Page_OnClickOK(object sender, EventArgs e) {

            bool pageConfirmed = false;



            // Captured before the try so the restore at the end can put the same instance back
            // after any failure.
            IBaseTask taskInstance = this.SWMgmtTask;



            try {

                if (taskInstance == null) {

                    throw new ParameterValidationException("Failed to initialize task");

                }



                // For AccessDenied tasks the form values aren't copied and neither Save nor the
                // folder move runs. Creating a new task is not guarded by this check.
                if (!taskInstance.ItemAttributes.HasFlag(ItemAttribute.AccessDenied)) {

                    this.SaveTaskValues(taskInstance);

                }

                // save it

                if (EditingTask) {

                    if (!taskInstance.ItemAttributes.HasFlag(ItemAttribute.AccessDenied)) {

                        taskInstance.Save();

                    }

                }

                else {

                    // A new task is created under the product GUID of its task type.
                    taskInstance.Create(SWMgmtTaskType.ProductGuid);

                }



                if (this.SWMgmtParentFolder != Guid.Empty && !taskInstance.ItemAttributes.HasFlag(ItemAttribute.AccessDenied)) {

                    taskInstance.MoveToFolder(this.SWMgmtParentFolder);

                }



                // On success the GUID is kept for the closing script, and the session copy is
                // dropped so the next dialog starts fresh.
                m_basePageDirtyCtrl.Dirty = false;

                m_gTask = taskInstance.Guid;

                this.SWMgmtTask = null;

                m_bCloseDialog = true;



                pageConfirmed = true;

            }

            catch (ParameterValidationException pve) {

                // ParameterValidationException, including the missing-task case above, shows its
                // own message. Anything else is logged and shown as a generic localized error.
                this.ctrlStatusPanel.AddMessage(pve.Message, StatusType.Error);

            }

            catch (System.Exception ex) {

                EventLog.ReportException("Unexpected exception saving new task", ex);

                this.ctrlStatusPanel.AddMessage(this.rm.GetString("ErrExceptionSaving"), StatusType.Error);

            }



            // On failure the session copy is restored, since the task may be the same instance
            // already held there.
            if (!pageConfirmed) {

                // reset the protected (session state) instance of the task so it remains intact

                this.SWMgmtTask = taskInstance;

            }

        }

        /// <summary>
        /// Runs after the OK handler, so m_bCloseDialog and m_gTask already reflect this request.
        /// Name and description are editable only with a task and EditName=1, and OK is disabled
        /// when there is no task.
        /// </summary>
        protected override void OnPreRender(System.EventArgs e) {

            this.CreateJavaScriptFuncs();

            this.Page.ClientScript.RegisterClientScriptInclude("pagevalidation.js", "/Brareza/TaskManagement/script/pagevalidation.js?v=8.1.4511");

            txtTaskName.Enabled = ((SWMgmtTask != null) && (CanUserEditNameDescFields));

            txtTaskDesc.Enabled = ((SWMgmtTask != null) && (CanUserEditNameDescFields));

            ctrlPageConfirm.ButtonOK.Enabled = (SWMgmtTask != null);



            base.OnPreRender (e);

        }

        // <summary>

        // This func creates a new task instance and caches it in the session

        // </summary>

        protected void InitializeTaskControl()

        {

            // Without a resolvable type an error is shown and nothing is cached, so later steps
            // see a null task.
            if (SWMgmtTaskType == null) {

                this.ctrlStatusPanel.AddMessage(this.rm.GetString("ErrInvalidTaskType"), StatusType.Error);

                EventLog.ReportError("Failed to Initialize SWMgmt task control");

                return;

            }



            // The new task starts with the type's name and uses the type's create-new tooltip as
            // its description.
            IBaseTask newTask = SWMgmtTaskType.CreateNew();

            // let's create a new task

            newTask.Name = SWMgmtTaskType.Name;

            newTask.Description = SWMgmtTaskType.CreateNewToolTip;

            SWMgmtTask = newTask;

        }

        // <summary>

        // This func create the controls needed for this dialog

        // </summary>

        protected void CreateTaskControls(IBaseTask task) {

            if(task != null) {

                txtTaskName.Text = task.Name;

                txtTaskDesc.Text = task.Description;

                // The edit control class is created from the task's TaskEditControl GUID. A fixed
                // ID keeps its posted values mapped to it across postbacks.
                m_taskEditCtrl = (ITaskEditControl)ClassActivator.CreateInstance(task.TaskEditControl.Guid);

                ((WebControl)m_taskEditCtrl).ID = "SWMgmtCurrentTask";

                CreateTaskDetailsHeader(m_taskEditCtrl);

                ctrlTaskPlaceHolder.Controls.Add((WebControl)m_taskEditCtrl);

                // Controls for AccessDenied tasks are shown disabled, which matches the OK handler
                // skipping their values.
                if (task.ItemAttributes.HasFlag(ItemAttribute.AccessDenied)) {

                    ((WebControl)m_taskEditCtrl).Enabled = false;

                }

                m_taskEditCtrl.SetTaskInstance(task);



                // Added only when the task reports advanced UI properties; its click calls
                // showAdvancedProperties from CreateJavaScriptFuncs.
                if(task.HasUIAdvancedProperties) {

                    m_taskAdvanced = new HtmlButton();

                    m_taskAdvanced.ID = "SWDadvancedDialog";

                    m_taskAdvanced.Attributes.Add("onclick", "showAdvancedProperties();");

                    m_taskAdvanced.InnerHtml = rm.GetString("advancedButtonText");

                    ctrlAdvPlaceHolder.Controls.Add(m_taskAdvanced);

                }

            }

            else {

                // With no task the fields are blanked and an error is shown.
                txtTaskName.Text = string.Empty;

                txtTaskDesc.Text = string.Empty;

                this.ctrlStatusPanel.AddMessage(this.rm.GetString("ErrTaskInstance"), StatusType.Error);

            }

        }

        // <summary>

        // This func resets this control's instance

        // </summary>

        protected void ResetControl(IBaseTask task) {

            // m_taskEditCtrl only exists after child controls are built, so they are ensured
            // first.
            this.EnsureChildControls();

            m_taskEditCtrl.ResetControl(task);

        }

        /// <summary>
        /// Copies name and description, then lets the type-specific control copy its own fields. It
        /// needs m_taskEditCtrl, which exists only when a task was present while controls were
        /// built.
        /// </summary>
        protected void SaveTaskValues(IBaseTask task) {

            task.Name = txtTaskName.Text;

            task.Description = txtTaskDesc.Text;

            m_taskEditCtrl.SaveTaskValues(task);

        }

        // <summary>

        // This func adds the javascript to close the dialog

        // </summary>

        protected void CreateJavaScriptFuncs()

        {

            // One builder is reused for the script blocks, each registered under its own key.
            StringBuilder sbJS = new StringBuilder();



            // used to pass the guid back up to the parent window and close the dialog window

            sbJS.Length = 0;

            sbJS.AppendLine("<script type=\"text/javascript\" language=\"javascript\">");

            sbJS.AppendLine("function CloseSWMgmtTaskDialog()");

            sbJS.AppendLine("{");

            // Empty unless a save succeeded in this request.
            sbJS.AppendLine ("window.returnValue = '" + m_gTask.ToString() + "';");

            sbJS.AppendLine("var wnd = getMyVW();");

            sbJS.AppendLine("if(wnd != null)");

            sbJS.AppendLine("   wnd.close();");

            sbJS.AppendLine("else");

            sbJS.AppendLine("   window.close();");

            sbJS.AppendLine ("}");

            // After a successful OK the call follows the definition, so the dialog closes as soon
            // as the page loads.
            if (m_bCloseDialog) {

                sbJS.AppendLine ("CloseSWMgmtTaskDialog()");

            }

            sbJS.AppendLine("</script>");

            // only register the javascript once (in case someone created a dupe control)

            if (!this.Page.ClientScript.IsStartupScriptRegistered("CloseSWMgmtTaskDialog")) {

                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "CloseSWMgmtTaskDialog", sbJS.ToString());

            }



            // used to validate the input on the page...

            sbJS.Length = 0;

            sbJS.AppendLine("<script type=\"text/javascript\" language=\"javascript\">");

            sbJS.AppendLine ("function SWMgmtValidatePage()");

            sbJS.AppendLine("{");

            sbJS.AppendLine ("return false;");

            sbJS.AppendLine ("}");

            sbJS.AppendLine("</script>");

            // only register the javascript once

            if (!this.Page.ClientScript.IsStartupScriptRegistered("validatePageBase")) {

                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SWMgmtValidatePage", sbJS.ToString());

            }



            sbJS.AppendLine("<script language='javascript'>");

            sbJS.AppendLine("var dlgAdvTaskOpts = null;");

            sbJS.AppendLine("function showAdvancedProperties()");

            sbJS.AppendLine("{");

            sbJS.AppendLine("var vwm = SMF_getVWCManager();");

            // The CachedTaskName query value equals the session key that holds the task, which
            // points the advanced dialog at that session entry.
            sbJS.AppendLine("var url = '/Brareza/TaskManagement/AdvancedOptionsDialog.aspx?CachedTaskName=SWMgmtCurrentTask&ItemGuid=" + m_gTask.ToString() + "'");

            // Opens a modal, resizable 400 by 400 virtual window; CloseAdvancedDialog, set as its
            // return function, destroys that window.
            sbJS.AppendLine("var tmp = {contentUrl: url, height:400, width:400, isModal:true, isResizable: true, returnFunction: CloseAdvancedDialog};");

            sbJS.AppendLine("dlgAdvTaskOpts = vwm.openWindow( tmp)");

            sbJS.AppendLine("}");

            sbJS.AppendLine("function CloseAdvancedDialog()");

            sbJS.AppendLine("{");

            sbJS.AppendLine("if(dlgAdvTaskOpts == null) return;");

            sbJS.AppendLine("var vwm = SMF_getVWCManager();");

            sbJS.AppendLine("if(vwm != null)");

            sbJS.AppendLine("   vwm.destroyWindow(dlgAdvTaskOpts);");

            sbJS.AppendLine("}");

            sbJS.AppendLine("</script>");

            // only register the javascript once

            if (!this.Page.ClientScript.IsStartupScriptRegistered("showAdvancedProperties")) {

                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "showAdvancedProperties", sbJS.ToString());

            }

        }

        /// <summary>
        /// A null control throws. If ControlDescription throws, the failure is logged and the
        /// heading is left blank, so the dialog still builds.
        /// </summary>
        protected void CreateTaskDetailsHeader (ITaskEditControl control)

        {

            if (control == null)

                throw new ArgumentNullException ("control");



            try {

                this.lblTaskText.Text = control.ControlDescription;

            }

            catch (System.Exception err) {

                EventLog.ReportException(string.Format("Failed to get control {0} description.", control.GetType().FullName), err);

                this.lblTaskText.Text = string.Empty;

            }

        }

    }

#pragma warning restore 0618

}
