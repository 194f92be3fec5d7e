/*
 * Holds one agent client policy as a tree of nested serializable classes whose field initializers
 * are the defaults, and converts it to and from XML. FromXml reads a clientPolicies/clientPolicy
 * node into m_ClientPolicy, falling back to a default for each missing attribute. It takes the
 * power management ports from core settings and derives the multicast session timeout minutes and
 * percent from each other. ToXml writes the same lower-case layout back. OnBuildClientConfigXml
 * writes a capitalized layout for one workstation, choosing credentials and encryption key by
 * agent versions that CheckClientAgentVersion reads from the database. Failures in all three are
 * logged and rethrown wrapped in BrireRenException.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.Resource;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Serialization;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.AgentSettings
{
    /// <summary>
    /// ClientSettings container
    /// </summary>
    [Serializable]
    public class ClientSettings
    {
        /// <summary>
        /// 
        /// </summary>
        public ClientSettings()
        {

        }

        /// <summary>
        /// client policy struct
        /// </summary>
        [Serializable]
        public class sClientPolicy
        {
            /// <summary>
            /// idref
            /// </summary>
            public string idref = "BasicClientConfig";
            /// <summary>
            /// enabled
            /// </summary>
            public string enabled = "true";
            /// <summary>
            /// 
            /// </summary>
            public sCommunications Communications = new sCommunications();
            /// <summary>
            /// 
            /// </summary>
            public sBlockouts Blockouts = new sBlockouts();
            /// <summary>
            /// 
            /// </summary>
            public sSMSIntegration SMSIntegration = new sSMSIntegration();
            /// <summary>
            /// 
            /// </summary>
            public sUI UI = new sUI();
            /// <summary>
            /// 
            /// </summary>
            public sSWD SWD = new sSWD();
            /// <summary>
            /// 
            /// </summary>
            public sMulticast Multicast = new sMulticast();

            /// <summary>
            /// 
            /// </summary>
            [Serializable]
            public class sCommunications
            {
                /// <summary>
                /// 
                /// </summary>
                public string EnableCompression = bool.TrueString;
                /// <summary>
                /// 
                /// </summary>
                public int EventSizeCompression = 200;
                /// <summary>
                /// Kept as text rather than bool: FromXml copies the NSUrl enabled attribute as it
                /// is and both writers emit it unchanged, so its casing passes straight through.
                /// FromXml and ToXml skip all three alternate URL fields when excludeSettings
                /// contains ClientSettingsItem.HEP_USEALTERNATEURL, but OnBuildClientConfigXml
                /// always writes them.
                /// </summary>
                public string AgentUseDifferentURL = bool.FalseString;
                /// <summary>
                /// Written as the text of the ServerName child element of NSUrl; it is empty by
                /// default and FromXml returns it to empty when the element is missing.
                /// </summary>
                public string AgentUseDifferentURLServerName = string.Empty;
                /// <summary>
                /// Written as the text of the ServerWeb child element of NSUrl; it is empty by
                /// default and when the element is missing.
                /// </summary>
                public string AgentUseDifferentURLServerWeb = string.Empty;
                /// <summary>
                /// 
                /// </summary>
                public sClientPoliciesRequest ClientPoliciesRequest = new sClientPoliciesRequest();
                /// <summary>
                /// 
                /// </summary>
                public sDataTransfer DataTransfer = new sDataTransfer();
                /// <summary>
                /// 
                /// </summary>
                public sBasicInventory BasicInventory = new sBasicInventory();
                /// <summary>
                /// Only EnablePowerManagement comes from the policy XML. FromXml fills port,
                /// multicastGroup and multicastPort from core settings, ToXml writes only the
                /// enabled flag, and OnBuildClientConfigXml writes the global agent settings item's
                /// values instead of these three fields.
                /// </summary>
                public sTCPIPReceiver TCPIPReceiver = new sTCPIPReceiver();

                /// <summary>
                /// 
                /// </summary>
                [Serializable]
                public class sClientPoliciesRequest
                {
                    /// <summary>
                    /// 
                    /// </summary>
                    public int Interval = 900;
                }

                /// <summary>
                /// 
                /// </summary>
                [Serializable]
                public class sDataTransfer
                {
                    /// <summary>
                    /// 
                    /// </summary>
                    public int BandwidthThreshold = 50000;
                    /// <summary>
                    /// 
                    /// </summary>
                    public string setting = "Medium";
                    /// <summary>
                    /// Buffer size in KiloBytes
                    /// </summary>
                    public int BufferSize = 1024;
                    /// <summary>
                    /// Buffer Delay in seconds
                    /// </summary>
                    public int BufferDelay = 40;
                    /// <summary>
                    /// array each item is array of [enabled, startTime, duration, amount, unit]
                    /// </summary>
                    public ArrayList arrOfThrottling = new ArrayList();
                    /// <summary>
                    /// 
                    /// </summary>
                    public bool ThrottlingUseUTC = false; //note uses client's time
                }

                /// <summary>
                /// 
                /// </summary>
                [Serializable]
                public class sBasicInventory
                {
                    /// <summary>
                    /// 
                    /// </summary>
                    public int Interval = 86400;
                }

                /// <summary>
                /// 
                /// </summary>
                [Serializable]
                public class sTCPIPReceiver
                {
                    /// <summary>
                    /// 
                    /// </summary>
                    public bool EnablePowerManagement = false;

                    /// <summary>
                    /// 
                    /// </summary>
                    public int port = 0;

                    /// <summary>
                    /// 
                    /// </summary>
                    public string multicastGroup = "";

                    /// <summary>
                    /// 
                    /// </summary>
                    public int multicastPort = 0;
                }
            }

            /// <summary>
            /// 
            /// </summary>
            [Serializable]
            public class sBlockouts
            {
                /// <summary>
                /// 
                /// </summary>
                public int randomBlockoutMax = 0;
                /// <summary>
                /// 
                /// </summary>
                public sBlockout Blockout = new sBlockout();
                /// <summary>
                /// 
                /// </summary>
                public bool BlockoutUseUTC = false; //note uses client's time

                /// <summary>
                /// 
                /// </summary>
                [Serializable]
                public class sBlockout
                {
                    /// <summary>
                    /// arrOfBlockouts  each item holds an array of [enabled, startTime, duration, type]
                    /// </summary>
                    public ArrayList arrOfBlockout = new ArrayList();
                }
            }

            /// <summary>
            /// 
            /// </summary>
            [Serializable]
            public class sSMSIntegration
            {
                ///<summary>
                /// 
                /// </summary>
                public sSWDelivery SWDelivery = new sSWDelivery();
                /// <summary>
                /// 
                /// </summary>
                [Serializable]
                public class sSWDelivery
                {
                    ///<summary>
                    /// 
                    /// </summary>
                    public string JobFilter = "true";
                }
            }

            /// <summary>
            /// 
            /// </summary>
            [Serializable]
            public class sUI
            {
                /// <summary>
                /// 
                /// </summary>
                public sTrayIcon TrayIcon = new sTrayIcon();
                /// <summary>
                /// 
                /// </summary>
                public sAgentLocal AgentLocal = new sAgentLocal();

                /// <summary>
                /// 
                /// </summary>
                [Serializable]
                public class sTrayIcon
                {
                    /// <summary>
                    /// 
                    /// </summary>
                    public bool enabled = true;
                }

                /// <summary>
                /// 
                /// </summary>
                [Serializable]
                public class sAgentLocal
                {
                    /// <summary>
                    /// 
                    /// </summary>
                    public int LangID = 0;

                }

            }

            /// <summary>
            /// 
            /// </summary>
            [Serializable]
            public class sSWD
            {
                /// <summary>
                /// 
                /// </summary>
                public string defaultMinSpeed = "0";
                /// <summary>
                /// 
                /// </summary>
                public string mandatoryAdvertPopup = "300";
                /// <summary>
                /// default is false
                /// </summary>
                public bool notifyArrivedMandatoryAdvert = false;
                /// <summary>
                ///  default is true
                /// </summary>
                public bool notifyArrivedOptionalAdvert = true;
                /// <summary>
                /// default is true
                /// </summary>
                public bool showSWDOptions = true;
                /// <summary>
                /// 
                /// </summary>
                public bool bMinDownloadSpeed = true;
                    /// <summary>
                /// 
                /// </summary>
                public bool bMinExecuteSpeed = false;
                /// <summary>
                /// 
                /// </summary>
                public int minDownloadSpeed = 0;
                /// <summary>
                /// 
                /// </summary>
                public int minExecuteSpeed = 0;
                /// <summary>
                /// 
                /// </summary>
                public bool downloadImmediately = true;

            }

            /// <summary>
            /// 
            /// </summary>
            [Serializable]
            public class sMulticast
            {
                /// <summary>
                /// FromXml fills every field in this class. sessionTimeoutMinutes and
                /// sessionTimeoutPercent are derived from each other using the client policies
                /// request interval, so the pair is only brought back into step by FromXml.
                /// </summary>
                public bool enabled = false;
                /// <summary>
                /// Read with default "true" through IsTrueText, and written by both writers as
                /// lower-case "true" or "false".
                /// </summary>
                public bool byDefaultEnabled = true;
                /// <summary>
                /// FromXml falls back to 4 when the attribute is missing, so this initializer only
                /// holds on an instance that has never been loaded.
                /// </summary>
                public int dataLimit = 1;
                /// <summary>
                /// FromXml's default for this field is also 10; both writers emit it as an
                /// attribute of the multicast element.
                /// </summary>
                public int maxSessionsPerSegment = 10;
                /// <summary>
                /// FromXml's default for this field is also 512.
                /// </summary>
                public int minPackageSize = 512;
                /// <summary>
                /// FromXml's default for this field is also 3.
                /// </summary>
                public int maxTransmissions = 3;
                /// <summary>
                /// Minutes form of the session timeout. OnBuildClientConfigXml multiplies it by 60
                /// when the format is not "percentage"; ToXml writes it directly in that case.
                /// </summary>
                public int sessionTimeoutMinutes = 8;
                /// <summary>
                /// Percent of the client policies request interval. The writers use it only when
                /// sessionTimeoutFormat is exactly "percentage".
                /// </summary>
                public int sessionTimeoutPercent = 50;
                /// <summary>
                /// FromXml lower-cases this before testing for "mins", but both writers compare it
                /// with "percentage" by exact case. Any other text, including a differently cased
                /// "Percentage", takes the minutes path when writing.
                /// </summary>
                public string sessionTimeoutFormat = "percentage";
                /// <summary>
                /// FromXml's default for this field is also 1.
                /// </summary>
                public int minClientsPerSession = 1;
                /// <summary>
                /// FromXml's default for this field is also 2.
                /// </summary>
                public int maxMasterMulticastSessions = 2;
                /// <summary>
                /// FromXml's default for this field is also 100.
                /// </summary>
                public int numClientsToBegin = 100;
            }

        }

        /// <summary>
        /// 
        /// </summary>
        public sClientPolicy m_ClientPolicy = new sClientPolicy();

        /// <summary>
        /// FromXml
        /// </summary>
        /// <param name="itemElem"></param>
        public void FromXml(XmlNode itemElem)
        {
            // Passes null for excludeSettings, so the alternate URL fields are read as well.
            FromXml(itemElem, null);
        }

        /// <summary>
        /// FromXml
        /// </summary>
        /// <param name="itemElem"></param>
        /// <param name="excludeSettings"></param>
        public void FromXml(XmlNode itemElem, Brareza.Common.Collections.Generic.ISet<string> excludeSettings)
        {
            try
            {
                // Path is relative to itemElem, so the caller passes the parent of clientPolicies.
                // A null itemElem throws at once. A missing clientPolicy leaves this node null,
                // and the direct SelectNodes call on it below throws at the latest; the catch
                // wraps either exception.
                XmlNode XmlNodeClientPolicy = itemElem.SelectSingleNode("clientPolicies/clientPolicy");

                //Attribute nodes of clientPolicy
                m_ClientPolicy.idref = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "@idref", "BasicClientConfig");
                // Like idref, enabled is kept as raw attribute text and is not checked to be a
                // boolean. Both fallbacks equal the field initializers.
                m_ClientPolicy.enabled = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "@enabled", "true");

                //Attribute nodes of Communications
                m_ClientPolicy.Communications.EnableCompression = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/compression/@enabled", bool.TrueString);
                // Convert.ToInt32 on the attribute text, so a non-numeric eventsSize throws
                // FormatException and aborts the load through the catch.
                m_ClientPolicy.Communications.EventSizeCompression = Convert.ToInt32(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/compression/@eventsSize", "200"));

                // alternate URL
                if (excludeSettings == null
                    || !excludeSettings.Contains(ClientSettingsItem.HEP_USEALTERNATEURL))
                {
                    // When HEP_USEALTERNATEURL is excluded these three assignments are skipped, so
                    // the instance keeps its current values (the initializers or an earlier load)
                    // instead of taking the fallbacks.
                    m_ClientPolicy.Communications.AgentUseDifferentURL = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/NSUrl/@enabled", bool.FalseString);
                    m_ClientPolicy.Communications.AgentUseDifferentURLServerName = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/NSUrl/ServerName", string.Empty);
                    m_ClientPolicy.Communications.AgentUseDifferentURLServerWeb = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/NSUrl/ServerWeb", string.Empty);
                }

                // Read before the multicast section because the session timeout derivation below
                // divides this interval (seconds) by 60 to get minutes, e.g. 900 gives 15.0.
                m_ClientPolicy.Communications.ClientPoliciesRequest.Interval = Convert.ToInt32(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/clientPoliciesRequest/@interval", "900"));

                // Integer attributes of dataTransfer; a non-numeric value throws FormatException.
                m_ClientPolicy.Communications.DataTransfer.BandwidthThreshold = Convert.ToInt32(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/dataTransfer/@bandwidthThreshold", "50000"));
                // Stored as text. OnBuildClientConfigXml never writes this field and computes its
                // own setting from the throttling entries instead.
                m_ClientPolicy.Communications.DataTransfer.setting = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/dataTransfer/@setting", "Medium");
                m_ClientPolicy.Communications.DataTransfer.BufferSize = Convert.ToInt32(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/dataTransfer/@bufferSize", "1024"));
                m_ClientPolicy.Communications.DataTransfer.BufferDelay = Convert.ToInt32(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/dataTransfer/@bufferDelay", "40"));
                // Read from the text of a throttlingUseUTC child element rather than an attribute,
                // the same place ToXml writes it. Convert.ToBoolean accepts "True"/"False" in any
                // case and throws on text such as "1" or "yes".
                m_ClientPolicy.Communications.DataTransfer.ThrottlingUseUTC = Convert.ToBoolean(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/dataTransfer/throttlingUseUTC", bool.FalseString));

                // Cleared first so that a second load replaces the entries instead of appending to
                // them.
                m_ClientPolicy.Communications.DataTransfer.arrOfThrottling.Clear();
                // The filter requires startTime, duration, amount and unit but not enabled. A node
                // without enabled still matches and then throws at GetNamedItem(...).Value, which
                // ends in the wrapped exception.
                XmlNodeList XmlNodesThrottle = XmlNodeClientPolicy.SelectNodes("communications/dataTransfer/throttling[@startTime and @duration and @amount and @unit]");
                foreach (object obj in XmlNodesThrottle)
                {
                    // The list holds XmlNode items; the cast restores the type that the object
                    // loop variable hides.
                    XmlNode xmlnode = (XmlNode)obj;
                    // All five values are stored as strings in a fixed position order. Both
                    // writers cast positions 0 to 4 back to string, so the order and the string
                    // type must be kept.
                    ArrayList throttlingSettings = new ArrayList();
                    throttlingSettings.Add(xmlnode.Attributes.GetNamedItem("enabled").Value);
                    throttlingSettings.Add(xmlnode.Attributes.GetNamedItem("startTime").Value);
                    throttlingSettings.Add(xmlnode.Attributes.GetNamedItem("duration").Value);
                    throttlingSettings.Add(xmlnode.Attributes.GetNamedItem("amount").Value);
                    throttlingSettings.Add(xmlnode.Attributes.GetNamedItem("unit").Value);

                    // The list of five goes in as a single element, making arrOfThrottling a list
                    // of lists.
                    m_ClientPolicy.Communications.DataTransfer.arrOfThrottling.Add(throttlingSettings);
                }

                // Read from under communications/dataTransfer rather than from the blockouts
                // element, because that is where ToXml writes it, so ToXml output loads back.
                m_ClientPolicy.Blockouts.BlockoutUseUTC = Convert.ToBoolean(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/dataTransfer/blockoutUseUTC", bool.FalseString));

                // Cleared before reuse; the XmlNodesThrottle variable below is reused for the
                // blockout nodes.
                m_ClientPolicy.Blockouts.Blockout.arrOfBlockout.Clear();
                // Requires startTime, duration and type; as with throttling, a matching node that
                // lacks enabled throws when enabled is read.
                XmlNodesThrottle = XmlNodeClientPolicy.SelectNodes("communications/dataTransfer/blockout[@startTime and @duration and @type]");
                foreach (object obj in XmlNodesThrottle)
                {
                    XmlNode xmlnode = (XmlNode)obj;
                    // Four strings in the order the writers read by index: enabled at 0, startTime
                    // at 1, duration at 2, type at 3.
                    ArrayList blockoutSettings = new ArrayList();
                    blockoutSettings.Add(xmlnode.Attributes.GetNamedItem("enabled").Value);
                    blockoutSettings.Add(xmlnode.Attributes.GetNamedItem("startTime").Value);
                    blockoutSettings.Add(xmlnode.Attributes.GetNamedItem("duration").Value);
                    blockoutSettings.Add(xmlnode.Attributes.GetNamedItem("type").Value);

                    // Added as one element, the same way as the throttling entries.
                    m_ClientPolicy.Blockouts.Blockout.arrOfBlockout.Add(blockoutSettings);
                }

                // Same pattern as the other interval; the fallback equals the field initializer.
                m_ClientPolicy.Communications.BasicInventory.Interval = Convert.ToInt32(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/basicInventory/@interval", "86400"));

                //power management
                m_ClientPolicy.Communications.TCPIPReceiver.EnablePowerManagement =
                    StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/tcpipReceiver/@enabled", "false"));


                // The port comes from core settings, not from the policy XML, and a missing or
                // empty setting gives 0. The (string) cast requires the stored value to be a
                // string or null; any other type throws InvalidCastException.
                if (String.IsNullOrEmpty((string)Configuration.Core.Settings["PwrMgmtTCPIPPort"]))
                    m_ClientPolicy.Communications.TCPIPReceiver.port = 0;
                else
                    m_ClientPolicy.Communications.TCPIPReceiver.port = Convert.ToInt32(Configuration.Core.Settings["PwrMgmtTCPIPPort"]);

                // Taken from core settings under the key exactly as spelled; the XML has no say in
                // this value.
                m_ClientPolicy.Communications.TCPIPReceiver.multicastGroup = Convert.ToString(Configuration.Core.Settings["PwrMgmtMulticastAdderss"]);

                // Same rule as the port above: empty or missing gives 0, otherwise Convert.ToInt32
                // parses it.
                if (String.IsNullOrEmpty((string)Configuration.Core.Settings["PwrMgmtMulticastPort"]))
                    m_ClientPolicy.Communications.TCPIPReceiver.multicastPort = 0;
                else
                    m_ClientPolicy.Communications.TCPIPReceiver.multicastPort = Convert.ToInt32(Configuration.Core.Settings["PwrMgmtMulticastPort"]);




                //53372 - preserve "random blockout max" setting (this was incorrectly getting wiped out on agents)
                m_ClientPolicy.Blockouts.randomBlockoutMax = Convert.ToInt32(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "blockouts/@randomBlockoutMax", "0"));

                // Kept as raw text and written back unchanged by both writers.
                m_ClientPolicy.SMSIntegration.SWDelivery.JobFilter = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "smsIntegration/swDelivery/@jobFilter", "true");

                // ui section of clientPolicy
                m_ClientPolicy.UI.TrayIcon.enabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "ui/trayIcon/@enabled", "true"));
                // A non-numeric langId throws FormatException.
                m_ClientPolicy.UI.AgentLocal.LangID = Convert.ToInt32(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "ui/agentLocal/@langId",  "0"));

                // swd section of clientPolicy
                m_ClientPolicy.SWD.defaultMinSpeed = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@defaultMinSpeed","0");
                // Kept as text, like defaultMinSpeed, and written back unchanged.
                m_ClientPolicy.SWD.mandatoryAdvertPopup = XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@mandatoryAdvertPopup",  "300");
                // Boolean flags go through StringUtils.IsTrueText, and both writers emit them as
                // lower-case "true" or "false".
                m_ClientPolicy.SWD.notifyArrivedMandatoryAdvert = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@notifyArrivedMandatoryAdvert", "false"));
                m_ClientPolicy.SWD.notifyArrivedOptionalAdvert = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@notifyArrivedOptionalAdvert", "true"));
                m_ClientPolicy.SWD.showSWDOptions = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@showSWDOptions", "true"));
                // The two bMin flags are read separately from the speeds. OnBuildClientConfigXml
                // uses them to write -1 instead of the speed when a flag is false.
                m_ClientPolicy.SWD.bMinExecuteSpeed = Brareza.NS.Utilities.StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@bMinExecuteSpeed", "false"));
                m_ClientPolicy.SWD.bMinDownloadSpeed = Brareza.NS.Utilities.StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@bMinDownloadSpeed", "true"));
                // Int32.Parse differs from the Convert.ToInt32 used elsewhere only on null text:
                // it throws ArgumentNullException where Convert.ToInt32 returns 0.
                m_ClientPolicy.SWD.minDownloadSpeed = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@minDownloadSpeed", "0"));
                m_ClientPolicy.SWD.minExecuteSpeed = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@minExecuteSpeed", "0"));
                // The fallback "true" matches the field initializer.
                m_ClientPolicy.SWD.downloadImmediately = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "swd/@downloadImmediately", "true"));

                // multicast section of clientPolicy
                m_ClientPolicy.Multicast.enabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@enabled", "false"));
                // Multicast values are attributes of communications/multicast, the element both
                // writers produce.
                m_ClientPolicy.Multicast.byDefaultEnabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@byDefaultEnabled", "true"));
                // Fallback is 4 here, while the field initializer is 1.
                m_ClientPolicy.Multicast.dataLimit = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@dataLimit", "4"));
                m_ClientPolicy.Multicast.maxMasterMulticastSessions = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@maxMasterMulticastSessions", "2"));
                m_ClientPolicy.Multicast.maxSessionsPerSegment = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@maxSessionsPerSegment", "10"));
                m_ClientPolicy.Multicast.maxTransmissions = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@maxTransmissions", "3"));
                m_ClientPolicy.Multicast.minClientsPerSession = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@minClientsPerSession", "1"));
                m_ClientPolicy.Multicast.minPackageSize = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@minPackageSize", "512"));
                m_ClientPolicy.Multicast.numClientsToBegin = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@numClientsToBegin", "100"));
                // Keeps the original casing; only the local copy below is lower-cased.
                m_ClientPolicy.Multicast.sessionTimeoutFormat = Convert.ToString( XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@sessionTimeoutFormat", "percentage"));
                // New-form timeout value, meaning minutes when the format is "mins" and percent
                // otherwise. Zero means it is absent, which sends control to the old-form
                // attribute next.
                int processed = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@sessionTimeoutValue", "0"));

                // Lower-cased so that "Mins" and "MINS" also match the "mins" tests below.
                string format = m_ClientPolicy.Multicast.sessionTimeoutFormat.ToLower();
                // Policy request interval converted from seconds to minutes as a double, so the
                // divisions below are not truncated: 900 s gives 15.0.
                double interval = m_ClientPolicy.Communications.ClientPoliciesRequest.Interval / 60d;

                // Old form: the sessionTimeout attribute is in seconds when the format is "mins",
                // and any positive value in another format becomes 50 percent.
                if (processed == 0)      //old form
                {
                    int sessionTimeout = Int32.Parse(XmlUtils.GetXmlNodeText(XmlNodeClientPolicy, "communications/multicast/@sessionTimeout", "0"));
                    // A zero or missing old value leaves processed at 0, which selects the
                    // both-zero defaults below.
                    if (sessionTimeout > 0)
                    {
                        // Integer division drops the remainder: 600 s gives 10 minutes, and 59 s
                        // gives 0, which also falls through to the defaults.
                        if (format == "mins")
                            processed = (sessionTimeout/60);
                        else
                            processed = 50;
                    }
                }

                // Neither form gave a value, so the timeout is half the request interval.
                if (processed == 0)
                {
                    //if both zero (12358)
                    m_ClientPolicy.Multicast.sessionTimeoutPercent = 50;
                    // Math.Round rounds halves to even: 900 s is 15.0 minutes, halved to 7.5,
                    // which rounds to 8.
                    m_ClientPolicy.Multicast.sessionTimeoutMinutes = (int)Math.Round(interval/2);
                }
                else if (format == "mins")
                {
                    // Minutes win and the percent is derived from them: 10 minutes with a
                    // 15.0-minute interval gives 100*10/15.0 = 66.7, stored as 67.
                    m_ClientPolicy.Multicast.sessionTimeoutMinutes = processed;
                    m_ClientPolicy.Multicast.sessionTimeoutPercent = (int)Math.Round(100 * processed /interval);
                }
                else
                {
                    // Percent wins and the minutes are derived from it: 50 with 15.0 gives 7.5,
                    // rounded to 8; 30 gives 4.5, which rounds to even as 4.
                    m_ClientPolicy.Multicast.sessionTimeoutPercent = processed;
                    m_ClientPolicy.Multicast.sessionTimeoutMinutes = (int)Math.Round(interval * processed / 100);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and rethrown wrapped in BrireRenException. Fields assigned before
                // the failure are not rolled back.
                EventLog.ReportError("ClientSettings - failed in 'FromXml', error-" + e.ToString(), "");
                throw new BrireRenException("ClientSettings - failed in 'FromXml'", e);
            }
        }

        /// <summary>
        /// FromLegacyXml
        /// </summary>
        /// <param name="itemElem"></param>
        [Obsolete("5_5 item xml is not supported. This function has been changed to throw an exception.")]
        public void FromLegacyXml(XmlNode itemElem)
        {
            // Always throws. The Obsolete attribute gives callers a compile-time warning, and any
            // call fails at run time with NotSupportedException.
            throw new NotSupportedException("5_5 item xml is not supported.");
        }




        /// <summary>
        /// Return duration (in seconds) from a Schedule items' 'from' and 'until' attributes
        /// note: 1) this function is specific to 'SetOfBlockouts' - '0000-00-00 ' prefix to strings
        /// 2) cut off day & ms for convenient calculation
        /// Example: For 2_43 9:14 a.m. --> 2_42 9:14 a.m., duration = 23h * 60m * 60s = 82,800 seconds
        ///          but for 2_43 9:13 a.m. --> 2_42 9:14 a.m., duration = 23min * 60s = 1380 seconds
        /// I think this just reverses the process used to create 'from' and 'until' strings in GetXML,
        /// so compatible with getXML's generating process, but not with 5_5's)
        /// </summary>
        /// <param name="from"></param>
        /// <param name="until"></param>
        /// <returns></returns>
        private string getDuration(string from, string until)
        {
            //Calculate duration in minutes
            int dura_int = 0;
            // Drops the first eleven characters, the length of the "0000-00-00 " prefix, without
            // checking them. Text shorter than that makes Remove throw
            // ArgumentOutOfRangeException.
            string d = from.Remove(0, "0000-00-00 ".Length);
            string u = until.Remove(0, "0000-00-00 ".Length);
            // A time-only string parses as that time on today's date; only the hour is used below.
            DateTime from_dt = DateTime.Parse(d);
            DateTime until_dt = DateTime.Parse(u);

            // Minutes and seconds are ignored, so the result is whole hours times 60. From 09 to
            // 17 gives (17-9)*60 = 480; from 22 to 06 wraps past midnight, giving (24-22+6)*60 =
            // 480; equal hours count as a full day, 1440.
            int h1 = from_dt.Hour;
            int h2 = until_dt.Hour;

            //Hour is earlier than in from_dt
            if (h1 < h2)
                dura_int = (h2 - h1) * 60;
            else
                dura_int = (24 - h1 + h2) * 60;

            //Since all settings stored in seconds coming from the client
            return dura_int.ToString();
        }



        /// <summary>
        /// ToXml
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            // Passes null, so the NSUrl block is written.
            return ToXml(null);
        }

        /// <summary>
        /// ToXml
        /// </summary>
        /// <param name="excludeSettings"></param>
        /// <returns></returns>
        public string ToXml(Brareza.Common.Collections.Generic.ISet<string> excludeSettings)
        {
            // The XmlTextWriter writes into the StringWriter, whose text becomes the return value.
            StringWriter sWriter;
            XmlTextWriter xWriter;
            sWriter = new StringWriter();
            xWriter = new XmlTextWriter(sWriter);
            try
            {
                // No WriteStartDocument call, so the result is an indented fragment without an XML
                // declaration, rooted at clientPolicy.
                xWriter.Formatting = Formatting.Indented;

                // Root is clientPolicy itself. FromXml looks for clientPolicies/clientPolicy under
                // the node it is given, so this text must be wrapped in a clientPolicies element
                // to be read back.
                xWriter.WriteStartElement("clientPolicy");
                xWriter.WriteAttributeString("agentClsid", "Brareza.VeltaVexConfigUpdate");

                //***********************************
                //communications
                xWriter.WriteStartElement("communications");

                    //compression
                    xWriter.WriteStartElement("compression");
                    // Raw string copied from the field, so the casing FromXml read is kept.
                    xWriter.WriteAttributeString("enabled", m_ClientPolicy.Communications.EnableCompression);
                    xWriter.WriteAttributeString("eventsSize", m_ClientPolicy.Communications.EventSizeCompression.ToString());
                    xWriter.WriteEndElement();

                    // Same exclude test as in FromXml, so a set that skips the alternate URL on
                    // read also leaves it out of the output.
                    if (excludeSettings == null
                        || !excludeSettings.Contains(ClientSettingsItem.HEP_USEALTERNATEURL))
                    {
                        // alternate URL
                        xWriter.WriteStartElement("NSUrl");
                        xWriter.WriteAttributeString("enabled", m_ClientPolicy.Communications.AgentUseDifferentURL);
                        xWriter.WriteElementString("ServerName", m_ClientPolicy.Communications.AgentUseDifferentURLServerName);
                        xWriter.WriteElementString("ServerWeb", m_ClientPolicy.Communications.AgentUseDifferentURLServerWeb);
                        xWriter.WriteEndElement();
                    }

                    //clientPoliciesRequest
                    xWriter.WriteStartElement("clientPoliciesRequest");
                    // Interval in seconds, the unit FromXml reads and divides by 60.
                    xWriter.WriteAttributeString("interval", m_ClientPolicy.Communications.ClientPoliciesRequest.Interval.ToString());
                    xWriter.WriteEndElement();

                    //dataTransfer
                    xWriter.WriteStartElement("dataTransfer");

                        // Every dataTransfer attribute must be written before the first child
                        // element below; once a child starts, the writer cannot add attributes to
                        // dataTransfer.
                        xWriter.WriteAttributeString("bandwidthThreshold", m_ClientPolicy.Communications.DataTransfer.BandwidthThreshold.ToString());
                        xWriter.WriteAttributeString("setting", m_ClientPolicy.Communications.DataTransfer.setting);
                        xWriter.WriteAttributeString("bufferSize", m_ClientPolicy.Communications.DataTransfer.BufferSize.ToString());
                        xWriter.WriteAttributeString("bufferDelay", m_ClientPolicy.Communications.DataTransfer.BufferDelay.ToString());
                        // Written as a child element with bool.ToString, giving "True" or "False",
                        // the same text FromXml reads back with Convert.ToBoolean.
                        xWriter.WriteElementString("throttlingUseUTC", m_ClientPolicy.Communications.DataTransfer.ThrottlingUseUTC.ToString());
                        // Each entry must be an ArrayList of at least five strings. Any other
                        // shape throws InvalidCastException or ArgumentOutOfRangeException, which
                        // the catch wraps.
                        foreach (ArrayList obj in m_ClientPolicy.Communications.DataTransfer.arrOfThrottling)
                        {
                            xWriter.WriteStartElement("throttling");
                            xWriter.WriteAttributeString("enabled", (string)obj[0]);
                            xWriter.WriteAttributeString("startTime", (string)obj[1]);
                            xWriter.WriteAttributeString("duration", (string)obj[2]);
                            xWriter.WriteAttributeString("amount", (string)obj[3]);
                            xWriter.WriteAttributeString("unit", (string)obj[4]);
                            xWriter.WriteEndElement();
                        }
                        // Placed inside dataTransfer, where FromXml looks for it, and not inside
                        // the blockouts element.
                        xWriter.WriteElementString("blockoutUseUTC", m_ClientPolicy.Blockouts.BlockoutUseUTC.ToString());
                        // Each entry needs at least four strings, in the same positions FromXml
                        // stores them.
                        foreach (ArrayList obj in m_ClientPolicy.Blockouts.Blockout.arrOfBlockout)
                        {
                            xWriter.WriteStartElement("blockout");
                            xWriter.WriteAttributeString("enabled", (string)obj[0]);
                            xWriter.WriteAttributeString("startTime", (string)obj[1]);
                            xWriter.WriteAttributeString("duration", (string)obj[2]);
                            xWriter.WriteAttributeString("type", (string)obj[3]);
                            xWriter.WriteEndElement();
                        }
                    // Closes dataTransfer, after both the throttling and blockout children.
                    xWriter.WriteEndElement();
                    
                    //basicInventory
                    xWriter.WriteStartElement("basicInventory");
                    // Daily interval in seconds by default, written back as stored.
                    xWriter.WriteAttributeString("interval", m_ClientPolicy.Communications.BasicInventory.Interval.ToString());
                    xWriter.WriteEndElement();

                    string userName = "";
                    string userPassword = "";
                    // The cast and the Length check below require the user name setting to be a
                    // string; a null value would throw at Length.
                    userName = (string)Configuration.Core.Settings["PkgAccessUserName"];
                    userPassword = (string)Configuration.Core.Settings["PkgAccessPassword"];
                    // With no configured user name, the application identity is used instead: its
                    // password is encrypted with the "NS.AgentSettings" key into Base64. An empty
                    // identity password is passed through unencrypted.
                    if (userName.Length == 0)
                    {
                        string pwd = AppIdentity.Password;
                        if (pwd.Length > 0)
                        {
                            // The key info is disposed as soon as the password has been encrypted.
                            using (SymmetricKeyInfo KeyInfo = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings"))
                            {
                                userPassword = BasicCrypto.EncryptToBase64String(pwd, KeyInfo);
                            }
                        }
                        else
                        {
                            userPassword = pwd;
                        }
                        // With an explicit user name, the configured name and password are used
                        // exactly as they are stored in core settings.
                        userName = AppIdentity.GetAppIdentity();
                    }
                    // When SerializationContext reports hashing, the credentials element is left
                    // out, so a hash computed over this output does not cover them; they are still
                    // computed above.
                    if (!SerializationContext.IsHashing())
                    {
                        //pkgAccessCredentials
                        xWriter.WriteStartElement("pkgAccessCredentials");
                        xWriter.WriteAttributeString("userName", userName);
                        xWriter.WriteAttributeString("userPassword", userPassword);
                        xWriter.WriteEndElement();
                    }

                    //multicast
                    xWriter.WriteStartElement("multicast");
                    // Booleans here use "true"/"false" in lower case, unlike the "True"/"False"
                    // that bool.ToString gives for the UTC flags.
                    xWriter.WriteAttributeString("enabled", Convert.ToString(m_ClientPolicy.Multicast.enabled ? "true" : "false"));
                    xWriter.WriteAttributeString("byDefaultEnabled", Convert.ToString(m_ClientPolicy.Multicast.byDefaultEnabled ? "true" : "false"));
                    xWriter.WriteAttributeString("dataLimit", Convert.ToString(m_ClientPolicy.Multicast.dataLimit));
                    xWriter.WriteAttributeString("maxMasterMulticastSessions", Convert.ToString(m_ClientPolicy.Multicast.maxMasterMulticastSessions));
                    xWriter.WriteAttributeString("maxSessionsPerSegment", Convert.ToString(m_ClientPolicy.Multicast.maxSessionsPerSegment));
                    xWriter.WriteAttributeString("maxTransmissions", Convert.ToString(m_ClientPolicy.Multicast.maxTransmissions));
                    xWriter.WriteAttributeString("minClientsPerSession", Convert.ToString(m_ClientPolicy.Multicast.minClientsPerSession));
                    xWriter.WriteAttributeString("minPackageSize", Convert.ToString(m_ClientPolicy.Multicast.minPackageSize));
                    xWriter.WriteAttributeString("numClientsToBegin", Convert.ToString(m_ClientPolicy.Multicast.numClientsToBegin));
                    // Writes whichever of percent or minutes matches the format. With "percentage"
                    // and a percent of 50 the attribute is "50"; with "mins" and 8 minutes it is
                    // "8".
                    int sessionTimeout;
                    if (m_ClientPolicy.Multicast.sessionTimeoutFormat == "percentage")
                    {
                        sessionTimeout = m_ClientPolicy.Multicast.sessionTimeoutPercent;
                    }
                    else
                    {
                        sessionTimeout = m_ClientPolicy.Multicast.sessionTimeoutMinutes;
                    }
                    // Written as sessionTimeoutValue, the new-form attribute that FromXml checks
                    // first.
                    xWriter.WriteAttributeString("sessionTimeoutValue", Convert.ToString(sessionTimeout));
                    xWriter.WriteAttributeString("sessionTimeoutFormat", Convert.ToString(m_ClientPolicy.Multicast.sessionTimeoutFormat));
                    xWriter.WriteEndElement();

                //tcpipReceiver
                xWriter.WriteStartElement("tcpipReceiver");

                    xWriter.WriteAttributeString("enabled", Convert.ToString(m_ClientPolicy.Communications.TCPIPReceiver.EnablePowerManagement ? "true" : "false"));
                xWriter.WriteEndElement();


                // Closes communications; blockouts follows as a sibling under clientPolicy, where
                // FromXml reads blockouts/@randomBlockoutMax.
                xWriter.WriteEndElement();


                    //53372 - preserve "random blockout max" setting (this was incorrectly getting wiped out on agents)
                    xWriter.WriteStartElement("blockouts");
                    // Written as an integer string; FromXml reads it back with a fallback of 0.
                    xWriter.WriteAttributeString("randomBlockoutMax", m_ClientPolicy.Blockouts.randomBlockoutMax.ToString());
                    xWriter.WriteEndElement();

                //***********************************
                //smsIntegration
                xWriter.WriteStartElement("smsIntegration");

                    //swDelivery
                    xWriter.WriteStartElement("swDelivery");
                    // Written under smsIntegration/swDelivery, the path FromXml reads.
                    xWriter.WriteAttributeString("jobFilter", m_ClientPolicy.SMSIntegration.SWDelivery.JobFilter);
                    xWriter.WriteEndElement();

                xWriter.WriteEndElement();

                //***********************************
                // ui section
                xWriter.WriteStartElement("ui");

                // trayIcon
                xWriter.WriteStartElement("trayIcon");
                // Lower-case "true" or "false", which FromXml reads back through IsTrueText.
                xWriter.WriteAttributeString("enabled", m_ClientPolicy.UI.TrayIcon.enabled ? "true" : "false");
                xWriter.WriteEndElement();

                // AgentLocal
                xWriter.WriteStartElement("agentLocal");
                // Written as a decimal integer; FromXml parses it with Convert.ToInt32.
                xWriter.WriteAttributeString("langId", m_ClientPolicy.UI.AgentLocal.LangID.ToString());
                xWriter.WriteEndElement();

                xWriter.WriteEndElement();

                //***********************************
                // swd
                xWriter.WriteStartElement("swd");
                // Unlike OnBuildClientConfigXml, this writes the bMin flags and both speeds as
                // separate attributes, so all four round-trip through FromXml.
                xWriter.WriteAttributeString("defaultMinSpeed", m_ClientPolicy.SWD.defaultMinSpeed);
                xWriter.WriteAttributeString("mandatoryAdvertPopup", m_ClientPolicy.SWD.mandatoryAdvertPopup);
                xWriter.WriteAttributeString("notifyArrivedMandatoryAdvert", m_ClientPolicy.SWD.notifyArrivedMandatoryAdvert ? "true" : "false");
                xWriter.WriteAttributeString("notifyArrivedOptionalAdvert", m_ClientPolicy.SWD.notifyArrivedOptionalAdvert ? "true" : "false");
                xWriter.WriteAttributeString("showSWDOptions", m_ClientPolicy.SWD.showSWDOptions ? "true" : "false");
                xWriter.WriteAttributeString("bMinExecuteSpeed", m_ClientPolicy.SWD.bMinExecuteSpeed ? "true" : "false");
                xWriter.WriteAttributeString("bMinDownloadSpeed", m_ClientPolicy.SWD.bMinDownloadSpeed ? "true" : "false");
                xWriter.WriteAttributeString("minDownloadSpeed", m_ClientPolicy.SWD.minDownloadSpeed.ToString());
                xWriter.WriteAttributeString("minExecuteSpeed", m_ClientPolicy.SWD.minExecuteSpeed.ToString());
                xWriter.WriteAttributeString("downloadImmediately", m_ClientPolicy.SWD.downloadImmediately ? "true" : "false");
                xWriter.WriteEndElement();


                // Closes the root; every element opened above has been closed by this point.
                xWriter.WriteEndElement(); //end clientPolicy
            }
            catch (Exception e)
            {
                // Same handling as FromXml: log the full exception text, then wrap it with a short
                // message.
                EventLog.ReportError("ClientSettings - failed in 'ToXml', error-" + e.ToString(), "");
                throw new BrireRenException("ClientSettings - failed in 'ToXml'", e);
            }

            // Reached only when no exception was thrown; returns the whole fragment.
            return sWriter.ToString();
        }


        /// <summary>
        /// OnBuildClientConfigXml
        /// This function is used for new agent 6.1+, so we build the client policy with 
        /// new agent format.
        /// </summary>
        /// <returns></returns>
        public string OnBuildClientConfigXml(Guid workstationGuid)
        {
            // Same writer setup as ToXml, but element names here are capitalized. XPath is
            // case-sensitive, so FromXml cannot read this output.
            StringWriter sWriter;
            XmlTextWriter xWriter;
            sWriter = new StringWriter();
            xWriter = new XmlTextWriter(sWriter);
            // Reused as a "found" flag by two separate searches: the throttling setting and the
            // first enabled blockout.
            bool retVal = false;
            try
            {
                xWriter.Formatting = Formatting.Indented;

                // The root element is ClientPolicy with the same agentClsid attribute as in ToXml.
                xWriter.WriteStartElement("ClientPolicy");
                xWriter.WriteAttributeString("agentClsid", "Brareza.VeltaVexConfigUpdate");

                //***********************************
                //communications
                xWriter.WriteStartElement("Communications");

                //compression
                xWriter.WriteStartElement("Compression");
                xWriter.WriteAttributeString("Enabled", m_ClientPolicy.Communications.EnableCompression);
                xWriter.WriteAttributeString("EventsSize", m_ClientPolicy.Communications.EventSizeCompression.ToString());
                xWriter.WriteEndElement();

                // alternate URL
                xWriter.WriteStartElement("NSUrl");
                // No exclude set here, so the alternate URL block is always written.
                xWriter.WriteAttributeString("enabled", m_ClientPolicy.Communications.AgentUseDifferentURL);
                xWriter.WriteElementString("ServerName", m_ClientPolicy.Communications.AgentUseDifferentURLServerName);
                xWriter.WriteElementString("ServerWeb", m_ClientPolicy.Communications.AgentUseDifferentURLServerWeb);
                xWriter.WriteEndElement();

                //clientPoliciesRequest
                xWriter.WriteStartElement("ClientPoliciesRequest");
                // Interval in seconds; the multicast timeout below also derives from it.
                xWriter.WriteAttributeString("Interval", m_ClientPolicy.Communications.ClientPoliciesRequest.Interval.ToString());
                xWriter.WriteEndElement();

                //dataTransfer
                xWriter.WriteStartElement("DataTransfer");

                //IT18753 use setting calculated here instead of server setting
                xWriter.WriteAttributeString("BandwidthThreshold", m_ClientPolicy.Communications.DataTransfer.BandwidthThreshold.ToString());
                // The setting attribute comes from the first enabled throttling entry whose unit
                // is percents, not from the stored DataTransfer.setting field.
                retVal = false;
                foreach (ArrayList obj in m_ClientPolicy.Communications.DataTransfer.arrOfThrottling)
                {
                    // The enabled text must equal bool.TrueString, "True", exactly, so an entry
                    // stored as "true" is skipped; the unit is lower-cased before comparing.
                    if ((string)obj[0] == bool.TrueString && ((string)obj[4]).ToLower() == "percents")
                    {
                        // Bands: 75 and up is High, 50–74 Medium, 30–49 Low, 15–29 Very Low, below
                        // 15 (including negatives) Very Very Low. For example, 40 gives Low. The
                        // bands cover every integer, so the first qualifying entry always decides;
                        // a non-numeric amount throws FormatException.
                        int amount = Convert.ToInt32(obj[3]);
                        if (amount >= 75)
                        {
                            retVal = true;
                            xWriter.WriteAttributeString("setting", "High");
                            break;
                        }
                        else if (amount < 75 && amount >= 50)
                        {
                            retVal = true;
                            xWriter.WriteAttributeString("setting", "Medium");
                            break;
                        }
                        else if (amount < 50 && amount >= 30)
                        {
                            retVal = true;
                            xWriter.WriteAttributeString("setting", "Low");
                            break;
                        }
                        else if (amount < 30 && amount >= 15)
                        {
                            retVal = true;
                            xWriter.WriteAttributeString("setting", "Very Low");
                            break;
                        }
                        else if (amount < 15)
                        {
                            retVal = true;
                            xWriter.WriteAttributeString("setting", "Very Very Low");
                            break;
                        }
                    }
                }
                // When no enabled percent entry exists, setting falls back to Medium.
                if (!retVal)
                {
                    xWriter.WriteAttributeString("setting", "Medium");
                }
                //End of IT18753

                xWriter.WriteAttributeString("BufferSize", m_ClientPolicy.Communications.DataTransfer.BufferSize.ToString());
                xWriter.WriteAttributeString("BufferDelay", m_ClientPolicy.Communications.DataTransfer.BufferDelay.ToString());
                //IT7635 blockouts and threaded clients....need to send clients 53372 in addtn attribute since client's don't recognize schedule itm
                xWriter.WriteAttributeString("randomBlockoutMax", m_ClientPolicy.Blockouts.randomBlockoutMax.ToString());
                // Both UTC flags are attributes here, as "True" or "False", whereas ToXml writes
                // them as child elements.
                xWriter.WriteAttributeString("throttlingUseUTC", m_ClientPolicy.Communications.DataTransfer.ThrottlingUseUTC.ToString());
                xWriter.WriteAttributeString("blockoutUseUTC", m_ClientPolicy.Blockouts.BlockoutUseUTC.ToString());
                // Every throttling entry is written, enabled or not; only startTime may change.
                foreach (ArrayList obj in m_ClientPolicy.Communications.DataTransfer.arrOfThrottling)
                {
                    xWriter.WriteStartElement("Throttling");
                    xWriter.WriteAttributeString("enabled", (string)obj[0]);
                    // With the UTC flag set, the local start time is read as today's date in the
                    // server's time zone and converted to UTC, and only the time of day is
                    // written. "22:00" on a server at UTC+2 becomes "20:00:00".
                    if (m_ClientPolicy.Communications.DataTransfer.ThrottlingUseUTC)
                    {
                        DateTime dt = Convert.ToDateTime((string)obj[1]);
                        xWriter.WriteAttributeString("startTime", Convert.ToString(dt.ToUniversalTime().TimeOfDay));
                    }
                    else
                        xWriter.WriteAttributeString("startTime", (string)obj[1]);
                    // Duration, amount and unit pass through unchanged.
                    xWriter.WriteAttributeString("duration", (string)obj[2]);
                    xWriter.WriteAttributeString("amount", (string)obj[3]);
                    xWriter.WriteAttributeString("unit", (string)obj[4]);
                    xWriter.WriteEndElement();
                }
                // Every blockout entry is written with the same UTC handling, keyed on
                // BlockoutUseUTC.
                foreach (ArrayList obj in m_ClientPolicy.Blockouts.Blockout.arrOfBlockout)
                {
                    xWriter.WriteStartElement("Blockout");
                    xWriter.WriteAttributeString("enabled", (string)obj[0]);
                    if (m_ClientPolicy.Blockouts.BlockoutUseUTC)
                    {
                        // Same conversion as for throttling: "22:00" on a server at UTC+2 becomes
                        // "20:00:00".
                        DateTime dt = Convert.ToDateTime((string)obj[1]);
                        xWriter.WriteAttributeString("startTime", Convert.ToString(dt.ToUniversalTime().TimeOfDay));
                    }
                    else
                        xWriter.WriteAttributeString("startTime", (string)obj[1]);
                    xWriter.WriteAttributeString("duration", (string)obj[2]);
                    xWriter.WriteAttributeString("type", (string)obj[3]);
                    xWriter.WriteEndElement();
                }
                // Closes DataTransfer.
                xWriter.WriteEndElement();

                //basicInventory
                xWriter.WriteStartElement("BasicInventory");
                // Written with a capital Interval attribute, matching the rest of this layout.
                xWriter.WriteAttributeString("Interval", m_ClientPolicy.Communications.BasicInventory.Interval.ToString());
                xWriter.WriteEndElement();

                // if agent doesn't require anonymous access to PkgSvr - send configs without ACC.
                // otherwise - send credentials for 6.1 agents only or both 6.1(with new crypt) and 6.x(with legacy crypt) agents
                string userName = "";
                string userPassword = "";
                // Set only when anonymous package access is on and the package agent check fails,
                // that is, a version at or below 6.0.879 on Windows or 6.1.8099 on Unix, or one
                // that cannot be parsed.
                bool noCredentials = false;

                // The setting must exist, or ToString on null throws NullReferenceException, which
                // the catch wraps.
                if (StringUtils.IsTrueText(Configuration.Core.Settings["PkgSvrAnonymousAccess"].ToString()))
                {
                    noCredentials = !CheckClientAgentVersion("Package Server", workstationGuid, new Version(6, 0, 879), new Version(6, 1, 8099));
                }

                userName = "";
                userPassword = "";
                // Legacy means the main agent's version is at or below 7.0.0 on Windows or Unix,
                // or cannot be parsed. A workstation with no agent record counts as not legacy.
                bool legacyAgent = !CheckClientAgentVersion("Brareza Agent", workstationGuid, new Version(7, 0, 0), new Version(7, 0, 0));
                bool legacyFromCoreSettins = Configuration.Core.AllowLegacyAgentCommunicationsKeyUsage;
                // Legacy credentials are sent only when the core setting allows legacy key usage
                // and the agent is legacy.
                bool sendLegacyCredentials = legacyFromCoreSettins ? legacyAgent : false;

                // With noCredentials set, both values stay empty and an empty credentials element
                // is written further down.
                if (!noCredentials)
                {
                    userName = (string)Configuration.Core.Settings["PkgAccessUserName"];
                    userPassword = (string)Configuration.Core.Settings["PkgAccessPassword"];
                    // With no configured user name, the application identity password is encrypted
                    // with the legacy key when sendLegacyCredentials is set, otherwise with the
                    // current key.
                    if (userName.Length == 0)
                    {
                        string pwd = AppIdentity.Password;
                        if (pwd.Length > 0)
                        {
                            // The key name is the only difference from ToXml's fallback path.
                            using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation(sendLegacyCredentials ? "NS.AgentSettings.Legacy" : "NS.AgentSettings"))
                            {
                                userPassword = BasicCrypto.EncryptToBase64String(pwd, keyInfo);
                            }
                        }
                        else
                        {
                            userPassword = pwd;
                        }
                        userName = AppIdentity.GetAppIdentity();
                    }
                    // for legacy agents - decrypt the password and re-encrypt it with the legacy symmetric key
                    else if(sendLegacyCredentials && !String.IsNullOrEmpty(userPassword))
                    {
                        // A configured password is stored encrypted, so it is decrypted with both
                        // keys supplied and then re-encrypted with the legacy key alone.
                        using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings"))
                        {
                            using (SymmetricKeyInfo legacyKeyInfo = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings.Legacy"))
                            {
                                Boolean oldCrypt;
                                string pwd = BasicCrypto.DecryptStringFromBase64String(userPassword, keyInfo, legacyKeyInfo, out oldCrypt);
                                // The re-encrypted text replaces userPassword; the user name stays
                                // as configured.
                                userPassword = BasicCrypto.EncryptToBase64String(pwd, legacyKeyInfo);
                            }
                        }
                    }
                }
                // If there is a password, the agent is legacy and the core setting forbids legacy
                // keys, the credentials element is left out and only a warning is logged. In every
                // other case PkgAccessCredentials is written, even when both values are empty.
                if(!String.IsNullOrEmpty(userPassword) && legacyAgent && !legacyFromCoreSettins)
                {
                    EventLog.ReportWarning(string.Format("A legacy 6.x Agent ({0}) requested configuration policies while the AllowLegacyAgentCommunicationsKeyUsage core setting is set to false. " +
                        "This setting being disabled will prevent the current Agent Connectivity Credentials (ACC) from being included inside the configuration policy file. " +
                        "The legacy 6.x Agent will continue to use the existing credentials it has stored locally for all required authentication. However if the ACC are modified on the NS after the above core setting is set to false, then the 6.x Agent may be unable to access any sources which are locked down, as it will use the old credentials when connecting. " +
                        "For the 6.x Agent to resume its usual communications, you must grant anonymous access to {1} inside IIS on the server and set the AllowLegacyAgentCommunicationsKeyUsage core setting to true.", workstationGuid, "/Brareza/NS/Agent/GetClientPolicies.aspx"));
                }
                else
                {
                    if (!String.IsNullOrEmpty(userPassword) && sendLegacyCredentials)
                    {
                        // Verbose log only; it does not change what is written.
                        EventLog.ReportVerbose(String.Format("Using the legacy encryption mechanism for Agent Connectivity Credentials in order to provide configuration policies for a 6.x Agent ({0}).", workstationGuid));
                    }

                    //pkgAccessCredentials
                    xWriter.WriteStartElement("PkgAccessCredentials");
                    xWriter.WriteAttributeString("UserName", userName);
                    xWriter.WriteAttributeString("UserPassword", userPassword);
                    xWriter.WriteEndElement();
                }

                //multicast
                xWriter.WriteStartElement("multicast");
                xWriter.WriteAttributeString("enabled", Convert.ToString(m_ClientPolicy.Multicast.enabled ? "true" : "false"));
                xWriter.WriteAttributeString("byDefaultEnabled", Convert.ToString(m_ClientPolicy.Multicast.byDefaultEnabled ? "true" : "false"));
                xWriter.WriteAttributeString("dataLimit", Convert.ToString(m_ClientPolicy.Multicast.dataLimit));
                xWriter.WriteAttributeString("maxMasterMulticastSessions", Convert.ToString(m_ClientPolicy.Multicast.maxMasterMulticastSessions));
                xWriter.WriteAttributeString("maxSessionsPerSegment", Convert.ToString(m_ClientPolicy.Multicast.maxSessionsPerSegment));
                xWriter.WriteAttributeString("maxTransmissions", Convert.ToString(m_ClientPolicy.Multicast.maxTransmissions));
                xWriter.WriteAttributeString("minClientsPerSession", Convert.ToString(m_ClientPolicy.Multicast.minClientsPerSession));
                xWriter.WriteAttributeString("minPackageSize", Convert.ToString(m_ClientPolicy.Multicast.minPackageSize));
                xWriter.WriteAttributeString("numClientsToBegin", Convert.ToString(m_ClientPolicy.Multicast.numClientsToBegin));
                // The timeout here is in seconds: minutes times 60 (8 gives 480), or a percent of
                // the interval (900 s at 50 gives 450).
                int sessionTimeout = m_ClientPolicy.Multicast.sessionTimeoutMinutes * 60;
                if (m_ClientPolicy.Multicast.sessionTimeoutFormat == "percentage")
                {
                    // Interval and percent are multiplied as integers before the double division,
                    // then Math.Round rounds halves to even.
                    double percentage = m_ClientPolicy.Communications.ClientPoliciesRequest.Interval * m_ClientPolicy.Multicast.sessionTimeoutPercent / 100d;
                    sessionTimeout = (int)Math.Round(percentage);
                }

                // Written as sessionTimeout, not the sessionTimeoutValue that ToXml writes.
                xWriter.WriteAttributeString("sessionTimeout", Convert.ToString(sessionTimeout));
                xWriter.WriteAttributeString("sessionTimeoutFormat", Convert.ToString(m_ClientPolicy.Multicast.sessionTimeoutFormat));
                xWriter.WriteEndElement();


                // IT19227 add global client policy xml 
                GlobalAgentSettings agentSettingsItem = NS.ItemManagement.Item.GetItem(new Guid("17a0ca06-4636-4920-9762-794114305d8f")) as GlobalAgentSettings;
                string clientConfigXml;
                clientConfigXml = agentSettingsItem.GetGlobalClientConfigXml();
                // WriteRaw inserts the text without escaping or checking, so it must be a
                // well-formed fragment; it lands inside Communications after multicast.
                xWriter.WriteRaw (clientConfigXml);


                //tcpipReceiver
                xWriter.WriteStartElement("TCPIPReceiver");
                xWriter.WriteAttributeString("Enabled", Convert.ToString(m_ClientPolicy.Communications.TCPIPReceiver.EnablePowerManagement ? "true" : "false"));
                // Power management values come from the global item, not from the TCPIPReceiver
                // fields that FromXml filled.
                xWriter.WriteAttributeString("multicastGroup", agentSettingsItem.PowerMgmtTcpipMulticastAddress);
                xWriter.WriteAttributeString("port", agentSettingsItem.PowerMgmtTcpipPort.ToString());
                xWriter.WriteAttributeString("multicastPort", agentSettingsItem.PowerMgmtTcpipMulticastPort.ToString());
                xWriter.WriteEndElement();
                

                // Closes Communications; Blockouts follows as a sibling under ClientPolicy.
                xWriter.WriteEndElement();

                //53372 - preserve "random blockout max" setting (this was incorrectly getting wiped out on agents)
                //and include <blockout> nodes for OLD agent
                xWriter.WriteStartElement("Blockouts");
                // randomBlockoutMax appears both here and on DataTransfer.
                xWriter.WriteAttributeString("randomBlockoutMax", m_ClientPolicy.Blockouts.randomBlockoutMax.ToString());
                retVal = false;
                // Only the first entry whose enabled equals "True" exactly is converted to the
                // from/until/level form; enabled="true" on Blockouts must be written before the
                // child starts.
                foreach (ArrayList obj in m_ClientPolicy.Blockouts.Blockout.arrOfBlockout)
                {
                    if ((string)obj[0] == bool.TrueString)
                    {
                        xWriter.WriteAttributeString("enabled", "true");
                        xWriter.WriteStartElement("Blockout");
                        // from keeps the start text as stored, after the "0000-00-00 " prefix.
                        xWriter.WriteAttributeString("from", "0000-00-00 " + (string)obj[1]);
                        // Get 'until' by adding the duration to the start hour
                        DateTime dt = DateTime.Parse((string)obj[1]);
                        // until is the start hour plus the duration divided by 60 with integer
                        // division, and the start minutes are dropped. Start "22:30" with duration
                        // "480" gives 22 + 8 = 30, wrapped to 6. A single wrap covers sums up to
                        // 47.
                        int until = Convert.ToInt32(obj[2]) / 60 + dt.Hour;
                        // Allow for the next day.
                        if (until >= 24) until = until - 24;
                        // Hours below 10 are padded with a leading zero, so 6 becomes "06:00:00".
                        if (until < 10)
                            xWriter.WriteAttributeString("until", "0000-00-00 0" + until.ToString() + ":00:00");
                        else
                            xWriter.WriteAttributeString("until", "0000-00-00 " + until.ToString() + ":00:00");
                        // Only a type of exactly "Package" maps to Standard; every other type maps
                        // to Total.
                        if ((string)obj[3] == "Package")
                            xWriter.WriteAttributeString("level", "Standard");
                        else
                            xWriter.WriteAttributeString("level", "Total");
                        // The found flag stops the default branch; break leaves the Blockout
                        // element open.
                        retVal = true;
                        break;
                    }

                }
                // With no enabled entry, Blockouts gets enabled="false" and a placeholder Blockout
                // whose from and until are both 18:00.
                if (!retVal) //set empty blockout if all blockouts are disabled
                {
                    xWriter.WriteAttributeString("enabled", "false");
                    xWriter.WriteStartElement("Blockout");
                    xWriter.WriteAttributeString("from", "0000-00-00 18:00:00");
                    xWriter.WriteAttributeString("until", "0000-00-00 18:00:00");
                    xWriter.WriteAttributeString("level", "Standard");
                }
                // Closes the Blockout opened by whichever branch ran; each branch leaves exactly
                // one open.
                xWriter.WriteEndElement();

                // Closes Blockouts.
                xWriter.WriteEndElement();

                //***********************************
                //smsIntegration
                xWriter.WriteStartElement("SMSIntegration");

                //swDelivery
                xWriter.WriteStartElement("SWDelivery");
                // JobFilter text is copied as stored.
                xWriter.WriteAttributeString("JobFilter", m_ClientPolicy.SMSIntegration.SWDelivery.JobFilter);
                xWriter.WriteEndElement();

                xWriter.WriteEndElement();

                //***********************************
                // ui section
                xWriter.WriteStartElement("UI");

                // trayIcon
                xWriter.WriteStartElement("TrayIcon");
                // Lower-case "true" or "false", as elsewhere in this method.
                xWriter.WriteAttributeString("enabled", m_ClientPolicy.UI.TrayIcon.enabled ? "true" : "false");
                xWriter.WriteEndElement();

                // UI/AgentLocal
                xWriter.WriteStartElement("agentLocal");
                // agentLocal and langId stay lower-case inside the capitalized UI element.
                xWriter.WriteAttributeString("langId", m_ClientPolicy.UI.AgentLocal.LangID.ToString());
                xWriter.WriteEndElement();

                xWriter.WriteEndElement();

                //***********************************
                // swd
                xWriter.WriteStartElement("SWD");
                // The two text SWD fields pass through unchanged.
                xWriter.WriteAttributeString("defaultMinSpeed", m_ClientPolicy.SWD.defaultMinSpeed);
                xWriter.WriteAttributeString("mandatoryAdvertPopup", m_ClientPolicy.SWD.mandatoryAdvertPopup);
                xWriter.WriteAttributeString("notifyArrivedMandatoryAdvert", m_ClientPolicy.SWD.notifyArrivedMandatoryAdvert ? "true" : "false");
                xWriter.WriteAttributeString("notifyArrivedOptionalAdvert", m_ClientPolicy.SWD.notifyArrivedOptionalAdvert ? "true" : "false");
                xWriter.WriteAttributeString("showSWDOptions", m_ClientPolicy.SWD.showSWDOptions ? "true" : "false");
                // The bMin flags are not written themselves; a false flag sends -1 in place of the
                // speed.
                if (m_ClientPolicy.SWD.bMinExecuteSpeed)
                    xWriter.WriteAttributeString("minExecuteSpeed", m_ClientPolicy.SWD.minExecuteSpeed.ToString());
                else
                    xWriter.WriteAttributeString("minExecuteSpeed", "-1");

                // Same rule for download speed: the stored speed when bMinDownloadSpeed is true,
                // otherwise -1.
                if (m_ClientPolicy.SWD.bMinDownloadSpeed)
                    xWriter.WriteAttributeString("minDownloadSpeed", m_ClientPolicy.SWD.minDownloadSpeed.ToString());
                else
                    xWriter.WriteAttributeString("minDownloadSpeed", "-1");
                // Lower-case boolean text, like the other SWD flags.
                xWriter.WriteAttributeString("downloadImmediately", m_ClientPolicy.SWD.downloadImmediately ? "true" : "false");
                xWriter.WriteEndElement();


                // Closes ClientPolicy.
                xWriter.WriteEndElement(); //end clientPolicy
            }
            catch (Exception e)
            {
                // Logged and wrapped with the same 'ToXml' text that ToXml uses, so entries from
                // the two methods read alike.
                EventLog.ReportError("ClientSettings - failed in 'ToXml', error-" + e.ToString(), "");
                throw new BrireRenException("ClientSettings - failed in 'ToXml'", e);
            }

            // Returns the whole fragment, including the raw global config text.
            return sWriter.ToString();
        }





        /// <summary>
        /// CheckClientAgentVersion
        /// </summary>
        /// <param name="agentName"></param>
        /// <param name="workstationGuid"></param>
        /// <param name="winVersion"></param>
        /// <param name="unixVersion"></param>
        private static bool CheckClientAgentVersion(string agentName, Guid workstationGuid, System.Version winVersion, System.Version unixVersion)
        {
            // The database context is disposed when the method returns, including on the early
            // returns below.
            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                // Joins the computer resource to the named agent's row and to its identification
                // row; only the first row read is used.
                string sqlGetLatestAgent = @"
						SELECT avt.[Product Version] AS 'Agent Version', ident.[System Type]
						FROM [vComputerResource] r
						JOIN [Inv_BrireRen_AC_Client_Agent] avt ON avt.[_ResourceGuid] = r.[Guid] AND avt.[Agent Name]=@AgentName
						JOIN [Inv_BrireRen_AC_Identification] ident ON ident.[_ResourceGuid] = r.[Guid]
						WHERE (r.[Guid] = @ResourceGuid)
					";
                SqlCommand sqlCmd = (SqlCommand)dbContext.CreateCommand(sqlGetLatestAgent);
                // Typed parameters carry the workstation id and agent name; a null name is sent as
                // DBNull.
                SqlParameter sqlParam = sqlCmd.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier);
                sqlParam.Value = workstationGuid;
                SqlParameter agentNameParam = sqlCmd.Parameters.Add("@AgentName", SqlDbType.NVarChar);
                // The ?? needs the object cast so that both operands share a type.
                agentNameParam.Value = (object)agentName ?? DBNull.Value;
                using (SqlDataReader myReader = sqlCmd.ExecuteReader())
                {
                    // No matching row falls through to true at the end.
                    if (myReader.Read())
                    {
                        // The IsDBNull checks turn database nulls into empty strings; GetString
                        // requires both columns to be strings.
                        string agentVersion = myReader.IsDBNull(0) ? String.Empty : myReader.GetString(0);
                        string sysType = myReader.IsDBNull(1) ? String.Empty : myReader.GetString(1);
                        // After the guard the version is never null, so only an empty version
                        // skips the check and returns true.
                        if (agentVersion != null && agentVersion.Length != 0)
                        {
                            try
                            {
                                System.Version agentVer = new System.Version(agentVersion);
                                System.Version minVersion = null;
                                // A system type starting with "win" or "unix", in any case, picks
                                // its threshold; any other type leaves minVersion null and passes.
                                if (sysType.ToLower().StartsWith("win"))
                                {
                                    minVersion = winVersion;
                                }
                                else if (sysType.ToLower().StartsWith("unix"))
                                {
                                    minVersion = unixVersion;
                                }
                                if (minVersion != null && agentVer.CompareTo(minVersion) <= 0)
                                    return false;
                            }
                            catch
                            {
                                // A version that cannot be parsed is treated like an old one.
                                return false;
                            }
                        }
                    }
                }
                // Reached when there is no row, no version text, an unknown system type or a
                // version above its threshold.
                return true;
            }
        }



    }
}
