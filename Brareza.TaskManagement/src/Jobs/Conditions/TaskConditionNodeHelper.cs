using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    /// <summary>
    /// Base class for helpers that describe and edit condition nodes of a job.
    /// </summary>
    [Guid("ddf63987-0fce-4dfb-bcb3-c5726f48add3")]
    public abstract class TaskConditionNodeHelper
    {
        /// <summary>
        /// Kept protected because only derived helpers are created.
        /// </summary>
        protected TaskConditionNodeHelper()
        {
        }

        /// <summary>
        /// Builds the text shown for a condition node. The job root comes first so that conditions
        /// edited but not yet saved in the job override the stored task.
        /// </summary>
        public abstract string GetDescription(JobConditionDescriptionType type, BaseJobRoot root, TaskVersionGuid conditionTaskGuid, JobNodeGuid nodeGuid);

        /// <summary>
        /// An empty string means the condition has no edit page.
        /// </summary>
        public virtual string GetEditUrl(TaskVersionGuid conditionTaskGuid)
        {
            return string.Empty;
        }
    }
}
