using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;

namespace Brareza.Tests
{
    internal static class TestWebContext
    {
        /// <summary>
        /// Makes a request to the url with the query, by the signed-in "tester" with an in-process session, the
        /// current HttpContext of an application at "/" in the test folder; answers what the response writes.
        /// </summary>
        public static StringWriter Start(string url, string query)
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new HttpRequest("", url, query), new HttpResponse(output));
            context.User = new GenericPrincipal(new GenericIdentity("tester"), new string[0]);
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            return output;
        }
    }
}
