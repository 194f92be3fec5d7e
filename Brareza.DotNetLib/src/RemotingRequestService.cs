using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Profiling;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;


namespace Brareza.DotNetLib
{
    /// <summary>
    /// Defines a public abstract object that controls the creation, management, and disposal of remoting request services.
    /// </summary>
    public abstract class RemotingRequestServiceBase: MarshalByRefObject, IDisposable
    {
        #region Construction

        /// <summary>
        /// Initializes an instance of the <see cref="RemotingRequestServiceBase"/> class
        /// with the specified parameters.
        /// </summary>
        /// <param name="name">The name of the remoting request service to create.</param>
        /// <param name="container">The reference to the service logic container.</param>
        /// <exception cref="ArgumentException">The argument '<paramref name="name"/>' is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The specified name is <see langword="null"/> or an empty string.</exception>
        /// <exception cref="ArgumentNullException">The argument '<paramref name="container" />' is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The service type is not specified.</exception>
        protected RemotingRequestServiceBase(string name, IRemotingRequestServiceLogic container)
        {
            if (string.IsNullOrEmpty(name))
            {
                 throw new ArgumentException("The argument 'name' is " + (name == null? "null." : "empty."));
            }
            #pragma warning disable 618
            if (GetServiceType(container) == null)
            {
                throw new ArgumentException("The service type is not specified.");
            }
            #pragma warning restore 618

            Name = name;
            Container = container;
        }

        /// <summary>
        /// Gets the type of the service from the service logic container.
        /// </summary>
        /// <param name="container">The reference to the service logic container.</param>
        /// <exception cref="ArgumentNullException">The argument '<paramref name="container" />' is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The service type is not specified.</exception>
        /// <exception cref="ArgumentException">Invalid service type.</exception>
        [Obsolete("After the release 7.5 SP1 when merging of 'Brareza.DotNetLib.RemotingRequestServiceBase' and 'Brareza.DotNetLib.RemotingRequestService' is completed, need to update the condition 'typeof(RemotingRequestService).IsAssignableFrom(st)' and an exception message.")]
        internal static Type GetServiceType(IRemotingRequestServiceLogic container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            Type st = container.GetServiceType();
            if (st == null)
            {
                throw new ArgumentException("The service type is not specified. The method 'container.GetServiceType()' has returned the value null.");
            }
            if (!(typeof(RemotingRequestService).IsAssignableFrom(st)))
            {
                throw new ArgumentException("Invalid service type. The method 'container.GetServiceType()' has returned a type object which is not assignable to the type 'Brareza.DotNetLib.RemotingRequestService'.");
            }
            return st;
        }
        #endregion

        /// <summary>
        /// Gets the name of the remoting request service.
        /// </summary>
        protected string Name { get; private set; }

        /// <summary>
        /// Gets the reference to the service logic container.
        /// </summary>
        private IRemotingRequestServiceLogic Container { get; set; }

        #region Protected Methods

        /// <summary>
        /// Releases the resources used by the remoting request service.
        /// </summary>
        /// <param name="disposing">Indicates the invokation method: by the 'Dispose' method of the object or by the 'Finalize' method.</param>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Gets the remoting request delegate associated to the specified service.
        /// </summary>
        /// <param name="service">The name of the service to retrieve its remoting request delegate.</param>
        /// <returns>
        /// The remoting request delegate associated to the specified service;
        /// <see langword="null"/> if the object represented by the property <see cref="RemotingRequestServiceBase.Container"/> is <see langword="null"/>.</returns>
        /// <exception cref="Exception"/>
        /// <exception cref="Exception"/>
        protected RemotingRequestDelegate GetService(string service)
        {
            if (Container == null)
            {
                return null;
            }
            return Container.GetService(service);
        }
        #endregion
        #region IDisposable Members

        /// <summary>
        /// Destroys the current <see cref="RemotingRequestServiceBase" /> object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }


    /// <summary>
    /// Represents a remoting request service object.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [Guid("884F4933-62FF-40bc-AF26-066D43CC51BD")]
    [Obsolete("Will be made abstract, merged with 'RemotingRequestServiceBase', and the attribute 'ServiceBehavior' will be removed after the release 7.5 SP1.")]
    public class RemotingRequestService: RemotingRequestServiceBase, IRemotingRequestService
    {
        #region Construction

        /// <summary>
        /// Initializes an instance of the <see cref="RemotingRequestService"/> class
        /// with the specified parameters.
        /// </summary>
        /// <param name="name">The name of the specified remoting request service to create.</param>
        /// <param name="container">The reference to the service logic container.</param>
        /// <exception cref="ArgumentException">The argument '<paramref name="name" />' is <see langword="null" /> or <see cref="String.Empty" />.</exception>
        /// <exception cref="ArgumentException">The argument '<paramref name="container" />' is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">The service type is not specified.</exception>
        /// <exception cref="ArgumentException">Invalid service type.</exception>
        public RemotingRequestService(string name, IRemotingRequestServiceLogic container)
        : base(name, container)
        {
        }
        #endregion

        #region Subtypes / Interfaces

        #region class CreateRetry
        private class CreateRetry
        {
            public override string ToString()
            {
                return "name='" + Name + "', retry=[" + CurrentRetry + " / " + MaxRetries + "]";
            }
            public RemotingRequestService Service;
            public string Name;
            public int CurrentRetry;
            public int MaxRetries = 12;
            public bool CanRetry { get { return CurrentRetry < MaxRetries; } }
        }
        #endregion
        #endregion

        #region Constants

        private const string LogSource = "RemotingRequestService";

        #endregion

        #region Fields

        /// <summary>
        /// Contains hosting services.
        /// </summary>
        private static readonly Dictionary<string, IRemotingRequestService> HostedServices =
            new Dictionary<string, IRemotingRequestService>(4);

        #endregion

        /// <summary>
        /// The host of this service.
        /// </summary>
        private ServiceHost _host;
        #region Methods
        #region Public Methods


        private static void CreateRetryProc(object state)
        {
            CreateRetry cr = state as CreateRetry;
            try
            {
                CreateEntryCore(cr);
            }
            catch
            {
                Environment.Exit(1);
            }

        }

        private static void CreateEntryCore(CreateRetry retry)
        {
            using (SellarixCodeProfiler profiler = SellarixCodeProfiler.StartProfiling(LogSource, "CreateEntryCore"))
            {
                if (profiler != null)
                    profiler.Attach("retry", retry);

                try
                {
                    if (retry == null)
                        throw new ArgumentNullException("retry");

                    if (retry.CurrentRetry > 0)
                    {
                        TimeSpan left = TimeSpan.FromSeconds(retry.CurrentRetry * 5);
                        SellarixLog.ReportWarningWithSource(LogSource, "Sleeping for " + left + " before attempting to create remote request service: " + retry.Name + " ...");
                        SellarixPerformance.Sleep(left, true);
                    }
                    ServiceHost host = new ServiceHost(retry.Service);
                    host.Open();
                    retry.Service._host = host;
                    if (retry.CurrentRetry > 0)
                    {
                        SellarixLog.ReportInformationalWithSource(LogSource, "Remote request service was successfully created: " + retry.Name + " in " + retry.CurrentRetry + " retries.");
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (ex.IsShutdownException())
                        throw;

                    string msgtest = "Failed to create remoting request service: " + (retry != null? retry.ToString() : "<null>");
                    if (retry != null)
                    {
                        if (retry.CanRetry && !SellarixPerformance.IsShuttingDown)
                        {
                            retry.CurrentRetry++;
                            SellarixLog.ReportWarningWithSource(LogSource, msgtest + "\n\nScheduling for next retry ...\n\n" + ex);
                            ThreadPool.QueueUserWorkItem(CreateRetryProc, retry);
                            return;
                        }
                        msgtest += "\nMaximum number of retries reached or services shutting down, service creation aborted.";
                        CloseHostSafely(retry);
                    }
                    SellarixLog.ReportException(ex, msgtest);
                    throw;
                }
            }
        }

        private static void CloseHostSafely(CreateRetry retry)
        {
            try
            {
                if (retry.Service._host == null || retry.Service._host.State == CommunicationState.Closed)
                    return;
                try
                {
                    retry.Service._host.Close();
                }
                catch
                {
                    retry.Service._host.Abort();
                }
            }
            catch
            {
            }
        }

        private static IRemotingRequestService Create(string name, IRemotingRequestServiceLogic container)
        {
            using (SellarixCodeProfiler profiler = SellarixCodeProfiler.StartProfiling(LogSource, "Create"))
            {
                if (profiler != null)
                    profiler.Attach("name", name);

                SellarixLog.ReportInformationalWithSource(LogSource, "Creating remoting request service: " + name);
                #pragma warning disable 618
                Type type = GetServiceType(container);
                if (type == null)
                {
                    throw new ArgumentException("The service type is not specified.");
                }
                #pragma warning restore 618
                RemotingRequestService instance = (RemotingRequestService)Activator.CreateInstance(type, name, container);
                CreateRetry retry = new CreateRetry { Service = instance, Name = name, MaxRetries = 5 };
                try
                {
                    CreateEntryCore(retry);
                }
                catch (Exception)
                {
                    instance.Dispose();
                    throw;
                }
                return instance;
            }
        }

        public static IRemotingRequestService Create(string name, IRemotingRequestServiceLogic container, bool throwExisting)
        {
            using (SellarixCodeProfiler profiler = SellarixCodeProfiler.StartProfiling(LogSource, "Create"))
            {
                if (profiler != null)
                    profiler.Attach("name", name);

                try
                {
                    lock (HostedServices)
                    {
                        IRemotingRequestService service;
                        if (HostedServices.TryGetValue(name, out service))
                        {
                            string msg = "Remoting request service already registered: " + name;
                            if (throwExisting)
                                throw new InvalidOperationException(msg);

                            SellarixLog.ReportWarningWithSource(LogSource, msg);
                            return service;
                        }
                        service = Create(name, container);
                        HostedServices[name] = service;
                        if (HostedServices.Count == 1)
                        {
                            SubscribeForShutdown();
                        }
                        if ((LogHelper.General > 0) && (SellarixLog.IsProfile))
                        {
                            SellarixLog.ReportProfileWithSource(LogSource, "Created remoting request service: " + name);
                        }
                        return service;
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (ex.IsShutdownException())
                        throw;

                    SellarixLog.ReportException(ex, "Failed to create service host: " + name);
                    throw;
                }
            }
        
        }

        internal static void Remove(string name)
        {
            using (SellarixCodeProfiler profiler = SellarixCodeProfiler.StartProfiling(LogSource, "Remove"))
            {
                if (profiler != null)
                    profiler.Attach("name", name);

                IRemotingRequestService service = null;
                try
                {
                    lock (HostedServices)
                    {
                        if (HostedServices.TryGetValue(name, out service))
                        {
                            HostedServices.Remove(name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SellarixLog.ReportException(ex, "Failed to remove service host: " + name);
                    throw;
                }
                finally
                {
                    SafeOps.SafeDispose(ref service);
                }
            }
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Unregisters the service and closes its host.
        /// </summary>
        /// <param name="disposing">Indicates the invokation method: by the 'Dispose' method of the object or by the 'Finalize' method.</param>
        protected override void Dispose(bool disposing)
        {
            using (SellarixCodeProfiler profiler = SellarixCodeProfiler.StartProfiling(GetType().Name, "Dispose"))
            {
                lock (HostedServices)
                {
                    HostedServices.Remove(Name);
                }
                if (_host != null)
                {
                    SellarixLog.ReportInformationalWithSource(LogSource, "Closing remoting request service: " + Name + SellarixPerformance.ShutdownSuffix);
                    SafeOps.SafeDispose(ref _host);
                }
            }
        }

        private static void SubscribeForShutdown()
        {
            try
            {
                AppDomain.CurrentDomain.DomainUnload += OnShutdown;
                AppDomain.CurrentDomain.ProcessExit += OnShutdown;
            }
            catch
            { }
        }
        private static void OnShutdown(object sender, EventArgs e)
        {
            try
            {
                if (HostedServices.Count <= 0)
                    return;
                List<IRemotingRequestService> copy;
                lock (HostedServices)
                {
                    copy = HostedServices.Count <= 0? null : HostedServices.Values.ToList();
                }
                if (copy != null)
                {
                    foreach (IRemotingRequestService service in copy)
                    {
                        IDisposable disposable = service as IDisposable;
                        SafeOps.SafeDispose(ref disposable);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// The method is not in use since 7.5 SP1.
        /// </summary>
        /// <param name="service">The service name.</param>
        /// <param name="xml">The request parameters in XML format.</param>
        /// <returns>The serialized response data.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        [Obsolete("Not in use since 7.5 SP1. Please, use HandleRequest instead.")]
        string IRemotingRequestService.ServeRequest(string service, string xml)
        {
            try
            {
                RemotingRequestDelegate hndlr = GetService(service);
                if (hndlr == null)
                {
                    throw new InvalidOperationException("Unable to resolve service handler for service: " + service);
                }
                Hashtable incoming = FromXml(xml, /*createOnEmpty=*/true);
                Hashtable outgoing;
                hndlr(incoming, out outgoing);
                return ToXml(outgoing);
            }
            catch (Exception ex)
            {
                SellarixLog.ReportExceptionWithSource(Name, ex, "Failed to serve request: '{0}', length={1}\n\n{2}.", service, xml != null? xml.Length : 0, xml);
                Hashtable response = new Hashtable();
                response["ResultCode"] = (int)ResultCode.Failed;
                return ToXml(response);
            }
        }
        [Obsolete("Not in use since 7.5 SP1.")]
        private static string ToXml(Hashtable result)
        {
            if ((result != null) && (result.Count > 0))
            {
                StringBuilder sb = new StringBuilder(result.Count*256);
                using (StringWriter sw = new StringWriter(sb))
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    XmlObjectFormatter.ToXml(writer, result);
                }
                return sb.ToString();
            }
            return String.Empty;
        }

        [Obsolete("Not in use since 7.5 SP1.")]
        private static Hashtable FromXml(string xml, bool createOnEmpty)
        {
            Hashtable result;
            if (String.IsNullOrEmpty(xml))
            {
                result = null;
            }
            else
            {
                result = xml.FromXml(XmlObjectFormatter.FromXml) as Hashtable;
            }
            if (result == null)
            {
                if (!createOnEmpty)
                {
                    return null;
                }
                result = new Hashtable();
            }
            return result;
        }
        #endregion
        #region Operation Contracts

        #region IRemotingRequestService interface implementation

        /// <summary>
        /// Handles the received service request.
        /// </summary>
        /// <param name="service">The name of the service to handle.</param>
        /// <param name="parameters">The service request parameters.</param>
        /// <exception cref="InvalidOperationException">
        /// Unable to resolve service handler for service: <paramref name="service"/>
        /// </exception>
        /// <exception cref="Exception" />
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        Hashtable IRemotingRequestService.HandleRequest(string service, Hashtable parameters)
        {
            using (SellarixCodeProfiler profiler = SellarixCodeProfiler.StartProfiling(LogSource, service))
            using (RemotingRequestServiceContext.CurrentContext svcContext =
                RemotingRequestServiceContext.GetContext(service, parameters))
            {
                if ((profiler != null) && (parameters != null))
                {
                    profiler.Attach("source", parameters["resourceGuid"]);
                }
                try
                {
                    RemotingRequestDelegate hndlr = GetService(service);
                    if (hndlr == null)
                    {
                        throw new InvalidOperationException("Unable to resolve service handler for service: " + service);
                    }
                    Hashtable outgoing;
                    hndlr(parameters, out outgoing);
                    return outgoing;
                }
                catch (FaultException<OperationFaultDetails>)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    SellarixLog.ReportExceptionWithSource(Name, ex, "Failed to handle request to a service: " + svcContext);
                    throw new FaultException<OperationFaultDetails>(
                        new OperationFaultDetails
                        {
                            Code = OperationFaultCode.FailedServerGeneralFailure,
                            InnerException = ex.ExceptionMessage()
                        }, string.Empty
                        );
                }
            }
        }
        #endregion
        #endregion
        #region Endpoint Implementation

        [GeneratedCode("System.ServiceModel", "3.0.0.0")]
        [DebuggerStepThrough]
        public class XmlCallClient : ClientBase<IRemotingRequestService>
        {
            internal XmlCallClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
            {
            }

            public Hashtable SendRequest(string service, Hashtable parameters)
            {
                return Channel.HandleRequest(service, parameters);
            }

            public Hashtable HandleRequest(string service, Hashtable parameters)
            {
                return Channel.HandleRequest(service, parameters);
            }
        }

        internal static XmlCallClient Create(string endpointConfigurationName)
        {
            return new XmlCallClient(endpointConfigurationName);
        }
        #endregion
        #endregion
    }
}
