using System;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.ServerTasks
{
    /// <summary>
    /// The server task manager's cache of the server task instances it runs, loaded from the database.
    /// </summary>
    public class ServerTaskInstanceCache : BaseTaskInstanceCache
    {
        protected override IBaseTaskExecutionInstance LoadTaskInstance(TaskInstanceGuid taskInstanceGuid)
        {
            try
            {
                return TaskExecutionInstance.GetTaskInstance(taskInstanceGuid);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to load the server task instance " + taskInstanceGuid, ex);
                return null;
            }
        }
    }
}
