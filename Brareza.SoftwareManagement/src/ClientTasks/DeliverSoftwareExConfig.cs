/*
 * Holds two delivery task settings: whether to kill the task after a time limit, and that limit in
 * minutes. The values are written to XML elements and read back with defaults when an element is
 * missing.
 */
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Diagnostics.Logging;

namespace Brareza.SoftwareManagement.ClientTasks
{
    [System.Runtime.InteropServices.Guid("443A4449-1238-4d2b-9919-AC03C5B1A269")]
    public class DeliverSoftwareExConfig : Item
    {
        /// <summary>
        /// The field starts as false, but OnFromXml defaults to true when the element is absent.
        /// </summary>
        private bool killTaskAfterMaxMinutes = false;
        private int maxRunTimeInMinutes;

        public bool KillTaskAfterMaxMinutes
        {
            get { return killTaskAfterMaxMinutes; }
            set { killTaskAfterMaxMinutes = value; }
        }

        public int MaxRunTimeInMinutes
        {
            get { return maxRunTimeInMinutes; }
            set { maxRunTimeInMinutes = value; }
        }
        
        #region ToXmlFromXml
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // These element names must match the ones OnFromXml reads.
            xmlBuilder.WriteElementString("killTaskAfterMaxMinutes", KillTaskAfterMaxMinutes.ToString());
            xmlBuilder.WriteElementString("maxRunTimeInMinutes", MaxRunTimeInMinutes.ToString());
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            // Now the attributes.
            KillTaskAfterMaxMinutes = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "killTaskAfterMaxMinutes", "true"));
            // A missing element gives "300". If parsing fails, for example on "abc", TryParse
            // leaves the field at 0, and the bad text is logged only in verbose mode.
            string maxRunTimeText = XmlUtils.GetXmlNodeText(itemNode, "maxRunTimeInMinutes", 300.ToString());
            if (!int.TryParse(maxRunTimeText, out maxRunTimeInMinutes)
                && EventLog.IsVerbose)
            {
                EventLog.ReportVerbose(string.Format("maxRunTimeInMinutes filled with wrong value: {0}", maxRunTimeText));
            }
        }
        #endregion
    }
}
