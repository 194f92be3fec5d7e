namespace Brareza.Common.Threading
{
    public enum EWorkerReason
    {
        LocalThreadPool_Fixed,
        LocalThreadPool_QueueGrowth,
        LocalThreadPool_Other,
        BalancedThreadPool_Eco,
        BalancedThreadPool_QueueGrowth
    }
}
