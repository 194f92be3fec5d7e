/*
 * Signals that a task finished, carrying its output values, and wakes the parent instance. It is
 * built either from output values alone, which leaves Status at its default, or from an
 * ExecutionResult, which supplies both the outputs and the Status. IsOutputSuccess reads the
 * Success output and returns true only when that value is the boolean true.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.DotNetLib.Collections;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	[Guid( "0E2EC5F6-FB4F-4ef4-BADB-1E5F81F2EA51" )]
    public class TaskCompleteEvent : TaskEvent, ITaskDoneEvent, IWakeupTaskInstance
    {
        protected ParameterValueCollection m_OutputProperties;
        public ParameterValueCollection OutputProperties { get { return m_OutputProperties; } }

        public TaskCompleteEvent(TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentInstanceGuid, 
			JobNodeGuid jobNodeGuid, ParameterValueCollection outputProperties)
			: base( taskInstanceGuid, parentInstanceGuid, jobNodeGuid )
		{
            m_OutputProperties = outputProperties;
		}

        public TaskCompleteEvent(TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentInstanceGuid, 
                                 JobNodeGuid jobNodeGuid, Execution.ExecutionResult result)
            : this(taskInstanceGuid, parentInstanceGuid, jobNodeGuid, result.OutputProperties)
        {
            // Assigned after the chained constructor, which has no status parameter.
            this.m_status = result.Status;
        }

        #region IWakeupTaskInstance

        public TaskInstanceGuid WakeupTaskInstanceGuid
        {
            get { return this.m_parentTaskInstanceGuid; }
        }

        #endregion
    }

    internal static class TaskCompleteEventExtensions
    {
        /// <summary>
        /// Check OutputProperties for Success = true
        /// </summary>
        public static bool IsOutputSuccess( this TaskCompleteEvent me )
        {
            if ( me == null || me.OutputProperties == null )
            {
                return false;
            }

            object success;

            if ( !me.OutputProperties.TryGetValue( OutputPropertyConstants.Success, out success ) )
            {
                return false;
            }

            return success is bool && ( bool )success;
        }
    }
}
