/*
 * Keeps one cached WCF request client per ServiceName and rebuilds it once it has faulted or
 * closed. It uses the tickle-host client to ask for a refresh of task instances.
 */
using Brareza.DotNetLib;
using System;
using System.Collections;
using System.ServiceModel;
using XmlCallClient = Brareza.DotNetLib.RemotingRequestService.XmlCallClient;

namespace Brareza.TaskManagement.Common
{
    internal class RemotingProxy
    {
        /// <summary>
        /// Slots are indexed by the enum's integer value, so ServiceName values must lie in 0 to 3;
        /// any other value throws IndexOutOfRangeException.
        /// </summary>
        private static readonly XmlCallClient[] Clients = new XmlCallClient[4];
        private static readonly object[] LocksObjects = new object[]
                                                        {
                                                            new object(),
                                                            new object(), 
                                                            new object(),
                                                            new object()
                                                        };
                
        internal static XmlCallClient GetRemotingRequestService(ServiceName serviceName)
        {
            // A lock per service lets calls for different services run in parallel. Two threads
            // asking for the same service cannot both create a client.
            lock (LocksObjects[(int) serviceName])
            {
                var client = Clients[(int) serviceName];

                if (client != null)
                {
                    var state = client.State;
                    // Created and Opening clients are handed out too, so a caller may get one that
                    // has not finished opening.
                    if (state == CommunicationState.Opened || state == CommunicationState.Opening || state == CommunicationState.Created)
                        return client;

                    if (state == CommunicationState.Faulted)
                    {
                        try
                        {
                            // The finally clears the slot even if Abort throws. That exception
                            // still escapes, and no new client is made until the next call.
                            client.Abort();
                        }
                        finally
                        {
                            Clients[(int)serviceName] = null;
                        }
                    }
                    
                }

                // Closing or Closed clients reach here without Abort and are simply replaced.
                // string.Concat on the enum yields its name.
                var newClient = RemotingRequestService.Create(string.Concat(serviceName));
                Clients[(int) serviceName] = newClient;

                return newClient;
            }
        }

        internal static Hashtable RefreshTaskInstances(bool throwIfFailed = true)
        {
            try
            {
                XmlCallClient remotingRequestService = GetRemotingRequestService(ServiceName.ClientTaskTickleHost);
                if (remotingRequestService == null)
                {
                    if (throwIfFailed)
                        throw new InvalidOperationException("Unable to retrieve remoting service '" + ServiceName.ClientTaskTickleHost + "'");
                    return null;
                }
                return remotingRequestService.SendRequest("RefreshTaskInstances", new Hashtable());
            }
            catch (Exception)
            {
                // With throwIfFailed false, any failure, including the null case above, ends as a
                // null result.
                if (throwIfFailed)
                    throw;
                return null;
            }
        }
    }
}
