/*
 * Holds agent-wide settings as a policy item: the account agents use for package access, the
 * power-management TCP/IP port and multicast endpoint, and a global multicast address, port and
 * lists of listener and exclusion address ranges. OnLoad fills the account and power-management
 * fields from the Core configuration store, decrypting a stored password. OnSave validates
 * everything, writes those fields back (encrypting the password, or clearing the account in
 * application-ID mode) and then invalidates policy caches. This class writes the multicast values
 * and ranges only as XML: through OnToXml/OnFromXml, OnSaveState/OnRestoreState, and, in a
 * different element shape, GetGlobalClientConfigXml. Range checks convert dotted IPv4 text to
 * 32-bit unsigned integers and compare them.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Xml.XPath;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.AgentSettings
{
    /// <summary>
    /// Policy that represents the global agent settings
    /// </summary>
    [Guid("4a64e47e-a5a7-4071-9a05-d3a9443079ba")]
    public class GlobalAgentSettings : Policies.Policy, IItemPresentation
    {
        #region Private Member Variables

        // Use application ID
        private bool m_useApplicationID     = true;
        // Agent access user name
        private string m_accUserName        = "";
        // Agent access user password
        private string m_accPassword        = "";
        // Power management port number
        private int m_powerManagementPort   = 52029;
        // TCPIP multicast address (power management)
        private string m_powerManagementMulticastAddress = "";
        // TCPIP multicast port (power management)
        private int m_powerManagementMulticastPort = -1;

        // TCPIP multicast address (entire clients)
        private string m_multicastAddress       = "";
        // TCPIP multicast port (entire clients)
        private int m_multicastPort             = 0;
        // Allowed minimum value for TCPIP multicast port 
        private int m_multicastPortMin          = 1024;
        // Class D address range (224.0.0.0 - 239.255.255.255) 
        private static readonly int m_multicastClassDFirstDigitMinMin    = 224;
        /// <summary>
        /// With the minimum above, this bounds the first octet in every class D check in
        /// ValidateSettings and ValidateIPAddressRange. Both limits are inclusive, so 239.x.x.x
        /// passes and 240.x.x.x fails.
        /// </summary>
        private static readonly int m_multicastClassDFirstDigitMaxMax    = 239;

        // List of multicast listerner address ranges
        private ArrayList m_arrListenerRanges   = new ArrayList();

        // List of exclusion address ranges
        private ArrayList m_arrExclusionRanges  = new ArrayList();

        /// <summary>
        /// Used as the fallback in OnLoad, OnFromXml and OnRestoreState when a stored address fails
        /// to parse. It lies inside the class D bounds above.
        /// </summary>
        private static string m_defaultMulticastAddress = "224.0.255.135";

        // Resource manager
        [NonSerialized]
        private Brareza.NS.Utilities.BrarezaResourceManager m_resMgr = null;

        /// <summary>
        /// Address range class
        /// </summary>
        [Serializable]
        public class AddressRange
        {
            /// <summary>
            /// Both loaders in this class pass an empty string for Id, and none of the XML writers
            /// here emits it.
            /// </summary>
            public string Id = string.Empty;

            /// <summary>
            /// From and To keep the dotted-notation text exactly as supplied. Nothing is trimmed or
            /// parsed on assignment, so malformed values only surface during validation or address
            /// conversion.
            /// </summary>
            public string From = string.Empty;

            public string To = string.Empty;

            /// <summary>
            /// Argument order is start, end, identifier. Swapping the first two produces a range
            /// that ValidateIPAddressRange rejects because From is not below To.
            /// </summary>
            public AddressRange(string sFrom, string sTo, string iId)
            {
                From = sFrom;
                To = sTo;
                Id = iId;
            }
        }

        #endregion Private Member Variables

        #region Construction

        /// <summary>
        /// Field initializers provide the defaults. Real values arrive through OnLoad or the XML
        /// loaders.
        /// </summary>
        public GlobalAgentSettings() : base()
        {
        }

        #endregion Construction

        #region Public Methods

        #region Public Properties

        /// <summary>
        /// When true, OnSave clears the stored account name and password instead of writing them.
        /// OnLoad recomputes this flag from whether a stored user name exists.
        /// </summary>
        public bool UseApplicationID
        {
            get
            {
                return m_useApplicationID;
            }
            set
            {
                m_useApplicationID = value;
            }
        }

        /// <summary>
        /// In application-ID mode OnLoad sets this to domain, a backslash and the user name. OnSave
        /// rejects an empty value only when UseApplicationID is false.
        /// </summary>
        public string AgentUsername
        {
            get
            {
                return m_accUserName;
            }
            set
            {
                m_accUserName = value;
            }
        }

        /// <summary>
        /// Holds the plain-text password in memory. OnLoad decrypts the stored value into this
        /// field, and OnSave encrypts it before writing.
        /// </summary>
        public string AgentPassword
        {
            get
            {
                return m_accPassword;
            }
            set
            {
                m_accPassword = value;
            }
        }

        /// <summary>
        /// ValidateSettings rejects -1 and anything above 65535. For any negative value that
        /// reaches the write step, OnSave stores an empty string.
        /// </summary>
        public int PowerMgmtTcpipPort
        {
            get
            {
                return m_powerManagementPort;
            }
            set
            {
                m_powerManagementPort = value;
            }
        }

        /// <summary>
        /// Defaults to -1. ValidateSettings enforces only the 65535 upper bound, and OnSave writes
        /// a negative value as an empty string.
        /// </summary>
        public int PowerMgmtTcpipMulticastPort
        {
            get
            {
                return m_powerManagementMulticastPort;
            }
            set
            {
                m_powerManagementMulticastPort = value;
            }
        }

        /// <summary>
        /// The setter trims the value, so assigning null throws NullReferenceException from Trim.
        /// An empty address makes OnSave reload all three power-management values from the Core
        /// configuration.
        /// </summary>
        public string PowerMgmtTcpipMulticastAddress
        {
            get
            {
                return m_powerManagementMulticastAddress;
            }
            set
            {
                m_powerManagementMulticastAddress = value.Trim();
            }
        }

        /// <summary>
        /// Must be between 1024 and 65535 when saved. The default 0 fails that check, so a value
        /// must be assigned or loaded from XML before OnSave can succeed.
        /// </summary>
        public int MulticastPort
        {
            get
            {
                return m_multicastPort;
            }
            set
            {
                m_multicastPort = value;
            }
        }

        /// <summary>
        /// Trimmed on assignment, and null throws. At save time it must parse as an IP address and
        /// have a class D first octet.
        /// </summary>
        public string MulticastAddress
        {
            get
            {
                return m_multicastAddress;
            }
            set
            {
                m_multicastAddress = value.Trim();
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so entries a caller adds are validated and
        /// serialized directly. Elements that are not AddressRange cause InvalidCastException in
        /// the casts and typed foreach loops below.
        /// </summary>
        public ArrayList MulticastListenerAddressRange
        {
            get
            {
                return m_arrListenerRanges;
            }
            set
            {
                m_arrListenerRanges = value;
            }
        }

        /// <summary>
        /// ArrayList of AddressRange denoting the excluded multicast address range(s). This must be a subset of the listener range(s).
        /// </summary>
        public ArrayList MulticastExclusionAddressRange
        {
            // This is the same live list the validators and writers read.
            // EnsureExclusionSubnetOfListener enforces the subset rule only when OnSave runs
            // ValidateSettings.
            get
            {
                return m_arrExclusionRanges;
            }
            set
            {
                m_arrExclusionRanges = value;
            }
        }

        #endregion Public Properties

        #endregion Public Methods

        #region Private Methods

        #region Virtual Methods

        // These all reference static resources

        /// <summary>
        /// Gets the URL for the configuration page
        /// </summary>
        protected override string OnGetBaseUrl(Hashtable args)
        {
            // The args table is ignored, so every instance resolves to the same page.
            return "/Brareza/NS/Admin/ClientManagement/cfgAgentSettingsGlobal.aspx";
        }

        /// <summary>
        /// Gets the tree node image for this policy
        /// </summary>
        protected override string OnGetTreeNodeImage(TreeNodeImage image)
        {
            // The requested image kind is ignored, so every tree state shows the same icon.
            string uri = "/Brareza/images7/BrarezaAgentSettings.png";
            return uri;
        }

        #endregion

        /// <summary>
        /// Runs the base load first, then overwrites the account and power-management fields from
        /// the Core configuration store. The multicast address, port and ranges are left untouched
        /// here.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            
            // Initialize some vars
            m_useApplicationID = true;

            // See if we are using the application ID or an account
            Object obj = Brareza.NS.Configuration.Core.Settings["PkgAccessUserName"];
            // An empty string means no dedicated account was stored, so the application identity
            // is used. A missing or non-string value also falls back to the application identity.
            if (obj != null && obj is string) m_useApplicationID = (obj.ToString().Length == 0);
            else m_useApplicationID = true;

            // In application-ID mode the credentials come from the application identity, not from
            // stored settings.
            if (m_useApplicationID)
            {
                string domain = "";
                string username = "";
                AppIdentity.GetApplicationId(ref username, ref m_accPassword, ref domain);
                m_accUserName = domain + "\\" + username;
            }
            else
            {
                // At this point the stored user name is known to be a non-empty string. The
                // password setting holds Base64 cipher text, which is replaced by its decryption
                // below.
                m_accUserName = Brareza.NS.Configuration.Core.Settings["PkgAccessUserName"].ToString();
                m_accPassword = Brareza.NS.Configuration.Core.Settings["PkgAccessPassword"].ToString();

                // Decrypt the password
                SymmetricKeyInfo key = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings");
                // Both keys are disposed by the using blocks once decryption finishes. The legacy
                // key is passed alongside the current one, and the migrated output is not acted on
                // here.
                using (key)
                {
                    SymmetricKeyInfo legacyKey = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings.Legacy");
                    using (legacyKey)
                    {
                        bool migrated = false;
                        m_accPassword = BasicCrypto.DecryptStringFromBase64String(m_accPassword, key, legacyKey, out migrated);
                    }
                }
            }

            // Load the agent power management tcpip settings
            m_powerManagementMulticastAddress = Brareza.NS.Configuration.Core.PwrMgmtMulticastAdderss;
            
            // An empty or unparsable configured address is replaced with the default and logged,
            // so loading continues instead of throwing.
            if( !ValidateIPAddress( m_powerManagementMulticastAddress ) )
            {
                m_powerManagementMulticastAddress = m_defaultMulticastAddress;
                EventLog.ReportError("Invalid power management multicast address during GlobalAgentSettings OnLoad, falling back to default.");
            }

            // Ports are copied without checks. Range validation happens only in ValidateSettings
            // during save.
            m_powerManagementPort   = Brareza.NS.Configuration.Core.PwrMgmtTCPIPPort;
            m_powerManagementMulticastPort   = Brareza.NS.Configuration.Core.PwrMgmtMulticastPort;
        }

        /// <summary>
        /// Order matters: the base save runs first, then the checks, then the configuration writes.
        /// A validation exception therefore leaves the Core settings this method writes unchanged.
        /// </summary>
        protected override void OnSave(bool bExistingItem)
        {
            base.OnSave(bExistingItem);
            
            // Validate name length
            if ( !m_useApplicationID && m_accUserName.Length == 0 )
                throw new BrireRenException( ResMgr.GetString( "GlobalAgentSettings_errAgentUsername" ));
            
            // Check if the power management address is empty
            if ( m_powerManagementMulticastAddress.Length == 0 )
            {
                // Assign default values, presume it has been cleared in the config page
                m_powerManagementMulticastAddress = Brareza.NS.Configuration.Core.PwrMgmtMulticastAdderss ;
                // Address, port and multicast port are reset together, so any port edits made
                // alongside a cleared address are discarded.
                m_powerManagementPort   = Brareza.NS.Configuration.Core.PwrMgmtTCPIPPort ;
                m_powerManagementMulticastPort   = Brareza.NS.Configuration.Core.PwrMgmtMulticastPort ;
            }

            // Validate the settings
            ValidateSettings();

            // Save the agent access account
            if ( m_useApplicationID )
            {
                // Empty strings mark application-ID mode, because OnLoad treats an empty stored
                // user name as that signal.
                Brareza.NS.Configuration.Core.Settings["PkgAccessUserName"] = "";
                Brareza.NS.Configuration.Core.Settings["PkgAccessPassword"] = "";
            }
            else
            {
                // Only the current key is used to encrypt. The legacy key appears only on the read
                // path in OnLoad.
                string encryptedPassword;
                // Get the encrypted password

                SymmetricKeyInfo key = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings");
                using (key)
                {
                    encryptedPassword = BasicCrypto.EncryptToBase64String(m_accPassword, key);
                }
                // The user name is stored in plain text, and only the password is encrypted.
                Brareza.NS.Configuration.Core.Settings["PkgAccessUserName"] = m_accUserName;
                Brareza.NS.Configuration.Core.Settings["PkgAccessPassword"] = encryptedPassword; 
            }

            // Save the power management TCPIP settings
            Brareza.NS.Configuration.Core.Settings["PwrMgmtTCPIPPort"] = (m_powerManagementPort >= 0) ? m_powerManagementPort.ToString() : "";
            // These keys are the counterparts of the Core properties that OnLoad and the
            // empty-address branch above read back.
            Brareza.NS.Configuration.Core.Settings["PwrMgmtMulticastAdderss"] = m_powerManagementMulticastAddress;
            // Negative ports become empty strings; for example, the default -1 multicast port is
            // stored as empty text, not "-1".
            Brareza.NS.Configuration.Core.Settings["PwrMgmtMulticastPort"] = (m_powerManagementMulticastPort >= 0) ? m_powerManagementMulticastPort.ToString() : "";
 
            // Update the policy cache for all agents
            using (DatabaseContext ctx = DatabaseContext.GetContext())
            {
                // Read Collection of  Client Config
                GuidCollection itemGuids = new GuidCollection();

                // Collects the Guids of every non-resource item of one fixed class. The class Guid
                // is passed as a typed parameter rather than embedded in the SQL text.
                SqlCommand cmd = (SqlCommand)ctx.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select Guid from vNonResourceItem where ClassGuid=@Guid";
                ctx.AddParameter(cmd, "@Guid", DbType.Guid).Value = new Guid("980DA611-A927-40c2-AE97-331F7E88CB53");

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // With no rows, itemGuids stays empty and the invalidation loop below does
                    // nothing.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            itemGuids.Add(reader.GetGuid(0));
                        }
                    }
                }

                // Invalidate the client config
                ItemCollection itemCollection = Item.GetItems(itemGuids);
                // Only items implementing IItemClientConfig trigger invalidation. Each call passes
                // this policy's inherited Guid, so both caches are invalidated once per matching
                // item, always with the same argument.
                foreach (IItem item in itemCollection)
                {
                    if (item is IItemClientConfig)
                    {
                        Brareza.NS.AgentManagement.PolicyCache.InvalidatePolicy(Guid);
                        Brareza.NS.AgentManagement.TargetPolicyCache.InvalidatePolicy(Guid);
                    }
                }
            }
        }

        /// <summary>
        /// Checks syntax only: anything IPAddress.Parse accepts returns true, and any exception it
        /// throws returns false. Null and empty input return false before parsing. Class D and
        /// range rules are enforced by the callers.
        /// </summary>
        private bool ValidateIPAddress( string ipaddress )
        {
            try
            {
                if ( ipaddress == null || ipaddress.Length == 0 ) { return false; }
			    IPAddress.Parse( ipaddress ); 
			}
			catch
			{
				return false;
			}

			return true;
        }

        /// <summary>
        /// Validates the current settings.
        /// </summary>
        /// <exception cref="BrireRenException">Not all the requirements are met. BrireRenException gives details about what was wrong.</exception>
        private void ValidateSettings()
        {
            // Checks run in a fixed order, and the first failure throws, so a user sees only one
            // error per save attempt.
            try
            {
                // -1 is rejected explicitly. The upper bound is the largest TCP port number.
                if ( m_powerManagementPort == -1 || m_powerManagementPort > 65535 )
                    throw new BrireRenException( ResMgr.GetString( "GlobalAgentSettings_errTcpipPort" ) );

                // There is no lower bound here, so the default -1 passes and OnSave later writes
                // it as an empty string.
                if ( m_powerManagementMulticastPort > 65535 )
                    throw new BrireRenException( ResMgr.GetString( "GlobalAgentSettings_errTcpipPort" ) );

                // For example, 1023 fails, while 1024 and 65535 pass.
                if ( m_multicastPort < m_multicastPortMin || m_multicastPort > 65535 )
                    throw new BrireRenException(ResMgr.GetString("GlobalAgentSettings_errMultiCastTcpipPort"));

                //check IP address
                // Check power management IP address first (if not empty)
                if ( m_powerManagementMulticastAddress.Length > 0 && !ValidateIPAddress( m_powerManagementMulticastAddress ) )
                    throw new BrireRenException( ResMgr.GetString("GlobalAgentSettings_errTcpipAddress") );

                // The power-management address is skipped when empty, but the global multicast
                // address is always required.
                if ( !ValidateIPAddress( m_multicastAddress ) )
                    throw new BrireRenException( ResMgr.GetString( "GlobalAgentSettings_errTcpipAddress" ) );

                // Check the class D addresses are valid
                string[] ipaddressParts = m_powerManagementMulticastAddress.Split( '.' );
                string[] ipaddressPartsBRIREREN  = m_multicastAddress.Split( '.' );

                // Part zero of the dotted split is the first octet; for example, 239 from
                // 239.1.2.3.
                Int32 ipaddressFirstDigit   = int.Parse( ipaddressParts[0] );
                Int32 ipaddressFirstDigitBRIREREN  = int.Parse( ipaddressPartsBRIREREN[0] );

                if ( ipaddressFirstDigit < m_multicastClassDFirstDigitMinMin || ipaddressFirstDigit > m_multicastClassDFirstDigitMaxMax
                    || ipaddressFirstDigitBRIREREN < m_multicastClassDFirstDigitMinMin || ipaddressFirstDigitBRIREREN > m_multicastClassDFirstDigitMaxMax )
                {
                    throw new BrireRenException( ResMgr.GetString( "GlobalAgentSettings_errTcpipAddressRange" ) );
                }

                // Check the listener address ranges
                ValidateIPAddressRange( m_arrListenerRanges, ResMgr.GetString("GlobalAgentSettings_ListenerRange") );

                // Check the exclusion address ranges
                ValidateIPAddressRange( m_arrExclusionRanges, ResMgr.GetString("GlobalAgentSettings_ExclusionRange") );

                // Check the listener ranges for overlaps
                EnsureNoOverlaps( m_arrListenerRanges, ResMgr.GetString("GlobalAgentSettings_ListenerRange") );

                // Check the exclusion ranges for overlaps
                EnsureNoOverlaps( m_arrExclusionRanges, ResMgr.GetString("GlobalAgentSettings_ExclusionRange") );

                // Make sure that the exclusion range is a subset of the listener range
                EnsureExclusionSubnetOfListener();

            }
            catch(Exception ex)
            {
                // Every failure, including the range and overlap checks, is logged here before
                // being rethrown. The bare throw keeps the original exception and its stack trace.
                EventLog.ReportException("Unable to save the global agent settings", ex);
                throw;
            }
        }


        private uint ConvertDottedNotationToAddress( string address )
        {
            uint totalAddress = 0;  
            string[] parts = address.Split('.');

            for( int i = 0; i < 4; i++ )
            {
                // Shifting before OR-ing pushes earlier octets toward the high byte.
                totalAddress <<= 8;
                totalAddress |=  uint.Parse( parts[i] );
            }

            return totalAddress;
        }


        /// <summary>
        /// Every exclusion range must lie entirely inside a single listener range and must not be
        /// identical to any listener range. An empty exclusion list passes without checks.
        /// </summary>
        private void EnsureExclusionSubnetOfListener()
        {
		    bool blnMatch;

            foreach( AddressRange addressRangeExclusion in m_arrExclusionRanges)
            {
                blnMatch = false;

                foreach( AddressRange addressRangeListener in m_arrListenerRanges)  
                {
                    // Both ends have to fall inside the same listener range. An exclusion that
                    // spans two adjacent listener ranges does not count as a match.
                    if( IPAddressInThisRange( addressRangeExclusion.From, addressRangeListener ) && IPAddressInThisRange( addressRangeExclusion.To, addressRangeListener ) )
                    {
                        blnMatch = true;
                    }

                    if( addressRangeExclusion.From == addressRangeListener.From  && addressRangeExclusion.To == addressRangeListener.To  )
                    {
                        throw new BrireRenException( ResMgr.GetString( "GlobalAgentSettings_errExclusionExcludesAll" ) );
                    }
                }

                // An exclusion with no containing listener range fails. With no listener ranges at
                // all, any exclusion fails.
                if( !blnMatch )
                {
                    throw new BrireRenException( ResMgr.GetString( "GlobalAgentSettings_errExclusionNotSubsetOfListener" ) );
                }
            }
        }


        /// <summary>
        /// Compares every ordered pair of distinct ranges and throws when either endpoint of one
        /// lies inside the other. rangeName is formatted into the message so the user knows which
        /// list is at fault.
        /// </summary>
        private void EnsureNoOverlaps(ArrayList ranges, string rangeName)
        {        
            if( ranges.Count == 0) return;

            for( int i = 0; i < ranges.Count; i++ )
            {
                AddressRange addressRangeCheck = (AddressRange)ranges[i];

                for( int j = 0; j < ranges.Count; j++ )
                {
                    // Skipping the same index stops a range from matching itself. Two entries with
                    // identical bounds still collide with each other.
                    if( i == j ) continue;

                    AddressRange addressRangeTest = (AddressRange)ranges[j];

                    if( IPAddressInThisRange( addressRangeCheck.From , addressRangeTest) || IPAddressInThisRange( addressRangeCheck.To , addressRangeTest ) )
                    {
                        throw new BrireRenException( string.Format( ResMgr.GetString( "GlobalAgentSettings_errTcpipAddressOverlap" ), rangeName ) );
                    }
                }
            }
        }

        
        /// <summary>
        /// Converts all three strings to integers and tests from ≤ address ≤ to, so both endpoints
        /// count as inside.
        /// </summary>
        private bool IPAddressInThisRange( string ipAddress , AddressRange addressRange )
        {
            uint address = ConvertDottedNotationToAddress(ipAddress);
            uint from    = ConvertDottedNotationToAddress(addressRange.From);
            uint to      = ConvertDottedNotationToAddress(addressRange.To);

            if(address >=from  && address <= to)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        
        /// <summary>
        /// For each range, both ends must parse, both must have a class D first octet, and From
        /// must be strictly below To. The first failing range throws with rangeName in the message.
        /// </summary>
        private void ValidateIPAddressRange(ArrayList arrRange, string rangeName)
        {
            foreach( AddressRange addressRange in arrRange )
            {
                // Untrimmed text is parsed here, while the class D check below splits trimmed
                // text.
                if( !ValidateIPAddress( addressRange.From ) || ! ValidateIPAddress( addressRange.To ) )
                    throw new BrireRenException( string.Format( ResMgr.GetString( "GlobalAgentSettings_errTcpipNamedAddress" ), rangeName ) );

                // Check the class D addresses are valid
                string[] ipaddressPartsFrom  = addressRange.From.Trim().Split( '.' );
                string[] ipaddressPartsTo    = addressRange.To.Trim().Split( '.' );

                // Convert.ToInt16 turns the first dotted part into the first octet for the 224–239
                // comparison.
                if( Convert.ToInt16( ipaddressPartsFrom[0] ) < m_multicastClassDFirstDigitMinMin || Convert.ToInt16( ipaddressPartsFrom[0] ) > m_multicastClassDFirstDigitMaxMax
                    || Convert.ToInt16( ipaddressPartsTo[0] ) < m_multicastClassDFirstDigitMinMin || Convert.ToInt16( ipaddressPartsTo[0] ) > m_multicastClassDFirstDigitMaxMax )
                    throw new BrireRenException( string.Format( ResMgr.GetString( "GlobalAgentSettings_errTcpipNamedAddress" ), rangeName ) );

                // Check the range start and end addresses
                uint from   = ConvertDottedNotationToAddress(addressRange.From);
                uint to     = ConvertDottedNotationToAddress(addressRange.To);
            

                if (!(from < to))
                {
                    throw new BrireRenException( string.Format( ResMgr.GetString( "GlobalAgentSettings_errTcpipNamedAddressRangeFromLessTo" ), rangeName ) );
                }
            }
        }
        
        /// <summary>
        /// Produces the XML for the client configuration.
        /// </summary>
        /// <returns>An XML string containing the client configuration.</returns>
        public string GetGlobalClientConfigXml()
        {
            // Stays empty if any step below throws, so callers receive an empty string rather than
            // partial XML.
            string xml = string.Empty;

            try
            {
                StringWriter sw = new StringWriter();
                XmlTextWriter tw = new XmlTextWriter(sw);
                // WriteStartDocument is never called, so the result is a bare element with no XML
                // declaration.
                tw.Formatting = Formatting.Indented;

                // Write the multicast global configuration
                tw.WriteStartElement("multicastGlobal");
                tw.WriteAttributeString("ipAddress", m_multicastAddress);
                tw.WriteAttributeString("port", m_multicastPort.ToString());
            
                // This client-facing shape differs from OnToXml. Here start and end are child
                // elements under listenRange and exclusionRange, and the address and port are
                // attributes of multicastGlobal.
                tw.WriteStartElement("listenRange");

                foreach( object obj in m_arrListenerRanges)
                {
                    AddressRange addressRange = (AddressRange)obj;
                
                    // Don't write out empty ones
                    if( addressRange.From != null && addressRange.From.Length > 0 && addressRange.To != null && addressRange.To.Length > 0 )
                    {
                        tw.WriteStartElement("address");
                        tw.WriteElementString("start", addressRange.From);
                        tw.WriteElementString("end", addressRange.To);
                        tw.WriteEndElement();
                    }
                }
            
                tw.WriteEndElement();

                tw.WriteStartElement("exclusionRange");

                foreach( object obj in m_arrExclusionRanges)
                {
                    AddressRange addressRange = (AddressRange)obj;
                
                    // Don't write out empty ones
                    if( addressRange.From != null && addressRange.From.Length > 0 && addressRange.To != null && addressRange.To.Length > 0 )
                    {
                        tw.WriteStartElement("address");
                        tw.WriteElementString("start", addressRange.From);
                        tw.WriteElementString("end", addressRange.To);
                        tw.WriteEndElement();
                    }
                }
            
                tw.WriteEndElement();

                // End of multicast globals
                tw.WriteEndElement();

                // The writer's text is captured only after every element is closed.
                xml = sw.ToString();
            }
            catch(Exception ex)
            {
                // The failure is logged but not rethrown, so callers must treat an empty result as
                // an error.
                EventLog.ReportException("Unable to generate xml for the global agent settings", ex);
            }

            return xml;
        }
       

        /// <summary>
        /// Keeps the base menu, then removes the enable/disable entry identified by the inherited
        /// ItemEnableDisableContextMenuGuid.
        /// </summary>
        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            // Always call the base class
            base.OnGetCurrentContextMenu (args, contextMenu);

            // Purge unwanted menu items
            contextMenu.PurgeUnwantedMenuItem(ItemEnableDisableContextMenuGuid);
        }


        /// <summary>
        /// Reads the layout written by OnToXml. If multicastSettings is absent, the multicast
        /// fields and both range lists keep their current values.
        /// </summary>
        protected override void OnFromXml(XmlNode itemElem)
        {
            XmlNode node = null;

            try
            {
                base.OnFromXml(itemElem);
            
                // The lookup is relative to itemElem, so multicastSettings must be a direct child.
                XmlNode globalSettings = itemElem.SelectSingleNode("multicastSettings");

                if (globalSettings != null)
                {
                    node = globalSettings.SelectSingleNode("multicastAddress");
                    if (node != null)
                    {
                        m_multicastAddress = node.InnerText;
                        // An invalid stored address is replaced with the default and logged
                        // instead of failing the load.
                        if( !ValidateIPAddress( m_multicastAddress ) )
                        {
                            m_multicastAddress = m_defaultMulticastAddress;
                            EventLog.ReportError("Invalid multicast address during GlobalAgentSettings OnFromXml, falling back to default.");
                        }
                    }

                    node = globalSettings.SelectSingleNode("multicastPort");
                    if (node != null)
                    {
                        // A non-numeric port throws here, and the catch below wraps the error in
                        // an BrireRenException.
                        m_multicastPort = Int32.Parse(node.InnerText);
                    }

                    // Each list is cleared before reloading, so ranges already in memory never mix
                    // with those read from the XML.
                    m_arrListenerRanges.Clear();
                    XmlNodeList arrListenerRangeNodes = globalSettings.SelectNodes( "multicastListenerAddressRanges/address" );

                    foreach( XmlNode listenerRangeNode in arrListenerRangeNodes )
                    {
                        // GetNamedItem returns null when an attribute is absent. Reading Value
                        // then throws, and the catch below turns it into a BrireRenException.
                        string sStartAddress    = listenerRangeNode.Attributes.GetNamedItem( "start" ).Value;
                        string sEndAddress      = listenerRangeNode.Attributes.GetNamedItem( "end" ).Value;
                        AddressRange range      = new AddressRange( sStartAddress, sEndAddress, "" );
                        m_arrListenerRanges.Add( range );
                    }

                    m_arrExclusionRanges.Clear();
                    XmlNodeList arrExclusionRangeNodes = globalSettings.SelectNodes( "multicastExclusionAddressRanges/address" );

                    foreach( XmlNode exclusionRangeNode in arrExclusionRangeNodes )
                    {
                        string sStartAddress    = exclusionRangeNode.Attributes.GetNamedItem( "start" ).Value;
                        string sEndAddress      = exclusionRangeNode.Attributes.GetNamedItem( "end" ).Value;
                        AddressRange range      = new AddressRange( sStartAddress, sEndAddress, "" );
                        m_arrExclusionRanges.Add( range );
                    }
                }

            }
            catch(Exception ex)
            {
                // Every failure, including one from the base load, is logged with the full
                // exception text before being wrapped.
                EventLog.ReportError("GlobalAgentSettings item - failed in 'OnFromXml', error-" + ex.ToString(), "GlobalAgentSettings:OnFromXml");
                throw new BrireRenException("GlobalAgentSettings - failed in 'OnFromXml'", ex);
            }
        }


        /// <summary>
        /// Writes the layout that OnFromXml reads: multicastSettings with address and port
        /// elements, and range lists whose address elements carry start and end attributes.
        /// </summary>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            try
            {
                // Global information for the actual item
                base.OnToXml(xmlBuilder);



                // This element follows the base content and is a sibling of it under the item
                // element, which is where OnFromXml looks for it.
                xmlBuilder.WriteStartElement("multicastSettings");

                // Multicast address
                xmlBuilder.WriteStartElement("multicastAddress");
                xmlBuilder.WriteString(m_multicastAddress);
                xmlBuilder.WriteEndElement();

                // Multicast port
                xmlBuilder.WriteStartElement("multicastPort");
                xmlBuilder.WriteString(m_multicastPort.ToString());
                xmlBuilder.WriteEndElement();

                // Multicast Listener Address Ranges
                xmlBuilder.WriteStartElement("multicastListenerAddressRanges");                
                foreach(AddressRange range in m_arrListenerRanges)
                {
                    xmlBuilder.WriteStartElement("address");
                    xmlBuilder.WriteAttributeString("start", range.From);
                    xmlBuilder.WriteAttributeString("end", range.To);
                    xmlBuilder.WriteEndElement();
                }
                xmlBuilder.WriteEndElement();
                

                // Multicast Exclusion Address Ranges
                xmlBuilder.WriteStartElement("multicastExclusionAddressRanges");                
                foreach(AddressRange range in m_arrExclusionRanges)
                {
                    xmlBuilder.WriteStartElement("address");
                    xmlBuilder.WriteAttributeString("start", range.From);
                    xmlBuilder.WriteAttributeString("end", range.To);
                    xmlBuilder.WriteEndElement();
                }
                xmlBuilder.WriteEndElement();

                xmlBuilder.WriteEndElement();

            }
            
            catch(Exception ex)
            {
                // Any writer failure is wrapped without being logged, unlike the logging done in
                // OnFromXml.
                throw new BrireRenException("Failed in ToXml in Client Setting Item", ex);
            }
        }


        /// <summary>
        /// Produces the state XML that OnRestoreState reads: one globalAgentSettings element
        /// containing the base state followed by the same multicastSettings block OnToXml writes.
        /// </summary>
        protected override void OnSaveState(XmlTextWriter xmlBuilder)
        {
            EventLog.ReportVerbose(string.Format("OnSaveState for Item \"{0}\"", this.Name));

            // This outer element is closed by the final WriteEndElement. The one before it closes
            // multicastSettings.
            xmlBuilder.WriteStartElement("globalAgentSettings");

            // Save the base so custom config data is always included as part of the item state
            base.OnSaveState(xmlBuilder);

            // This block is written after the base state, inside globalAgentSettings.
            xmlBuilder.WriteStartElement("multicastSettings");

            // Multicast address
            xmlBuilder.WriteStartElement("multicastAddress");
            xmlBuilder.WriteString(m_multicastAddress);
            xmlBuilder.WriteEndElement();

            // Multicast port
            xmlBuilder.WriteStartElement("multicastPort");
            xmlBuilder.WriteString(m_multicastPort.ToString());
            xmlBuilder.WriteEndElement();


            // Multicast Listener Address Ranges
            xmlBuilder.WriteStartElement("multicastListenerAddressRanges");                
            foreach(AddressRange range in m_arrListenerRanges)
            {
                xmlBuilder.WriteStartElement("address");
                xmlBuilder.WriteAttributeString("start", range.From);
                xmlBuilder.WriteAttributeString("end", range.To);
                xmlBuilder.WriteEndElement();
            }
            xmlBuilder.WriteEndElement();
                

            // Multicast Exclusion Address Ranges
            xmlBuilder.WriteStartElement("multicastExclusionAddressRanges");                
            foreach(AddressRange range in m_arrExclusionRanges)
            {
                xmlBuilder.WriteStartElement("address");
                xmlBuilder.WriteAttributeString("start", range.From);
                xmlBuilder.WriteAttributeString("end", range.To);
                xmlBuilder.WriteEndElement();
            }
            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteEndElement();
        }


        /// <summary>
        /// Reads the multicast fields from the element passed in, expecting multicastSettings as a
        /// direct child. Unlike OnFromXml, nothing here is caught or wrapped.
        /// </summary>
        protected override void OnRestoreState(XmlElement restoreXmlElement)
        {
            XmlNode node = null;

            EventLog.ReportVerbose(string.Format("OnRestoreState for Item \"{0}\"", this.Name));

            // Restore the base so custom config data is always included as part of the item state
            base.OnRestoreState(restoreXmlElement);

            // If the element is missing, the restored state leaves the multicast fields and range
            // lists as they were.
            XmlNode multicastSettings = restoreXmlElement.SelectSingleNode("multicastSettings");

            if (multicastSettings != null)
            {
                node = multicastSettings.SelectSingleNode("multicastAddress");
                if (node != null)
                {
                    m_multicastAddress = node.InnerText;
                    // The same fallback as OnFromXml: an unparsable address becomes the default
                    // and is logged.
                    if( !ValidateIPAddress( m_multicastAddress ) )
                    {
                        m_multicastAddress = m_defaultMulticastAddress;
                        EventLog.ReportError("Invalid multicast address during GlobalAgentSettings OnFromXml, falling back to default.");
                    }
                }

                node = multicastSettings.SelectSingleNode("multicastPort");
                if (node != null)
                {
                    // A non-numeric port throws FormatException straight to the caller.
                    m_multicastPort = Int32.Parse(node.InnerText);
                }

                XmlNodeList arrListenerRangeNodes = multicastSettings.SelectNodes( "multicastListenerAddressRanges/address" );

                // Clearing happens after the node list is selected but before any entry is added,
                // so the restored list holds exactly the ranges in the XML.
                m_arrListenerRanges.Clear();
                foreach( XmlNode listenerRangeNode in arrListenerRangeNodes )
                {
                    string sStartAddress    = listenerRangeNode.Attributes.GetNamedItem( "start" ).Value;
                    string sEndAddress      = listenerRangeNode.Attributes.GetNamedItem( "end" ).Value;
                    AddressRange range      = new AddressRange( sStartAddress, sEndAddress, "" );
                    m_arrListenerRanges.Add( range );
                }

                XmlNodeList arrExclusionRangeNodes = multicastSettings.SelectNodes( "multicastExclusionAddressRanges/address" );

                m_arrExclusionRanges.Clear();
                foreach( XmlNode exclusionRangeNode in arrExclusionRangeNodes )
                {
                    // A missing start or end attribute makes GetNamedItem return null and Value
                    // throw NullReferenceException.
                    string sStartAddress    = exclusionRangeNode.Attributes.GetNamedItem( "start" ).Value;
                    string sEndAddress      = exclusionRangeNode.Attributes.GetNamedItem( "end" ).Value;
                    AddressRange range      = new AddressRange( sStartAddress, sEndAddress, "" );
                    m_arrExclusionRanges.Add( range );
                }
            }
        }

        /// <summary>
        /// Gets the resource manager for the class.
        /// </summary>
        private Brareza.NS.Utilities.BrarezaResourceManager ResMgr
        {
            get
            {
                // Created lazily under a lock on the instance. The field is NonSerialized, so
                // after deserialization it is null and gets rebuilt on first access.
                lock (this)
                {
                    if (m_resMgr == null) m_resMgr = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(GlobalAgentSettings));
                }

                return m_resMgr;
            }
        }
        #endregion Private Methods
    }

    /// <summary>
    /// Desktop Agent Settings
    /// </summary>
    [Guid("8E81D88D-23D2-4b0a-9970-DD81A5D90F90")]
    public class DesktopAgentSettings : Item, IItemPresentation
    {
        /// <summary>
        /// This item overrides only presentation: it shows the same icon as GlobalAgentSettings and
        /// opens a different configuration page. The image kind and args are ignored.
        /// </summary>
        protected override string OnGetTreeNodeImage(TreeNodeImage image)
        {
            return "/Brareza/images7/BrarezaAgentSettings.png";
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {
            return "/Brareza/NS/Admin/Configuration/cfgNSClientSettingsNew.aspx";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DesktopAgentSettings() : base()
        {
        }
    }
}
