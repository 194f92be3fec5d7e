/*
 * Base for HTTP handlers that run every request through one pipeline around a per-request data
 * object of type T. ProcessRequest creates T and fills it from headers. It applies the HEAD or
 * GET/POST options, parses, and then processes the request inline, under service impersonation or
 * on the global thread pool, depending on RequestServiceMode. Processing enters a security context
 * and validates the client certificate before calling the abstract HandleRequest. Exceptions are
 * stored on the data object, not rethrown. The response is sent from a finally block, followed by
 * profiling and request completion. Helpers read the body, check it against a Base64 SHA-256
 * header and decrypt it when it is flagged as encrypted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web;
using Brareza.Common.Singletons;
using Brareza.NS.Caching;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.DataIdentity;
using Brareza.NS.Diagnostics;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Messaging.Server;
using Brareza.NS.PerfCounters;
using Brareza.NS.Scheduling;
using Brareza.NS.Security;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Threading;
using Brareza.NS.XmlProcessing;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;

namespace Brareza.NS.WebHandlers
{
    using NS.AgentManagement;
    using NS.Agents.IM;
    using NS.LogForwarding;
	using NS.Utilities;

	/// <summary>
	/// Per-request state shared by every pipeline stage: decoded headers, error code and exception,
	/// and the response payload. ProcessRequest disposes it when the request ends.
	/// </summary>
	internal abstract class BrarezaHttpHandlerDataBase : IDisposable
	{
		public int RequestLength;
		public bool IsEncrypted;
		public byte[] ContentHash;
		public byte[] ContentSignature;
		public bool HashResponse;
		public Guid CertGuid;
		
		private bool _isHeadRequest;
		private int _error;
		private Exception _ex;
		private string _message;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public virtual void Initialize(HttpContext context)
		{
			_isHeadRequest = NsResponseOps.IsHeadRequest(context);
			
			// Convert.FromBase64String throws FormatException on a malformed header. Because
			// Initialize runs inside ProcessRequest's try, that lands in the general catch and
			// yields NFYSVR_E_UNEXPECTED if no code is derived.
			string header = context.Request.Headers[NsResponseOps.HashKey];
			this.ContentHash = string.IsNullOrEmpty(header) ? null : Convert.FromBase64String(header);
			
			header = context.Request.Headers["Content-Signature"];
			this.ContentSignature = string.IsNullOrEmpty(header) ? null : Convert.FromBase64String(header);
		}

		public bool IsHeadRequest
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return _isHeadRequest; }
		}

		public int ErrorCode
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return _error; }
			set { _error = value; }
		}

		public Exception Exception
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return _ex; }
			set
			{
				// Storing an exception also recomputes the error code and replaces any code set
				// earlier. The message comes from the extracted inner exception when there is one,
				// otherwise from the exception itself, and is null when clearing.
				_error = NsResponseOps.ExtractAlvovioErrorCode(_ex = value, out Exception actual);
				_message = value == null ? null : (actual ?? value).Message;
			}
		}

		public string ExceptionMessage
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return _message; }
		}

		public virtual string Text
		{
			set
			{
				// Null clears the payload. Any other text becomes UTF-8 bytes and marks the
				// payload as text.
				this.Data = value != null ? Encoding.UTF8.GetBytes(value) : null;
				this.IsBinary = false;
			}
		}

		public virtual byte[] Data { get; set; }

		public virtual bool IsBinary { get; set; }

		public void SetResult(byte[] bytes, string text, bool hashResponse = false)
		{
			// Bytes win over text. For example, SetResult(null, "ok") stores 2 bytes with IsBinary
			// false, and SetResult(b, "ok") stores b with IsBinary true. Passing both as null
			// clears Data.
			this.Data = bytes ?? (text != null ? Encoding.UTF8.GetBytes(text) : null);
			this.IsBinary = bytes != null;
			this.HashResponse = hashResponse;
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// No-op here; derived data types override it to release their own resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
	/// <summary>
	/// Handler base generic over its data type; a fresh T is built with new() for each request, so
	/// reusing the handler shares no request state.
	/// </summary>
	internal abstract class BrarezaHttpHandlerBase<T> : IHttpHandler, IDisposable
		where T : BrarezaHttpHandlerDataBase, new()
	{
		protected readonly string LogCategory;

		protected readonly EHttpHandleOptions GetPostOptions;
		protected readonly EHttpHandleOptions HeadOptions;

		public BrarezaHttpHandlerBase(string category, EHttpHandleOptions heads, EHttpHandleOptions gets)
		{
			// HEAD options apply to HEAD requests and the other set to GET and POST; both sets go
			// to NsResponseOps.HandleRequestOptions.
			this.LogCategory = category;
			this.HeadOptions = heads;
			this.GetPostOptions = gets;
		}

		public virtual int RequestServiceMode
		{
			// Chooses the processing path: 1 runs under service impersonation, 2 hands off to the
			// global thread pool, and any other value, including this default 0, runs inline.
			get { return 0; }
		}

		public virtual bool IsReusable
		{
			get { return true; }
		}

		public virtual void ProcessRequest(HttpContext context)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "ProcessRequest"))
			using (T data = new T())
			{
				try
				{
					using (CodeProfiler.StartProfiling(cp, LogCategory, "PreProcessRequest"))
					{
						data.Initialize(context);
						using (CodeProfiler.StartProfilingNamedSubOperation(cp, LogCategory, "HandleRequestOptions", true))
						{
							// Returning here, or below, still runs the finally block, so
							// HandleResponse answers even when option handling or parsing stops
							// the pipeline.
							if (!HandleRequestOptions(context, data))
								return;
						}
						// HEAD requests stop after option handling; they are never parsed or
						// processed, but still get a response from the finally block.
						if (data.IsHeadRequest) return;

						using (CodeProfiler.StartProfilingNamedSubOperation(cp, LogCategory, "ParseRequestValues", true))
						{
							if (!ParseRequestValues(context, data))
								return;
						}
					}

					using (CodeProfiler.StartProfiling(cp, LogCategory, "DoProcessRequest"))
					{
						int mode;
						switch (this.RequestServiceMode)
						{
							case 1:
								mode = this.RequestServiceMode;
								using (Impersonate.ImpersonateAsSvc())
									ProcessRequest(context, data, mode);
								break;
							case 2:
								mode = this.RequestServiceMode;
								GlobalThreadPool.Instance.Invoke((Action<HttpContext, T, int>) ProcessRequest, context, data, mode);
								break;
							default:
								ProcessRequest(context, data, this.RequestServiceMode);
								break;
						}
					}
				}
				catch (COMException ex)
				{
					data.Exception = ex;
				}
				catch (SocketException ex)
				{
					// The Exception setter has just derived a code; it is overridden here so
					// socket failures always report NFYSVR_E_BUSY.
					data.Exception = ex;
					data.ErrorCode = ErrorCode.NFYSVR_E_BUSY;
				}
				catch (Exception ex)
				{
					data.Exception = ex;
					// Falls back to NFYSVR_E_UNEXPECTED only when no code could be derived from
					// the exception.
					if (data.ErrorCode == 0)
						data.ErrorCode = ErrorCode.NFYSVR_E_UNEXPECTED;
				}
				finally
				{
					try
					{
						using (CodeProfiler.StartProfiling(cp, LogCategory, "PostProcessRequest"))
						{
							HandleResponse(context, data);
						}
					}
					finally
					{
						// The nested finally guarantees profiling and CompleteRequest run even if
						// sending the response throws.
						if (cp != null)
						{
							ProfileResponse(cp, context, data);
						}
						HandleCompletion(context, data);
					}
				}
			}
		}

		protected virtual void HandleCompletion(HttpContext context, T data)
		{
			// Without performance counters this only completes the request.
			HandleCompletion(context, data, null);
		}

		protected virtual void HandleCompletion(HttpContext context, T data, BrarezaHttpHandlerPerfcounts<T> perf)
		{
			try
			{
				// Counters are reported only when supplied and enabled. CompleteRequest sits in
				// finally so a failing report cannot leave the request open.
				if (perf != null && PerfMonCounters.Enabled)
					perf.Report(data);
			}
			finally
			{
				context.ApplicationInstance.CompleteRequest();
			}
		}

		protected abstract void HandleRequest(HttpContext context, T data, int mode);

		protected virtual void ProcessRequest(HttpContext context, T data, int mode)
		{
			// Validation runs inside the security context, and only HandleRequest runs inside the
			// limited area. A null from either Enter method is accepted by using.
			using (EnterSecureArea(context, data))
			{
				using (CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "ValidateRequestValues", true))
				{
					if (!ValidateRequestValues(context, data))
						return;
				}

				using (EnterLimitedArea(context, data))
				{
					using (CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "HandleRequest", true))
					{
						HandleRequest(context, data, mode);
					}
				}
			}
		}

		protected virtual IDisposable EnterLimitedArea(HttpContext context, T data)
		{
			return null;
		}

		protected virtual IDisposable EnterSecureArea(HttpContext context, T data)
		{
			// Uses the current Windows identity, which under mode 1 is the impersonated service
			// identity.
			return SecurityContextManager.Secure(ESecurityContextMode.SecurityContext, WindowsIdentity.GetCurrent());
		}

		protected virtual bool ValidateRequestValues(HttpContext context, T data)
		{
			// Fills data.CertGuid from the caller's certificate. Failure throws rather than
			// returning false, so it flows to ProcessRequest's catch handlers and is answered from
			// the finally block.
			if (!AgentCertificateDistributer.ValidateCertificateForWorkerCall(context.Request, out data.CertGuid))
				throw new NSComException("Client certificate is not valid.", ErrorCode.NFYSVR_E_CEMPACKAGE_CALLERCHECK_FAILURE);
			return true;
		}

		protected virtual bool ParseRequestValues(HttpContext context, T data)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string UserHostAddress(HttpContext ctx)
		{
			// Null-tolerant so logging code can call it without a context.
			return ctx == null ? null : ctx.Request.UserHostAddress;
		}

		protected virtual bool HandleRequestOptions(HttpContext context, T data)
		{
			return NsResponseOps.HandleRequestOptions(context, HeadOptions, GetPostOptions);
		}

		protected virtual void ProfileResponse(CodeProfiler cp, HttpContext context, T data)
		{
			// Records request and response sizes, flags, and any nonzero error code in hex; for
			// example, an error of -1 is attached as "FFFFFFFF".
			if (cp != null)
			{
				CodeProfiler.AttachPositive(cp, "requestLength", data.RequestLength);
				CodeProfiler.AttachTrue(cp, "hashResponse", data.HashResponse);
				CodeProfiler.AttachCount(cp, "responseLength", data.Data);
				CodeProfiler.AttachTrue(cp, "isBinary", data.IsBinary);
				if (data.ErrorCode != 0)
					CodeProfiler.Attach(cp, "error", data.ErrorCode.ToString("X"));
			}
		}

		protected virtual bool HandleException(HttpContext ctx, T data, int errorCode)
		{
			// The default writes the error response itself and returns true, so the fallback in
			// the two-argument overload runs only when a subclass returns false here.
			NsResponseOps.PerformAlvovioResponse(ctx, data.Exception, errorCode);
			return true;
		}

		protected virtual bool HandleException(HttpContext ctx, T data)
		{
			// No exception means the normal response path in HandleResponse is taken.
			if (data.Exception == null)
				return false;

			if (HandleException(ctx, data, data.ErrorCode))
				return true;

			if (ClientPolicyActivitySettings.Ultra)
				EventLog.ReportException(EventLog.SEVERITY_ERROR,
					"Failed to process http request from: " + UserHostAddress(ctx),
					LogCategory, data.Exception);
			// Replaces the payload with an error XML body, or none for HEAD. Returning false lets
			// HandleResponse send it with the stored error code.
			data.Text = !NsResponseOps.IsHeadRequest(ctx)
				? NsResponseOps.BuildAlvovioResponseErrorXml(data.ExceptionMessage ?? "Unexpected exception", data.ErrorCode)
				: null;
			return false;
		}

		protected virtual void HandleResponse(HttpContext context, T data)
		{
			if (data.Exception != null && HandleException(context, data))
				return;

			NsResponseOps.SendAlvovioResponse(
				context, data.ErrorCode, data.Data, data.IsBinary, data.HashResponse);
		}

		protected virtual bool ValidateRequestLength(HttpContext context, T data, bool final = false)
		{
			// Default accepts any length. The final flag marks the check made just before the body
			// is read.
			return true;
		}

		protected bool ValidateRequestLength(HttpContext context, T data, int length, bool final = false)
		{
			// RequestLength is stored before the virtual check, so it holds the reported length
			// even when the check rejects it.
			data.RequestLength = length;
			return ValidateRequestLength(context, data, final);
		}

		protected virtual Stream ReadRequestStream(HttpContext context, T data)
		{
			byte[] bytes = ReadRequestBytes(context, data);
			// The stream wraps the bytes read-only; no body gives a null stream.
			return bytes == null ? null : new MemoryStream(bytes, false);
		}

		protected virtual string DecryptRequestText(HttpContext context, T data)
		{
			using (CodeProfiler.StartProfiling(LogCategory, "DecryptRequestText"))
			{
				byte[] bytes = ReadRequestBytes(context, data);
				// Plain bodies are decoded directly as UTF-8; encrypted ones are decrypted with
				// the NS key first.
				if (!data.IsEncrypted)
					return Encoding.UTF8.GetString(bytes);

				using (Stream stream = AsymmetricKeyEncryption.DecryptToStreamWithNSKey(bytes))
				using (StreamReader reader = new StreamReader(SeekStart(stream), Encoding.UTF8))
					return reader.ReadToEnd();
			}
		}

		private static Stream SeekStart(Stream stream)
		{
			// Rewinds so the reader starts at the first decrypted byte; tolerates null.
			if (stream != null)
				stream.Seek(0L, SeekOrigin.Begin);
			return stream;
		}

		protected virtual byte[] ReadRequestBytes(HttpContext context, T data)
		{
			using (CodeProfiler.StartProfilingNamedSubOperation(
				LogCategory, "ReadRequestBytes", true))
			{
				// The result of this check is not examined here, so an override that must stop the
				// read has to throw. The stream length is cast from long to int.
				ValidateRequestLength(context, data,
					(int) context.Request.InputStream.Length, true);

				// Reads exactly the recorded length, so the length check above must run first.
				byte[] bytes = context.Request.BinaryRead(data.RequestLength);
				// A body without a hash header is accepted only when it is not encrypted.
				if (data.ContentHash == null)
				{
					if (data.IsEncrypted)
						throw new NSComException("Hash not specified", ErrorCode.NFYSVR_E_INPUTSTREAM_BAD_HASH);
					return bytes;
				}

				using (CodeProfiler.StartProfilingNamedSubOperation(
					LogCategory, "ValidateRequestHash", true))
				using (SHA256 sha = SymSHA256.Get())
				{
					// The hash covers the raw bytes as received, before any decryption, and must
					// equal the header value byte for byte.
					byte[] hash = sha.ComputeHash(bytes);
					if (!hash.SequenceEqual(data.ContentHash))
						throw new NSComException("Invalid hash", ErrorCode.NFYSVR_E_INPUTSTREAM_BAD_HASH);
				}
				return bytes;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			// Nothing needs finalizing once disposed, so the finalizer is suppressed.
			GC.SuppressFinalize(this);
		}
	}
}
