/*
 * Server-side task execution instance contract: it reports a current state, completes with an
 * execution result, and can be marked running with or without updating its start time. A separate
 * internal interface lets an instance update its run summary.
 */
using System;

using Brareza.TaskManagement.Common.Execution;

namespace Brareza.TaskManagement.ServerTasks
{
    [Obsolete("Obsoleted in 8.0. Will be merged with the interface IServerTaskExecutionInstanceV2 in a future release. This interface will stay.")]
    public interface IServerTaskExecutionInstance : Data.ITaskExecutionInstance
    {
        ServerTaskInstanceState CurrentState { get; }

        void CompleteTask(ExecutionResult result);

        [Obsolete("Obsoleted in 8.0. Not used anymore. Will be removed in a future release.")]
        void Sleep(ExecutionResult result);

        void MarkAsRunning(bool updateStartTime);
    }

    internal interface IServerTaskExecutionInstanceRunSummary
    {
        void UpdateTaskInstanceSummary();
    }
}
