/*
 * Shows the parameters of a task node inside a job. Each parameter control is a
 * JobBasedParamPresentationControl that also receives the job document and node GUID.
 * UpdateFromJob stores both, runs the base Update, and then passes them to every control that
 * OnNewParamControl did not already handle during that update.
 */
using System.Collections;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.UI.ParamControls
{
    public class JobBasedParamCollectionControl : ParamCollectionPresentationControl
    {
        protected BaseJobRoot m_jobDocument;

        protected JobNodeGuid m_jobNodeGuid = JobNodeGuid.EmptyNode;

        protected ArrayList m_updatedParams = new ArrayList();

        public JobBasedParamCollectionControl(bool filterInternalParameters)
            : base(filterInternalParameters)
        {
        }

        public int ParameterCount
        {
            get
            {
                // Counts the saved parameter list, which comes either from the last Update that
                // changed the controls or from the list read back in CreateChildControls. Returns
                // 0 when there is no list.
                EnsureChildControls();
                if (m_savedParameterList == null)
                {
                    return 0;
                }
                return m_savedParameterList.Count;
            }
        }

        protected override ParamPresentationControl CreateParamControl()
        {
            return new JobBasedParamPresentationControl();
        }

        protected override void OnNewParamControl(ParamPresentationControl ctrl)
        {
            base.OnNewParamControl(ctrl);
            ((JobBasedParamPresentationControl)ctrl).UpdateFromJob(m_jobDocument, m_jobNodeGuid);
            // Recorded so UpdateFromJob does not update this control a second time.
            m_updatedParams.Add(ctrl);
        }

        public void UpdateFromJob(BaseJobRoot jobDocument, JobNodeGuid jobNodeGuid, BaseTask task, ParameterValueCollection parameterValues, bool forceResetValues)
        {
            EnsureChildControls();
            // Both fields are set before Update, because AddParamControl calls OnNewParamControl
            // during Update and that reads them.
            m_jobDocument = jobDocument;
            m_jobNodeGuid = jobNodeGuid;
            Update(new TaskVersionGuid(task.VersionGuid.Guid), parameterValues, forceResetValues);
            // The cast holds because CreateParamControl is overridden here, and the base class
            // builds every control through CreateParamControl.
            foreach (JobBasedParamPresentationControl control in m_paramList.Values)
            {
                if (!m_updatedParams.Contains(control))
                {
                    control.UpdateFromJob(jobDocument, jobNodeGuid);
                }
            }
        }
    }
}
