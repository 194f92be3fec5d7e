/*
 * HTTP handler that serves the shortcut icon for the item named by the ItemGuid query value. The
 * context overload returns nothing for HEAD requests and passes all other requests to the static
 * overload. The static overload profiles the call and asks GetIconHandler.GetShortcutIcon to write
 * the icon. If that fails, it transfers to a default link image. Exceptions other than
 * ThreadAbortException are logged and not propagated.
 */
using System;
using System.Web;
using System.Runtime.InteropServices;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.UI.WebHandlers
{
    [Guid( "2758E9D6-E717-4033-BEE5-A3B024614480" )]
    public class GetShortcutIconHandler : IHttpHandler
    {
        #region IHttpHandler Members

        /// <summary>
        /// True lets ASP.NET reuse one instance across requests; the handler keeps no instance
        /// fields.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest( HttpContext context )
        {
            HttpRequest req = context.Request;

            try
            {
                if ( req.RequestType == "HEAD" )
                {
                    return;
                }

                ProcessRequest( req, context.Response, context.Server );
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown so that the thread abort raised by Server.Transfer or Response.End is
                // not logged as a failure.
                throw;
            }
            catch ( Exception e )
            {
                EventLog.ReportException( "GetShortcutIcon web handler failed.", e );
            }
        }

        #endregion

        #region ProcessRequest
        internal static void ProcessRequest( HttpRequest req, HttpResponse resp, HttpServerUtility server )
        {
            using ( CodeProfiler profiler = CodeProfiler.StartProfiling( "ItemServices", "GetShortcutIcon" ) )
            {
                try
                {
                    System.Guid itemGuid = GuidOps.Str2Guid( req.QueryString[ "ItemGuid" ] );

                    // Guarded so that a null profiler is skipped.
                    if ( profiler != null )
                    {
                        CodeProfiler.AttachItemGuid( profiler, itemGuid );
                    }

                    // An empty Guid skips the lookup and falls through to the default image.
                    if ( System.Guid.Empty != itemGuid )
                    {
                        // Returns only when the icon was written; a false result, an empty Guid or
                        // a caught exception all reach the Transfer below.
                        if ( GetIconHandler.GetShortcutIcon( req, resp, server ) )
                        {
                            return;
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch ( Exception e )
                {
                    EventLog.ReportException( "GetShortcutIcon web handler failed.", e );
                }
                // Server.Transfer ends the request by throwing ThreadAbortException, which the
                // outer ProcessRequest rethrows.
                server.Transfer( "/Brareza/Console/images/icnLink.gif" );
            }
        }

        #endregion ProcessRequest
	}
}
