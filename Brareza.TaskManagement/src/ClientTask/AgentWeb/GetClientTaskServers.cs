/*
 * Answers an agent's request for the task servers it may use by writing an XML list of servers,
 * which goes out as is or encrypted and Base64-encoded depending on the agent's trust state.
 * WriteResponse hands the work to the static WriteResponseImplementation, which reaches request
 * data and server lookups only through IGetClientTaskServersInfoProvider, an interface the handler
 * implements over its own Request and NS services. The static pipeline runs in a fixed order:
 * PrepareResource reads the resource guid, the shares flag and the agent's IPs; PrepareServers
 * loads all active servers and those matched to the resource; FilterServers intersects them and
 * applies fallbacks; WriteResponseXml writes one element per server. Requests carrying the secure
 * gateway header are treated as internet requests and follow separate selection rules.
 */
namespace Brareza.TaskManagement.ClientTask.AgentWeb
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml;
    using System.Xml.Linq;

    using Brareza.Common.Collections.Generic;
    using Brareza.DotNetLib.Logging;
    using Brareza.DotNetLib.Threading;
    using Brareza.NS;
    using Brareza.NS.AgentManagement;
    using Brareza.NS.Configuration;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.Security;
    using Brareza.NS.StandardItems.SiteServer;
    using Brareza.TaskManagement.ClientTask.SiteServer;
    using Brareza.TaskManagement.Common.ClientTask.SiteServer;
    using Brareza.TaskManagement.Common.Performance;
    using Brareza.TaskManagement.Data;

    /// <summary>
    /// HttpHandler for AClient requests that show what servers can run a given client task
    /// </summary>
    public class GetClientTaskServers : BaseAgentXmlHttpHandler, IGetClientTaskServersInfoProvider
    {
        #region Private Constants

        /// <summary>
        /// Class name passed as the source tag to the traces this handler reports with
        /// ReportTraceWithSource.
        /// </summary>
        private static readonly string LoggingSource = typeof(GetClientTaskServers).Name;

        #endregion Private Constants

        #region Private Statics

        /// <summary>
        /// Count and per-second counters, both incremented once per request at the start of
        /// WriteResponse, and only while NS web call counters are enabled.
        /// </summary>
        private static readonly ICollection<PerfCounterDescriptor> PerfCounterDescrsGetTaskItems =
            new Collection<PerfCounterDescriptor>
            {
                PerfCounterDescrsNsWebCalls.HttpHandlerGetClientTaskServersCount,
                PerfCounterDescrsNsWebCalls.HttpHandlerGetClientTaskServersPerSecond
            };

        /// <summary>
        /// Written as both the resource and guid attribute of every server element, so only name,
        /// shares, ports and activeTask carry per-server data.
        /// </summary>
        private static readonly string EmptyGuidString = Guid.Empty.ToString();
        /// <summary>
        /// Culture-invariant text of true, used as the activeTask value; the attribute is left out
        /// entirely when the server has no active job.
        /// </summary>
        private static readonly string InvariantTrue = true.ToString(CultureInfo.InvariantCulture);

        #endregion Private Statics

        #region IGetClientTaskServersInfoProvider

        /// <summary>
        /// Returns the named value from the ASP.NET Request.Params collection of the current
        /// request, which merges query string, form, cookie and server variable values.
        /// </summary>
        string IGetClientTaskServersInfoProvider.Params(string parameterName)
        {
            return Request.Params[parameterName];
        }

        string IGetClientTaskServersInfoProvider.RequestType
        {
            get { return Request.RequestType; }
        }

        Stream IGetClientTaskServersInfoProvider.InputStream
        {
            get { return Request.InputStream; }
        }

        NameValueCollection IGetClientTaskServersInfoProvider.Headers
        {
            get { return Request.Headers; }
        }

        long IGetClientTaskServersInfoProvider.ContentLength
        {
            get { return Request.ContentLength; }
        }

        /// <summary>
        /// Servers whose name is null or empty are dropped here, so FilterServers, which intersects
        /// against this list, treats them as inactive and never returns them.
        /// </summary>
        List<KeyValuePair<Guid, string>> IGetClientTaskServersInfoProvider.GetAllActiveTaskServers()
        {
            return ClientTaskServersHelper.GetTaskServers().Where(kvp => !string.IsNullOrEmpty(kvp.Value)).ToList();
        }

        bool IGetClientTaskServersInfoProvider.CheckClientActiveJobs(Guid resourceGuid, Guid taskServerGuid)
        {
            return ClientTaskServersHelper.CheckClientActiveJobs(resourceGuid, taskServerGuid);
        }

        /// <summary>
        /// Sets up security context data only when none exists yet, and the finally block frees it
        /// only in that case, so a caller that already holds context keeps it after this returns.
        /// Internet requests get the servers assigned to internet sites for the resource and ignore
        /// ipList; all other requests get servers located from the agent's IPs.
        /// </summary>
        List<KeyValuePair<Guid, string>> IGetClientTaskServersInfoProvider.GetTaskServersForResource(Guid resourceGuid, Brareza.Common.Collections.Generic.ISet<IPAddress> ipList, NameValueCollection headers)
        {
            bool isRawContextNew = SecurityContextManager.IsRawContextDataEmpty();

            if (isRawContextNew)
            {
                SecurityContextManager.SetContextData();
            }

            try
            {
                TaskServiceController taskSiteServiceController = Item.GetItem<TaskServiceController>(TaskServiceController.TaskServiceGuid);
                var servers = new List<KeyValuePair<Guid, string>>();

                // There are 2 sets of task servers set up by admin: 
                // 1. serving only internet agents (internet sites)
                // 2. serving only non Internet clients  (not internet sites)

                if (CheckInternetRequest(headers))
                {   // get list of servers from internet network set for an agent
                    // Materialized with ToList so Count can be checked without running the lookup
                    // twice.
                    List<KeyValuePair<Guid, string>> serversOnInternet = SiteServiceLocator.GetSiteServersForInternet(resourceGuid, taskSiteServiceController).ToList();

                    if (serversOnInternet.Count <= 0)
                    {   // no yet assigned internet servers for this agent, so let's return default ones for internet - servers in proximity to NS
                        // Falls back to servers near the NS by passing the NS host's own IPs
                        // instead of the agent's ipList, and logs the chosen servers as a warning.
                        List<KeyValuePair<Guid, string>> serversInProximity = SiteServiceLocator.GetSiteServers(resourceGuid, new Set<IPAddress>(Server.HostIPs), taskSiteServiceController).ToList();
                        SellarixLog.ReportWarning(BuildMessage("There was no assigned task servers for Internet Sites, using servers near NS ({0}):".InvariantFormat(serversInProximity.Count), serversInProximity), null);
                        servers.AddRange(serversInProximity);
                    }
                    else
                    {
                        servers.AddRange(serversOnInternet);
                    }
                }
                else
                {
                    // this is not an internet agent, we can return list of all task servers serving this agent
                    IEnumerable<KeyValuePair<Guid, string>> serversInProximity = SiteServiceLocator.GetSiteServers(resourceGuid, ipList, taskSiteServiceController);
                    servers.AddRange(serversInProximity);
                }

                return servers;
            }
            finally
            {
                if (isRawContextNew)
                {
                    SecurityContextManager.FreeContextData();
                }
            }
        }

        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use next properties to obtain required NS information: Brareza.NS.Server.HostName; Brareza.NS.Configuration.Core.NSResourceGuid")]
        KeyValuePair<Guid, string> IGetClientTaskServersInfoProvider.NsResource
        {
            get { return new KeyValuePair<Guid, string>(Core.NSResourceGuid, Server.HostName); }
        }

        /// <summary>
        /// Reads from the capacity cache rather than the database; the value becomes the shares
        /// attribute of each server element.
        /// </summary>
        public int GetAvailableCapacity(Guid id)
        {
            return TaskServerAvailableCapacityCache.GetAvailableCapacity(id);
        }

        WebPorts IGetClientTaskServersInfoProvider.GetTaskServerPorts(Guid taskServerGuid)
        {
            // A missing port row gives a WebPorts with both ports null, which makes
            // WriteResponseXml omit both port attributes for that server.
            Brareza.TaskManagement.DAL.TaskServerPortRow taskServerPorts = Brareza.NS.DataAccessLayer.DataAccessLayer<Brareza.TaskManagement.DAL.TaskManagementDal>.Instance.GetClientTaskServerPortsRow(taskServerGuid);
            return new WebPorts
            {
                HttpPort = taskServerPorts == null ? null : taskServerPorts.HttpPort,
                HttpsPort = taskServerPorts == null ? null : taskServerPorts.HttpsPort
            };
        }

        #endregion IGetClientTaskServersInfoProvider

        /// <summary>
        /// ASP.NET may reuse one instance for many requests; the handler keeps only static fields
        /// and reads per-request data through the base class's Request.
        /// </summary>
        public override bool IsReusable {
            get { return true; }
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
            // Counted before any work, so requests that later fail or return early are still
            // counted.
            if (PerfCounterHelper.NsWebCallsEnabled)
                PerfCounterHelper.Increment(PerfCounterDescrsGetTaskItems);

            // the ResourceGuid property can access the database, as such we call it prior to getting the database object
            Guid resourceGuid = ResourceGuid;

            string serverListText;
            byte[] encryptedText;

            using (var adminContext = AdminDatabaseContext.GetTopContext()) // top context, in case this implies executing stored procedures
            {
                // Builds the whole XML into a string first, passing this handler as the provider;
                // if PrepareResource fails the string may be empty because nothing was written.
                serverListText = StringBuilderCache.ToXml(xwr => WriteResponseImplementation(xwr, this));

                // Legacy agents get the plain XML and the method returns early, so neither the
                // encryption nor the raw custom attribute below applies to them.
                if (AgentDataProtection.GetAgentTrustState(resourceGuid) == AgentDataProtection.AgentTrustState.Legacy )
                {   // encryption disabled (legacy)
                    wr.WriteRaw(serverListText);
                    // Level 1 of client registration logging records only the message, level 2 or
                    // above also appends the full server list XML.
                    if (LogHelper.ClientRegistration > 0 && SellarixLog.IsTrace)
                    {
                        SellarixLog.ReportTraceWithSource(LoggingSource, "Agent {0} is legacy, returning list of task servers in plain text.".InvariantFormat(resourceGuid) + (LogHelper.ClientRegistration > 1 ? "\n" + serverListText : null));
                    }
                    return;
                }

                // An empty list is replaced by a single space so encryption always receives at
                // least one byte; the UTF-8 bytes are encrypted for this resource without a
                // signature.
                encryptedText = AgentDataProtection.EncryptPolicyContent(resourceGuid, System.Text.Encoding.UTF8.GetBytes(!string.IsNullOrEmpty(serverListText) ? serverListText : " "), addSignature: false);
            }

            // write in Base64
            wr.WriteRaw(Convert.ToBase64String(encryptedText));
            this.CustomAttributes["raw"].Enabled = true; // tell our base class we've provided the content in raw form
            // The trace logs the plain XML from before encryption, not the Base64 text that was
            // sent.
            if (LogHelper.ClientRegistration > 0 && SellarixLog.IsTrace)
            {
                SellarixLog.ReportTraceWithSource(LoggingSource, "Agent {0} supports encryption, returning encrypted list of task servers.".InvariantFormat(resourceGuid) + (LogHelper.ClientRegistration > 1 ? "\n" + serverListText : null));
            }
        }

        /// <summary>
        /// Writes response.
        /// </summary>
        /// <param name="wr">The wr.</param>
        /// <param name="infoProvider">The infoProvider.</param>
        /// <remarks>
        /// to allow for unit tests
        /// </remarks>
        internal static void WriteResponseImplementation(XmlTextWriter wr, IGetClientTaskServersInfoProvider infoProvider)
        {
            Guid resourceGuid;
            bool includeShare;
            Brareza.Common.Collections.Generic.ISet<IPAddress> ipList;
            // When the agent's IP data can't be read, the method writes nothing at all, not even
            // an empty servers element.
            if (!PrepareResource(infoProvider, out resourceGuid, out includeShare, out ipList))
            {
                return;
            }

            List<KeyValuePair<Guid, string>> taskServersForResource;
            // Returns all active servers and, through the out parameter, the servers matched to
            // the resource; both lists are needed by FilterServers.
            List<KeyValuePair<Guid, string>> allActiveTaskServers = PrepareServers(resourceGuid, infoProvider, ipList, out taskServersForResource);

            IList<KeyValuePair<Guid, string>> taskServersFiltered = FilterServers(resourceGuid, infoProvider, taskServersForResource, allActiveTaskServers);

            WriteResponseXml(wr, resourceGuid, infoProvider, taskServersFiltered, includeShare);
        }

        /// <summary>
        /// Writes a servers element with one server child per entry, in list order. For example a
        /// server named TS1 with HTTP port 80, no HTTPS port and an active job for this agent
        /// yields a server element with name TS1, both guid attributes, httpPort 80 and activeTask
        /// True.
        /// </summary>
        private static void WriteResponseXml(XmlWriter wr, Guid resourceGuid, IGetClientTaskServersInfoProvider infoProvider, IList<KeyValuePair<Guid, string>> taskServers, bool includeShare)
        {
            wr.WriteStartElement("servers");
            
            foreach (KeyValuePair<Guid, string> server in taskServers)
            {
                wr.WriteStartElement("server");
                wr.WriteAttributeString("name", server.Value);
                wr.WriteAttributeString("resource", EmptyGuidString);
                wr.WriteAttributeString("guid", EmptyGuidString);

                // Capacity is only reported for POST requests whose shares parameter was exactly
                // 1; GET requests never receive a shares attribute.
                if (infoProvider.RequestType == "POST")
                {
                    if (includeShare)
                    {
                        wr.WriteAttributeString("shares", infoProvider.GetAvailableCapacity(server.Key).ToString(CultureInfo.InvariantCulture));
                    }
                }

                // http ports for this server
                WebPorts webPorts = infoProvider.GetTaskServerPorts(server.Key);

                // Each port attribute is written only when a value exists, using invariant culture
                // so the number carries no group separators.
                if (webPorts.HttpPort != null)
                {
                    wr.WriteAttributeString("httpPort", webPorts.HttpPort.Value.ToString(CultureInfo.InvariantCulture));
                }

                if (webPorts.HttpsPort != null)
                {
                    wr.WriteAttributeString("httpsPort", webPorts.HttpsPort.Value.ToString(CultureInfo.InvariantCulture));
                }

                // Queried per server for this resource; the attribute is added only on a true
                // result.
                if (infoProvider.CheckClientActiveJobs(resourceGuid, server.Key))
                    wr.WriteAttributeString("activeTask", InvariantTrue);

                wr.WriteEndElement(); // </server>
            }
            
            wr.WriteEndElement(); // </servers>
        }

        /// <summary>
        /// Keeps the servers matched to the resource that also appear in the active list, in the
        /// order of the matched list, taking the entry from the active list. Example: matched {A,B}
        /// and active {B,C} give [B]. If that leaves nothing, internet requests and resources with
        /// no matched servers at all get every active server: matched {} and active {B,C} give
        /// [B,C]. A non-internet agent whose matched servers are all inactive gets an empty list.
        /// </summary>
        private static IList<KeyValuePair<Guid, string>> FilterServers(
            Guid resourceGuid,
            IGetClientTaskServersInfoProvider infoProvider,
            ICollection<KeyValuePair<Guid, string>> taskServersForResource,
            List<KeyValuePair<Guid, string>> allActiveTaskServers)
        {
            // Check if all servers for this resource are active
            var serversForResource = new List<KeyValuePair<Guid, string>>(4);
            // Duplicate entries in the matched list produce duplicate entries in the result,
            // because each one is searched separately and the inner break stops only at the first
            // match.
            foreach (KeyValuePair<Guid, string> serverFromIp in taskServersForResource)
            {
                foreach (KeyValuePair<Guid, string> serverActive in allActiveTaskServers)
                {
                    if (serverFromIp.Key == serverActive.Key)
                    {
                        serversForResource.Add(serverActive);
                        break;
                    }
                }
            }
            if (LogHelper.ClientRegistration > 1 && SellarixLog.IsTrace)
            {
                if (serversForResource.Count <= 0)
                {
                    SellarixLog.ReportTraceWithSource(LoggingSource, "No Tasks Servers for Agent {0} after filtering.".InvariantFormat(resourceGuid));
                }
                else
                {
                    SellarixLog.ReportTraceWithSource(LoggingSource, BuildMessage("Task Servers for Agent {0} after filtering ({1}):".InvariantFormat(resourceGuid, serversForResource.Count), serversForResource));
                }
            }

            // Return a list of all the task servers, excluding routers, in case Agent IPs could not be resolved
            if (serversForResource.Count == 0)
            {
                bool isInternetRequest = CheckInternetRequest(infoProvider.Headers);
                if (LogHelper.ClientRegistration > 0 && SellarixLog.IsTrace)
                {
                    SellarixLog.ReportTraceWithSource(LoggingSource, "Request came from Agent {0}: CEM = {1}".InvariantFormat(resourceGuid, isInternetRequest));
                }
                // For backwards compatibility, only return active servers on the CURRENT sub-net
                // for current CEMs (Incapsulla)
                if (isInternetRequest || taskServersForResource.Count <= 0)
                {
                    // Assigns the same list object, not a copy, so the caller receives the list
                    // built by PrepareServers.
                    serversForResource = allActiveTaskServers;
                    if (LogHelper.ClientRegistration > 0 && SellarixLog.IsTrace)
                    {
                        SellarixLog.ReportTraceWithSource(LoggingSource, "Returning list of all ({0}) active Task Servers to Agent {1}".InvariantFormat(serversForResource.Count, resourceGuid));
                    }
                }
            }
            // Warns only when the request comes from the NS's own resource and the final list is
            // empty; other agents with no servers get no warning here.
            if (serversForResource.Count == 0 && Core.NSResourceGuid == resourceGuid)
            {   // if there are no servers at all (very first installation, with fresh DB) and there is no SMA installed, there will be no externally connected servers and the below warning is quite usless
                SellarixLog.ReportWarning("There are no registered Task Services on the SMP. This is expected in case of new SMP installation - the local SMA installed on the same machine as NS needs some time to register on the NS. If this issue persists for long time, check Site Server settings and troubleshoot SMA functionality on the NS (make sure it can send basic inventory and receive policy updates). Make sure at least one Task Server is deployed.", null);
            }
            return serversForResource;
        }

        /// <summary>
        /// Formats a log message as the header line followed by one line per server, written as its
        /// name followed by its guid in parentheses.
        /// </summary>
        private static string BuildMessage(string header, IEnumerable<KeyValuePair<Guid, string>> servers)
        {
            using (var sb = StringBuilderCache.Get(512))
            {
                sb.AppendLine(header);
                foreach (KeyValuePair<Guid, string> server in servers)
                {
                    sb.AppendLine(" {0} ({1})".InvariantFormat(server.Value, server.Key));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same layout as the server overload, with one indented line per IP address.
        /// </summary>
        private static string BuildMessage(string header, IEnumerable<IPAddress> ips)
        {
            using (var sb = StringBuilderCache.Get(512))
            {
                sb.AppendLine(header);
                foreach (IPAddress ip in ips)
                {
                    sb.AppendLine(" " + ip);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Calls GetAllActiveTaskServers before GetTaskServersForResource, passing along the
        /// provider's own headers so the internet check sees the request headers. Level 1 logging
        /// traces the active servers and level 2 the matched servers.
        /// </summary>
        private static List<KeyValuePair<Guid, string>> PrepareServers(
            Guid resourceGuid,
            IGetClientTaskServersInfoProvider infoProvider,
            Brareza.Common.Collections.Generic.ISet<IPAddress> ipList,
            out List<KeyValuePair<Guid, string>> taskServersForResource)
        {
            List<KeyValuePair<Guid, string>> allActiveTaskServers = infoProvider.GetAllActiveTaskServers();

            if (LogHelper.ClientRegistration > 0 && SellarixLog.IsTrace)
            {
                int num = allActiveTaskServers.Count;
                if (num <= 0)
                {
                    SellarixLog.ReportTraceWithSource(LoggingSource, "No active Tasks Servers found while serving request from Agent {0}".InvariantFormat(resourceGuid));
                }
                else
                {
                    SellarixLog.ReportTraceWithSource(LoggingSource, BuildMessage("Active Task Servers ({0}):".InvariantFormat(num), allActiveTaskServers));
                }
            }

            taskServersForResource = infoProvider.GetTaskServersForResource(resourceGuid, ipList, infoProvider.Headers);

            if (LogHelper.ClientRegistration > 1 && SellarixLog.IsTrace)
            {
                int num = taskServersForResource.Count;
                if (num <= 0)
                {
                    SellarixLog.ReportTraceWithSource(LoggingSource, "No Tasks Servers offered to Agent {0} based on its IPs.".InvariantFormat(resourceGuid));
                }
                else
                {
                    SellarixLog.ReportTraceWithSource(LoggingSource, BuildMessage("Task Servers offered to Agent {0} based on it's IPs ({1}):".InvariantFormat(resourceGuid, num), taskServersForResource));
                }
            }
            return allActiveTaskServers;
        }

        /// <summary>
        /// Returns false only when the agent's IPs can't be read; the failure is logged as a
        /// warning and ipList is set to null. Parsing resourceGuid sits outside the try block, so a
        /// missing or badly formed resourceGuid throws out of this method instead of returning
        /// false.
        /// </summary>
        private static bool PrepareResource(IGetClientTaskServersInfoProvider infoProvider, out Guid resourceGuid, out bool includeShare, out Brareza.Common.Collections.Generic.ISet<IPAddress> ipList)
        {
            resourceGuid = new Guid(infoProvider.Params("resourceGuid"));
            // Only the exact string 1 enables shares; values such as true or 2 leave it off.
            includeShare = !string.IsNullOrEmpty(infoProvider.Params("shares")) && infoProvider.Params("shares").Equals("1");

            if (LogHelper.ClientRegistration > 0 && SellarixLog.IsTrace)
            {
                SellarixLog.ReportTraceWithSource(LoggingSource, "Agent requests list of Task Servers: "+resourceGuid+" (include share="+includeShare+")");
            }

            try
            {
                ipList = ReadIpListFromAgentXml(infoProvider, resourceGuid);
                if (LogHelper.ClientRegistration > 1 && SellarixLog.IsTrace)
                {
                    SellarixLog.ReportTraceWithSource(LoggingSource, BuildMessage("Resolved IPs for Agent {0} ({1}):".InvariantFormat(resourceGuid, ipList.Count), ipList));
                }
            }
            catch (Exception exc)
            {
                if (LogHelper.ClientRegistration > 0 && SellarixLog.IsTrace)
                {
                    SellarixLog.ReportTrace(SellarixLog.ExceptionMessage("Write response failed.", exc));
                }
                SellarixLog.ReportWarning("It was not possible to read POST data from agent {0}. ".InvariantFormat(resourceGuid)
                    + "This is expected behaviour when agent changed the network or network related issue just happened. Situation will be resolved when agent will retry to get list of task servers next time.", null);
                ipList = null;
                return false;
            }

            return true;
        }

        private static Brareza.Common.Collections.Generic.ISet<IPAddress> ReadIpListFromAgentXml(IGetClientTaskServersInfoProvider infoProvider, Guid resourceGuid)
        {
            // Get IP address from agent
            Brareza.Common.Collections.Generic.ISet<IPAddress> ipList = new Set<IPAddress>(4);

            if (infoProvider.RequestType == "POST" && infoProvider.ContentLength > 0)
            {
                using (var reader = new StreamReader(infoProvider.InputStream, System.Text.Encoding.UTF8))
                {
                    string text = reader.ReadToEnd();
                    if (LogHelper.ClientRegistration > 1 && SellarixLog.IsTrace)
                    {
                        SellarixLog.ReportTraceWithSource(LoggingSource, "Agent {0} XML with IPs:\n{1}".InvariantFormat(resourceGuid, text));
                    }

                    using (var strRdr = new StringReader(text))
                    {
                        XDocument xmlq = XDocument.Load(strRdr);
                        IEnumerable<IPAddress> ipAddresses = xmlq.Descendants("ipAddress")
                            .Select(element =>
                            {
                                IPAddress parsed = null;
                                XAttribute ipAttribute = element.Attribute("ip");
                                if (ipAttribute != null)
                                {
                                    IPAddress.TryParse(ipAttribute.Value, out parsed);
                                }
                                return parsed;
                            })
                            .Where(ip => ip != null);

                        ipList.AddRange(ipAddresses);
                    }
                }
            }
            else
            {
                // If we don't have anything from the agent, use the server resolved IP list
                ipList =
                    new Set<IPAddress>(
                        from record in ResourceInfo.GetResourceIPAddressList(resourceGuid) where !record.IsIPv6 select IPAddress.Parse(record.IPAddress));
            }

            return ipList;
        }

        /// <summary>
        /// True only when the X-SMP-UseSecureGateway header equals true, ignoring case; a missing
        /// header or any other value, such as 1 or yes, counts as a non-internet request.
        /// </summary>
        private static bool CheckInternetRequest(NameValueCollection headers)
        {
            string header = headers["X-SMP-UseSecureGateway"];
            return !String.IsNullOrEmpty(header) && String.Compare(header, "true", StringComparison.OrdinalIgnoreCase) == 0;
        }
    }

    /// <summary>
    /// Lets the static pipeline read request data and look up servers without touching HttpRequest
    /// or NS services directly; GetClientTaskServers is the implementation shown here.
    /// </summary>
    internal interface IGetClientTaskServersInfoProvider
    {
        string Params(string parameterName);

        string RequestType { get; }

        Stream InputStream { get; }

        NameValueCollection Headers { get; }

        long ContentLength { get; }

        /// <summary>
        /// Returns the active task servers as guid and name pairs; FilterServers also uses it as
        /// the fallback list.
        /// </summary>
        List<KeyValuePair<Guid, string>> GetAllActiveTaskServers();

        /// <summary>
        /// Selects servers for the resource from its IPs or, for internet requests identified from
        /// the headers, from internet site assignments.
        /// </summary>
        List<KeyValuePair<Guid, string>> GetTaskServersForResource(Guid resourceGuid, Brareza.Common.Collections.Generic.ISet<IPAddress> ipList,
                                                                   NameValueCollection headers);
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use next properties to obtain required NS information: Brareza.NS.Server.HostName; Brareza.NS.Configuration.Core.NSResourceGuid")]
        KeyValuePair<Guid, string> NsResource { get; }

        /// <summary>
        /// True when the resource has an active job on the given task server; drives the activeTask
        /// attribute.
        /// </summary>
        bool CheckClientActiveJobs(Guid resourceGuid, Guid taskServerGuid);

        /// <summary>
        /// Available capacity of the given task server, reported as the shares attribute.
        /// </summary>
        int GetAvailableCapacity(Guid id);

        /// <summary>
        /// Ports for the given task server; either port may be null and is then left out of the
        /// XML.
        /// </summary>
        WebPorts GetTaskServerPorts(Guid taskServerGuid);
    }
}
