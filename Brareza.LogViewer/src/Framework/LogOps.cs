/*
 * Formats an exception chain into one text block for logging. For each exception in the chain,
 * outermost first, it writes the message, the type and source, the stack trace and any
 * type-specific details. It then appends the caller's stack trace and an optional footer.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;
using System.Management;
using System.Data.SqlClient;
using System.Web.Services.Protocols;
using System.Runtime.InteropServices;

namespace Brareza.LogViewer.Framework
{
	static class LogOps
	{
		/// <summary>
		/// Tests the types in order and returns after the first match. Management errors also list
		/// every property of their error object, and failures while reading that object are
		/// ignored.
		/// </summary>
		private static void AppendConcreteExceptionDetails( StringBuilder builder, Exception e )
		{
			// Handle remote management exceptions
			ManagementException me = e as ManagementException;

			if ( me != null )
			{
				builder.Append( "\nManagement Exception details: code=" );
				builder.Append( me.ErrorCode );
				builder.Append( " (0x" );
				// Example: error code 2147749889 is written as 80041001, the hex of the same bits
				// read as an int.
				builder.Append( ( (int) me.ErrorCode ).ToString( "X" ) );
				builder.AppendLine( ")" );

				// Show extended info

				try
				{
					ManagementBaseObject info = me.ErrorInformation;

					if ( info != null )
					{
						builder.AppendLine( " ClasPath: " + info.ClassPath?.ToString() );

						PropertyDataCollection m = info.Properties;

						// Include every property of the error info
						foreach ( PropertyData p in m )
						{
							builder.AppendLine( " [" + p.Name + "]=[" + p.Value?.ToString() + "]" );
						}
					}
				}
				catch { }

				return;
			}
			
			// Handle sql exceptions

			SqlException se = e as SqlException;

			if ( se != null )
			{
				// Line and procedure are added only when present, e.g. "code=208, line=3".
				builder.AppendLine( "\nSQL Exception details: code=" + se.Number.ToString() + ( se.LineNumber > 0 ? ", line=" + se.LineNumber.ToString() : null ) + ( !String.IsNullOrEmpty( se.Procedure ) ? ", procedure=" + se.Procedure : null ) );
				return;
			}

			// Handle COM exceptions

			COMException ce = e as COMException;

			if ( ce != null )
			{
				builder.AppendLine( "\nCOM Exception errcode: 0x" + ce.ErrorCode.ToString( "X" ) );
				return;
			}
			
			// Handle SOAP exceptions

			SoapException soe = e as SoapException;

			// Written only when Detail is present.
			if ( soe != null && soe.Detail != null )
			{
				builder.AppendLine( "\nSOAP Exception detail:\n" + soe.Detail.InnerXml );
			}
		}

		/// <summary>
		/// NoInlining keeps this method as its own frame, so StackTrace(1) skips exactly this
		/// method and starts at its caller.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static string BuildExceptionMessage( string header, Exception exception, string footer = null )
		{
			StringBuilder text = new StringBuilder( 4096 );

			// Include the header first
			if ( !String.IsNullOrEmpty( header ) )
			{
				text.AppendLine( header );
			}

			for ( Exception inner = exception; inner != null; inner = inner.InnerException )
			{
				text.AppendLine( inner.Message );
				text.AppendLine( "   [" + inner.GetType()?.ToString() + " @ " + inner.Source + "]" );
				text.AppendLine( inner.StackTrace );

				AppendConcreteExceptionDetails( text, inner );

				text.AppendLine();
			}

			// A null exception writes nothing in the loop, so a blank line separates the header
			// from the trailing trace.
			if ( exception == null )
			{
				text.AppendLine();
			}

			// A failure while building the stack trace is replaced by a fixed line, so the message
			// is still returned.
			try
			{
				// Append simple stack trace
				text.AppendLine( "Exception logged from: " );
				text.AppendLine( new StackTrace( 1, true ).ToString() );
			}
			catch
			{
				text.AppendLine( "Exception log location unavailable." );
			}

			if ( !String.IsNullOrEmpty( footer ) )
			{
				text.AppendLine( footer );
			}

			return text.ToString();
		}
	}
}
