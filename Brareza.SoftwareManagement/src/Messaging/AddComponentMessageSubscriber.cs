/*
 * Collects the Guids of newly added software resources from SoftwareResourceAddedMsg messages and
 * hands them in batches to AddComponentMessageProcessor on one dedicated background thread. The
 * public subscriber forwards each Guid to a single static AddComponentMessageSubscriberInternal.
 * Its Rx pipeline buffers the Guids, stops once the platform begins shutting down and runs each
 * batch inside an admin database context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.Profiling.Threading;
using Brareza.SoftwareManagement.DataAccess;

namespace Brareza.SoftwareManagement.Messaging
{
    [Guid("45F4DAEA-8498-4232-96FD-9F7CC969302A")]
    public sealed class AddComponentMessageSubscriber : NSMessageSubscriber
    {
        /// <summary>
        /// Declared before MessageSubscriberInternal because static fields initialize in text
        /// order, and that field takes its ProcessMessages method group from this instance.
        /// </summary>
        private static readonly AddComponentMessageProcessor MessageProcessor = new AddComponentMessageProcessor
        {
            DataAccessLayer = new DataAccess.InventoryDataAccessImp(),
            NsFrameworkBridge = new NsFrameworkBridgeImpl(),
        };

        /// <summary>
        /// The cancellation stream checks the shutdown flag once a second and fires on the first
        /// tick where it is set. The thread wrapper runs the whole processing loop inside one admin
        /// database context and logs start and finish when logging is verbose.
        /// </summary>
        private static readonly AddComponentMessageSubscriberInternal MessageSubscriberInternal = 
            new AddComponentMessageSubscriberInternal(
                MessageProcessor.ProcessMessages,
                Observable.Interval(TimeSpan.FromMilliseconds(1000)).Where(_ => ProfilingPerformance.IsShuttingDown).FirstAsync(),
                threadStart =>
                    {
                        if (EventLog.IsVerbose)
                        {
                            EventLog.ReportVerbose("Message processing thread started.", LogCategory);
                        }

                        using (AdminDatabaseContext.GetTopContext())
                        {
                            threadStart();
                        }

                        if (EventLog.IsVerbose)
                        {
                            EventLog.ReportVerbose("Message processing thread finished" + (ProfilingPerformance.IsShuttingDown ? " (shutdown)." : "."), LogCategory);
                        }
                    });

        private const string LogCategory = "InventoryMessageDispatcher";

        public override void OnNSMessage(INSMessage message)
        {
            base.OnNSMessage(message);

            var addComponentMessage = message as SoftwareResourceAddedMsg;
            if (addComponentMessage != null)
            {
                MessageSubscriberInternal.OnMessage(addComponentMessage.SoftwareResourceGuid);
            }
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    internal sealed class AddComponentMessageSubscriberInternal
    {
        /// <summary>
        /// Static, so every instance feeds from and subscribes to the same Subject of Guids.
        /// </summary>
        private static readonly ISubject<Guid> Subject = new Subject<Guid>();

        private readonly ISubject<int> _completionSubject;

        public IObservable<int> CompletionStream { get { return _completionSubject.AsObservable(); } }

        public AddComponentMessageSubscriberInternal(
            Action<List<Guid>> messageProcessorAction,
            IObservable<long> cancellationStream,
            Action<ThreadStart> threadStartWrapper)
        {
            _completionSubject = new Subject<int>();
            var scheduler = new EventLoopScheduler(threadStart => new Thread(() => threadStartWrapper(threadStart)));

            // Buffer emits when 100 Guids arrive or 500 ms pass, whichever comes first: 250 Guids
            // arriving at once give batches of 100 and 100, then 50 when the timer fires. Once the
            // shutdown stream fires, TakeUntil ends the pipeline and any later Guids are dropped.
            Subject
                .Buffer(TimeSpan.FromMilliseconds(500), 100)
                .TakeUntil(cancellationStream)
                .ObserveOn(scheduler)
                .Subscribe(
                    blockOfGuids =>
                        {
                            var list = blockOfGuids.ToList();
                            // Buffers driven by the timer can be empty, so empty batches are
                            // skipped instead of being passed to the processor.
                            if (list.Count > 0)
                            {
                                messageProcessorAction(list);
                            }
                        },
                    () =>
                        {
                            // Runs after shutdown completes the stream. It signals
                            // CompletionStream, then disposes the scheduler so its thread can end.
                            _completionSubject.OnCompleted();
                            scheduler.Dispose();
                        });
        }

        public void OnMessage(Guid softwareComponentGuid)
        {
            Subject.OnNext(softwareComponentGuid);
        }
    }
}
