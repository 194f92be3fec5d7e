/*
 * Supplies the progress text for an execution instance of the previous-return-value condition
 * task. When the agent finished the job with a false or true condition result, Progress returns
 * the matching localized string. For any other status it falls back to the base class's progress
 * text.
 */
using System;
using System.Data;

using Brareza.NS;
using Brareza.NS.Security;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.ServerTasks;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions
{
	/// <summary>
	/// Execution instance for the previous return value condition client task
	/// </summary>
	public class ClientPreviousReturnValueTaskInstance : ClientTaskExecutionInstance
	{
		/// <summary>
		/// Gets the progress.
		/// </summary>
		/// <value>The progress.</value>
		public override string Progress
		{
            get
            {
                switch( InstanceStatus )
                {
                    case TaskInstanceStatus.InstanceAgentCompletedJobFalse:
                        return Resources.GetString( "conditionFalse" );
                    case TaskInstanceStatus.InstanceAgentCompletedJobTrue:
                        return Resources.GetString( "conditionTrue" );
                    default:
                        return base.Progress;
                }
            }
		}

	}
}
