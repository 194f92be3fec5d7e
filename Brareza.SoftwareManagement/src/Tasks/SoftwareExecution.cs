/*
 * Client task that tells agents to run a software delivery command. FromSoftwardeliveryItem copies
 * the advertisement, component name and key, detection rule, detection comparison and command type
 * from a delivery item. OnToVersionXml and OnFromVersionXml save and load these fields, and
 * ClientAgentHandlerXml renders them in the form sent to agents. TaskdefinitionChanged builds a
 * throw-away task from a delivery item and compares its agent XML with this task's.
 * GetExecutionTaskName picks a display-name format from the command type.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.ServerTasks;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.SoftwareManagement.Utilities;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.NS.Logging;

namespace Brareza.SoftwareManagement.Tasks
{
    [Guid("2cffb56c-1c5a-47ee-a38f-88c3374b0b0b")]
    public class SoftwareExecution : OnlineClientTask
	{
		//Members
		public Guid AdvertGuid;
		/// <summary>
		/// First key of the software component, or empty when it has none. It is left out of the
		/// agent XML when empty.
		/// </summary>
		public string ComponentKey;
		/// <summary>
		/// Detection comparison sent to the agent: 1 for a verify-installed check, and 0 for other
		/// checks or when detection is not used.
		/// </summary>
		public int CompareValue;
		/// <summary>
		/// Command line type GUID. It is saved as a GUID but sent to the agent as text through
		/// CommandLineTypes.TypeToString.
		/// </summary>
		public Guid CommandType;

		//Constructors
        public SoftwareExecution()
        {
			RemoteAdvancedProperties.TaskCompatibility = ClientTaskCompatibility.Unknown;


            AdvertGuid = Guid.Empty;
            DetectionRuleGuid = Guid.Empty;
			ComponentKey = string.Empty;
			CommandType = Guid.Empty;
		}

        /// <summary>
        /// Gets or sets the detection rule GUID.
        /// </summary>
        public Guid DetectionRuleGuid { get; set; }

        /// <summary>
        /// Gets or sets the name of the software component.
        /// </summary>
        public string SoftwareComponentName { get; set; }

		//Methods
		internal void FromSoftwardeliveryItem(SoftwareDeliveryItem deliveryItem, bool useDetection)
		{
		    // A null item leaves every field as it was.
		    if (deliveryItem == null)
		    {
		        return;
		    }
            AdvertGuid = deliveryItem.AdvertGuid;
			if (deliveryItem.SoftwareComponent != null)
			{
				SoftwareComponentName = deliveryItem.SoftwareComponent.Name;
			}
			// The key, detection rule, comparison and command type are copied only when the item
			// has a component; otherwise they keep their current values.
			if (deliveryItem.SoftwareComponent != null)
			{
				if (deliveryItem.SoftwareComponent.Keys.Count > 0)
				{
					ComponentKey = deliveryItem.SoftwareComponent.Keys[0].Value;
				}
                DetectionRuleGuid = deliveryItem.SoftwareComponent.DetectionRule;

                // CompareValue is set only when detection is requested and the item asks for a
                // check. VerifyInstalled gives 1 and any other non-None option gives 0. Otherwise
                // the field is left unchanged, which is 0 on a new task.
                if (useDetection && deliveryItem.ClientDetectionCheck != CommandLineType.ClientDetectionCheckOptions.None)
                {
                    CompareValue =
                      deliveryItem.ClientDetectionCheck == CommandLineType.ClientDetectionCheckOptions.VerifyInstalled
                          ?
                              1
                          :
                              0;
                }

			    // Without a command line, the command type falls back to Custom.
			    CommandType = deliveryItem.CommandLine != null 
                    ? deliveryItem.CommandLine.CommandLineType :
			        Constants.CommandLineTypes.Custom;
			}
		}

		internal bool TaskdefinitionChanged(SoftwareDeliveryItem deliveryItem, bool useDetction)
		{
            // The comparison runs on a fresh task, so only fields that reach ClientAgentHandlerXml
            // count. For example, a different component key or command type returns true, while a
            // different component name only counts through the Name element.
            SoftwareExecution tempExecuteSoftwareTask = new SoftwareExecution();
			tempExecuteSoftwareTask.FromSoftwardeliveryItem(deliveryItem, useDetction);
			return string.Compare(tempExecuteSoftwareTask.ClientAgentHandlerXml, ClientAgentHandlerXml, StringComparison.InvariantCulture) != 0;
		}

        /// <summary>
        /// Gets the name of the execution task.
        /// </summary>
        /// <param name="deliveryItem">The delivery item.</param>
        /// <returns></returns>
        internal static string GetExecutionTaskName(SoftwareDeliveryItem deliveryItem)
        {
            // Expects the item's CommandLine and SoftwareComponent to be set, since both are
            // dereferenced. Install, Uninstall and Custom each get their own format, and any other
            // type gets the generic one. The component name is passed as the format argument.
            string taskFormat;
            if (deliveryItem.CommandLine.CommandLineType == Constants.CommandLineTypes.Install)
            {
                taskFormat = SWDTaskBasedPolicy.GetString(SWDTaskBasedPolicy.StringRefs.executeInstall);
            }
            else if (deliveryItem.CommandLine.CommandLineType == Constants.CommandLineTypes.Uninstall)
            {
                taskFormat = SWDTaskBasedPolicy.GetString(SWDTaskBasedPolicy.StringRefs.executeUninstall);
            }
            else if (deliveryItem.CommandLine.CommandLineType == Constants.CommandLineTypes.Custom)
            {
                taskFormat = SWDTaskBasedPolicy.GetString(SWDTaskBasedPolicy.StringRefs.executeCustom);
            }
            else
            {
                taskFormat = SWDTaskBasedPolicy.GetString(SWDTaskBasedPolicy.StringRefs.executeTask);
            }
            return SoftwareManagementHelper.BuildItemNameString(string.Format(taskFormat, deliveryItem.SoftwareComponent.Name));
        }

		protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
		{
			base.OnToVersionXml(xmlBuilder);

			xmlBuilder.WriteStartElement("ExecuteSoftware");
			xmlBuilder.WriteAttributeString("advertGuid", AdvertGuid.ToString());
			xmlBuilder.WriteAttributeString("detectionGuid", DetectionRuleGuid.ToString());
			xmlBuilder.WriteAttributeString("componentKey", ComponentKey);
			xmlBuilder.WriteAttributeString("compareValue", CompareValue.ToString());
			xmlBuilder.WriteAttributeString("commandType", CommandType.ToString());  //Keep as GUID
			xmlBuilder.WriteStartElement("SoftwareComponent");
			
			xmlBuilder.WriteStartElement("Name");
			// An empty or missing name still writes an empty Name element, so the reader finds the
			// node and reads an empty string.
			if (!String.IsNullOrEmpty(SoftwareComponentName))
			{
				xmlBuilder.WriteCData(SoftwareComponentName);
			}
			xmlBuilder.WriteEndElement();
            xmlBuilder.WriteEndElement();
            xmlBuilder.WriteEndElement();
		}

		protected override void OnFromVersionXml(XmlNode itemNode)
		{

			XmlElement executeSoftware = (XmlElement) itemNode.SelectSingleNode("ExecuteSoftware");
			if (executeSoftware != null)
			{
				// The two GUID attributes go through new Guid, which throws on missing or
				// malformed text. compareValue and commandType are instead parsed with fallbacks
				// of 0 and Guid.Empty.
				AdvertGuid = new Guid(executeSoftware.GetAttribute("advertGuid"));
				DetectionRuleGuid = new Guid(executeSoftware.GetAttribute("detectionGuid"));
				ComponentKey = executeSoftware.GetAttribute("componentKey");
				CompareValue = Helpers.ParseInt(executeSoftware.GetAttribute("compareValue"), 0);
				CommandType = Helpers.ParseGuid(executeSoftware.GetAttribute("commandType"), Guid.Empty);

				XmlNode compConditionNode = executeSoftware.SelectSingleNode("SoftwareComponent/Name");
				if (compConditionNode != null)
				{
					SoftwareComponentName = compConditionNode.InnerText;
				}
			}
			
			base.OnFromVersionXml(itemNode);
		}

		//Virtual and/or overloaded properties
        public override ClientAgentHandlerCollection ClientTaskHandlerList
		{
			get
			{
				return new ClientAgentHandlerCollection
                {
                    {"Win32", "SMFAgent.SoftwareExecutionTaskHandler"},
                    {"Unix", "SMFAgent.SoftwareExecutionTaskHandler"}
                };
			}
		}

		public override string ClientAgentHandlerXml
		{
			get
			{
				System.IO.StringWriter writer = new System.IO.StringWriter();
				XmlTextWriter xmlWriter = new XmlTextWriter(writer);
				xmlWriter.WriteStartElement("ExecuteSoftware");
				// Format "B" wraps the GUID in braces and it is then upper-cased, which differs
				// from the plain format saved in the version XML.
				xmlWriter.WriteAttributeString("AdvertId", AdvertGuid.ToString("B").ToUpper());
				if (!String.IsNullOrEmpty(ComponentKey))
				{
					xmlWriter.WriteAttributeString("ComponentKey", ComponentKey);
				}
				xmlWriter.WriteAttributeString("CompareValue", CompareValue.ToString());
				// The detection GUID is left out when empty, so tasks without a detection rule
				// send no DetectionGuid attribute.
				if (DetectionRuleGuid != Guid.Empty)
				{
                    xmlWriter.WriteAttributeString("DetectionGuid", DetectionRuleGuid.ToString("B").ToUpper());
				}
				xmlWriter.WriteAttributeString("CommandType", CommandLineTypes.TypeToString(CommandType));
				xmlWriter.WriteStartElement("SoftwareComponent");

				xmlWriter.WriteStartElement("Name");
				if (!String.IsNullOrEmpty(SoftwareComponentName))
				{
					xmlWriter.WriteCData(SoftwareComponentName);
				}
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
				// TaskdefinitionChanged compares this string, so any change to this layout also
				// changes what counts as a changed definition.
				return writer.ToString();
			}
		}

		public override TaskEditControlClassGuid TaskEditControl
		{
			get { return new TaskEditControlClassGuid(Guid.Empty); }
		}

        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid("a4ce2a63-d100-48ae-a5a8-1fa9b22472d7"); }
        }

        public override PlatformInformationCollection SupportedAgentPlatforms
        {
            get
            {
                // Gathers every handler key, here 'Win32' and 'Unix', into a single
                // policy-execution-agent platform entry, so adding a handler also adds its
                // platform.
                PlatformInformationCollection platformInformationList = new PlatformInformationCollection();
                ClientAgentHandlerCollection agentHandlerCollection = ClientTaskHandlerList;
                StringCollection clientHandlerCollection = new StringCollection();

                foreach (string clientHandlerKey in agentHandlerCollection.Keys)
                    clientHandlerCollection.Add(clientHandlerKey);

                platformInformationList.Add(new PlatformInformation(PlatformType.PolicyExecutionAgent, clientHandlerCollection));

                return platformInformationList;
            }
        }
	}
}
