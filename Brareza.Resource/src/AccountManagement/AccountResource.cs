using System;

namespace Brareza.Resource.AccountManagement
{
	/// <summary>
	/// A user account as a resource.
	/// </summary>
	[Serializable]
	public class AccountResource : TrusteeResource
	{
	}
}
