/*
 * Abstract base for XML HTTP handlers called by task servers, which identify themselves with the
 * clientTaskServerGuid request parameter. HandleRequestParams runs the base checks first, then
 * refuses a missing parameter, a value that yields Guid.Empty, and servers whose trust state is
 * Iffy or Untrusted, each with a FaultException carrying its own code and message. Derived
 * handlers share one static local notification-server connection.
 */
using System;
using System.ServiceModel;
using System.Web;
using Brareza.DotNetLib;
using Brareza.NS;
using Brareza.NS.AgentManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems;
using Brareza.Resource.StandardResources;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    public abstract class BaseRemoteTsXmlHttpHandler : BaseNsXmlHttpHandler
    {
        /// <summary>
        /// One connection created once per process and shared by every instance of every derived
        /// handler.
        /// </summary>
        protected internal static readonly NotificationServerLocalConnection NsConnection
            = new NotificationServerLocalConnection();

        internal Guid ClientTaskServerGuid
        {
            get { 
                // Parsed again from the request on every access; nothing is stored between calls.
                return ParseGuid(Request.Params["clientTaskServerGuid"]); 
            }
        }
                
        internal override void HandleRequestParams()
        {
            base.HandleRequestParams();

            Guid clientTaskServerGuid = ClientTaskServerGuid;
            // Checking for a missing parameter before the empty-value check gives servers that
            // never send it the upgrade message instead of the format fault.
            if(Request.Params["clientTaskServerGuid"] == null)
            {
                throw new FaultException<OperationFaultDetails>(
                    new OperationFaultDetails { Code = OperationFaultCode.FailedNotAllowedServer },
                    "Called without server guid. Please upgrade legacy Task Server.");
            }
            if(clientTaskServerGuid == Guid.Empty)
            {
                throw new FaultException<OperationFaultDetails>(
                    new OperationFaultDetails { Code = OperationFaultCode.IncorrectClientGuidFormat, LogLevel = OperationFaultLogLevel.Warning },
                    "Called without server guid or with invalid.");
            }

            // The trust lookup runs inside an admin database context that is disposed when the
            // block ends.
            using(AdminDatabaseContext.GetTopContext())
            {
                switch(AgentDataProtection.GetAgentTrustState(clientTaskServerGuid))
                {
                case AgentDataProtection.AgentTrustState.Iffy:
                    throw new FaultException<OperationFaultDetails>(
                        new OperationFaultDetails { Code = OperationFaultCode.FailedNotAllowedServer, LogLevel = OperationFaultLogLevel.Warning },
                        "Called by not allowed Task Server '" + clientTaskServerGuid + "'.");
                // Untrusted servers are refused: unknown endpoints get one fault, managed
                // computers get the legacy-server fault.
                case AgentDataProtection.AgentTrustState.Untrusted:
                    if(!ComputerResource.IsManagedComputerResource(clientTaskServerGuid))
                    {
                        throw new FaultException<OperationFaultDetails>(
                            new OperationFaultDetails { Code = OperationFaultCode.FailedNotAllowedServer, LogLevel = OperationFaultLogLevel.Warning },
                            "Called by unknown endpoint '" + clientTaskServerGuid + "'.");
                    }
                    // Unlike the other faults here, this one sets no log level, so it keeps the
                    // default from OperationFaultDetails.
                    throw new FaultException<OperationFaultDetails>(
                        new OperationFaultDetails { Code = OperationFaultCode.FailedNotAllowedServer },
                        "Called by legacy Task Server '" + clientTaskServerGuid + "'. Please upgrage Task Server.");
                // Only trust states other than Iffy and Untrusted reach this point and are accepted.
                default:
                    break;
                }
            }
            return;
        }
    }
}
