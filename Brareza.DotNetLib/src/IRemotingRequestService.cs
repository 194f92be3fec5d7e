using System;
using System.Collections;
using System.ServiceModel;
using Brareza.DotNetLib.Collections;

namespace Brareza.DotNetLib
{
    /// <summary>
    /// This service is used to communicate with external service using request-answer model.
    /// </summary>
    [ServiceContract(Namespace = "Brareza.DotNetLib")]
    [System.Runtime.InteropServices.GuidAttribute("8BA90097-7C72-4865-BAA4-6867688E4E42")]
    public interface IRemotingRequestService
    {
        /// <summary>
        /// Sends request to external service.
        /// </summary>
        /// <param name="service">Name of the external service to send the <paramref name="xml"/> to.</param>
        /// <param name="xml">Xml to send to the external service.</param>
        /// <returns>Returns the xml sent from external service.</returns>
        [OperationContract]
        [Obsolete("Not in use since 7.5 SP1. Please, use HandleRequest instead.")]
        string ServeRequest(string service, string xml);

        /// <summary>
        /// Sends request to external service
        /// </summary>
        /// <param name="service">Name of the external service to send the parameters to</param>
        /// <param name="parameters">parameters to send to the external service</param>
        /// <returns>Returns the parameters sent from external service</returns>
        [OperationContract]
        [FaultContract(typeof(OperationFaultDetails))]
        [ServiceKnownType(typeof(UniqueGuidCollection))]
        Hashtable HandleRequest(string service, Hashtable parameters);
    }

    /// <summary>
    /// This service is used to communicate with external service using request-answer model.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("2763094B-346F-4138-8032-574AFDB448B3")]
    public interface IRemotingRequestServiceLogic
    {
        /// <summary>
        /// adds a service to the services dictionary
        /// </summary>
        /// <param name="service">service name</param>
        /// <param name="handler">handler for the new service</param>
        void AddService(string service, RemotingRequestDelegate handler);

        /// <summary>
        /// gets the handler of a service
        /// </summary>
        /// <param name="service">service name</param>
        /// <returns></returns>
        RemotingRequestDelegate GetService(string service);

        /// <summary>
        /// gets the current service's Type for createing proxies
        /// </summary>
        /// <returns></returns>
        Type GetServiceType();
    }

    /// <summary>
    /// Sends request to external service.
    /// </summary>
    public delegate void RemotingRequestDelegate(Hashtable input, out Hashtable output);
}
