/*
 * Execution instance for server jobs, which always report that they have child instances. Its
 * progress text switches to child instance counts once any children exist, and its status detail
 * is shown by the job status control, identified by that control type's Guid. Exception messages
 * are left to the base class except for NoComputersAssignedToTaskException, whose message comes
 * from this class's resources keyed by the exception type name, ignoring the exception text.
 */
using System;
using Brareza.DotNetLib.Collections;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI.TaskControls;

namespace Brareza.TaskManagement.Jobs
{
    [System.Runtime.InteropServices.Guid("540c2528-6705-408f-93a3-f628ed2e5304")]
    public class ServerJobExecutionInstance : ServerTaskExecutionInstance
    {
        private static readonly BrarezaResourceManager _rm;

        public override TaskInstanceDetailControlClassGuid TaskInstanceStatusDetailControl =>
            new TaskInstanceDetailControlClassGuid(typeof(ServerJobStatusControl).GUID);

        public override string Progress
        {
            get
            {
                // With zero or fewer children the base progress text is used unchanged.
                if (ChildInstancesTotal <= 0)
                {
                    return base.Progress;
                }
                return this.GetChildInstancesCountsStatusText(true, true);
            }
        }

        protected override bool HasChildInstances => true;

        static ServerJobExecutionInstance()
        {
            _rm = BrarezaResourceManager.GetResourceManager(typeof(ServerJobExecutionInstance));
        }

        protected override string GetExceptionMessage(string exceptionType, string exceptionText, ParameterValueCollection outputProperties)
        {
            // Ordinal comparison, so only an exact, case-sensitive type name takes the resource
            // message.
            if (string.CompareOrdinal(exceptionType, "NoComputersAssignedToTaskException") != 0)
            {
                return base.GetExceptionMessage(exceptionType, exceptionText, outputProperties);
            }
            return _rm.GetString(exceptionType);
        }
    }
}
