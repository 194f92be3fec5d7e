/*
 * Serves an agent's persistent settings XML over HTTP, keeping a static per-agent cache of the
 * stored text in front of the database. A "set" request streams the UTF-8 body into SetSettings,
 * which saves or deletes the database row and then overwrites the cache entry. Any other operation
 * value reads through GetSettings and writes the text unchanged for trusted agents, or encrypted
 * and Base64-encoded for others. Both paths take the same lock on the cache, so reads and writes
 * for all agents are serialized. HandleRequestParams refuses a request with no operation
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.NS;
using Brareza.NS.AgentManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.ClientTask.AgentWeb;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Performance;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.Data;
using ComponentArt.Web.UI;
using Microsoft.Web.Administration;

namespace Brareza.TaskManagement.ClientTask.AgentWeb
{
    /// <summary>
    /// Handles persistent settings of TMAgent
    /// </summary>
    public class PersistentSettings : BaseAgentXmlHttpHandler
    {
        /// <summary>
        /// Both counters are incremented once per request in WriteResponse, and only when web-call
        /// counters are enabled.
        /// </summary>
        private static readonly ICollection<PerfCounterDescriptor> PerfCounterDescrsGetTaskItems
            = new Collection<PerfCounterDescriptor>
            {
                PerfCounterDescrsNsWebCalls.HttpHandlerPersistentSettingsCount,
                PerfCounterDescrsNsWebCalls.HttpHandlerPersistentSettingsPerSecond
            };

        /// <summary>
        /// Shared by every request in the process and guarded by locking on itself; nothing in this
        /// class removes an entry once added.
        /// </summary>
        private static readonly Dictionary<BrarezaResourceGuid, string> Cache = new Dictionary<BrarezaResourceGuid, string>();

        public override bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// For input such as &lt;properties&gt;&lt;property
        /// name="LastServer"&gt;srvA&lt;/property&gt;&lt;/properties&gt; this returns "srvA"; with
        /// no such property it returns an empty string, and malformed XML throws.
        /// </summary>
        private static string GetLastServerNameFromXml(string properties)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the parser from fetching external DTDs or entities named in
            // the posted text.
            doc.XmlResolver = null;
            doc.LoadXml(properties);
            var text = doc.SelectSingleNode("/properties/property[@name='LastServer']/text()");
            if (text == null)
            {
                return string.Empty;
            }
            return text.Value;
        }

        private static void SavePersistentSettings(BrarezaResourceGuid resourceGuid, string properties, string userHostAddress)
        {
            using (AdminDatabaseContext.GetTopContext())
            {
                string strLastServer = string.Empty;
                // A parse failure is only logged, so strLastServer stays empty and the delete
                // branch below runs for unreadable input.
                try
                {
                    strLastServer = GetLastServerNameFromXml(properties);
                }
                catch (Exception)
                {
                    SellarixLog.ReportWarning("It was not possible to read POST data from agent " + resourceGuid + ". This is expected behaviour when agent changed the network or network related issue just happened. Situation will be resolved when agent will retry to persist its data next time.");
                }

                // A missing or empty LastServer removes the stored row instead of saving the new
                // text.
                if (string.IsNullOrEmpty(strLastServer))
                {
                    DataAccessLayer<TaskManagementDal>.Instance.DeleteClientTaskAgentPersistentSettings(resourceGuid.Guid);
                }
                else
                {
                    //save only in case that tasks server returned to client by AgentCommunicationService equals to one reported in request parameters
                    List<string> serversList = ClientTaskServersHelper.GetAllPossibleTaskServers(resourceGuid.Guid, userHostAddress);
                    // The match skips null or empty entries and ignores case, so "SRVA" matches
                    // "srvA"; with no match the existing row is left as it was.
                    if (serversList != null && serversList.Count > 0 && serversList.Any(strTaskServer => (!string.IsNullOrEmpty(strTaskServer)) &&
                          String.Equals(strTaskServer, strLastServer, StringComparison.OrdinalIgnoreCase)))
                    {
                        DataAccessLayer<TaskManagementDal>.Instance.UpdateClientTaskAgentPersistentSettings(resourceGuid.Guid, properties);
                    }
                }
            }
        }

        private static string GetSettings(BrarezaResourceGuid resourceGuid)
        {
            using (CodeProfiler.StartProfiling("PersistentSettings", "GetSettings"))
            {
                // The database read happens inside the lock, so concurrent first reads for one
                // agent query it once, at the cost of blocking every other agent meanwhile.
                lock (Cache)
                {
                    string settings;
                    if (Cache.TryGetValue(resourceGuid, out settings))
                        return settings;
                    // A missing row is cached as an empty string, so it is not queried again on
                    // later reads.
                    string properties = DataAccessLayer<TaskManagementDal>.Instance.GetClientTaskAgentPersistentSettings(resourceGuid.Guid) ?? string.Empty;
                    Cache[resourceGuid] = properties;
                    return properties;
                }
            }
        }

        private static void SetSettings(BrarezaResourceGuid resourceGuid, string properties, string userHostAddress)
        {
            using(CodeProfiler.StartProfiling("PersistentSettings", "SetSettings"))
            {
                // Holding the lock across the database write stops a concurrent GetSettings from
                // refilling the cache with the old value between the save and the cache update.
                lock(Cache)
                {
                    SavePersistentSettings(resourceGuid, properties, userHostAddress);
                    // The cache takes the posted text whether the row was updated, deleted or left
                    // alone; if the save throws, this line is skipped and the old entry stays.
                    Cache[resourceGuid] = properties;
                }
            }
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
            if(PerfCounterHelper.NsWebCallsEnabled)
            {
                PerfCounterHelper.Increment(PerfCounterDescrsGetTaskItems);
            }

            Guid resGuid = ResourceGuid;
            string operation = Request["operation"];
            BrarezaResourceGuid resourceGuid = new BrarezaResourceGuid(resGuid);

            // Only "set", in any case, writes; every other value, such as "get", falls through to
            // the read path.
            if(String.Compare(operation, "set", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string text;
                using(StreamReader streamReader = new StreamReader(Request.InputStream, Encoding.UTF8))
                {
                    text = streamReader.ReadToEnd();
                }

                SetSettings(resourceGuid, text, Request.UserHostAddress);

                // Returns with no response body after a write.
                return;
            }
            string str2 = GetSettings(resourceGuid);
            // Trusted agents get the stored text as is; for others an empty value is written empty
            // and anything else is encrypted for that agent.
            if(AgentDataProtection.GetAgentTrustState(resGuid) == AgentDataProtection.AgentTrustState.Trusted)
            {
                wr.WriteRaw(str2);
            }
            else if(string.IsNullOrEmpty(str2))
            {
                wr.WriteRaw("");
            }
            else
            {
                byte[] buffer = AgentDataProtection.EncryptPolicyContent(resGuid, Encoding.UTF8.GetBytes(str2), false);
                wr.WriteRaw(Convert.ToBase64String(buffer));
                // The "raw" custom attribute is switched on only for this encrypted,
                // Base64-encoded reply.
                CustomAttributes["raw"].Enabled = true;
            }
        }

        internal override void HandleRequestParams()
        {
            base.HandleRequestParams();
            // Only a missing parameter faults; an empty value passes here and is handled as a
            // read.
            if(Request["operation"] == null)
            {
                throw new FaultException<OperationFaultDetails>(
                    new OperationFaultDetails { Code = OperationFaultCode.PersistSettingsNoOperation, LogLevel = OperationFaultLogLevel.Warning },
                    "Called by endpoint '" + ResourceGuid + "' without 'operation' parameter.");
            }
        }
    }
}
