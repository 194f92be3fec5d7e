/*
 * Execution instance for UpdateSummaryTask runs. When the instance has Failed, Progress fills the
 * updatesummaryInstanceStatusText resource template with ReturnCode as argument {0}; in every
 * other status it returns the base class's progress text.
 */
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.TaskTypes;
using Brareza.NS.ItemManagement;
using System;


namespace Brareza.TaskManagement.Maintenance
{
    /// <summary>
    /// Execution instance of the update summary task.
    /// </summary>

    public class UpdateSummaryTaskInstance : ServerTaskExecutionInstance 
	{
        public override string Progress
        {
            get
            {
                if (InstanceStatus == TaskInstanceStatus.Failed)
                {
                    return string.Format(Resources.GetString("updatesummaryInstanceStatusText"), ReturnCode);
                }
                return base.Progress;
            }
        }     
	 	


	} 
}
