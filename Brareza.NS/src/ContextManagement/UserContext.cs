using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using Brareza.NS.Security;

namespace Brareza.NS.ContextManagement
{
	// The user a request runs for (the thread's principal, else the process account) and the privileges granted to it.
	public sealed class UserContext
	{
		private ICollection<Guid> _effectivePrivileges;

		private UserContext(string userName)
		{
			UserName = userName;
		}

		public string UserName { get; private set; }

		public ICollection<Guid> EffectivePrivileges
		{
			get
			{
				if (_effectivePrivileges == null)
					_effectivePrivileges = new List<Guid>(SecurityPrivilegeManager.GetTrusteePrivileges(new Trustee(UserName)));
				return _effectivePrivileges;
			}
		}

		public static UserContext GetContext()
		{
			IPrincipal principal = Thread.CurrentPrincipal;
			string name = principal != null && principal.Identity.IsAuthenticated ? principal.Identity.Name : WindowsIdentity.GetCurrent().Name;
			return new UserContext(name);
		}
	}
}
