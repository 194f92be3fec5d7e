/*
 * Gives the library a static logging front end over one lazily created log object. On first use,
 * LogObject tries to load one log implementation by reflection, then a second, and falls back to a
 * debug-output logger if loading throws; the result is cached in a volatile field guarded by a
 * lock. Each Report method reads that object, checks the severity bit against it, and passes on
 * the module name, a source (the caller's method name when none is given) and the message. Helpers
 * build caller names from the stack, render exception chains with type-specific details and format
 * messages without throwing. MeassuredOperationTime logs a start line at construction and a
 * completion line with elapsed time when ReportCompletion or Dispose runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;

using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.Logging
{
	public static class SellarixLog
	{
		/// <summary>
		/// Severities are single bits so that a log can accept several as a mask. The values match
		/// the Severity enum below, which Report casts to when choosing the log method.
		/// </summary>
		public static readonly int SeverityError = 1;
		public static readonly int SeverityWarning = 1 << 1;
		public static readonly int SeverityInformation = 1 << 2;
		public static readonly int SeverityTrace = 1 << 3;
		public static readonly int SeverityProfile = 1 << 4;

		internal enum Severity
		{
			None = 0,
			Error = 1,
			Warning = 2,
			Info = 4,
			Trace = 8,
			Profile = 16
		}

		private static readonly object SyncRoot = new object();
		/// <summary>
		/// The field is volatile so that the unlocked check in LogObject sees a fully assigned
		/// reference. SyncRoot serialises its first creation.
		/// </summary>
		private static volatile IBrarezaLog _log;

		/// <summary>
		/// Returns ability to measure the operation time and report completion time when the operation finish and object is disposed.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static IMeasureOperationTime MeassureOperationTime( int severity, string category, string message, Func<bool> isLoggable = null )
		{
			// Returns null when the current log does not accept the severity, so callers must
			// allow for null; a using block handles this, because it skips Dispose on null.
			return IsSeverityCompliance( severity ) ? new MeassuredOperationTime( severity, category, message, isLoggable ) : null;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static IMeasureOperationTime MeassureOperationTime( string category, string message, Func< bool > isLoggable = null )
		{
			// Same as the overload above, at Information severity.
			return IsSeverityCompliance( SeverityInformation ) ? new MeassuredOperationTime( SeverityInformation, category, message, isLoggable ) : null;
		}

		private static IBrarezaLog InstantiateLog( string typeName, string assemblyName, bool ignoreAssemblyLoadingException )
		{
			if ( string.IsNullOrEmpty( assemblyName ) )
				throw new ArgumentNullException( "assemblyName" );

			if ( string.IsNullOrEmpty( typeName ) )
				throw new ArgumentNullException( "typeName" );

			IBrarezaLog log = null;

			try
			{
				// A missing or unloadable assembly gives null only when the ignore flag is set. A
				// type that is not found gives null, and an instance that is not an IBrarezaLog
				// makes the cast throw.
				Assembly lib = Assembly.Load( assemblyName );

				if ( lib != null )
				{
					// The false argument makes the type-name lookup case-sensitive.
					log = (IBrarezaLog)lib.CreateInstance( typeName, false );
				}
			}
			catch ( FileNotFoundException )
			{
				// The flag affects only these two load failures. Other exceptions, such as a
				// failed cast, propagate to the caller.
				if( ! ignoreAssemblyLoadingException )
					throw;
			}
			catch( FileLoadException )
			{
				if( !ignoreAssemblyLoadingException )
					throw;
			}

			return log;
		}

		#region Static Interface

		// Static Interface //

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		internal static bool IsSeverityCompliance( int severity )
		{
			// Reading LogObject here may trigger the first instantiation. With no log, every
			// severity counts as off.
			IBrarezaLog log = LogObject;
			return log != null ? log.IsSeverityCompliance( severity ) : false;
		}

		public static bool IsError
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get { return IsSeverityCompliance( SeverityError ); }
		}

		public static bool IsWarning
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get { return IsSeverityCompliance( SeverityWarning ); }
		}

		public static bool IsInformation
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get { return IsSeverityCompliance( SeverityInformation ); }
		}

		public static bool IsProfile
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get { return IsSeverityCompliance( SeverityProfile ); }
		}

		public static bool IsTrace
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get { return IsSeverityCompliance( SeverityTrace ); }
		}

		private static IBrarezaLog BrarezaServerLog()
		{
			// Tried first, with load failures ignored, so a missing assembly yields null and lets
			// LogObject try the next source.
			return InstantiateLog( "Brareza.TaskManagement.Logging.BrarezaServerLog", "Brareza", true);
		}

		private static IBrarezaLog NsAgentLog()
		{
			// Loaded by full strong name with failures not ignored. If this assembly is missing,
			// the exception reaches LogObject's catch and the debug-output fallback is used.
			return InstantiateLog( "Brareza.ClientTask.Server.Logging.NSAgentLog", "Brareza.ClientTask.Server, Version=8.0.0.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223", false);
		}

		private static IBrarezaLog LogObject
		{
			get
			{
				// Double-checked: the fast path skips the lock once a log exists. The second check
				// inside the lock keeps two racing threads from each creating a log.
				if( _log != null )
					return _log;

				lock( SyncRoot )
				{
					if( _log != null )
						return _log;

					try
					{
						// If both loaders return null because the type is not found, _log stays
						// null, nothing is logged, and the next access repeats the attempt.
						return _log = BrarezaServerLog() ?? NsAgentLog();
					}
					catch( Exception ex )
					{
						DebugOutput debugOut = new DebugOutput();

						// The fallback is cached before the failure is reported, so it stays in
						// place even if reporting throws. Any such error is swallowed below.
						_log = debugOut;
						try
						{
							MethodBase callerMethod = GetCallerMethod( typeof( SellarixLog ) );
							debugOut.ReportException( SellarixPerformance.ModuleName, MethodName( callerMethod ), ex,
								"Failed to instantiate log object. Trace all messages into debug output." );
						}
						// This is utility function, which should not raise any exceptions
						catch {}

						return debugOut;
					}
				}
			}
		}

		/// <summary>
		/// Logging of the formatted information.
		/// </summary>
		/// <param name="level">Specifies type of information.</param>
		/// <param name="formatText">String representing message which will be logged.
		/// If this argument doesn't contain any formatting items, 'formatObjs' argument
		/// must be empty array or 'null'.</param>
		/// <param name="formatObjs">Parameters which are referred to as args, each of which
		/// is referred to by its index number.</param>
		[Obsolete( "This method is obsoleted in 7.5 and will be removed in a future release. Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportVerbose instead." )]
		public static void Log( SellarixLogLevel level, string formatText, params object[] formatObjs )
		{
			// Formats only when arguments are given, so a message containing literal braces and no
			// arguments is passed through untouched.
			LogImpl( level, formatObjs != null && formatObjs.Length > 0 ? string.Format( formatText, formatObjs ) : formatText );
		}

		[Obsolete( "This method is obsoleted in 7.5 and will be removed in a future release. Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportVerbose instead." )]
		public static void Log( SellarixLogLevel level, string message )
		{
			LogImpl( level, message );
		}

		[Obsolete( "This method is obsoleted in 7.5 and will be removed as soon as will be removed Log method." )]
		private static void LogImpl( SellarixLogLevel level, string message )
		{
			IBrarezaLog log = LogObject;

			// The log itself translates the old level enum into a severity before the check.
			if( log != null && log.IsSeverityCompliance( log.TranslateLogLevel(level )) )
			{
				// The stack walk for the caller runs only for messages that pass the severity
				// check.
				MethodBase caller = GetCallerMethod( typeof( SellarixLog ) );
				log.Log( level, SellarixPerformance.ModuleName, MethodName( caller ), message );
			}
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportException( Exception handledException, string message, params object[] arguments )
		{
			// Exceptions reported without a severity are logged at Error through the overload
			// below.
			ReportExceptionWithSource( null, handledException, message, arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportException( int severity, Exception handledException, string message, params object[] arguments )
		{
			ReportExceptionWithSource( severity, null, handledException, message, arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportExceptionWithSource( string source, Exception handledException, string message, params object[] arguments )
		{
			ReportExceptionWithSource( SeverityError, source, handledException, message, arguments );
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportExceptionWithSource( int severity, string source, Exception handledException, string message, params object[] arguments )
		{
			IBrarezaLog log = LogObject;

			// The check comes before SourceName, so the stack walk for a missing source happens
			// only for messages that will be written.
			if( log != null && log.IsSeverityCompliance( severity ) )
				log.ReportException( severity, SellarixPerformance.ModuleName, SourceName( source ),
				                     handledException,
				                     message,
				                     arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportError( string message, params object[] arguments )
		{
			ReportErrorWithSource( null, message, arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" ) ]
		public static void ReportErrorWithSource( string source, string message, params object[] arguments )
		{
			IBrarezaLog log = LogObject;

			if( log != null && log.IsSeverityCompliance( SeverityError ) )
				log.ReportError( SellarixPerformance.ModuleName, SourceName( source ),
				                 message,
				                 arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportWarning( string message, params object[] arguments )
		{
			ReportWarningWithSource( null, message, arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportWarningWithSource( string source, string message, params object[] arguments )
		{
			IBrarezaLog log = LogObject;

			if( log != null && log.IsSeverityCompliance( SeverityWarning ) )
				log.ReportWarning( SellarixPerformance.ModuleName, SourceName( source ),
				                   message,
				                   arguments );
		}

		internal static void Report( SellarixLoggingLevel level, string source, string message )
		{
			// The level enum is cast straight to an int, so its values are taken as severity bits.
			Report( (int)level, source, message );
		}

		internal static void Report( int severity, string source, string message )
		{
			IBrarezaLog log = LogObject;
			if( log == null || ! log.IsSeverityCompliance( severity ) )
				return;

			string moduleName = SellarixPerformance.ModuleName;
			source = SourceName( source );

			// Any value other than the four named single bits falls to the default branch and is
			// written as a profile message. That includes combined masks: 3 passes the check above
			// if the log accepts it, matches no case and goes to ReportProfile.
			Severity sev = (Severity)severity;

			switch( sev )
			{
				case Severity.Error:
					log.ReportError( moduleName, source, message );
					break;
				case Severity.Warning:
					log.ReportWarning( moduleName, source, message );
					break;
				case Severity.Info:
					log.ReportInformational( moduleName, source, message );
					break;
				case Severity.Trace:
					log.ReportTrace( moduleName, source, message );
					break;
				default:
					log.ReportProfile( moduleName, source, message );
					break;
			}
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportInformational( string message, params object[] arguments )
		{
			ReportInformationalWithSource( null, message, arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportInformationalWithSource( string source, string message, params object[] arguments )
		{
			IBrarezaLog log = LogObject;

			if( log != null && log.IsSeverityCompliance( SeverityInformation ) )
				log.ReportInformational( SellarixPerformance.ModuleName, SourceName( source ),
				                         message,
				                         arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportTrace( string message, params object[] arguments )
		{
			ReportTraceWithSource( null, message, arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportTraceWithSource( string source, string message, params object[] arguments )
		{
			IBrarezaLog log = LogObject;

			if( log != null && log.IsSeverityCompliance( SeverityTrace ) )
				log.ReportTrace( SellarixPerformance.ModuleName, SourceName( source ), message,
				                 arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportProfile( string message, params object[] arguments )
		{
			ReportProfileWithSource( null, message, arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static void ReportProfileWithSource( string source, string message, params object[] arguments )
		{
			IBrarezaLog log = LogObject;

			if( log != null && log.IsSeverityCompliance( SeverityProfile ) )
				log.ReportProfile( SellarixPerformance.ModuleName, SourceName( source ), message,
				                   arguments );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static string MethodName( MethodBase method )
		{
			// Produces text such as "Namespace.Type.Method". A null method, which GetCallerMethod
			// can return, yields a fixed explanatory text instead.
			if( method != null && method.ReflectedType != null )
				return method.ReflectedType.FullName + "." + method.Name;
			else
				return "Event method location details unavailable due to no valid stack frame.";
		}

		public static MethodBase GetCallerMethod( Type loggerClassType )
		{
			MethodBase callerMethod = null;
			try
			{
				// Skipping one frame drops GetCallerMethod itself, so frame 0 is its direct
				// caller. That frame is kept as the fallback if no frame outside the logger class
				// is found.
				StackTrace trace = new StackTrace(1, false);
				int frameCount = trace.FrameCount;
				for ( int i = 0; i < frameCount; i++ )
				{
					StackFrame frame = trace.GetFrame( i );
					// A frame or method that cannot be read ends the walk, and the fallback is
					// returned.
					if ( frame == null )
						break;
					MethodBase method = frame.GetMethod();
					if ( method == null )
						break;

					if ( i == 0 )
						callerMethod = method; // Fallback record

					// Find first method which is not in Log class
					if ( method.ReflectedType.Name != loggerClassType.Name )
					{
						return method;
					}
				}
			}
			catch ( Exception ex )
			{
				// Stack-walk errors are written to Trace, and the fallback, possibly null, is
				// returned.
				Trace.TraceError( ExceptionMessage( ex ) );
			}

			return callerMethod;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static string ExceptionMessage( Exception exception )
		{
			return ExceptionMessage( null, exception );
		}

		public static string ExceptionMessage( string message, Exception exception )
		{
			// The optional message goes first on its own line, followed by the exception chain.
			using( var bld = StringBuilderCache.Get( 1024 ) )
			{
				if ( !string.IsNullOrEmpty( message ) )
					bld.AppendLine( message );

				ExceptionMessage(exception, bld.Builder );
				return bld.ToString();
			}
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		private static void ExceptionMessage( Exception exception, StringBuilder builder )
		{
			if( builder == null )
				throw new ArgumentNullException( "builder" );

			// Walks the InnerException chain from the outermost exception. For each entry it
			// writes the message, the type and source, the stack trace and type-specific details,
			// then a blank line.
			for( Exception e = exception; e != null; e = e.InnerException )
			{
				builder.AppendLine( e.Message );
				builder.AppendLine( "   [" + e.GetType() + " @ " + e.Source + "]" );
				builder.AppendLine( e.StackTrace );
				AppendConcreteExceptionDetails( builder, e );
				builder.AppendLine();
			}

			// A null exception still gets a blank line, which separates the location block below.
			if( exception == null )
				builder.AppendLine();

			try
			{
				builder.AppendLine( "Exception logged from: " );
				// Skips this helper's own frame and records where the exception text was built,
				// with file and line details where available. If capturing it fails, a note is
				// written instead.
				builder.AppendLine( new StackTrace( 1, true ).ToString() );
			}
			catch
			{
				builder.AppendLine( "Exception log location unavailable." );
			}
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		private static void AppendConcreteExceptionDetails( StringBuilder builder, Exception e )
		{
			ManagementException mex = e as ManagementException;
			if( mex != null )
			{
				// The error code is written as its enum name and then in hex; for example, a value
				// of 255 appends " (0xFF)".
				builder.Append( "\nManagement Exception details: code=" );
				builder.Append( mex.ErrorCode );
				builder.Append( " (0x" );
				builder.Append( ( (int)mex.ErrorCode ).ToString( "X" ) );
				builder.AppendLine( ")" );

				ManagementBaseObject mbo;
				PropertyDataCollection properties;
				// Reading the extended error object can itself fail. Such failures are swallowed
				// so that they do not stop the formatting of the rest of the chain.
				try
				{
					mbo = mex.ErrorInformation;
					if( mbo != null )
					{
						builder.AppendLine( " ClasPath: " + mbo.ClassPath );
						properties = mbo.Properties;
						foreach( PropertyData p in properties )
							builder.AppendLine( " [" + p.Name + "]=[" + p.Value + "]" );
					}
				}
				catch
				{
				}
			}
			else
			{
				System.Data.SqlClient.SqlException sex = e as System.Data.SqlClient.SqlException;
				if( sex != null )
					builder.AppendLine( "\nSQL Exception details: code=" + sex.Number + ( sex.LineNumber > 0 ? ", line=" + sex.LineNumber : null ) +
						( !string.IsNullOrEmpty( sex.Procedure ) ? ", procedure=" + sex.Procedure : null ) );
				else
				{
					COMException cex = e as COMException;
					if( cex != null )
					{
						// COM errors add only their error code, in hex.
						builder.AppendLine( "\nCOM Exception errcode: 0x" + cex.ErrorCode.ToString( "X" ) );
					}
					else
					{
						SoapException sx = e as SoapException;
						if(sx != null )
						{
							// SOAP faults without a detail element add nothing.
							if( sx.Detail != null )
								builder.AppendLine( "\nSOAP Exception detail:\n" + sx.Detail.InnerXml );
						}
					}
				}
			}
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static string ModuleName( MemberInfo method )
		{
			// A null member falls back to the module that contains SellarixLog.
			return method != null ? method.Module.Name : typeof( SellarixLog ).Module.Name;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		private static string SourceName( string source )
		{
			// An explicit source skips the stack walk. Otherwise the caller's full method name
			// becomes the source.
			return string.IsNullOrEmpty( source ) ? MethodName( GetCallerMethod( typeof( SellarixLog ) ) ) : source;
		}

		public static string GetMainModuleName()
		{
			string mainModuleName = string.Empty;

			// In type of Threading exceptions - let it blow up - also no reason to swallow NullReferenceException
			// as it is a sign of programmer error.
			try
			{
				// Only the two exception types caught below are converted, into descriptive text
				// in place of a module name.
				ProcessModule mainModule = Process.GetCurrentProcess().MainModule;
				mainModuleName = mainModule.ModuleName;
			}
			catch ( NotSupportedException nse )
			{
				if ( nse is PlatformNotSupportedException )
					mainModuleName = "Process is running on Windows 98 or Windows Me";
				else
					mainModuleName = "Process is running on a remote computer";
			}
			catch ( InvalidOperationException )
			{
				mainModuleName = "Process has exited";
			}

			return mainModuleName;
		}

		public static string FormatMessage(string messageTemplate, params object[] arguments)
		{
			// With no arguments the template is returned as is, even when it is null or contains
			// braces.
			if (arguments == null || arguments.Length == 0) // Format workaround...
				return (messageTemplate);

			string message = string.Empty;

			// verify that string is valid for String.Format
			if (messageTemplate != null && messageTemplate != string.Empty)
			{
				try
				{
					message = string.Format(messageTemplate, arguments);
				}
				catch (Exception e)
				{
					// On a format error the result is diagnostic text instead of the message: the
					// exception, the template, then each argument's index and ToString value. An
					// argument whose ToString throws is recorded by that exception instead.
					StringBuilder tmpMessage = new StringBuilder();
					tmpMessage.AppendLine(e.ToString());
					tmpMessage.AppendLine("=========================================");
					tmpMessage.AppendLine(string.Format("format:{0}", messageTemplate));

					if (arguments != null && arguments.Length > 0)
					{
						tmpMessage.AppendLine("=========================================");
						int i = 0;
						// dump arguments for debugging
						foreach (object o in arguments)
						{
							tmpMessage.Append(string.Format("argument {0}:", i++));
							try
							{
								tmpMessage.AppendLine(o != null ? o.ToString() : "null");
							}
							catch (Exception t)
							{
								tmpMessage.AppendLine(string.Format("exception:{0}", t));
							}
						}
					}

					message = tmpMessage.ToString();
				}
			}

			return message;
		}
		#endregion
	}

	/// <summary>
	/// Times one operation from construction (UTC) to completion. Both the start and the completion
	/// lines go through SellarixLog.Report with the stored severity, using the category as the
	/// source.
	/// </summary>
	internal class MeassuredOperationTime : IMeasureOperationTime, IDisposable
	{
		private readonly DateTime _startTime = DateTime.UtcNow;

		private int _severity;
		private string _message;
		private readonly string _category;
		private readonly Func<bool> _isLoggable;

		/// <summary>
		/// Created on the first attach and sized from that first batch. Null entries are never
		/// added.
		/// </summary>
		private List<object> _completion;

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public MeassuredOperationTime( int severity, string category, string message, Func<bool> isLoggable = null )
		{
			_severity = severity;
			_category = category;
			_message = message;
			_isLoggable = isLoggable;

			// The start line is written only when the operation is loggable and a message was
			// given. The completion line likewise needs a non-empty message at the time it is
			// reported.
			if ( IsLoggable && !string.IsNullOrEmpty( _message ) )
			{
				SellarixLog.Report( severity, category, "Operation started: " + _message + " ..." );
			}
		}

		/// <summary>
		/// Overiddable message. When message is overriden initial message is removed.
		/// </summary>
		public string Message
		{ 
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get { return _message; }
			// Setting Message changes only the text of the completion line, since the start line
			// has already been written.
			set { _message = value; }
		}

		public void AttachResult( string name, object value )
		{
			// Stored as one name=value string; a null value appears as <null>.
			AttachCompletionParameters( name + "=" + (value ?? "<null>") );
		}

		public void AttachCompletionParameters( params object[] args )
		{
			if( args == null || args.Length <= 0 )
				return;

			if( _completion == null )
				_completion = new List<object>( args.Length + 1 );

			foreach( object o in args )
				if( o != null )
					_completion.Add( o );
		}

		/// <summary>
		/// Allows to report completion paramaters which are not known at initialization time.
		/// When completion parameters are attached already, all parameters are appended to the end
		/// of attached completion information.
		/// </summary>
		public void ReportCompletion( params object[] args )
		{
			if ( !IsLoggable || string.IsNullOrEmpty( _message ) )
				return;

			if( args != null && args.Length > 0 )
				AttachCompletionParameters( args );

			using( var logBuilder = StringBuilderCache.Get( 512 ) )
			{
				logBuilder.Append( "Operation completed: " );
				logBuilder.Append( Message );

				if ( _completion != null && _completion.Count > 0 )
				{
					foreach( object p in _completion )
					{
						logBuilder.Append( ", " );
						logBuilder.Append( p );
					}
				}

				logBuilder.Append( ", total time=" );
				// Elapsed time is appended as TimeSpan text, for example 00:00:01.5000000 for one
				// and a half seconds.
				logBuilder.Append( ( DateTime.UtcNow - _startTime ).ToString() );

				SellarixLog.Report( _severity, _category, logBuilder.ToString() );
			}

			// With no delegate, zeroing the severity makes IsLoggable false, so a Dispose after an
			// explicit ReportCompletion writes nothing more. With a delegate, the delegate alone
			// decides.
			_severity = 0;
		}

		public bool IsLoggable
		{
			get
			{
				// A supplied delegate replaces the severity check entirely. Otherwise the severity
				// must be non-zero and accepted by the current log.
				return _isLoggable != null ? _isLoggable() : ( ( _severity != 0 ) && SellarixLog.IsSeverityCompliance( _severity ) );
			}
		}

		public void Dispose()
		{
			try
			{
				// Dispose reports completion with any attached parameters, and SuppressFinalize
				// runs even if reporting throws.
				ReportCompletion();
			}
			finally
			{
				GC.SuppressFinalize( this );
			}
		}
	}
}
