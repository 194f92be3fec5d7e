namespace Brareza.Common.Threading
{
    public class BalancedThreadPoolWorkerState : ThreadPoolWorkerState<BalancedThreadPoolWorkerRequest>
    {
        internal bool Retired;
    }
}
