/*
 * Holds a queued unit of work for the pool and the wait that an idle pool worker performs. A work
 * item pairs a state object with the callback that receives it and a thread priority, BelowNormal
 * by default. WaitWorkerRequest waits in slices of step milliseconds. Between slices it checks for
 * shutdown, the stop event and queued items, and it sleeps on the syncRoot monitor so that a Pulse
 * can wake it early.
 */
using System;
using System.Linq;

using System.Threading;

namespace Brareza.DotNetLib.Threading
{
    public class SellarixThreadPoolWorkItem
    {
        public object            m_work;
        public WaitCallback      m_callback;
        public ThreadPriority    m_priority;

        // Default priority
        public SellarixThreadPoolWorkItem(
            object        work,
            WaitCallback  callback)
        {
            m_work      = work;
            m_callback  = callback;
            m_priority  = ThreadPriority.BelowNormal;
        }

        public SellarixThreadPoolWorkItem(
            object           work,
            WaitCallback     callback,
            ThreadPriority   priority)
        {
            m_work      = work;
            m_callback  = callback;
            m_priority  = priority;
        }
    }

    static class SellarixThreadPoolExtensions
    {
        // Wait number of milliseconds or a request appears
        public static int WaitWorkerRequest(
            this ISellarixThreadPool  host,
            object                syncRoot,
            WaitHandle            stopEvent,
            int                   ms,
            int                   step,
            int                   queued)
        {
            // Example: ms 1000 and step 300 give 3 slices, about 900 ms in all; a step larger than
            // ms still gives one slice.
            int numberOfSteps = Math.Max(1, ms / step);
            for (int i = 0; i < numberOfSteps; i++)
            {
                // If we are shutting down or the stop event is set
                if (SellarixPerformance.IsShuttingDown || (stopEvent != null && stopEvent.WaitOne(0, false)))
                {
                    return 0; // Exit
                }
                if (host.QueuedWorkItemCount > 0)
                {
                    return queued; // Ok
                }
                // The count is checked again under the lock, so an item added just before
                // Monitor.Wait is seen rather than waited past.
                lock (syncRoot)
                {
                    if (host.QueuedWorkItemCount > 0)
                    {
                        return queued;
                    }
                    // A pulse on syncRoot returns queued even when no item is counted yet.
                    if (Monitor.Wait(syncRoot, step, true))
                    {
                        return queued;
                    }
                }
            }
            // The result is 0 for stop, queued for work, and WaitHandle.WaitTimeout when the full
            // wait passed empty.
            return (host.QueuedWorkItemCount > 0) ? queued : WaitHandle.WaitTimeout;
        }
    }
}
