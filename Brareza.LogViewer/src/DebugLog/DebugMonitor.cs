/*
 * Captures debug-output strings written by other processes and turns each into a LogData record
 * inserted into LogMonitor.DataStore. Start creates the named DBWinMutex and a background capture
 * thread. That thread builds one DbgMonEntry per namespace (Global and unprefixed), each made of
 * two named auto-reset events and a shared buffer mapping. It then waits on the stop and shutdown
 * events plus each entry's data-ready event. For each message it reads the process id and text,
 * rewinds the view and signals buffer-ready. Stop detaches the thread and signals StopEvent, and
 * the thread's finally runs Cleanup, which disposes the entries and the mutex under SyncRoot.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Security.Principal;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.IO.MemoryMappedFiles;

using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.UI.Forms;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Utility;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;
using Brareza.Common.Threading;

namespace Brareza.LogViewer.DebugLog
{
	static class DebugMonitor
	{
		/// <summary>
		/// Size in bytes of the shared buffer mapping; Read takes a 4-byte process id and then
		/// ViewSize - 4 = 4092 characters after it.
		/// </summary>
		private const int ViewSize = 0x1000;

		/// <summary>
		/// One array reused for every message, so each insert passes the same array with slot 0
		/// overwritten.
		/// </summary>
		private static readonly LogData[] SingleItemList = new LogData[1];
		/// <summary>
		/// Process id to name entries; ResolveProcess refreshes an entry in place once its timeout
		/// is reached.
		/// </summary>
		private static readonly NullableDictionary<int, ProcessNameEntry> ProcessNameCache = new NullableDictionary<int, ProcessNameEntry>( 15 );

		/// <summary>
		/// Set from the Mutex constructor's createdNew result: true when this call created
		/// DBWinMutex rather than opening an existing one.
		/// </summary>
		public static bool WeOwnDebug;

		/// <summary>
		/// Incremented once per message and stored as Position; as a uint it wraps to 0 after its
		/// maximum.
		/// </summary>
		private static uint _currentPosition;

		private class ProcessNameEntry
		{
			public int ProcessId;
			public string ProcessName;
			public string ModuleName;
			/// <summary>
			/// While IsReady() is false, ResolveProcess returns this entry without querying the
			/// process again.
			/// </summary>
			public readonly TimeoutCheck Expire = new TimeoutCheck( TimeSpan.FromSeconds(5).Ticks, false );
		}

		/// <summary>
		/// Registers Cleanup for process exit so the entries and the mutex are disposed even if
		/// Stop is never called.
		/// </summary>
		static DebugMonitor()
		{
			AppDomain.CurrentDomain.ProcessExit += AppDomainExit;
		}

		private static void AppDomainExit( object sender, EventArgs eventArgs )
		{
			try
			{
				Cleanup();
			}
			catch { }
		}

		/// <summary>
		/// Stop runs first so _thread is null before the entries go away, and the mutex is disposed
		/// even if that step throws. Stop takes SyncRoot again, which Monitor allows on the same
		/// thread.
		/// </summary>
		private static void Cleanup()
		{
			lock ( SyncRoot )
			{
				try
				{
					Stop( false );
					DisposeEntries();
				}
				finally
				{
					SafeOps.SafeDispose( ref _mutex );
				}
			}
		}

		private static void FireOnOutputDebugString( string group, int pid, string text )
		{
			DateTime when = DateTime.Now;

			// A null entry, when the process could not be read, shows as "<unknown>" for both
			// names.
			ProcessNameEntry entry = ResolveProcess( pid );

			SingleItemList[0] = new LogData
			{
				DataHash = Guid.NewGuid(),
				Date = when,
				Description = text,
				ProcessName = entry != null ? entry.ProcessName : "<unknown>",
				Source = group,
				Module = entry != null ? entry.ModuleName : "<unknown>",
				HostName = Environment.MachineName,
				ProcessId = pid,
				ThreadId = 0,
				Priority = 32,
				Position = _currentPosition++,
				TickCount = (uint) Environment.TickCount,
				FileName = "#DebugOutput"
			};

			LogMonitor.DataStore.Insert( SingleItemList );
		}

		/// <summary>
		/// Returns the cached entry while it is fresh. Otherwise it queries the process and creates
		/// or updates the entry. If that query fails, it returns the stale entry, or null when none
		/// was cached.
		/// </summary>
		private static ProcessNameEntry ResolveProcess( int pid )
		{
			ProcessNameEntry entry = ProcessNameCache[pid];

			if ( entry != null && !entry.Expire.IsReady() )
			{
				return entry;
			}

			try
			{
				// GetProcessById throws for a process that has exited, and MainModule can throw
				// when access is denied; both land in the catch below.
				Process process = Process.GetProcessById( pid );

				if ( entry == null )
				{
					entry = new ProcessNameEntry
					{
						ProcessId = pid,
						ProcessName = process.ProcessName,
						ModuleName = process.MainModule.ModuleName
					};

					ProcessNameCache[pid] = entry;
				}
				else
				{
					entry.ProcessName = process.ProcessName;
					entry.ModuleName = process.MainModule.ModuleName;
				}
			}
			catch
			{
				// Process has exited or could not be accessed
			}

			return entry;
		}

		public static void Start( bool allowed )
		{
			if ( !allowed )
			{
				Stop( false );
				return;
			}

			// A previous capture thread finishes its cleanup before a new one is started.
			Thread previous = _stoppingThread;
			// Joins the thread that Stop last detached, so its Cleanup finishes before new entries
			// are made; it skips the join when called from that same thread, which could not join
			// itself.
			if ( previous != null && previous != Thread.CurrentThread )
			{
				previous.Join();
			}

			// A fast check without the lock; it is repeated inside the lock because another caller
			// may start the thread in between.
			if ( _thread != null && _thread.IsAlive )
			{
				return;
			}

			lock ( SyncRoot )
			{
				if ( _thread != null && _thread.IsAlive )
				{
					return;
				}

				// Acquire the privilege to create global objects
				AdjustIdentityTokens();

				_mutex = new Mutex( false, "DBWinMutex", out WeOwnDebug );

				// Clears a Set left over from an earlier Stop that the old thread never consumed,
				// which would otherwise end the new thread at once.
				StopEvent.Reset();
				_thread = new Thread( CaptureThreadProc ) { Name = "DbgWin", IsBackground = true };
				_thread.Start();
			}
		}

		/// <summary>
		/// Each item is copied to a local because the foreach variable cannot be passed by ref. The
		/// list is cleared in finally, so it ends up empty even if a Dispose throws; Stop's drain
		/// loop waits on that.
		/// </summary>
		private static void DisposeEntries()
		{
			try
			{
				foreach ( DbgMonEntry entry in Entries )
				{
					DbgMonEntry item = entry;
					SafeOps.SafeDispose( ref item );
				}
			}
			finally
			{
				Entries.Clear();
			}
		}

		/// <summary>
		/// Entries[i] pairs with waiters[i + stoppers], because Append adds to both lists together.
		/// </summary>
		private static readonly List<DbgMonEntry> Entries = new List<DbgMonEntry>(2);
		private static readonly AutoResetEvent StopEvent = new AutoResetEvent( false );
		private static readonly object SyncRoot = new object();

		private static Mutex _mutex;

		private static void CaptureThreadProc()
		{
			try
			{
				// Must run before CreateEntries, because each DbgMonEntry constructor applies
				// _securityDescriptor to its objects.
				InitializeSecurityDescriptor();

				// Lower thread priority to let main process threads to do something
				// in the meantime
				Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

				// Create DBWin listening enties
				int stoppers;
				WaitHandle[] waiters = CreateEntries(out stoppers);

				// Ends when Stop sets _thread to null, or when shutdown is flagged.
				while ( _thread != null && !ProfilingPerformance.IsShuttingDown )
				{
					// Wait until reader unblocks us
					int signalId = WaitHandle.WaitAny( waiters, -1 );

					// Stop or shutdown was signalled
					if ( signalId >= 0 && signalId < stoppers )
					{
						// Index 0 is StopEvent and 1 is ShutdownEvent. Returning runs the finally,
						// so Cleanup still executes.
						return;
					}

					// Not a signal but a message reader, so go process a message
					if ( signalId > 0 && signalId < waiters.Length )
					{
						// Get message reader
						DbgMonEntry entry = Entries[signalId - stoppers];

						// Example: waiters [Stop, Shutdown, GlobalData, LocalData] with signal 3
						// reads Entries[1]. If the Global entry failed, waiters are [Stop,
						// Shutdown, LocalData] and signal 2 reads Entries[0].
						string text = null;
						// Read message data
						int pid = entry.Read( ref text );

						// Fire event if message was valid and output was requested
						if ( pid != 0 )
						{
							FireOnOutputDebugString( entry.Prefix, pid, text );
						}
					}
				}
			}
			catch ( ProfilingShutdownException ) { }
			catch ( Exception e )
			{
				// Any other failure, such as a Win32Exception from setup, is shown to the user
				// before Cleanup runs.
				DialogBase.ShowExternal( e );
			}
			finally
			{
				Cleanup();
			}
		}

		/// <summary>
		/// Null entries, and entries whose reader never opened, are left out of both lists, so the
		/// index pairing stays intact.
		/// </summary>
		private static void Append( ICollection<WaitHandle> waiters, DbgMonEntry e )
		{
			if ( e == null || !e.IsRunning )
			{
				return;
			}

			Entries.Add( e );
			waiters.Add( e.WaitEvent );
		}

		/// <summary>
		/// Disposes any earlier entries first, then lists the two stop handles ahead of the
		/// readers; stoppers = 2 counts exactly those two.
		/// </summary>
		private static WaitHandle[] CreateEntries( out int stoppers )
		{
			// Values below signal process termination, do not move

			DisposeEntries();

			List<WaitHandle> pairs = new List<WaitHandle>(4)
			{
				StopEvent,
				ProfilingPerformance.ShutdownEvent
			};

			// The "Global" prefix gives names such as Global\DBWIN_DATA_READY, and an empty prefix
			// gives the unprefixed names.
			Append( pairs, DbgMonEntry.NewEntry( "Global" ) );
			Append( pairs, DbgMonEntry.NewEntry( String.Empty ) );

			stoppers = 2;
			return pairs.ToArray();
		}

		/// <summary>
		/// Hands the thread to _stoppingThread so the next Start can join it, then signals
		/// StopEvent. With waitForQueueDrain it polls every 10 ms until Cleanup has emptied Entries
		/// or shutdown begins.
		/// </summary>
		public static void Stop( bool waitForQueueDrain = false )
		{
			if ( _thread == null )
			{
				return;
			}

			lock ( SyncRoot )
			{
				if ( _thread == null )
				{
					return;
				}

				_stoppingThread = _thread;
				_thread = null;
				StopEvent.Set();
			}

			if ( waitForQueueDrain )
			{
				while ( Entries.Count > 0 && !ProfilingPerformance.IsShuttingDown )
				{
					ProfilingPerformance.Sleep( 10, true );
				}
			}
		}

		/// <summary>
		/// Enables SeCreateGlobalPrivilege on the current token so the Global\ objects can be
		/// created; a failed lookup or adjustment throws Win32Exception with the last error.
		/// </summary>
		private static void AdjustIdentityTokens()
		{
			using ( WindowsIdentity identity = WindowsIdentity.GetCurrent() )
			{
				if ( identity == null )
				{
					return;
				}

				// Adjust token to be able to create global objects
				Win32Privileges.TokPriv1Luid luid;

				luid.Count = 1;
				luid.Luid = 0;
				luid.Attr = 2;

				// Fills luid.Luid for the named privilege; Count = 1 tells AdjustTokenPrivileges
				// that one entry follows.
				if ( !Win32Privileges.LookupPrivilegeValue( null, "SeCreateGlobalPrivilege", ref luid.Luid ) )
				{
					throw new Win32Exception( Marshal.GetLastWin32Error() );
				}

				if ( !Win32Privileges.AdjustTokenPrivileges( identity.Token, false, ref luid, Marshal.SizeOf( luid ), IntPtr.Zero, IntPtr.Zero ) )
				{
					throw new Win32Exception( Marshal.GetLastWin32Error() );
				}
			}
		}

		public static volatile bool CaptureDebug;
		public static volatile bool CaptureOwnDebug;

		private static Thread _thread;
		/// <summary>
		/// The capture thread most recently detached by Stop; Start joins it.
		/// </summary>
		private static Thread _stoppingThread;
		private static SecurityDescriptor _securityDescriptor;

		/// <summary>
		/// Either failed call throws Win32Exception, which CaptureThreadProc catches and shows, and
		/// then its finally cleans up.
		/// </summary>
		private static void InitializeSecurityDescriptor()
		{
			// Set wide-open permissions to the object
			SecurityDescriptor sd = new SecurityDescriptor();
			if ( !Win32Dbg.InitializeSecurityDescriptor( ref sd, 1 ) )
			{
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			}
			if ( !Win32Dbg.SetSecurityDescriptorDacl( ref sd, true, IntPtr.Zero, false ) )
			{
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			}
			_securityDescriptor = sd;
		}

		/// <summary>
		/// One listener per name prefix. Read signals _bufferReady after every message, and the
		/// constructor signals it once at setup, marking the shared buffer free.
		/// </summary>
		sealed class DbgMonEntry : IDisposable
		{
			public readonly string  Prefix;

			private DbgMonEntryEvent _bufferReady;
			private DbgMonEntryEvent _dataReady;
			private MemoryMappedFile _file;
			private BinaryReader _reader;
			private MemoryMappedViewStream _view;

			public WaitHandle WaitEvent
			{
				get
				{
					return _dataReady != null ? _dataReady.Event : null;
				}
			}
			public bool EventsCreated
			{
				get
				{
					// IsCreated comes from createdNew, so this is false when another process
					// already created either event; in that case no buffer is mapped and the entry
					// never runs.
					return _dataReady != null && _dataReady.IsCreated && _bufferReady != null && _bufferReady.IsCreated;
				}
			}
			public bool IsRunning 
			{
				get
				{
					// _reader is assigned only as the last step of a full setup, so it marks a
					// usable entry.
					return _reader != null;
				}
			}

			public int Read( ref string text )
			{
				try
				{
					uint pid = _reader.ReadUInt32();
					// Id 0, or this process's own id when MainForm.CaptureOwnDebug is off, returns
					// 0 so the caller skips the message; the finally still rewinds and signals.
					if ( pid == 0 || ( !MainForm.CaptureOwnDebug && pid == ProfilingPerformance.ProcessId ) )
					{
						return 0;
					}

					char[] chars = _reader.ReadChars( ViewSize - Marshal.SizeOf<UInt32>() );

					// Text ends at the first NUL. If no NUL is found, IndexOf gives -1, the String
					// constructor throws, and the catch turns the message into a skipped 0.
					int lastIndex = Array.IndexOf<char>( chars, '\0' );

					text = new String( chars, 0, lastIndex );
					
					return (int) pid;
				}
				catch
				{
					text = null;
				}
				finally
				{
					// Runs on every path, so the next read starts at the id at offset 0 and the
					// buffer is marked free for the next message.
					_reader.BaseStream.Seek( 0, SeekOrigin.Begin );

					_bufferReady.Event.Set();
				}

				return 0;
			}

			public DbgMonEntry( string prefix )
			{
				try
				{
					// Prefix becomes "DebugOutput:Global" or plain "DebugOutput", and it appears
					// as the record's Source.
					Prefix = "DebugOutput" + ( String.IsNullOrEmpty( prefix ) ? null: ":" + prefix );
					string namePrefix = String.IsNullOrEmpty( prefix ) ? String.Empty: prefix + "\\";
					_bufferReady = new DbgMonEntryEvent( namePrefix + "DBWIN_BUFFER_READY" );
					_dataReady = new DbgMonEntryEvent( namePrefix + "DBWIN_DATA_READY" );

					if ( EventsCreated )
					{
						// CreateNew throws if a mapping with this name already exists; the
						// exception leaves the constructor after the finally has disposed the
						// partial entry.
						_file = MemoryMappedFile.CreateNew( namePrefix + "DBWIN_BUFFER", ViewSize );
						// The wide-open descriptor goes on both events and the buffer; 4 is
						// DACL_SECURITY_INFORMATION.
						if ( !Win32Dbg.SetKernelObjectSecurity( _bufferReady.Event.SafeWaitHandle, 4, ref _securityDescriptor )
							|| !Win32Dbg.SetKernelObjectSecurity( _dataReady.Event.SafeWaitHandle, 4, ref _securityDescriptor )
							|| !Win32Dbg.SetKernelObjectSecurity( _file.SafeMemoryMappedFileHandle, 4, ref _securityDescriptor ) )
						{
							throw new Win32Exception( Marshal.GetLastWin32Error() );
						}
						_view = _file.CreateViewStream();
						_reader = new BinaryReader( _view, Encoding.Default );
					}
				}
				finally
				{
					// A partial setup is disposed here while any exception keeps propagating; a
					// complete one signals buffer-ready so the first message can be written.
					if ( !IsRunning )
					{
						Dispose();
					}
					else
					{
						_bufferReady.Event.Set();
					}
				}
			}

			/// <summary>
			/// Logs a failed construction through Trace and returns null, which Append ignores.
			/// </summary>
			public static DbgMonEntry NewEntry( string prefix )
			{
				try
				{
					return new DbgMonEntry( prefix );
				}
				catch ( Exception e )
				{
					Trace.TraceError( LogOps.BuildExceptionMessage( "[LV2 E " + ProfilingPerformance.ProcessId + "]: " + "Unable to create debug monitoring entry '" + prefix + "'", e, null ) );
				}
				return null;
			}

			/// <summary>
			/// The reader and view are released before the mapping, and the events last.
			/// SafeDispose nulls each field, so a repeated Dispose does nothing.
			/// </summary>
			public void Dispose()
			{
				SafeOps.SafeDispose( ref _reader );
				SafeOps.SafeDispose( ref _view );
				SafeOps.SafeDispose( ref _file );
				SafeOps.SafeDispose( ref _bufferReady );
				SafeOps.SafeDispose( ref _dataReady );
			}
		}

		internal class DbgMonEntryEvent : IDisposable
		{
			public readonly bool IsCreated;
			public EventWaitHandle Event;

			public DbgMonEntryEvent( string name )
			{
				// Auto-reset and initially unsignaled; IsCreated is false when an event with this
				// name already existed and was opened instead.
				Event = new EventWaitHandle( false, EventResetMode.AutoReset, name, out IsCreated );
			}

			public void Dispose()
			{
				SafeOps.SafeDispose( ref Event );
			}
		}
	}
}
