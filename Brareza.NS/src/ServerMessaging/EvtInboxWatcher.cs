/*
 * Wraps a FileSystemWatcher on one directory, counting each created or changed notification and
 * passing it on to FileArrived subscribers. The shorter constructors default to no subdirectories
 * and to listening at once. If the directory is missing at construction, no watcher is made:
 * EnableRaisingEvents then reads false, setting it does nothing, and IsDisposed reads true.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Threading;
using Brareza.NS.Logging;
using Brareza.Profiling.Support;
using Brareza.Diagnostics.Utility;

namespace Brareza.NS.ServerMessaging
{
    internal class EvtInboxWatcher : IDisposable
    {
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Updated with Interlocked because notifications may be handled concurrently. It counts
        /// notifications, not distinct files, so one file that raises both Created and Changed
        /// counts twice.
        /// </summary>
        private long _messagesProcessed;

        public string Path { get; private set; }

        public string Name => Path;

        public long MessagesProcessed => _messagesProcessed;

        public bool EnableRaisingEvents
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get => _watcher != null && _watcher.EnableRaisingEvents;
            // Ignored when no watcher exists, for example when the directory was missing at
            // construction.
            set
            {
                if (_watcher != null)
                    _watcher.EnableRaisingEvents = value;
            }
        }

        /// <summary>
        /// Also true when the directory was missing at construction, since no watcher was ever
        /// created.
        /// </summary>
        public bool IsDisposed
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get => _watcher == null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public EvtInboxWatcher(string path)
          : this(path, false)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public EvtInboxWatcher(string path, bool includeSubdirectories)
          : this(path, includeSubdirectories, true)
        {
        }

        public EvtInboxWatcher(string path, bool includeSubdirectories, bool startListening)
        {
            Path = path;
            // The directory is checked only here, so one created later is never watched by this
            // instance.
            if (!Directory.Exists(path))
            {
                EventLog.ReportInfo(string.Format("Event inbox watcher requested for directory that doesn't exist yet. If directory is created later receiver service will need to be restarted. Directory:{0}", path));
            }
            else
            {
                _watcher = new FileSystemWatcher(path);
                _watcher.Created += new FileSystemEventHandler(OnFileArrived);
                _watcher.Changed += new FileSystemEventHandler(OnFileArrived);
                // Size and LastWrite changes both raise Changed, so a file written in several
                // steps can produce several notifications.
                _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
                _watcher.IncludeSubdirectories = includeSubdirectories;
                // When false, the watcher is configured but idle until EnableRaisingEvents is set
                // to true.
                if (!startListening)
                    return;
                _watcher.EnableRaisingEvents = true;
            }
        }

        private void OnFileArrived(object sender, FileSystemEventArgs e)
        {
            try
            {
                // The count is taken before subscribers run, so a notification whose handler
                // throws is still counted.
                Interlocked.Increment(ref _messagesProcessed);
                FileArrived?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                // Exceptions from subscribers are logged and swallowed here rather than
                // propagating out of the watcher's event callback.
                EventLog.ReportException("Error handling file arrive notification in event inbox watcher.", ex);
            }
        }

        public event FileSystemEventHandler FileArrived;

        public void Dispose()
        {
            SafeOps.SafeDispose(ref _watcher);
            GC.SuppressFinalize(this);
        }
    }
}
