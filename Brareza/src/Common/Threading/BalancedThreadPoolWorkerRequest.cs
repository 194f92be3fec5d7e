using System.Threading;

namespace Brareza.Common.Threading
{
    public class BalancedThreadPoolWorkerRequest : UserWorkItem
    {
        public BalancedThreadPoolWorkerRequest(WaitCallback callback, object state, ExecutionContext context)
            : base(callback, state, context)
        {
        }
    }
}
