/*
 * Helpers for ASP.NET request handling that turn failures into numeric error codes, write the busy
 * or paused code into a response header and log the failure through throttled log actions.
 * ExtractSmaErrorCode walks an exception's inner chain for a FaultException<OperationFaultDetails>
 * or COMException and yields an error code, the fault code and its log level. HandleSmaException
 * passes that code to SetSmaError and Loggers.ResolveLogger, then executes the chosen action with
 * a LoggingInstanceContext carrying the request, fault code and level. The log actions share one
 * message format and differ in default text, severity function and throttle interval. The other
 * methods read the page name, agent version header and request size, prepare uncacheable XML
 * responses, and short-circuit HEAD or paused requests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Web;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.Constructs
{
	internal static class NsResponseOps
	{
		/// <summary>
		/// Request header read by AgentVersion.
		/// </summary>
		public static readonly string AgentVersionKey = "X-SMA-Version";
		/// <summary>
		/// Response header written by SetSmaError.
		/// </summary>
		public static readonly string NsErrorKey = "X-SMP-NSError";

		/// <summary>
		/// Fault codes missing from this map, such as FailedAgentNeedsToRegister, come out of
		/// ExtractSmaErrorCode as NFYSVR_E_UNEXPECTED.
		/// </summary>
		private static readonly IDictionary<OperationFaultCode, int> Fault2SmaErrorCode =
			new Dictionary<OperationFaultCode, int>(7)
			{
				//must match the mapping to old NFYSVR_ enumeration
				{OperationFaultCode.FailedLowMemory, NFYSVR_E_BUSY},
				{OperationFaultCode.FailedActivitiesPaused, NFYSVR_E_PAUSED},
				{OperationFaultCode.FailedTsMaxComputersLimit, NFYSVR_E_BUSY},
				{OperationFaultCode.FailedWebNotReady, NFYSVR_E_NOT_READY},
				{OperationFaultCode.FailedServerIsUnreachable, NFYSVR_E_NOT_READY},
				{OperationFaultCode.FailedAgentRegistrationInProgress, NFYSVR_E_NOT_READY},
				{OperationFaultCode.FailedAccessDenied, NFYSVR_E_ACCESS_DENIED},
				{OperationFaultCode.FailedNotAllowedEndpoint, NFYSVR_E_ACCESS_DENIED},
				{OperationFaultCode.FailedNotAllowedServer, NFYSVR_E_ACCESS_DENIED},
				{OperationFaultCode.FailedInvalidEvent, NFYSVR_E_INVALIDARG},
				{OperationFaultCode.FailedInvalidStatus, NFYSVR_E_INVALIDARG},
				{OperationFaultCode.FailedWebGeneralFailure, NFYSVR_E_UNEXPECTED},
				{OperationFaultCode.FailedServerGeneralFailure, NFYSVR_E_UNEXPECTED},
			};

		#region SMA error code

		public const int NFYSVR_E_ACCESS_DENIED = 5;

		public const int NFYSVR_E_BUSY = -2147213300; // 0x8004200CU
		public const int NFYSVR_E_PAUSED = -2147213298; // 0x8004200EU
		public const int NFYSVR_E_UNEXPECTED = -2147418113; // 0x8000FFFFU
		public const int NFYSVR_E_NOT_READY = -2147213299; // 0x8004200DU
		public const int NFYSVR_E_INVALIDARG = -2147217406; // 0x80041002U

		#endregion


		/// <summary>
		/// Returns the outermost FaultException&lt;OperationFaultDetails&gt; in the inner-exception
		/// chain, or null when there is none or e itself is null.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed. Suppression is OK here.")]
		public static FaultException<OperationFaultDetails> GetOperationFault(this Exception e)
		{
			for (var ex = e;
				ex != null;
				ex = ex.InnerException)
			{
				var operationFault = ex as FaultException<OperationFaultDetails>;
				if (operationFault != null)
					return operationFault;
			}
			return default(FaultException<OperationFaultDetails>);
		}


		/// <summary>
		/// Only the busy and paused codes reach the response header; every other code, and zero,
		/// leaves the response untouched. "X4" pads to at least four digits, so these negative
		/// codes print as their full two's-complement hex, such as 8004200C for busy.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static void SetSmaError(this HttpContext ctx, int sma)
		{
			if (sma == 0 || ctx == null) return;

			if (sma == NFYSVR_E_BUSY
				|| sma == NFYSVR_E_PAUSED
			)
			{
				ctx.Response.Headers[NsErrorKey] = sma.ToString("X4");
			}
		}

		/// <summary>
		/// A null context passes a null request on, which yields null.
		/// </summary>
		public static string PageName(this HttpContext ctx, bool withoutExtension = true)
		{
			var req = ctx?.Request;
			return PageName(req, withoutExtension);
		}

		/// <summary>
		/// Drops the query string before taking the last path segment, so "/app/Status.aspx?id=1"
		/// yields "Status", or "Status.aspx" with withoutExtension false; a '?' at index 0 is not
		/// treated as the start of a query.
		/// </summary>
		public static string PageName([JetBrains.Annotations.CanBeNull] this HttpRequest req, bool withoutExtension = true)
		{
			if (req == null)
				return null;

			var url = req.RawUrl;

			var i = url.IndexOf('?');
			if (i > 0)
				url = url.Substring(0, i);

			return withoutExtension
					? Path.GetFileNameWithoutExtension(url)
					: Path.GetFileName(url)
				;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static string AgentVersion(this HttpContext ctx)
		{
			if (ctx == null)
				return null;
			return AgentVersion(ctx.Request);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static string AgentVersion(this HttpRequest req)
		{
			if (req == null)
				return null;
			return req.Headers[AgentVersionKey];
		}

		/// <summary>
		/// Falls back to TotalBytes when ContentLength is zero or negative, and reports 0 if either
		/// property throws.
		/// </summary>
		public static long SafeContentLength(this HttpRequest req)
		{
			if (req == null)
				return 0;

			try
			{
				var cl = req.ContentLength;
				return cl > 0 ? cl : req.TotalBytes;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// idunno about <see cref="OperationFaultLogLevel.NoLog" />, LogHelper.ClientTaskServer might not be configured at this point.
		/// I suppose we can log under Debug and/or Profile only
		/// </summary>
		public static SellarixLog.Severity ToSeverity(this OperationFaultLogLevel level
		                                          , SellarixLog.Severity nolog = SellarixLog.Severity.Profile)
		{
			// NoLog maps to the caller's choice, Profile by default; levels not listed also map to
			// Profile.
			switch (level)
			{
				case OperationFaultLogLevel.Error: return SellarixLog.Severity.Error;
				case OperationFaultLogLevel.Warning: return SellarixLog.Severity.Warning;
				case OperationFaultLogLevel.Informational: return SellarixLog.Severity.Info;
				case OperationFaultLogLevel.Trace: return SellarixLog.Severity.Trace;
				case OperationFaultLogLevel.NoLog: return nolog;
				default: return SellarixLog.Severity.Profile;
			}
		}
		public static void AddRequestDetails(this HttpRequest req, ICachedStringBuilder sb)
		{
			if (req == null || sb == null) return;

			sb.Append("Request: source=");
			sb.Append(req.UserHostAddress);
			sb.Append(", version=");
			var cver = AgentVersion(req);
			sb.Append(string.IsNullOrEmpty(cver) ? "<legacy>" : cver);
			sb.Append(", size=");
			sb.Append(SafeContentLength(req).ToString("N00"));
			sb.Append(", page=");
			sb.Append(PageName(req, false));
		}

		/// <summary>
		/// Null-safe: a missing context or request counts as not HEAD.
		/// </summary>
		public static bool IsHeadRequest<T>(
			[JetBrains.Annotations.CanBeNull] this InstanceContext<T, HttpContext> ic)
		{
			var ctx = ic?.Context;
			var req = ctx?.Request;
			return req != null && req.HttpMethod == "HEAD";
		}

		public static void SetupUncacheableXmlResponse(this HttpContext context)
		{
			var response = context.Response;
			response.Buffer = true; // no chunked transfer encoding, no partial responses
			response.ContentType = "text/xml";
			response.ContentEncoding = Encoding.UTF8;
			response.Cache.SetNoServerCaching();
			response.CacheControl = "no-cache";
			response.AddHeader("pragma", "no-cache");
			response.Expires = -1;
		}


		/// <summary>
		/// This method is called on the very topmost call level
		/// </summary>
		/// <returns>true means the pending activities are paused and the request will fail</returns>
		public static bool HandlePausedActivities([JetBrains.Annotations.CanBeNull] this HttpContext ctx, object instance
		                                          , bool paused)
		{
			// Nothing happens unless paused, so callers can pass their pause flag unconditionally.
			if (!paused)
				return false;

			// The null exception passed to ServerBusyPaused makes it use its own "server is busy
			// or paused" text.
			using (var ic = new LoggingInstanceContext<object, HttpContext>(instance, ctx))
			{
				SetSmaError(ctx, NFYSVR_E_PAUSED);
				Loggers.ServerBusyPaused.Execute(ic, null, NFYSVR_E_PAUSED);
				return true;
			}
		}

		/// <summary>
		/// Returns true when the caller should stop: no context, paused (which also writes the
		/// header and the log), or a HEAD request.
		/// </summary>
		public static bool HandleHeadResponse([JetBrains.Annotations.CanBeNull] this HttpContext ctx, object instance
		                                      , bool paused = false)
		{
			// HandlePausedActivities always returns true when paused is true, so a paused request
			// ends here whatever its HTTP method.
			if (ctx == null || paused && HandlePausedActivities(ctx, instance, paused: true))
				return true;

			return ctx.Request.HttpMethod == "HEAD";
		}

		/// <summary>
		/// Checks each link of the inner-exception chain from the outside in; the first fault or
		/// COM exception found decides the result.
		/// </summary>
		public static int ExtractSmaErrorCode(this Exception ex, out Exception eex, out OperationFaultLogLevel level
		                                      , out OperationFaultCode code)
		{
			// Defaults used when nothing in the chain is recognized: eex is the original
			// exception, level Trace, code None, result NFYSVR_E_UNEXPECTED.
			eex = ex;
			level = OperationFaultLogLevel.Trace;
			code = OperationFaultCode.None;
			for (var fex = ex;
				fex != null;
				fex = fex.InnerException)
			{
				{
					var fault = fex as FaultException<OperationFaultDetails>;
					if (fault != null) //proper SMA fault
					{
						eex = fault;
						level = fault.Detail.LogLevel;
						code = fault.Detail.Code;

						int fec;
						// Example: a wrapped fault with FailedActivitiesPaused returns
						// NFYSVR_E_PAUSED with the fault's own level; an unmapped code returns
						// NFYSVR_E_UNEXPECTED but still reports that code and level.
						if (!Fault2SmaErrorCode.TryGetValue(fault.Detail.Code, out fec))
							return NFYSVR_E_UNEXPECTED;

						return fec;
					}
				}
				{
					var com = fex as System.Runtime.InteropServices.COMException;
					if (com != null) //COM failed
					{
						eex = com;
						// A COM failure reports its HRESULT directly, with level Trace and code
						// None.
						return com.ErrorCode;
					}
				}
				//anything else? <- fall down to NFYSVR_E_UNEXPECTED
			}
			return NFYSVR_E_UNEXPECTED;
		}

		/// <summary>
		/// NoInlining keeps this method as its own frame, so skipping one frame starts the walk at
		/// its caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetCallerCategory()
		{
			//current is [0]
			MethodBase candidate = null;
			try
			{
				var st = new StackTrace(1, false);
				var cst = st.FrameCount;

				for (var i = 0;
					i < cst;
					i++)
				{
					var sf = st.GetFrame(i);
					if (sf == null) break;

					var sm = sf.GetMethod();
					if (sm == null) break;

					// Only the first frame sets candidate; later frames only decide where the loop
					// stops.
					if (i == 0) candidate = sm;

					if (sm.ReflectedType == null
						|| !sm.ReflectedType.Name.StartsWith(nameof(NsResponseOps))
					)
					{
						break;
					}
				}
			}
			catch
			{
			}

			// With no usable frame, including when the stack walk throws, the category falls back
			// to "TaskManagement".
			return candidate != null ? candidate.ToString() : "TaskManagement";
		}

		/// <summary>
		/// Returns false only when ResolveLogger yields no action, which happens just for NoLog
		/// faults at low verbosity; the header is written before that check, so a busy or paused
		/// code reaches the response even when nothing is logged.
		/// </summary>
		public static bool HandleSmaException(this HttpContext ctx, object instance, Exception ex
		                                      , out Exception sex, out OperationFaultCode code)
		{
			OperationFaultLogLevel level;
			var skip = ex.ExtractSmaErrorCode(out sex, out level, out code);

			ctx.SetSmaError(skip);

			var logAction = Loggers.ResolveLogger(skip, code, level);
			if (logAction == null)
				return false;

			using (var ic = new LoggingInstanceContext<object, HttpContext>(instance, ctx, code, level))
			{
				// sex is the exception that decided the code, with the original exception as
				// fallback when it is null.
				logAction.Execute(ic, sex ?? ex, skip);
				return true;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static bool HandleSmaException(this HttpContext ctx, object instance, Exception ex)
		{
			Exception sex;
			OperationFaultCode code;
			return ctx.HandleSmaException(instance, ex, out sex, out code);
		}


		/// <summary>
		/// Context handed to the log actions; the four-argument constructor also carries the fault
		/// code and level that ThrottledFaultSeverity and the message text read.
		/// </summary>
		public class LoggingInstanceContext<T, TK> : InstanceContext<T, TK>
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
			public LoggingInstanceContext([JetBrains.Annotations.CanBeNull] T instance, TK context,
			                              [JetBrains.Annotations.CanBeNull]
			                              Func<LoggingInstanceContext<T, TK>, string> category = null) : base(
				instance, context)
			{
				_category = category;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
			public LoggingInstanceContext([JetBrains.Annotations.CanBeNull] T instance, TK context
			                              , OperationFaultCode code, OperationFaultLogLevel level) : this(instance,
				context)
			{
				FaultCode = code;
				FaultLevel = level;
			}

			private readonly Func<LoggingInstanceContext<T, TK>, string> _category;
			public readonly OperationFaultCode FaultCode;
			public readonly OperationFaultLogLevel FaultLevel;

			public string Category
			{
				[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
				get
				{
					// Category falls back from the given function to the instance's full type
					// name, then to the calling method found by GetCallerCategory.
					return _category != null ? _category(this) : Instance?.GetType().FullName ?? GetCallerCategory();
				}
			}
		}

		/// <summary>
		/// Holds the log actions and the two lookup maps that ResolveLogger chooses from.
		/// </summary>
		private static class Loggers
		{
			private static EThrottleSeverity UnthrottledFaultSeverity(LoggingInstanceContext<object, HttpContext> ic,
			                                                          Exception ex)
			{
				// Passes the severity value through unchanged.
				return (EThrottleSeverity) ic.FaultLevel.ToSeverity(SellarixLog.Severity.Profile);
			}

			private static EThrottleSeverity ThrottledFaultSeverity(LoggingInstanceContext<object, HttpContext> ic,
			                                                        Exception ex)
			{
				// Shifts the same severity 16 bits left, so it lands in the upper half of the
				// EThrottleSeverity value instead of the lower half used by
				// UnthrottledFaultSeverity.
				return (EThrottleSeverity) ((int) ic.FaultLevel.ToSeverity(SellarixLog.Severity.Profile) << 16);
			}

			private static EThrottleSeverity ClientTaskServerThrottledWarningSeverity(
				LoggingInstanceContext<object, HttpContext> ic, Exception ex)
			{
				//throttle in any case but make it more visible if verbosity level is enough
				return LogHelper.ClientTaskServer > 1
					? EThrottleSeverity.Profile | EThrottleSeverity.ThrottledWarning
					: EThrottleSeverity.ThrottledWarning;
			}

			private static EThrottleSeverity AgentNotReadySeverity(LoggingInstanceContext<object, HttpContext> ic,
			                                                       Exception ex)
			{
				// Registration traffic stays at ThrottledProfile unless registration logging
				// verbosity is above 1, when it is also raised to a throttled warning.
				return LogHelper.ClientRegistration > 1
					? EThrottleSeverity.Profile | EThrottleSeverity.ThrottledWarning
					: EThrottleSeverity.ThrottledProfile;
			}


			public static readonly ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>
				ServerBusyPaused =
					new ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>(
						ClientTaskServerThrottledWarningSeverity, TimeSpan.FromSeconds(5)
						, (ic, ex, errorCode, severity) =>
							SellarixLog.Report(severity
								, ic.Category
								, $"Unable to process request from: {ic.Context.Request.UserHostAddress}/{ic.Context.Request.HttpMethod}/{ic.Context.AgentVersion() ?? "<no version>"} ({ex?.Message ?? "server is busy or paused"}{(errorCode != 0 ? ", 0x" + errorCode.ToString("X") : null)}{(ic.FaultCode != OperationFaultCode.None ? ", " + ic.FaultCode : null)})")
					);


			/// <summary>
			/// Same format, with registration-in-progress default text and AgentNotReadySeverity.
			/// </summary>
			public static readonly ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>
				AgentNotReady =
					new ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>(
						AgentNotReadySeverity, TimeSpan.FromSeconds(5)
						, (ic, ex, errorCode, severity) =>
							SellarixLog.Report(severity
								, ic.Category
								, $"Unable to process request from: {ic.Context.Request.UserHostAddress}/{ic.Context.Request.HttpMethod}/{ic.Context.AgentVersion() ?? "<no version>"} ({ex?.Message ?? "the agent registration in progress"}{(errorCode != 0 ? ", 0x" + errorCode.ToString("X") : null)}{(ic.FaultCode != OperationFaultCode.None ? ", " + ic.FaultCode : null)})")
					);

			/// <summary>
			/// Throttled fallback for unexpected errors; its severity comes from the fault's log
			/// level through ThrottledFaultSeverity.
			/// </summary>
			public static readonly ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>
				GenericThrottled =
					new ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>(
						ThrottledFaultSeverity, TimeSpan.FromSeconds(5)
						, (ic, ex, errorCode, severity) =>
							SellarixLog.Report(severity
								, ic.Category
								, $"Unable to process request from: {ic.Context.Request.UserHostAddress}/{ic.Context.Request.HttpMethod}/{ic.Context.AgentVersion() ?? "<no version>"} ({ex?.Message ?? "unknown error"}{(errorCode != 0 ? ", 0x" + errorCode.ToString("X") : null)}{(ic.FaultCode != OperationFaultCode.None ? ", " + ic.FaultCode : null)})")
					);

			/// <summary>
			/// Same shape as GenericThrottled but with its own default text, so the
			/// TsMaxComputersLimit fault gets a separate action.
			/// </summary>
			public static readonly ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>
				TsMaxComputersLimit =
					new ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>(
						ThrottledFaultSeverity, TimeSpan.FromSeconds(5)
						, (ic, ex, errorCode, severity) =>
							SellarixLog.Report(severity
								, ic.Category
								, $"Unable to process request from: {ic.Context.Request.UserHostAddress}/{ic.Context.Request.HttpMethod}/{ic.Context.AgentVersion() ?? "<no version>"} ({ex?.Message ?? "too many agents for TS"}{(errorCode != 0 ? ", 0x" + errorCode.ToString("X") : null)}{(ic.FaultCode != OperationFaultCode.None ? ", " + ic.FaultCode : null)})")
					);

			/// <summary>
			/// TimeSpan.Zero and the unshifted severity set this apart from GenericThrottled; it is
			/// ResolveLogger's last resort.
			/// </summary>
			public static readonly ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>
				GenericUnthrottled =
					new ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>(
						UnthrottledFaultSeverity, TimeSpan.Zero
						, (ic, ex, errorCode, severity) =>
							SellarixLog.Report(severity
								, ic.Category
								, $"Unable to process request from: {ic.Context.Request.UserHostAddress}/{ic.Context.Request.HttpMethod}/{ic.Context.AgentVersion() ?? "<no version>"} ({ex?.Message ?? "unknown error"}{(errorCode != 0 ? ", 0x" + errorCode.ToString("X") : null)}{(ic.FaultCode != OperationFaultCode.None ? ", " + ic.FaultCode : null)})")
					);


			// a map from SMA error code to the throttled logger
			private static readonly Dictionary<int, ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>> SmaCode2Logger =
				new Dictionary<int, ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>>(5)
				{
					{NFYSVR_E_BUSY, ServerBusyPaused},
					{NFYSVR_E_PAUSED, ServerBusyPaused},
					{NFYSVR_E_NOT_READY, AgentNotReady},
					{NFYSVR_E_UNEXPECTED, GenericThrottled},
				};

			// a map from SMA fault code to the throttled logger
			private static readonly Dictionary<OperationFaultCode, ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>> FaultCode2Logger =
				new Dictionary<OperationFaultCode, ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception>>(5)
				{
					{OperationFaultCode.FailedLowMemory, ServerBusyPaused},
					{OperationFaultCode.FailedActivitiesPaused, ServerBusyPaused},
					{OperationFaultCode.FailedNotAllowedEndpoint, GenericThrottled},
					{OperationFaultCode.FailedNotAllowedServer, GenericUnthrottled},
					{OperationFaultCode.FailedAgentNeedsToRegister, GenericThrottled},
					{OperationFaultCode.FailedAgentRegistrationInProgress, AgentNotReady},
					{OperationFaultCode.FailedTsMaxComputersLimit, TsMaxComputersLimit},
				};

			/// <summary>
			/// Example: FailedWebNotReady is not in FaultCode2Logger, but its NFYSVR_E_NOT_READY
			/// code selects AgentNotReady; FailedAccessDenied maps to code 5, which neither map
			/// lists, so it lands on GenericUnthrottled, as does any COM error code.
			/// </summary>
			public static ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception> ResolveLogger(
				int smaCode, OperationFaultCode faultCode, OperationFaultLogLevel level)
			{
				// NoLog still logs when ClientTaskServer verbosity is above 0 and profile logging
				// is on: verbosity 1 or 2 picks GenericThrottled, 3 and up GenericUnthrottled;
				// otherwise the null result makes HandleSmaException return false.
				if (level == OperationFaultLogLevel.NoLog)
				{
					//ok, still need to log the exception as there is no explicit instruction not to
					//	but the logger is process-wide, so, behave softly
					return (LogHelper.ClientTaskServer > 0 && SellarixLog.IsProfile)
							? LogHelper.ClientTaskServer <= 2 ? GenericThrottled : GenericUnthrottled
							: null;
				}

				ThrottledLogAction<LoggingInstanceContext<object, HttpContext>, Exception> action;
				//prefer specific logger for the specific fault
				if (faultCode != OperationFaultCode.None && FaultCode2Logger.TryGetValue(faultCode, out action))
					return action;

				//if, for whatever reason, the fault is not recognized
				//	try to resolve the sma error
				if (smaCode != 0 && SmaCode2Logger.TryGetValue(smaCode, out action))
					return action;

				return GenericUnthrottled;
			}
		}
	}
}
