using System;
using System.Collections.Generic;
using System.Data;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using Brareza.Common.Collections.Generic;
using Brareza.DataSource;
using Brareza.NS.Discovery;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.AgentSettings;
using Brareza.NS.Utilities;
using Brareza.NS.Security.Cryptography;

namespace Brareza.NS.StandardItems.AgentManagement
{
    /// <summary>
    /// This abstract class provides the base fuctionality of an BrireRen agent deployment plugin.
    /// </summary>
    [Guid("3BC7E805-1088-4f1a-B7E7-CB84CEF20104")]
    public abstract class CoreAgentInstallationManager : Item, ICoreAgentInstallationManager
    {
        /// <summary>
        /// The three URLs are held relative; OnFromXml builds them with UriKind.Relative and
        /// rejects absolute text with a FormatException.
        /// </summary>
        private Uri settingsUrl;
        private Uri reportUrl;
        private Uri agentInstallationPageUrl;
        private Guid dataSourceItemGuid;

        /// <summary>
        /// Discovers the specified resource, 
        /// implemented in the derived class.
        /// </summary>
        /// <param name="resourceIdentifier">The resource identifier.</param>
        public abstract Guid DiscoverResource(string resourceIdentifier);

        /// <summary>
        /// Pushes the resources.
        /// implemented in the derived class.
        /// </summary>
        /// <param name="resources">The resources.</param>
        /// <param name="settings">The settings.</param>
        public abstract void PushResources(IEnumerable<KeyValuePair<Guid, string>> resources, string settings);

        /// <summary>
        /// Gets the core agent installation managers.
        /// </summary>
        public static Brareza.Common.Collections.Generic.ISet<ICoreAgentInstallationManager> GetCoreAgentInstallationManagers()
        {
            // Every item that implements ICoreAgentInstallationManager is loaded, so each concrete
            // manager registered as an item shows up here.
            ItemCollection icmItems = ItemHelper.GetItemsByInterface(typeof(ICoreAgentInstallationManager).GUID);
            Set<ICoreAgentInstallationManager> icmSet = new Set<ICoreAgentInstallationManager>();

            // The set drops any manager that is returned twice, keeping one entry per manager.
            foreach (ICoreAgentInstallationManager icm in icmItems)
            {
                icmSet.Add(icm);
            }

            return icmSet;
        }

        /// <summary>
        /// Gets the pushable resources.
        /// </summary>
        public virtual DataTable GetPushableResources()
        {
            // The data source item comes from the item cache, so repeated calls reuse one loaded
            // item; the cast fails if the guid names an item of another kind.
            IDataSourceManagementItem pushableResourcesDSItem = (IDataSourceManagementItem)Item.GetItem(dataSourceItemGuid, ItemLoadFlags.Default);
            pushableResourcesDSItem.DataSource.Run();

            // Only the first result table is returned; the data source must produce at least one
            // table.
            return pushableResourcesDSItem.DataSource.Results.Tables[0];
        }

        /// <summary>
        /// Gets the settings URL.
        /// </summary>
        /// <value>The settings URL.</value>
        public Uri SettingsUrl
        {
            get { return settingsUrl; }
        }

        /// <summary>
        /// Gets the report URL.
        /// </summary>
        /// <value>The report URL.</value>
        public Uri ReportUrl
        {
            get { return reportUrl; }
        }

        /// <summary>
        /// Gets the agent installation page URL.
        /// </summary>
        /// <value>The agent installation page URL.</value>
        public Uri AgentInstallationPageUrl
        {
            get { return agentInstallationPageUrl; }
        }

        /// <exclude />
        protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
        {
            // Base state is written first so the element order matches the order OnFromXml reads
            // it in.
            base.OnToXml(xmlBuilder);

            // All four fields must be set before saving; a null URL makes this throw.
            xmlBuilder.WriteElementString("SettingsUrl", settingsUrl.ToString());
            xmlBuilder.WriteElementString("ReportUrl", reportUrl.ToString());
            xmlBuilder.WriteElementString("AgentInstallationPageUrl", agentInstallationPageUrl.ToString());
            xmlBuilder.WriteElementString("PushableResourcesDataSourceItemGuid", dataSourceItemGuid.ToString());
        }

        /// <exclude />
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            // A FormatException from any of the four values is wrapped below, so callers see only
            // BrireRenXmlSchemaException for bad state.
            try
            {
                // The "//" path searches the whole document, not just this item node, so the first
                // matching element anywhere wins.
                XmlNode xmlNode = itemNode.SelectSingleNode("//SettingsUrl");
                if (xmlNode != null)
                    settingsUrl = new Uri(xmlNode.InnerText, UriKind.Relative);
                else
                    throw new BrireRenXmlSchemaException("Supplied item state does not contain mandatory settings url.");

                xmlNode = itemNode.SelectSingleNode("//ReportUrl");
                if (xmlNode != null)
                    reportUrl = new Uri(xmlNode.InnerText, UriKind.Relative);
                else
                    throw new BrireRenXmlSchemaException("Supplied item state does not contain mandatory report url.");

                xmlNode = itemNode.SelectSingleNode("//AgentInstallationPageUrl");
                if (xmlNode != null)
                    agentInstallationPageUrl = new Uri(xmlNode.InnerText, UriKind.Relative);
                else
                    throw new BrireRenXmlSchemaException("Supplied item state does not contain mandatory agent installation page url.");

                xmlNode = itemNode.SelectSingleNode("//PushableResourcesDataSourceItemGuid");
                if (xmlNode != null)
                    dataSourceItemGuid = new Guid(xmlNode.InnerText);
                else
                    throw new BrireRenXmlSchemaException("Supplied item state does not contain mandatory pushable resources data source item guid.");
            }
            catch (FormatException fe)
            {
                // Every element is mandatory; a missing one throws above and a malformed one is
                // reported here with the cause attached.
                throw new BrireRenXmlSchemaException("Supplied item state contains a value which is not formated correctly.", fe);
            }
        }
    }
}
