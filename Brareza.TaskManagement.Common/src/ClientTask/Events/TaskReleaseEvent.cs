/*
 * Marks a task instance as done with a given execution status. Both values are readonly and set
 * once, in the constructor.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.DotNetLib.EventSystem;
using Brareza.TaskManagement.Common.Execution;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
    [Guid( "2961C1B6-F3D6-4152-BB70-FF0C15F8F36E" )]
    internal class TaskReleaseEvent : BaseEvent, ITaskDoneEvent
    {
        #region Fields
        private readonly TaskInstanceGuid _instanceGuid;
        private readonly ExecutionStatus _status;
        #endregion

        #region Constructor
        /// <summary>
        /// Only the Status is taken from the result; its output properties are not kept.
        /// </summary>
        public TaskReleaseEvent( TaskInstanceGuid instanceGuid, ExecutionResult result )
        {
            _instanceGuid = instanceGuid;
            _status = result.Status;
        }
        #endregion

        #region Properties
        public TaskInstanceGuid TaskInstanceGuid
        {
            get { return _instanceGuid; }
        }

        public ExecutionStatus Status
        {
            get { return _status; }
        }
        #endregion
    }
}
