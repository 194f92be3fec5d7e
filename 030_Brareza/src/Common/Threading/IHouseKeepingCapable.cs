namespace Brareza.Common.Threading
{
    public interface IHouseKeepingCapable
    {
        long LastHouseKeepingTime { get; set; }

        bool ReadyForHouseKeeping { get; }

        void DoHouseKeeping();
    }
}
