/*
 * Shared helpers that read GUIDs from the current request's query string and build links to an
 * item's generic page. The page GUID comes from ItemGuid or, failing that, from Guid, and the root
 * node GUID comes from RootNode. Missing or malformed values raise BrireRenException, while
 * TryParseGuid reports failure by returning false instead of throwing. GenerateGenericItemUrl can
 * also carry the request's ConsoleGuid onto the link, and for two particular console GUIDs it adds
 * ResourceGuid as well.
 */
using System;
using System.Text;
using System.Web;
using System.Xml.XPath;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
    internal static class ProviderHelpers
    {
        /// <summary>
        /// Gets the guid query string parameter from the given page.
        /// </summary>
        /// <returns></returns>
        public static Guid GetGuidFromPage(System.Web.UI.Page page)
        {
            return GetGuidFromPage(page.Request);
        }
        /// <summary>
        /// Gets the guid query string parameter from the current page.
        /// </summary>
        /// <returns></returns>
        public static Guid GetGuidFromPage()
        {
            // Outside a request HttpContext.Current is null, and dereferencing it throws before
            // the request null check is reached.
            return GetGuidFromPage(HttpContext.Current.Request);
        }

        private static Guid GetGuidFromPage(HttpRequest request)
        {
            if (request == null)
                throw new BrireRenException("Request object was null.");

            Guid g = Guid.Empty;
            string text = null;

            text = request.QueryString["ItemGuid"];
            // A malformed ItemGuid is only logged; the lookup then falls through to the Guid
            // parameter instead of failing.
            if (!String.IsNullOrEmpty(text))
                try
                {
                    g = new Guid(text);
                    return g;
                }
                catch
                {
                    EventLog.ReportInfo(String.Format("The guid '{0}' associated with this page is in an invalid format", text));
                    g = Guid.Empty;
                }

            // Every path that reaches here has g empty, so the Guid parameter is read next; e.g.
            // ItemGuid=bad with a valid Guid value returns the Guid value.
            if (g == Guid.Empty)
                text = request.QueryString["Guid"];
        
            // Unlike a bad ItemGuid, a missing or malformed Guid value is fatal.
            if (String.IsNullOrEmpty(text))
                throw new BrireRenException("There is no guid associated with this page.");

            try
            {
                g = new Guid(text);
            }
            catch
            {
                throw new BrireRenException("The guid associated with this page is in an invalid format: " + text);
            }
            return g;
        }

        private static Guid GetRootNodeGuidFromPage(HttpRequest request)
        {
            if (request == null)
                throw new BrireRenException("Request object was null.");

            string text = null;

            text = request.QueryString["RootNode"];

            if (String.IsNullOrEmpty(text))
                throw new BrireRenException("There is no root node guid associated with this page.");

            try
            {
                return new Guid(text);
            }
            catch
            {
                throw new BrireRenException("The root node guid associated with this page is in an invalid format: " + text);
            }
        }

        public static Guid GetRootNodeGuidFromPage()
        {
            return GetRootNodeGuidFromPage(HttpContext.Current.Request);
        }
        
        /// <summary>
        /// Any parse failure, including null text, becomes false with Guid.Empty in result.
        /// </summary>
        public static bool TryParseGuid(string text, out Guid result)
        {
            try
            {
                result = new Guid(text);
                return true;
            }
            catch
            {
                result = Guid.Empty;
                return false;
            }
        }

        /// <summary>
        /// Generates a valid url to a generic item page for the specific item.
        /// </summary>
        /// <param name="itemGuid"></param>
        /// <returns></returns>
        public static string GenerateGenericItemUrl(Guid itemGuid)
        {
            return GenerateGenericItemUrl(itemGuid, true);
        }
        
        /// <summary>
        /// Generates a valid url to a generic item page for the specific item.
        /// </summary>
        /// <param name="itemGuid"></param>
        /// <returns></returns>
        public static string GenerateGenericItemUrl(Guid itemGuid, bool processHttpContext)
        {
            // The link always identifies the item through its ItemGuid query parameter.
            StringBuilder sb = new StringBuilder(string.Format("/Brareza/Console/ItemPage.aspx?ItemGuid={0}", itemGuid.ToString()));

            // When processHttpContext is false, or when there is no current request, the link
            // carries only the item.
            if (processHttpContext)
            {
                HttpContext httpContext = HttpContext.Current;

                if (httpContext != null && httpContext.Request != null)
                {
                    string queryConsoleGuid = httpContext.Request["ConsoleGuid"];
                    Guid temp;

                    // ConsoleGuid is copied only when it parses, and it is written in the Guid's
                    // standard string form rather than as received.
                    if (!string.IsNullOrEmpty(queryConsoleGuid) && TryParseGuid(queryConsoleGuid, out temp))
                    {
                        sb.AppendFormat("&{0}={1}", "ConsoleGuid", temp.ToString());

                        // Only for these two console GUIDs is a valid ResourceGuid from the
                        // request also appended; temp is reused to hold it.
                        if (temp == new Guid("7F8EF984-A0B3-4b57-838D-FA279964084A") ||
                            temp == new Guid("FC32A7AD-EB80-409c-81C6-587BA3EC8012"))
                        {
                            string queryResourceGuid = httpContext.Request["ResourceGuid"];

                            if (!string.IsNullOrEmpty(queryResourceGuid) && TryParseGuid(queryResourceGuid, out temp))
                            {
                                sb.AppendFormat("&{0}={1}", "ResourceGuid", temp.ToString());
                            }
                        }

                    }
                }
            }

            return sb.ToString();
        }
    }
}
