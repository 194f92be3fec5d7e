/*
 * Shows the base server task status with a job status list added. In CreateChildControls it hands
 * the base's TaskInstance to that list and adds the list after the base's own children.
 */
using System.Runtime.InteropServices;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.TaskControls
{
	/// <summary>
	/// Display a status page for the specified task instance (running or completed)
	/// </summary>
    [Guid("37949477-9309-45ae-bdba-00745b32922e")]
    public class ServerJobStatusControl : BasicServerTaskStatusControl
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ServerJobStatusControl));

        /// <summary>
        /// Built without an instance. The instance is assigned in CreateChildControls, before the
        /// list's Load reads it.
        /// </summary>
        protected JobStatusControl m_jobStatus = new JobStatusControl(null);

        public ServerJobStatusControl()
		{
		}

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Assigned before the list is added, so its Load handler sees this instance.
            m_jobStatus.TaskInstance = TaskInstance;
            m_jobStatus.ID = "m_jobStatus";
            Controls.Add(m_jobStatus);
        }
    }
}
