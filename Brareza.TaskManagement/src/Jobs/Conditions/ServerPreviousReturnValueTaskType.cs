using System;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    // *** Do not change this guid! it is used to reference this task throughout the system! *** 
    [System.Runtime.InteropServices.Guid("219bd8cc-a9b5-445c-abeb-48126434d833")]
    public class ServerPreviousReturnValueTaskType : BaseServerConditionTaskType, TaskManagement.IConditionTaskType
    {

        #region Overpower
        /// <summary>
        /// An empty string means no large icon.
        /// </summary>
        public override string LargeIconUrl
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Each call returns a new task with an empty condition list.
        /// </summary>
        public override BaseTask OnCreateNew()
        {
            return new ServerPreviousReturnValueTask();
        }
        #endregion
    }
}
