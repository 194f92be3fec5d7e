namespace Brareza.Common.Threading
{
    public class LocalThreadPoolWorkerState : ThreadPoolWorkerState<UserWorkItem>
    {
    }
}
