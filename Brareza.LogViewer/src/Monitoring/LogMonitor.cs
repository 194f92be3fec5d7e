/*
 * Fills a shared log data store from .log files and zip archives found in watched folders. It uses
 * a background monitor thread, file system watchers and a pool of parser threads. The monitor
 * thread runs major updates, which list every watched file and queue the changed ones, and minor
 * updates, which reread only the paths the watchers reported. Each load resumes from a per-file
 * position kept in _fileDetails and hands parsed records to the store in blocks. Every queued job
 * and loop captures the long Version counter, so raising it cancels in-flight work. Initialize
 * must run before Start or any import.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;

using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Utility;
using Brareza.LogViewer.UI.Forms;
using Brareza.LogViewer.UI.Controls;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;
using Brareza.Common.Threading;

namespace Brareza.LogViewer.Monitoring
{
	public static class LogMonitor
	{
		#region Support

		/// <summary>
		/// Base for a queued import job. Version holds the counter value captured when the job was
		/// made, so Import can drop the job once the counter has moved on.
		/// </summary>
		private abstract class ImportRequestBase
		{
			public long Version;
			/// <summary>
			/// When true the job goes through the parser pool; when false Import parses on the
			/// calling thread, one file at a time.
			/// </summary>
			public bool Pooled = true;

			public abstract void Import();
		}

		private class ImportRequest : ImportRequestBase
		{
			public String Path;

			public ImportRequest(String file, int ver)
			{
				Path = file;
				Version = ver;
			}

			/// <summary>
			/// A stale job does nothing; otherwise its path is queued to the pool, or processed
			/// inline through ThreadPoolOnProcessFile with a null pool state.
			/// </summary>
			public override void Import()
			{
				if (Version != LogMonitor.Version)
					return;

				if (Pooled)
					_threadPool.Enqueue(Path, Version);
				else
					ThreadPoolOnProcessFile(null, new VersionedValue<string> {Version = Version, Value = Path});
			}
		}

		private class MultiImportRequest : ImportRequestBase
		{
			public readonly List<String> Paths;

			public MultiImportRequest(String file, long ver)
			{
				Paths = new List<string> {file};
				Version = ver;
			}

			public MultiImportRequest(ICollection<string> files, long ver)
			{
				Paths = new List<string>(files.Count);
				Paths.AddRange(files);
				Version = ver;
			}

			public int Count
			{
				get
				{
					if(Paths == null)
						return 0;
					return Paths.Count;
				}
			}

			/// <summary>
			/// Inline processing rechecks the version before each path, so a version change stops a
			/// long list between files and not only at the start.
			/// </summary>
			public override void Import()
			{
				if (Version != LogMonitor.Version)
					return;

				if(Paths == null || Paths.Count == 0)
					return;

				if (Pooled)
					_threadPool.Enqueue(Paths, Version);
				else
					foreach(String path in Paths)
					{
						if (Version != LogMonitor.Version)
							return;
						ThreadPoolOnProcessFile(null, new VersionedValue<string> { Version = Version, Value = path });
					}
			}
		}

		/// <summary>
		/// Auto-reset signal that wakes the monitor thread; set by watcher events, InitMajorUpdate
		/// and the MonitorThread setter.
		/// </summary>
		private static readonly AutoResetEvent _changeDetected = new AutoResetEvent(false);
		private static readonly object _watchersSyncRoot = new object();
		/// <summary>
		/// Watchers keyed by folder path, case-insensitively, so the same folder typed with
		/// different casing maps to one watcher; guarded by _watchersSyncRoot.
		/// </summary>
		private static readonly NullableDictionary<String, FileSystemWatcher> _watchers = new NullableDictionary<string, FileSystemWatcher>(8, StringComparer.CurrentCultureIgnoreCase);

		/// <summary>
		/// Full paths reported by watchers since the last minor update; the set collapses repeated
		/// events for one file and is guarded by locking itself.
		/// </summary>
		private static readonly HashSet<String> _changedFiles = new HashSet<string>();

		private static readonly InterlockedLong _version = new InterlockedLong();

		private static readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);

		public static readonly LogMonitorStats Stats = new LogMonitorStats();

		/// <summary>
		/// Per-file read state keyed by full path. This object is also SyncRoot, so locking either
		/// name locks the same monitor; where both are held, this lock is taken before
		/// _changedFiles.
		/// </summary>
		private static readonly NullableDictionary<String, FileDetails> _fileDetails = new NullableDictionary<string, FileDetails>(100);

		/// <summary>
		/// Lower bound for loaded data: the pool skips files created before it, minor updates skip
		/// changed files last written before it, and the parser skips records dated before it.
		/// DateTime.MinValue disables the cut.
		/// </summary>
		public static DateTime MinTime = DateTime.MinValue;

		/// <summary>
		/// Exact formats tried first for timestamps whose third character is '/' or '.', which
		/// carry a year; TryGetDateTime falls back to a general parse.
		/// </summary>
		public static readonly string[] DateTimeYearedFormats = new[] { "MM/dd/yyyy HH:mm:ss.fffffff zzz", "MM/dd/yyyy HH:mm:ss.fffffff", "MM.dd.yyyy HH:mm:ss.fffffff zzz" };
		/// <summary>
		/// Formats for timestamps without a year; TryGetDateTime supplies the year afterwards.
		/// </summary>
		public static readonly string[] DateTimeNonYearedFormats = new[] { "MMM dd HH:mm:ss zzz", "MMM dd HH:mm:ss" };

		/// <summary>
		/// Styles shared by both format lists; AssumeLocal reads a timestamp without an offset as
		/// local time.
		/// </summary>
		internal const DateTimeStyles LogDateTimeStyles = DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal;
																  
		// ReSharper disable once ConvertToConstant.Global
		public static int MonitorPeriod = 500;

		private static readonly TimeoutCheck _majorUpdateCheck = new TimeoutCheck(300000000, true);
		private static readonly TimeoutCheck _minorUpdateCheck = new TimeoutCheck(5000000, false);
		/// <summary>
		/// Most files the recent-file filter may pick; zero or less disables this limit.
		/// </summary>
		private static volatile int _recentFileLimit = 10;
		/// <summary>
		/// Maximum age in days for the recent-file filter; zero or less disables it, so the default
		/// of -3 leaves only the file count limit in force.
		/// </summary>
		private static volatile int _recentDaysLimit = -3;
		private static volatile bool _recursiveMonitor = true;

		public static readonly WatchedFoldersManager WatchList = new WatchedFoldersManager();

		/// <summary>
		/// Per-thread record buffer reused by GetBuffer, so each parser thread fills its own block
		/// without locking.
		/// </summary>
		[ThreadStatic]
		private static List<LogData> _logBuffer;

		public const int MAX_EVENT_RECORDS_BLOCK = 10000;
		/// <summary>
		/// Parser pool created by Initialize; its callback is ThreadPoolOnProcessFile, and each
		/// queued path carries the version it was queued under.
		/// </summary>
		private static LightWorkerThreadPool<string> _threadPool;

		/// <summary>
		/// Set once the capacity prompt has been accepted, so CheckCapacityAlert asks only once per
		/// Start.
		/// </summary>
		private static bool _capacityAlertApproved;

		private static volatile ILogDataStore _dataStore;

		/// <summary>
		/// MonitorThreadProc keeps looping only while its own thread equals this field; clearing or
		/// replacing the field ends the loop.
		/// </summary>
		private static Thread _monitorThread;
		private static DateTime _monitorTime = DateTime.UtcNow;

		/// <summary>
		/// Flags other threads can read to see which kind of work is running; Throttle never yields
		/// while InMajorUpdate is set.
		/// </summary>
		public static volatile bool InMajorUpdate;
		public static volatile bool InMinorUpdate;
		public static volatile bool InImport;

		#region Private_Methods

		#region Folders

		/// <summary>
		/// Stops event delivery on every watcher and drops them all; later EnsureWatchers calls
		/// create watchers again for active folders.
		/// </summary>
		private static void ShutdownWatchers()
		{
			lock (_watchersSyncRoot)
			{
				foreach (var watcher in _watchers)
					watcher.Value.EnableRaisingEvents = false;
				_watchers.Clear();
				Stats.Watchers = 0;
			}
		}

		/// <summary>
		/// Brings watchers in line with WatchList. The first pass enables, creates or disables a
		/// watcher for each listed folder by its Active flag; the second rechecks every existing
		/// watcher so that folders which left the list lose theirs.
		/// </summary>
		private static void EnsureWatchers()
		{
			lock (_watchersSyncRoot)
			{
				foreach (var watchedFolder in WatchList.Get(false))
					SyncWatch(watchedFolder.Folder, watchedFolder.Active);

				// The keys are copied because SyncWatch can remove entries while this loop runs.
				foreach (var folder in _watchers.Keys.ToList())
					SyncWatch(folder);

				Stats.Watchers = _watchers.Count;
			}
		}

		/// <summary>
		/// Reconciles one folder with its desired state. A missing directory gets no watcher and is
		/// retried on a later call. Any exception is swallowed, so one bad folder leaves the others
		/// untouched.
		/// </summary>
		private static void SyncWatch(string folder, bool activate)
		{
			try
			{
				var watcher = _watchers[folder];
				if (watcher != null)
				{
					if (activate)
					{
						if (watcher.EnableRaisingEvents)
							return;
						if (!Directory.Exists(folder))
							return;
						watcher.EnableRaisingEvents = true;
					} else
					{
						if (watcher.EnableRaisingEvents)
							watcher.EnableRaisingEvents = false;
					}
				} else
				{
					if (activate)
					{
						if (!Directory.Exists(folder))
							return;
						// Only *.log names are watched, including subfolders; file name and
						// last-write changes raise events, and changed, renamed and created files
						// all go to WatcherOnChanged.
						watcher = new FileSystemWatcher
						          	{
						          		Path = folder,
						          		NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
						          		Filter = @"*.log",
						          		IncludeSubdirectories = true,
						          	};
						_watchers[folder] = watcher;
						watcher.Changed += WatcherOnChanged;
						watcher.Renamed += WatcherOnChanged;
						watcher.Created += WatcherOnChanged;
						watcher.EnableRaisingEvents = true;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Second pass for folders that already have a watcher: a folder no longer in WatchList
		/// loses and disposes its watcher, while an inactive one is only disabled.
		/// </summary>
		private static void SyncWatch(string folder)
		{
			try
			{
				var info = WatchList.Get(folder);
				if (info == null)
				{
					var watcher = _watchers[folder];
					_watchers.Remove(folder);
					Shutdown(ref watcher);
				} else if (!info.Active)
				{
					var watcher = _watchers[folder];
					if (watcher.EnableRaisingEvents)
						watcher.EnableRaisingEvents = false;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Takes the watcher by reference so SafeOps.SafeDispose can act on the caller's variable.
		/// </summary>
		private static void Shutdown(ref FileSystemWatcher watcher)
		{
			if (watcher != null)
			{
				if (watcher.EnableRaisingEvents)
					watcher.EnableRaisingEvents = false;
				SafeOps.SafeDispose(ref watcher);
			}
		}

		/// <summary>
		/// Runs on a watcher thread; events are ignored while the monitor thread is not alive.
		/// </summary>
		private static void WatcherOnChanged(object sender, FileSystemEventArgs args)
		{
			if (!IsActive)
				return;

			// On a rename the stored read state moves to the new path, so the renamed file
			// continues from its saved position instead of being treated as new.
			if (args.ChangeType == WatcherChangeTypes.Renamed)
			{
				var ren = args as RenamedEventArgs;
				if (ren != null)
				{
					lock (_fileDetails)
					{
						var details = _fileDetails[ren.OldFullPath];
						if (details != null)
						{
							_fileDetails.Remove(ren.OldFullPath);
							_fileDetails[ren.FullPath] = details;
						}
					}
				}
			}

			// Queues the path for the next minor update and wakes the monitor thread.
			lock (_changedFiles)
			{
				_changedFiles.Add(args.FullPath);

				_changeDetected.Set();
			}
		}

		#endregion

		#region  Import

		/// <summary>
		/// Imports one folder tree with forced reprocessing while InMajorUpdate is set, and reports
		/// EndLoad afterwards even when the import fails.
		/// </summary>
		private static void importDirectoryCallback(string file, bool async, long ver)
		{
			try
			{
				InMajorUpdate = true;

				importDirectory(file, async, ver);
			}
			catch(Exception ex)
			{
				DialogBase.ShowExternal(ex);
			}
			finally
			{
				InMajorUpdate = false;

				OnProgress(string.Empty, LogMonitorEventType.EndLoad);
			}
		}

		/// <summary>
		/// Thread pool entry for directory imports; the state is either an ImportRequest or a
		/// MultiImportRequest, and each path is imported as a folder in turn.
		/// </summary>
		private static void ImportDirectoryCallback(object state)
		{
			try
			{
				var request = state as ImportRequest;
				if(request != null)
					importDirectoryCallback(request.Path, true, request.Version);
				else
				{
					var multi = state as MultiImportRequest;
					if (multi != null)
						foreach(string file in multi.Paths)
							importDirectoryCallback(file, true, multi.Version);
				}
			}
			catch (Exception ex)
			{
				DialogBase.ShowExternal(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Depth first: a folder's .log files are loaded from the start (forceReprocess) before its
		/// subfolders are visited. A failing file is reported and skipped, but a failing directory
		/// listing propagates to the caller.
		/// </summary>
		private static void importDirectory(string folder, bool async, long ver)
		{
			var fi = new DirectoryInfo(@folder);
			// Enumerate files first
			foreach (string f in Directory.GetFiles(fi.FullName, "*.log"))
			{
				try
				{
					LoadLogFileIncremental(new FileInfo(f), true, ver);
				}
				catch(Exception ex)
				{
					DialogBase.ShowExternal(ex.Message + "\n" + ex.StackTrace);
				}
			}

			// In the end parse directories
			foreach (var childFolder in fi.GetDirectories())
				importDirectory(childFolder.FullName, async, ver);
		}

		/// <summary>
		/// Imports one zip member through a stream wrapper seeded with the member name's hash, and
		/// adds the member's length to Stats even when parsing fails.
		/// </summary>
		private static void OnZipFileMember(string uri, Stream reader)
		{
			using (var stream = new LogStreamStream(reader, uri.GetHashCode()))
				try
				{
					// A filter of 255 passes every record whose priority has any bit set in the
					// low byte.
					ImportData(stream, uri, 255);
				}
				finally
				{
					lock (Stats)
					{
						Stats.TotalSize += reader.Length;
						Stats.TotalFiles++;
					}
				}
		}

		/// <summary>
		/// Queues a single file under the current version; the pool exists only after Initialize.
		/// </summary>
		public static void ImportFile(string filePath)
		{
			_threadPool.Enqueue(filePath, Version);
		}

		/// <summary>
		/// Breadth-first walk over the requested paths. At level 0, a path naming an existing file
		/// is queued directly. Any other path is treated as a folder: its .log files are queued and
		/// its subfolders form the next level. Removing a file's read state before queueing makes
		/// the loader start it from position 0. The walk stops as soon as Version moves away from
		/// ver.
		/// </summary>
		private static void Mix2Parser(long ver, List<string> paths)
		{
			List<string> nextLevel = null;
			int level = 0;
			List<FileInfo> files = null;

			while (paths != null && paths.Count > 0 && Version == ver)
			{
				foreach (string path in paths)
				{
					if (ver != Version)
						return;

					if (level == 0 && File.Exists(path))
					{
						lock (_fileDetails)
							_fileDetails.Remove(path);
						_threadPool.Enqueue(path, ver);
					} else
					{
						if (files == null)
							files = new List<FileInfo>(128);
						else
							files.Clear();

						foreach (string file in Directory.GetFiles(path, "*.log"))
						{
							if (ver != Version)
								return;
							files.Add(new FileInfo(file));
						}

						// Sorting newest first puts each folder's most recently written files at
						// the front of the queue.
						files.Sort(NewestFirstFileTimeComparer.Instance);
						foreach (var info in files)
						{
							lock (_fileDetails)
								_fileDetails.Remove(info.FullName);
							_threadPool.Enqueue(info.FullName, ver);
						}

						foreach (string childFolder in Directory.GetDirectories(path))
						{
							if (ver != Version)
								return;
							if (nextLevel == null)
								nextLevel = new List<string>(16);
							nextLevel.Add(childFolder);
						}
					}
				}

				// The subfolders gathered at this level become the next level; a null list ends
				// the loop.
				paths = nextLevel;
				nextLevel = null;
				level++;
			}
		}

		/// <summary>
		/// Runs a requested import on a pool thread: it walks the paths and waits for the parser
		/// pool to drain. Unless the profiler is shutting down, it then resets the pool, clears the
		/// flags and reports FullyLoaded.
		/// </summary>
		private static void ImportFilesAndFoldersThreadProc(object state)
		{
			var request = state as MultiImportRequest;
			if (request == null || request.Count == 0)
				return;

			try
			{
				InMajorUpdate = true;
				InImport = true;
				MinTime = DateTime.MinValue;
				Mix2Parser(request.Version, request.Paths);
				// Blocks this pool thread until the parser pool has drained or a newer version
				// supersedes the import.
				WaitParsingPool(request.Version);
			}
			catch (ProfilingShutdownException)
			{
			}
			catch (ThreadAbortException)
			{
				// Cancels the abort so this thread continues normally after the handler.
				Thread.ResetAbort();
			}
			catch (Exception ex)
			{
				DialogBase.ShowExternal(ex);
			}
			finally
			{
				if (!ProfilingPerformance.IsShuttingDown)
				{
					_threadPool.Reset(false);
					InMajorUpdate = false;
					InImport = false;
					OnProgress(string.Empty, LogMonitorEventType.FullyLoaded);
				}
			}
		}

		public static void ImportFilesAndFolders(params string[] files)
		{
			ImportFilesAndFolders((ICollection<string>) files);
		}

		/// <summary>
		/// Clears the time cut and passes a MultiImportRequest, holding a copy of the list and the
		/// current version, to the .NET thread pool; returns before any file is read.
		/// </summary>
		public static void ImportFilesAndFolders(ICollection<string> files)
		{
			MinTime = DateTime.MinValue;
			ThreadPool.QueueUserWorkItem(ImportFilesAndFoldersThreadProc, new MultiImportRequest(files, Version));
		}

		#endregion

		#endregion

		#region Version

		/// <summary>
		/// Backed by an InterlockedLong. Every loop and queued job compares its captured value
		/// against this one, so raising it cancels work started earlier.
		/// </summary>
		public static long Version
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return _version.Value; }
			
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			set{ _version.Value = value; }
		}

		/// <summary>
		/// Reset parser status and operations...
		/// </summary>
		/// <param name="flags"></param>
		internal static void Clear(EMon flags)
		{
			// Each EMon flag selects one reset step. The version is raised first, so running
			// loaders and walks see a stale version before the state they use is cleared. The
			// version, time cut and pool reset happen outside SyncRoot; the remaining steps happen
			// inside it.
			if (flags.IsVersion())
				_version.Next();

			if (flags.IsTime())
				MinTime = DateTime.Now;

			if (flags.IsThreadPool())
				_threadPool.Reset(false);

			lock (SyncRoot)
			{
				if (flags.IsChanges())
					lock (_changedFiles)
						_changedFiles.Clear();
				if (flags.IsStats())
					Stats.Reset();
				if (flags.IsDetails())
					_fileDetails.Clear();
				DialogBase.ShowExternal("File details: CLEARED @ CLEAR");

				if (flags.IsProcess())
					MarkFilesProcessed();

				if (flags.IsMajor())
					InitMajorUpdate(true, flags.IsVersion());
			}

			if (flags.IsProgress())
				OnProgress(string.Empty, LogMonitorEventType.Clear);
		}

		/// <summary>
		/// Treats every tracked file as fully read: its position becomes the current length and its
		/// write time the current one, so only data appended afterwards is loaded. Files that no
		/// longer exist or cannot be inspected are collected and removed after the loop, because
		/// the dictionary cannot change while it is enumerated.
		/// </summary>
		private static void MarkFilesProcessed()
		{
			List<String> removed = null;
			foreach (var fileDetail in _fileDetails)
				try
				{
					var info = new FileInfo(fileDetail.Key);
					if (info.Exists)
					{
						fileDetail.Value.Position = info.Length;
						fileDetail.Value.LastWriteTimeUtc = info.LastWriteTimeUtc;
					} else
					{
						if (removed == null)
							removed = new List<string>(16);
						removed.Add(fileDetail.Key);
					}
				}
				catch
				{
					if (removed == null)
						removed = new List<string>(16);
					removed.Add(fileDetail.Key);
				}

			if (removed != null)
				foreach (var remove in removed)
					_fileDetails.Remove(remove);
		}

		#endregion

		/// <summary>
		/// Learns all loaded files
		/// </summary>
		/// <returns>Temporary storage</returns>
		private static IList<string> GetLoadedFiles()
		{
			// Returns a copy of the tracked paths taken under the lock, so callers can still
			// iterate it after _fileDetails is cleared.
			lock (_fileDetails)
			{
				var result = new List<string>(_fileDetails.Count);
				result.AddRange(_fileDetails.Keys);
				return result;
			}
		}

		/// <summary>
		/// Takes _fileDetails before _changedFiles, the same order Clear uses.
		/// </summary>
		private static void ClearLoadedFilesDetails(bool recentToo)
		{
			lock (_fileDetails)
			{
				if (recentToo)
					lock (_changedFiles)
						_changedFiles.Clear();
				_fileDetails.Clear();
			}
		}

		private static void ReloadScanData(long ver)
		{
			Clear(EMon.FullSilent);
		}

		/// <summary>
		/// Reload used when the monitor thread is not running. It snapshots the loaded files,
		/// clears details, stats, pending changes and the pool, then requeues each file. With the
		/// details gone, IsChanged reports every still-existing file as changed, so each is read
		/// again from the start. It then waits for the pool and reports FullyLoaded.
		/// </summary>
		private static void ReloadExternalData(int ver)
		{
			try
			{
				// Reload 
				InMajorUpdate = true;
				lock (SyncRoot)
				{
					// The list must be taken before Clear empties _fileDetails.
					var files = GetLoadedFiles();

					// Clear all
					Clear(EMon.Time | EMon.ThreadPool | EMon.Changes | EMon.Stats | EMon.Details | EMon.Major);

					foreach (var file in files)
						EnqueueCandidate(ver, file);
				}

				WaitParsingPool(ver);
			}
			finally
			{
				InMajorUpdate = false;
				OnProgress(string.Empty, LogMonitorEventType.FullyLoaded);
			}
		}

		private static void ReloadInactiveThreadProc(object state)
		{
			try
			{
				// The state is a boxed long, so it is unboxed as long before being narrowed to
				// int.
				ReloadExternalData((int) (long) state);
			}
			catch (ThreadAbortException)
			{
				return;
			}
			catch (Exception e)
			{
				DialogBase.ShowExternal(e.Message + "\n" + e.StackTrace);
			}
		}

		/// <summary>
		/// A running monitor gets a full silent Clear; an idle one reloads the loaded files on a
		/// .NET pool thread.
		/// </summary>
		public static void Reload()
		{
			if (IsActive)
				ReloadScanData(Version);
			else
				ThreadPool.QueueUserWorkItem(ReloadInactiveThreadProc, Version);
		}

		#endregion

		#region Parser_Queue

		/// <summary>
		/// Maximum number of loader threads that will be used
		/// </summary>
		public static int MaxThreads
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return _threadPool.MaxThreads; }
			// Values below 1 are raised to 1, so the pool keeps at least one loader.
			set{ _threadPool.MaxThreads = Math.Max(1, value); }
		}

		public static int ParsingThreads
		{
			get { return _threadPool.ParsingThreads; }
		}

		public static bool RecursiveMonitor
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return _recursiveMonitor; }
			set
			{
				if(_recursiveMonitor == value)
					return;
				_recursiveMonitor = value;
				// Recursion changes which files are listed, so a major update is requested and
				// running work is cancelled; MinTime is kept.
				InitMajorUpdate(false, true);
			}
		}

		#endregion

		#region DataStore

		/// <summary>
		/// Returns initialized data storage object
		/// </summary>
		public static ILogDataStore DataStore
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return _dataStore; }
		}

		#endregion

		#region Details

		/// <summary>
		/// Changing either recent limit requests a major update with a cleared time cut and a new
		/// version, which cancels work done under the old limits.
		/// </summary>
		public static int RecentFileLimit
		{
			get { return _recentFileLimit; }
			set
			{
				if(_recentFileLimit == value)
					return;
				_recentFileLimit = value;
				InitMajorUpdate(true, true);
			}
		}

		public static int RecentDaysLimit
		{
			get { return _recentDaysLimit; }
			set
			{
				if (_recentDaysLimit == value)
					return;
				_recentDaysLimit = value;
				InitMajorUpdate(true, true);
			}
		}

		/// <summary>
		/// Updates both limits at once under SyncRoot. With clear set, everything is reset.
		/// Otherwise tracked files are marked as fully read so that only new data is loaded, and
		/// the pool restarts under a new version.
		/// </summary>
		public static void SetRecentSettings(int files, int days, bool clear)
		{
			if (_recentFileLimit == files && _recentDaysLimit == days)
				return;
			lock (SyncRoot)
			{
				// Don't skip version since monitoring settings were changed!
				_recentFileLimit = files;
				_recentDaysLimit = days;
				Clear(clear ? EMon.FullSilent : EMon.Version | EMon.Major | EMon.ThreadPool | EMon.Process);
			}
		}

		#endregion

		#region Public_Interface

		/// <summary>
		/// True only while the monitor thread object exists and has not finished.
		/// </summary>
		public static bool IsActive
		{
			get
			{
				Thread thread = _monitorThread;
				return thread != null && thread.IsAlive;
			}
		}

		/// <summary>
		/// Speed in messages per 1 second...
		/// </summary>
		public static double GrowSpeed
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return _dataStore.GrowSpeed; }
		}

		#region Special_Handling...

		#region Preset_Defaults...

		internal static string SimLogDirectory
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return ConfigurationSupport.SimLogDirectory; }
		}

		internal static string WindowsLogDirectory
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)] 
			get{ return ConfigurationSupport.WindowsLogDirectory; }
		}

		internal static string NSLogDirectory
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return ConfigurationSupport.NSLogDirectory;}
			set { ConfigurationSupport.NSLogDirectory = value; }
		}

		internal static string InternetGatewayDirectory
		{
			// Returns the registry path, or null when it is missing or the read fails; errors are
			// reported instead of thrown.
			get
			{
				const string reg = @"SOFTWARE\Brareza\eXpress\Gateway\Event Logging\LogFile"; 
				try
				{
					var val = RegistryOps.GetValue(reg + @"\FilePath");
					return val != null ? StringOps.ToString(val) : null;
				}
				catch (Exception ex)
				{
					DialogBase.ShowExternal(ex);
				}
				return null;
			}
			set
			{
				const string reg = @"SOFTWARE\Brareza\eXpress\Gateway\Event Logging\LogFile"; 
				try
				{
					RegistryOps.SetValue(reg + @"\FilePath", value, 5);
				}
				catch (Exception ex)
				{
					DialogBase.ShowExternal(ex);
				}
			}
		}

		/// <summary>
		/// Prefers the native registry key and falls back to the Wow6432Node copy when that node
		/// exists; null when neither has a value or the read fails.
		/// </summary>
		internal static string NSAgentLogDirectory
		{
			get
			{
				const string reg = @"SOFTWARE\Brareza\Brareza Agent\Event Logging\LogFile"; 
				try
				{
					var val = RegistryOps.GetValue(reg + @"\FilePath");
					if(val != null)
					    return StringOps.ToString(val);
					if (RegistrySettings.HasWow6432Node)
					{
						val = RegistryOps.GetValue(@"SOFTWARE\Wow6432Node\Brareza\Brareza Agent\Event Logging\LogFile" + @"\FilePath");
						if(val != null)
							return StringOps.ToString(val);
					}
				}
				catch (Exception ex)
				{
					DialogBase.ShowExternal(ex);
				}
				return null;
			}
			set
			{
				const string reg = @"SOFTWARE\Brareza\Brareza Agent\Event Logging\LogFile"; 
				try
				{
					RegistryOps.SetValue(reg + @"\FilePath", value, 5);
					if (RegistrySettings.HasWow6432Node)
						RegistryOps.SetValue(@"SOFTWARE\Wow6432Node\Brareza\Brareza Agent\Event Logging\LogFile" + @"\FilePath", value, 5);
				}
				catch (Exception ex)
				{
					DialogBase.ShowExternal(ex);
				}
			}
		}

		internal static ESeveritySynchronization SyncSeverities {[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)] get; set; }
		/// <summary>
		/// Lookup order: the server key (only when SmpAPI.IsNs7), then the agent key, then the
		/// Wow6432Node server key; PriorityFilter.None when none has a value or the read fails.
		/// </summary>
		internal static PriorityFilter NsLogOptions
		{
			get
			{
				try
				{
					var val = SmpAPI.IsNs7 ? RegistryOps.GetValue(@"SOFTWARE\Brareza\eXpress\Event Logging\LogFile\Severity", null, 5) : null;
					if (val != null)
						return (PriorityFilter)IntOps.Obj2Int(val);
					val = RegistryOps.GetValue(@"SOFTWARE\Brareza\Brareza Agent\Event Logging\LogFile\Severity", null, 5);
					if(val != null)
						return (PriorityFilter) IntOps.Obj2Int(val);
					if (RegistrySettings.HasWow6432Node)
					{
						val = RegistryOps.GetValue(@"SOFTWARE\Wow6432Node\Brareza\eXpress\Event Logging\LogFile\Severity", null, 5);
						if (val != null)
							return (PriorityFilter) IntOps.Obj2Int(val);
					}
				}
				catch (Exception ex)
				{
					DialogBase.ShowExternal(ex);
				}
				return PriorityFilter.None;
			}
			set
			{
				// SyncSeverities picks the targets. The server key is written unless it is Agent;
				// the agent key unless it is Server while SmpAPI.IsNs7 holds; and the Wow6432Node
				// server key whenever that node exists.
				if(SyncSeverities != ESeveritySynchronization.Agent)
					RegistryOps.SetValue(@"SOFTWARE\Brareza\eXpress\Event Logging\LogFile\Severity", (int)value, 5);
				if (SyncSeverities != ESeveritySynchronization.Server || !SmpAPI.IsNs7)
				    RegistryOps.SetValue(@"SOFTWARE\Brareza\Brareza Agent\Event Logging\LogFile\Severity", (int)value, 5);
				if (RegistrySettings.HasWow6432Node)
					RegistryOps.SetValue(@"SOFTWARE\Wow6432Node\Brareza\eXpress\Event Logging\LogFile\Severity", (int)value, 5);
			}
		}

		internal static PriorityFilter SeverityStreams
		{
			get { return (PriorityFilter)RegistryOps.GetInt(@"SOFTWARE\Brareza\eXpress\Event Logging\LogFile\SeverityStreams"); }
			set { RegistryOps.SetValue(@"SOFTWARE\Brareza\eXpress\Event Logging\LogFile\SeverityStreams", (int)value, 5); }
		}

		#endregion

		#endregion

		public static event LogMonitorEventHandler Progress;
		public static event LogMonitorCapacityHandler CapacityAlert;

		/// <summary>
		/// Handlers are invoked through DialogBase.UiInvoke; when no handler is attached, no event
		/// args are created.
		/// </summary>
		private static void OnProgress(string logFile, LogMonitorEventType type)
		{
			if (Progress != null)
				DialogBase.UiInvoke(Progress, LogMonitorEventArgs.Get(logFile, type));
		}
		#endregion

		/// <summary>
		/// Same object as _fileDetails, so lock (SyncRoot) and lock (_fileDetails) exclude each
		/// other.
		/// </summary>
		internal static object SyncRoot
		{
			get { return _fileDetails; }
		}

		/// <summary>
		/// Parser pool callback. A job with a stale version, or whose file no longer exists, is
		/// dropped. Zip archives are unpacked and every member imported. Plain files are loaded
		/// incrementally from their saved position and counted in Stats even when loading throws.
		/// </summary>
		private static void ThreadPoolOnProcessFile(object state, VersionedValue<string> file)
		{
			if (file == null || file.Version != Version)
				return;

			try
			{		
				var src = new FileInfo(file.Value);
				if(!src.Exists)
					return;

				if (file.Value.EndsWith(@".zip", StringComparison.CurrentCultureIgnoreCase))
				{
					OnProgress(file.Value, LogMonitorEventType.BeginLoad);

					ZipOps.Unzip(file.Value, (s, stream) =>
					{
						// Throwing out of the member callback stops unpacking once the version has
						// moved on.
						if (file.Version != Version)
							throw new OperationCanceledException();
						OnZipFileMember(s, stream);
					});

				} else
				{
					// Files created before the time cut are not loaded at all.
					if (src.CreationTime < MinTime)
						return;

					try
					{
						LoadLogFileIncremental(src, false, Version);
					}
					finally
					{
						lock (Stats)
						{
							Stats.TotalSize += src.Length;
							Stats.TotalFiles++;
						}
					}
				}
			}
			catch (ThreadAbortException) { throw; }
			catch (Exception ex)
			{
				DialogBase.ShowExternal(ex);
			}
		}

		#region MonitorsThread

		/// <summary>
		/// Monitor loop. It waits up to MonitorPeriod for shutdown, stop or a change, and skips the
		/// pass while the parser pool is busy. It runs a major update when no file is tracked yet
		/// or the major check is due, and otherwise a minor update. It ends when this thread is no
		/// longer _monitorThread or a shutdown or stop event fires.
		/// </summary>
		private static void MonitorThreadProc(object state)
		{
			DialogBase.ShowExternal(@"Monitoring thread started");

			var current = Thread.CurrentThread;
			// Order matters: WaitAny returns the lowest signalled index, and indexes 0 and 1 mean
			// exit while 2 means a change.
			var events = new WaitHandle[] { ProfilingPerformance.ShutdownEvent, _stopRequested, _changeDetected };
			var changes = new List<string>(5);
			_monitorTime = DateTime.UtcNow;
			
			try
			{
				while (current.Equals(_monitorThread))
				{
					try
					{
						const bool allowWake = true;
						// A return of 258 is WaitHandle.WaitTimeout. A quiet period allows a minor
						// update on its own, while a change signal needs the minor check to be
						// ready.
						int signalCode = WaitHandle.WaitAny(events, MonitorPeriod, false);
						if (signalCode < 2)
							return;	// Sleep the thread in now - shutdown condition

						DateTime now = DateTime.UtcNow;
						int elapsed = (int) (now - _monitorTime).TotalMilliseconds;

						// The change signal is consumed here, but the changed paths stay in
						// _changedFiles for a later minor update.
						if (_threadPool.IsBusy)
							continue;	// Wait until we finish with parsing pool...

						if (_fileDetails.Count == 0 || _majorUpdateCheck.IsReady(allowWake, now.Ticks))
							MajorUpdate(Version);
						else if (signalCode == 258 || _minorUpdateCheck.IsReady(allowWake, now.Ticks))
							MinorUpdate(Version, elapsed, changes);
					}
					catch (ThreadAbortException) { throw; }
					catch (Exception ex)
					{
						DialogBase.ShowExternal(ex);
					}
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception ex)
			{
				DialogBase.ShowExternal(ex);
			}
			finally
			{
				DialogBase.ShowExternal(@"Monitoring thread exits");
				// Clears the field only if it still points at this thread, so a thread set by a
				// newer Start is kept.
				Interlocked.CompareExchange(ref _monitorThread, null, current);
			}
		}

		#endregion

		#region RemoteServices...

		/// <summary>
		/// Swaps out the pending paths under their lock, then loads each from its saved position
		/// while holding _fileDetails, skipping files last written before MinTime. It stops between
		/// files once the version changes. Afterwards it pauses on _stopRequested, so Stop cuts the
		/// pause short.
		/// </summary>
		private static void MinorUpdate(long ver, int elapsed, List<String> changes)
		{
			if(_changedFiles.Count == 0)
				return;

			InMinorUpdate = true;
			try
			{
				changes.Clear();
				lock (_changedFiles)
				{
					changes.AddRange(_changedFiles);
					_changedFiles.Clear();
				}

				lock (_fileDetails)
					foreach (var changed in changes)
					{
						if (ver != Version)
							break;
						var fi = new FileInfo(changed);
						if (fi.LastWriteTime >= MinTime)
							LoadLogFileIncremental(fi, false, ver);
					}

				// The pause is a tenth of what remains of MonitorPeriod, at least 10 ms. With
				// MonitorPeriod 500 and elapsed 100 it is 40 ms; any elapsed of 400 or more gives
				// 10 ms.
				_stopRequested.WaitOne(Math.Max(10, (MonitorPeriod - elapsed) / 10), false);
			}
			finally
			{
				InMinorUpdate = false;
			}
		}

		/// <summary>
		/// Returns the first watched folder that equals folder or begins it, or null when none
		/// does; both comparisons are case-sensitive.
		/// </summary>
		internal static String InWatched(IEnumerable<String> folders, string folder)
		{
			foreach (var watch in folders)
				if (folder == watch || folder.StartsWith(watch))
					return watch;
			// Folder Not found
			return null;
		}

		private static IList<String> Paths(this ICollection<FileInfo> files)
		{
			return files.Select(f => f.FullName).ToList();
		}

		/// <summary>
		/// Applies the recent limits to a newest-first list. Since the list is ordered, the first
		/// file failing the day limit, or the file that fills the count limit, ends the scan.
		/// Example: with a limit of 10 and 50 files, the tenth Add returns false and 10 paths come
		/// back, ordered oldest first by the SortedList comparer.
		/// </summary>
		private static IList<string> ChooseRecentFiles(IList<FileInfo> files)
		{
			if (_recentDaysLimit <= 0 && _recentFileLimit <= 0)
				return files.Paths();

			// The shared static state is rebuilt on each call; only the monitor thread's major
			// update reaches this method.
			RecentFileData.Reset();
			foreach (var file in files)
				if (RecentFileData.Add(file) == false)
					break;

			return RecentFileData.Recent.Values;
		}

		/// <summary>
		/// Full rescan. It lists all watched .log files newest first and drops pending watcher
		/// changes, because the scan covers them. It then checks capacity, queues the changed files
		/// and waits for the pool. Whatever happens, it resets the pool and the major check,
		/// re-syncs watchers and reports EndMajorUpdate.
		/// </summary>
		private static void MajorUpdate(long ver)
		{
			try
			{
				InMajorUpdate = true;
				OnProgress(string.Empty, LogMonitorEventType.StartMajorUpdate);

				bool recent = _recentFileLimit > 0 || _recentDaysLimit > 0;

				MajorUpdateData.LoadFiles();
				try
				{
					if (MajorUpdateData.Count > 0)
					{
						lock (_changedFiles)
							_changedFiles.Clear();

						// A declined capacity prompt, or a version change in the meantime,
						// abandons the update; the finally blocks still run.
						if (!CheckCapacityAlert(ver, recent))
							return;

						EnqueueMajorCandidates(ver, MajorUpdateData.Files, recent);
					}
				}
				catch (ThreadAbortException) { throw; }
				catch (Exception ex)
				{
					DialogBase.ShowExternal(ex.Message + "\n" + ex.StackTrace);
				}
				finally
				{
					_threadPool.Reset(false);
				}
			}
			catch { /* Expected to happen if thread is preempted */ }
			finally
			{
				InMajorUpdate = false;
				_majorUpdateCheck.Reset(true);
				EnsureWatchers();
				OnProgress(string.Empty, LogMonitorEventType.EndMajorUpdate);
			}
		}

		/// <summary>
		/// Acts only on a first full load without recent limits. The record count is estimated from
		/// total bytes. For example, 4,000,000,000 bytes gives a rough 10,000,000; with MaxCount
		/// 8,000,000 the handler is asked, and if it agrees, the store is pre-sized to 5,000,000.
		/// Returns false when the handler declines or the version has changed.
		/// </summary>
		private static bool CheckCapacityAlert(long ver, bool recent)
		{
			if (!recent && _fileDetails.Count == 0)
			{
				long rough = Stats.TotalSize / 400;
				if (!_capacityAlertApproved && rough > DataStore.MaxCount && CapacityAlert != null)
				{
					if (!CapacityAlert(Stats.TotalSize, rough))
						return false;
					_capacityAlertApproved = true;
				}
				if (ver != Version)
					return false;
				// The 5,000,000 cap also keeps the value within int range for EnsureCapacity.
				long count = Math.Min(5000000, Math.Min(rough, DataStore.MaxCount));
				DataStore.EnsureCapacity((int)count);
			}
			return true;
		}

		/// <summary>
		/// Polls every MonitorPeriod, blocking the caller, until the pool queue is empty or the
		/// version changes.
		/// </summary>
		private static void WaitParsingPool(long ver)
		{
			while(ver == Version && _threadPool.Count > 0)
				ProfilingPerformance.Sleep(MonitorPeriod, true);
		}

		/// <summary>
		/// Queues either the recent-file subset or all files, and waits for the pool only when
		/// queuing was not cut short by a version change.
		/// </summary>
		private static void EnqueueMajorCandidates(long ver, IList<FileInfo> files, bool recent)
		{
			if (recent)
			{
				if (!EnqueueCandidates(ver, ChooseRecentFiles(files)))
					return;
			} else if (!EnqueueAllMajorCandidates(ver, files))
				return;

			WaitParsingPool(ver);
		}

		/// <summary>
		/// Queues a file only when IsChanged reports it, so an unchanged tracked file costs just a
		/// FileInfo check.
		/// </summary>
		private static void EnqueueCandidate(long ver, String file)
		{
			if (ver != Version)
				return;
			var src = new FileInfo(file);
			if (!IsChanged(src, false))
				return;

			_threadPool.Enqueue(file, ver);
		}

		/// <summary>
		/// An unseen file gets a template entry whose write time is MinValue, which makes IsChanged
		/// report it and the loader read it. Known files are queued only when changed. Returns
		/// false when the version changes partway through the list.
		/// </summary>
		private static bool EnqueueAllMajorCandidates(long ver, IList<FileInfo> files)
		{
			if (files == null || files.Count == 0)
				return true;

			foreach (var src in files)
			{
				if (ver != Version)
					return false;
				lock (_fileDetails)
				{
					var details = _fileDetails[src.FullName];
					if (details == null)
						// Create default skeleton and mark it as 'to be reprocessed'
						_fileDetails[src.FullName] = new FileDetails(src, true);
					else if (!IsChanged(src, false))
						continue;
				}
				EnqueueCandidate(ver, src.FullName);
			}

			return true;
		}

		/// <summary>
		/// Queues each path through IsChanged without creating template entries; untracked existing
		/// files still count as changed.
		/// </summary>
		private static bool EnqueueCandidates(long ver, IList<string> files)
		{
			if (files == null || files.Count == 0)
				return true;

			foreach (var file in files)
			{
				if (ver != Version)
					return false;
				EnqueueCandidate(ver, file);
			}

			return true;
		}

		#endregion

		#region Raw_Data_Import...

		/// <summary>
		/// Assynchronous import call through internal parser threads
		/// </summary>
		/// <param name="data"></param>
		/// <param name="sourceFile"></param>
		/// <param name="filter"></param>
		/// <param name="positionSeed"></param>
		public static void ImportData(byte[] data, string sourceFile, PriorityFilter filter, long positionSeed)
		{
			// The array order (data, name, filter, seed) must match the unpacking in
			// ImportDataCallback.
			ThreadPool.QueueUserWorkItem(_importDataCallback, new object[] {data, sourceFile, filter, positionSeed});
		}

		/// <summary>
		/// Synchronous import from any stream
		/// </summary>
		/// <param name="stream">data stream</param>
		/// <param name="fileName">data stream name</param>
		/// <param name="filter">to import</param>
		public static void ImportData(ILogFileStream stream, string fileName, int filter)
		{
			// Reads records until the stream ends, the reader yields no record, or the version
			// changes. Records whose priority shares no bit with filter, or whose DataHash the
			// store already indexes, are skipped. New records are inserted in blocks of
			// MAX_EVENT_RECORDS_BLOCK, each followed by a yield.
			long ver = Version;
			List<LogData> buffer = null;
			fileName = LogViewerInterns.Intern(fileName);
			using(var loader = new LogFileEventReader(stream))
			{
				var dataStore = DataStore;

				try
				{
					while (ver == Version && loader.Load())
					{
						if (((int)loader.Data.Priority & filter) == 0)
							continue;

						if (dataStore.DataHashToIndex(loader.Data.DataHash) >= 0)
							continue;

						LogData spawn = loader.Spawn(fileName);
						if (spawn == null)
							break;	// idle

						if (buffer == null)
							buffer = new List<LogData>(MAX_EVENT_RECORDS_BLOCK);
						buffer.Add(spawn);

						// A full block is inserted here; a false return means the version changed,
						// so the block is dropped and reading ends.
						if (buffer.Count < MAX_EVENT_RECORDS_BLOCK || Insert(buffer, ver, true))
							continue;

						// No need to push the last buffer - it was flushed...
						return;
					}
				}
				finally
				{
					// Push reminder, if any...
					if (buffer != null && buffer.Count > 0 && ver == Version)
						Insert(buffer, ver, false);
				}
			}
		}

		#region Import_Internals

		/// <summary>
		/// Unpacks the array built by ImportData(byte[], ...) and imports from an in-memory stream
		/// seeded with positionSeed; any error is reported, not thrown.
		/// </summary>
		private static void ImportDataCallback(object state)
		{
			try
			{
				var parms = (object[])state;
				var sourceFile = (string)parms[1];
				var filter = (PriorityFilter)parms[2];
				var positionSeed = (long)parms[3];

				using (var memStream = new LogMemoryStream((byte[])parms[0], positionSeed))
					ImportData(memStream, sourceFile, (int) filter);
			}
			catch (Exception ex)
			{
				DialogBase.ShowExternal(ex);
			}
		}

		/// <summary>
		/// Cached delegate, so each ImportData call reuses one WaitCallback instead of allocating a
		/// new one.
		/// </summary>
		private static readonly WaitCallback _importDataCallback = ImportDataCallback;

		#endregion

		#endregion

		#region Internal_Updates

		/// <summary>
		/// Counters used in status text. Writers lock the instance, as lock (Stats) elsewhere and
		/// lock (this) in Reset, which is the same object.
		/// </summary>
		public class LogMonitorStats
		{
			public int Threads;
			public int TotalFiles;
			public int Watchers;
			public long TotalSize;

			public override string ToString()
			{
				return ToString(new StringBuilder()).ToString();
			}

			public StringBuilder ToString(StringBuilder sb)
			{
				sb.Append(@"Files: ").Append(TotalFiles.ToString(@"N00")).Append(@", Size: ").Append(FormatOps.FormatMemorySize(TotalSize));
				if(Watchers > 0)
					sb.Append(@", Watchers: ").Append(Watchers);
				return sb;
			}

			public void Reset()
			{
				lock (this)
				{
					Threads = 0;
					TotalFiles = 0;
					TotalSize = 0;
					Watchers = 0;
				}
			}
		}

		/// <summary>
		/// Read state for one log file: Position is the byte offset reached, PositionIndex counts
		/// the new records added, and the timestamps detect rewrites and truncation. Equality uses
		/// the path and its hash.
		/// </summary>
		public class FileDetails
		{
			public readonly String FilePath;
			public readonly int FileHash;
			public DateTime CreationTime;
			public DateTime LastWriteTimeUtc;
			public long Position;
			public int PositionIndex;

			public FileDetails(FileSystemInfo info)
			{
				FilePath = info.FullName;
				CreationTime = info.CreationTime;
				LastWriteTimeUtc = info.LastWriteTimeUtc;
				FileHash = FilePath.GetHashCode();
			}

			/// <summary>
			/// With template set, LastWriteTimeUtc is MinValue, so any existing file looks changed
			/// and is loaded from the start.
			/// </summary>
			public FileDetails(FileSystemInfo info, bool template)
			{
				FilePath = info.FullName;
				CreationTime = info.CreationTime;
				LastWriteTimeUtc = template ? DateTime.MinValue : info.LastWriteTimeUtc;
				FileHash = FilePath.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				var details = obj as FileDetails;
				if (details == null)
					return false;
				return FileHash == details.FileHash &&
				       FilePath == details.FilePath;
			}

			public override int GetHashCode()
			{
				return FileHash;
			}
		}

		/// <summary>
		/// Orders by last write time, newest first; files with equal times compare as equal.
		/// </summary>
		private class NewestFirstFileTimeComparer : IComparer<FileInfo>
		{
			public int Compare(FileInfo ax, FileInfo bx)
			{
				int result = bx.LastWriteTimeUtc.CompareTo(ax.LastWriteTimeUtc);
				return result;
			}
			public static readonly NewestFirstFileTimeComparer Instance = new NewestFirstFileTimeComparer();
		}

		/// <summary>
		/// Oldest first, with an ordinal path tie-breaker. As the key comparer of
		/// RecentFileData.Recent, the tie-breaker keeps two files with the same write time as
		/// separate keys instead of letting one replace the other.
		/// </summary>
		private class OldestFirstFileTimeComparer : IComparer<FileInfo>
		{
			public int Compare(FileInfo ax, FileInfo bx)
			{
				int result = ax.LastWriteTimeUtc.CompareTo(bx.LastWriteTimeUtc);
				if (result == 0)
					result = string.Compare(ax.FullName, bx.FullName, StringComparison.Ordinal);
				return result;
			}
			public static readonly OldestFirstFileTimeComparer Instance = new OldestFirstFileTimeComparer();
		}

		/// <summary>
		/// Static scratch state for one recent-file selection; Reset must run before each series of
		/// Add calls.
		/// </summary>
		private static class RecentFileData
		{
			public static void Reset()
			{
				_now = DateTime.UtcNow;
				Recent.Clear();
				Folders.Clear();
				// Refills Folders from the watch list; RecentCalculator.Add uses Folders to map a
				// file to its watched folder.
				WatchList.Get(Folders, true, false);
			}

			/// <summary>
			/// Returns false to stop the scan: for a file older than the day limit, which is not
			/// added, or once the count limit is reached, where the file that reaches it is added.
			/// For example, with a 3-day limit, a file last written 4 days before Reset returns
			/// false without being added.
			/// </summary>
			public static bool Add(FileInfo info)
			{
				if (_recentDaysLimit > 0)
				{
					double days = (_now - info.LastWriteTimeUtc).TotalDays;
					if (days > _recentDaysLimit)
						return false;
				}

				Recent[info] = info.FullName;
				return _recentFileLimit <= 0 || Recent.Count < _recentFileLimit;
			}

			private static DateTime _now = DateTime.UtcNow;
			private static readonly IList<String> Folders = new List<string>(8);
			/// <summary>
			/// Keyed by FileInfo under the oldest-first comparer, so Values lists the chosen paths
			/// oldest first.
			/// </summary>
			public static readonly SortedList<FileInfo, String> Recent = new SortedList<FileInfo, string>(16, OldestFirstFileTimeComparer.Instance);

			/// <summary>
			/// Accepts at most one file per watched folder and first letter of the file name; Count
			/// holds the number accepted. Files outside every watched folder are refused.
			/// </summary>
			internal class RecentCalculator
			{
				private class RecentFolder
				{
					public class RecentEntry
					{
						public readonly char Key;
						public int Count;

						public RecentEntry(char key)
						{
							Key = key;
						}
					}

					public readonly String Folder;

					private readonly List<RecentEntry> _container = new List<RecentEntry>(8);

					public RecentFolder(string folder)
					{
						Folder = folder;
					}

					/// <summary>
					/// Finds the entry for a character by linear search, creating a zero-count
					/// entry on first use.
					/// </summary>
					public RecentEntry this[char key]
					{
						get
						{
							foreach (RecentEntry entry in _container)
								if (entry.Key == key)
									return entry;
							var newEntry = new RecentEntry(key);
							_container.Add(newEntry);
							return newEntry;
						}
					}

					public void Clear()
					{
						foreach (RecentEntry entry in _container)
							entry.Count = 0;
					}
				}

				private readonly List<RecentFolder> _container = new List<RecentFolder>(8);
				public volatile int Count;

				public bool Add(FileSystemInfo info)
				{
					string dir = Path.GetDirectoryName(info.FullName);
					string folder = string.IsNullOrEmpty(dir) ? null : InWatched(Folders, dir);

					if (folder == null)
						return false;

					// An empty name gives the '\0' key.
					char key = info.Name.FirstOrDefault();
					var rf = this[folder];
					RecentFolder.RecentEntry re = rf[key];
					// A second file with the same folder and first character is refused: with
					// app1.log then app2.log in one folder, the first is accepted and the second
					// returns false.
					if (re.Count > 0)
						return false;

					re.Count++;
					Count++;
					return true;
				}

				#region RecentCalculator...

				private RecentFolder this[string folder]
				{
					get
					{
						foreach (var rcs in _container)
							if (rcs.Folder == folder)
								return rcs;
						var obj = new RecentFolder(folder);
						_container.Add(obj);
						return obj;
					}
				}

				/// <summary>
				/// Zeroes the counts but keeps the folder and entry objects for reuse.
				/// </summary>
				public void Clear()
				{
					foreach (var folder in _container)
						folder.Clear();
					Count = 0;
				}

				#endregion
			}

		}
		#endregion

		#region LowLevel_File_Parser...

		/// <summary>
		/// Returns this thread's buffer emptied, creating it with MAX_EVENT_RECORDS_BLOCK capacity
		/// on first use; a caller must finish with it before the same thread asks again.
		/// </summary>
		private static List<LogData> GetBuffer()
		{
			List<LogData> buffer = _logBuffer;
			if (buffer != null)
				buffer.Clear();
			else
			{
				buffer = new List<LogData>(MAX_EVENT_RECORDS_BLOCK);
				_logBuffer = buffer;
			}

			return buffer;
		}

		/// <summary>
		/// Parses a file from position and adds unseen records to the store in blocks. It writes
		/// the reached offset back through position and the count of added records through
		/// positionIndex. A stale ver sets position to the file length and reads nothing. Errors
		/// are reported, and BeginLoad and EndLoad bracket every attempt that passes the version
		/// check.
		/// </summary>
		private static void LoadLogFile(FileInfo fileInfo, ref long position /* File position*/, ref int positionIndex, long ver)
		{
			if (ver != Version)
			{
				position = fileInfo.Length;
				return;
			}

			string uri = LogViewerInterns.Intern(fileInfo.FullName);

			// Blocking call...
			long version = ver;

			try
			{
				OnProgress(uri, LogMonitorEventType.BeginLoad);

				if (!fileInfo.Exists)
					return;
				// Sharing read, write and delete lets the writing process keep appending to,
				// renaming or deleting the file during the read.
				using (FileStream fileStream = new FileStream(uri, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					try
					{
						long fileSize = fileStream.Length;
						// A saved position at or past the current size means the file was
						// truncated or replaced, so reading restarts at 0 with the record count
						// reset.
						if(position < fileSize)
							fileStream.Position = position;
						else
						{
							position = 0;
							positionIndex = 0;
							fileStream.Position = position;
						}

						var lockInterval = 1000;
						// Block size shrinks with the bytes left. 1,000,000 bytes left gives 2,000
						// records, and 5,000,000 or more hits the 10,000 cap. Under 500 bytes it
						// gives 0, so every new record is inserted at once.
						int bulkSize = (int) Math.Min(MAX_EVENT_RECORDS_BLOCK, (fileSize - position)/(lockInterval/2));
						var buffer = GetBuffer();
						int bufferPosition = 0;

						using (var seeker = new LogEventLocator(fileStream, fileInfo.LastWriteTimeUtc.Year))
						{
							try
							{
								while (version == Version && seeker.ReadEvent())
								{
									// Records dated before MinTime are skipped; they are neither
									// counted nor inserted.
									if (seeker.Data.Date < MinTime)
										continue;

									bufferPosition++;

									// A record the store already holds is only relabelled with
									// this file's name instead of being added again.
									var spawn = _dataStore.Retrieve(seeker.Data.DataHash);
									if (spawn != null)
										spawn.FileName = uri;
									else
									{
										buffer.Add(seeker.Spawn(uri));
										positionIndex++;

										// Below the block size the loop may yield every 1,000
										// records. At the block size the buffer is inserted; a
										// false return means the version changed and ends the
										// load.
										if (buffer.Count < bulkSize)
											Throttle(bufferPosition);
										else if (!Insert(buffer, version, true))
											return;
									}
								}
							}
							finally
							{
								if (buffer.Count > 0 && version == Version)
									Insert(buffer, version, false);
							}
						}
					}
					finally
					{
						// On cancellation the file length is reported instead of the stream
						// position; LoadLogFileIncremental discards the value anyway when the
						// version changed.
						position = version == Version ? fileStream.Position : fileInfo.Length;
					}
				}
			}
			catch (ThreadAbortException) { throw; }
			catch (Exception ex)
			{
				DialogBase.ShowExternal(ex);
			}
			finally
			{
				OnProgress(uri, LogMonitorEventType.EndLoad);
			}
		}

		/// <summary>
		/// Yields every 1,000th record, but only for minor or pool loads while a monitor thread
		/// exists; major updates do not yield here.
		/// </summary>
		private static void Throttle(int loaded)
		{
			if (InMajorUpdate || _monitorThread == null || loaded % 1000 != 0)
				return;
			ProfilingPerformance.Sleep(0, false);
		}

		/// <summary>
		/// Hands the block to the store and empties it for reuse; when ver is stale, returns false
		/// and leaves the list untouched.
		/// </summary>
		private static bool Insert(IList<LogData> li, long ver, bool sleep)
		{
			if (ver != Version)
				return false;

			_dataStore.Insert(li);
			li.Clear();

			if (sleep)
				ProfilingPerformance.Sleep(0, true);

			return true;
		}

		#endregion

		#region Initializer

		/// <summary>
		/// Appends stats, store growth speed and pool threads as active / max (parsing).
		/// </summary>
		public static StringBuilder ToString(StringBuilder sb)
		{
			Stats.ToString(sb).Append("\nGrow speed: ").Append(FormatOps.FormatLargeNumber(GrowSpeed, 0));
			sb.Append(@", Parsers: ").Append(_threadPool.ActiveThreads).Append(@" / ").Append(MaxThreads).Append('(').Append(ParsingThreads).Append(')');
			return sb;
		}

		/// <summary>
		/// Must run before Start, ImportFile or any import, since it sets the store and creates the
		/// parser pool used throughout.
		/// </summary>
		public static void Initialize(ILogDataStore dataStore, IList<WatchedFoldersManager.WatchedFolderEntry> folders)
		{
			_dataStore = dataStore;
			_threadPool = new LightWorkerThreadPool<string>(ThreadPoolOnProcessFile);
			WatchList.Set(folders, false);
		}

		public static Thread MonitorThread
		{
			[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return _monitorThread; }
			// Setting a different thread wakes the monitor loop so it notices it is no longer the
			// current thread.
			set
			{
				if (ReferenceEquals(_monitorThread, value))
					return;
				Interlocked.Exchange(ref _monitorThread, value);
				_changeDetected.Set();
			}
		}

		/// <summary>
		/// Requests a full rescan. It resets the major check, optionally clears MinTime, optionally
		/// raises the version to cancel queued and running work, and wakes the monitor thread.
		/// </summary>
		public static void InitMajorUpdate(bool resetClearTime, bool incVersion = true)
		{
			_majorUpdateCheck.Reset(false);
			if (resetClearTime)
				MinTime = DateTime.MinValue;
			if (incVersion) Version++;
			_changeDetected.Set();
		}

		[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static IList<String> GetLogDirectories()
		{
			return WatchList.Get(true, true);
		}

		/// <summary>
		/// Re-enables store stats and the capacity prompt on every call, but starts a thread only
		/// when none is set. _stopRequested is reset before the thread is published, so a leftover
		/// stop signal cannot make it exit at once.
		/// </summary>
		public static void Start()
		{
			lock (SyncRoot)
			{
				_dataStore.CollectStats = true;
				_capacityAlertApproved = false; // to prompt for capacity alert approval

				if (MonitorThread != null)
					return;

				_majorUpdateCheck.Reset(false);
				Thread t = new Thread(MonitorThreadProc) { Name = "LogViewMonitor", IsBackground = true };
				_stopRequested.Reset();
				Thread.MemoryBarrier();
				MonitorThread = t;
				MonitorThread.Start();
				OnProgress(string.Empty, LogMonitorEventType.Start);
			}
		}

		/// <summary>
		/// Raises the version to cancel loaders and walks, stops the watchers, clears the thread
		/// field and signals stop; the monitor thread then leaves its loop on its own.
		/// </summary>
		public static void Stop()
		{
			lock (SyncRoot)
			{
				Thread t = MonitorThread;
				if (t == null)
					return;

				Version++;
				ShutdownWatchers();
				if(_dataStore != null)
					_dataStore.CollectStats = false;
				MonitorThread = null;
				_stopRequested.Set();
				OnProgress(string.Empty, LogMonitorEventType.Stop);
			}
		}

		#endregion

		#region Utility...

		internal static readonly char[] PlusMinusChar = { '+', '-' };

		/// <summary>
		/// Parses a log timestamp. Text with '/' or '.' at index 2 is taken as carrying a year;
		/// other text gets defaultYear. In SourceMachine mode the offset is cut off, and in UTC
		/// mode the result is converted to UTC. On failure, value is DateTime.Now and false is
		/// returned.
		/// </summary>
		public static bool TryGetDateTime(String text, int defaultYear, out DateTime value)
		{
			if (!string.IsNullOrEmpty(text))
				try
				{
					// Text shorter than three characters throws here and ends in the catch,
					// returning false.
					bool yearedLog = text[2] == '/' || text[2] == '.';

					if (LogGridViewData.LogSourceTime == EViewTimeMode.SourceMachine)
					{
						// For text ending in ' +02:00', the sign and the space before it are
						// removed, leaving only the clock part.
						var tidx = text.LastIndexOfAny(PlusMinusChar);
						if (tidx > 0)
							text = text.Substring(0, tidx - 1);
					}

					if (yearedLog)
					{
						if (!(DateTime.TryParseExact(text, DateTimeYearedFormats, CultureInfo.InvariantCulture, LogDateTimeStyles, out value) || DateTime.TryParse(text, out value)))
							return false;
					} else
					{
						if (!DateTime.TryParseExact(text, DateTimeNonYearedFormats, CultureInfo.InvariantCulture, LogDateTimeStyles, out value) && !DateTime.TryParse(text, out value))
							return false;

						// The parsed value carries the current year. It is shifted to defaultYear,
						// and a result later than now moves back one year, so a December entry
						// read in January lands in the previous year.
						int dt = defaultYear - value.Year;
						if (dt != 0)
							value = value.AddYears(defaultYear - value.Year);

						if (value > DateTime.Now)
							value = value.AddYears(-1);
					}

					if (LogGridViewData.LogSourceTime == EViewTimeMode.UTC)
						value = value.ToUniversalTime();

					return true;
				}
				catch { /*Exception*/ }

			value = DateTime.Now;
			return false;
		}

		[TargetedPatchingOptOut("Performance critical"), MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static DateTime GetDateTime(String text, int defaultYear)
		{
			// Returns DateTime.Now when parsing fails, since TryGetDateTime sets that value.
			DateTime result;
			TryGetDateTime(text, defaultYear, out result);
			return result;
		}

		#endregion

		/// <summary>
		/// Detects a file that was replaced or truncated: a different creation time, or a saved
		/// position beyond the current length. It rewinds the details to the start and raises the
		/// version through InitMajorUpdate. That cancels the calling load, whose version was
		/// captured earlier, so the rewound entry is read on the next pass.
		/// </summary>
		private static bool IsCycled(FileInfo file, FileDetails details)
		{
			if (file == null || details == null)
				return false;

			// No cycling...
			if (file.CreationTime == details.CreationTime && details.Position <= file.Length)
				return false;

			details.LastWriteTimeUtc = DateTime.MinValue;
			details.CreationTime = file.CreationTime;
			details.Position = 0;
			details.PositionIndex = 0;

			InitMajorUpdate(false, true);
			return true;
		}

		/// <summary>
		/// Decides whether a file needs loading. An untracked existing file counts as changed. A
		/// tracked file counts when forced, written later than recorded, recreated with another
		/// creation time, or shorter than the saved position. A missing file returns false.
		/// </summary>
		private static bool IsChanged(FileInfo file, bool forceReprocess)
		{
			if (file == null || !file.Exists)
				return false;

			lock (_fileDetails)
			{
				bool fileExists = file.Exists;
				string fullName = file.FullName;
				var state = _fileDetails[fullName];
				if (state == null)
					return fileExists;
				
				if (!fileExists)
				{
					DialogBase.ShowExternal(@"-Log: " + fullName);
					_fileDetails.Remove(fullName);
					return false;
				}

				return forceReprocess || state.LastWriteTimeUtc < file.LastWriteTimeUtc || state.CreationTime != file.CreationTime || state.Position > file.Length;
			}
		}

		/// <summary>
		/// Returns the details to load with, or null when there is nothing to do. A new file gets a
		/// fresh entry at position 0; a tracked file is returned when it is cycled, forced, or its
		/// write time differs from the recorded one.
		/// </summary>
		private static FileDetails GetChangedDetails(FileInfo file, bool forceReprocess)
		{
			FileDetails details;
			string fullName = file.FullName;

			if (!file.Exists)
				return null;

			lock (_fileDetails)
			{
				details = _fileDetails[fullName];

				if (details != null)
				{
					if (!IsCycled(file, details) && !forceReprocess && details.LastWriteTimeUtc == file.LastWriteTimeUtc)
						return null;
				}
				else
				{
					details = new FileDetails(file);
					_fileDetails[fullName] = details;
				}
			}
			
			return details;
		}

		/// <summary>
		/// Loads the part of a file not yet read and stores the new offset and record count only if
		/// the version is unchanged, so a cancelled load leaves the saved state as it was. For
		/// example, a saved position of 4,096 with length 10,000 reads from byte 4,096 on; with
		/// forceReprocess the read starts at 0.
		/// </summary>
		public static void LoadLogFileIncremental(FileInfo file, bool forceReprocess, long ver)
		{
			FileDetails details = GetChangedDetails(file, forceReprocess);
			if (details == null) return;

			long length = forceReprocess ? 0 : details.Position;
			if (length >= file.Length) return;

			int positionIndex = forceReprocess ? 0 : details.PositionIndex;

			LoadLogFile(file, ref length, ref positionIndex, ver);

			lock (_fileDetails)
			{
				if (ver != Version)
					return;
				details.PositionIndex = positionIndex;
				details.Position = length;
			}
		}

		/// <summary>
		/// Forgets every read position and requests a rescan with a cleared time cut and a new
		/// version, so the next major update reads all files from the start.
		/// </summary>
		public static void Reset()
		{
			lock (_fileDetails)
			{
				_fileDetails.Clear();
				DialogBase.ShowExternal("File details: CLEARED @ RESET");
				InitMajorUpdate(true, true);
			}
		}

		public static long GetFiles(List<FileInfo> files)
		{
			return GetFiles(files, GetLogDirectories());
		}

		/// <summary>
		/// Lists all watched .log files and sorts them newest first; returns their total size in
		/// bytes.
		/// </summary>
		public static long GetSortedFiles(List<FileInfo> files)
		{
			var totalSize = GetFiles(files);
			files.Sort(NewestFirstFileTimeComparer.Instance);
			return totalSize;
		}

		/// <summary>
		/// Collects each folder's .log files and returns their total length. A trailing '*' is
		/// trimmed from a folder name. With RecursiveMonitor on, subfolders are walked first by a
		/// recursive call, and their errors are reported without stopping the scan. Missing folders
		/// are skipped, and a file that cannot be read is reported and left out.
		/// </summary>
		private static long GetFiles(ICollection<FileInfo> files, ICollection<String> folders)
		{
			long totalSize = 0;
            
			if (folders == null || folders.Count == 0)
				return 0;

			foreach (string srcFolder in folders)
			{
				string folderName = srcFolder;
				if (folderName.EndsWith(@"*") || (RecursiveMonitor))
				{
					folderName = folderName.TrimEnd('*');
					if (!Directory.Exists(folderName))
						continue;
					
					if (RecursiveMonitor)
						try
						{
							totalSize += GetFiles(files, Directory.GetDirectories(folderName));
						}
						catch (Exception ex)
						{
							DialogBase.ShowExternal(ex);
						}
				}

				if (!Directory.Exists(folderName))
					continue;

				foreach (string path in Directory.GetFiles(folderName, "*.log"))
					try
					{
						var fi = new FileInfo(path);
						totalSize += fi.Length;
						files.Add(fi);
					}
					catch (Exception ex)
					{
						DialogBase.ShowExternal(ex);
					}
			}
			return totalSize;
		}

		/// <summary>
		/// Reusable file list filled at the start of each major update; LoadFiles also refreshes
		/// the thread count, total size and file count in Stats.
		/// </summary>
		private static class MajorUpdateData
		{
			public static readonly List<FileInfo> Files = new List<FileInfo>(128);

			public static int Count
			{
				get { return Files.Count; }
			}

			public static void LoadFiles()
			{
				Files.Clear();
				Stats.Threads = _threadPool.ActiveThreads;
				Stats.TotalSize = GetSortedFiles(Files);
				Stats.TotalFiles = Files.Count;
			}
		}
	}
}
