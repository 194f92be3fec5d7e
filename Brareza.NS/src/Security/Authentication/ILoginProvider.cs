/*
 * Declares a disposable login provider whose Login returns a bool, plus account and name
 * properties.
 */
using System;

using Brareza.Resource.AccountManagement;

namespace Brareza.NS.Security.Authentication
{
	public interface ILoginProvider : IDisposable
	{
		bool Login();

		AccountResource LoggedInAccount {get;}
		string Name {get;}
		string Identity {get;}
		string ProviderName {get;}
	}
}
