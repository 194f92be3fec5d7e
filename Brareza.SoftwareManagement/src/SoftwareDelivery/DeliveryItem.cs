/*
 * A policy entry that points at one delivery item through ItemGuid and says how it should run:
 * failure handling, retries, a termination time, a run restriction and, when overrides are on, a
 * remediation setting and schedule. LoadFromXml and SaveToXml go through OnFromXml and OnToXml,
 * which read and write a SoftwareComponent element, followed by override elements beside it when
 * UseOverrides is set. The static delete helpers load each item writable and delete it, logging
 * failures instead of throwing. CopySettingsFrom takes the four execution options from another
 * entry and keeps that entry as the defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
	/// <summary>
	/// Represents a software delivery package or an installation task to be executed on an endpoint device.
	/// </summary>
    [Guid("D633A8A2-F634-4a59-95AE-112D6D26A044")]
    public class DeliveryItem : ClientConfigMessagingHandlerPolicy
    {
        protected Guid m_DeliveryItemGuid;
        protected bool m_bInclude;
        protected Guid m_executionTriggerGuid;
        protected bool m_bUseOverrides;

        /// <summary>
        /// Both are set by LoadFromXml before OnFromXml runs, so they are in place while the XML is
        /// parsed. The one-argument LoadFromXml sets false and null.
        /// </summary>
        protected bool m_respectSrmState;
        protected DeliveryItem m_defaults;

        // execution override properties
        protected SWDTaskBasedPolicy.FailureOptions m_eFailureOption;
        protected int m_maxScheduleRetries;
        protected int m_terminateAfter;
        protected RunRestriction m_eRunRestriction;
        protected SWDTaskBasedPolicy.RemediationSettings m_RemediationSetting;
        protected Guid m_gRegisteredRemediationSchedule;

        /// <summary>
        /// A new entry starts included, with Abort on failure, 300 for TerminateTaskAfter,
        /// NewOrChanged and ASAP. MaxRetries and UseOverrides keep their zero and false defaults.
        /// OnFromXml uses 360, not 300, when terminateAfter is missing.
        /// </summary>
        protected DeliveryItem()
        {
            m_bInclude = true;

            // always have a unique execution trigger Guid
            m_executionTriggerGuid = Guid.NewGuid();
            m_eFailureOption = SWDTaskBasedPolicy.FailureOptions.Abort;            
            m_terminateAfter = 300;
            m_eRunRestriction = RunRestriction.NewOrChanged;
            m_RemediationSetting = SWDTaskBasedPolicy.RemediationSettings.ASAP;
        }

        /// <summary>
        /// Need a virtual property to get the DLT/DLI item guid
        /// </summary>
        public virtual Guid ItemGuid
        {
            get { return m_DeliveryItemGuid; }
            set { m_DeliveryItemGuid = value; }
        }

        /// <summary>
        /// Need a virtual property to get whether the DI is included in the policy
        /// </summary>
        public virtual bool Include
        {
            get { return m_bInclude; }
            set { m_bInclude = value; }
        }

        public Guid ExecutionTriggerGuid
        {
            get
            {
                // A Guid left or set to empty is replaced on first read, so callers never get
                // Guid.Empty, and the new value then stays for this object.
                if (m_executionTriggerGuid == Guid.Empty)
                    m_executionTriggerGuid = Guid.NewGuid();
                return m_executionTriggerGuid;
            }
        }

        public bool UseOverrides
        {
            get { return m_bUseOverrides; }
            set { m_bUseOverrides = value; }
        }

        #region Execution Options

        public SWDTaskBasedPolicy.FailureOptions FailureOption
        {
            get { return m_eFailureOption; }
            set { m_eFailureOption = value; }
        }

        public int MaxRetries
        {
            get { return m_maxScheduleRetries; }
            set { m_maxScheduleRetries = value; }
        }

        public int TerminateTaskAfter
        {
            get { return m_terminateAfter; }
            set { m_terminateAfter = value; }
        }

        public RunRestriction RunRestriction
        {
            get { return m_eRunRestriction; }
            set { m_eRunRestriction = value; }
        }

        public SWDTaskBasedPolicy.RemediationSettings OverrideRemediationSetting
        {
            get { return m_RemediationSetting; }
            set { m_RemediationSetting = value; }
        }

        public Guid RegisteredRemediationSchedule
        {
            get { return m_gRegisteredRemediationSchedule; }
            set { m_gRegisteredRemediationSchedule = value; }
        }

        #endregion

        public void LoadFromXml(XmlNode parentNode)
        {
            LoadFromXml(parentNode, false, null);
        }

        public void LoadFromXml(XmlNode parentNode, bool respectSrmState, DeliveryItem defaults)
        {
            m_respectSrmState = respectSrmState;
            m_defaults = defaults;
            this.OnFromXml(parentNode);
        }

        public void SaveToXml(System.Xml.XmlTextWriter xmlBuilder)
        {
            this.OnToXml(xmlBuilder);
        }

        /// <summary>
        /// Build up hash XML that represents this delivery item
        /// </summary>
        /// <param name="xmlBuilder"></param>
        public virtual void BuildHashXml(XmlTextWriter xmlBuilder)
        {
            // A null writer writes nothing and raises no error.
            if (null == xmlBuilder)
                return;

            xmlBuilder.WriteElementString("itemGuid", ItemGuid.ToString());
            xmlBuilder.WriteElementString("include", Include.ToString());
        }

        /// <summary>
        /// Delete the Delivery Item
        /// </summary>
        public static void DeleteDeliveryItem(Guid itemGuid, bool ignoreParentReferences)
        {
            try
            {
                DeliveryItem deliveryItem;
                // An item that does not exist or cannot be loaded writable is skipped without a
                // message.
                if (!Item.TryGetItem(itemGuid, ItemLoadFlags.Writeable, out deliveryItem))
                    return;

                // The flag is inverted into RestrictsItemReferenceDeletion before Delete, so
                // Delete sees the restriction only when parent references are not to be ignored.
                deliveryItem.RestrictsItemReferenceDeletion = !ignoreParentReferences;
                deliveryItem.Delete();
            }
            catch (Exception ex)
            {
                // Failures from loading or deleting are logged as warnings and swallowed, so
                // callers such as DeleteDeliveryItems carry on with the next item.
                EventLog.ReportException(EventLog.SEVERITY_WARNING,
                    "Failed to delete DeliveryItem: " + itemGuid, ex);
            }
        }

        /// <summary>
        /// Delete the Delivery Item
        /// </summary>
        public static void DeleteDeliveryItems(ICollection<DeliveryItem> items, bool ignoreParentReferences)
        {
            if ((null == items) || (items.Count == 0))
                return;

            foreach (DeliveryItem deliveryItem in items)
            {
                // Deletes by the entry's own Guid, not its ItemGuid. Each call catches its own
                // exceptions, so one failure does not stop the loop.
                DeleteDeliveryItem(deliveryItem.Guid, ignoreParentReferences);
            }
        }

        /// <summary>
        /// Copy a subset of properties from this instance of the Delivery Item to the passed in Delivery Item
        /// </summary>
        /// <param name="itemFrom"></param>
        public virtual void CopySettingsFrom(DeliveryItem itemFrom)
        {
            if (null==itemFrom) return;
            // The source entry is kept as the defaults. UseOverrides, the remediation settings,
            // ItemGuid and Include are not copied.
            m_defaults = itemFrom;
            FailureOption = itemFrom.FailureOption;
            MaxRetries = itemFrom.MaxRetries;
            TerminateTaskAfter = itemFrom.TerminateTaskAfter;
            RunRestriction = itemFrom.RunRestriction;
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            // The output is a SoftwareComponent element with itemGuid, include and useOverrides
            // attributes and runRestriction, failureOption, terminateAfter and maxRetries
            // children. Override elements, when written, follow as siblings after its end tag,
            // which is why OnFromXml reads them from the outer node.
            xmlBuilder.WriteStartElement("SoftwareComponent");
            xmlBuilder.WriteAttributeString("itemGuid", m_DeliveryItemGuid.ToString());
            xmlBuilder.WriteAttributeString("include", m_bInclude.ToString());
            xmlBuilder.WriteAttributeString("useOverrides", UseOverrides.ToString());
            xmlBuilder.WriteElementString("runRestriction", RunRestriction.ToString());
            xmlBuilder.WriteElementString("failureOption", FailureOption.ToString());
            xmlBuilder.WriteElementString("terminateAfter", TerminateTaskAfter.ToString());
            xmlBuilder.WriteElementString("maxRetries", MaxRetries.ToString());
            xmlBuilder.WriteEndElement();

            if (UseOverrides)
            {
                BuildExecutionOverrideXml(xmlBuilder);
            }
        }

        public virtual void BuildExecutionOverrideXml(XmlTextWriter xmlBuilder)
        {
            if (null == xmlBuilder)
                return;
            // String concatenation writes the enum member's name, the same form OnFromXml parses
            // back.
            xmlBuilder.WriteElementString("remediationSetting", "" + OverrideRemediationSetting);
            // The schedule Guid is written only when it is set and the setting is
            // RegisteredSchedule. In every other case OnFromXml reads it back as Guid.Empty.
            if (this.RegisteredRemediationSchedule != Guid.Empty && OverrideRemediationSetting == SWDTaskBasedPolicy.RemediationSettings.RegisteredSchedule)
                xmlBuilder.WriteElementString("registeredRemediationSchedule", RegisteredRemediationSchedule.ToString());
        }

        protected override void OnFromXml(XmlNode node)
        {
            base.OnFromXml(node);
            try
            {
                // root is the node itself and is used below for the override elements written
                // beside SoftwareComponent. If either root or SoftwareComponent is missing, only a
                // warning is logged and every field keeps its prior value.
                XmlElement root = node as XmlElement;
                var policyElement = node.SelectSingleNode("SoftwareComponent") as XmlElement;
                if (null != root && null != policyElement)
                {
                    // A missing or malformed itemGuid attribute makes the Guid constructor throw.
                    // The catch below logs it, and the remaining fields are left unread.
                    m_DeliveryItemGuid = new Guid(policyElement.GetAttribute("itemGuid"));
                    m_bInclude = StringUtils.IsTrueText(policyElement.GetAttribute("include"));
                    UseOverrides = StringUtils.IsTrueText(policyElement.GetAttribute("useOverrides"));
                    // Each option falls back to the default passed here: Abort, NewOrChanged, 360
                    // and 0. For example, an entry saved without a terminateAfter element reads
                    // back as 360.
                    FailureOption = Helpers.ParseEnum<SWDTaskBasedPolicy.FailureOptions>(XmlUtils.GetXmlNodeText(policyElement, "failureOption", SWDTaskBasedPolicy.FailureOptions.Abort.ToString()), true, SWDTaskBasedPolicy.FailureOptions.Abort);
                    RunRestriction = Helpers.ParseEnum<RunRestriction>(XmlUtils.GetXmlNodeText(policyElement, "runRestriction", RunRestriction.NewOrChanged.ToString()), true, RunRestriction.NewOrChanged);
                    TerminateTaskAfter = Helpers.ParseInt(XmlUtils.GetXmlNodeText(policyElement, "terminateAfter", "360"), 360);
                    MaxRetries = Helpers.ParseInt(XmlUtils.GetXmlNodeText(policyElement, "maxRetries", "0"), 0);

                    // With overrides off, the remediation setting and registered schedule are not
                    // read. They keep their current values, which are ASAP and Guid.Empty on a new
                    // object.
                    if (!UseOverrides)
                        return; // skip overrides setting, populated above
    
                    OverrideRemediationSetting = Helpers.ParseEnum<SWDTaskBasedPolicy.RemediationSettings>(XmlUtils.GetXmlNodeText(root, "remediationSetting", SWDTaskBasedPolicy.RemediationSettings.ASAP.ToString()), true, SWDTaskBasedPolicy.RemediationSettings.ASAP);
                    RegisteredRemediationSchedule = XmlUtils.GetXmlNodeGuid(root, "registeredRemediationSchedule", Guid.Empty);
                }
                else
                {
                    EventLog.ReportWarning("Failed to deserialize delivery item!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including one from the Guid parse above, are logged and not
                // rethrown, so a bad entry leaves a partly filled object.
                EventLog.ReportException("Unable to import the delivery Item", ex);
            }
        }
    }
}
