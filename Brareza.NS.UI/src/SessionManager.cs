using System;
using System.Web;
using System.Web.Security;
using Brareza.NS.Security;

namespace Brareza.NS.UI
{
	/// <summary>
	/// Ends a Forms login session: the ".SMP" session cookie and the Forms ticket go, and the user is sent to the login page.
	/// </summary>
	public static class SessionManager
	{
		public const string SessionCookieName = ".SMP";

		public static void Logoff( HttpResponse response )
		{
			SecurityContextManager.FreeContextData();
			FormsAuthentication.SignOut();
			HttpCookie cookie = new HttpCookie( SessionCookieName, string.Empty );
			cookie.Expires = DateTime.Now.AddDays( -1 );
			response.Cookies.Add( cookie );
			response.Redirect( FormsAuthentication.LoginUrl );
		}
	}
}
