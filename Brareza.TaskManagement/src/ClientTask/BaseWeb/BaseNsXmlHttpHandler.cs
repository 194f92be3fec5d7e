/*
 * Base for XML HTTP handlers that refuses every request with a FailedActivitiesPaused fault while
 * the server, its message queue or its task managers are paused. Request processing runs under the
 * service account and a security context for that identity. The pause state is read again on each
 * request, so a request is refused as soon as any of the three flags is set.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.Web;
using Brareza.DotNetLib;
using Brareza.NS.Configuration;
using Brareza.NS.Messaging;
using Brareza.NS.Security;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common.ClientTask.Communication;
using Brareza.TaskManagement.Common.XmlHttp;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    public abstract class BaseNsXmlHttpHandler : BaseExtendedXmlHttpCallback
    {
        /// <summary>
        /// The base callback's pause check is fed from HasNsActivitiesPaused.
        /// </summary>
        internal override bool IsPauseActivities
        {
            get { return HasNsActivitiesPaused; }
        }

        internal bool HasNsActivitiesPaused
        {
            get
            {
                // True when any one of the three pause flags is set.
                return Brareza.NS.Server.IsPaused || NSMessageQueue.IsNSMessagingPaused || Core.PauseNSTaskManagers;
            }
        }

        internal override void HandleRequestParams()
        {
            // Runs before any request parameter is read, so a paused server answers FailedActivitiesPaused
            // without touching the database.
            if (HasNsActivitiesPaused)
            {
                throw new FaultException<OperationFaultDetails>(
                    new OperationFaultDetails
                        {
                            Code = OperationFaultCode.FailedActivitiesPaused,
                        },
                    "Activities are paused.");
            }
        }

        public override void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            bool isHeadRequest = request.IsHeadRequest();

            // HEAD requests get a different profiling level from other requests.
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(isHeadRequest ? 16 : 4, LogCategory, "ProcessRequest"))
            using (IDisposable impersonation = NsUtilitiesImpersonate.IsCurrentUserServiceAccount ? null : NsUtilitiesImpersonate.ImpersonateAsSvc())
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                // The user name is attached only when impersonation actually took place.
                if (profiler != null && impersonation != null && identity != null)
                {
                    CodeProfiler.Attach(profiler, "impersonatedUser", identity.Name);
                }

                bool isUser;
                // A new security context is created only when the current context is not already
                // for this identity; otherwise the existing one is kept.
                using (IDisposable securityContext = !SecurityContextManager.IsCurrentContextUser(identity, out isUser)
                                                         ? SecurityContext.GetContext(identity, true)
                                                         : null)
                {
                    if (profiler != null && securityContext != null)
                    {
                        CodeProfiler.AttachNotEmpty(profiler, "setContextUser", SecurityContextManager.AuthenticationName);
                    }

                    // Base processing runs inside all the scopes, which are undone in reverse
                    // order once it returns or throws.
                    base.ProcessRequest(context);
                }
            }
        }
    }
}
