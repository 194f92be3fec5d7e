/*
 * An abstract ASP.NET handler that wraps every reply in a response XML element written as UTF-8 to
 * the output stream. ProcessRequest stores the request and response and lets HEAD handling
 * short-circuit. It then checks the declared Content-Length, sets uncacheable headers, and calls
 * HandleRequestParams followed by the subclass's WriteResponseRaw. Any exception from those steps
 * goes to HandleException, which writes failure attributes and a text body inside the same
 * element, and the finally block closes the element either way.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Constructs;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Profiling;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using System.Xml;
using System.Web;

namespace Brareza.TaskManagement.Common.XmlHttp {
    [ Guid( "3311d05f-ed14-4527-9e29-5b94008422c6" ) ]
	public abstract class BaseXmlHttpCallback : IHttpHandler {
		/// <summary>
		/// Indent is set for readability, and Auto conformance lets GetExceptionResponseText write
		/// a lone text fragment rather than a full document.
		/// </summary>
		static readonly XmlWriterSettings ExceptionSettings = new XmlWriterSettings {
			Indent = true,
			ConformanceLevel = ConformanceLevel.Auto
		};

		string _logCategory;

		internal string LogCategory {
			// Defaults lazily to the runtime type name, so each subclass gets its own log and
			// profiling category unless one is assigned.
			get { return _logCategory ?? ( _logCategory = GetType().Name ); }
			set { _logCategory = value; }
		}

		protected HttpRequest m_request;
		protected HttpResponse m_response;

        public HttpRequest Request
        {
            get { return m_request; }
            set { m_request = value; }
        }

        public HttpResponse Response
        {
            get { return m_response; }
            set { m_response = value; }
        }
        
        /// <summary>
        /// Returning false makes ASP.NET create a handler per request, which matters because
        /// Request and Response are kept in instance fields.
        /// </summary>
        public virtual bool IsReusable
        {
            get
            {
                return false;
            }
        }

		// ReSharper disable VirtualMemberNeverOverriden.Global
        /// <summary>
        /// Do we want to pause all activities (replications, etc) when working with data (e.g. for backup)?.
        /// </summary>
        internal virtual bool IsPauseActivities {
			get {
				return false;
			}
        }
		// ReSharper restore VirtualMemberNeverOverriden.Global

        /// <summary>
        /// Response generator.
        /// </summary>
        public virtual void ProcessRequest(HttpContext context) {
			using( var profilerMainCategory = SellarixCodeProfiler.StartProfilingTopCategory( LogCategory, "ProcessRequest" ) ) {
				m_request = context.Request;
				m_response = context.Response;

				// HEAD handling runs before any writer is created, so nothing is written to the
				// output when it returns true.
				if( HandleHeadResponse( context ) ) {
					return;
				}

				ValidateContentLength();

				using( var output = new StreamWriter( context.Response.OutputStream, Encoding.UTF8 ) ) {
					using( var xwr = new XmlTextWriter( output ) ) {
						xwr.WriteStartElement( "response" );

						try {
							try {
								NsResponseOps.SetupUncacheableXmlResponse( context );

								// Returning here still runs the finally block, so the response
								// element is closed but left empty.
								if( context.IsHeadRequest() ) {
									return;
								}

								using( SellarixCodeProfiler.StartProfiling( LogCategory, "HandleRequestParams" ) ) {
									HandleRequestParams();
								}

								using( SellarixCodeProfiler.StartProfiling( LogCategory, "WriteResponse" ) ) {
									WriteResponseRaw( xwr );
								}
							} catch( Exception e ) {
								// Failures in header setup, parameter handling or response writing
								// become a failure reply inside the already opened response
								// element; the boolean HandleException returns is discarded.
								HandleException( context, xwr, e );
							}
						} finally {
							xwr.WriteEndElement();
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the early, non-final length check from the header. A missing or non-integer
		/// Content-Length skips the check, and the boolean that ValidateRequestLength returns is
		/// not used.
		/// </summary>
		private void ValidateContentLength()
		{
			var reqLength = m_request.Headers["Content-Length"];
			if( string.IsNullOrEmpty( reqLength ) )
				return;
			int length;
			if( int.TryParse( reqLength, out length ) )
				ValidateRequestLength( length, false );
		}

		internal virtual bool HandleHeadResponse( HttpContext context ) {
			return NsResponseOps.HandleHeadResponse( context, this, IsPauseActivities );
		}

		internal virtual bool HandleException( HttpContext context, XmlTextWriter xwr, Exception ex ) {
			bool shouldClearCache;
			Exception sanitizedEx;
			OperationFaultCode code;

			// May supply a sanitized exception and a fault code. A true result is returned as
			// shouldClearCache, and the code is not used further here.
			if( NsResponseOps.HandleSmaException( context, this, ex, out sanitizedEx, out code ) ) {
				shouldClearCache = true;
			} else {
				shouldClearCache = false;
			}

			if( xwr != null ) {
				WriteExceptionResponse( sanitizedEx ?? ex, xwr );
			}

			return shouldClearCache;
		}

		// ReSharper disable once VirtualMemberNeverOverriden.Global
        /// <summary>
        /// Method called after parameters have been extracted from the request.
        /// </summary>
        internal virtual void HandleRequestParams() {}

		string GetFaultExceptionMessage( FaultException<OperationFaultDetails> fe ) {
			using( var sb = StringBuilderCache.Get( 256 ) ) {
				sb.Append( "The handler '" );
				sb.Append( GetType().Name );
				sb.Append( "' is failed to process request. " );
				sb.Append( fe.Message );

				NsResponseOps.AddRequestDetails( m_request, sb );

				if( !string.IsNullOrEmpty( fe.Detail.InnerException ) ) {
					sb.Append( fe.Detail.InnerException );
					sb.Append( fe.StackTrace );
				}

				return sb.ToString();
			}
		}

        /// <summary>
        /// Log exception via log service or local trace if log service is unavailible.
        /// </summary>
        /// <param name="e">Exception.</param>
        protected virtual void LogResponseException( Exception e ) {
			try {
				// Fault exceptions are logged at the level their details request, and NoLog
				// suppresses logging. An unlisted level is logged as trace only when tracing is
				// on, and any other exception is logged as an error with its full text.
				var fe = e as FaultException<OperationFaultDetails>;

				if( fe != null ) {
					switch( fe.Detail.LogLevel ) {
						case OperationFaultLogLevel.NoLog:
							return;
						case OperationFaultLogLevel.Error:
							SellarixLog.ReportError( GetFaultExceptionMessage( fe ) );
							break;
						case OperationFaultLogLevel.Warning:
							SellarixLog.ReportWarning( GetFaultExceptionMessage( fe ) );
							break;
						case OperationFaultLogLevel.Informational:
							SellarixLog.ReportInformational( GetFaultExceptionMessage( fe ) );
							break;
						default:
							if( SellarixLog.IsTrace ) {
								SellarixLog.ReportTrace( GetFaultExceptionMessage( fe ) );
							}
							break;
					}

					return;
				}

				SellarixLog.ReportError( "The handler '" + GetType().Name + "' is failed to process request. " + e );
			} catch( Exception ex ) {
				// A failure inside logging falls back to Trace output of both the logging error
				// and the original exception, so the logging failure does not propagate.
				Trace.WriteLine( "[TM] Log Error: " + ex.Message + "\n" + ex.StackTrace );
				Trace.WriteLine( "[TM] Original Exception: " + e.Message + "\n" + e.StackTrace );
			}
		}

        protected virtual void WriteExceptionResponse( Exception e, XmlTextWriter xwr ) {
			var fe = e as FaultException<OperationFaultDetails>;

			xwr.WriteAttributeString( "result", "failure" );
			// A fault writes its detail code as an invariant-culture integer; any other exception
			// writes the number of UnspecifiedFatalException.
			xwr.WriteAttributeString( "code",
				( fe != null ? ( (int)fe.Detail.Code ) : (int)OperationFaultCode.UnspecifiedFatalException ).ToString(
					CultureInfo.InvariantCulture ) );
			xwr.WriteAttributeString( "description", "The handler '" + GetType().Name + "' is failed to process request. " + e.Message );

			var s = GetExceptionResponseText( e );
			if( string.IsNullOrEmpty( s ) ) {
				return;
			}

			// WriteRaw inserts text unescaped, which is why GetExceptionResponseText first passes
			// the text through an XML writer's WriteString.
			xwr.WriteRaw( s );
        }

		protected virtual string GetExceptionResponseText( Exception e ) {
			var fe = e as FaultException<OperationFaultDetails>;

			var response = fe != null
				? GetFaultExceptionMessage( fe )
				: "The handler '" + GetType().Name + "' is failed to process request. " + e;
			return StringBuilderCache.ToXml( ExceptionSettings, xwr => xwr.WriteString( response ) );
		}

		/// <summary>
		/// Validates that the lenth (expressed in bytes) of the request is acceptable.
		/// </summary>
		/// <param name="length">The length of the request (as interpreted by headers)</param>
		/// <param name="final">Will be called twice: with <c>final=false</c> at the begining of the request processing and with <c>final=true</c> once it's known.</param>
		/// <returns><c>true</c> if accepted, <c>false</c> otherwise.</returns>
		internal virtual bool ValidateRequestLength( int length, bool final ) {
			return true;
		}

        /// <summary>
        /// Response generator.
        /// </summary>
        protected abstract void WriteResponseRaw( XmlTextWriter xwr );

		internal virtual byte[] ReadRequestBytes()
		{
			using( SellarixCodeProfiler.StartProfilingNamedSubOperation( LogCategory, "ReadRequestBytes", true ) ) {
				// Casts the stream length to int and runs the final length check; the returned
				// flag does not prevent the read that follows.
				int bytesCount = (int)Request.InputStream.Length;
				ValidateRequestLength( bytesCount, true );
				var bytes = Request.BinaryRead( bytesCount );
				return bytes;
			}
		}
	}
}
