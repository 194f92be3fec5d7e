/*
 * Registers a calling task server and returns its configuration encrypted for that server.
 * Version, build and port values come from optional request parameters with defaults. They are
 * passed, together with the server and resource guids, to NsConnection.RegisterTaskServer. The
 * configuration it hands back is serialised, encrypted with the server guid and written as Base64.
 * HandleRequestParams rejects calls without a resource guid.
 */
using System;
using System.Text;
using System.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.TaskManagement.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.NS.AgentManagement;
using Brareza.NS.Logging;
using System.ServiceModel;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    public class RegisterTaskServer : BaseRemoteTsXmlHttpHandler
    {
        /// <summary>
        /// Source name passed to EventLog for the trace message below.
        /// </summary>
        static readonly string LoggingSource = typeof(RegisterTaskServer).Name;

        public override bool IsReusable
        {
            get { return true; }
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
            var serverGuid = ClientTaskServerGuid;
            var resourceGuid = ResourceGuid;
            // Defaults used when a parameter is missing or empty: version "6.0", build 0, and no
            // HTTP or HTTPS port (null).
            var buildNumber = 0;
            int? httpPort = null;
            int? httpsPort = null;
            var version = "6.0";
            var versionParam = Request.Params["version"];
            if (!String.IsNullOrEmpty(versionParam))
                version = versionParam;

            var buildParam = Request.Params["build"];
            if (!String.IsNullOrEmpty(buildParam))
                buildNumber = Int32.Parse(buildParam);

            var httpPortParam = Request.Params["httpPort"];
            if (!String.IsNullOrEmpty(httpPortParam))
                httpPort = Int32.Parse(httpPortParam);

            var httpsPortParam = Request.Params["httpsPort"];
            if (!String.IsNullOrEmpty(httpsPortParam))
                httpsPort = Int32.Parse(httpsPortParam);

            TaskServerConfiguration configuration;
            NsConnection.RegisterTaskServer(serverGuid, resourceGuid, version, buildNumber, httpPort, httpsPort,
                out configuration);

            // When no configuration comes back, nothing is written and the raw flag stays off,
            // leaving the response empty.
            if (configuration != null)
            {
                var data = configuration.ToXml();
                var encryptedOutput = AgentDataProtection.EncryptPolicyContent(serverGuid, Encoding.UTF8.GetBytes(data), false);
                wr.WriteRaw(Convert.ToBase64String(encryptedOutput));
                CustomAttributes["raw"].Enabled = true;

                // Logged only when LogHelper.ClientTaskServer is positive and SellarixLog.IsTrace
                // holds. The message includes the unencrypted configuration XML.
                if (LogHelper.ClientTaskServer > 0 && SellarixLog.IsTrace)
                    EventLog.ReportVerbose("The Task Server " + resourceGuid + " (version: "
                        + version + "." + buildNumber + "') is successfully registered, "
                        + "returning encrypted Task Server global settings.\n" + data, LoggingSource);
            }
        }

        internal override void HandleRequestParams()
        {
            base.HandleRequestParams();
            // Base parameter handling runs first; then an empty ResourceGuid becomes an
            // InvalidOperation fault logged at Error level.
            if (ResourceGuid == Guid.Empty)
            {
                throw new FaultException<OperationFaultDetails>(new OperationFaultDetails { Code = OperationFaultCode.InvalidOperation, LogLevel = OperationFaultLogLevel.Error },
                                                                "Called without resource guid.");

            }
        }
    }
}
