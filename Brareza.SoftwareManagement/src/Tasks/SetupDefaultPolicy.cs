/*
 * Client task that delivers a block of default policy options to agents. The options are kept as a
 * raw XML string. They are written unescaped inside a 'defaultOptions' element both when the task
 * is saved and when the agent handler XML is built, so the string must be a well-formed fragment.
 * Loading copies that element's inner XML back into the same property. Win32 and Unix agents are
 * both routed to one handler, and the platform list is built from those handler keys.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.NS;

namespace Brareza.SoftwareManagement.Tasks
{
    [Guid("b1f21b22-13c0-48e6-b69b-e220a1101652")]
    public class SetupDefaultPolicy : OnlineClientTask
    {
        public SetupDefaultPolicy()
        {
            
            // Starts empty so that a new task writes an empty 'defaultOptions' element.
            PolicyOptionsXml = string.Empty;
            RemoteAdvancedProperties.TaskCompatibility = ClientTaskCompatibility.Unknown;
        }

        /// <summary>
        /// Gets or sets the XML for the policy options associated with this default policy task.
        /// </summary>
        public string PolicyOptionsXml
        {
            get;
            set;
        }

        #region CTask virtual implementation

        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);
            
            xmlBuilder.WriteStartElement("defaultOptions");
            // WriteRaw does no escaping, so the stored text goes into the output exactly as it is.
            xmlBuilder.WriteRaw(PolicyOptionsXml);
            xmlBuilder.WriteEndElement();
        }

        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            // A missing 'defaultOptions' element leaves the current value unchanged. The base data
            // is read after this section, which is the reverse of the write order.
            XmlElement defaultOptions = (XmlElement)itemNode.SelectSingleNode("defaultOptions");
            if (defaultOptions != null)
	        {
		        PolicyOptionsXml = defaultOptions.InnerXml;
	        }
            
            base.OnFromVersionXml(itemNode);
        }

        /// <summary>
        /// Gets the client agent handler list for this task.
        /// </summary>
        public override ClientAgentHandlerCollection ClientTaskHandlerList
        {
            get
            {
                // Builds a new collection on every read. The keys name the platforms, and both map
                // to the same agent handler.
                return new ClientAgentHandlerCollection
                {
                    {"Win32", "SMFAgent.SetupPolicyTaskHandler"},
                    {"Unix","SMFAgent.SetupPolicyTaskHandler"}
                };
            }
        }

        protected override void OnGetClientAgentHandlerXml(XmlTextWriter wr)
        {
            base.OnGetClientAgentHandlerXml(wr);
            
            wr.WriteStartElement("defaultOptions");
            wr.WriteRaw(PolicyOptionsXml);
            wr.WriteEndElement();
        }

        public override TaskEditControlClassGuid TaskEditControl
        {
            get { return new TaskEditControlClassGuid(Guid.Empty); }
        }

        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid("ea368e29-d4a9-4917-9c80-f1d801def756"); }
        }

        public override PlatformInformationCollection SupportedAgentPlatforms
        {
            get
            {
                // Gathers every handler key, here 'Win32' and 'Unix', into a single
                // policy-execution-agent platform entry, so adding a handler to
                // ClientTaskHandlerList also adds its platform.
                PlatformInformationCollection platformInformationList = new PlatformInformationCollection();
                ClientAgentHandlerCollection agentHandlerCollection = ClientTaskHandlerList;
                StringCollection clientHandlerCollection = new StringCollection();

                foreach (string clientHandlerKey in agentHandlerCollection.Keys)
                    clientHandlerCollection.Add(clientHandlerKey);

                platformInformationList.Add(new PlatformInformation(PlatformType.PolicyExecutionAgent, clientHandlerCollection));

                return platformInformationList;
            }
        }
        #endregion
    }
}
