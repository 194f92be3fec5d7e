using System;
using Brareza.NS.Security;
using Brareza.NS.Utilities;

namespace Brareza.NS.Discovery
{
	// A domain to search, with the account to bind with. Without an account of its own the
	// application identity is used.
	public class DomainToDiscoverInfo
	{
		readonly string _userName;
		readonly string _password;

		public DomainToDiscoverInfo(string domainName, bool isDomain, string userName, string password)
		{
			DomainName = domainName ?? string.Empty;
			IsDomain = isDomain;
			_userName = userName;
			_password = password;
		}

		public static DomainToDiscoverInfo Create(string domainName)
		{
			return new DomainToDiscoverInfo(domainName, true, null, null);
		}

		public string DomainName { get; private set; }

		public bool IsDomain { get; private set; }

		// Returns the account name (domain\user for the application identity) and its password.
		public string FetchServiceCerdentials(out string password)
		{
			if (!string.IsNullOrEmpty(_userName))
			{
				password = _password ?? string.Empty;
				return _userName;
			}

			var sDomain = string.Empty;
			var sUserName = string.Empty;
			password = string.Empty;
			AppIdentity.GetApplicationId(ref sUserName, ref password, ref sDomain);

			return string.IsNullOrEmpty(sDomain) ? sUserName : sDomain + '\\' + sUserName;
		}
	}
}
