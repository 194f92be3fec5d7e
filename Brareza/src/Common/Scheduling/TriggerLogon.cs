namespace Brareza.Common.Scheduling
{
    public class TriggerLogon : Trigger
    {
        internal override RepeatType Kind
        {
            get { return RepeatType.Logon; }
        }

        internal override int OldType
        {
            get { return 7; }
        }
    }
}
