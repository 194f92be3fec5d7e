namespace Brareza.Common.Threading
{
    public delegate void LocalThreadPoolWorkerCallback(LocalThreadPoolWorkerState worker);
}
