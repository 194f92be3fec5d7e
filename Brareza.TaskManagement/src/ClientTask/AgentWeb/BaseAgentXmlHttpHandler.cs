/*
 * Adds agent identity checks after the pause check of the base handler. Once the base check
 * passes, the request's ResourceGuid must be non-empty, and the trust state that
 * AgentDataProtection returns for it decides whether the request goes on. Each rejection is raised
 * as a FaultException carrying OperationFaultDetails with a fault code, so the caller can tell why
 * it was refused.
 */
using System;
using System.ServiceModel;
using Brareza.NS.AgentManagement;
using Brareza.NS.Configuration;
using Brareza.DotNetLib;
using Brareza.Resource.StandardResources;

namespace Brareza.TaskManagement.ClientTask.AgentWeb
{
    /// <summary>
    /// Subclasses get these checks by inheriting HandleRequestParams.
    /// </summary>
    public abstract class BaseAgentXmlHttpHandler : BaseWeb.BaseNsXmlHttpHandler
    {
        internal override void HandleRequestParams()
        {
            // The pause check comes first, so a paused server reports FailedActivitiesPaused even to unknown
            // agents.
            base.HandleRequestParams();

            // ResourceGuid is read once, so the same value is checked, looked up and quoted in
            // every fault message.
            Guid resourceGuid = ResourceGuid;
            // An empty guid counts as a missing or unparsable parameter and is reported as
            // misconfiguration before any trust lookup.
            if (resourceGuid == Guid.Empty)
            {
                throw new FaultException<OperationFaultDetails>(new OperationFaultDetails
                {
                    Code = OperationFaultCode.GenericMisconfiguration,
                    LogLevel = OperationFaultLogLevel.Error,
                }, "Called without 'resourceGuid' parameter or with invalid.");
            }

            // An untrusted request gets the checks below; any other trust state is let through.
            AgentDataProtection.AgentTrustState agentTrustState = AgentDataProtection.GetAgentTrustState(resourceGuid);

            switch (agentTrustState)
            {
                // NeverTrust is refused outright with FailedNotAllowedEndpoint, whether or not the
                // guid is a managed computer.
                case AgentDataProtection.AgentTrustState.NeverTrust:
                    throw new FaultException<OperationFaultDetails>(
                        new OperationFaultDetails
                            {
                                Code = OperationFaultCode.FailedNotAllowedEndpoint,
                                LogLevel = OperationFaultLogLevel.Error,
                            },
                        "Called by not allowed endpoint '" + resourceGuid + "'.");
                case AgentDataProtection.AgentTrustState.Untrusted:
                    // An untrusted request is rejected when the guid is not a managed computer.
                    if (!ComputerResource.IsManagedComputerResource(resourceGuid))
                    {
                        throw new FaultException<OperationFaultDetails>(
                            new OperationFaultDetails
                                {
                                    Code = OperationFaultCode.GenericMisconfiguration,
                                    LogLevel = OperationFaultLogLevel.Error,
                                },
                            "Called by unknown endpoint '" + resourceGuid + "'.");
                    }
                    // A managed but untrusted computer is let in only while legacy agent
                    // communication mode is on; otherwise it gets FailedNotAllowedEndpoint with a
                    // message asking to upgrade the agent or turn that mode on.
                    if (!Core.LegacyAgentCommunicationMode)
                    {
                        throw new FaultException<OperationFaultDetails>(
                            new OperationFaultDetails
                                {
                                    Code = OperationFaultCode.FailedNotAllowedEndpoint,
                            },
                        "Called by not allowed endpoint '" + resourceGuid + "'. The Legacy Agent Communication Mode is off. Please upgrade Alvovio Management Agent or turn Legacy Agent Communication Mode on.");
                    }
                    // Reaching here means an untrusted managed computer in legacy mode, so the
                    // request proceeds.
                    break;
            }
        }
    }
}
