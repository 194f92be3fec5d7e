/*
 * Flag tests on EMon, and event data naming a log file and an event type. Get hands back one
 * shared instance after overwriting its fields, while the constructor makes independent ones.
 */
using System;
using Brareza.LogViewer.Constructs;

namespace Brareza.LogViewer.Monitoring
{
	static class EMonExtensions
	{
		/// <summary>
		/// True when the Time bit is set, whatever other bits the value carries.
		/// </summary>
		public static bool IsTime( this EMon me )
		{
			return ( me & EMon.Time ) != 0;
		}
		public static bool IsVersion( this EMon me )
		{
			return ( me & EMon.Version ) != 0;
		}
		public static bool IsThreadPool( this EMon me )
		{
			return ( me & EMon.ThreadPool ) != 0;
		}
		public static bool IsChanges( this EMon me )
		{
			return ( me & EMon.Changes ) != 0;
		}
		public static bool IsStats( this EMon me )
		{
			return ( me & EMon.Stats ) != 0;
		}
		public static bool IsDetails( this EMon me )
		{
			return ( me & EMon.Details ) != 0;
		}
		public static bool IsMajor( this EMon me )
		{
			return ( me & EMon.Major ) != 0;
		}
		/// <summary>
		/// Tests the Processed flag.
		/// </summary>
		public static bool IsProcess( this EMon me )
		{
			return ( me & EMon.Processed ) != 0;
		}
		public static bool IsProgress( this EMon me )
		{
			return ( me & EMon.Progress ) != 0;
		}
	}

	public class LogMonitorEventArgs : EventArgs
	{
		string _logFile;
		LogMonitorEventType _type;

		/// <summary>
		/// Shared by every Get call.
		/// </summary>
		readonly static LogMonitorEventArgs _instance = new LogMonitorEventArgs( null, LogMonitorEventType.Start );

		public LogMonitorEventArgs( string logFile, LogMonitorEventType type )
		{
			_logFile = logFile;
			_type = type;
		}

		public string LogFile
		{
			get
			{
				return _logFile;
			}
		}

		public LogMonitorEventType Type
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Overwrites and returns the same shared object each time, so a caller still holding an
		/// earlier result sees the new file and type after the next Get. Example: Get("a.log",
		/// Start) then Get("b.log", type) leaves both references reading "b.log".
		/// </summary>
		public static LogMonitorEventArgs Get( string logFile, LogMonitorEventType type )
		{
			_instance._logFile = logFile;
			_instance._type = type;
			return _instance;
		}
	}
}
