using System;
using System.Security.Principal;
using Brareza.Diagnostics.Support;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Utilities
{
	// The application identity: the account the server acts as, kept in the registry by
	// ConfigurationSupport.SetAppIdentity ("DOMAIN\user" and password).
	public static class AppIdentity
	{
		private static Guid? _accountGuid;

		// The full account name, "DOMAIN\user".
		public static string GetAppIdentity()
		{
			string user, password;
			ConfigurationSupport.GetAppIdentity(out user, out password);
			return user ?? string.Empty;
		}

		public static string Password
		{
			get
			{
				string user, password;
				ConfigurationSupport.GetAppIdentity(out user, out password);
				return password ?? string.Empty;
			}
		}

		// Splits the account into domain and user name; a name without a domain leaves domain empty.
		public static void GetApplicationId(ref string userName, ref string password, ref string domain)
		{
			string account;
			ConfigurationSupport.GetAppIdentity(out account, out password);
			account = account ?? string.Empty;
			password = password ?? string.Empty;
			int slash = account.IndexOf('\\');
			domain = slash < 0 ? string.Empty : account.Substring(0, slash);
			userName = slash < 0 ? account : account.Substring(slash + 1);
		}

		// The trustee Guid of the account, looked up once.
		public static Guid AccountGuid
		{
			get
			{
				if (_accountGuid == null)
				{
					Guid trustee;
					SecurityDataAccessLayer.Instance.spGetTrusteeGuid(GetAppIdentity(), out trustee);
					_accountGuid = trustee;
				}
				return _accountGuid.Value;
			}
		}

		// The resource that stands for the application identity among trustees.
		public static Guid MarkerGuid
		{
			get { return AccountGuid; }
		}

		internal static SecurityIdentifier SID
		{
			get { return (SecurityIdentifier)new NTAccount(GetAppIdentity()).Translate(typeof(SecurityIdentifier)); }
		}
	}
}
