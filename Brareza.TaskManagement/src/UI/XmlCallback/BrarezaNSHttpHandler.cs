/*
 * Passes each request to a handler chosen by the Guid in the HandlerGuid query string; the handler
 * is created by reflection and cached when it reports itself reusable. Around that call the code
 * demands a CSRF token, sets up security context data only if none is present, and logs any
 * failure before ending the response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using static Brareza.NS.Configuration.Core;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.TaskManagement.Common;
using Brareza.DotNetLib.Reflection;
using Brareza.NS;
using Brareza.TaskManagement.Common.XmlHttp;
using CodeProfiling = Brareza.Profiling.CodeProfiling;

namespace Brareza.TaskManagement.UI.XmlCallback
{
    public class BrarezaNSHttpHandler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Shared across requests because this handler reports IsReusable, which is why GetHandler
        /// locks it; only reusable handlers are stored, and others are created for each request.
        /// </summary>
        private readonly Dictionary<Guid, IHttpHandler> _handlers = new Dictionary<Guid, IHttpHandler>();

        #region IHttpHandler Members

        private IHttpHandler GetHandler(Guid handlerGuid)
        {
            lock (_handlers)
            {
                IHttpHandler handler;
                if (_handlers.TryGetValue(handlerGuid, out handler)) return handler;
                handler = CreateInstance<IHttpHandler>(handlerGuid);
                if (handler != null && handler.IsReusable) _handlers[handlerGuid] = handler;
                return handler;
            }
        }

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            var profile = request.IsHeadRequest() ? CodeProfiling.CodeProfiler.HeadPagePart : CodeProfiling.CodeProfiler.PagePart;
            using (CodeProfiling.CodeProfiler.StartProfiling(profile, "BrarezaNSHttpHandler", "ProcessRequest"))
            {
                // Runs outside the try, so anything it throws is neither logged nor turned into an
                // ended response here.
                CsrfToken.Demand(true);
                try
                {
                    // True when no security data exists yet; only then is data set and later
                    // freed, so data set by an outer caller is left untouched.
                    bool securityDataSetup = SecurityContextManager.IsRawContextDataEmpty();
                    try
                    {
                        if (securityDataSetup) SecurityContextManager.SetWebContextData(HttpContext.Current.Request);
                        // A missing or malformed HandlerGuid throws here and is handled by the
                        // general catch below.
                        var handler = GetHandler(new Guid(request.QueryString["HandlerGuid"]));
                        handler.ProcessRequest(context);
                    }
                    finally
                    {
                        if (securityDataSetup) SecurityContextManager.FreeContextData();
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(String.Format("Error processing request: {0}", request.RawUrl), ex);
                    context.Response.End();
                }
            }
        }
        #endregion

        /// <summary>
        /// Looks up the type registered for the guid, requires it to pass ObjectCreator.CheckType
        /// against T, and builds it with the parameterless constructor; an unknown guid or a
        /// mismatched type throws.
        /// </summary>
        static T CreateInstance<T>(Guid typeGuid)
        {
            var type = typeof(T);
            var concreteType = ClassActivator.GetType(typeGuid);
            object obj;
            if (concreteType != null)
            {
                if (ObjectCreator.CheckType(concreteType, type))
                    obj = Activator.CreateInstance(concreteType);
                else
                    throw new Exception(string.Format("Type: {0} does not inherit type: {1}", concreteType, type));
            }
            else
                throw new Exception(string.Format("Not found Type with Guid: {0}", typeGuid));
            return (T)obj;
        }
    }
}
