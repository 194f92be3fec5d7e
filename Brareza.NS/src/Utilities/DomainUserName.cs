namespace Brareza.NS.Utilities
{
	// An account name split at its domain: "DOMAIN\user" or "user@domain" gives the user part; a plain name is the user.
	public class DomainUserName
	{
		public DomainUserName(string accountName)
		{
			string name = accountName ?? string.Empty;
			int slash = name.LastIndexOf('\\');
			if (slash >= 0)
				name = name.Substring(slash + 1);
			int at = name.IndexOf('@');
			User = at >= 0 ? name.Substring(0, at) : name;
		}

		public string User { get; private set; }
	}
}
