/*
 * Dialog page where the user picks a task type and creates a task. Request parameters are read
 * into properties that configure the filters and root folder of CreateNewTaskControl before its
 * type tree loads. On OK the control saves the task, and BuildDialogResponse returns either the
 * task GUID or, for a job caller, adds a task node to the session's job document and returns "OK".
 * Startup script then closes the dialog with that code. OnPreRender points the help control at the
 * chosen task type's page and product.
 */
using System;
using System.Web.UI.HtmlControls;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.TaskTypes;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.WebControls;
using System.Runtime.InteropServices;
using Controls = Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Exceptions;

namespace Brareza.TaskManagement.Web
{
    [Guid("4860a219-f12f-4e2a-ae69-4c7970dcd5af")]
    public class CreateNewTask : BrarezaPageInstanceCachePage
    {
        protected HtmlForm m_mainForm;
        protected HelpControl m_helpCtrl;
        protected VirtualWindowManagerControl windowManager;
        protected Brareza.WebControls.PageDirtyControl m_basePageDirtyCtrl;
        protected Brareza.DotNetLib.UI.WebControls.SectionLayoutControl m_createNewLayout;
        protected Brareza.WebControls.DialogTitleControl m_dialogBanner;

        protected Brareza.TaskManagement.UI.Controls.CreateNewTaskControl m_createNewControl;
        protected Brareza.TaskManagement.UI.Controls.DialogBannerBottomControl m_okCancel;
        protected Brareza.TaskManagement.UI.Controls.TaskManagementPersonalizationControl m_basePersonalization;

        protected NSClassGuid ClassFilter
        {
            get
            {
                return new NSClassGuid(this.Request.Params["classFilter"]);
            }
        }

        /// <summary>
        /// The ItemGuid parameter wins; when it is absent or empty the selected task type's
        /// DefaultFolderGuid is used, so this is read only after a type has been chosen, in
        /// ButtonOK_Click.
        /// </summary>
        protected NSItemGuid NewItemFolder
        {
            get
            {
                string folderGuid = this.Request.Params["ItemGuid"];
                if (String.IsNullOrEmpty(folderGuid))
                {
                    return new NSItemGuid(m_createNewControl.TaskEditControl.TaskType.DefaultFolderGuid);

                }
                else
                {
                    return new NSItemGuid(folderGuid);
                }
            }
        }

        protected NSInterfaceGuid IncludeInterfaceGuid
        {
            get
            {
                string IncludeInterfaceGuid = this.Request.Params["IncludeInterfaceGuid"];
                // A missing or empty parameter yields NSInterfaceGuid.EmptyInterface; the exclude
                // property below follows the same rule.
                if (String.IsNullOrEmpty(IncludeInterfaceGuid))
                    return NSInterfaceGuid.EmptyInterface;
                else
                    return new NSInterfaceGuid(IncludeInterfaceGuid);
            }
        }

        protected NSInterfaceGuid ExcludeInterfaceGuid
        {
            get
            {
                string ExcludeInterfaceGuid = this.Request.Params["ExcludeInterfaceGuid"];
                if (String.IsNullOrEmpty(ExcludeInterfaceGuid))
                    return NSInterfaceGuid.EmptyInterface;
                else
                    return new NSInterfaceGuid(ExcludeInterfaceGuid);
            }
        }

        protected NSItemGuid RootFolderGuid
        {
            get
            {
                string RootFolderGuid = this.Request.Params["RootFolderGuid"];
                // A fixed root folder GUID is used when the parameter is missing or empty.
                if (String.IsNullOrEmpty(RootFolderGuid))
                    return new NSItemGuid("6d9417f5-112b-42d9-902e-9a4eb61e809e");
                else
                    return new NSItemGuid(RootFolderGuid);
            }

        }

        /// <summary>
        /// This indicates whether a the caller is creating a new Task Node during the creation 
        /// of the Task Node or whether it is being called from the basic 'Create New Task'.
        /// </summary>
        protected bool UserCreatableTask
        {
            get
            {
                string CallerGuid = this.Request.Params["Caller"];
                if (!String.IsNullOrEmpty(CallerGuid))
                {
                    // The match is ordinal and case-sensitive, so "usercreatable" gives false.
                    return (String.CompareOrdinal(CallerGuid, "UserCreatable") == 0);
                }
                return false;
            }
        }

        protected bool IsPortalPage
        {
            get
            {
                string isPortalPageGuid = this.Request.Params["PortalPage"];
                if (!String.IsNullOrEmpty(isPortalPageGuid))
                {
                    // Only the exact string "1" counts; "true" or "yes" gives false.
                    return (String.CompareOrdinal(isPortalPageGuid, "1") == 0);
                }
                return false;
            }
        }

        /// <summary>
        /// The filters are pushed into the control here, before OnLoad calls LoadTaskTypesTree,
        /// which it does only after EnsureChildControls has run this method.
        /// </summary>
        protected override void CreateChildControls()
        {
            m_createNewControl.ClassFilter = this.ClassFilter;
            m_createNewControl.IncludeInterfaceGuid = this.IncludeInterfaceGuid;
            m_createNewControl.ExcludeInterfaceGuid = this.ExcludeInterfaceGuid;
            m_createNewControl.RootFolderGuid = this.RootFolderGuid;

            m_okCancel.ConfirmationControl.ButtonOK.Click += new EventHandler(ButtonOK_Click);
            m_okCancel.ConfirmationControl.ButtonCancel.ClientSideOnClick = "return tmCommonCloseDialogWindow();";

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.EnsureChildControls();

            m_createNewControl.LoadTaskTypesTree();
            m_createNewControl.ShowSearch = true;
            // The banner title depends on the PortalPage flag.
            m_dialogBanner.Text = this.IsPortalPage ?
                Resources.GetString("createNewJobOrTask") :
                Resources.GetString("createNewTask");
        }

        /// <summary>
        /// Produces the code passed to tmCommonCloseDialogWindow. A UserCreatable caller gets the
        /// new task's GUID string; any other caller gets "OK", after the session job document has
        /// been changed.
        /// </summary>
        protected string BuildDialogResponse(BrarezaTaskType taskTypeObject, IBaseTask task)
        {
            if (UserCreatableTask)
            {
                return task.Guid.ToString();
            }
            else
            {
                // Since this could be being called from the Condition Dialog, we need to add the new 
                // node to the job.
                string sessionItemName = this.Request.QueryString["sessionItem"];
                // Unlike the condition dialog, this path changes the BaseJobRoot in Session
                // directly rather than a clone.
                BaseJobRoot jobDocument = (BaseJobRoot)System.Web.HttpContext.Current.Session[sessionItemName];
                JobNodeGuid selectedNode = new JobNodeGuid(this.Request.QueryString["selectedNodeGuid"]);
                // A job node of the task type's JobNodeType is created, pointed at the saved task
                // by its GUID, and added under selectedNode.
                IBaseTaskJobNode newJobNode = (IBaseTaskJobNode)Brareza.DotNetLib.Reflection.ObjectCreator.Create(taskTypeObject.JobNodeType);
                newJobNode.TaskVersionGuid = new TaskVersionGuid(task.Guid);
                jobDocument.AddNodeToJob(newJobNode, selectedNode);

                // The return value is stored under the same "<sessionItem>.returnValue" key the
                // condition dialog uses, here built with the two-argument constructor.
                AddJobScriptActionReturnValue returnValue = new AddJobScriptActionReturnValue(newJobNode.JobNodeGuid, jobDocument);
                System.Web.HttpContext.Current.Session[sessionItemName + ".returnValue"] = returnValue;

                return "OK";
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Guid productGuid = Constants.Guids.Product;
            Guid pageGuid;


            // With no task chosen, help uses this page's type GUID. Otherwise it uses the task
            // type item GUID, and the product switches to the task type's product unless that
            // product is TaskServerTasksProduct.
            if (m_createNewControl.TaskEditControl.Task == null)
            {
                pageGuid = typeof(CreateNewTask).GUID;
            }
            else
            {
                pageGuid = m_createNewControl.TaskEditControl.Task.TaskTypeItem.Guid;
                if (m_createNewControl.TaskEditControl.TaskType != null)
                {
                    if (m_createNewControl.TaskEditControl.TaskType.ProductGuid.Equals(Constants.Guids.TaskServerTasksProduct) == false)
                    {
                        productGuid = m_createNewControl.TaskEditControl.TaskType.ProductGuid;
                    }
                }
            }
            m_helpCtrl.ProductID = productGuid.ToString();

            // Guid.ToString gives the hyphenated form, so the page ID has the shape
            // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}".
            m_helpCtrl.PageID = "{" + pageGuid + "}";
        }



        #region event handlers
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // The folder is set before SaveTask because NewItemFolder may fall back to the
                // chosen task type's default folder.
                m_createNewControl.CreateNewItemFolder = NewItemFolder;
                IBaseTask newTask = m_createNewControl.SaveTask();
                string dialogCode;
                dialogCode = BuildDialogResponse(m_createNewControl.TaskEditControl.TaskType, newTask);
                // The dialog code is built from the saved task before the control's session cache
                // is cleared.
                m_createNewControl.ClearSessionCache();
                this.Page.ClientScript.RegisterStartupScript(
                       this.GetType(),
                       "tmCommonCloseDialogWindow",
                       "<script type=\"text/javascript\">tmCommonCloseDialogWindow('" + dialogCode + "');</script>");
                // PageIsClosing is set only after the save and the close script both succeed; an
                // exception skips it and leaves the dialog open.
                this.PageIsClosing = true;
            }
            catch (Exception exception)
            {
                // Validation exceptions show their own message on the edit control; any other
                // exception is logged and shown as a generic save error.
                if (exception is IUIValidationException)
                {
                    m_createNewControl.TaskEditControl.AddMessage(exception.Message, StatusType.Error);
                }
                else
                {
                    Brareza.NS.Logging.EventLog.ReportException("Unexpected exception saving new task", exception);
                    m_createNewControl.TaskEditControl.AddMessage(Resources.GetString("unexpectedTaskSaveError"), StatusType.Error);
                }
            }
        }
        #endregion
    }
}
