/*
 * Receives client task status XML through a remoting request, checks it against an embedded schema
 * and queues it for a subclass worker thread. Start returns at once and runs the startup on a
 * background thread. That thread calls OnStart, registers the "ReportStatusXml" handler, creates
 * the "DataLoader" remoting service and starts the worker. Stop signals EventTerminate, removes
 * the remoting service, waits for the tracked threads and then calls OnStop. StatusList is shared
 * with the worker and is locked on itself; NewDataEvent wakes the worker after each add or reload.
 * The _started flag, swapped with Interlocked, lets cleanup run once per start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Profiling;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

using Brareza.TaskManagement.Common.ClientTask.Events;
using Brareza.TaskManagement.Common.Properties;

namespace Brareza.TaskManagement.Common.Data {
    public abstract partial class BaseClientTaskReporting : IRemotingRequestServiceLogic, ISellarixStoppable, IDisposable {

        #region Fields
        protected const string LogSource = "Task Status Reporting";
        /// <summary>
        /// The constructor replaces this default with the concrete subclass's type name, so log
        /// lines name the real reporting class.
        /// </summary>
        internal readonly string LogCategory = "BaseClientTaskReporting";

        /// <summary>
        /// Maps service names to remoting handlers. It is locked on itself because registration
        /// runs on the startup thread while lookups come in from remoting calls.
        /// </summary>
        private readonly Dictionary<string, RemotingRequestDelegate> _serviceLookupTable = 
                                                                 new Dictionary<string, RemotingRequestDelegate>();

        /// <summary>
        /// 1 while started and 0 otherwise. Writes go through Interlocked.Exchange so that Stop and
        /// a second Stop cannot both see 1.
        /// </summary>
        private int _started;
        [Obsolete("Not in use since 7.5. Please use the lock object \"StatusList\" instead.")]
        protected Mutex AccessStatusList;
        /// <summary>
        /// Shared by AddEvents, the disk save and load, and the subclass worker. The queue object
        /// itself is the lock, so every access is wrapped in lock(StatusList).
        /// </summary>
        protected ClientTaskEventQueue StatusList = new ClientTaskEventQueue();

        /// <summary>
        /// Manual reset: once Stop sets it, it stays signalled for every thread that waits on it.
        /// </summary>
        protected ManualResetEvent EventTerminate = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset: several Sets before a wait release only one wait. A worker woken by it
        /// therefore has to drain everything queued, not just one chunk.
        /// </summary>
        protected readonly AutoResetEvent NewDataEvent = new AutoResetEvent(false);

        protected Thread WorkingThread;
        protected Thread EngineStartupThread;
        #endregion
  
        [Obsolete("This method is not used anymore in version 7.5, but was present in 7.1 SP2. Do not use it anymore")]
        public BaseClientTaskReporting() {
            this.LogCategory = this.GetType().Name;
        }

        [Obsolete("Use ProcessTaskStatus(string) instead")]
        public void ProcessTaskStatus(BrarezaServerStatusEventCollection eventList) {
            // This overload always throws; status must be passed as the XML string instead.
            throw new Exception("Not supported");
        }

        public void ProcessTaskStatus(string eventList) {
            // Queues the string as given, with no schema check; the remoting handler validates
            // before it calls here.
            AddEvents(eventList);
        }

        public void Start(string configPath) {
            if(SellarixPerformance.IsShuttingDown) {
                throw new SellarixShutdownException();
            }
            // The startup thread is created inside the profiler's SuppressFlow scope, so it does
            // not carry the caller's profiling flow.
            using(SellarixCodeProfiler.SuppressFlow()) {
                EngineStartupThread = new Thread(new ParameterizedThreadStart(EngineStartupThreadProcessing)) {
                    Name = "TaskStatusReportingEngineStartup",
                    IsBackground = true
                };
                // The caller never sees startup failures; they are only logged by
                // EngineStartupThreadProcessing.
                EngineStartupThread.Start(configPath);
            }
        }
        /// <summary>
        /// Body of the worker thread started after the remoting service is created. Stop waits for
        /// it through ThreadUtils.StopThreads with a 30000 ms limit, so it has to return once
        /// EventTerminate is set.
        /// </summary>
        protected abstract void WorkingThreadProc();

        /// <summary>
        /// Starts the reporting: the subclass start, the "ReportStatusXml" request on the "DataLoader"
        /// remoting service, and the working thread. Marked started first, so Stop cleans up after a
        /// startup that failed half way.
        /// </summary>
        private void EngineStartupThreadProcessing(object configPath) {
            Interlocked.Exchange(ref _started, 1);
            try {
                OnStart((string)configPath);
                AddService("ReportStatusXml", OnReportStatusXml);
                // Created after the handler is registered, so the first incoming request already
                // finds "ReportStatusXml" in the lookup table.
                RemotingRequestService.Create("DataLoader", this, false);
                WorkingThread = new Thread(WorkingThreadProc) {
                    Name = "TaskStatusReporting",
                    IsBackground = true
                };
                // Tracked in _stopThreads so that Stop can wait for this thread.
                _stopThreads.Add(WorkingThread);
                WorkingThread.Start();
            } catch (Exception ex) {
                SellarixLog.ReportExceptionWithSource(LogCategory, ex, "Failed to start the Task Status Reporting" + SellarixPerformance.ShutdownSuffix);
            }
        }

        /// <summary>
        /// The output is always an empty Hashtable, so the sender gets no result. A missing,
        /// non-string, malformed or schema-invalid status is logged and dropped; only the memory
        /// check throws back to the caller.
        /// </summary>
        protected void OnReportStatusXml(Hashtable input, out Hashtable output) {
            // Runs before the input is read, so an over-limit process rejects the request without
            // parsing anything.
            CheckProcessingMemory();

            output = new Hashtable();

            if(input.ContainsKey("statusCollection")) {
                var xmlToLog = String.Empty;
                var validatedSuccessfully = false;
                var obj = input["statusCollection"];
                try {
                    xmlToLog = (string) obj;

                    // The schema set is rebuilt on every request from the embedded StatusEvent
                    // resource, under namespace "urn:statusEvt-schema".
                    XmlSchemaSet schema = new XmlSchemaSet();
                    schema.Add("urn:statusEvt-schema",
                        XmlReader.Create(new StringReader(Properties.Resources.StatusEvent)));
                    var document = XDocument.Parse(xmlToLog);
                    // With a null handler, Validate throws XmlSchemaValidationException at the
                    // first schema error; the catch below logs it.
                    document.Validate(schema, null);
                    validatedSuccessfully = true;
                }
                catch(InvalidCastException) {
                    SellarixLog.ReportErrorWithSource(LogCategory,
                        "Parameter 'statusCollection' is not a string but is: {0}", 
                        obj == null ? "{null}" : obj.GetType().ToString());
                }
                catch(XmlException) {
                    SellarixLog.ReportErrorWithSource(LogCategory,
                        "Parameter 'statusCollection' is not a valid xml:\n" + xmlToLog);
                }
                catch (XmlSchemaValidationException) {
                    SellarixLog.ReportErrorWithSource(LogCategory,
                        "Xsd validation failed for \n" + xmlToLog);
                }
                finally {
                    // The event is queued from finally only when the flag was set after
                    // validation. Caught errors are logged and dropped. Any other exception
                    // propagates after finally without anything being queued.
                    if (validatedSuccessfully) {
                        ProcessTaskStatus(xmlToLog);
                    }
                }
            } else {
                SellarixLog.ReportErrorWithSource(LogCategory,
                    "input collection does not contain mandatory 'statusCollection' parameter");
            }
        }

        /// <summary>
        /// Throws a FaultException with code FailedLowMemory so the sender sees a typed fault it
        /// can retry later, rather than a plain service error.
        /// </summary>
        private void CheckProcessingMemory() {
            if(!OperatingLimits.IsOverStatusProcessingMemoryLimit) {
                return;
            }
            string memInfo = OperatingLimits.ProcessMemoryUsedText + " / " + OperatingLimits.StatusProcessingMemoryLimitText;
            SellarixLog.ReportWarningWithSource(LogCategory,
                "Status processing memory limit reached: " + memInfo + ", rejecting client status now.");

            OperationFaultDetails faultDetails = new OperationFaultDetails();
            faultDetails.Code = OperationFaultCode.FailedLowMemory;
            throw new FaultException<OperationFaultDetails>(faultDetails, "The DataLoder process has reached memory usage limit: " + memInfo);
        }
        protected virtual void OnStart(string configPath) {
        }

        protected virtual void OnStop() {
        }

        /// <summary>
        /// Any failure while saving is swallowed so shutdown can go on. The logged count is the
        /// number of chunks SaveToDisk returns.
        /// </summary>
        protected void OnFinalPostStatus() {
            // saving leftover status
            try {
                int x;
                lock(StatusList) {
                    x = StatusList.SaveToDisk();
                }
                SellarixLog.ReportInformationalWithSource(LogCategory, "Saved " + x + " event chunks to the disk.");
            } catch {
            }
        }

        /// <summary>
        /// Builds a trace summary by reading the children of the root "status" element
        /// forward-only. It writes one line per event from the type, tg, rg and t attributes, with
        /// t read as a tick count shown in local time. A maxCount of 0 or less means no limit and
        /// an initial capacity of 512. Otherwise the capacity is maxCount*256, so 256 gives 65536.
        /// Any error returns null and is logged only at trace level.
        /// </summary>
        private string GetEventsBaseInfo(string eventsXml, int maxCount) {
            try {
                int counter = 0;
                using(var infoSb = StringBuilderCache.Get(maxCount <= 0 ? 512 : maxCount * 256)) {
                    using(var stringReaderInfo = new StringReader(eventsXml)) {
                        using(var xmlTextReaderInfo = new XmlTextReader(stringReaderInfo)) {
                            XmlTextReaderHelper.MoveToExpectedNode(xmlTextReaderInfo, "status");
                            if(!xmlTextReaderInfo.IsEmptyElement) {
                                XmlNodeSetReader reader = new XmlNodeSetReader(xmlTextReaderInfo);
                                while(reader.Next()) {
                                    infoSb.Append("Event: Type = "); infoSb.Append(xmlTextReaderInfo.GetAttribute("type"));
                                    infoSb.Append("; TaskInstanceGuid = "); infoSb.Append(xmlTextReaderInfo.GetAttribute("tg"));
                                    infoSb.Append("; ResourceGuid = "); infoSb.Append(xmlTextReaderInfo.GetAttribute("rg"));
                                    infoSb.Append("; EventTime = ");
                                    var t = new DateTime(Int64.Parse(xmlTextReaderInfo.GetAttribute("t"))).ToLocalTime();
                                    infoSb.Append(t.ToString(CultureInfo.InvariantCulture));
                                    infoSb.AppendLine();
                                    // With maxCount 256, the 256th event line is followed by " ...
                                    // " and the loop stops, even if no further events exist.
                                    if(maxCount > 0 && (++counter) >= maxCount) {
                                        infoSb.AppendLine(" ... ");
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    return infoSb.ToString();
                }
            } catch(Exception ex) {
                if(SellarixLog.IsTrace) {
                    SellarixLog.ReportTraceWithSource(LogCategory, SellarixLog.ExceptionMessage("Failed to get base info of the event block: " + eventsXml, ex));
                }
            }
            return null;
        }

        /// <summary>
        /// The LogHelper level controls extra tracing. Above 1, the payload size is logged before
        /// queuing; above 2, up to 256 event summaries are added; above 0, the total queued XML
        /// size is computed and logged afterwards.
        /// </summary>
        private void AddEvents(string eventXml) {
            if(LogHelper.BaseClientTaskReporting > 1 && SellarixLog.IsTrace) {
                bool isDebug = LogHelper.BaseClientTaskReporting > 2;
                string eventsInfo = isDebug ? GetEventsBaseInfo(eventXml, 256) : null;
                SellarixLog.ReportTraceWithSource(LogCategory, "+reporting queue event: size=" + (eventXml == null ? "<null>" : FormatOps.FormatMemorySize(eventXml.Length)) +
                    (isDebug ? ",\n" + (string.IsNullOrEmpty(eventsInfo) ? "<empty>" : eventsInfo) : null));
            }

            // -1 marks the size as not computed, and the size part is then left out of the trace
            // line.
            Int64 curQueueSize = -1;
            lock(StatusList) {
                StatusList.AddEventString(eventXml);
                if(LogHelper.BaseClientTaskReporting > 0) {
                    // Walks the whole queue on every add, so it runs only when the logging level
                    // asks for it; it stays inside the lock so the sum matches the queue.
                    curQueueSize = StatusList.Sum((remoteClientTaskEventString) => (long)remoteClientTaskEventString.StatusXml.Length);
                }
            }

            // Signalled after the lock is released, so the woken worker can take StatusList at
            // once.
            NewDataEvent.Set();

            if(LogHelper.BaseClientTaskReporting > 0 && SellarixLog.IsTrace) {
                SellarixLog.ReportTraceWithSource(LogCategory, "Reporting queue: count=" + StatusList.Count +
                    (curQueueSize >= 0 ? ", size=" + FormatOps.FormatMemorySize(curQueueSize) : null));
            }
        }

        /// <summary>
        /// Creates the events directory and loads saved chunks under the queue lock, then sets
        /// NewDataEvent so the worker picks up the reloaded chunks.
        /// </summary>
        protected void LoadQueueFromDisk() {
            lock(StatusList) {
                ClientTaskEventQueue.CreateEventsDirectory();
                StatusList.LoadFromDisk();
            }
            SellarixLog.ReportInformationalWithSource(LogCategory, "Initialize a event queue in " + ClientTaskEventQueue.EventsDirectory + ", " + StatusList.Count + " event chunks loaded from disk.");
            if(StatusList.Count >= 0) {
                NewDataEvent.Set();
            }
        }
        #region IRemointRequestLogic implementation
                
        public void AddService(string service, RemotingRequestDelegate handler) {
            lock(_serviceLookupTable) {
                // The indexer overwrites an existing handler of the same name instead of throwing
                // as Add would.
                _serviceLookupTable[service] = handler;
            }
        }
        
        RemotingRequestDelegate IRemotingRequestServiceLogic.GetService(string service) {
            lock(_serviceLookupTable) {
                // The dictionary indexer throws KeyNotFoundException for a service name that was
                // never registered.
                return _serviceLookupTable[service];
            }
        }
        
        Type IRemotingRequestServiceLogic.GetServiceType() {
            return typeof(ClientTaskDataReportingRemotingRequestService);
        }

        #endregion

        private bool IsStarted {
            get {
                return _started != 0;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Stop() {
            // Exchange returns the previous value, so only the call that sees 1 goes on. Repeated
            // or concurrent Stop calls, or a Stop with no Start, return early.
            var wasStarted = Interlocked.Exchange(ref _started, 0);
            if (wasStarted == 0) {
                if (SellarixLog.IsTrace) {
                    SellarixLog.ReportTraceWithSource(LogCategory,
                        "Task Status Reporting is not started, stop skipped" + SellarixPerformance.ShutdownSuffix +
                        (LogHelper.ClientTaskServer <= 0 ? null : "\n" + Environment.StackTrace));
                }
                return;
            }
            // The elapsed time is logged in finally, so it appears even when stopping fails.
            var startTime = DateTime.UtcNow;
            try {
                SellarixLog.ReportInformationalWithSource(LogCategory, "Task Status Reporting is stopping...");

                // set service termination event
                SafeOps.Set(EventTerminate);

                // add threads
                if (EngineStartupThread != null)
                {
                    // Put at the front of the list, so the startup thread comes before the worker
                    // in the list passed to ThreadUtils.StopThreads.
                    _stopThreads.Insert(0, EngineStartupThread);
                }

                // The remoting service is removed before the threads are stopped, so no new status
                // is queued while the worker shuts down.
                SafeStopRemoting();

                SafeStopThreads();

                try {
                    // OnStop errors are swallowed so that the stopped message is still logged.
                    OnStop();
                } catch {
                }
                SellarixLog.ReportInformationalWithSource(LogCategory, "Task Status Reporting is stopped");
            } catch (Exception ex) {
                SellarixLog.ReportExceptionWithSource(LogCategory, ex, "Can't properly stop the Task Status Reporting" + SellarixPerformance.ShutdownSuffix);
            } finally {
                SellarixLog.ReportInformationalWithSource(LogCategory, "Task Status Reporting is stopped, total time=" + (DateTime.UtcNow - startTime) + SellarixPerformance.ShutdownSuffix);
            }
        }

        private readonly List<Thread> _stopThreads = new List<Thread>();

        /// <summary>
        /// Passes the thread list, the timeout (30000 ms by default) and the clear flag to
        /// ThreadUtils.StopThreads; failures are logged, not thrown.
        /// </summary>
        private void SafeStopThreads(int ms = 30000, bool clearContainer = true) {
            using(var sp = SellarixCodeProfiler.StartProfiling(LogCategory, "StopThreads")) {
                try {
                    ThreadUtils.StopThreads(_stopThreads, ms, clearContainer);
                } catch (Exception ex) {
                    SellarixLog.ReportException(ex, "Failed to stop all threads for: " + this);
                }
            }
        }

        private void SafeStopRemoting() {
            using (var sp = SellarixCodeProfiler.StartProfiling(this.LogCategory, "StopRemoting")) {
                try {
                    RemotingRequestService.Remove("DataLoader");
                } catch (Exception ex) {
                    SellarixLog.ReportExceptionWithSource(LogCategory, ex, "Failed to stop the Task Status Reporting remoting service" + SellarixPerformance.ShutdownSuffix);
                }
            }
        }

        /// <summary>
        /// Stops only when started; the disposing flag is not consulted, and any error is
        /// swallowed.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            using(SellarixCodeProfiler.StartProfiling(LogCategory, "Dispose")) {
                try {
                    if(IsStarted) {
                        Stop();
                    }
                } catch {
                    //do not throw exception here, we are in our Dispose() method
                }
            }
        }

        void IDisposable.Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Null is a no-op. An existing instance gets a warning naming it and is then disposed
        /// through SafeOps.SafeDispose.
        /// </summary>
        protected internal void SafeDisposeBeforeRecreate<T>(ref T t, string name) where T : class {
            if(t == null) {
                return;
            }
            SellarixLog.ReportWarningWithSource(LogCategory, "Disposing existing instance '" + name + "' before creating anew.");
            SafeOps.SafeDispose(ref t);
        }
    }
}
