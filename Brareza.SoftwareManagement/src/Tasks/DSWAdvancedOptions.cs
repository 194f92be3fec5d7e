/*
 * Holds the run, credential, timing and download options of a software delivery task, and moves
 * them to and from XML. ToXml finishes an element the caller has already opened by adding the
 * execution and credential attributes. It then writes a separate 'Advanced' element with the speed
 * and location settings. FromXml reads the same attributes back from the 'DeliverSoftware' and
 * 'Advanced' children of a node. LocalDownload is computed from the two speed settings rather than
 * kept as separate state, so setting it rewrites both speeds.
 */
using System.Xml;

using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;
using Configuration = Brareza.NS.Configuration;

using Brareza.InventoryRuleManagement;

using Brareza.DotNetLib.Xml;

using Brareza.TaskManagement;

using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.SoftwareManagement.Utilities;
using ExecutionContext = Brareza.NS.StandardItems.SoftwareDelivery.ExecutionContext;




namespace Brareza.SoftwareManagement.Tasks
{
    /// <summary>
    /// Dynamic implementation of the ISWDAdvancedOptions
    /// </summary>
    public class DSWAdvancedOptions : ISWDAdvancedOptions
    {
        /// <summary>
        /// Minutes to wait before cleaning up the package, exposed as CleanupPackageAfter. The
        /// value 10080 minutes is seven days, and FromXml passes the same value as its fallback.
        /// </summary>
        private int m_nCleanupAfter = 10080;
        /// <summary>
        /// Client-side package destination, written as 'AlternateLocation'. FromXml also accepts
        /// the older 'Destination' attribute when 'AlternateLocation' is empty.
        /// </summary>
        private string m_sDestination = string.Empty;

        public string UserDomain { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public ExecutionContext ExecutionContext { get; set; }
        public RunRestriction RunRestriction { get; set; }
        public bool RunInteractive { get; set; }
        public StartWindow StartWindow { get; set; }
        public int TerminateTaskAfter { get; set; }
        public bool UseClientDefaults { get; set; }
        public SWDTaskBasedPolicy.ExecuteSpeedOptions MinimumSpeedForServerExecution { get; set; }

        /// <summary>
        /// Sets the values used until FromXml or a caller overrides them.
        /// MinimumSpeedToStartDownloads is not assigned here, so it keeps its enum default until
        /// set.
        /// </summary>
        public DSWAdvancedOptions()
        {
            UserDomain = string.Empty;
            UserName = string.Empty;
            UserPassword = string.Empty;
            RunRestriction = RunRestriction.UserIsLoggedOn;
            ExecutionContext = ExecutionContext.SystemAccount;
            RunInteractive = true;
            StartWindow = StartWindow.Normal;
            TerminateTaskAfter = 360;
            UseClientDefaults = true;
            MinimumSpeedForServerExecution = SWDTaskBasedPolicy.ExecuteSpeedOptions.Never;
        }

        /// <summary>
        /// Write the Options to an Xml Text ifrom within OverloadItem
        /// </summary>
        /// <param name="wr">XmlTextWriter from OverloadItem</param>
        public void ToXml(XmlTextWriter wr)
        {
            // Passing true makes the password use StrongAgentEncrypt whether or not FIPS mode is
            // on.
            ToXml(wr, true);
        }

        public void ToXml(XmlTextWriter wr, bool toDB)
        {
            // A null writer is logged and the method returns without throwing, unlike FromXml,
            // which throws on a null node.
            if (wr == null)
            {
                EventLog.ReportError("Failed to write Advanced option to xml, because teh XmlTextWriter was null");
                return;
            }

            // These attributes go onto the element the caller already started, and the
            // WriteEndElement below closes it, so the caller must not close it again.
            wr.WriteAttributeString("ProgramCanRun", RunRestriction.ToString());
            wr.WriteAttributeString("IsInteractive", RunInteractive.ToString());
            wr.WriteAttributeString("StartingWindow", StartWindow.ToString());
            wr.WriteAttributeString("TerminateAfter", TerminateTaskAfter.ToString());
            wr.WriteAttributeString("CleanupAfter", m_nCleanupAfter.ToString());
            wr.WriteAttributeString("ExecutionContext", ExecutionContext.ToString());
            wr.WriteAttributeString("User", UserName);

            // The password uses StrongAgentEncrypt when writing for the database or when FIPS mode
            // is on. Only a non-database write with FIPS off uses the non-FIPS variant. FromXml
            // reads every password back with StrongAgentDecrypt.
            if (toDB || Configuration.Core.FIPSModeEnabled)
            {
                wr.WriteAttributeString("Password", Helpers.StrongAgentEncrypt(UserPassword));
            }
            else
            {
                wr.WriteAttributeString("Password", Helpers.StrongAgentEncrypt_NonFIPS(UserPassword));
            }
            
            wr.WriteAttributeString("Domain", UserDomain);
            wr.WriteEndElement();
            
            // 'Advanced' is written as a sibling after the element just closed, and this method
            // closes it too, leaving the writer at the parent level.
            wr.WriteStartElement("Advanced");
            wr.WriteAttributeString("DefaultAgentSettings", UseClientDefaults.ToString());
            // RunFromServer is computed rather than stored: it is 'False' only when the
            // server-execution speed is Never. The rate attribute next to it holds the enum's
            // integer value.
            wr.WriteAttributeString("RunFromServer", MinimumSpeedForServerExecution != SWDTaskBasedPolicy.ExecuteSpeedOptions.Never ? "True" : "False");
            wr.WriteAttributeString("RunFromServerAboveRate", ((int)MinimumSpeedForServerExecution).ToString());
            // RunLocally follows the same pattern for downloads and is 'False' only when the
            // download speed is Never.
            wr.WriteAttributeString("RunLocally", MinimumSpeedToStartDownloads != SWDTaskBasedPolicy.DownloadSpeedOptions.Never ? "True" : "False");
            wr.WriteAttributeString("RunLocallyAboveRate", ((int)MinimumSpeedToStartDownloads).ToString());
            wr.WriteAttributeString("AlternateLocation", m_sDestination);
            wr.WriteEndElement();
        }
       
        /// <summary>
        /// Read the options from a specified Xml node
        /// </summary>
        /// <param name="node">Reference to the node with the Options</param>
        /// <exception cref="BrireRenNullReferenceException">If the node is null</exception>
        public void FromXml(XmlNode node)
        {
            if (node == null)
            {
                throw new BrireRenNullReferenceException();
            }
            XmlElement xeTemp;

            // Get the 'DeliverSoftware' element
            xeTemp = (XmlElement)node.SelectSingleNode("DeliverSoftware");

            // Each parse receives the same fallback the constructor uses, so the restriction,
            // window and context enums and the TerminateAfter and CleanupAfter numbers line up
            // with a freshly built object.
            RunRestriction = Helpers.ParseEnum<RunRestriction>(xeTemp.GetAttribute("ProgramCanRun"), true, RunRestriction.UserIsLoggedOn);
            // RunInteractive is taken straight from IsTrueText and has no fallback of its own
            // here, unlike the constructor's true.
            RunInteractive = StringUtils.IsTrueText(xeTemp.GetAttribute("IsInteractive"));
            StartWindow = Helpers.ParseEnum<StartWindow>(xeTemp.GetAttribute("StartingWindow"), true, StartWindow.Normal);
            TerminateTaskAfter = Helpers.ParseInt(xeTemp.GetAttribute("TerminateAfter"), 360);
            m_nCleanupAfter = Helpers.ParseInt(xeTemp.GetAttribute("CleanupAfter"), 10080);
            ExecutionContext = Helpers.ParseEnum<ExecutionContext>(xeTemp.GetAttribute("ExecutionContext"), true, ExecutionContext.SystemAccount);

            // Populate the login information needed for impersonating
            if (xeTemp.HasAttribute("User"))
            {
                // The user, password and domain are only overwritten when their attribute exists.
                // Absent ones keep their current values, which are empty strings after
                // construction.
                UserName = xeTemp.GetAttribute("User");
            }
            if (xeTemp.HasAttribute("Password"))
            {
                UserPassword = Helpers.StrongAgentDecrypt(xeTemp.GetAttribute("Password"));
            }
            if (xeTemp.HasAttribute("Domain"))
            {
                UserDomain = xeTemp.GetAttribute("Domain");
            }

            // Get the advanced node if it exist
            XmlNodeHelper helper = XmlNodeHelper.SelectSingleNode(node, "Advanced");
            // The download speed falls back to None here, which LocalDownload treats as local as
            // long as the server speed is not Always.
            UseClientDefaults = StringUtils.IsTrueText(helper.GetAttribute("DefaultAgentSettings"));
            MinimumSpeedForServerExecution = Helpers.ParseEnum(helper.GetAttribute("RunFromServerAboveRate"), true, SWDTaskBasedPolicy.ExecuteSpeedOptions.Never);
            MinimumSpeedToStartDownloads = Helpers.ParseEnum(helper.GetAttribute("RunLocallyAboveRate"), true, SWDTaskBasedPolicy.DownloadSpeedOptions.None);
            m_sDestination = helper.GetAttribute("AlternateLocation", string.Empty);
            if(string.IsNullOrEmpty(m_sDestination))
            {
                // This is to ensure backwards compatibility
                m_sDestination = helper.GetAttribute("Destination", string.Empty);
            }
        }

        /// <summary>
        /// Number of minutes to wait before cleaning up the package
        /// </summary>
        public int CleanupPackageAfter
        {
            get { return m_nCleanupAfter; }
            set { m_nCleanupAfter = value; }
        }

        /// <summary>
        /// Gets or sets the minimum download speed which is required for starting the program or package on the client before downloading it locally.
        /// </summary>
        /// <value>The minimum download speed.</value>
        public SWDTaskBasedPolicy.DownloadSpeedOptions MinimumSpeedToStartDownloads { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [local download].
        /// true = local
        /// false = run from server
        /// </summary>
        /// <value><c>true</c> if [local download]; otherwise, <c>false</c>.</value>
        public bool LocalDownload
        {
            get
            {
                // Reads as local download unless downloads are set to Never or server execution is
                // set to Always; either one alone means run from server. For example, downloads
                // None with server speed Always reads as false.
                return !(MinimumSpeedToStartDownloads == SWDTaskBasedPolicy.DownloadSpeedOptions.Never || MinimumSpeedForServerExecution == SWDTaskBasedPolicy.ExecuteSpeedOptions.Always);
            }
            set
            {
                // Setting the property always writes the two speeds as a pair, so a later read
                // returns the value that was set: true stores None and Never, false stores Never
                // and Always.
                if (value) // if true then local download
                {
                    MinimumSpeedToStartDownloads = SWDTaskBasedPolicy.DownloadSpeedOptions.None;
                    MinimumSpeedForServerExecution = SWDTaskBasedPolicy.ExecuteSpeedOptions.Never;
                }
                else // If false then Run from server
                {
                    MinimumSpeedToStartDownloads = SWDTaskBasedPolicy.DownloadSpeedOptions.Never;
                    MinimumSpeedForServerExecution = SWDTaskBasedPolicy.ExecuteSpeedOptions.Always;
                }
            }
        }

        /// <summary>
        /// Gets or sets the package destination on the client.
        /// </summary>
        public string PackageDestinationOnClient
        {
            get { return m_sDestination; }
            set { m_sDestination = value; }
        }
    }
}
