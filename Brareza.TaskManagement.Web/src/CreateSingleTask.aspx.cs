/*
 * Hosts a dialog that creates one task of the type named on the query string. CreateChildControls
 * wires the OK handler and loads that task type into the edit control when it holds none. OnLoad
 * then reads the type for the help IDs and the banner title, so the type must be set before OnLoad
 * runs. On OK the edit control saves into the folder taken from the request, the dirty flag and
 * session cache are cleared, and then either the browser is redirected to the new task or client
 * script closes the dialog with the task's GUID. Validation errors show as status messages; other
 * errors are logged first.
 */
using System;

using System.Collections;


using System.Data;

using System.Web;

using System.Web.Security;

using System.Web.UI;

using System.Web.UI.HtmlControls;

using System.Web.UI.WebControls;

using System.Web.UI.WebControls.WebParts;



namespace Brareza.TaskManagement.Web

{
    using Brareza.TaskManagement.TaskTypes;

    using Brareza.TaskManagement.UI;

    using Brareza.TaskManagement.Common;

    using Brareza.TaskManagement.UI.Exceptions;



    using Brareza.TaskManagement.UI.Controls;

    using Brareza.WebControls;

    using Brareza.Common;

    using Brareza.NS;

    using Brareza.NS.ItemManagement;

    using Brareza.NS.Logging;

    using Brareza.NS.Utilities;



    [System.Runtime.InteropServices.Guid("B492BE74-BFD8-4698-B792-E19CE7D64AE1")]

    public class CreateSingleTask : BrarezaPageInstanceCachePage

    {

        protected System.Web.UI.HtmlControls.HtmlForm m_mainForm;

        protected HelpControl m_helpCtrl;
        protected VirtualWindowManagerControl windowManager;
        protected PageDirtyControl m_basePageDirtyCtrl;
        protected Brareza.DotNetLib.UI.WebControls.SectionLayoutControl m_createNewLayout;
        protected DialogTitleControl m_dialogBanner;
        protected Brareza.TaskManagement.UI.Controls.CreateNewTaskEditControl m_createNewTaskEditControl;
        protected Brareza.TaskManagement.UI.Controls.DialogBannerBottomControl m_okCancel;
        protected Brareza.TaskManagement.UI.Controls.TaskManagementPersonalizationControl m_basePersonalization;



        /// <summary>
        /// Required value. A missing or empty TaskTypeGuid throws instead of quietly yielding
        /// Guid.Empty, and a malformed value makes the Guid constructor throw FormatException.
        /// </summary>
        protected Guid TaskTypeGuid

        {

            get

            {

                string pendingGuid = Request.QueryString["TaskTypeGuid"];

                if (string.IsNullOrEmpty(pendingGuid))

                {

                    throw new Exception("This page requires a TaskTypeGuid on the query string");

                }



                return new Guid(pendingGuid);

            }

        }



        /// <summary>
        /// Only the key's presence is tested and its value is never read, so GoToTaskWhenDone=0
        /// still turns redirection on.
        /// </summary>
        private bool GoToTaskWhenDone

        {

            get

            {

                return Request.QueryString["GoToTaskWhenDone"] != null;

            }

        }



        /// <summary>
        /// The fallback reads the task type's name from the edit control, so this needs the type
        /// already loaded by CreateChildControls. Otherwise the "title" string stored under the
        /// given GUID is looked up.
        /// </summary>
        protected string PageTitleString

        {

            get

            {

                string titleStringGuid = Request.QueryString["PageTitleStringGuid"];

                if (string.IsNullOrEmpty(titleStringGuid))

                {

                    return m_createNewTaskEditControl.TaskType.Name;

                }



                return StringManager.GetString(new Guid(titleStringGuid), "title");

            }

        }



        /// <summary>
        /// Request.Params searches the query string, form, cookies and server variables. Without an
        /// ItemGuid the task goes into the task type's default folder.
        /// </summary>
        protected NSItemGuid NewItemFolder

        {

            get

            {

                string itemGuid = Request.Params["ItemGuid"];

                if (string.IsNullOrEmpty(itemGuid))

                {

                    return new NSItemGuid(m_createNewTaskEditControl.TaskType.DefaultFolderGuid);

                }



                return new NSItemGuid(itemGuid);

            }

        }



        /// <summary>
        /// True only when Caller is exactly "UserCreatable" under ordinal, case-sensitive
        /// comparison, so "usercreatable" gives false.
        /// </summary>
        protected bool UserCreatableTask

        {

            get

            {

                string sCaller = Request.Params["Caller"];

                return (string.IsNullOrEmpty(sCaller) == false && string.CompareOrdinal(sCaller, "UserCreatable") == 0);

            }

        }



        protected override void CreateChildControls()

        {

            base.CreateChildControls();

            this.m_okCancel.ConfirmationControl.ButtonOK.Click += this.OK_Click;

            // Cancel is handled in the browser alone: the click passes an escaped canceled
            // dialog-result element to the close function and does not post back.
            this.m_okCancel.ConfirmationControl.ButtonCancel.ClientSideOnClick = "return tmCommonCloseDialogWindow('" + Brareza.Common.Escaping.Escape("<dialog result=\"canceled\"/>") + "');";



            // The type is loaded only when the control doesn't already hold one, so TaskTypeGuid
            // is read, and can throw, only in that case.
            if (this.m_createNewTaskEditControl.TaskType == null)

            {

                this.m_createNewTaskEditControl.TaskType = (BrarezaTaskType)Item.GetItem(this.TaskTypeGuid);

            }

        }



        protected override void OnLoad(EventArgs e)

        {

            base.OnLoad(e);

            // Forces CreateChildControls to have run so the task type is loaded before the lines
            // below dereference it.
            this.EnsureChildControls();

            // The help page ID is the type GUID in default hyphenated form wrapped in braces,
            // giving "{xxxxxxxx-xxxx-...}".
            this.m_helpCtrl.PageID = string.Format("{{{0}}}", this.m_createNewTaskEditControl.TaskType.Guid);

            this.m_helpCtrl.ProductID = this.m_createNewTaskEditControl.TaskType.ProductGuid.ToString();



            this.m_dialogBanner.Text = PageTitleString;

        }



        /// <summary>
        /// The result is the task's GUID in default hyphenated form, and it becomes the argument of
        /// the client close call.
        /// </summary>
        protected string BuildDialogResponse(BrarezaTaskType taskTypeObject, IBaseTask task)

        {

            return task.Guid.ToString();

        }



        private void OK_Click(object sender, EventArgs e)

        {

            try

            {

                // The target folder must be set before SaveTask so the new item is created there.
                this.m_createNewTaskEditControl.CreateNewItemFolder = this.NewItemFolder;

                IBaseTask taskInstance = this.m_createNewTaskEditControl.SaveTask();

                // Reached only after SaveTask returns, so the page stays marked dirty when saving
                // throws.
                this.m_basePageDirtyCtrl.Dirty = false;

                string response = BuildDialogResponse(this.m_createNewTaskEditControl.TaskType, taskInstance);



                // Runs only after a successful save; on failure the cached edits are left in place
                // for another attempt.
                this.m_createNewTaskEditControl.ClearSessionCache();



                if (this.GoToTaskWhenDone)

                {

                    // Response.Redirect ends the request with a ThreadAbortException, which the
                    // first catch below rethrows.
                    this.Response.Redirect(((IItemPresentation)taskInstance).GetUrl(new Hashtable()));

                }

                else

                {

                    // The startup script runs when the response renders in the browser and closes
                    // the dialog with the new task's GUID as its result.
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "tmCommonCloseDialogWindow", "<script type=\"text/javascript\">tmCommonCloseDialogWindow('" + response + "');</script>");



                    this.PageIsClosing = true;

                }

            }

            catch (System.Threading.ThreadAbortException)

            {

                // Rethrown so the abort raised by Response.Redirect isn't logged and reported as a
                // save failure by the general handler.
                throw;

            }

            catch (Exception ex)

            {

                // Validation exceptions carry messages meant for the user and are shown as is. Any
                // other exception is logged and replaced by a generic localized message.
                if (ex is IUIValidationException)

                {

                    this.m_createNewTaskEditControl.AddMessage(ex.Message, StatusType.Error);

                }

                else

                {

                    EventLog.ReportException("Unexpected exception saving new task", ex);

                    this.m_createNewTaskEditControl.AddMessage(Resources.GetString("unexpectedTaskSaveError"), StatusType.Error);

                }

            }

        }

    }

}
