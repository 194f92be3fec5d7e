using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	///  Defines threadpool's priorities available for the client.
	/// </summary>
	public enum SellarixThreadPoolWorkItemPriorityEx
	{
		/// <summary>
		/// Requires better access to the workitems queue.
		/// </summary>
		Higher = 0,
		/// <summary>
		/// Access without taking control of quueue.
		/// </summary>
        Normal = 1,
		/// <summary>
		/// Acess to the quueu is rather low.
		/// </summary>
        Lower = 2,
		/// <summary>
		/// Lowest priority to the threadpool.
		/// </summary>
        Lowest = 3
	}

    /// <summary>
    /// Defines a common interface of threadpools.
    /// </summary>
    [Guid("7BAB06F3-17FE-4062-8A79-FBD0B3353B27")]
    public interface ISellarixThreadPool : ISellarixUnique
    {
        /// <summary>
        /// Name of the thread pool.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the number of the queued work items that are waiting to be processed.
        /// </summary>
        int QueuedWorkItemCount { get; }

        /// <summary>
        /// Minimum number of threads in the pool.
        /// </summary>
        int MinimumThreadCount { get; }

        /// <summary>
        /// Maximum number of active threads in the pool.
        /// </summary>
        int MaximumThreadCount { get; }

        /// <summary>
        /// Gets the number of the current worker threads in the thread pool.
        /// </summary>
        int CurrentWorkerThreadCount { get; }

        /// <summary>
        /// Queues a user work item to the thread pool; does not capture the stack.
        /// </summary>
        /// <param name="waitCallback">A callback that will be passed <paramref name="state">state</paramref> as a parameter.
        /// Should have corrent exception handling as an exception will be ignored in
        /// the thread of the pool and may cause problems.</param>
        /// <param name="state">parameter of the delegate</param>
        /// <param name="priority">Thread priority of the queued delegate.</param>
        /// <returns></returns>
        bool QueueUserWorkItem(WaitCallback waitCallback, object state, ThreadPriority priority);
    }
}
