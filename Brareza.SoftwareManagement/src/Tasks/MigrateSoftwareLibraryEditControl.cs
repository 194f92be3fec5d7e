/*
 * Web edit control paired with MigrateSoftwareLibrary in the task UI. It keeps the task handed to
 * it through ITaskEditControl, adds no child controls of its own beyond the base ones, and writes
 * nothing back when asked to save, so it never changes the task's settings.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;

namespace Brareza.SoftwareManagement.Tasks
{
    [Guid("8d437f59-a6e5-4daa-a04c-18f3b4ba654c")]
    public class MigrateSoftwareLibraryEditControl : WebControl, ITaskEditControl
    {
        /// <summary>
        /// Null until SetTaskInstance or ResetControl supplies a task.
        /// </summary>
        protected MigrateSoftwareLibrary m_task = null;

        #region Event Handlers
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad (e);

            // Builds child controls during load if they have not been created yet.
            EnsureChildControls();
        }

        #endregion

        #region Implement ITaskEditControl
        public void SetTaskInstance(IBaseTask task)
        {
            // The cast throws InvalidCastException if the task is not a MigrateSoftwareLibrary.
            m_task = ((MigrateSoftwareLibrary)(task));
        }

        public void SaveTaskValues(IBaseTask task)
        {
        }

        public void ResetControl(IBaseTask task)
        {
            m_task = ((MigrateSoftwareLibrary)(task));

        }

        public string ControlDescription
        {
            get
            {
                return "Software Settings";
            }
        }
        #endregion

        #region Control Layout
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }
        #endregion
    }
}
