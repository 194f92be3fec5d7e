/*
 * Holds the settings of an inventory-agent client policy, a raw XML execution schedule and a
 * send-full flag, and moves them between three XML forms. OnFromXml and OnToXml read and write the
 * item's own elements. OnSaveState wraps that output with Enabled and the resource target GUIDs in
 * a SavedData element, and OnRestoreState reads the same element names back, so the two pairs must
 * stay in step. OnBuildClientConfigXml writes the ClientPolicy fragment for a requesting
 * workstation and adds the static exe-only scan setting. The IItemPresentation members supply the
 * tree icon, the edit URL and the menu.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.DotNetLib.Xml;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.Utilities;

namespace Brareza.SoftwareManagement.Policies
{
	[Guid("6D9053C6-0FC3-4d1b-9C27-5BFC60FC82C7")]
	public class SMFAgentInventoryConfig : ClientConfigPolicy, IItemPresentation
    {
	    /// <summary>
		/// Client policy configuration setting part.
		/// </summary>
	    private static readonly BoolConfigurationSetting SMFSoftwareScanFilesExeOnly =
		    new BoolConfigurationSetting("SMFSoftwareScanFilesExeOnly", true);
		
        /// <summary>
        /// Starts false, so a policy whose XML has no SendFullNSE element writes False to clients.
        /// </summary>
        protected bool m_bSendFullNSE;
        /// <summary>
        /// Starts empty, so OnToXml leaves out the ScheduleXml element until a schedule is
        /// assigned.
        /// </summary>
        protected string m_ExecScheduleXml = String.Empty;

        public SMFAgentInventoryConfig() { }

        /// <summary>
        /// Holds XML markup rather than plain text: every writer emits it with WriteRaw, unescaped,
        /// so it must be a well-formed fragment.
        /// </summary>
        public string ExecutionSchedule
        {
            get { return m_ExecScheduleXml; }
            set { m_ExecScheduleXml = value; }
        }
        public bool SendFullNSE
        {
            get { return m_bSendFullNSE; }
            set { m_bSendFullNSE = value; }
        }

		
        /// <summary>
        /// Base fields are read first. A missing ScheduleXml or SendFullNSE child leaves the
        /// current value unchanged. Any SendFullNSE text that StringUtils.IsTrueText rejects sets
        /// the flag to false.
        /// </summary>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            XmlNode schedule = itemNode.SelectSingleNode("ScheduleXml");
            if (schedule != null) { ExecutionSchedule = schedule.InnerXml; }
            var sendFullNSE = itemNode.SelectSingleNode("SendFullNSE");
            if (sendFullNSE != null)
            {
                if (StringUtils.IsTrueText(sendFullNSE.InnerText.ToString())) { SendFullNSE = true; }
                else { SendFullNSE = false; }
            }
        }

        /// <summary>
        /// ScheduleXml is written only when a schedule is set. SendFullNSE is always written, as
        /// bool.ToString gives it ("True" or "False"), for OnFromXml to read back.
        /// </summary>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            if (!string.IsNullOrEmpty(ExecutionSchedule))
            {
                xmlBuilder.WriteStartElement("ScheduleXml");
                xmlBuilder.WriteRaw(ExecutionSchedule);
                xmlBuilder.WriteEndElement();
            }
            xmlBuilder.WriteStartElement("SendFullNSE");
            xmlBuilder.WriteRaw(SendFullNSE.ToString());
            xmlBuilder.WriteEndElement();
        }
        /// <summary>
        /// Writes, in order, the base state, the OnToXml elements, Enabled and the target list, all
        /// inside one SavedData element that the final WriteEndElement closes. OnRestoreState looks
        /// these up as direct children of the element it is given.
        /// </summary>
        protected override void OnSaveState(XmlTextWriter xmlBuilder)
        {
            xmlBuilder.WriteStartElement("SavedData");
            base.OnSaveState(xmlBuilder);
            OnToXml(xmlBuilder);
            xmlBuilder.WriteStartElement("Enabled");
            xmlBuilder.WriteRaw(Enabled.ToString());
            xmlBuilder.WriteEndElement();
            // With no targets, no resourceTargets element is written, and a restore then adds
            // nothing.
            if (ResourceTargets.Count > 0)
            {
                xmlBuilder.WriteStartElement("resourceTargets");
                foreach (Guid gdKey in ResourceTargets.Keys)
                {
                    xmlBuilder.WriteStartElement("resourceTarget");
                    xmlBuilder.WriteAttributeString("guid", gdKey.ToString());
                    xmlBuilder.WriteEndElement();
                }
                xmlBuilder.WriteEndElement();
            }
            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// OnFromXml runs on the same element, so the schedule and the flag are restored along with
        /// Enabled and the targets.
        /// </summary>
        protected override void OnRestoreState(XmlElement restoreXmlElement)
        {
            base.OnRestoreState(restoreXmlElement);
            OnFromXml(restoreXmlElement);
            var node = restoreXmlElement.SelectSingleNode("Enabled");
            if (node != null)
            {
                if (StringUtils.IsTrueText(node.InnerText.ToString()))
                {
                    Enabled = true;
                }
                else
                {
                    Enabled = false;
                }
            }

            // Restored targets are merged into the existing ResourceTargets rather than replacing
            // them. A guid attribute that is not a valid GUID makes the Guid constructor throw a
            // FormatException.
            var resourceTargetsNodes = restoreXmlElement.SelectNodes("resourceTargets/resourceTarget");
            if (resourceTargetsNodes != null && resourceTargetsNodes.Count > 0)
            {
                foreach (XmlNode resourceTargetNode in resourceTargetsNodes)
                {
                    XmlAttribute guidAttrib = resourceTargetNode.Attributes["guid"];
                    if (guidAttrib != null)
                    {
                        var guid = new Guid(guidAttrib.Value);
                        // GUIDs listed in ObsoleteResourceTargets and GUIDs already present are
                        // skipped, so a repeated restore adds no duplicates.
                        if (!ObsoleteResourceTargets.Contains(guid) &&
                            !ResourceTargets.Keys.Contains(guid))
                            ResourceTargets.Add(guid);
                    }
                }
            }
        }

        /// <summary>
        /// Which XML page gets launched when user wants to edit this policy
        /// </summary>
        protected override string OnGetBaseUrl(Hashtable args)
        {
            // Same page as IItemPresentation.GetUrl, but without the ItemGuid query argument.
            return "/Brareza/SoftwareManagement/SMFAgentConfig.aspx";
        }

        /// <summary>
        /// Populate the menu that is displayed when this policy is right clicked in the tree
        /// </summary>
        protected override void OnGetCurrentContextMenu(Hashtable args,
                                                            ContextMenu contextMenu)
        {
            base.OnGetCurrentContextMenu(args, contextMenu);
        }

        /// <summary>
        /// Provides the image that is displayed next to this policy in the tree
        /// </summary>
        public override string GetTreeNodeImage(TreeNodeImage image)
        {
            // Called through the class type this returns the task icons. A call through
            // IItemPresentation reaches the explicit implementation below and gets the software
            // inventory icons instead.
            if (Enabled)
                return "/Brareza/NS/images/icn20Tasks.gif";
            return "/Brareza/NS/images/icn20TasksGray.gif";
        }

        #region IItemPresentation Members

        /// <summary>
        /// Explicit interface member that only forwards to the base menu.
        /// </summary>
        ContextMenu IItemPresentation.GetCurrentContextMenu(Hashtable args)
        {
            return base.GetCurrentContextMenu(args);
        }

        string IItemPresentation.GetTreeNodeImage(TreeNodeImage image)
        {
            if (Enabled) return "/Brareza/SoftwareManagement/Images/softwareinventory20.gif";
            return "/Brareza/SoftwareManagement/Images/softwareinventory20-disabled.gif";
        }

        string IItemPresentation.GetUrl(Hashtable args)
        {
            return "/Brareza/SoftwareManagement/SMFAgentConfig.aspx?ItemGuid=" + Guid;
        }

        bool IItemPresentation.SupportsDownLevelBrowser()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Only forwards to the base class and adds nothing of this policy.
        /// </summary>
        public override void OnBuildClientConfigXml2(System.Guid workstationGuid, System.Xml.XmlNode requestDocumentElement, System.Xml.XmlTextWriter xmlBuilder)
        {
            base.OnBuildClientConfigXml2(workstationGuid, requestDocumentElement, xmlBuilder);
        }

		/// <summary>
		/// Creates configuration with specific for software inventory options.
		/// Target client class: SMFAgent.SMFAgent.
		/// </summary>
		/// <param name="workstationGuid">Target machine that requested <c>ClientConfig</c> policies.</param>
		/// <param name="xmlBuilder">Target xml fragment stream.</param>
        public override void OnBuildClientConfigXml(System.Guid workstationGuid, System.Xml.XmlTextWriter xmlBuilder)
        {
            // A null writer is logged and nothing is written; no exception reaches the caller.
            if (xmlBuilder == null)
            {
                EventLog.ReportException(
					"Failed to build Client Config: The specified XmlTextWriter was null", null);
                return;
            }

            // The ElementWriter is given the ClientPolicy name and is disposed only after
            // SMFInventoryPolicy has been closed inside it.
            using (new ElementWriter(xmlBuilder, "ClientPolicy"))
            {
                xmlBuilder.WriteAttributeString("agentClsid", "SMFAgent.SMFAgent");

                // Inventory Policy data
                xmlBuilder.WriteStartElement("SMFInventoryPolicy");
                xmlBuilder.WriteElementString("SendFullNSE", SendFullNSE.ToString());
				// Comes from the static setting, whose constructor default is true, not from this
				// policy instance.
				xmlBuilder.WriteElementString("SMFSoftwareScanFilesExeOnly",
					SMFSoftwareScanFilesExeOnly.Value.ToString());

                // Unlike OnToXml, ExecutionSchedule is written even when the schedule is empty.
                xmlBuilder.WriteStartElement("ExecutionSchedule");
                xmlBuilder.WriteRaw(ExecutionSchedule);
                xmlBuilder.WriteEndElement();
                // Closes SMFInventoryPolicy; ClientPolicy is left to the using scope.
                xmlBuilder.WriteEndElement();
            }
        }

        /// <summary>
        /// OnRestoreState drops these GUIDs when it reads saved targets back.
        /// </summary>
        private static Guid[] ObsoleteResourceTargets = {
	        new Guid("2147A59D-CC8C-4d51-9E5A-9625E1166C32"),
	        new Guid("8C609F62-940F-472f-9FC8-AFA35161B106") };
    }
}
