using System.Threading;

namespace Brareza.Common.Threading
{
    public interface ISmpThreadPool
    {
        bool QueueUserWorkItem(WaitCallback callback, object state);
    }
}
