/*
 * Declares serializable event classes that carry only a task instance guid and a resource guid,
 * passed unchanged to BrarezaServerStatusEvent through the abstract ClientTaskIntermediateEvent.
 * The subclasses add no fields or logic, so a receiver tells them apart only by their type. Each
 * also offers a parameterless constructor. TaskStartedEvent instead extends TaskEvent and also
 * takes a parent instance guid and a job node guid.
 */
using System;
using System.Data.Common;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
    /// <summary>
    /// Being abstract, this class is never created directly; it adds no state to the base and only
    /// groups the intermediate events under one type.
    /// </summary>
    [Serializable]
    public abstract class ClientTaskIntermediateEvent : BrarezaServerStatusEvent
    {
        public ClientTaskIntermediateEvent(TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid)
            : base( taskInstanceGuid, resourceGuid) {}

        /// <summary>
        /// With no arguments, the guids are left to whatever the base's parameterless constructor
        /// sets.
        /// </summary>
        public ClientTaskIntermediateEvent()
        { 
        }
    }

    [Serializable]
    public class ClientTaskSentIntermediateEvent : ClientTaskIntermediateEvent
    {
        public ClientTaskSentIntermediateEvent(TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid)
            : base( taskInstanceGuid, resourceGuid) { }

        public ClientTaskSentIntermediateEvent()
        { 
        }
    }

    [Serializable]
    public class ClientTaskStatusReceivedIntermediateEvent : ClientTaskIntermediateEvent
    {
        public ClientTaskStatusReceivedIntermediateEvent(TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid)
            : base( taskInstanceGuid, resourceGuid) { }

        public ClientTaskStatusReceivedIntermediateEvent()
        { 
        }
    }

    [Serializable]
    public class ClientTaskWaitingForMaintenanceWindowEvent : ClientTaskIntermediateEvent
    {
        public ClientTaskWaitingForMaintenanceWindowEvent( TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid )
            : base(taskInstanceGuid, resourceGuid)
        { }

        public ClientTaskWaitingForMaintenanceWindowEvent()
        { 
        }
    }

    /// <summary>
    /// The job notification events share the same base and data as the task events above, so only
    /// their type distinguishes them.
    /// </summary>
    [Serializable]
    public class ClientJobNotificationSentEvent : ClientTaskIntermediateEvent
    {
        public ClientJobNotificationSentEvent(TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid) : base(taskInstanceGuid, resourceGuid)
        {
        }
        public ClientJobNotificationSentEvent()
        {
        }
    }

    [Serializable]
    public class ClientJobNotificationUserDeferredEvent : ClientTaskIntermediateEvent
    {
        public ClientJobNotificationUserDeferredEvent(TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid) : base(taskInstanceGuid, resourceGuid)
        {
        }
        public ClientJobNotificationUserDeferredEvent()
        {
        }
    }

    [Serializable]
    public class ClientJobNotificationAutoDeferredEvent : ClientTaskIntermediateEvent
    {
        public ClientJobNotificationAutoDeferredEvent(TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid) : base(taskInstanceGuid, resourceGuid)
        {
        }
        public ClientJobNotificationAutoDeferredEvent()
        {
        }
    }


    /// <summary>
    /// This class has no parameterless constructor, so every instance is built with all three
    /// guids.
    /// </summary>
    public class TaskStartedEvent:TaskEvent{
        public TaskStartedEvent(TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentInstanceGuid, JobNodeGuid jobNodeGuid)
            : base(taskInstanceGuid, parentInstanceGuid, jobNodeGuid) {
        }
    }
}
