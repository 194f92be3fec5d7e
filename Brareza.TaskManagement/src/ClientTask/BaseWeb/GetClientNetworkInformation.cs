/*
 * Returns the network entries of one resource to a remote task server. The resource guid from the
 * request is looked up through NsConnection, the list is written as XML under <list>, and that
 * text is encrypted with the task server guid and written raw as Base64. HandleRequestParams turns
 * an empty resource guid into a fault.
 */
using System;
using System.Text;
using System.Xml;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Data;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Threading;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.NS.AgentManagement;
using Brareza.NS.Logging;
using System.ServiceModel;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    public class GetClientNetworkInformation : BaseRemoteTsXmlHttpHandler
    {
        public override bool IsReusable
        {
            get { return true; }
        }
    
        /// <summary>
        /// Thin wrapper that passes the typed resource guid to
        /// NsConnection.GetClientNetworkInformation.
        /// </summary>
        static ClientNetworkEntryList GetClientNetworkEntryList(BrarezaResourceGuid resourceGuid)
        {
            ClientNetworkEntryList networkInfo = NsConnection.GetClientNetworkInformation(resourceGuid);
            return networkInfo;
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
            var serverGuid = ClientTaskServerGuid;
            var resourceGuid = ResourceGuid;
            var list = GetClientNetworkEntryList(new BrarezaResourceGuid(resourceGuid));
            // The whole list is serialised to one string first, so it can be encrypted as a single
            // block before anything is written.
            var output = StringBuilderCache.ToXml(xwr =>
                                                       {
                                                           list.ToXml(xwr, "list");
                                                       });
            var encryptedOutput = AgentDataProtection.EncryptPolicyContent(serverGuid, Encoding.UTF8.GetBytes(output), false);
            wr.WriteRaw(Convert.ToBase64String(encryptedOutput));
            CustomAttributes["raw"].Enabled = true;
        }

        /// <summary>
        /// Base parameter handling runs first; then an empty ResourceGuid becomes an
        /// InvalidOperation fault logged at Error level.
        /// </summary>
        internal override void HandleRequestParams()
        {
            base.HandleRequestParams();
            if (ResourceGuid == Guid.Empty)
            {
                throw new FaultException<OperationFaultDetails>(new OperationFaultDetails { Code = OperationFaultCode.InvalidOperation, LogLevel = OperationFaultLogLevel.Error },
                                                                "Called without resource guid.");

            }
        }
    }
}
