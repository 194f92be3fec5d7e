/*
 * Redirects the browser to a task instance's status drill-down page after access checks. OnInit
 * reads TaskInstanceGuid and Operation from the request, loads the instance, demands Read
 * permission on its resource and requires the task to be viewable. Any exception thrown there goes
 * to the page Error handler, which logs it and redirects to the unauthorized-access page or the
 * generic ExceptionPage.
 */
using System;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.Web
{
    public class TaskInstanceRedirect : BrarezaPage
    {
        public TaskInstanceRedirect()
        {
            // The handler is attached in the constructor, so it is in place before OnInit can
            // throw.
            this.Error += new EventHandler(this.OnTaskInstanceRedirectPageError);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            string guidText = this.Request.Params["TaskInstanceGuid"];

            if (string.IsNullOrEmpty(guidText))
                throw new Exception("No TaskInstanceGuid specified on the URL.");

            TaskInstanceGuid taskInstanceGuid = new TaskInstanceGuid(guidText);

            string operation = this.Request.Params["Operation"];

            if (string.IsNullOrEmpty(operation))
                throw new Exception("No Operation specified on URL.");

            ITaskExecutionInstance taskInstance = TaskExecutionInstance.GetTaskInstance(taskInstanceGuid);

            if (!SecurityCache.Demand(taskInstance.ResourceGuid.Guid, SecurityPermissionConstant.Read))
                throw new BrireRenSecurityException("User doesn't have permission to view the computer related to this instance.");

            IBaseTask task = (IBaseTask)VersionItem.GetVersion(taskInstance.TaskVersionGuid);

            if (!task.UserCanView)
                throw new BrireRenSecurityException("User doesn't have permission to view the task related to this instance.");

            // The comparison ignores case, so "drilldown" and "DRILLDOWN" also match; any other
            // operation throws.
            if (string.Compare(operation, "Drilldown", true) == 0)
                Redirect(taskInstance.StatusDrilldownUrl);
            else
                throw new Exception(string.Format("Unkown operation \"{0}\"", operation));
        }

        private void Redirect(string url)
        {
            EventLog.ReportInfo(string.Format("TaskInstanceRedirect.Redirect(): {0}", url));
            Response.Redirect(url);
        }

        /// <summary>
        /// Security-related exception types send the user to UnauthorizedAccess.aspx. Everything
        /// else, including missing parameters, goes to ExceptionPage.aspx without a CustomMessage,
        /// so that page shows its default text.
        /// </summary>
        protected virtual void OnTaskInstanceRedirectPageError(object sender, EventArgs e)
        {
            Exception exception = Server.GetLastError();

            EventLog.ReportException("Unhandled error on page", exception);

            if (exception is BrireRenUnauthorizedAccessException || exception is BrireRenSecurityException)
            {
                Response.Redirect("/Brareza/TaskManagement/UnauthorizedAccess.aspx");
            }
            else
            {
                Response.Redirect("/Brareza/TaskManagement/ExceptionPage.aspx");
            }
        }
    }
}
