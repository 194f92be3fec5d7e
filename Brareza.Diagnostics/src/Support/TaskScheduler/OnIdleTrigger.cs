namespace Brareza.Diagnostics.Support.TaskScheduler
{
    /// <summary>
    /// Describes a trigger that will launch the associated task when the computer has reached an idle state.
    /// </summary>
    public class OnIdleTrigger : Trigger
    {
        /// <summary>
        /// Constructor for OnIdleTrigger
        /// </summary>
        public OnIdleTrigger()
        {
            // The public constructors create a trigger and fix its type.
            taskTrigger.Type = TaskTriggerType.EVENT_TRIGGER_ON_IDLE;
        }

        /// <summary>
        /// Wraps an existing ITaskTrigger without setting its type here. The same applies to the
        /// other internal constructors.
        /// </summary>
        internal OnIdleTrigger(ITaskTrigger iTrigger)
            : base(iTrigger)
        { }
    }

    /// <summary>
    /// Describes a trigger that will launch the associated task when the operating system starts up.
    /// </summary>
    public class OnSystemStartTrigger : Trigger
    {
        public OnSystemStartTrigger()
        {
            taskTrigger.Type = TaskTriggerType.EVENT_TRIGGER_AT_SYSTEMSTART;
        }

        internal OnSystemStartTrigger(ITaskTrigger iTrigger)
            : base(iTrigger)
        { }
    }

    /// <summary>
    /// Describes a trigger that will launch the associated task when a user has logged in.
    /// </summary>
    public class OnLogonTrigger : Trigger
    {
        public OnLogonTrigger()
        {
            taskTrigger.Type = TaskTriggerType.EVENT_TRIGGER_AT_LOGON;
        }

        internal OnLogonTrigger(ITaskTrigger iTrigger)
            : base(iTrigger)
        { }
    }
}
