/*
 * Runs NS message callbacks on one shared queue thread and also offers a keyed, throttled action
 * runner. Enqueue pairs a message with a typed callback, and the runner's PerformWork later
 * invokes that callback with the message. Both runners are created lazily through Singleton
 * instances, and Start must be called to run the queue thread. The queue reports itself paused for
 * as long as NS messaging is paused.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.Common.Singletons;
using Brareza.Common.Threading;
using Brareza.Diagnostics.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.Threading;

namespace Brareza.TaskManagement.Messaging
{
    internal static class TaskServerNsMessageProcessor
    {
        private static readonly Singleton<TaskServerNsMessageProcessorRunner> ProcessorInstance =
            new Singleton<TaskServerNsMessageProcessorRunner>(true,
                () => new TaskServerNsMessageProcessorRunner());

        private sealed class TaskServerNsMessageProcessorRunner :
            NsQueueThreadRunner<Tuple<INSMessage, Action<INSMessage>>>
        {
            public TaskServerNsMessageProcessorRunner() : base("TaskServerNsMessageProcessorRunner",
                new Guid("{A5EF2D4E-3AF8-499A-A3E1-67EA265FCC29}"))
            {
            }

            public override bool IsPaused
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
                get { return NSMessageQueue.IsNSMessagingPaused; }
            }

            /// <summary>
            /// Exceptions from a callback are logged here, so one failing message is not propagated
            /// out of the queue's work loop.
            /// </summary>
            protected override void PerformWork(Tuple<INSMessage, Action<INSMessage>> request)
            {
                try
                {
                    request.Item2(request.Item1);
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to process message: " + request.Item1, ex);
                }
            }
        }

        private static readonly Singleton<ThrottledActionRunner<Guid>> ThrottlerInstance =
            new Singleton<ThrottledActionRunner<Guid>>(true, () =>
                new ThrottledActionRunner<Guid>("TaskServerThrottledActionsRunner",
                    new Guid("{B83E4C4D-1A17-4AB5-BEE9-A435C659AC72}"), GlobalThreadPool.Instance));

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void Start()
        {
            ProcessorInstance.Value.Run(true);
        }

        public static void Enqueue<T>(T message, Action<T> action) where T : INSMessage
        {
            // The typed action is wrapped in an Action<INSMessage> that casts back to T, which
            // lets callers with different message types share one queue. If the runner refuses the
            // item, the message is dropped after a warning.
            if (!ProcessorInstance.Value.Enqueue(Tuple.Create((INSMessage) message, new Action<INSMessage>(m => action.Invoke((T) m))), 100))
                EventLog.ReportWarning("Failed to enqueue message to resource processor: " + message);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void Throttle(Guid guid, Action<Guid> action, int throttleMilliseconds = 5000,
            int slidingMilliseconds = 250,
            int expireMilliseconds = 10000)
        {
            // The defaults of 5000 ms throttle, 250 ms sliding and 10000 ms expiry are passed
            // through unchanged.
            ThrottlerInstance.Value.Add(guid, action, throttleMilliseconds, slidingMilliseconds, expireMilliseconds);
        }
    }
}
