using System;

namespace Brareza.NS.Security.DataAccessLayer
{
	// A row of the procedure of the same name; no caller reads its columns.
	[Serializable]
	public class AccountLDAPDetailsRow
	{
	}
}
