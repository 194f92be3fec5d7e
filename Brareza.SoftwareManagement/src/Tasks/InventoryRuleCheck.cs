/*
 * A hidden client task item that hands agents an inventory rule guid to evaluate, either as a
 * detection check carrying a list of component key strings or as a task prerequisite check
 * carrying an expected boolean result. The static factory methods load the item for a given task
 * guid or create it, fill its fields and save it through Helpers.SaveOrCreateItem. The two
 * change-check methods compare the stored fields against new inputs. The fields round-trip through
 * OnToVersionXml and OnFromVersionXml, while ClientAgentHandlerXml builds a separate fragment from
 * the same fields for the agent-side handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.SoftwareManagement.Resources;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.TaskManagement.UI;
using System.IO; 
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Utilities;


namespace Brareza.SoftwareManagement.Tasks
{
	/// <summary>
	/// Client task that evaluates an inventory rule on the agent.
	/// </summary>
    [Guid("c783f2c6-83bc-4404-bb88-c33268f0bf86")]
    public class InventoryRuleCheck : OnlineClientTask
	{
		/// <summary>
		/// Rule to evaluate; Guid.Empty until a factory method sets it or version XML supplies a
		/// ruleGuid attribute.
		/// </summary>
		public Guid RuleGuid = Guid.Empty;
		/// <summary>
		/// True only for tasks created by CreateOrUpdateTask with bDetection set; only in that case
		/// does the factory fill ComponentKeys.
		/// </summary>
		public bool DetectionCheck = false;
		/// <summary>
		/// When false, neither XML writer emits the TaskPrerequisiteCheck or ExpectedValue
		/// attributes, and OnFromVersionXml leaves TaskPrerequisiteExpectedValue untouched.
		/// </summary>
		public bool TaskPrerequisiteCheck = false;
		public bool TaskPrerequisiteExpectedValue = false;
		/// <summary>
		/// Holds ResourceKey.Value strings, not ResourceKey objects, so comparisons in
		/// TaskDefinitionHasChanged work on plain strings.
		/// </summary>
		public List<string> ComponentKeys = new List<string>();
		/// <summary>
		/// Written as the RuleHashXml attribute in both XML forms; the shown code only assigns it
		/// when reading version XML.
		/// </summary>
		public string RuleHashXML = string.Empty;

		#region Constructors

		public InventoryRuleCheck()
		{
			// Every instance built through this constructor starts with single-user compatibility,
			// including those made by the factory methods through Item.CreateInstance.
			RemoteAdvancedProperties.TaskCompatibility = ClientTaskCompatibility.SingleUser;
		}

		/// <summary>
		/// Compares only the rule guid and the expected value; a change to the name or to the
		/// TaskPrerequisiteCheck flag alone reports no change.
		/// </summary>
		internal bool TaskPrerequisiteCheckDefinitionHasChanged(Guid newRuleGuid, bool expectedValue)
		{
			return (this.RuleGuid != newRuleGuid || this.TaskPrerequisiteExpectedValue != expectedValue);
		}

		/// <summary>
		/// Reports a change when the rule guid, the detection flag or the key values differ. A null
		/// newResourceKeys skips the key comparison entirely. Example: stored keys "A","B" and new
		/// keys with values "B","A" give equal counts and equal sets, so only the guid and flag
		/// decide the result.
		/// </summary>
		internal bool TaskDefinitionHasChanged(Guid newRuleGuid, bool bDetection, ArrayList newResourceKeys)
		{
			bool keyCountChanged = false;
			// A count mismatch, such as 3 new keys against 2 stored, already marks a change, and
			// the set comparison below is skipped.
			if( newResourceKeys != null )
				keyCountChanged = newResourceKeys.Count != this.ComponentKeys.Count;
			if( !keyCountChanged)
			{
				if( newResourceKeys != null )
				{
					Brareza.Common.Collections.Generic.Set<string> newKeySet = new Brareza.Common.Collections.Generic.Set<string>(5);
					Brareza.Common.Collections.Generic.Set<string> oldKeySet = new Brareza.Common.Collections.Generic.Set<string>( ComponentKeys );
					// Each element must be a ResourceKey; the foreach cast throws
					// InvalidCastException for any other type.
					foreach( ResourceKey key in newResourceKeys )
					{
						newKeySet.Add( key.Value );
					}
					// Containment is checked in both directions, so the result is a set-equality
					// test and ignores key order.
					keyCountChanged = !newKeySet.ContainsAll( oldKeySet ) || !oldKeySet.ContainsAll( newKeySet );
				}
			}

			return (RuleGuid != newRuleGuid || DetectionCheck != bDetection) || keyCountChanged;
		}

		/// <summary>
		/// Looks up a writable task by taskGuid and, when none exists, creates a hidden one that
		/// keeps the same guid. In both cases it then overwrites the name, sets the prerequisite
		/// fields and the rule guid, and forces DetectionCheck to false. ComponentKeys are left as
		/// they are.
		/// </summary>
		internal static InventoryRuleCheck CreateOrUpdateTaskPrerequisiteTask(Guid taskGuid, Guid ruleGuid, bool expectedValue, string name)
		{
			// Create a new task or update an existing one
			InventoryRuleCheck irc = Item.GetItem<InventoryRuleCheck>(taskGuid, ItemLoadFlags.WriteableIgnoreAll);
			if (irc == null)
			{
				irc = (InventoryRuleCheck)Item.CreateInstance(typeof(InventoryRuleCheck).GUID, taskGuid);
				irc.ItemAttributes = Brareza.NS.ItemManagement.ItemAttributes.Hidden;
			}

			irc.Name = name;
			irc.TaskPrerequisiteCheck = true;
			irc.TaskPrerequisiteExpectedValue = expectedValue;
			irc.DetectionCheck = false;
			irc.RuleGuid = ruleGuid;

			Helpers.SaveOrCreateItem(irc, false);
			return irc;
		}

		/// <summary>
		/// Picks the rule and task guids from the resource: DetectionRule and IsInstalledTaskGuid
		/// for detection, ApplicabilityRule and ApplicabilityTaskGuid otherwise. The name and
		/// DetectionCheck are set only when the task is first created, so an existing task keeps
		/// its name. The rule guid is refreshed on every call.
		/// </summary>
		internal static InventoryRuleCheck CreateOrUpdateTask( SoftwareComponentResource res, bool bDetection, string name )
		{
			// Create a new task or update an existing one
			Guid ruleGuid = bDetection ? res.DetectionRule : res.ApplicabilityRule;
			Guid taskGuid = bDetection ? res.IsInstalledTaskGuid : res.ApplicabilityTaskGuid;
			InventoryRuleCheck irc = Item.GetItem<InventoryRuleCheck>(taskGuid, ItemLoadFlags.WriteableIgnoreAll);
			if (irc == null)
			{
				irc = (InventoryRuleCheck)Item.CreateInstance(typeof(InventoryRuleCheck).GUID, taskGuid);
				irc.Name = name;
				irc.ItemAttributes = Brareza.NS.ItemManagement.ItemAttributes.Hidden;
				irc.DetectionCheck = bDetection;				
			}

			irc.RuleGuid = ruleGuid;
			// Only detection tasks get their keys replaced from res.Keys. Clearing first keeps the
			// list from growing across repeated calls. An applicability task keeps whatever keys
			// it already holds.
			if( bDetection )
			{
				irc.ComponentKeys.Clear();
				// If this is a detection rule, we may have keys to add here
				foreach( ResourceKey key in res.Keys )
					irc.ComponentKeys.Add( key.Value );
			}
			Helpers.SaveOrCreateItem(irc, false);
			return irc;
		}

		/// <summary>
		/// True only when RuleGuid loads, with ItemLoadFlags.Trash, as a non-null
		/// TaskBasedInventoryRule.
		/// </summary>
		public bool IsTaskBased
		{
			get
			{
				return (Item.GetItem<TaskBasedInventoryRule>( RuleGuid, ItemLoadFlags.Trash) != null);
			}
		}
		#endregion
		#region SerializationMethods
		/// <summary>
		/// Writes the base content first, then one InventoryRuleCheck element. Any exception is
		/// reported to the event log with its message, stack trace and inner exception, and is not
		/// rethrown.
		/// </summary>
		protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
		{
            try
            {
                base.OnToVersionXml(xmlBuilder);
                xmlBuilder.WriteStartElement("InventoryRuleCheck");
                xmlBuilder.WriteAttributeString("Detection", DetectionCheck.ToString());

                if (this.TaskPrerequisiteCheck)
                {
                    xmlBuilder.WriteAttributeString("TaskPrerequisiteCheck", TaskPrerequisiteCheck.ToString());
                    xmlBuilder.WriteAttributeString("ExpectedValue", this.TaskPrerequisiteExpectedValue.ToString());
                }
                // Uses the default hyphenated Guid format without braces, unlike the braced "B"
                // form in ClientAgentHandlerXml.
                xmlBuilder.WriteAttributeString("ruleGuid", RuleGuid.ToString());
     
                xmlBuilder.WriteAttributeString("RuleHashXml", RuleHashXML);
                // The ComponentKeys element is left out when the list is empty; the reader accepts
                // its absence.
                if (ComponentKeys.Count > 0)
                {
                    xmlBuilder.WriteStartElement("ComponentKeys");
                    foreach (string key in ComponentKeys)
                    {
                        xmlBuilder.WriteStartElement("key");
                        xmlBuilder.WriteAttributeString("value", key);
                        xmlBuilder.WriteEndElement();
                    }
                    xmlBuilder.WriteEndElement();
                }
                xmlBuilder.WriteEndElement();
            }
            catch (Exception e)
            {
                EventLog.ReportError(String.Format("Error at InventoryRuleCheck::OnToVersionXml### Exception:{0}####Trace:{1}####InnerException:{2}", e.Message, e.StackTrace, e.InnerException));
            }
		}

		/// <summary>
		/// Parses its own element before calling the base. Because the base call is inside the try,
		/// a parse exception skips the base call; the exception is reported and swallowed.
		/// </summary>
		protected override void OnFromVersionXml(XmlNode itemNode)
		{
			try
			{
				XmlElement element = itemNode.SelectSingleNode("InventoryRuleCheck") as XmlElement;
				if (element != null)
				{
					DetectionCheck = StringUtils.IsTrueText(element.GetAttribute("Detection"));
					TaskPrerequisiteCheck = StringUtils.IsTrueText(element.GetAttribute("TaskPrerequisiteCheck"));
					if (TaskPrerequisiteCheck )
					{
						TaskPrerequisiteExpectedValue = StringUtils.IsTrueText(element.GetAttribute("ExpectedValue"));
					}
					string guidText = element.GetAttribute("ruleGuid");
					// A missing or empty attribute keeps the current RuleGuid. Malformed text
					// makes the Guid constructor throw, which the catch below reports.
					if (!string.IsNullOrEmpty(guidText))
						RuleGuid = new Guid(guidText);
					RuleHashXML = element.GetAttribute("RuleHashXml");
					// The selector matches every child element of ComponentKeys whatever its name,
					// and each value is appended to the list as it stands, without clearing it
					// first.
					XmlNodeList keyNodes = element.SelectNodes("ComponentKeys/*");
					if (keyNodes != null)
					{
						foreach (XmlElement keyElt in keyNodes)
						{
							ComponentKeys.Add(keyElt.GetAttribute("value"));
						}
					}
				}

				base.OnFromVersionXml(itemNode);
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to load task version xml for inventory check task!", ex);
			}
		}

        /// <summary>
        /// Builds a new collection on each read, mapping both the "Win32" and "Unix" platform keys
        /// to the same handler name.
        /// </summary>
        public override ClientAgentHandlerCollection ClientTaskHandlerList
        {
            get {
                ClientAgentHandlerCollection tempClientAgentHandlerCollection = new ClientAgentHandlerCollection();
                tempClientAgentHandlerCollection["Win32"] = "SMFAgent.InventoryRuleTaskHandler";
                tempClientAgentHandlerCollection["Unix"] = "SMFAgent.InventoryRuleTaskHandler";
                return tempClientAgentHandlerCollection;
            }
        }

		/// <summary>
		/// A standalone fragment with no base content. It carries the same fields as the version
		/// XML, but the rule guid is in braced "B" form and the attributes come in a different
		/// order.
		/// </summary>
		public override string ClientAgentHandlerXml
		{
			get
			{
				StringWriter stringWriter = new StringWriter();
				XmlTextWriter xmlBuilder = new XmlTextWriter(stringWriter);

				xmlBuilder.WriteStartElement("InventoryRuleCheck");
                xmlBuilder.WriteAttributeString("Detection", DetectionCheck.ToString());
                xmlBuilder.WriteAttributeString("ruleGuid", RuleGuid.ToString("B"));

                if (this.TaskPrerequisiteCheck)
                {
                    xmlBuilder.WriteAttributeString("TaskPrerequisiteCheck", TaskPrerequisiteCheck.ToString());
                    xmlBuilder.WriteAttributeString("ExpectedValue", this.TaskPrerequisiteExpectedValue.ToString());
                }
                xmlBuilder.WriteAttributeString("RuleHashXml", RuleHashXML);
                if (ComponentKeys.Count > 0)
                {
                    xmlBuilder.WriteStartElement("ComponentKeys");
                    foreach (string key in ComponentKeys)
                    {
                        xmlBuilder.WriteStartElement("key");
                        xmlBuilder.WriteAttributeString("value", key);
                        xmlBuilder.WriteEndElement();
                    }
                    xmlBuilder.WriteEndElement();
                }
                xmlBuilder.WriteEndElement();

                return stringWriter.ToString();
            }
		}
		#endregion
		#region IBaseTask Members
        public override TaskEditControlClassGuid TaskEditControl
        {
            get { return new TaskEditControlClassGuid(Guid.Empty); }
        }

        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid("fbe76dcd-80ea-45bc-b322-cc84440bad48"); }
        }
		

		/// <summary>
		/// Reports a single LocalWindows entry. Its string collection holds the handler list's
		/// keys, so it contains the platform names "Win32" and "Unix", not handler class names.
		/// </summary>
		public override PlatformInformationCollection SupportedAgentPlatforms
		{
			get
			{
				PlatformInformationCollection retVal = new PlatformInformationCollection();
				ClientAgentHandlerCollection handlerCollection = this.ClientTaskHandlerList;
				StringCollection win32HandlerCollection = new StringCollection();
				foreach (String platform in handlerCollection.Keys)
					win32HandlerCollection.Add(platform);
				retVal.Add(new PlatformInformation(PlatformType.LocalWindows, win32HandlerCollection));
				return retVal;
			}
		}

		#endregion
	}
}
