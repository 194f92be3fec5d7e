using System;
using System.Security.Principal;

namespace Brareza.NS.Security
{
	// A security context scope on the current thread: sets the context user until disposed, then restores the context before it.
	public sealed class SecurityContext : IDisposable
	{
		private readonly byte[] _previous;
		private bool _disposed;

		private SecurityContext(bool internalQuery)
		{
			_previous = SecurityContextManager.GetRawContextData();
			InternalQuery = internalQuery;
		}

		// True when the scope serves the server's own queries rather than a user's request.
		public bool InternalQuery { get; private set; }

		// Keeps the thread's context user; a thread without one gets the identity it runs as.
		public static SecurityContext GetContext(bool internalQuery)
		{
			SecurityContext context = new SecurityContext(internalQuery);
			if (SecurityContextManager.IsRawContextDataEmpty())
				SecurityContextManager.SetContextData();
			return context;
		}

		public static SecurityContext GetContext(WindowsIdentity identity, bool internalQuery)
		{
			SecurityContext context = new SecurityContext(internalQuery);
			SecurityContextManager.SetContextData(identity);
			return context;
		}

		// The context of the server's account (callers pass AppIdentity.AccountGuid; the guid is not looked up): the identity the server process runs as.
		public static SecurityContext GetContext(Guid accountGuid, bool internalQuery)
		{
			SecurityContext context = new SecurityContext(internalQuery);
			SecurityContextManager.SetContextData();
			return context;
		}

		public static void ExecuteAsAppIdentity(Action action)
		{
			using (GetContext(Guid.Empty, true))
				action();
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			SecurityContextManager.SetRawContextData(_previous);
		}
	}
}
