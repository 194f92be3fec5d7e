/*
 * Writes batches of client-task status events to the database, with one transaction for each block
 * of events. ProcessEventList splits the incoming list into blocks of at most
 * MaximumEventsPerTransaction and opens a context for each block. InsertEventCollection then sends
 * the block to the insert routine for its list type. Each routine drops events that fail
 * validation, joins the valid events' fields into parallel delimited strings for a single
 * data-access call and, for run and completed events, stores extra output properties in
 * size-limited batches. Successful blocks are reported through the inserted callback and collected
 * for the caller. Failed blocks are rolled back and either passed to the failure callback or
 * logged and dropped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Threading;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.Profiling.CodeProfiling;
using TaskManagementDalTaskInstance = Brareza.TaskManagement.DAL.TaskInstance;
using CommonPerformanceCounter = Brareza.DotNetLib.Threading.PerformanceCounter;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Events;

using Brareza.Diagnostics.Logging;

namespace Brareza.TaskManagement.ClientTask.Data
{
    /// <summary>
    /// Holds the block size and the two callbacks set through SetEventDelegates. The callbacks must
    /// be set before ProcessEventList is used, because each insert routine and the failure path
    /// invoke them directly.
    /// </summary>
    internal abstract class BaseTaskStatusInserter : IClientTaskStatusInserterV2, IClientTaskStatusInserter
    {
        /// <summary>
        /// Upper bound on how many events share one transaction; the setter keeps it within 1 to
        /// 1024.
        /// </summary>
        private int _maximumEventsPerTransaction = 1024;
        private const String LogCategory = "BaseTaskStatusInserter";
        /// <summary>
        /// Byte budget for one output-property batch: 4194304 bytes is 4 MiB, counted as the UTF-8
        /// size of the property values only.
        /// </summary>
        private const Int32 MaxkOutputPropertyValuesSizeInBytesPerTransaction = 4194304;
        /// <summary>
        /// Separates items in lists of GUIDs and timestamps.
        /// </summary>
        private const Char DelimiterComma = ',';
        /// <summary>
        /// Separates items in lists of type names, result codes, statuses and property keys, types
        /// and values. These are lists whose items are not GUIDs or formatted times.
        /// </summary>
        private const Char DelimiterHex1 = '\u0001';

        public int MaximumEventsPerTransaction
        {
            get
            {
                return _maximumEventsPerTransaction;
            }
            set
            {
                // Rejects out-of-range values and leaves the current value unchanged. For example,
                // 0 or 1025 throw, while 1 and 1024 are accepted.
                if (value < 1 || value > 1024)
                {
                    throw new ArgumentException("Value must be between 1 and 1024, inclusive.");
                }
                _maximumEventsPerTransaction = value;
            }
        }

        /// <summary>
        /// Invoked with the exception and its events when a block's insert throws
        /// EventsInsertException.
        /// </summary>
        private event StatusListInsertFailureDelegate StatusListInsertFailureDelegate;

        /// <summary>
        /// Invoked by each insert routine after its data-access call, with the inserted events, the
        /// list type and the elapsed ticks.
        /// </summary>
        private event StatusListInsertedDelegate StatusListInsertedDelegate;

        /// <summary>
        /// Ignores both arguments and returns, so the stored callbacks keep whatever
        /// SetEventDelegates last set through the other overload.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Please the same name method having the argument type 'StatusListInsertFailureDelegate' instead.")]
        public void SetEventDelegates(StatusInsertFailureDelegate statusInsertFailureDelegate, StatusListInsertedDelegate statusListInsertedDelegate)
        {
            return;
        }

        /// <summary>
        /// Replaces both callbacks. Passing null clears a callback, and the insert paths would then
        /// have nothing to invoke.
        /// </summary>
        public void SetEventDelegates(StatusListInsertFailureDelegate statusInsertFailureDelegate, StatusListInsertedDelegate statusListInsertedDelegate)
        {
            StatusListInsertFailureDelegate = statusInsertFailureDelegate;
            StatusListInsertedDelegate = statusListInsertedDelegate;
        }

        /// <summary>
        /// Always throws NotSupportedException; callers must use the overload that returns the
        /// inserted count.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the method IClientTaskStatusInserterV2.ProcessEventList instead.")]
        public void ProcessEventList(List<BrarezaServerStatusEvent> listEvents, BrarezaServerStatusListType type)
        {
            throw new NotSupportedException("Obsoleted in 8.0. Will be removed in a future release. Please use the method IClientTaskStatusInserterV2.ProcessEventList instead.");
        }

        /// <summary>
        /// Returns the number of events stored across all blocks, and sets insertedEvents to those
        /// events in block order. When nothing was stored, for example with an empty input or every
        /// block failing, insertedEvents stays null and the result is 0. The caller's list object
        /// is not modified: only the local parameter is rebound to shorter lists. A null list
        /// throws on the Count check.
        /// </summary>
        public int ProcessEventList(List<BrarezaServerStatusEvent> listEvents, BrarezaServerStatusListType type, out List<BrarezaServerStatusEvent> insertedEvents)
        {
            insertedEvents = null;
            // An empty list returns before any profiling or database context is created.
            if (listEvents.Count <= 0)
            {
                return 0;
            }
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "ProcessEventList"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachCount(cp, "count", listEvents);
                    CodeProfiler.AttachFunctionParameter(cp, "type", type);
                    CodeProfiler.AttachFunctionParameter(cp, "batch", listEvents);
                }
                // A do-while is safe here because the list is known to be non-empty. Each pass
                // removes one block, so the loop ends when the remaining list is empty. For
                // example, 2500 events with a limit of 1024 give blocks of 1024, 1024 and 452.
                do
                {
                    // Rebinds listEvents to the events left after this block, which is what drives
                    // the loop condition.
                    List<BrarezaServerStatusEvent> eventsPerTransaction = GetNextEventBlockPerTransaction(ref listEvents, MaximumEventsPerTransaction);

                    // Each block gets its own context, so a failing block is rolled back alone and
                    // earlier committed blocks stay stored.
                    using (AdminDatabaseContext ctx = AdminDatabaseContext.GetContext(true, IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            List<BrarezaServerStatusEvent> insertedEventBlockPerTransaction;
                            // May remove invalid events from eventsPerTransaction before
                            // inserting. The inserted callback also runs inside this call, which
                            // means it runs before the commit below.
                            int insertedBlockCount = InsertEventCollection(eventsPerTransaction, type, out insertedEventBlockPerTransaction);
                            // Commit comes only after the insert routine returns normally; any
                            // exception skips it and goes to the rollback path.
                            ctx.Commit();
                            // A block whose events were all invalid returns 0 and adds nothing, so
                            // insertedEvents is created only by the first block that stores
                            // something.
                            if (insertedBlockCount > 0)
                            {
                                if (insertedEvents == null)
                                {
                                    insertedEvents = new List<BrarezaServerStatusEvent>();
                                }
                                insertedEvents.AddRange(insertedEventBlockPerTransaction);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rolls back the whole block, including any output properties already
                            // written for it, before deciding how to report the failure.
                            ctx.Rollback();

                            // Swallowing every exception except EventsInsertException.
                            EventsInsertException eventsInsertException = ex as EventsInsertException;
                            if (eventsInsertException != null)
                            {
                                // The events carried by the exception are the block after invalid
                                // events were removed, not the caller's original items.
                                StatusListInsertFailureDelegate(eventsInsertException, eventsInsertException.Events);
                            }
                            else
                            {
                                // Any other exception, including one thrown by the inserted
                                // callback, is logged and the block is dropped. The loop then
                                // continues with the next block.
                                EventLog.ReportException("Dropping event block because of unexpeded error.", BaseTaskStatusInserter.LogCategory, ex);
                            }
                        }
                    }
                }
                while (listEvents.Count > 0);
                // The result counts events from successful blocks only; events dropped as invalid
                // or in failed blocks are not included.
                int result = insertedEvents != null ? insertedEvents.Count : 0;
                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "insertedCount", result);
                }
                return result;
            }
        }

        /// <summary>
        /// Selects the insert routine by list type. Started, intermediate and run lists have their
        /// own routines, and every other value falls through to the completed routine.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int InsertEventCollection(List<BrarezaServerStatusEvent> events, BrarezaServerStatusListType type, out List<BrarezaServerStatusEvent> insertedEvents)
        {
            int result;
            switch (type)
            {
                case BrarezaServerStatusListType.BrarezaServerClientTaskStartedEvent:
                    result = InsertStartedEventCollection(events, out insertedEvents);
                    break;
                case BrarezaServerStatusListType.ClientTaskIntermediateEvent:
                    result = InsertIntermediateEventCollection(events, out insertedEvents);
                    break;
                case BrarezaServerStatusListType.BrarezaServerClientTaskRunEvent:
                    result = InsertRunEventCollection(events, out insertedEvents);
                    break;
                // Any unlisted type, including the completed type itself, is treated as a
                // completion list and reported to the callback as the completed type.
                default:
                    result = InsertCompletedEventCollection(events, out insertedEvents);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Splits off the first maxEntries items as a new list and replaces baseList with a new
        /// list holding the rest. For example, 1500 items with maxEntries 1024 return items 0..1023
        /// and leave 476 in baseList. With 300 items, all 300 are returned and baseList becomes
        /// empty, which ends the caller's loop.
        /// </summary>
        private static List<BrarezaServerStatusEvent> GetNextEventBlockPerTransaction(ref List<BrarezaServerStatusEvent> baseList, Int32 maxEntries)
        {
            List<BrarezaServerStatusEvent> result = new List<BrarezaServerStatusEvent>();
            List<BrarezaServerStatusEvent> newBaseList = new List<BrarezaServerStatusEvent>();
            // When everything fits, newBaseList stays empty, so the caller sees no remaining
            // events.
            if (baseList.Count <= maxEntries)
            {
                result.AddRange(baseList);
            }
            else
            {
                for (int index = 0; index < maxEntries; ++index)
                {
                    result.Add(baseList[index]);
                }

                for (int index = maxEntries; index < baseList.Count; ++index)
                {
                    newBaseList.Add(baseList[index]);
                }
            }
            baseList = newBaseList;
            return result;
        }
            
        /// <summary>
        /// Removes the collected invalid events from the block being inserted and logs them in one
        /// warning, so later steps work only on valid events. Does nothing when there are none.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ProcessInvalidEvents(List<BrarezaServerStatusEvent> invalidEvents, List<BrarezaServerStatusEvent> sourceEvents, Type eventType, CodeProfiler cp)
        {
            if (invalidEvents == null || invalidEvents.Count <= 0)
            {
                return;
            }
            if (cp != null)
            {
                CodeProfiler.AttachCount(cp, "containsInvalidCount", invalidEvents);
            }

            // Capacity estimate of 130 characters of header plus 200 per event; for 3 invalid
            // events this is 730.
            ICachedStringBuilder sb = StringBuilderCache.Get(130 + invalidEvents.Count * 200);
            sb.AppendLine("Found invalid events [" + invalidEvents.Count + "] during proccessing events of the type '" + eventType.Name + "' have been dropped:\r\n");
            foreach (BrarezaServerStatusEvent evt in invalidEvents)
            {
                // Mutates the block list in place. This is why the routines check Count after this
                // call rather than before the loop.
                sourceEvents.Remove(evt);
                sb.AppendLine(evt + ";");
            }
            EventLog.ReportWarning(sb.ToString(), LogCategory);
        }

        /// <summary>
        /// Stores started events through one data-access call. It builds seven parallel
        /// comma-separated lists (instance, version, parent, job, resource, time and task-server
        /// resource), and position i in every list belongs to the same event. Events that are not
        /// of the started type, or that have an empty instance or version GUID, are dropped and
        /// logged. Returns the number stored; throws EventsInsertException if the call fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int InsertStartedEventCollection(List<BrarezaServerStatusEvent> started, out List<BrarezaServerStatusEvent> insertedEvents)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "InsertStartedEventCollection"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachCount(cp, "count", started);
                }
                // Taken before string building, so the reported duration covers formatting as well
                // as the database call.
                Int64 beginTime = CommonPerformanceCounter.GetTicks();
                insertedEvents = null;
                bool first = true;
                // Sized for a 36-character GUID plus some slack per item, and used for every list
                // here, including the timestamp list. For example, 10 events give 410 characters.
                int capacity = started.Count * (36 + 5);
                ICachedStringBuilder cachedBuilderEvents = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderTaskVersions = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderParents = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderJobs = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderResources = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderTimes = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderTaskServerResources = StringBuilderCache.Get(capacity);
                List<BrarezaServerStatusEvent> invalidGuidCollection = null;
                foreach (BrarezaServerStatusEvent untypedEvent in started)
                {
                    BrarezaServerClientTaskStartedEvent typedEvent = untypedEvent as BrarezaServerClientTaskStartedEvent;
                    // Invalid events are only collected here; they are removed after the loop,
                    // because removing from the list while enumerating it would throw.
                    if (typedEvent == null || typedEvent.TaskInstanceGuid.IsEmpty() || typedEvent.TaskVersionGuid.IsEmpty())
                    {
                        if (invalidGuidCollection == null)
                        {
                            invalidGuidCollection = new List<BrarezaServerStatusEvent>(4);
                        }
                        invalidGuidCollection.Add(untypedEvent);
                        continue;
                    }
                    // The delimiter goes before every valid event except the first, so skipped
                    // invalid events never leave an empty slot or a leading comma. All lists stay
                    // aligned.
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        cachedBuilderEvents.Append(DelimiterComma);
                        cachedBuilderTaskVersions.Append(DelimiterComma);
                        cachedBuilderParents.Append(DelimiterComma);
                        cachedBuilderJobs.Append(DelimiterComma);
                        cachedBuilderResources.Append(DelimiterComma);
                        cachedBuilderTimes.Append(DelimiterComma);
                        cachedBuilderTaskServerResources.Append(DelimiterComma);
                    }
                    cachedBuilderEvents.Append(typedEvent.TaskInstanceGuid.Guid.ToString());
                    cachedBuilderTaskVersions.Append(typedEvent.TaskVersionGuid.Guid.ToString());
                    cachedBuilderParents.Append(typedEvent.ParentTaskInstanceGuid.Guid.ToString());
                    cachedBuilderJobs.Append(typedEvent.JobNodeGuid.Guid.ToString());
                    cachedBuilderResources.Append(typedEvent.ResourceGuid.Guid.ToString());
                    // Fixed invariant format with milliseconds, so the list parses the same way
                    // regardless of the thread culture, for example "2024-01-02 03:04:05.678".
                    cachedBuilderTimes.Append(typedEvent.EventTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    cachedBuilderTaskServerResources.Append(typedEvent.TaskServerResourceGuid.Guid.ToString());
                };
                // After this call started holds only valid events, which matches the joined lists
                // item for item.
                ProcessInvalidEvents(invalidGuidCollection, started, typeof(BrarezaServerClientTaskStartedEvent), cp);
                // If every event was invalid, no database call is made and 0 is returned with
                // insertedEvents null.
                if (started.Count > 0)
                {
                    try
                    {
                        DataAccessLayer<TaskManagementDalTaskInstance>.Instance.InsertClientTaskStartedEventList(cachedBuilderEvents.ToString(), cachedBuilderTaskVersions.ToString(), cachedBuilderParents.ToString(), cachedBuilderJobs.ToString(), cachedBuilderResources.ToString(), cachedBuilderTimes.ToString(), cachedBuilderTaskServerResources.ToString());
                    }
                    catch (Exception ex)
                    {
                        // Wraps the failure with the valid events, so ProcessEventList can roll
                        // back and pass these events to the failure callback.
                        throw new EventsInsertException(started, ex);
                    }
                    Int64 duration = CommonPerformanceCounter.GetTicks() - beginTime;
                    // Copies the list so the reported events are a separate list from the block
                    // list.
                    insertedEvents = new List<BrarezaServerStatusEvent>(started);
                    if (cp != null)
                    {
                        CodeProfiler.Attach(cp, "insertedCount", insertedEvents.Count);
                    }
                    this.StatusListInsertedDelegate(insertedEvents, BrarezaServerStatusListType.BrarezaServerClientTaskStartedEvent, duration);
                    return insertedEvents.Count;
                }
                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "insertedCount", 0);
                }
                return 0;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int InsertIntermediateEventCollection(List<BrarezaServerStatusEvent> intermediate, out List<BrarezaServerStatusEvent> insertedEvents)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "InsertIntermediateEventCollection"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachCount(cp, "count", intermediate);
                }
                Int64 beginTime = CommonPerformanceCounter.GetTicks();
                insertedEvents = null;
                bool first = true;
                ICachedStringBuilder cachedBuilderEvents = StringBuilderCache.Get(intermediate.Count * (36 + 5));
                // Capacities are estimates per item: about 24 characters for a timestamp and 65
                // for a type name. The builder can still grow beyond them.
                ICachedStringBuilder cachedBuilderTimes = StringBuilderCache.Get(intermediate.Count * (22 + 2));
                ICachedStringBuilder cachedBuilderTypes = StringBuilderCache.Get(intermediate.Count * (64 + 1));
                List<BrarezaServerStatusEvent> invalidGuidCollection = null;
                foreach (BrarezaServerStatusEvent untypedEvent in intermediate)
                {
                    ClientTaskIntermediateEvent typedEvent = untypedEvent as ClientTaskIntermediateEvent;
                    if (typedEvent == null || typedEvent.TaskInstanceGuid.IsEmpty())
                    {
                        if (invalidGuidCollection == null)
                        {
                            invalidGuidCollection = new List<BrarezaServerStatusEvent>(4);
                        }
                        invalidGuidCollection.Add(untypedEvent);
                        continue;
                    }
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        cachedBuilderEvents.Append(DelimiterComma);
                        cachedBuilderTimes.Append(DelimiterComma);
                        cachedBuilderTypes.Append(DelimiterHex1);
                    }
                    cachedBuilderEvents.Append(typedEvent.TaskInstanceGuid.Guid.ToString());
                    cachedBuilderTimes.Append(typedEvent.EventTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    // Records the concrete runtime class name of each event, so subclasses of the
                    // intermediate event type are stored under their own names.
                    cachedBuilderTypes.Append(typedEvent.GetType().Name);
                }
                ProcessInvalidEvents(invalidGuidCollection, intermediate, typeof(ClientTaskIntermediateEvent), cp);
                if (intermediate.Count > 0)
                {
                    try
                    {
                        DataAccessLayer<TaskManagementDalTaskInstance>.Instance.InsertTaskInstanceEventList(cachedBuilderEvents.ToString(), cachedBuilderTimes.ToString(), cachedBuilderTypes.ToString());
                    }
                    catch (Exception ex)
                    {
                        throw new EventsInsertException(intermediate, ex);
                    }
                    Int64 duration = CommonPerformanceCounter.GetTicks() - beginTime;
                    insertedEvents = new List<BrarezaServerStatusEvent>(intermediate);
                    if (cp != null)
                    {
                        CodeProfiler.Attach(cp, "insertedCount", insertedEvents.Count);
                    }
                    this.StatusListInsertedDelegate(insertedEvents, BrarezaServerStatusListType.ClientTaskIntermediateEvent, duration);
                    return insertedEvents.Count;
                }
                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "insertedCount", 0);
                }
                return 0;
            }
        }

        /// <summary>
        /// Stores run events as nine parallel lists in one data-access call, then stores their
        /// remaining output properties. Both happen inside the same try block, so a failure in
        /// either raises EventsInsertException for the whole block. The result code and process
        /// status are taken from each event's output properties rather than from dedicated fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int InsertRunEventCollection(List<BrarezaServerStatusEvent> run, out List<BrarezaServerStatusEvent> insertedEvents)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "InsertRunEventCollection"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachCount(cp, "count", run);
                }
                Int64 beginTime = CommonPerformanceCounter.GetTicks();
                insertedEvents = null;
                bool first = true;
                int capacity = run.Count * (36 + 5);
                ICachedStringBuilder cachedBuilderEvents = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderTaskVersions = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderParents = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderResources = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderStartTimes = StringBuilderCache.Get(capacity);
                ICachedStringBuilder cachedBuilderEventTimes = StringBuilderCache.Get(capacity);
                // Result codes are sized for up to 20 characters each and statuses for one digit
                // each, matching their separators being single characters.
                ICachedStringBuilder cachedBuilderResultCodes = StringBuilderCache.Get(run.Count * (20 + 1));
                ICachedStringBuilder cachedBuilderProcessStatus = StringBuilderCache.Get(run.Count * (1 + 1));
                ICachedStringBuilder cachedBuilderTaskServerResources = StringBuilderCache.Get(capacity);
                List<BrarezaServerStatusEvent> invalidGuidCollection = null;
                // Pairs each remaining output property with its instance GUID, so properties from
                // many events can be stored in batches after the main insert.
                List<KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>> outputProperties = null;
                foreach (BrarezaServerStatusEvent untypedEvent in run)
                {
                    BrarezaServerClientTaskRunEvent typedEvent = untypedEvent as BrarezaServerClientTaskRunEvent;
                    if (typedEvent == null || typedEvent.TaskInstanceGuid.IsEmpty() || typedEvent.TaskVersionGuid.IsEmpty())
                    {
                        if (invalidGuidCollection == null)
                        {
                            invalidGuidCollection = new List<BrarezaServerStatusEvent>(4);
                        }
                        invalidGuidCollection.Add(untypedEvent);
                        continue;
                    }
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        cachedBuilderEvents.Append(DelimiterComma);
                        cachedBuilderTaskVersions.Append(DelimiterComma);
                        cachedBuilderParents.Append(DelimiterComma);
                        cachedBuilderResources.Append(DelimiterComma);
                        cachedBuilderStartTimes.Append(DelimiterComma);
                        cachedBuilderEventTimes.Append(DelimiterComma);
                        cachedBuilderResultCodes.Append(DelimiterHex1);
                        cachedBuilderProcessStatus.Append(DelimiterHex1);
                        cachedBuilderTaskServerResources.Append(DelimiterComma);
                    }
                    // Extracts @ReturnValue and @Success from a clone of the event's properties.
                    // When they are missing or unreadable, returnValue is -1 and success is false.
                    Boolean success;
                    Int32 returnValue;
                    SerializedParameterCollection paramsExceptReturnValueAndSuccess
                        = GetReturnValueAndSuccess(out returnValue, out success,
                        typedEvent.TaskInstanceGuid, typedEvent.OutputProperties);
                    
                    // success maps to 2 and failure to 3, so an event with a missing or unreadable
                    // @Success is stored with status 3.
                    Int32 processStatus = success ? 2 : 3;
                    cachedBuilderEvents.Append(typedEvent.TaskInstanceGuid.Guid.ToString());
                    cachedBuilderTaskVersions.Append(typedEvent.TaskVersionGuid.Guid.ToString());
                    cachedBuilderParents.Append(typedEvent.ParentTaskInstanceGuid.Guid.ToString());
                    cachedBuilderResources.Append(typedEvent.ResourceGuid.Guid.ToString());
                    cachedBuilderStartTimes.Append(typedEvent.StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    cachedBuilderEventTimes.Append(typedEvent.EventTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    cachedBuilderResultCodes.Append(returnValue.ToString(CultureInfo.InvariantCulture));
                    cachedBuilderProcessStatus.Append(processStatus.ToString(CultureInfo.InvariantCulture));
                    cachedBuilderTaskServerResources.Append(typedEvent.TaskServerResourceGuid.Guid.ToString());
                    // Only properties left after removing @ReturnValue and @Success are queued; a
                    // property that could not be read stays in the clone and is queued too.
                    if (paramsExceptReturnValueAndSuccess != null)
                    {
                        foreach (KeyValuePair<String, ParamInfo> property in paramsExceptReturnValueAndSuccess)
                        {
                            if (outputProperties == null)
                            {
                                outputProperties = new List<KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>>(4);
                            }
                            outputProperties.Add(new KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>(typedEvent.TaskInstanceGuid.Guid, property));
                        }
                    }
                }
                ProcessInvalidEvents(invalidGuidCollection, run, typeof(BrarezaServerClientTaskRunEvent), cp);
                if (run.Count > 0)
                {
                    try
                    {
                        DataAccessLayer<TaskManagementDalTaskInstance>.Instance.InsertClientTaskRunEventList(cachedBuilderEvents.ToString(), cachedBuilderTaskVersions.ToString(), cachedBuilderParents.ToString(), cachedBuilderResources.ToString(), cachedBuilderStartTimes.ToString(), cachedBuilderEventTimes.ToString(), cachedBuilderResultCodes.ToString(), cachedBuilderProcessStatus.ToString(), cachedBuilderTaskServerResources.ToString());
                        // Output properties are written only after the run list itself succeeds,
                        // and in the same context, so a failure here rolls back the run insert as
                        // well.
                        ProcessOutputPropertyCollection(outputProperties);
                    }
                    catch (Exception ex)
                    {
                        throw new EventsInsertException(run, ex);
                    }

                    Int64 duration = CommonPerformanceCounter.GetTicks() - beginTime;
                    insertedEvents = new List<BrarezaServerStatusEvent>(run);
                    if (cp != null)
                    {
                        CodeProfiler.Attach(cp, "insertedCount", insertedEvents.Count);
                    }
                    this.StatusListInsertedDelegate(insertedEvents, BrarezaServerStatusListType.BrarezaServerClientTaskRunEvent, duration);
                    return insertedEvents.Count;
                }
                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "insertedCount", 0);
                }
                return 0;
            }
        }

        /// <summary>
        /// Applies completion events as a status update, using four parallel lists: instance GUID,
        /// time, result code and process status. It then stores their remaining output properties
        /// in the same way as the run routine. Only a non-completed type or an empty instance GUID
        /// makes an event invalid; the version GUID is not checked here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int InsertCompletedEventCollection(List<BrarezaServerStatusEvent> completed, out List<BrarezaServerStatusEvent> insertedEvents)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "InsertCompletedEventCollection"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachCount(cp, "count", completed);
                }
                Int64 beginTime = CommonPerformanceCounter.GetTicks();
                insertedEvents = null;
                List<BrarezaServerStatusEvent> invalidGuidCollection = null;
                List<KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>> outputProperties = null;
                bool first = true;
                ICachedStringBuilder cachedBuilderEvents = StringBuilderCache.Get(completed.Count * (36 + 5));
                ICachedStringBuilder cachedBuilderTimes = StringBuilderCache.Get(completed.Count * (22 + 2));
                ICachedStringBuilder cachedBuilderResultCodes = StringBuilderCache.Get(completed.Count * (20 + 1));
                ICachedStringBuilder cachedBuilderProcessStatus = StringBuilderCache.Get(completed.Count * (1 + 1));
                foreach (BrarezaServerStatusEvent untypedEvent in completed)
                {
                    BrarezaServerClientTaskCompletedEvent typedEvent = untypedEvent as BrarezaServerClientTaskCompletedEvent;
                    // Unlike started and run events, a completed event with an empty version GUID
                    // is still accepted.
                    if (typedEvent == null || typedEvent.TaskInstanceGuid.IsEmpty())
                    {
                        if (invalidGuidCollection == null)
                        {
                            invalidGuidCollection = new List<BrarezaServerStatusEvent>(4);
                        }
                        invalidGuidCollection.Add(untypedEvent);
                        continue;
                    }
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        cachedBuilderEvents.Append(DelimiterComma);
                        cachedBuilderTimes.Append(DelimiterComma);
                        cachedBuilderResultCodes.Append(DelimiterHex1);
                        cachedBuilderProcessStatus.Append(DelimiterHex1);
                    }
                    Boolean success;
                    Int32 returnValue;
                    SerializedParameterCollection paramsExceptReturnValueAndSuccess
                        = GetReturnValueAndSuccess(out returnValue, out success,
                        typedEvent.TaskInstanceGuid, typedEvent.OutputProperties);
                    Int32 processStatus = success ? 2 : 3;

                    cachedBuilderEvents.Append(typedEvent.TaskInstanceGuid.Guid.ToString());
                    cachedBuilderTimes.Append(typedEvent.EventTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    cachedBuilderResultCodes.Append(returnValue.ToString(CultureInfo.InvariantCulture));
                    cachedBuilderProcessStatus.Append(processStatus.ToString(CultureInfo.InvariantCulture));
                    if (paramsExceptReturnValueAndSuccess != null)
                    {
                        foreach (KeyValuePair<String, ParamInfo> property in paramsExceptReturnValueAndSuccess)
                        {
                            if (outputProperties == null)
                            {
                                outputProperties = new List<KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>>(4);
                            }
                            outputProperties.Add(new KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>(typedEvent.TaskInstanceGuid.Guid, property));
                        }
                    }
                }
                ProcessInvalidEvents(invalidGuidCollection, completed, typeof(BrarezaServerClientTaskCompletedEvent), cp);
                if (completed.Count > 0)
                {
                    try
                    {
                        // Updates status for the valid events; the output properties follow only
                        // if this call returns normally.
                        DataAccessLayer<TaskManagementDalTaskInstance>.Instance.UpdateClientTaskStatusList(cachedBuilderEvents.ToString(), cachedBuilderTimes.ToString(), cachedBuilderResultCodes.ToString(), cachedBuilderProcessStatus.ToString());
                        ProcessOutputPropertyCollection(outputProperties);
                    }
                    catch (Exception ex)
                    {
                        throw new EventsInsertException(completed, ex);
                    }
                    Int64 duration = CommonPerformanceCounter.GetTicks() - beginTime;
                    insertedEvents = new List<BrarezaServerStatusEvent>(completed);
                    if (cp != null)
                    {
                        CodeProfiler.Attach(cp, "insertedCount", insertedEvents.Count);
                    }
                    // Reported as the completed type even when this routine was reached through
                    // the default case of InsertEventCollection.
                    this.StatusListInsertedDelegate(insertedEvents, BrarezaServerStatusListType.BrarezaServerClientTaskCompletedEvent, duration);
                    return insertedEvents.Count;
                }
                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "insertedCount", 0);
                }
                return 0;
            }
        }

        /// <summary>
        /// Writes output properties in batches. A batch is flushed once the UTF-8 byte count of its
        /// values reaches MaxkOutputPropertyValuesSizeInBytesPerTransaction, and the remainder is
        /// written at the end. Does nothing for a null or empty list. Every batch runs inside the
        /// caller's context, so a failing batch propagates and the whole event block is rolled
        /// back.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ProcessOutputPropertyCollection(List<KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>> properties)
        {
            if (properties == null || properties.Count <= 0)
            {
                return;
            }
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "ProcessOutputPropertyCollection"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachCount(cp, "count", properties);
                }
                List<KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>> subEntriesV2
                    = new List<KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>>(properties.Count);
                Int32 totalLength2 = 0;

                // Insert entries on maximum size per transaction or on all entries have been processed.
                foreach (KeyValuePair<Guid, KeyValuePair<String, ParamInfo>> property in properties)
                {
                    // The limit is checked before adding, so a batch can exceed 4 MiB by its last
                    // value. For example, with values of 3, 2 and 1 MiB, the first two go together
                    // (5 MiB) and the third goes alone.
                    if (totalLength2 >= MaxkOutputPropertyValuesSizeInBytesPerTransaction)
                    {
                        InsertOutputPropertyCollection(subEntriesV2);
                        subEntriesV2.Clear();
                        totalLength2 = 0;
                    }
                    subEntriesV2.Add(property);
                    // Only values are counted, not keys or types. A single value over the limit
                    // still forms a batch of its own.
                    totalLength2 += Encoding.UTF8.GetByteCount(property.Value.Value.ParamValue);
                }

                // Insert left entries.
                if (subEntriesV2.Count > 0)
                {
                    // Writes the final partial batch, which for small inputs is the only batch.
                    InsertOutputPropertyCollection(subEntriesV2);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InsertOutputPropertyCollection(ICollection<KeyValuePair<Guid, KeyValuePair<String, ParamInfo>>> entries)
        {
            if (entries == null || entries.Count <= 0)
            {
                return;
            }
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "InsertOutputPropertyCollection"))
            {
                Int32 initialCapacity = entries.Count;
                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "count", initialCapacity);
                }
                bool newLine = true;
                // Capacities are rough per-item estimates for a GUID, a key, a type and a value;
                // longer values simply grow the builder.
                ICachedStringBuilder cachedBuilderInstanceIDList = StringBuilderCache.Get(initialCapacity * (36 + 5));
                ICachedStringBuilder cachedBuilderKeyList = StringBuilderCache.Get(initialCapacity * (24 + 2));
                ICachedStringBuilder cachedBuilderValueTypeList = StringBuilderCache.Get(initialCapacity * (10 + 11));
                ICachedStringBuilder cachedBuilderValueList = StringBuilderCache.Get(initialCapacity * (60 + 1));
                foreach (KeyValuePair<Guid, KeyValuePair<String, ParamInfo>> item in entries)
                {
                    if (newLine)
                    {
                        newLine = false;
                    }
                    else
                    {
                        // The delimiter is written before every entry except the first, which
                        // keeps the four lists the same length.
                        cachedBuilderInstanceIDList.Append(DelimiterComma);
                        cachedBuilderKeyList.Append(DelimiterHex1);
                        cachedBuilderValueTypeList.Append(DelimiterHex1);
                        cachedBuilderValueList.Append(DelimiterHex1);
                    }
                    cachedBuilderInstanceIDList.Append(item.Key.ToString());
                    cachedBuilderKeyList.Append(item.Value.Key);
                    cachedBuilderValueTypeList.Append(item.Value.Value.ParamType);
                    cachedBuilderValueList.Append(item.Value.Value.ParamValue);
                }
                // Exceptions from this call are not caught here; they reach the run or completed
                // routine and become EventsInsertException.
                DataAccessLayer<TaskManagementDalTaskInstance>.Instance.InsertOutputPropertyList(cachedBuilderInstanceIDList.ToString(), cachedBuilderKeyList.ToString(), cachedBuilderValueTypeList.ToString(), cachedBuilderValueList.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static SerializedParameterCollection GetReturnValueAndSuccess(out Int32 result, out Boolean success, TaskInstanceGuid taskInstanceGuid, SerializedParameterCollection paramColl)
        {
            // These defaults are what the caller stores when a key is missing or reading fails,
            // and they give process status 3.
            result = -1;
            success = false;
            // Works on a clone, so removing the two keys does not change the event's own
            // OutputProperties. A null paramColl would throw here, before the try block.
            SerializedParameterCollection paramsExceptReturnValueAndSuccess = paramColl.Clone();
            try
            {
                if (paramsExceptReturnValueAndSuccess.ContainsKey(OutputPropertyConstants.ReturnValue))
                {
                    // The cast requires the stored value to be an Int32. If it throws, the key is
                    // not removed, @Success is never read and success stays false.
                    result = (Int32)paramsExceptReturnValueAndSuccess[OutputPropertyConstants.ReturnValue].ToValue();
                    paramsExceptReturnValueAndSuccess.Remove(OutputPropertyConstants.ReturnValue);
                }
                else
                {
                    EventLog.ReportWarning("Task instance " + taskInstanceGuid + " didn't return \"@ReturnValue\"");
                }
                if (paramsExceptReturnValueAndSuccess.ContainsKey(OutputPropertyConstants.Success))
                {
                    success = (Boolean)paramsExceptReturnValueAndSuccess[OutputPropertyConstants.Success].ToValue();
                    paramsExceptReturnValueAndSuccess.Remove(OutputPropertyConstants.Success);
                }
                else
                {
                    EventLog.ReportWarning("Task instance " + taskInstanceGuid + " didn't return \"@Success\"");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown, so one malformed event does not fail the
                // whole block; it is stored with the default result and status.
                EventLog.ReportException("An error occurred getting @ReturnValue and @Success for remote task instance " + taskInstanceGuid, ex);
            }
            // May still contain @ReturnValue or @Success when reading them failed; the caller then
            // stores them as ordinary output properties.
            return paramsExceptReturnValueAndSuccess;
        }
    }
}
