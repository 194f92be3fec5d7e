/*
 * Edit control for UpdateSummaryTask that has no settings to show or save. It builds no child
 * controls. SaveTaskValues and ResetControl only keep the task in m_task and call methods that
 * ensure the empty child set, while ControlDescription supplies its text from resources.
 */
using System;
using System.Web.UI.WebControls;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Configuration;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS.DataAccessLayer;
using System.Data;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.DisplayTypes;
using System.Runtime.InteropServices;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Maintenance
{
    /// <summary>
    /// Edit control for the update summary task.
    /// </summary>
    [Guid("36971D69-F11D-430c-AD49-279AE2D06D14")]
    public class UpdateSummaryTaskEditControl : WebControl, System.Web.UI.INamingContainer, ITaskEditControl
    {
        static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(UpdateSummaryTaskEditControl));
        /// <summary>
        /// Holds the last task passed to SaveTaskValues or ResetControl; null until one of them
        /// runs.
        /// </summary>
        protected UpdateSummaryTask m_task = null;

        public UpdateSummaryTaskEditControl()
        {

        }

        private void SetInitialValues()
        {
            EnsureChildControls();
        }

        private void SaveTask()
        {
            EnsureChildControls();
        }

        /// <summary>
        /// Overwrite load handler to ensure child controls created.
        /// </summary>
        /// <param name="e">Standard <see cref="EventArgs"/>.<br/></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
        }

        /// <summary>
        /// Standard control overwrite.
        /// </summary>
        protected override void CreateChildControls()
        {

        }

        /// <summary>
        /// Standard interface method.
        /// </summary>
        public void SetTaskInstance(IBaseTask task)
        {

        }

        /// <summary>
        /// Standard interface method.
        /// </summary>
        public void SaveTaskValues(IBaseTask task)
        {
            // The cast throws InvalidCastException for any other task type, so only
            // UpdateSummaryTask instances are accepted here and in ResetControl.
            m_task = (UpdateSummaryTask)task;
            SaveTask();
        }

        /// <summary>
        /// Standard interface method.
        /// </summary>
        public void ResetControl(IBaseTask task)
        {
            m_task = (UpdateSummaryTask)task;
            SetInitialValues();
        }

        /// <summary>
        /// Standard interface method.
        /// </summary>
        public string ControlDescription
        {
            get
            {
                return Resources.GetString("UpdateSummaryTaskOptions");
            }
        }
    }
}
