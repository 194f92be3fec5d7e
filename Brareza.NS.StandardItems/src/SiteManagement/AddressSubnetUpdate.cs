/*
 * Holds three persisted values for a schedulable task item: a last-run date and two counts. It
 * writes them in two XML forms: plain child elements for the item's definition (OnToXml and
 * OnFromXml), and a policyData wrapper for saved state (OnSaveState and OnRestoreState). Each
 * reader calls the base class first, then reads lastRunDate, tcpipCount and subnetCount, falling
 * back to the field defaults for any element that is missing. The task and scheduling members do
 * no work: ExecuteTask returns null, the task reports that it cannot be stopped, and OnSchedule is
 * empty. As a result, the three values are set only by the two readers.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Xml;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;

namespace Brareza.NS.StandardItems.SiteManagement
{
    [Serializable]
    [Guid("45F80191-452B-45F1-ABD5-EA035291B8D5")]
    [Obsolete("The table which this schedule updates no longer exists")]
    public class AddressSubnetUpdate : Item, IItemScheduling, IItemTask
    {
        #region Defaults

        /// <summary>
        /// The readers restore this same date whenever no lastRunDate element is found.
        /// </summary>
        private DateTime m_lastRunDate = new DateTime(2000, 1, 1);
        private int m_tcpipCount = 0;
        private int m_subnetCount = 0;

        #endregion

        #region Constructors

        public AddressSubnetUpdate()
        {
        }
                
        /// <summary>
        /// Reads the Xml and restores the item's properties from the Xml.
        /// </summary>
        /// <param name="itemNode">Xml element containing the data for the item.</param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            XmlNode node;
            
            node = itemNode.SelectSingleNode("lastRunDate");
            if (node != null)
            {
                // The date is stored as its tick count, so the round trip keeps full precision but
                // not the DateTimeKind. Text that is not a number throws a FormatException.
                Int64 ticks = Convert.ToInt64(node.InnerText);
                m_lastRunDate = new DateTime(ticks);
            }
            else
            {
                m_lastRunDate = new DateTime(2000, 1, 1);
            }

            node = itemNode.SelectSingleNode("tcpipCount");
            if (node != null)
            {
                // Convert.ToInt32 throws on text that is not a number or that falls outside the
                // Int32 range.
                m_tcpipCount = Convert.ToInt32(node.InnerText);
            }
            else
            {
                m_tcpipCount = 0;
            }

            node = itemNode.SelectSingleNode("subnetCount");
            if (node != null)
            {
                m_subnetCount = Convert.ToInt32(node.InnerText);
            }
            else
            {
                m_subnetCount = 0;
            }
        }

        /// <summary>
        /// Appends Xml to the xmlBuilder object fragment based on the items internal data.
        /// </summary>
        /// <param name="xmlBuilder">Xml element fragment to append data to.</param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // Written as a raw tick count so that OnFromXml can rebuild exactly the same DateTime
            // value.
            xmlBuilder.WriteElementString("lastRunDate", Convert.ToString(m_lastRunDate.Ticks));
            xmlBuilder.WriteElementString("tcpipCount", Convert.ToString(m_tcpipCount));
            xmlBuilder.WriteElementString("subnetCount", Convert.ToString(m_subnetCount));
        }

        #endregion

        #region IItem Members

        /// <summary>
        /// Called when an instance of this item is scheduled.  An item scheduled means that it
        /// runs on a regular basis.
        /// </summary>
        public override void OnSchedule(string identifier)
        {
        }

        #endregion

        #region IItemTask Members

        /// <summary>
        /// Does nothing and returns null whatever arguments or state are passed.
        /// </summary>
        public object ExecuteTask(Hashtable args, ItemTaskState state)
        {
            return null;
        }

        /// <summary>
        /// Returning false tells callers the task cannot be stopped, which matches the empty Stop
        /// method.
        /// </summary>
        public bool IsStoppable
        {
            get
            {
                return false;
            }
        }

        public void Stop()
        {
        }
        #endregion

        #region overrides from Item class

        protected override void OnSaveState(XmlTextWriter xmlBuilder)
        {
            EventLog.ReportVerbose(string.Format("OnSaveState for Item \"{0}\"", this.Name));
            // The wrapper is opened before the base call, so the base class's state is written
            // inside policyData together with this item's three elements.
            xmlBuilder.WriteStartElement("policyData");
            base.OnSaveState(xmlBuilder);

            xmlBuilder.WriteElementString("lastRunDate", this.m_lastRunDate.Ticks.ToString());
            xmlBuilder.WriteElementString("tcpipCount", this.m_tcpipCount.ToString());
            xmlBuilder.WriteElementString("subnetCount", this.m_subnetCount.ToString());

            // Closes policyData; without this call the wrapper would stay open around whatever the
            // caller writes next.
            xmlBuilder.WriteEndElement();
        }

        protected override void OnRestoreState(XmlElement restoreXmlElement)
        {
            EventLog.ReportVerbose(string.Format("OnRestoreState for Item \"{0}\"", this.Name));

            base.OnRestoreState(restoreXmlElement);

            XmlNode node;

            // The XPath is relative, so the three elements must be direct children of the element
            // passed in, not nested inside a policyData child of it.
            node = restoreXmlElement.SelectSingleNode("lastRunDate");

            if (node != null)
            {
                Int64 ticks = Convert.ToInt64(node.InnerText);
                this.m_lastRunDate = new DateTime(ticks);
            }
            else
                this.m_lastRunDate = new DateTime(2000, 1, 1);

            node = restoreXmlElement.SelectSingleNode("tcpipCount");

            if (node != null)
                this.m_tcpipCount = Convert.ToInt32(node.InnerText);
            else
                this.m_tcpipCount = 0;

            node = restoreXmlElement.SelectSingleNode("subnetCount");

            if (node != null)
                this.m_subnetCount = Convert.ToInt32(node.InnerText);
            else
                this.m_subnetCount = 0;
        }
        #endregion
    }
}
