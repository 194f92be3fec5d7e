/*
 * Hooks the web application's life cycle: each request gets a culture and a security context
 * before its handler runs, and both are freed when the request ends. When code profiling is on, a
 * profiler is started per request at BeginRequest, kept in a synchronized table keyed by the
 * request, and disposed at EndRequest. Unhandled page errors are filtered, logged and kept in
 * application state under PageError, while a cache-timeout error makes the browser reload instead.
 * An app-domain handler logs unhandled exceptions as a last resort, and session and application
 * start and end are written to the log.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using System.Security.Principal;
using System.Security;
using Brareza.NS.Security.Authentication;
using Brareza.NS.Security;
using System.Web.Compilation;
using System.IO;
using System.Resources;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using System.Text;
using System.Globalization;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.DataAccessLayer;
using System.Threading;
using Brareza.Profiling.CodeProfiling;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web.Configuration;
using System.Security.Principal;
using System.Reflection;
using System.Runtime.InteropServices;
namespace Brareza.NS.UI
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	/// 
	[Guid("187a44b1-0170-4426-8ff6-02e166d31d8d")]
	public class BrarezaWebApplication : System.Web.HttpApplication
	{
        /// <summary>
        /// Holds the running profiler of each request between BeginRequest and EndRequest, keyed by
        /// the HttpRequest object; the synchronized wrapper makes each single operation on the
        /// table take a lock.
        /// </summary>
        protected Hashtable m_codeProfilerHt = Hashtable.Synchronized(new Hashtable());

		public BrarezaWebApplication()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{
			// Registers the last-resort logger for exceptions that no request handler catches,
			// including ones raised on background threads.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			// ComponentArt Web UI reads its license key from this application entry.
			Application["ComponentArtWebUI_AppKey"] = "COMPONENTART_APP_KEY_PLACEHOLDER";

			// Store the application start time
			Application["ApplicationStartTime"] = DateTime.UtcNow;
		}

		/// <summary>
		/// Builds the message, logs it to the product log, and for a terminating process also
		/// writes it to the Windows event log; each stage has its own guard so a failure in one
		/// still lets the next run.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// This is a LAST resort exception handler - it is important
			// that nothing within this event causes unmanaged exceptions
			try
			{
				string exceptionMessage = "";
				try
				{
					if(e.IsTerminating)
					{
						exceptionMessage = "The Web process terminated due to an unhandled exception. ";
					}
					else
					{
						exceptionMessage = "An unhandled exception was detected. ";
					}
					// ExceptionObject is an object, so ToString may itself throw; the catch below
					// then keeps the prefix and appends why the text failed.
					exceptionMessage = exceptionMessage + " Details: " + e.ExceptionObject.ToString();
				}
				catch( Exception strExceptionE )
				{
					// String marshalling of the unhandled exception failed.
					// Rare event - ignore actual exception
					exceptionMessage = exceptionMessage +"The exception text could not be rendered. Reason: "+strExceptionE.ToString();
				}

				try
				{
					// We're terminating
					// Log to the BrireRen report but if that fails populate
					// the exception text with more detail.
					try
					{	
						EventLog.ReportError(exceptionMessage);
					}
					catch( Exception eventLogE )
					{
						// Only when terminating is the log failure folded into the message,
						// because only then is the message written again to the Windows event log
						// below.
						if(e.IsTerminating)
						{
							exceptionMessage = string.Format("Failed writing error to the Brareza eventlog. Reason: {0}\r\n\r\nOriginal error:{1}", eventLogE.ToString(), exceptionMessage);
						}
					}
					
				}
				finally
				{
					// If we are terminating, the improtant thing is that
					// we get the exception logged to the event viewer.
					// We try to log as much detail as possible to the BrireRen report log
					// but we ensure that the inforamtion is repeated in the
					// event viewer.
					if( e.IsTerminating )
					{
						// Writes under the BrarezaWeb event source; the finally makes this run
						// whether the product log succeeded or failed.
						System.Diagnostics.EventLog.WriteEntry("BrarezaWeb", exceptionMessage, System.Diagnostics.EventLogEntryType.Error);
					}
				}
			}
			catch
			{
				// Exception handler for the UnhandledException event failed
				// exception is discarded.
			}
	
		}

		/// <summary>
		/// Runs before each handler: language setup first, then security setup, whose path depends
		/// on the configured authentication mode.
		/// </summary>
		protected void Application_PreRequestHandlerExecute(object sender, EventArgs e)
		{
            // The whole setup is timed as one profiling scope, with language and security setup
            // timed as nested scopes.
            using (CodeProfiler.StartProfiling("BrarezaWebApplication", "PreRequestHandlerExecute"))
            {
                LocalCacheImp localCacheImp = null;
                using (CodeProfiler.StartProfiling("BrarezaWebApplication", "LanguageSetup"))
                {
                    try
                    {
                        if (Context.Session != null)
                        {
                            // The per-session cache is keyed by the session ID, so a culture saved
                            // here follows the user across later requests of the same session.
                            localCacheImp = new LocalCacheImp(Context.Session.SessionID);

                            // A non-empty culture parameter is saved into the session cache before
                            // it is applied, so a request with ?culture=de-DE keeps de-DE for
                            // later requests that carry no parameter.
                            if ( Request.Params["culture"] != null && Request.Params["culture"].Length > 0 )
                                localCacheImp["culture"] = Request.Params["culture"];
                            // This applies the saved culture early; the chain below sets the
                            // culture again, so its order decides the final value.
                            if (localCacheImp.Contains("culture") && localCacheImp["culture"] != null && localCacheImp["culture"].ToString().Length > 0)
                                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(localCacheImp["culture"].ToString());
                        }
                        // Order of precedence: the culture parameter on this request, then the
                        // session culture, then the browser's first language, then en-US.
                        if (Request.Params["culture"] != null && Request.Params["culture"].Length > 0)
                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Request.Params["culture"].ToString());
                        else if (localCacheImp != null && localCacheImp.Contains("culture") && localCacheImp["culture"] != null && localCacheImp["culture"].ToString().Length > 0)
                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(localCacheImp["culture"].ToString());
                        else if (Request.UserLanguages != null && Request.UserLanguages.Length > 0)
                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Request.UserLanguages[0]);
                        else//fallback for no requested culture
                            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    }
                    catch(Exception ex)
                    {
                        // Reached when a culture name cannot be turned into a culture, such as an
                        // unknown browser language; the request then runs in en-US rather than
                        // failing.
                        EventLog.ReportWarning(string.Format("provided fallback culture(en-US) for non supported languages. {0}", ex.Message));
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    }
                    // UI culture follows the formatting culture, so resource lookups and number or
                    // date formatting use the same language.
                    Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                    // Created only after the thread culture is final; the matching FreeContextData
                    // call is in Application_EndRequest.
                    CultureContext.CreateContext();
                }

                using (CodeProfiler.StartProfiling("BrarezaWebApplication", "SecurityContextSetup"))
                {
                    // The configured authentication mode picks the path: Windows, None or a
                    // missing section go through the request's identity, Forms goes through the
                    // session cookie.
                    System.Web.Configuration.AuthenticationSection authSection = System.Web.Configuration.WebConfigurationManager.GetWebApplicationSection("system.web/authentication") as System.Web.Configuration.AuthenticationSection;
                    if (authSection == null || authSection.Mode == System.Web.Configuration.AuthenticationMode.Windows || authSection.Mode == System.Web.Configuration.AuthenticationMode.None)
                    {
                        // Passing true makes SetSecurityContextData run the access test and
                        // redirect to the access-denied page when it throws SecurityException.
                        SetSecurityContextData(true);
                        SecurityContextManager.SetWebContextData(Request);
                    }
                    else if (authSection.Mode == System.Web.Configuration.AuthenticationMode.Forms && Request.Path != System.Web.Security.FormsAuthentication.LoginUrl)
                    {
                        // Only Forms requests to pages other than the login URL reach here; the
                        // login page and any other mode get no security context. The .SMP cookie
                        // holds the session key.
                        System.Web.HttpCookie sessionKeyCookie = Request.Cookies[".SMP"];
                        if ( sessionKeyCookie != null )
                        {
                            try
                            {
                                SecurityContextManager.SetContextData( sessionKeyCookie );    
                            }
                            catch ( SecurityException )
                            {
                                // A rejected session key logs the user off and returns at once, so
                                // SetWebContextData below is skipped for this request.
                                SessionManager.Logoff( Response );
                                return;
                            }
                        }
                        else
                        {
                            // Without the cookie the user's identity is used, with the access test
                            // turned off.
                            SetSecurityContextData( false );
                        }
                        SecurityContextManager.SetWebContextData(Request);
                    }
                }
            }
        }

        /// <summary>
        /// Four cases: authenticated or not, each with the access test on or off; the test runs
        /// only when requested and the path is not the access-denied page itself, so that page
        /// never redirects to itself.
        /// </summary>
        private void SetSecurityContextData( bool testEnabled )
        {
            if ( !User.Identity.IsAuthenticated )
            {
                if ( testEnabled && !Request.Path.ToLowerInvariant().EndsWith( "access_denied.aspx" ) )
                {
                    try
                    {
                        SecurityContextManager.SetContextData( true );
                    }
                    catch ( SecurityException )
                    {
                        // Redirect with a single argument also ends the response.
                        Response.Redirect( "/Brareza/NS/access_denied.aspx" );
                    }
                }
                else
                {
                    // Anonymous user with no test: the context is set without an identity.
                    SecurityContextManager.SetContextData();
                }
            }
            else
            {
                using ( CodeProfiler.StartProfiling( "BrarezaWebApplication", "Impersonate" ) )
                {
                    // A user authenticated other than by Windows (a Forms user without the session
                    // cookie) has no Windows identity; the thread's identity stands for it.
                    WindowsIdentity user = User.Identity as WindowsIdentity ?? WindowsIdentity.GetCurrent();
                    if ( testEnabled && !Request.Path.ToLowerInvariant().EndsWith( "access_denied.aspx" ) )
                    {
                        try
                        {
                            // Authenticated user with the test on; same redirect on
                            // SecurityException as the anonymous branch.
                            SecurityContextManager.SetContextData( user, true );
                        }
                        catch ( SecurityException )
                        {
                            Response.Redirect( "/Brareza/NS/access_denied.aspx" );
                        }
                    }
                    else
                    {
                        SecurityContextManager.SetContextData( user );
                    }
                }
            }
        }		
	
        protected void Application_BeginRequest( object sender, EventArgs e )
        {
            try
            {
                // Profilers are created only while profiling is on; the whole handler swallows any
                // exception so profiling can never fail a request.
                if (CodeProfiler.ProfilingEnabled)
                {
                    HttpApplication httpApplication = sender as HttpApplication;
                    HttpRequest httpRequest = null;

                    if (httpApplication != null)
                    {
                        httpRequest = httpApplication.Request;
                        if (httpRequest != null)
                        {
                            string name = "Request";
                            // .asmx paths are labelled WebService instead of Request and also
                            // record the SOAPAction header when present.
                            bool isWebService = httpRequest.Url.AbsolutePath.EndsWith(".asmx");
                            if (isWebService)
                            {
                                name = "WebService";
                            }
                            CodeProfiler codeProfiler = CodeProfiler.StartProfiling("BrarezaWebApplication", name);
                            if (codeProfiler != null)
                            {
                                CodeProfiler.AttachFunctionParameter(codeProfiler, "rawUrl", httpRequest.RawUrl);
                                CodeProfiler.AttachFunctionParameter(codeProfiler, "userHostAddress", httpRequest.UserHostAddress);
                                CodeProfiler.AttachFunctionParameter(codeProfiler, "userHostName", httpRequest.UserHostName);
                                CodeProfiler.AttachFunctionParameter(codeProfiler, "requestTotalBytes", httpRequest.TotalBytes);
                                if (isWebService)
                                {
                                    try
                                    {
                                        string soapAction = httpRequest.Headers["soapAction"];
                                        if (soapAction != null)
                                        {
                                            CodeProfiler.AttachFunctionParameter(codeProfiler, "soapAction", soapAction);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Stored by request object so Application_EndRequest can find and
                                // dispose this profiler; it is not disposed here because it must
                                // time the whole request.
                                m_codeProfilerHt[httpRequest] = codeProfiler;
                            }
                        }
                    }
                }
                else if (m_codeProfilerHt.Count == 0)
                {
                    m_codeProfilerHt.Clear();
                }
            }
            catch
            {
            }
        }

        protected void Application_EndRequest( object sender, EventArgs e )
        {
            try
            {
                HttpApplication httpApplication = sender as HttpApplication;

                if (httpApplication != null)
                {
                    HttpRequest httpRequest = httpApplication.Request;
                    if (httpRequest != null)
                    {
                        // A missing entry, such as when profiling was off at BeginRequest, yields
                        // null and nothing is disposed.
                        CodeProfiler codeProfiler = (CodeProfiler)m_codeProfilerHt[httpRequest];
                        if (codeProfiler != null)
                        {
                            // Removed before Dispose so the table does not keep a reference to the
                            // finished request.
                            m_codeProfilerHt.Remove(httpRequest);
                            codeProfiler.Dispose();
                        }
                    }
                }
            }
            catch
            {
            }

			// cleanup the contextdata
			CultureContext.FreeContextData();
            // Runs after the profiler block and outside its catch, so the culture and security
            // data set in PreRequestHandlerExecute are freed even when profiler cleanup fails.
            SecurityContextManager.FreeContextData();
		}
	
		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
		}


		protected void Application_Error(Object sender, EventArgs e)
		{
            try
            {
                // The error handler is itself profiled, and the whole body is guarded so a failure
                // inside it goes to the Windows event log instead.
                using (CodeProfiler codeProfiler = CodeProfiler.StartProfiling("BrarezaWebApplication", "Error"))
                {
                    if (codeProfiler != null)
                    {
                        CodeProfiler.AttachFunctionParameter(codeProfiler, "exception", Server.GetLastError());
                    }

                    Exception exception = Server.GetLastError();
                    if (exception != null)
                    {
                        if (exception.InnerException != null)
                        {
						    // check for missing file in case of isapi request of ver.aspx.
                            if (exception.InnerException is FileNotFoundException)
						    {
							    string perReqFile = null;
							    try
							    {
                                    string message = exception.InnerException.Message;
								    // The missing file's name is taken from the exception message,
								    // made path-safe with '_' by ValidateName, then reduced to its
								    // file name.
								    perReqFile = Path.GetFileName( Brareza.Common.PathUtils.ValidateName( message, '_' ) );
								    
                                    if (perReqFile != null)
                                    {
                                        // Case-insensitive match; this request is logged as a
                                        // warning and the method returns, so PageError is not set
                                        // and the error is not cleared.
                                        if ( String.Compare( perReqFile, @"get_aspx_ver.aspx", true ) == 0 )
                                        {
                                            EventLog.ReportWarning( "A request for the file \"get_aspx_ver.aspx\" caused an application error, which has been safely ignored" );
                                            return;
                                        }


                                        // Any name containing .ashx after its first character,
                                        // such as handler.ashx (index 7), is logged as verbose and
                                        // ignored the same way.
                                        if (perReqFile.IndexOf(".ashx") > 0)
                                        {
											// This used to be logged as an ERROR, but I have changed it to a VERBOSE log, because I wish to remove the error from the log,
											// since it is benign (because these HttpRequests are initiated by the code behind).
                                            EventLog.ReportVerbose(string.Format( @"An application error occurred that was related to a webhandler because
										it could not find a .ashx file. This can be considered normal behaviour as it may be using a httphandler in the code behind.
										The error ""{0}"" has been safely ignored.", message ) );

                                            return;
                                        }
                                    }
							    }
							    catch( Exception )
							    {
								    // Ignore and continue
							    }
						    }
						    else if ( exception.InnerException is BrireRenCacheTimeOutException )
                            {
                                // Cleanup
                                Context.ClearError();

                                // Get Localized Resources
                                BrarezaResourceManager strings = new BrarezaResourceManager( Type.GetType( MethodBase.GetCurrentMethod().ReflectedType.Namespace + ".Localized" ) );

                                // Cache for this session was lost, so we need to reload console and throw out all data
                                // JavaScript desciribed in following lines is detecting where we 
                                // are reloading main app ( in Web Console or from any modal dialog )
                                Context.Response.Clear();
                                // The script shows the localized message followed by the page URL,
                                // then reloads the top window unless it runs inside a modal
                                // dialog, detected by a non-empty dialogHeight; braces are doubled
                                // because the script passes through string.Format.
                                Context.Response.Write( string.Format(@"<script language='javascript'>
								alert( '{0}' + top.document.URL );
								if ( null == window.dialogHeight || window.dialogHeight.length == 0 )
								{{
									// Browser window
									top.window.location.href = top.document.URL;
								}}
								else
								{{
									// Dialog
								}}
							</script>", strings.GetString( "ReloadConsoleDueToCacheTimeout" ) ) );
                                // Flushed at once so the browser gets the script before the method
                                // returns.
                                Context.Response.Flush();

                                // Log Error in our log
                                EventLog.ReportWarning( string.Format( "Data for the page you are currently viewing has expired. The url will reloaded into the console and all user entered data will be lost. The URL being viewed was {0}", Context.Request.Url.ToString() ) );

                                // Set Error on Page
                                Application["PageError"] = exception;

                                // The method returns before the general logging below, so a cache
                                // timeout wrapped as an inner exception is recorded only as this
                                // warning.
                                return;
                            }
                        }

                        // Find the true exception, or potentially all the exceptions in the event there is more then one.
                        string msg = null;
                        // ASP.NET wraps page exceptions in HttpUnhandledException; one level is
                        // unwrapped so the logged and stored exception is the page's own.
                        if (exception is HttpUnhandledException)
                        {
                            exception = exception.InnerException;
                        }

                        // Application state is shared by all requests, so PageError holds the
                        // latest error from any session.
                        Application["PageError"] = exception;

                        if (exception is BrireRenCacheTimeOutException)
                        {
                            // A cache timeout that reaches here directly reports the configured
                            // NSWebServerCacheTimeOut setting as seconds.
                            msg = string.Format("A cache time out has occured due to inactivity for {0} seconds. Type={1} Msg={2}\nStackTrace=\n{3}", Configuration.Core.Settings["NSWebServerCacheTimeOut"].ToString(), exception.GetType().FullName, exception.Message, exception.StackTrace);
                        }
                        else
                        {
                            msg = string.Format("Unhandled exception.  Type={0} Msg={1}\nStackTrace=\n{2}", exception.GetType().FullName, exception.Message, exception.StackTrace);
                            // Walks the whole inner chain, adding type and message for each level
                            // and the COM error code where one applies; only the first level's
                            // stack trace is kept.
                            while ( (exception = exception.InnerException) != null )
                            {
                                msg += string.Format("\n\nInner exception.  Type={0} Msg={1}", exception.GetType().FullName, exception.Message);
                                if (exception is System.Runtime.InteropServices.COMException)
                                {
                                    msg += "\nCOM Exception errcode = " + ((System.Runtime.InteropServices.COMException)exception).ErrorCode;
                                }
                            }
                        }

                        EventLog.ReportError(msg, "global.asax");
                    }
                    else
                    {
                        // No error available: PageError is reset so it no longer holds an earlier
                        // request's error.
                        Application["PageError"] = null;
                    }

                }
            }
            catch (Exception x)
            {
                // Falls back to the Windows event log under the BrarezaWeb source.
                System.Diagnostics.EventLog.WriteEntry("BrarezaWeb", string.Format("Exception during unhandled exception handler: {0}", x.ToString()), System.Diagnostics.EventLogEntryType.Error);
            }
		}

		protected void Session_Start(Object sender, EventArgs e)
		{
            using (CodeProfiler.StartProfiling("BrarezaWebApplication", "SessionStart"))
            {
                // Logs the new session's ID, timeout, key count, new-session flag and current UI
                // culture, then each stored key with the type of its value.
                StringBuilder sb = new StringBuilder(String.Format("Session_Start called:- time:{0} SessionID:{1} Timeout:{2} KeyCount:{3} IsNewSession:{4} Culture:{5}",
                    DateTime.Now, Session.SessionID, Session.Timeout, Session.Count, Session.IsNewSession, CultureInfo.CurrentUICulture.Name));
                if (Session.Count > 0)
                {
                    sb.Append(" { ");
                    foreach (string key in Session.Keys)
                    {
                        sb.Append(String.Format(" key:{0} Type:{1}", key, Session[key].GetType().FullName));
                    }
                    sb.Append(" }");
                }

                EventLog.ReportVerbose(sb.ToString(), GetType().FullName);
            }
        }

		protected void Session_End(Object sender, EventArgs e)
		{
            using (CodeProfiler.StartProfiling("BrarezaWebApplication", "SessionEnd"))
            {
                StringBuilder sb;
                // Unlike Session_Start, this guards the session, its ID, its keys and each value
                // against null before logging them.
                if ( (this != null) && (Session != null) )
                {
                    sb =
                        new StringBuilder(
                            String.Format(
                                "Session_End called:- time:{0} SessionID:{1} Timeout:{2} KeyCount:{3} IsNewSession:{4}",
                                DateTime.Now, Session.SessionID != null ? Session.SessionID : "null", Session.Timeout, Session.Count, Session.IsNewSession));
                    if (Session.Count > 0 && Session.Keys != null)
                    {
                        sb.Append(" { ");
                        foreach (string key in Session.Keys)
                        {
                            sb.Append( String.Format( " key:{0} Type:{1}", key, Session[key] != null ? Session[key].GetType().FullName : "null" ) );
                        }
                        sb.Append(" }");
                    }
                }
                else
                {
                    sb = new StringBuilder("Session_End called:- but this.Session is null");
                }

                EventLog.ReportVerbose(sb.ToString(), GetType().FullName);
            }
		}

		protected void Application_End(object sender, EventArgs e)
		{
			// Logs the process ID so the end of an application can be matched to the worker
			// process that hosted it.
			EventLog.ReportInfo(string.Format("Application_End was called. Process Id: {0}", System.Diagnostics.Process.GetCurrentProcess().Id), GetType().FullName);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion


	}

}
