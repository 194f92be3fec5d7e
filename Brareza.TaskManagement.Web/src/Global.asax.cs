/*
 * The web application class. Before a request is handled, it answers any request whose raw URL
 * contains ExecSqlCommand.aspx, in any letter case, with a 404 and ends it. On each Init it sets
 * an application value, initializes a ClientTaskGlobal and subscribes one static handler to the
 * domain's unload event. That handler logs a profile entry at most once per domain friendly name,
 * using a static set under a lock. Any Init failure is logged and ends Init early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Settings;
using Brareza.NS.UI;
using Brareza.TaskManagement.ClientTask.BaseWeb;

namespace Brareza.TaskManagement.Web
{
	[Guid("50d1ac82-baeb-4f01-993b-476cd0694887")]
	public class Global : BrarezaWebApplication
	{
		public Global()
		{
		}

		protected void Application_BeginRequest(object sender, EventArgs e)
		{
            // If the sender is not an HttpApplication, the request passes through untouched.
            HttpApplication httpApplicaton = sender as HttpApplication;
            HttpRequest request;
            if (httpApplicaton != null )
            {
                request = httpApplicaton.Request;
                if( request != null && request.RawUrl != null && request.RawUrl.IndexOf("ExecSqlCommand.aspx", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Response.StatusCode = 404;
                    Response.StatusDescription = "File not found";

                    // Ending the response here stops the rest of the pipeline, so no page handler
                    // runs for the matched URL.
                    Response.End();
                }
            }
		}
		
		public override void Init()
		{
			base.Init();

            Application["ComponentArtWebUI_AppKey"] = "This edition of ComponentArt Web.UI is licensed for Brareza(R) products only.";

		    try
		    {
		        string basePath = Server.MapPath("/Brareza/TaskManagement/Global.asax");
		        EventLog.ReportVerbose(string.Format("Brareza.TaskManagement.Web.Global.Init(): basePath: {0}", basePath));
		        // Cuts the mapped path at "Global.asax", so "...\TaskManagement\Global.asax"
		        // becomes "...\TaskManagement\"; if the text is not found, Remove throws and the
		        // catch below logs it.
		        basePath = basePath.Remove(basePath.IndexOf("Global.asax", StringComparison.InvariantCulture));
		        _mClientTaskGlobal.Initialize();

		        //Do not add more application domain event handlers if they aren't here already
		        AppDomain.CurrentDomain.DomainUnload -= CurrentDomain_DomainUnload;
		        // Init runs once per application instance; removing before adding keeps one
		        // subscription of this static method rather than one per instance.
		        AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;
		    }
		    catch (Exception exc)
		    {
		        // A failure earlier in the block also skips ClientTaskGlobal initialization and
		        // the unload subscription.
		        EventLog.ReportException("Error while initializing", exc);
		        return;
		    }
		}

		private readonly ClientTaskGlobal _mClientTaskGlobal = new ClientTaskGlobal();

        /// <summary>
        /// Static, so it is shared by all application instances in the process and keyed by domain
        /// friendly name.
        /// </summary>
        private static readonly HashSet<string> UnloadingApplicationDomains = new HashSet<string>();

        private static void CurrentDomain_DomainUnload(object sender, EventArgs e)
        {
            try
            {
                //Ensure that this event handler is only called once per application domain
                string friendlyName = AppDomain.CurrentDomain.FriendlyName;
                // Locking makes the check and the add one step, so a second call for the same
                // domain returns before logging.
                lock (UnloadingApplicationDomains)
                {
                    if (UnloadingApplicationDomains.Contains(friendlyName))
                        return;
                    UnloadingApplicationDomains.Add(friendlyName);
                }

                // Logs only when profiling and high web activity are both enabled.
                if (EventLog.IsProfile && WebActivitySettings.High)
                {
                    EventLog.ReportProfile("Application domain is about to unload: " + friendlyName, "Global.CurrentDomain_DomainUnload");
                }
            }
            catch (Exception)
            {
                //This method should never throw exceptions even if it will probably never throw any
            }
        }
	}
}
