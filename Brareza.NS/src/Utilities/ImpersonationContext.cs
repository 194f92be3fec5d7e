using System;
using System.Security.Principal;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// An impersonation that ends when disposed; it also closes the identity it made.
	/// </summary>
	public sealed class ImpersonationContext : IDisposable
	{
		private WindowsImpersonationContext _context;
		private WindowsIdentity _identity;

		internal ImpersonationContext( WindowsImpersonationContext context, WindowsIdentity identity )
		{
			_context = context;
			_identity = identity;
		}

		public void Dispose()
		{
			if ( _context != null )
			{
				_context.Undo();
				_context.Dispose();
				_context = null;
			}
			if ( _identity != null )
			{
				_identity.Dispose();
				_identity = null;
			}
		}
	}
}
