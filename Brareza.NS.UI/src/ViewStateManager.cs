/*
 * Keeps page view state in the ASP.NET cache instead of in the page, writing only a cache key into
 * a hidden field and reading the state back by that key on postback. ServerSideEnabled reads the
 * ServerSideViewState app setting and is false when the setting is absent. Load finds the state
 * only if Save registered the key on an earlier response and the cache entry has not yet expired.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using Brareza.Common;
using Brareza.Diagnostics.Utility;

namespace Brareza.NS.UI
{
    internal static class ViewStateManager
    {
        public static bool ServerSideEnabled
        {
            get { return BoolOps.Obj2Bool( ConfigurationManager.AppSettings[ "ServerSideViewState" ], false ); }
        }

        public static void SavePageStateToPersistenceMedium( Page page, object viewState )
        {
            // The key joins the client address, the current ticks and a random token after a fixed
            // prefix, and Load checks for that prefix.
            var key = "VIEWSTATE_" + page.Request.UserHostAddress + "_" + DateTime.Now.Ticks + "_" + CreateRandomToken();

            // Absolute expiry at the session timeout in minutes, with no sliding expiry; with a
            // 20-minute timeout the entry is dropped 20 minutes after it is saved.
            page.Cache.Add( key, viewState, null, DateTime.Now.AddMinutes( page.Session.Timeout ), TimeSpan.Zero,
                            System.Web.Caching.CacheItemPriority.Normal, null );

            page.ClientScript.RegisterHiddenField( "__VIEWSTATE_KEY", key );
            page.ClientScript.RegisterHiddenField( "__VIEWSTATE", String.Empty );
        }

        public static object LoadPageStateFromPersistenceMedium( Page page )
        {
            string viewStateKey = page.Request.Form["__VIEWSTATE_KEY"];
            // Rejects a missing key or one without the prefix that Save uses, before any cache
            // lookup is made.
            if (viewStateKey == null || viewStateKey.StartsWith("VIEWSTATE_") == false)
            {
                throw new Exception("Invalid viewstate key: " + viewStateKey);
            }

            // Gives null if the entry has expired or been evicted.
            return page.Cache[viewStateKey];
        }

        private static string CreateRandomToken()
        {
            var bytes = new byte[32];
            using ( var rng = new RNGCryptoServiceProvider() )
            {
                rng.GetBytes( bytes );
            }
            // The 32 random bytes become 64 hex characters once the dashes inserted by
            // BitConverter are removed.
            return BitConverter.ToString( bytes ).Replace( "-", String.Empty );
        }
    }
}
