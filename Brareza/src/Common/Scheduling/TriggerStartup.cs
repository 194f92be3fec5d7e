namespace Brareza.Common.Scheduling
{
    public class TriggerStartup : Trigger
    {
        internal override RepeatType Kind
        {
            get { return RepeatType.Startup; }
        }

        internal override int OldType
        {
            get { return 6; }
        }
    }
}
