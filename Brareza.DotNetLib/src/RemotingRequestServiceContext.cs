/*
 * Tracks, for each thread, which service call and resource are being handled, so that logging can
 * describe the current request. Creating a CurrentContext pushes it as the thread's current
 * context, and disposing it restores the context it replaced. Contexts therefore form a stack that
 * must be disposed in reverse order on the thread that created them, as nested using blocks do.
 * CurrentText falls back to the HTTP client's address when no context is active.
 */
using System;
using System.Collections;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Web;

namespace Brareza.DotNetLib
{
	static class RemotingRequestServiceContext
	{
		/// <summary>
		/// ThreadStatic gives every thread its own top of the stack, starting as null.
		/// </summary>
		[ThreadStatic]
		private static CurrentContext _context;

		public static CurrentContext Current
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return _context; }
		}

		public static string CurrentText
		{
			get
			{
				CurrentContext context = Current;
				if (context != null)
					return context.ToString();

				HttpContext httpContext = HttpContext.Current;
				if (httpContext != null && httpContext.Request != null)
					return httpContext.Request.UserHostAddress;

				return null;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static CurrentContext GetContext(string service, Hashtable parameters)
		{
			return new CurrentContext(service, parameters);
		}

		internal sealed class CurrentContext : IDisposable
		{
			public readonly string Service;
			public readonly Guid? ResourceGuid;
			private CurrentContext _prev;

			public CurrentContext(string service, Hashtable parameters)
			{
				Service = service;

				ResourceGuid = parameters == null ? null : Obj2Guid(parameters["resourceGuid"]);

				_prev = _context;
				_context = this;
			}

			private static Guid? Obj2Guid(object o)
			{
				if (o == null)
					return null;
				if (o is Guid)
					return (Guid)o;

				Guid g;
				string s = o.ToString();
				// Objects that are not a Guid are parsed from their ToString text; anything that
				// does not parse gives null rather than an exception.
				return !Guid.TryParse(s, out g) ? (Guid?)null : g;
			}

			void IDisposable.Dispose()
			{
				_context = _prev;
				_prev = null;
			}

			public override string ToString()
			{
				return "resource=" + (ResourceGuid == null ? "(n/a)" : ResourceGuid.Value.ToString()) + ", service=" + Service;
			}
		}
	}
}
