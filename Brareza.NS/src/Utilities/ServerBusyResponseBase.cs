/*
 * Writes a busy reply into an HttpContext response using caller-supplied delegates that all take
 * the same two arguments. Respond calls ErrorCode, Status and ResponseBody in that order. It sets
 * the error header, status and content type, writes a UTF-8 body except for HEAD requests, then
 * runs the optional log action. Any delegate may be null; its accessor then falls back to the
 * passed error code or to null.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using Brareza.Diagnostics.Utility;

namespace Brareza.NS.Utilities {
	internal class ServerBusyResponseBase<T, TK>
	{
		public readonly string ContentType;
		readonly Func<T,TK,string> _responseBody;
		readonly Func<T,TK,string> _status;
		readonly ThrottledAction<T,TK> _log;
		readonly Func<T,TK,int> _errorCode;

		public ServerBusyResponseBase(string contentType, Func<T,TK,string> status, Func<T,TK,string> responseBody, TimeSpan reportThreshold, Action<T,TK> log, Func<T,TK,int> errorCode = null)
		{
			ContentType = contentType;
			_status = status;
			_responseBody = responseBody;
			_errorCode = errorCode;
			// The log delegate is wrapped together with reportThreshold; when log is null, _log
			// stays null and Respond skips logging.
			_log = log != null ? new ThrottledAction<T,TK>( log, reportThreshold ) : null;
		}

		[MethodImpl (MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut ("Performance critical")]
		public string ResponseBody( T arg1 = default(T), TK arg2 = default(TK) )
		{
			if( _responseBody == null )
				return null;

			return _responseBody.Invoke( arg1, arg2 );
		}

		[MethodImpl (MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut ("Performance critical")]
		public string Status( T arg1 = default(T), TK arg2 = default(TK) )
		{
			if( _status == null )
				return null;

			return _status.Invoke( arg1, arg2 );
		}

		[MethodImpl (MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut ("Performance critical")]
		public int ErrorCode( int errorCode, T arg1 = default(T), TK arg2 = default(TK) )
		{
			// With no delegate the caller's code passes through, so ErrorCode(503) returns 503;
			// with one, the passed code is ignored.
			if( _errorCode == null )
				return errorCode;

			return _errorCode.Invoke( arg1, arg2 );
		}

		/// <summary>
		/// Sends a busy response
		/// </summary>
		/// <returns>True if the message was generated. False if there is no response to write to</returns>
		public virtual bool Respond( HttpContext ctx, int error, T arg1, TK arg2 )
		{
			var response = ctx?.Response;
			// Returns false without touching headers or logging when there is no response.
			if( response == null )
				return false;

			// The header gets this possibly replaced code, not the caller's original.
			error = ErrorCode( error, arg1, arg2 );

			NsResponseOps.HeaderInsertNsError( response, error );
			var status = Status( arg1, arg2 );
			// A null or empty status leaves the response's existing status in place.
			if( !string.IsNullOrEmpty( status ) )
				response.Status = status;

			response.TrySkipIisCustomErrors = true;
			response.Buffer = true;
			if( ContentType != null )
				response.ContentType = ContentType;

			if( !NsResponseOps.IsHeadRequest( ctx ) )
			{
				var body = ResponseBody( arg1, arg2 );
				if( !string.IsNullOrEmpty( body ) )
				{
					response.Buffer = true;
					response.TrySkipIisCustomErrors = true;
					// A non-empty body goes out as text/xml unless a ContentType was set
					// above.
					if( ContentType == null )
						response.ContentType = "text/xml";
					response.BinaryWrite( Encoding.UTF8.GetBytes( body ) );
				}
			}

			_log?.Execute( arg1, arg2 );

			return true;
		}
	}
}
