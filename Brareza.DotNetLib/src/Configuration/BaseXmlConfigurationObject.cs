/*
 * Loads and saves one XML settings file through a TransactionalFile and passes its `configuration`
 * element to the derived class through OnLoadXml and OnSaveXml. Save serializes first, then writes
 * under a file lock, retrying up to 100 times. An optional FileSystemWatcher, and each successful
 * Save when watching is on, queue the instance on one static SellarixNotifyRunner. That runner's
 * background thread reloads the file while a change version is pending, then raises Changed.
 * Dispose takes the instance off the runner's queue and releases the watcher and file; callers on
 * any thread meet through `_syncRoot`, `_disposed` and the pending version counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib.Constructs;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

namespace Brareza.DotNetLib.Configuration
{
    /// <summary>
    /// Abstract class that enables loading and saving of a single XML settings file.
    /// </summary>
    /// <remarks>
    /// It enables the user with the load and save instructions and a file watcher to monitor for file changes.
    /// </remarks>
    public abstract class BaseXmlConfigurationObject
        : IDisposable, ISellarixStoppable
    {
        #region << Default Section Constants >>

        /// <summary>
        /// Per-thread flags, so each thread sees only its own Load or Save in progress. OnLoadXml
        /// and OnSaveXml can test them to tell a file load or save from a direct FromXml or ToXml
        /// call on the same thread.
        /// </summary>
        [ThreadStatic]
        protected internal static bool IsLoading;
        [ThreadStatic]
        protected internal static bool IsSaving;

        #endregion << Configuration Section Constants >>

        #region << Constants >>

        /// <summary>
        /// Overwritten in the constructor with the runtime type name, which is then used for every
        /// log entry and for the TransactionalFile.
        /// </summary>
        private readonly string _logCategory = "BaseXmlConfigurationObject";

        #endregion << Constants >>

        #region << Data >>

        /// <summary>
        /// Serializes OnLoadXml calls, so a caller's Load and the runner thread's reload never
        /// parse into the object at the same time.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Bound to ConfigFilePath once at construction; a later change to the path does not rebind
        /// it.
        /// </summary>
        private TransactionalFile _settingsFile;
        /// <summary>
        /// Counts each parse attempt made while holding `_syncRoot`, whether it succeeded or not.
        /// </summary>
        private readonly SamplingSpeedCalc LoadCalc = new SamplingSpeedCalc();
        private readonly SamplingSpeedCalc LoadRetryCalc = new SamplingSpeedCalc();
        /// <summary>
        /// Receives the number of handlers that ran without throwing in one NotifyChanged pass.
        /// </summary>
        private readonly SamplingSpeedCalc NotifyCalc = new SamplingSpeedCalc();
        /// <summary>
        /// Last write time of the file after the latest successful Load or Save; it stays
        /// DateTime.MinValue until one succeeds.
        /// </summary>
        internal DateTime FileChangeTimeUtc = DateTime.MinValue;

        private readonly bool _enableFileWatcher;
        /// <summary>
        /// Version counter that Enqueue increments; the runner reloads while it reports a pending
        /// version.
        /// </summary>
        private readonly ChangeVersionPending  _filePending = new ChangeVersionPending();
        /// <summary>
        /// Null or empty means the DefaultConfigFilePath fallback in ConfigFilePath applies.
        /// </summary>
        private string _filePath;

        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please set file path over the constructor.")]
        protected string m_LoadedConfigurationFile;

        /// <summary>
        /// Handlers are invoked on the runner thread, not on the thread that saved or saw the file
        /// change.
        /// </summary>
        internal EventHandler Changed;

        /// <summary>
        /// Static, so one background thread serves notifications for every instance in the process.
        /// </summary>
        private static readonly SellarixNotifyRunner NotifyRunner = new SellarixNotifyRunner();

        /// <summary>
        /// Created only when the watcher is enabled; Save reads its EnableRaisingEvents state to
        /// decide whether to pause it.
        /// </summary>
        private FileSystemWatcher _fsWatcher;
        /// <summary>
        /// SaveCalc counts Save calls and SaveRetryCalc their failed attempts; both are updated
        /// together under the SaveCalc lock.
        /// </summary>
        private readonly SamplingSpeedCalc SaveCalc = new SamplingSpeedCalc();
        private readonly SamplingSpeedCalc SaveRetryCalc = new SamplingSpeedCalc();

        #endregion << Data >>

        #region << Public Abstract Properties >>
        /// <summary>
        /// Read during base construction, before a derived constructor body has run, so an override
        /// must not depend on fields set there.
        /// </summary>
        public abstract string DefaultConfigFilePath { get; }
        #endregion << Public Abstract Properties >>

        #region << Protected Abstract Properties >>
        /// <summary>
        /// Receives the `configuration` element; through Load() and FromXml this is null when the
        /// document has no such element.
        /// </summary>
        protected abstract void OnLoadXml(XmlNode node);


        /// <summary>
        /// Called inside an already open `configuration` element; the override writes only the
        /// inner content.
        /// </summary>
        protected abstract void OnSaveXml(XmlTextWriter wr);
        #endregion << Protected Abstract Properties >>

        #region << Public Properties >>
        /// <summary>
        /// Example: with `_filePath` equal to "" the getter returns DefaultConfigFilePath, so the
        /// string constructor given null or "" still ends up on the default path.
        /// </summary>
        public string ConfigFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_filePath))
                {
                    return DefaultConfigFilePath;
                }
                return _filePath;
            }

            // Only changes the reported path; `_settingsFile` and the watcher keep the path they
            // were built with.
            internal set { _filePath = value; }
        }
        #endregion << Public Properties >>

        #region << Loading >>

        /// <summary>
        /// Parses an in-memory document without taking `_syncRoot`, setting IsLoading or updating
        /// FileChangeTimeUtc.
        /// </summary>
        internal void Load(XmlDocument xmlDoc)
        {
            var node = XmlNodeHelper.SelectSingleNode("configuration", xmlDoc);
            OnLoadXml(node);
        }

        /// <summary>
        /// Both obsolete overloads exist only for signature compatibility and always throw
        /// NotSupportedException.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please set file path over the constructor and call the method Load().")]
        public void Load(string filePath)
        {
            throw new NotSupportedException("Obsoleted in 8.0. Will be removed in a future release. Please set file path over the constructor and call the method Load().");
        }

        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please set file path over the constructor and call the method Save().")]
        public void Save(string filePath)
        {
            throw new NotSupportedException("Obsoleted in 8.0. Will be removed in a future release. Please set file path over the constructor and call the method Save().");
        }
        #endregion << Loading >>

        #region << Constructors >>
        /// <summary>
        /// Default path, no watcher; the bool overloads below add the watcher choice, and the
        /// string overloads take an explicit path.
        /// </summary>
        protected BaseXmlConfigurationObject()
            : this(true, null, false)
        {
        }

        protected BaseXmlConfigurationObject(string filePath)
            : this(false, filePath, false)
        {
        }

        protected internal BaseXmlConfigurationObject(bool enableFileWatcher)
            : this(true, null, enableFileWatcher)
        {
        }

        protected internal BaseXmlConfigurationObject(string filePath, bool enableFileWatcher)
            : this(false, filePath, enableFileWatcher)
        {
        }

        /// <summary>
        /// Order matters: `_filePath` must be set before ConfigFilePath is read to build the
        /// TransactionalFile, and InitWatcher also reads that path.
        /// </summary>
        private BaseXmlConfigurationObject(bool useDefaultFilePath, string filePath, bool enableFileWatcher)
        {
            _logCategory = GetType().Name;

            if (!useDefaultFilePath)
            {
                _filePath = filePath;
            }
            _settingsFile = new TransactionalFile(ConfigFilePath)
            {
                LogCategory = _logCategory
            };

            _enableFileWatcher = enableFileWatcher;
            if (_enableFileWatcher)
            {
                InitWatcher();
            }
        }
        #endregion << Constructors >>

        /// <summary>
        /// Throws XmlException from LoadXml on malformed text before OnLoadXml is reached.
        /// </summary>
        internal void FromXml(string configXml)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(configXml);

            FromXml(xmlDoc);
        }

        /// <summary>
        /// The `//configuration` query selects the first element with that name anywhere in the
        /// document, in document order.
        /// </summary>
        internal void FromXml(XmlNode node)
        {
            var xmlConfigNode = node.SelectSingleNode("//configuration");
            OnLoadXml(xmlConfigNode);
        }

        /// <summary>
        /// Throws SellarixShutdownException during shutdown; any other failure to read the file is
        /// silently ignored because the bool result is discarded.
        /// </summary>
        public void Load()
        {
            Load(true);
        }

        /// <summary>
        /// Returns true only when the file was read and OnLoadXml finished; a missing document or
        /// read error returns false, and exceptions from OnLoadXml propagate to the caller.
        /// </summary>
        private bool Load(bool throwShutdownException)
        {
            //
            // Protect from thread abort exception by shutdown logic.
            //
            if (SellarixPerformance.IsShuttingDown)
            {
                if (throwShutdownException)
                {
                    throw new SellarixShutdownException();
                }

                return false;
            }

            if (_disposed)
            {
                return false;
            }

            bool succeeded = false;

            // Set before the file is read and cleared in the outer finally, so it covers OnLoadXml
            // even if it throws.
            IsLoading = true;
            try
            {
                string err = null;
                // A null `_settingsFile` is treated like an unreadable file: no document, result
                // false.
                var xmlDoc = (_settingsFile == null) ? null : _settingsFile.LoadXml(out err);
                if (xmlDoc == null || err != null)
                {
                    return false;
                }

                lock (_syncRoot)
                {
                    try
                    {
                        var xmlConfigNode = xmlDoc.SelectSingleNode("//configuration");
                        OnLoadXml(xmlConfigNode);

                        succeeded = true;
                    }
                    finally
                    {
                        // FileChangeTimeUtc advances only after a complete parse, so a throwing
                        // OnLoadXml leaves the previous stamp.
                        if (succeeded)
                        {
                            FileChangeTimeUtc = _settingsFile.LastWriteTimeUtc;
                        }
                        LoadCalc.Next(1, DateTime.UtcNow.Ticks);
                    }
                }
            }
            finally
            {
                IsLoading = false;
                // Every unsuccessful attempt, including the early false returns for a missing
                // document or read error, is counted here.
                if (!succeeded)
                {
                    lock (LoadRetryCalc)
                    {
                        LoadRetryCalc.Next(1, DateTime.UtcNow.Ticks);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Takes a snapshot of the invocation list and calls each handler in turn. A handler that
        /// throws is logged in profile mode and the rest still run. Thread abort and shutdown
        /// exceptions end the pass.
        /// </summary>
        private void NotifyChanged()
        {
            int notifyCount = 0;
            try
            {
                try
                {
                    if (_disposed || SellarixPerformance.IsShuttingDown)
                    {
                        return;
                    }

                    if (Changed == null)
                    {
                        return;
                    }

                    var invList = Changed.GetInvocationList();
                    if (invList.Length <= 0)
                    {
                        return;
                    }

                    // Shutdown is rechecked before each handler, so a long list stops part way
                    // once shutdown begins.
                    for (int j = 0; (j < invList.Length) && !SellarixPerformance.IsShuttingDown; ++j)
                    {
                        try
                        {
                            // DynamicInvoke passes this instance and EventArgs.Empty as the sender
                            // and event arguments.
                            invList[j].DynamicInvoke(new object[] { this, EventArgs.Empty });
                            ++notifyCount;
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            if (ex.IsShutdownException())
                            {
                                throw;
                            }

                            if (SellarixLog.IsProfile && (!SellarixPerformance.IsShuttingDown))
                            {
                                SellarixLog.ReportProfileWithSource(_logCategory, SellarixLog.ExceptionMessage("[DEBUG] Failed to notify setting change.", ex));
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (ex.IsShutdownException())
                    {
                        throw;
                    }

                    if (SellarixLog.IsProfile && !SellarixPerformance.IsShuttingDown)
                    {
                        SellarixLog.ReportProfileWithSource(_logCategory, SellarixLog.ExceptionMessage("[DEBUG] Failed to notify setting change.", ex));
                    }
                }
            }
            finally
            {
                // Runs even when an abort or shutdown exception escapes, so handlers that already
                // completed are still counted.
                if (notifyCount > 0)
                {
                    lock (NotifyCalc)
                    {
                        NotifyCalc.Next((long)notifyCount, DateTime.UtcNow.Ticks);
                    }
                }
            }
        }

        /// <summary>
        /// FileSystemWatcher callback, wired to both Changed and Renamed. It only increments the
        /// pending version and queues the instance, so the reload and notification happen on the
        /// runner thread.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                if (SellarixPerformance.IsShuttingDown)
                {
                    return;
                }

                //
                // Queue this change in the notify thread
                //
                NotifyRunner.Enqueue(this, _filePending);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                SellarixLog.ReportExceptionWithSource(_logCategory, ex, "Error handling config file change", ex);
            }
        }

        /// <summary>
        /// Adapts Load for the runner: false when the load failed, was skipped, or threw a
        /// non-shutdown exception, which makes ProcessCandidate requeue the instance.
        /// </summary>
        private bool ServeFileChangeStep()
        {
            try
            {
                return Load(false);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (ex.IsShutdownException())
                {
                    throw;
                }

                if (SellarixLog.IsProfile)
                {
                    SellarixLog.ReportProfileWithSource(_logCategory, SellarixLog.ExceptionMessage("[DEBUG] Failed to serve file change: " + _filePending, ex));
                }
            }

            return false;
        }

        #region << Saving >>
        /// <summary>
        /// Save the settings.
        /// </summary>
        public void Save()
        {
            // Without a file there is nothing to write, so the call returns without counting a
            // save.
            if (_settingsFile == null)
            {
                return;
            }

            const int maxRetries = 100;

            bool succeeded = false;
            int retries = 0;
            var startTime = DateTime.UtcNow;
            // Captured once, so the watcher is re-enabled at the end only if it was raising events
            // when Save began.
            bool enabled = _fsWatcher != null && _fsWatcher.EnableRaisingEvents;

            IsSaving = true;
            try
            {
                // Stops early once disposed; the loop then falls through to the exception below
                // even though fewer than 100 attempts ran.
                for (int i = 1; (i <= maxRetries) && !_disposed; ++i)
                {
                    if (TrySave(enabled, ref succeeded, ref retries))
                    {
                        return;
                    }

                    // Back-off is i ms for the first 50 attempts, then 10*i ms. Example: attempt
                    // 51 waits 510 ms; if all 100 fail, the waits total 1275 + 37750 = 39025 ms.
                    SellarixPerformance.Sleep(i > 50 ? i * 10 : i, true);
                }
                throw new Exception("Failed to save config setting in " + maxRetries + " retries @ " + (DateTime.UtcNow - startTime) + ", recent error: " + (_settingsFile.LastSaveError ?? "<unknown>"));
            }
            finally
            {
                IsSaving = false;
                try
                {
                    lock (SaveCalc)
                    {
                        SaveCalc.Next(1, DateTime.UtcNow.Ticks);
                        SaveRetryCalc.Next(retries, SaveCalc.UtcNowTicks);
                    }
                }
                finally
                {
                    // Restores events in case an exception between TrySave's disable and its own
                    // finally left the watcher off.
                    if (enabled && !_fsWatcher.EnableRaisingEvents)
                    {
                        _fsWatcher.EnableRaisingEvents = true;
                    }

                    // A successful save also increments the pending version, so the runner rereads
                    // the file just written and raises Changed.
                    if (_enableFileWatcher)
                    {
                        if (succeeded)
                        {
                            NotifyRunner.Enqueue(this, _filePending);
                        }
                    }

                    if (SellarixLog.IsProfile)
                    {
                        string m = "[DEBUG] Settings save " + (succeeded ? "succeeded" : "failed") + ", retries=" + retries + ", time=" + (DateTime.UtcNow - startTime) + ", stamp: " + FileChangeTimeUtc.Ticks.ToString("X8");
                        SellarixLog.ReportProfile(m, _logCategory);
                    }
                }
            }

        }

        /// <summary>
        /// 3072 is passed to StringBuilderCache.ToXml as an integer argument; UTF-8 encoding and
        /// indented formatting are requested.
        /// </summary>
        internal string ToXml()
        {
            return StringBuilderCache.ToXml(3072, Encoding.UTF8, Formatting.Indented, ToXml);
        }

        internal void ToXml(XmlTextWriter wr)
        {
            using (IsSaving ? new XmlElementCopyrightHeaderWriter(wr) : null)
            using (new ElementWriter(wr, "configuration"))
            {
                OnSaveXml(wr);
            }
        }

        /// <summary>
        /// One save attempt. It returns true only after TrySaveFile succeeds. Any failure,
        /// including an exception other than ThreadAbortException, returns false and adds one to
        /// retries.
        /// </summary>
        private bool TrySave(bool enabled, ref bool succeeded, ref int retries)
        {
            try
            {
                try
                {
                    // Serialized before the lock is taken, so OnSaveXml runs only once per attempt
                    // and not while the file is locked.
                    string xmlStr = ToXml();

                    try
                    {
                        // Events are paused during the write so the watcher does not queue a
                        // change for this process's own save.
                        if (enabled)
                        {
                            _fsWatcher.EnableRaisingEvents = false;
                        }
                        // Any attempt that does not acquire the lock returns false, and Save
                        // retries after its back-off.
                        using (TransactionalFile.FileLock flock = _settingsFile.AcquireLock(5))
                        {
                            if (flock == null || !flock.IsAcquired)
                            {
                                return false;
                            }
                            if (_disposed || SellarixPerformance.IsShuttingDown)
                            {
                                return false;
                            }

                            // The stamp is taken right after the write so FileChangeTimeUtc
                            // matches the file this instance produced.
                            if (_settingsFile.TrySaveFile(flock, xmlStr))
                            {
                                FileChangeTimeUtc = _settingsFile.LastWriteTimeUtc;
                                succeeded = true;

                                return true;
                            }
                        }
                    }
                    finally
                    {
                        if (enabled)
                        {
                            _fsWatcher.EnableRaisingEvents = true;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch
                {
                }
            }
            finally
            {
                // Counted in finally so that failed attempts, exceptions and early returns all
                // increase retries.
                if (!succeeded)
                {
                    ++retries;
                }
            }

            return false;
        }
        #endregion << Saving >>

        #region << IDisposable Members >>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes this instance from the runner's queue first, so a queued reload does not run
        /// against the released watcher and file.
        /// </summary>
        private void Shutdown()
        {
            try
            {
                NotifyRunner.Dequeue(this);
            }
            catch
            { }

            // Both fields are passed by reference to SafeOps.SafeDispose.
            SafeOps.SafeDispose(ref _fsWatcher);
            SafeOps.SafeDispose(ref _settingsFile);
        }

        /// <summary>
        /// Runs Shutdown at most once per instance, whether reached from Dispose or from the
        /// finalizer; exceptions from Shutdown are swallowed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //
            // Check to see if Dispose has already been called.
            //
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            try
            {
                Shutdown();
            }
            catch
            { }
        }

        /// <summary>
        /// Volatile because the runner thread, the watcher callback and the Save loop read it
        /// without holding a lock.
        /// </summary>
        volatile bool _disposed;

        /// <summary>
        /// The finalizer takes the same Shutdown path as Dispose, so the queue entry and watcher
        /// are released even if Dispose was never called.
        /// </summary>
        ~BaseXmlConfigurationObject()
        {
            try
            {
                Dispose(false);
            }
            catch
            { }
        }
        #endregion << IDisposable Members >>

        #region << Behaviors >>

        /// <summary>
        /// Only clears the subscribers; the watcher and file stay open until Dispose.
        /// </summary>
        public virtual void Stop()
        {
            //
            // Set Changed to null in advance of stopping the thread to prevent hanging dependent object to reconnect during stopping routine.
            //
            Changed = null;
        }

        /// <summary>
        /// Returns at once if a watcher exists. Filter is the file name and Path its folder, so
        /// only that file raises events; events are switched on before the watcher is published to
        /// `_fsWatcher`.
        /// </summary>
        internal void InitWatcher()
        {
            if (_fsWatcher != null)
            {
                return;
            }

            // FileName and DirectoryName are included with LastWrite so that renames onto the
            // settings file are reported as well as writes.
            var w = new FileSystemWatcher
            {
                Filter = Path.GetFileName(ConfigFilePath),
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite
            };

            w.Changed += OnChanged;
            w.Renamed += OnChanged;

            w.Path = Path.GetDirectoryName(ConfigFilePath);

            //
            // Ready to go!
            //
            w.EnableRaisingEvents = true;

            _fsWatcher = w;
        }

        /// <summary>
        /// Owns one background thread that drains a set of instances waiting to reload or notify.
        /// The thread is started lazily by WakeUp and stopped on process shutdown.
        /// </summary>
        private class SellarixNotifyRunner : IDisposable
        {
            #region << Constants >>

            /// <summary>
            /// In milliseconds; the loop rechecks the queue at least once a minute even without a
            /// wake signal.
            /// </summary>
            private const int WaitTimeout = 60000;

            #endregion << Constants >>

            private EventWaitHandle _wakeup;
            /// <summary>
            /// Guarded by locking the set itself; a HashSet keeps each instance at most once, so
            /// repeated changes collapse into one entry.
            /// </summary>
            private readonly HashSet<BaseXmlConfigurationObject> _requests = new HashSet<BaseXmlConfigurationObject>();
            private Thread _thread;
            /// <summary>
            /// Guards creation of the wake event and starting or stopping the thread, separately
            /// from the request set.
            /// </summary>
            private readonly object _syncRoot = new object();

            private int WaitResult { get; set; }

            /// <summary>
            /// Created lazily with double-checked locking; the barrier makes the event fully
            /// constructed before other threads can see it.
            /// </summary>
            private EventWaitHandle WakeEvent
            {
                get
                {
                    if (_wakeup != null)
                    {
                        return _wakeup;
                    }

                    lock (_syncRoot)
                    {
                        //
                        // Recheck
                        //
                        if (_wakeup != null)
                        {
                            return _wakeup;
                        }

                        // Auto-reset: a Set made while the loop is busy stays signaled, so the
                        // next wait returns at once and no change is missed.
                        var wakeup = new AutoResetEvent(false);
                        Thread.MemoryBarrier();
                        _wakeup = wakeup;
                    }

                    return _wakeup;
                }
            }

            private bool IsRunning
            {
                get { return (_thread != null) && _thread.IsAlive; }
            }

            /// <summary>
            /// Registers Shutdown so the thread is stopped, or aborted if it will not stop, when
            /// the process shuts down.
            /// </summary>
            public SellarixNotifyRunner()
            {
                SellarixPerformance.SubscribeForShutdown(Shutdown);
            }

            private bool CanRun()
            {
                if (IsRunning)
                {
                    return false;
                }

                return !SellarixPerformance.IsShuttingDown;
            }

            /// <summary>
            /// Starts the thread at most once; IsRunning is rechecked under the lock because two
            /// enqueuing threads can both pass the first check.
            /// </summary>
            private void Run()
            {
                if (IsRunning)
                {
                    return;
                }

                if (!CanRun())
                {
                    return;
                }

                lock (_syncRoot)
                {
                    //
                    // Recheck
                    //
                    if (IsRunning)
                    {
                        return;
                    }

                    //
                    // Disable flow to the thread
                    //
                    using (ExecutionContext.SuppressFlow())
                    {
                        // Background so it never keeps the process alive; the surrounding
                        // SuppressFlow keeps the caller's execution context off the new thread.
                        var thread = new Thread(RunnerThreadProc) { Name = "SellarixNotifyRunner", IsBackground = true };
                        Thread.MemoryBarrier();
                        _thread = thread;
                        thread.Start();
                    }
                }
            }

            /// <summary>
            /// Thread body: runs the loop, resets an abort so the thread ends quietly, and logs
            /// start and stop in profile mode.
            /// </summary>
            private void RunnerThreadProc()
            {
                if (SellarixLog.IsProfile)
                {
                    SellarixLog.ReportProfile("Thread is started: id=" + Thread.CurrentThread.ManagedThreadId + (string.IsNullOrEmpty(Thread.CurrentThread.Name) ? string.Empty : "; name=" + Thread.CurrentThread.Name));
                }

                try
                {
                    try
                    {
                        PerformLoop();
                    }
                    catch (ThreadAbortException)
                    {
                        Thread.ResetAbort();
                    }
                    catch (Exception ex)
                    {
                        if (ex.IsShutdownException())
                        {
                            return;
                        }

                        if (SellarixLog.IsTrace)
                        {
                            SellarixLog.ReportTrace(SellarixLog.ExceptionMessage("An unhandled exception occurred while executing the thread: id=" + (string.IsNullOrEmpty(Thread.CurrentThread.Name) ? string.Empty : "; name=" + Thread.CurrentThread.Name), ex));
                        }
                    }
                }
                finally
                {
                    if (SellarixLog.IsProfile)
                    {
                        SellarixLog.ReportProfile("Thread is stopped: id=" + (string.IsNullOrEmpty(Thread.CurrentThread.Name) ? string.Empty : "; name=" + Thread.CurrentThread.Name) + SellarixPerformance.ShutdownSuffix);
                    }
                }
            }

            ~SellarixNotifyRunner()
            {
                Dispose(false);
            }

            /// <summary>
            /// Processes the queue, then waits on the shutdown event (index 0) and the wake event
            /// (index 1).
            /// </summary>
            private void PerformLoop()
            {
                const int minWaitResult = 1;
                var waitHandles = new WaitHandle[] { SellarixPerformance.ShutdownEvent, WakeEvent };

                while (!SellarixPerformance.IsShuttingDown)
                {
                    //
                    // Read queued values
                    //
                    try
                    {
                        PerformWork();
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        if (ex.IsShutdownException())
                        {
                            throw;
                        }

                        SellarixLog.ReportException(ex, "An unhandled exception occurred while executing the thread: id=" + (string.IsNullOrEmpty(Thread.CurrentThread.Name) ? string.Empty : "; name=" + Thread.CurrentThread.Name));
                    }

                    // WaitAny returns the index of the signaled handle or WaitTimeout. A timeout
                    // or a wake continues the loop; only index 0, shutdown, returns.
                    WaitResult = WaitHandle.WaitAny(waitHandles, WaitTimeout, false);
                    if (WaitResult == WaitHandle.WaitTimeout)
                    {
                        continue;
                    }
                    if (WaitResult >= minWaitResult)
                    {
                        continue;
                    }

                    return;
                }
            }

            /// <summary>
            /// Drains the queue one instance at a time until it is empty or shutdown starts; items
            /// added during the drain are picked up in the same pass.
            /// </summary>
            private void PerformWork()
            {
                BaseXmlConfigurationObject obj;

                while (!SellarixPerformance.IsShuttingDown && _requests.Count > 0)
                {
                    lock (_requests)
                    {
                        obj = GetCandidate();
                    }

                    if (obj == null)
                    {
                        // A null candidate means a disposed instance was dropped; the wait is 0 ms
                        // when more work is waiting, otherwise 1 ms.
                        SellarixPerformance.Sleep((_requests.Count > 1) ? 0 : 1, true);
                        continue;
                    }

                    // A failed instance goes back into the set and is retried after the same short
                    // pause, so other queued instances get a turn.
                    if (!ProcessCandidate(obj))
                    {
                        lock (_requests)
                        {
                            _requests.Add(obj);
                        }
                        SellarixPerformance.Sleep((_requests.Count > 1) ? 0 : 1, true);
                    }
                }
            }

            /// <summary>
            /// Takes whichever element the set enumerates first, so the order is not FIFO. Each
            /// branch returns right after Remove, which keeps the enumerator from advancing over a
            /// changed set.
            /// </summary>
            private BaseXmlConfigurationObject GetCandidate()
            {
                foreach (var c in _requests)
                {
                    try
                    {
                        if (c._disposed)
                        {
                            _requests.Remove(c);
                            return null;
                        }

                        _requests.Remove(c);
                        return c;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch
                    {
                    }
                }
                return null;
            }

            /// <summary>
            /// A pending version is reloaded first. Changed is raised only when that reload
            /// succeeds and Done accepts the version captured before it. Otherwise the result is
            /// false and the instance is requeued.
            /// </summary>
            private static bool ProcessCandidate(BaseXmlConfigurationObject target)
            {
                if (target._filePending.IsPending())
                {
                    // Captured before loading so the reload is matched to the version it covers.
                    var pendingVersion = target._filePending.PendingVersion;
                    if (!target.ServeFileChangeStep())
                    {
                        return false;
                    }

                    if (target._filePending.Done(pendingVersion))
                    {
                        // done all file requests
                    }
                    else
                    {
                        return false;
                    }
                }

                try
                {
                    // NotifyChanged logs handler failures itself, so only shutdown or abort
                    // exceptions escape from here.
                    target.NotifyChanged();
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (ex.IsShutdownException())
                    {
                        throw;
                    }
                    //ignore exception. it has already logged
                }

                return true;
            }

            /// <summary>
            /// Starts the thread if it is not alive, then signals it.
            /// </summary>
            private void WakeUp()
            {
                if (!IsRunning)
                {
                    Run();
                }

                WakeEvent.Set();
            }

            /// <summary>
            /// Only removes the entry; the instance's pending version counter is left as it is.
            /// </summary>
            public void Dequeue(BaseXmlConfigurationObject fileObj)
            {
                lock (_requests)
                {
                    _requests.Remove(fileObj);
                }
            }

            /// <summary>
            /// Always returns true; null or disposed targets are ignored. The version is
            /// incremented under the same lock as the Add, so the runner never finds a new version
            /// without the entry.
            /// </summary>
            public bool Enqueue(BaseXmlConfigurationObject target, ChangeVersionPending pending)
            {
                if (target == null || target._disposed)
                {
                    return true;
                }

                lock (_requests)
                {
                    if (pending != null)
                    {
                        pending.Increment();
                    }

                    _requests.Add(target);
                }

                WakeUp();
                return true;
            }

            private void Shutdown()
            {
                try
                {
                    Thread th;
                    // Waits 1 ms for the thread to end and aborts it only when that join times
                    // out.
                    if (!Stop(1, out th))
                    {
                        SafeOps.Abort(th, 0);
                    }
                }
                catch
                { }
            }

            /// <summary>
            /// Detaches `_thread` under the lock, then wakes the thread and joins it for up to
            /// waitMilliseconds. The result is true when there was no thread, it had ended, it is
            /// the calling thread, or the join succeeded. A later WakeUp can start a new thread
            /// unless shutdown is in progress.
            /// </summary>
            private bool Stop(int waitMilliseconds, out Thread t)
            {
                t = null;

                if (_thread == null)
                {
                    return true;
                }

                lock (_syncRoot)
                {
                    if (_thread == null)
                    {
                        return true;
                    }

                    t = _thread;
                    _thread = null;
                }

                //
                // NotifyChange/Shutdown and so the Stop method may have been called on the callback thread of self-Notify (in the NotifyChange event).
                // 
                if (t != null && t.IsAlive)
                {
                    var wakeup = WakeEvent;
                    if (wakeup != null)
                    {
                        wakeup.Set();
                    }

                    // A thread cannot join itself, which happens when Stop is reached from a
                    // Changed handler running on this thread.
                    if (waitMilliseconds > 0 && ((object)t != Thread.CurrentThread))
                    {
                        return t.Join(waitMilliseconds);
                    }
                }

                return true;
            }



            #region << IDisposable Members >>
            void IDisposable.Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Stops the thread with a 1 ms wait but never aborts it, unlike Shutdown.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                try
                {
                    Thread th;
                    Stop(1, out th);
                }
                catch
                { }
            }
            #endregion << IDisposable Members >>
        }
        #endregion << Behaviors >>
    }
}
