/*
 * Holds a client configuration policy's task agent settings: the task update interval, a flag that
 * keeps computers from sleeping, and a server find method with a recommended alternative. The same
 * fields go out three ways. OnBuildClientConfigXml writes a ClientPolicy element for agents, with
 * a list check interval taken from core settings. OnToXml and OnFromXml write and read a bare
 * settings element. OnSaveState and OnRestoreState write and read a policyData element that also
 * lists resource target GUIDs. A new setting therefore needs a writer and a reader in each path.
 * The class also supplies edit and target controls, a URL and an icon for the management UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI.Policies;
using Brareza.TaskManagement.ClientTask.UI.Policies;
using Brareza.TaskManagement.UI.PolicyControls;
using static Brareza.NS.Configuration.Core;

namespace Brareza.TaskManagement.ClientTask.Policies
{
    [System.Runtime.InteropServices.Guid("8D8243AF-A3DB-4E84-A7D7-C17EB9E7AFF4")]
    public class ClientTaskAgentConfig : ClientConfigPolicy, ITaskManagementPolicy
    {
        /// <summary>
        /// Starts as None; OnRestoreState falls back to the serverFindMethod element only while
        /// this is still None after reading its own element.
        /// </summary>
        protected ClientTaskAgentServerFindMethod m_recommendedServerFindMethod
            = ClientTaskAgentServerFindMethod.None;
        /// <summary>
        /// FewestComputers is also the value OnFromXml uses when the serverFindMethod attribute is
        /// absent.
        /// </summary>
        protected ClientTaskAgentServerFindMethod m_serverFindMethod = ClientTaskAgentServerFindMethod.FewestComputers;
        /// <summary>
        /// Minutes. It is written as "timeout" in the settings element and as
        /// "taskReportingInterval" in saved state.
        /// </summary>
        protected int m_taskUpdateIntervalMin = 15;
        /// <summary>
        /// Category passed with profile messages from OnSaveState and OnRestoreState.
        /// </summary>
        private const string LogCategory = "ClientTaskAgentConfig";

        #region TaskManagementPolicy members

        public ClientTaskAgentServerFindMethod RecommendedServerFindMethod
        {
            get { return m_recommendedServerFindMethod; }
            set { m_recommendedServerFindMethod = value; }
        }

        public ClientTaskAgentServerFindMethod ServerFindMethod
        {
            get { return m_serverFindMethod; }
            set { m_serverFindMethod = value; }
        }

        public int TaskUpdateIntervalMin
        {
            get { return m_taskUpdateIntervalMin; }
            set { m_taskUpdateIntervalMin = value; }
        }

        /// <summary>
        /// Written with bool.ToString, so the text is "True" or "False"; both readers default it to
        /// false when the value is absent.
        /// </summary>
        private bool _preventComputerFromSleeping;

        public bool PreventComputerFromSleeping
        {
            get { return _preventComputerFromSleeping; }
            set { _preventComputerFromSleeping = value; }
        }

        #endregion


        public ClientTaskAgentConfig()
        {
            // Repeats the field initializer, then enables the policy.
            m_taskUpdateIntervalMin = 15;

            Enabled = true;
        }

        /// <summary>
        /// Groups the core setting's name, bounds (15 to 1440) and default (120) so that
        /// OnBuildClientConfigXml can pass them to Settings.GetInt together.
        /// </summary>
        private class CoreSetting_TaskServerListCheckIntervalMinutes
        {
            public static readonly string Name = "TaskServerListCheckIntervalMinutes";
            public static readonly Int32 MinValue = 15;
            public static readonly Int32 MaxValue = 1440;
            public static readonly Int32 DefaultValue = 120;
            public Int32 Value = DefaultValue;
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {
            return "/Brareza/TaskManagement/ManagePolicy.aspx";
        }

        /// <summary>
        /// Writes this policy's ClientPolicy element first and then lets the base class append its
        /// own output to the same writer.
        /// </summary>
        public override void OnBuildClientConfigXml(Guid workstationGuid, XmlTextWriter xmlBuilder)
        {
            CoreSetting_TaskServerListCheckIntervalMinutes checkInterval =
                new CoreSetting_TaskServerListCheckIntervalMinutes();

            checkInterval.Value = Settings.GetInt(CoreSetting_TaskServerListCheckIntervalMinutes.Name,
                CoreSetting_TaskServerListCheckIntervalMinutes.MinValue,
                CoreSetting_TaskServerListCheckIntervalMinutes.MaxValue,
                CoreSetting_TaskServerListCheckIntervalMinutes.DefaultValue);

            xmlBuilder.WriteStartElement("ClientPolicy");
            xmlBuilder.WriteAttributeString("agentClsid", "Brareza.ClientTaskAgent");
            // Send std TS list check interval. Do not send initial interval.
            WriteSettingsXml(xmlBuilder, checkInterval.Value);
            xmlBuilder.WriteEndElement();

            base.OnBuildClientConfigXml(workstationGuid, xmlBuilder);
        }

        /// <summary>
        /// Only the agent-config path passes an interval; the storage path passes null, so
        /// tsListCheckInterval is left out. With default fields the output is timeout="15"
        /// preventComputerFromSleeping="False" taskReportingInterval="15"
        /// serverFindMethod="FewestComputers" recommendedServerFindMethod="None".
        /// </summary>
        private void WriteSettingsXml(XmlTextWriter xmlBuilder, Int32? tsListCheckIntervalMinutes)
        {
            xmlBuilder.WriteStartElement("settings");

            // Invariant culture keeps the number free of culture-specific formatting.
            xmlBuilder.WriteAttributeString("timeout", m_taskUpdateIntervalMin.ToString(CultureInfo.InvariantCulture));
            xmlBuilder.WriteAttributeString("preventComputerFromSleeping",
                _preventComputerFromSleeping.ToString(CultureInfo.InvariantCulture));
            // Fixed text that does not come from m_taskUpdateIntervalMin.
            xmlBuilder.WriteAttributeString("taskReportingInterval", "15");
            if (tsListCheckIntervalMinutes.HasValue)
            {
                xmlBuilder.WriteAttributeString("tsListCheckInterval",
                    tsListCheckIntervalMinutes.ToString());
            }

            xmlBuilder.WriteAttributeString("serverFindMethod", m_serverFindMethod.ToString());
            xmlBuilder.WriteAttributeString("recommendedServerFindMethod",
                m_recommendedServerFindMethod.ToString());

            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Overload used for stored item XML, where the list check interval is omitted.
        /// </summary>
        protected void WriteSettingsXml(XmlTextWriter xmlBuilder)
        {
            WriteSettingsXml(xmlBuilder, null);
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            // The settings element follows the base output, and OnFromXml finds it by the name
            // "settings" under the item element.
            WriteSettingsXml(xmlBuilder);
        }

        /// <summary>
        /// If there is no settings element, every field keeps its current value. If an enum name is
        /// not recognised, Enum.Parse throws and the exception is logged; fields assigned before
        /// the failing one keep their new values and later fields keep their old ones.
        /// </summary>
        protected override void OnFromXml(XmlNode itemElem)
        {
            base.OnFromXml(itemElem);

            XmlNode settingsXmlNode = itemElem.SelectSingleNode("settings");

            if (settingsXmlNode == null)
                return;

            try
            {
                // Falls back to 15 when the attribute is missing.
                m_taskUpdateIntervalMin = XmlNodeHelper.GetAttrInt(settingsXmlNode, "timeout", 15);
                _preventComputerFromSleeping = XmlNodeHelper.GetAttrBool(settingsXmlNode,
                    "preventComputerFromSleeping", false);
                // Parsing ignores case, so "fewestcomputers" reads back the same as the name that
                // ToString writes.
                m_serverFindMethod =
                    (ClientTaskAgentServerFindMethod)Enum.Parse(typeof(ClientTaskAgentServerFindMethod),
                        XmlNodeHelper.GetAttr(settingsXmlNode, "serverFindMethod",
                            ClientTaskAgentServerFindMethod.FewestComputers.ToString()), true);
                m_recommendedServerFindMethod =
                    (ClientTaskAgentServerFindMethod)Enum.Parse(typeof(ClientTaskAgentServerFindMethod),
                        XmlNodeHelper.GetAttr(settingsXmlNode, "recommendedServerFindMethod",
                            ClientTaskAgentServerFindMethod.None.ToString()), true);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Catch exception for item: " + Guid, ex);
            }
        }

        public ITaskManagementPolicyEditControl CreatePolicyEditControl()
        {
            return new ClientTaskAgentConfigEditControl();
        }

        public ITaskManagementPolicyEditControl CreatePolicyTargetControl()
        {
            return new ConfigPolicyTargetControl();
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage image)
        {
            return "/Brareza/images/icnConfig.gif";
        }

        /// <summary>
        /// Wraps the base state and this policy's values in a single policyData element, which
        /// OnRestoreState receives.
        /// </summary>
        protected override void OnSaveState(XmlTextWriter xmlBuilder)
        {
            if (ServerTaskVerboseLevel.High)
                EventLog.ReportProfile("OnSaveState for item: " + this, LogCategory);

            xmlBuilder.WriteStartElement("policyData");

            base.OnSaveState(xmlBuilder);

            xmlBuilder.WriteElementString("serverFindMethod", ServerFindMethod.ToString());
            xmlBuilder.WriteElementString("recommendedServerFindMethod",
                RecommendedServerFindMethod.ToString());
            xmlBuilder.WriteElementString("taskReportingInterval",
                TaskUpdateIntervalMin.ToString(CultureInfo.InvariantCulture));
            xmlBuilder.WriteElementString("preventComputerFromSleeping",
                _preventComputerFromSleeping.ToString(CultureInfo.InvariantCulture));

            // To specify resource targets for agents. This extends ClientConfigPolicy, 
            // see Brareza.NS.StandardItems.Policies.ClientConfigPolicy for details
            xmlBuilder.WriteStartElement("resourceTargets");
            // Only the keys of ResourceTargets are stored, as GUID strings; OnRestoreState
            // rebuilds the list from them.
            foreach (Guid resourceTargetGuid in ResourceTargets.Keys)
                xmlBuilder.WriteElementString("resourceTarget", resourceTargetGuid.ToString());
            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Reads the elements that OnSaveState wrote. ServerFindMethod is not assigned here; the
        /// serverFindMethod element only supplies RecommendedServerFindMethod when needed.
        /// </summary>
        protected override void OnRestoreState(XmlElement restoreXmlElement)
        {
            if (ServerTaskVerboseLevel.High)
                EventLog.ReportProfile("OnRestoreState for item: " + this, LogCategory);

            base.OnRestoreState(restoreXmlElement);

            try
            {
                XmlNode xn = restoreXmlElement.SelectSingleNode("recommendedServerFindMethod");
                if (xn != null)
                    RecommendedServerFindMethod = (ClientTaskAgentServerFindMethod)Enum.Parse(
                        typeof(ClientTaskAgentServerFindMethod), xn.InnerText, true);

                // For example, with no recommendedServerFindMethod element and serverFindMethod
                // "FewestComputers", RecommendedServerFindMethod becomes FewestComputers.
                if (RecommendedServerFindMethod == ClientTaskAgentServerFindMethod.None)
                {
                    xn = restoreXmlElement.SelectSingleNode("serverFindMethod");
                    if (xn != null)
                        RecommendedServerFindMethod = (ClientTaskAgentServerFindMethod)Enum.Parse(
                            typeof(ClientTaskAgentServerFindMethod), xn.InnerText, true);
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Catch exception for item: " + Guid, ex);
            }

            // Keeps the current value when the element is absent.
            TaskUpdateIntervalMin = XmlHelper.GetChildInt(restoreXmlElement, "taskReportingInterval",
                TaskUpdateIntervalMin);
            // Defaults to false, not to the current value, when the element is absent.
            _preventComputerFromSleeping = XmlHelper.GetChildBool(restoreXmlElement,
                "preventComputerFromSleeping", false);

            XmlNodeList guidElems = restoreXmlElement.SelectNodes("resourceTargets/resourceTarget");
            // Sizes a new list to the node count. The shared empty instance is used only when
            // there are no nodes, and then the loop below adds nothing to it.
            IList<Guid> guids = guidElems != null && guidElems.Count > 0
                ? new List<Guid>(guidElems.Count)
                : EmptyList<Guid>.Instance;

            if (guidElems != null)
            {
                foreach (XmlNode guidElem in guidElems)
                {
                    try
                    {
                        // A GUID that fails to parse is skipped, and logged only when profile
                        // logging is on; the GUIDs after it are still added.
                        guids.Add(new Guid(guidElem.InnerText));
                    }
                    catch (Exception ex)
                    {
                        if (EventLog.IsProfile)
                            EventLog.ReportException(EventLog.SEVERITY_PROFILE,
                                "Invalid resource target guid in state of: " + this + ",\n value=[" +
                                guidElem.InnerText + "]", ex);
                    }
                }
            }

            // Replaces the whole target list with the parsed GUIDs, so any GUID that failed to
            // parse is dropped.
            ResourceTargets = new ResourceTargetList(guids);
        }
    }
}
