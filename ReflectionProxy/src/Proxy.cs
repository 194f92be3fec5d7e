/*
 * Counts in-flight WCF requests and turns service exceptions into faults that carry the full
 * exception text. Because the class is an Attribute that implements IServiceBehavior, putting
 * [Proxy] on the service class makes WCF call ApplyDispatchBehavior, which installs instances as
 * error handler and message inspector. All instances share the static counter, lock and events,
 * and the counter drives Program.LifeEvent.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.Collections.ObjectModel;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace ReflectionProxy
{
    public class Proxy : Attribute, IErrorHandler, IServiceBehavior, IDispatchMessageInspector
    {

        public static ManualResetEvent Initialized = new ManualResetEvent(false);

        private static readonly TimeSpan _initializedTimeout = TimeSpan.FromMinutes(1);

        private static readonly object _sync = new object();

        private static int _requestsCount;

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Holds each request until Program finishes initializing or one minute passes; setting
            // the event afterwards stops later requests from waiting again after a timeout.
            Initialized.WaitOne(_initializedTimeout);
            Initialized.Set();
            lock (_sync)
            {
                _requestsCount = _requestsCount + 1;
                Program.LifeEvent.Set();
                return null;
            }
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            lock (_sync)
            {
                // Clamped at zero so an unmatched reply cannot make the count negative; reaching
                // zero starts Program's idle countdown.
                _requestsCount = _requestsCount == 0 ? 0 : _requestsCount - 1;
                if (_requestsCount == 0)
                {
                    Program.LifeEvent.Reset();
                }
            }
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // The fault text is the whole exception string, stack trace included, or empty for a
            // null error.
            var exception = new FaultException(error == null ? "" : error.ToString());
            fault = Message.CreateMessage(version, exception.CreateMessageFault(), exception.Action);
        }

        public bool HandleError(Exception error)
        {
            // Returning true tells WCF the error has been handled.
            return true;
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // One error handler is shared by all channel dispatchers, while each endpoint gets its
            // own inspector; both rely only on static state.
            IErrorHandler errorHandler = new Proxy();
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = channelDispatcherBase as ChannelDispatcher;
                if (dispatcher == null)
                    continue;

                dispatcher.ErrorHandlers.Add(errorHandler);

                foreach (var endpointDispatcher in dispatcher.Endpoints)
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new Proxy());
            }
        }

    }
}
