/*
 * An event with no data, so the event type alone is the message.
 */
using Brareza.DotNetLib.EventSystem;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
    public class TaskWakeupEvent : BaseEvent
    {
        public TaskWakeupEvent(){}
    }
}
