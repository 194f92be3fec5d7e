/*
 * Stores the settings of a software delivery advertisement and turns them into several shapes. The
 * settings are a program reference, a validity window, a priority, download and notification
 * options, and a client schedule held as XML. OnSave writes them to the SWD tables through a
 * stored procedure, OnToXml/OnFromXml carry them as item XML, and OnSaveState/OnRestoreState carry
 * them as state XML. OnBuildClientConfigXml2 first collects package, originator and platform data
 * from the database and the linked package and program items, then writes a ClientPolicy fragment
 * for a workstation. The ClientScheduleXml setter normalizes any input into one Schedule root of
 * triggers, and OnPreImport and OnFromXml pass a saved schedule through SerializationContext so a
 * locally edited schedule survives a neighborhood import.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Xml;
using System.Data;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.Logging;
using Brareza.NS.Configuration;
using Brareza.NS.StandardItems.Policies;
using Brareza.Common;
using Brareza.NS.Serialization;
using Brareza.NS.Scheduling;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// A collection of programs that can be executed on the client.
	/// </summary>
	[Serializable]
	[GuidAttribute("2D39BA40-2A60-42ee-92E0-C11AD2245969")]
	public class AdvertisementItem :  ClientConfigMessagingHandlerPolicy, ILegacyItemConversion
	{		
		/// <summary>
		/// One key shared by three places: the HierarchyEditable attribute on ClientScheduleXml,
		/// SaveState in OnPreImport and RestoreState in OnFromXml. All three must use the same
		/// string or the kept local schedule is lost on import.
		/// </summary>
		private const string STRClientScheduleXml = "ClientScheduleXml";

		/// <summary>
		/// Not serialized, so it is null after deserialization; the ResMgr property recreates it on
		/// first use.
		/// </summary>
		[NonSerialized]private BrarezaResourceManager m_resMgr = null;

		private AdvertisementFlags  m_eFlags = AdvertisementFlags.Unknown;

		private bool m_bAllowIndependentExec = true;
		private bool m_bAllowScheduleRetry = true;
		private bool m_bDownloadImmediately = true;
		private bool m_bNotifyBeforeExecution = false;
		private bool m_bNotifyWhenAvailable = false;
		private bool m_bRemoveAfterRun = false;
		private bool m_bRequiresUserActivation = false;
		private bool m_bStatusEventsEnabled = false;
		private bool m_bUseClientDLDefaults = true;
		private bool m_bValidDatesAreUTC = true;
		
		private DateTime m_validPeriodEnd = DateTime.Today;
		private DateTime m_validPeriodStart = DateTime.Today;
		
		private DownloadOption m_downloadOption = DownloadOption.Always;
		/// <summary>
		/// Cleared whenever ProgramGuid is assigned. OnBuildClientConfigXml2 resolves it again from
		/// the program when it is empty and keeps the result here.
		/// </summary>
		private Guid m_packageGuid = Guid.Empty;
		private Guid m_programGuid = Guid.Empty;

		private int m_maxExecutionDeferral = 0;
		private int m_minDownloadSpeed = 0;
		private int m_minExecutionSpeed = 0;

		private MulticastOption m_multicastDownload = MulticastOption.Enable;
		
		/// <summary>
		/// 2 matches Priorities.Normal; OnBuildClientConfigXml2 turns 1 to 4 into names for the
		/// client.
		/// </summary>
		private short m_priority = 2;
		
		private string m_clientScheduleDescription = string.Empty;
		/// <summary>
		/// Holds only the normalized form produced by the ClientScheduleXml setter: a Schedule
		/// element with an IndependentExecution attribute wrapping the triggers. The getter
		/// localizes descriptions on a copy and leaves this field as it is.
		/// </summary>
		private string m_clientScheduleXML = string.Empty;
		private string m_displayDescription = string.Empty;
		private string m_displayName = string.Empty;
		/// <summary>
		/// Defaults to the local server host name when read from XML or state without a value.
		/// OnToXml leaves it out while hashing, so copies of one item from different servers
		/// compare equal.
		/// </summary>
		private string m_originalNS = string.Empty;
		private string m_originatorType = "NS";
		private string m_sourceSite = "Unnamed";
		
		private ValidPeriodFlags m_eValidityDateFlags = ValidPeriodFlags.None;
		
		/// <summary>
		/// Exposed read-only through CheckMsiNotRunning and written to the client policy. Nothing
		/// in this class sets it, so it stays false unless a derived type changes it.
		/// </summary>
		protected bool m_bCheckMsiNotRunning = false;

		#region Constructors
		/// <summary>
		/// Repeats the field initializers except for two values: status events start enabled, and
		/// both validity dates start at yesterday. Because ValidPeriodFlags starts as None, neither
		/// date counts until a flag is set.
		/// </summary>
		public AdvertisementItem()
		{
			m_bAllowIndependentExec = true;
			m_bAllowScheduleRetry = true;
			m_bDownloadImmediately = true;
			m_bNotifyBeforeExecution = false;
			m_bNotifyWhenAvailable = false;
			m_bRemoveAfterRun = false;
			m_bRequiresUserActivation = false;
			m_bStatusEventsEnabled = true;
			m_bUseClientDLDefaults = true;
			m_bValidDatesAreUTC = true;
			m_clientScheduleDescription = "";
			m_clientScheduleXML = "";
			m_downloadOption = DownloadOption.Always;
			m_eFlags = AdvertisementFlags.Unknown;
			m_eValidityDateFlags = ValidPeriodFlags.None;
			m_maxExecutionDeferral = 0;
			m_minDownloadSpeed = 0;
			m_minExecutionSpeed = 0;
			m_multicastDownload = MulticastOption.Enable;
			m_originalNS = "";
			m_originatorType = "NS";
			m_packageGuid = Guid.Empty;
			m_priority = 2;
			m_programGuid = Guid.Empty;
			m_validPeriodEnd = DateTime.Today.AddDays(-1);
			m_validPeriodStart = DateTime.Today.AddDays(-1);
		}
		#endregion
		public bool CheckMsiNotRunning
		{
			get { return m_bCheckMsiNotRunning; }
		}

		#region Public Methods
		public Guid ProgramGuid
		{
			get	{ return m_programGuid;	}
			// Clearing the package guid forces OnBuildClientConfigXml2 to look up the package
			// again from the new program. For this reason OnFromXml assigns ProgramGuid before it
			// restores m_packageGuid; in the other order the restored package guid would be wiped.
			set	{
					m_programGuid = value;
					m_packageGuid = Guid.Empty;
				}
		}
		/// <summary>
		/// The StartDate and EndDate bits say whether the matching date is in force. Without
		/// StartDate the start is treated as the start of 2000. Without EndDate no end date is
		/// written to XML or the client policy, and the database receives NULL.
		/// </summary>
		public ValidPeriodFlags	ValidPeriodFlags
		{
			get	{return	m_eValidityDateFlags; }
			set {m_eValidityDateFlags = value; }
		}
		public DateTime	ValidPeriodEnd
		{
			get	{ return m_validPeriodEnd; }
			set	{ m_validPeriodEnd = value;	}
		}
		public DateTime	ValidPeriodStart
		{
			get { return m_validPeriodStart; }
			set	{ m_validPeriodStart = value; }
		}
		public bool ValidDatesAreUTC
		{
			get	{ return m_bValidDatesAreUTC; }
			set	{ m_bValidDatesAreUTC = value; }
		}
		/// <summary>
		/// Not range-checked; OnBuildClientConfigXml2 writes any value outside 1 to 4 as "Low".
		/// </summary>
		public short Priority
		{
			get { return m_priority; }
			set	{ m_priority = value; }
		}
		// The stored Priority values, lowest to highest.
		public static class Priorities
		{
			public const short Low = 1;
			public const short Normal = 2;
			public const short AboveNormal = 3;
			public const short High = 4;
		}
		/// <summary>
		/// The value is copied into the IndependentExecution attribute at the moment
		/// ClientScheduleXml is set. Changing it afterwards does not alter the stored schedule
		/// until the schedule is assigned again, so readers set this first and the schedule after
		/// it.
		/// </summary>
		public bool AllowIndependentExecution
		{
			get	{ return m_bAllowIndependentExec; }
			set	{ m_bAllowIndependentExec = value; }
		}
		/// <summary>
		/// Read-only; the ClientScheduleXml setter rebuilds it as the trigger descriptions joined
		/// with "; ".
		/// </summary>
		public string ClientScheduleDescription
		{
			get { return m_clientScheduleDescription; }
		}
		
		[HierarchyEditable(STRClientScheduleXml)]
		public string ClientScheduleXml
		{
			// Each read parses the stored XML again, so a malformed stored value makes the getter
			// throw XmlException. A null or empty field is returned unchanged.
			get
			{
				if (this.m_clientScheduleXML != null && this.m_clientScheduleXML.Length > 0)
				{
					XmlDocument doc = new XmlDocument();			
					doc.LoadXml(this.m_clientScheduleXML);
					XmlNodeList triggers = doc.SelectNodes("Schedule/Trigger");
		
					// Only direct Schedule/Trigger children are touched. Each gets a Description
					// attribute, created if missing, set to the localized text, and the result is
					// a new string built from the modified copy.
					foreach (XmlNode node in triggers)
					{
						try
						{
							string description = ScheduleManager.LocalizeTriggerDescription(node, true);
							if (node.Attributes["Description"] == null)
							{
								node.Attributes.Append(doc.CreateAttribute("Description"));
							}
							node.Attributes["Description"].Value = description;
						}
						catch(Exception e)
						{
							// A failure on one trigger is only logged; that trigger keeps its old
							// description and the remaining triggers are still processed.
							EventLog.ReportInfo(string.Format("Failed to localize description for trigger for advertisment Guid: {0} " +
							"Exception details: {1}",Guid, e.ToString()));
						}
					}
					return doc.OuterXml;
				}
				else
				{
					return this.m_clientScheduleXML;
				}
			}
			set
			{
				// A null value throws at Trim. An empty or blank value is replaced by an empty
				// Schedule, giving for example <Schedule IndependentExecution="true"></Schedule>
				// and an empty description.
				string scheduleXml = value.Trim();
				if (!(scheduleXml.Length > 0) )
					scheduleXml = "<Schedule/>";
				StringBuilder xml = new StringBuilder();

				StringBuilder desc = new StringBuilder();
				XmlDocument doc = new XmlDocument();
				XmlNodeList triggers = null;
				// The wrapper is rebuilt here, so any attributes on the incoming root are dropped.
				// IndependentExecution is taken from AllowIndependentExecution as it stands at
				// this moment.
				xml.AppendFormat("<Schedule IndependentExecution=\"{0}\">", m_bAllowIndependentExec ? "true" : "false");

				doc.LoadXml(scheduleXml);							// This will throw a XmlException if scheduleXml is not valid XML.

				// Triggers are found at any depth, which lets callers pass a wrapping element such
				// as the whole clientSchedule node. Each trigger's outer XML is copied as it is
				// into the new root.
				triggers = doc.SelectNodes("//Trigger");
				foreach(XmlElement trigger in triggers)
				{
					// Descriptions are joined in document order. For example, triggers described
					// "Daily" and "At logon" give "Daily; At logon".
					if( desc.Length > 0 )
						desc.AppendFormat( "; {0}", trigger.GetAttribute("Description") );
					else
						desc.Append( trigger.GetAttribute("Description") );

					xml.Append( trigger.OuterXml );
				}

				xml.Append("</Schedule>");
				m_clientScheduleXML = xml.ToString();
				m_clientScheduleDescription = desc.ToString();
			}
		}
		public bool StatusEventsEnabled
		{
			get	{ return m_bStatusEventsEnabled; }
			set	{ m_bStatusEventsEnabled = value; }
		}
		public bool AllowScheduleRetry
		{
			get	{ return m_bAllowScheduleRetry; }
			set	{ m_bAllowScheduleRetry = value; }
		}
		public string OriginatorType
		{
			get	{ return m_originatorType; }
			set	{ m_originatorType = value; }
		}
		public string SourceSite
		{
			get	{ return m_sourceSite; }
			set	{ m_sourceSite = value;	}
		}
		public int OriginatorID
		{
			// Looked up on every read with the same arguments OnSave uses, so the value depends on
			// the current SourceSite, originator type, host name and DbCatalog setting.
			get	{ return SWDSupport.GetOriginatorID(SourceSite, Server.HostName, Core.Settings["DbCatalog"], m_originatorType);	}
		}
		
		public DownloadOption DownloadOption
		{
			get	{ return m_downloadOption; }
			set { m_downloadOption = value; }
		}
		public bool UseClientDownloadDefaults
		{
			get	{ return m_bUseClientDLDefaults; }
			set	{ m_bUseClientDLDefaults = value; }
		}
		public bool DownloadImmediately
		{
			get	{ return m_bDownloadImmediately; }
			set	{ m_bDownloadImmediately = value; }
		}
		public int MinimumDownloadSpeed
		{
			get	{ return m_minDownloadSpeed; }
			set	{ m_minDownloadSpeed = value; }
		}
		public int MinimumExecutionSpeed
		{
			get	{ return m_minExecutionSpeed; }
			set	{ m_minExecutionSpeed = value; }
		}
		public MulticastOption MulticastDownload
		{
			get	{ return m_multicastDownload; }
			set	{ m_multicastDownload = value; }
		}
		public bool RequiresUserActivation
		{
			get	{ return m_bRequiresUserActivation; }
			set	{ m_bRequiresUserActivation = value; }
		}
		public bool RemoveAfterRun
		{
			get	{ return m_bRemoveAfterRun; }
			set	{ m_bRemoveAfterRun = value; }
		}
		public bool NotifyWhenAvailable
		{
			get	{ return m_bNotifyWhenAvailable; }
			set	{ m_bNotifyWhenAvailable = value; }
		}
		public bool NotifyBeforeExecution
		{
			get	{ return m_bNotifyBeforeExecution; }
			set	{ m_bNotifyBeforeExecution = value; }
		}
		public int MaximumExecutionDeferral
		{
			get	{ return m_maxExecutionDeferral; }
			set	{ m_maxExecutionDeferral = value; }
		}
		public string DisplayName
		{
			get	{ return m_displayName; }
			set	{ m_displayName = value; }
		}
		public string DisplayDescription
		{
			get	{ return m_displayDescription; }
			set	{ m_displayDescription = value; }
		}
		#endregion

		#region Overridden SWICustomItem methods
		/// <summary>
		/// Builds the ClientPolicy XML in two phases. First every value it needs is read inside one
		/// database context and the package and program items are loaded; only then is XML written.
		/// Any exception from either phase is wrapped in a BrireRenException whose message names
		/// this advertisement's guid.
		/// </summary>
		public override void OnBuildClientConfigXml2( Guid workstationGuid, XmlNode requestDocumentElement, XmlTextWriter xmlBuilder )
		{
			SqlCommand		sqlCommand	= null;
			StringBuilder	sqlText		= null;
			DataTable		dt = new DataTable();
			// Plain alias for this, used throughout the writing phase.
			AdvertisementItem	advertisement = this;
			PackageItem			package = null;
			ProgramItem			program = null;

			// These are all placeholders for information retrieved througout this sub
			string			sOriginatorType = "";								
			string			sSMSPkgId = "";
			string			sSMSAdvId = "";
			string			sInternalVersion = "";
			string			sSize = "";
			StringBuilder	sbCustomSchedule = null;

			try
			{
				// The context is disposed before any XML is written, so the writing phase uses
				// only the locals filled here and the items loaded below.
				using (DatabaseContext dbContext = DatabaseContext.GetContext())
				{
					sqlCommand = (SqlCommand)dbContext.CreateCommand();

					// First query returns the data from SWD tables, including data we need from the SMS database.
					sqlText = new StringBuilder();
					// The inner joins need a matching program, package and originator, and the
					// WHERE clause keeps only rows with _Latest = 1. The left joins add the SMS
					// ids when a mapping row exists.
					sqlText.Append("SELECT SWDPackage.PackageId, SWDOriginator.[Type] as OriginatorType, ");
					sqlText.Append("SMSAdsMap.SMSID as SMSAdvId, SMSPkgsMap.SMSID as SMSPkgId, ");
					sqlText.Append("SWDPackage.[Package Version] as PkgVersion, SWDPackage.[Package Size] as PkgSize ");
					sqlText.Append("FROM.SWDAdvertisement INNER JOIN ");
					sqlText.Append("SWDProgram ON LOWER( SWDAdvertisement.ProgramId ) = LOWER( SWDProgram.ProgramId ) INNER JOIN ");
					sqlText.Append("SWDPackage ON SWDProgram.PackageId = SWDPackage.PackageId INNER JOIN ");
					sqlText.Append("SWDOriginator ON SWDAdvertisement._OriginatorId = dbo.SWDOriginator.OriginatorId LEFT OUTER JOIN ");
					sqlText.Append("SMSObjectMap SMSAdsMap ON SWDAdvertisement.AdvertisementId = SMSAdsMap.Guid LEFT OUTER JOIN ");
					sqlText.Append("SMSObjectMap SMSPkgsMap ON SWDPackage.PackageId = SMSPkgsMap.Guid ");
					sqlText.Append("WHERE SWDAdvertisement._Latest = 1 ");
					sqlText.Append("AND SWDPackage._Latest = 1 ");
					sqlText.Append("AND SWDProgram._Latest = 1 ");
					sqlText.Append("AND SWDAdvertisement.AdvertisementId = @AdvertisementGuid ");
					sqlCommand.Parameters.AddWithValue("@AdvertisementGuid", Guid);
					
					sqlCommand.CommandText = sqlText.ToString();
					sqlCommand.CommandType = CommandType.Text;
					
					using(SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						// Only the first row is read. No row means the advertisement, its program
						// or its package has no current row, or no originator matches, and that is
						// treated as an error.
						if( !reader.Read() )
						{
							string errMsg = string.Format("Did not get a row for Software Delivery Advertisement \"{0}\", Guid = {1} from the SWD tables.", advertisement.Name, Guid.ToString("B"));
							throw new BrireRenException(errMsg);
						}

						// A NULL column comes back as DBNull, which fails the type test, so a
						// missing originator type or package version stops the build.
						if( reader["OriginatorType"] is string ) sOriginatorType = (string)reader["OriginatorType"];						
						else throw new BrireRenException("Unable to locate the originator type for this advertisement");

						if( reader["PkgVersion"] is Int32 ) sInternalVersion = Convert.ToString( (Int32)reader["PkgVersion"] );
						else throw new BrireRenException("Unable to locate the internal package version for this advertisement");

						// Size is optional. A decimal is written with no fraction digits, so for
						// example 1536.6 becomes "1537", and a NULL becomes "0".
						if( reader["PkgSize"] is decimal ) sSize = ((decimal)reader["PkgSize"]).ToString("F0");
						else sSize = "0";

						// The SMS ids stay empty strings when the left joins find no mapping; they
						// are only used in the SMS block below.
						if( reader["SMSAdvId"] is string ) sSMSAdvId = (string)reader["SMSAdvId"];						
						if( reader["SMSPkgId"] is string ) sSMSPkgId = (string)reader["SMSPkgId"];
					}

					// The package guid is resolved from the program only when it is not already
					// known, and the result is kept in the field for later calls.
					if( m_packageGuid.Equals( Guid.Empty ) )
						m_packageGuid = SWDSupport.DeterminePackageGuid( ProgramGuid );

					package = Item.GetItem( m_packageGuid ) as PackageItem;
					if( null == package )
						throw new BrireRenException( string.Format( ResMgr.GetString( "errPackageNotFound" ), advertisement.ProgramGuid ) );

					// Both items must exist. A missing package or program raises an error whose
					// resource message is formatted with the program guid.
					program = Item.GetItem( advertisement.ProgramGuid ) as ProgramItem;
					if( null == program )
						throw new BrireRenException( string.Format( ResMgr.GetString( "errProgramNotFound" ), advertisement.ProgramGuid ) );

					// The second query returns only data related to the program prerequisites
					// We only want platforms from SWD platforms, we don't care about any of the
					// custom condition data at this time.

					sqlText = new StringBuilder();
					sqlText.Append("SELECT SWDSupportedPlatforms.OSName, SWDSupportedPlatforms.OSMinVersion, ");
					sqlText.Append("SWDSupportedPlatforms.OSMaxVersion, SWDSupportedPlatforms.DisplayText ");
					sqlText.Append("FROM SWDProgramPlatforms, SWDSupportedPlatforms ");
					sqlText.Append("WHERE SWDProgramPlatforms.PlatformId = SWDSupportedPlatforms.PlatformId ");
					// The program id is compared as a lower-case braced string, the same form
					// OnSave passes for @ProgramId.
					sqlText.Append("AND Lower( SWDProgramPlatforms.ProgramId ) = @ProgramId ");

					sqlCommand.Parameters.Clear();
					// Parameters are cleared first because the same command object still holds
					// @AdvertisementGuid from the first query.
					sqlCommand.Parameters.AddWithValue("@ProgramId", program.Guid.ToString("B").ToLower());

					sqlCommand.CommandText = sqlText.ToString();
					sqlCommand.CommandType = CommandType.Text;

					// The table receives one row per supported platform. The Platforms loop reads
					// its columns by position (name, min version, max version, display text), so
					// the select list order matters.
					SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
					da.Fill(dt);
				}

				// If an exception has not been thrown, then we should have enough data to build the XML document.
				xmlBuilder.WriteStartElement("ClientPolicy");
				xmlBuilder.WriteAttributeString("agentClsid", "Brareza.SWD");

				xmlBuilder.WriteStartElement("SoftPkgs");				// start of "SoftPkgs"
				xmlBuilder.WriteStartElement("SoftPkg");				// start of "SoftPkg"
				xmlBuilder.WriteAttributeString("Name", package.Name);
				xmlBuilder.WriteAttributeString("displayName", package.DisplayName);
				// Package and job ids are written as upper-case braced guids.
				xmlBuilder.WriteAttributeString("Id", package.Guid.ToString("B").ToUpper());
				xmlBuilder.WriteAttributeString("Version", package.Version);
				xmlBuilder.WriteAttributeString("InternalVersion", sInternalVersion);
				xmlBuilder.WriteAttributeString("Originator", sOriginatorType);
				xmlBuilder.WriteAttributeString("Destination", package.DestinationOnClient);
				xmlBuilder.WriteAttributeString("CleanupAfter", package.DeleteAfterInterval.ToString());
				
				// Priority names: 1 "Low", 2 "Normal", 3 "High", 4 "Very High". Any other value
				// keeps the initial "Low".
				string sPriority = "Low";
				switch(advertisement.Priority)
				{
					case 1: sPriority = "Low";		break;
					case 2: sPriority = "Normal";	break;
					case 3: sPriority = "High";		break;
					case 4: sPriority = "Very High";	break;
				}				
				xmlBuilder.WriteAttributeString("Priority", sPriority);
				xmlBuilder.WriteAttributeString("StatusEventsEnabled", package.StatusEventsEnabled ? "true" : "false");
				
				xmlBuilder.WriteStartElement("PackageDescription");		
				// Falls back to the plain Description when no display description is set; the same
				// rule applies to Title and Abstract below.
				xmlBuilder.WriteCData( package.DisplayDescription.Length > 0 ? package.DisplayDescription : package.Description );				
				xmlBuilder.WriteEndElement();							// End of "PackageDescription"

				// The SMS block is written only when the originator type equals "sms", ignoring
				// case.
				if( String.Compare(sOriginatorType, "sms", true) == 0 )
				{
					int stripLocation = 0;
					xmlBuilder.WriteStartElement("SMS");
					xmlBuilder.WriteAttributeString("PackageId", sSMSPkgId);
					
					// A name containing "(SMS)" is cut just before the character in front of the
					// marker. For example, "Office (SMS)" finds the marker at 7 and keeps the
					// first 6 characters, "Office".
					stripLocation = package.Name.IndexOf("(SMS)");
					xmlBuilder.WriteAttributeString("PackageName", stripLocation >= 0 ? package.Name.Substring(0, stripLocation - 1) : package.Name);
					
					xmlBuilder.WriteAttributeString("ProgramId", advertisement.ProgramGuid.ToString("B"));
					
					stripLocation = program.Name.IndexOf("(SMS)");
					xmlBuilder.WriteAttributeString("ProgramName", stripLocation >= 0 ? program.Name.Substring(0, stripLocation - 1) : program.Name);
					
					xmlBuilder.WriteAttributeString("AdvertisementId", sSMSAdvId);

					stripLocation = advertisement.Name.IndexOf("(SMS)");
					xmlBuilder.WriteAttributeString("AdvertisementName", stripLocation >= 0 ? advertisement.Name.Substring(0, stripLocation - 1) : advertisement.Name );

					xmlBuilder.WriteEndElement();						// End of "SMS"
				}

				xmlBuilder.WriteStartElement("JobID");
				xmlBuilder.WriteAttributeString("StatusEventsEnabled", advertisement.StatusEventsEnabled ? "true" : "false");
				xmlBuilder.WriteString(advertisement.Guid.ToString("B").ToUpper());
				xmlBuilder.WriteEndElement();							//end of "JobID"

				xmlBuilder.WriteElementString("Title", advertisement.DisplayName.Length > 0 ? advertisement.DisplayName : advertisement.Name );

				xmlBuilder.WriteStartElement("Abstract");				//start of "Abstract"
				xmlBuilder.WriteCData( advertisement.DisplayDescription.Length > 0 ? advertisement.DisplayDescription : advertisement.Description );
				xmlBuilder.WriteEndElement();							//end of "Abstract"

				xmlBuilder.WriteStartElement("ValidPeriod");			//start of "ValidPeriod"
				// Both dates are copied so that the defaulting and UTC conversion below change
				// only the written values, not the item.
				DateTime startTime = advertisement.ValidPeriodStart;
				DateTime endTime = advertisement.ValidPeriodEnd;
				
				// If no valid starttime is defined, just write out a really old start date so it is always valid.
				if( ( ValidPeriodFlags.StartDate & advertisement.ValidPeriodFlags ) != ValidPeriodFlags.StartDate )
					startTime = DateTime.Parse( "1 Jan 2000" );
				
				// ToUniversalTime treats Local and Unspecified values as local time. For example,
				// on a server at UTC+2 a start of 08:00 is written as 06:00, and afterGMT tells
				// the client how to read it.
				if(ValidDatesAreUTC)
				{
					startTime = startTime.ToUniversalTime();
					endTime = endTime.ToUniversalTime();
				}
				// The colons are escaped so the culture's time separator cannot change the format;
				// the same pattern is used in OnToXml and OnSaveState.
				xmlBuilder.WriteAttributeString("after", startTime.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
				xmlBuilder.WriteAttributeString("afterGMT", ValidDatesAreUTC ? "true" : "false");

				// An end bound is written only when the EndDate flag is set; otherwise the window
				// has no end.
				if( ( advertisement.ValidPeriodFlags & ValidPeriodFlags.EndDate ) == ValidPeriodFlags.EndDate )
				{
					xmlBuilder.WriteAttributeString("before", endTime.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
					xmlBuilder.WriteAttributeString("beforeGMT", ValidDatesAreUTC ? "true" : "false");
				}
				
				xmlBuilder.WriteEndElement();							//end of "ValidPeriod"

				xmlBuilder.WriteStartElement("ExecutionEnvironment");	// start of "ExecutionEnvironment"
				// Combines the program's run settings with the advertisement's execution flags;
				// enum values are turned into client strings by ProgramEnumUtils.
				xmlBuilder.WriteAttributeString("ExecutionContext", ProgramEnumUtils.GetExecutionContextString(program.ExecutionContext));
				xmlBuilder.WriteAttributeString("LogonName", program.UserName);
				xmlBuilder.WriteAttributeString("LogonDomain", program.UserDomain);
				xmlBuilder.WriteAttributeString("LogonPassword", program.UserPassword);
				xmlBuilder.WriteAttributeString("Interactive", program.IsInteractive ? "true" : "false");
				xmlBuilder.WriteAttributeString("AllowUserExecution", advertisement.AllowIndependentExecution ? "true" : "false");
				xmlBuilder.WriteAttributeString("CanRunWhen", ProgramEnumUtils.GetRunRestrictionString(program.ProgramCanRun));
				xmlBuilder.WriteAttributeString("StartWindow", ProgramEnumUtils.GetStartWindowString(program.StartWindow));
				xmlBuilder.WriteAttributeString("ScheduleRetry", advertisement.AllowScheduleRetry ? "true" : "false");
				xmlBuilder.WriteAttributeString("MinConnectionSpeed", program.MinimumConnectionSpeed.ToString());
				xmlBuilder.WriteAttributeString("RemoveAfterRun", advertisement.RemoveAfterRun ? "true" : "false");
				// The client's UserOptional attribute comes from RequiresUserActivation.
				xmlBuilder.WriteAttributeString("UserOptional", advertisement.RequiresUserActivation ? "true" : "false");
				xmlBuilder.WriteAttributeString("NotifyUserArrival", advertisement.NotifyWhenAvailable ? "true" : "false");
				xmlBuilder.WriteAttributeString("SuccessCodes", program.SuccessCodes);
				xmlBuilder.WriteAttributeString("FailureCodes", program.FailureCodes);
                xmlBuilder.WriteAttributeString("CheckMsiNotRunning", m_bCheckMsiNotRunning ? "true" : "false");
				xmlBuilder.WriteEndElement();							// End of "ExecutionEnvironment"
				xmlBuilder.WriteStartElement("Download");				// start of "Download"
				xmlBuilder.WriteAttributeString("useClientDefaults", advertisement.UseClientDownloadDefaults ? "true" : "false");
				xmlBuilder.WriteAttributeString("Immediate", advertisement.DownloadImmediately ? "true" : "false");
				xmlBuilder.WriteAttributeString("MinDownloadSpeed", advertisement.MinimumDownloadSpeed.ToString());
				xmlBuilder.WriteAttributeString("MinExecutionSpeed", advertisement.MinimumExecutionSpeed.ToString());
				// The multicast value is written as the enum member name, for example "Enable".
				xmlBuilder.WriteAttributeString("multicast", string.Format("{0}",advertisement.MulticastDownload));
				// Only Always and Never are matched here; any other value is written as
				// "Conditional".
				if( advertisement.DownloadOption == DownloadOption.Always )
					xmlBuilder.WriteAttributeString("Mode", "Always");
				else if( advertisement.DownloadOption == DownloadOption.Never )
					xmlBuilder.WriteAttributeString("Mode", "Never");
				else
					xmlBuilder.WriteAttributeString("Mode", "Conditional");
				xmlBuilder.WriteEndElement();							// End of "Download"

				xmlBuilder.WriteStartElement("Implementation");			// start of "Implementation"
				xmlBuilder.WriteAttributeString("PackageSize", sSize);
				xmlBuilder.WriteAttributeString("EstimatedSize", program.Size.ToString());
				xmlBuilder.WriteAttributeString("EstimatedDuration", program.Duration.ToString());
				
				// KillAfter is omitted for negative values; zero and positive values are written.
				if( ! (program.TerminateAfter < 0)) 
					xmlBuilder.WriteAttributeString("KillAfter", program.TerminateAfter.ToString());

				xmlBuilder.WriteAttributeString("WorkingDirectory", program.WorkingDirectory);
				xmlBuilder.WriteAttributeString("Language", package.Language);
				// NoSourceFiles is true only when the package source type is Empty.
				xmlBuilder.WriteAttributeString("NoSourceFiles", package.SourceType == SourceType.Empty ? "true" : "false");
				xmlBuilder.WriteAttributeString("NotifyBeforeExecution", advertisement.NotifyBeforeExecution ? "true" : "false");
				xmlBuilder.WriteAttributeString("notifyBeforeRunMaxDefer", advertisement.MaximumExecutionDeferral.ToString());
				xmlBuilder.WriteAttributeString("RunOnceForEachLoggedOnUser", program.RunOnceForEachLoggedOnUser ? "true" : "false");

				xmlBuilder.WriteStartElement("CommandLine");			//start of "CommandLine"
				xmlBuilder.WriteCData(program.CommandLine);
				xmlBuilder.WriteEndElement();							// end of "CommandLine"
				if(sbCustomSchedule != null && sbCustomSchedule.Length > 0)
					xmlBuilder.WriteRaw(sbCustomSchedule.ToString());
		
				xmlBuilder.WriteStartElement("AfterExecution");			// start of "AfterExecution"
				xmlBuilder.WriteAttributeString("action", ProgramEnumUtils.GetActionAfterRunString(program.ActionAfterRun));
				xmlBuilder.WriteAttributeString("force", program.ForceRestart ? "true" : "false");
				xmlBuilder.WriteAttributeString("maxtime", program.MaximumRestartDeferal.ToString());
				xmlBuilder.WriteEndElement();							// End of "AfterExecution"

				xmlBuilder.WriteStartElement("Platforms");				// start of "Platforms"		- same time as program platforms platforms
				xmlBuilder.WriteAttributeString("allowAnyPlatform", program.AllowAnyPlatform ? "true" : "false");
				// One Platform element per row of the second query; with no rows the element holds
				// only allowAnyPlatform.
				foreach(DataRow row in dt.Rows)
				{
					xmlBuilder.WriteStartElement("Platform");			// start of "Platform"
					xmlBuilder.WriteAttributeString("name", row[0].ToString());
					xmlBuilder.WriteAttributeString("minVersion", row[1].ToString());
					xmlBuilder.WriteAttributeString("maxVersion", row[2].ToString());
					xmlBuilder.WriteAttributeString("display", row[3].ToString());
					xmlBuilder.WriteEndElement();						// end of "Platform"
				}
				xmlBuilder.WriteEndElement();							// End of "Platforms"
				
				xmlBuilder.WriteEndElement();							// End of "Implementation"

				xmlBuilder.WriteEndElement();							// end of "SoftPkg"

				// This writes the policy schedule attribuites "AllowIndependentExecution" and "AllowScheduleRetry"
				// at the same time as writing out the advertisement schedule.
				xmlBuilder.WriteRaw(advertisement.ClientScheduleXml);	//start/end of "Schedule"

				// The schedule is written raw after SoftPkg closes but inside SoftPkgs. The getter
				// re-localizes trigger descriptions at this point, and the IndependentExecution
				// attribute comes from the stored XML.
				xmlBuilder.WriteEndElement();							// end of "SoftPkgs"
				
				xmlBuilder.WriteEndElement();							// end of "ClientPolicy"
			}
			catch (Exception ex)
			{
				// The original exception is kept as the inner exception, and its message is added
				// to the formatted text.
				throw new BrireRenException( string.Format( ResMgr.GetString( "errClientConfig" ), Guid.ToString("B"), ex.Message ), ex );
			}
		}

		/// <summary>
		/// This function will be called when the item is imported, the OnImport portion of the item will only be called
		/// if the user is importing and selecting the item to overwrite, so we cannot rely on the fact that the it will be called on 
		/// an import
		/// </summary>
		/// <param name="itemNode"></param>
		protected override void OnImport(XmlNode itemNode)
		{
			// References under the delegate hint are cleared and the fixed child reference added
			// again, so an imported item ends with the same reference that OnCreate gives a new
			// item.
			base.OnImport(itemNode);
			
			References[DelegateMessagesToItemHintString].Clear();
			References.Add (new Guid("7BF5378B-6306-4fea-91F9-59F4488CD60F"), DelegateMessagesToItemHintString, ItemReferenceType.RelatedChild);
		}

		[Obsolete("5_5 item xml is not supported. This function has been changed to throw an exception.")]
		protected override void OnImportLegacy(XmlNode itemNode)
		{
			// Every legacy import attempt fails with NotSupportedException.
			throw new NotSupportedException("5_5 item xml not supported.");
		}
		public override void OnMessageToDisabledItem(string message)
		{
			// Messages to a disabled item go to the base OnMessage, so they are handled as for an
			// enabled item.
			base.OnMessage(message);
		}
		//Adding lookup to delegated to item string.
		protected override void OnCreate()
		{
			base.OnCreate();
			// The same reference OnImport restores after an import.
			References.Add(new Guid("7BF5378B-6306-4fea-91F9-59F4488CD60F"), DelegateMessagesToItemHintString, ItemReferenceType.RelatedChild);
		}
		/// <summary>
		/// Order matters: the program reference is replaced before base.OnSave so the base persists
		/// it; flags and the start date are fixed after that; then the SWD row is refreshed. Any
		/// failure is logged with the exception type and details and then rethrown.
		/// </summary>
		protected override void OnSave(bool bExistingItem)
		{
			try
			{
				// Clearing first keeps a single program reference even after ProgramGuid has
				// changed.
				References[ProgramReferenceHint].Clear();
				References[ProgramReferenceHint].Add(m_programGuid, ProgramReferenceHint, ItemReferenceType.RelatedChild);
				
				base.OnSave(bExistingItem);
				
				// Flags are rebuilt from zero on each save. For example, status events on and
				// schedule retry off give StatusEventsEnabled | NoScheduleRetry.
				m_eFlags = AdvertisementFlags.Unknown;
				
				if( m_bStatusEventsEnabled )
					m_eFlags |= AdvertisementFlags.StatusEventsEnabled;
				
				if( !m_bAllowScheduleRetry )
					m_eFlags |= AdvertisementFlags.NoScheduleRetry;
				
				// If there is no valid start time, assume it begins on 1/1/2000
				if( ( ValidPeriodFlags & ValidPeriodFlags.StartDate ) != ValidPeriodFlags.StartDate )
					ValidPeriodStart = new DateTime( 2000, 1, 1 );

				// The default start date set above is kept in the item itself, while the StartDate
				// flag stays unset.
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand cmd = (SqlCommand)context.CreateCommand();
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "RefreshSWDAdvertisement";
					cmd.Parameters.AddWithValue( "@AdvertisementId",	Guid );
					// Sent lower-case and braced, the form the client config query compares
					// against with Lower().
					cmd.Parameters.AddWithValue( "@ProgramId",			m_programGuid.ToString("B").ToLower() );
					cmd.Parameters.AddWithValue( "@Name",				Name );
					cmd.Parameters.AddWithValue( "@Comment",			Description );
					cmd.Parameters.AddWithValue( "@PresentDate",		m_validPeriodStart );
					cmd.Parameters.AddWithValue( "@ExpirationDate",		m_validPeriodEnd );

					// Since we only have a Date/Time object to use here, there is no easy way to represent a null date.
					// If the flags are not set, just set these values to DBNull.  Fortunately the column types on the server
					// are defined as nullable, so we don't need to create a valid value for those columns.
					if( ( ValidPeriodFlags & ValidPeriodFlags.EndDate ) != ValidPeriodFlags.EndDate )
						cmd.Parameters["@ExpirationDate"].Value = DBNull.Value;

					cmd.Parameters.AddWithValue( "@Priority",			m_priority );

					// Same lookup as the OriginatorID property.
					int originatorId = SWDSupport.GetOriginatorID( SourceSite, Server.HostName, Core.Settings["DbCatalog"], m_originatorType );

					cmd.Parameters.AddWithValue( "@OriginatorId",		originatorId );
					cmd.Parameters.AddWithValue( "@GMT",				m_bValidDatesAreUTC ? (Int16)6 : (Int16)0 );
					cmd.Parameters.AddWithValue( "@IndependentExecution",m_bAllowIndependentExec ? 1 : 0);
					cmd.Parameters.AddWithValue( "@Flags",				(Int32)m_eFlags );
					// Both values go through the public getters, so @ScheduleXML receives the copy
					// with localized trigger descriptions rather than the raw field.
					cmd.Parameters.AddWithValue( "@ScheduleDescription",ClientScheduleDescription);
					// This method never supplies a first scheduled run; it always sends NULL.
					cmd.Parameters.AddWithValue( "@FirstScheduledRun",	DBNull.Value);
					cmd.Parameters.AddWithValue( "@ScheduleXML",		ClientScheduleXml);
					cmd.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				string msg = string.Format("{0} caught in {1}. Reason: {2}", ex.GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.ToString());
				EventLog.ReportError(msg, MethodBase.GetCurrentMethod().ReflectedType.ToString());
				// A bare throw keeps the original stack trace after logging.
				throw;
			}
		}
		protected override void OnDelete()
		{
			SqlCommand sqlCommand = null;
			StringBuilder sqlText = null;
			
			// Call the base first, so that the history trigger will run before we delete the row
			base.OnDelete();
			
			// The current row is marked with _Latest = -1 instead of being deleted. Because the
			// client config query requires _Latest = 1, the advertisement drops out of it.
			try
			{
				using (DatabaseContext dbContext = DatabaseContext.GetContext())
				{			
					sqlCommand = (SqlCommand)dbContext.CreateCommand();

					sqlText = new StringBuilder();
					sqlText.Append("UPDATE SWDAdvertisement SET _Latest = -1 ");
					sqlText.Append("WHERE AdvertisementId = @AdvertisementGuid ");
					sqlText.Append("AND _Latest = 1 ");
					
					sqlCommand.CommandType = CommandType.Text;
					sqlCommand.CommandText = sqlText.ToString();
					sqlCommand.Parameters.AddWithValue("@AdvertisementGuid", Guid);

					sqlCommand.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				string msg = string.Format("{0} caught in {1}. Reason: {2}", ex.GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.ToString());
				EventLog.ReportError(msg, MethodBase.GetCurrentMethod().ReflectedType.ToString());
				throw;
			}
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			// Links the item to its admin page by the item's guid in default format.
			return string.Format("/Brareza/NS/Admin/SoftwareDelivery/advertisements2.aspx?Guid={0}", Guid.ToString());
		}
		// Obtains an imageUrl based on the TreeItemImage enum
		public override string GetTreeNodeImage(TreeNodeImage image)
		{
			// The icon depends only on Enabled; the requested image kind is not consulted.
			if(Enabled)
				return "/Brareza/images/icn20Tasks.gif";
			else
				return "/Brareza/images/icn20Tasks-disabled.gif";
		}
		/// <summary>
		/// Writes the item XML that OnFromXml reads back, so element and attribute names here must
		/// match the paths used there. While hashing, trigger descriptions are stripped and
		/// originalNS is left out, so localized text and the source server do not affect the hash.
		/// </summary>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);
			xmlBuilder.WriteElementString("packageGuid", m_packageGuid.ToString ("B"));
			xmlBuilder.WriteElementString("programGuid", m_programGuid.ToString ("B"));
	
			xmlBuilder.WriteElementString("displayName", DisplayName);
			xmlBuilder.WriteElementString("displayDescription", DisplayDescription);
			xmlBuilder.WriteElementString("priority", Convert.ToInt16 (Priority).ToString());
			xmlBuilder.WriteElementString("sourceSite", SourceSite);

			xmlBuilder.WriteStartElement("validPeriod");
			xmlBuilder.WriteAttributeString("validDatesAreUTC", m_bValidDatesAreUTC ? "true" : "false");
			if( (ValidPeriodFlags & ValidPeriodFlags.StartDate) == ValidPeriodFlags.StartDate )
				xmlBuilder.WriteAttributeString("after", m_validPeriodStart.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
			if( (ValidPeriodFlags & ValidPeriodFlags.EndDate) == ValidPeriodFlags.EndDate )
				xmlBuilder.WriteAttributeString("before", m_validPeriodEnd.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("clientSchedule");
			xmlBuilder.WriteAttributeString("allowIndependentExecution", AllowIndependentExecution ? "true" : "false");
			xmlBuilder.WriteAttributeString("allowScheduleRetry", m_bAllowScheduleRetry ? "true" : "false");

			// First remove the Description attributes from the Trigger nodes.

			if (this.ClientScheduleXml.Length > 0)
			{
				// The getter is used, so outside hashing the exported schedule carries localized
				// descriptions.
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(ClientScheduleXml);

				// Descriptions are removed only from direct Schedule/Trigger children; the getter
				// has just added them back from the localizer.
				if (Serialization.SerializationContext.IsHashing())
				{
					XmlNodeList triggers = doc.SelectNodes("Schedule/Trigger");

					if (triggers != null)
					{
						foreach (XmlNode node in triggers)
						{
							XmlAttribute descriptionAttibute = node.Attributes["Description"];

							if (descriptionAttibute != null)
							{
								node.Attributes.Remove(descriptionAttibute);
							}
						}
					}
				}
				// Writes the Schedule element as a child of clientSchedule; OnFromXml later passes
				// the whole clientSchedule node back to the setter.
				doc.WriteContentTo(xmlBuilder);
			}
         
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("statusEvents");
			xmlBuilder.WriteAttributeString("enabled", m_bStatusEventsEnabled ? "true" : "false");
			xmlBuilder.WriteEndElement();
			
			
			// Ignore the originalNS value on a cloned item compare.

			if( !Serialization.SerializationContext.IsHashing() )
			{
				xmlBuilder.WriteElementString("originalNS", Convert.ToString(m_originalNS));
			}
			xmlBuilder.WriteElementString("originatorType", m_originatorType);
			xmlBuilder.WriteStartElement("download");
			xmlBuilder.WriteAttributeString("useClientDefaults", UseClientDownloadDefaults ? "true" : "false");
			string downloadOption = "";
			// Any value other than the three known options throws instead of being written.
			switch(m_downloadOption)
			{
				case DownloadOption.Always:
					downloadOption = "always";
					break;
				case DownloadOption.Conditional:
					downloadOption = "conditional";
					break;
				case DownloadOption.Never:
					downloadOption = "never";
					break;
				default:
					throw new BrireRenException(string.Format("Unknown DownloadOption \"{0}\" in AdvertisementItem", m_downloadOption.ToString()));
			}
			xmlBuilder.WriteAttributeString("option", downloadOption);
			xmlBuilder.WriteAttributeString("multicast", string.Format("{0}",m_multicastDownload));
			xmlBuilder.WriteAttributeString("minDownloadSpeed", Convert.ToString(m_minDownloadSpeed));
			xmlBuilder.WriteAttributeString("minExecuteSpeed", Convert.ToString(m_minExecutionSpeed));
			xmlBuilder.WriteAttributeString("requiresUserActivation", m_bRequiresUserActivation ? "true" : "false");
			xmlBuilder.WriteAttributeString("notifyWhenAvailable", m_bNotifyWhenAvailable ? "true" : "false");
			xmlBuilder.WriteAttributeString("removeAfterRun", m_bRemoveAfterRun ? "true" : "false");
			xmlBuilder.WriteAttributeString("immediately", m_bDownloadImmediately ? "true" : "false");
			xmlBuilder.WriteAttributeString("notifyBeforeExecution", m_bNotifyBeforeExecution ? "true" : "false");
			xmlBuilder.WriteAttributeString("maxExecutionDeferral", Convert.ToString(m_maxExecutionDeferral));
			xmlBuilder.WriteEndElement();
		}
		/// <summary>
		/// Reads the item XML written by OnToXml. Values that are missing or not numeric fall back
		/// to defaults or leave the current value. ProgramGuid is set before m_packageGuid, and
		/// AllowIndependentExecution before ClientScheduleXml, because each setter depends on the
		/// earlier value.
		/// </summary>
		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			string text = null;
			
			DisplayName = XmlUtils.GetXmlNodeText(itemNode, "displayName", string.Empty);
			DisplayDescription = XmlUtils.GetXmlNodeText(itemNode, "displayDescription", string.Empty);
			SourceSite = XmlUtils.GetXmlNodeText(itemNode, "sourceSite", "Unnamed");
			
			// Falls back to this server's host name when the element is missing.
			m_originalNS = XmlUtils.GetXmlNodeText(itemNode, "originalNS", Server.HostName);

			ProgramGuid = new Guid(XmlUtils.GetXmlNodeText(itemNode, "programGuid", Guid.Empty.ToString()));
			m_packageGuid = new Guid(XmlUtils.GetXmlNodeText(itemNode, "packageGuid", Guid.Empty.ToString()));
			
			text = XmlUtils.GetXmlNodeText(itemNode, "priority");
			// A missing or non-numeric priority leaves the current value unchanged.
			if(StringUtils.IsNumeric(text)) Priority = Convert.ToInt16(text);
			
			StatusEventsEnabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "statusEvents/@enabled"));
			m_originatorType = XmlUtils.GetXmlNodeText(itemNode, "originatorType", "NS");

			// Matched without regard to case; a missing attribute means "always", and any other
			// unknown text throws ApplicationException.
			text = XmlUtils.GetXmlNodeText(itemNode, "download/@option", "always");
			if(String.Compare(text, "always", true) == 0)
				DownloadOption = DownloadOption.Always;
			else if(String.Compare(text, "conditional", true) == 0)
				DownloadOption = DownloadOption.Conditional;
			else if(String.Compare(text, "never", true) == 0)
				DownloadOption = DownloadOption.Never;
			else
				throw new ApplicationException(string.Format("Unknown downloadOption \"{0}\" in AdvertisementItem", text));

			UseClientDownloadDefaults = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@useClientDefaults"));
			// When the attribute is missing the speed becomes 1, not the constructor's 0.
			text = XmlUtils.GetXmlNodeText(itemNode, "download/@minDownloadSpeed","1");
			if(StringUtils.IsNumeric(text))MinimumDownloadSpeed = Int32.Parse(text);
			text = XmlUtils.GetXmlNodeText(itemNode, "download/@minExecuteSpeed");
			if(StringUtils.IsNumeric(text)) MinimumExecutionSpeed = Int32.Parse(text);
			DownloadImmediately = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@immediately"));
			RequiresUserActivation = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@requiresUserActivation"));
			NotifyWhenAvailable = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@notifyWhenAvailable"));
			RemoveAfterRun = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@removeAfterRun"));
			NotifyBeforeExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@notifyBeforeExecution"));
			text = XmlUtils.GetXmlNodeText(itemNode, "download/@maxExecutionDeferral");
			if(StringUtils.IsNumeric(text)) MaximumExecutionDeferral = Int32.Parse(text);
			// Anything other than "Default" or "Disable", including a missing attribute, gives
			// Enable.
			text = XmlUtils.GetXmlNodeText(itemNode, "download/@multicast", "Enable");
			if(String.Compare(text, "Default", true)==0)
			{
				MulticastDownload = MulticastOption.Default;
			}
			else if(String.Compare(text, "Disable", true)==0)
			{
				MulticastDownload = MulticastOption.Disable;
			}
			else
			{
				MulticastDownload = MulticastOption.Enable;
			}			

			// Flags are reset first, so a date is in force only when its attribute is present and
			// non-empty; DateTime.Parse reads the yyyy-MM-dd HH:mm:ss form written by OnToXml.
			ValidPeriodFlags = ValidPeriodFlags.None;
			ValidDatesAreUTC = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "validPeriod/@validDatesAreUTC"));
			text = XmlUtils.GetXmlNodeText(itemNode, "validPeriod/@after");
			if( text.Length > 0 )
			{
				ValidPeriodFlags |= ValidPeriodFlags.StartDate;
				ValidPeriodStart = DateTime.Parse(text);
			}
			text = XmlUtils.GetXmlNodeText(itemNode, "validPeriod/@before");
			if( text.Length > 0 )
			{
				ValidPeriodFlags |= ValidPeriodFlags.EndDate;
				ValidPeriodEnd = DateTime.Parse(text);
			}
			AllowIndependentExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "clientSchedule/@allowIndependentExecution", "true"));
			AllowScheduleRetry = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "clientSchedule/@allowScheduleRetry", "true"));
			// The whole clientSchedule element is passed in; the setter picks out its triggers and
			// wraps them with the IndependentExecution value set just above.
			ClientScheduleXml = XmlUtils.GetNodeOuterXml(itemNode, ".//clientSchedule", "");
			// This setting of scheduleXML will throw a XmlException if ClientScheduleXml is not valid XML.

			if (Serialization.SerializationContext.IsImporting() && Serialization.SerializationContext.IsScope(SerializationScope.Neighborhood))
			{
				// Only during a neighborhood import: a schedule saved by OnPreImport replaces the
				// imported one; a null saved value leaves the imported schedule in place.
				object savedState = Serialization.SerializationContext.RestoreState(STRClientScheduleXml);

				if (savedState != null)
				{
					ClientScheduleXml = savedState.ToString();
				}
			}
		}

		/// <summary>
		/// Runs before OnFromXml during an import and decides whether this item's own schedule
		/// should survive it. The schedule is kept only when the property is hierarchy-editable,
		/// the item already exists, and both the local item and the incoming XML allow editing.
		/// </summary>
		protected override void OnPreImport(XmlNode itemNode)
		{
			base.OnPreImport(itemNode);

			// Only do this if we are importing from a packaged import or synchronize
			if (Serialization.SerializationContext.IsScope(SerializationScope.Neighborhood))
			{
				bool saveFromItem = false;

				if (ItemHelper.IsHierarchyEditableProperty(this, STRClientScheduleXml))
				{
					// The guid is read from the incoming item XML, not from this object.
					Guid itemGuid =  XmlUtils.GetXmlNodeGuid(itemNode, "//item/@guid");
					bool itemExists = Item.ItemExists( itemGuid );

					// If the item already exists, save locally overriden
					if(itemExists)
					{
						// Keep the local schedule only if the property is editable both locally
						// and in the provided item
						if  (ItemHelper.IsHierarchyEditablePropertyEnabled(this, STRClientScheduleXml) &&
							   ItemHelper.IsHierarchyEditablePropertyEnabled(itemNode, STRClientScheduleXml,
								ItemHelper.GetHierarchyEditablePropertyDefaultValue(this, STRClientScheduleXml)))
						{
							// Saves the getter's output, which carries localized trigger
							// descriptions.
							Serialization.SerializationContext.SaveState(STRClientScheduleXml, this.ClientScheduleXml);
							saveFromItem = true;
						}
					}
				}
				// In every other neighborhood case null is stored under the key, which OnFromXml
				// ignores.
				if (!saveFromItem)
					Serialization.SerializationContext.SaveState(STRClientScheduleXml, null);
			}
		}

		[Obsolete("5_5 item xml is not supported.  This function has been changed to throw an exception.")]
		protected override void OnFromLegacyXml(XmlNode itemNode)
		{
			throw new NotSupportedException("5_5 item xml is not supported.");
		}

		/// <summary>
		/// Writes a policyData element that OnRestoreState reads back. It matches OnToXml except
		/// that package and program guids, display name, display description and source site are
		/// not written. It also always keeps trigger descriptions and originalNS, whether hashing
		/// or not.
		/// </summary>
		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			EventLog.ReportVerbose(string.Format("OnSaveState for Item \"{0}\"", this.Name));

			// base.OnSaveState writes inside policyData, so its output ends up in the same element
			// as the fields below.
			xmlBuilder.WriteStartElement("policyData");
			
			// Need to save the PolicyDataXML in case we are version downgrading
			base.OnSaveState(xmlBuilder);

			xmlBuilder.WriteElementString("priority", Convert.ToInt16 (Priority).ToString());

			xmlBuilder.WriteStartElement("validPeriod");
			xmlBuilder.WriteAttributeString("validDatesAreUTC", m_bValidDatesAreUTC ? "true" : "false");
			if( (ValidPeriodFlags & ValidPeriodFlags.StartDate) == ValidPeriodFlags.StartDate )
				xmlBuilder.WriteAttributeString("after", m_validPeriodStart.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
			if( (ValidPeriodFlags & ValidPeriodFlags.EndDate) == ValidPeriodFlags.EndDate )
				xmlBuilder.WriteAttributeString("before", m_validPeriodEnd.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("clientSchedule");
			xmlBuilder.WriteAttributeString("allowIndependentExecution", AllowIndependentExecution ? "true" : "false");
			xmlBuilder.WriteAttributeString("allowScheduleRetry", m_bAllowScheduleRetry ? "true" : "false");


			// The getter's localized copy is written, as in OnToXml.
			if (this.ClientScheduleXml.Length > 0)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(ClientScheduleXml);
				doc.WriteContentTo(xmlBuilder);
			}
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("statusEvents");
			xmlBuilder.WriteAttributeString("enabled", m_bStatusEventsEnabled ? "true" : "false");
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteElementString("originalNS", Convert.ToString(m_originalNS));
			xmlBuilder.WriteElementString("originatorType", m_originatorType);
			xmlBuilder.WriteStartElement("download");
			xmlBuilder.WriteAttributeString("useClientDefaults", UseClientDownloadDefaults ? "true" : "false");
			string downloadOption = "";
			switch(m_downloadOption)
			{
				case DownloadOption.Always:
					downloadOption = "always";
					break;
				case DownloadOption.Conditional:
					downloadOption = "conditional";
					break;
				case DownloadOption.Never:
					downloadOption = "never";
					break;
				default:
					throw new BrireRenException(string.Format("Unknown DownloadOption \"{0}\" in AdvertisementItem", m_downloadOption.ToString()));
			}
			xmlBuilder.WriteAttributeString("option", downloadOption);
			xmlBuilder.WriteAttributeString("multicast", string.Format("{0}",m_multicastDownload));
			xmlBuilder.WriteAttributeString("minDownloadSpeed", Convert.ToString(m_minDownloadSpeed));
			xmlBuilder.WriteAttributeString("minExecuteSpeed", Convert.ToString(m_minExecutionSpeed));
			xmlBuilder.WriteAttributeString("requiresUserActivation", m_bRequiresUserActivation ? "true" : "false");
			xmlBuilder.WriteAttributeString("notifyWhenAvailable", m_bNotifyWhenAvailable ? "true" : "false");
			xmlBuilder.WriteAttributeString("removeAfterRun", m_bRemoveAfterRun ? "true" : "false");
			xmlBuilder.WriteAttributeString("immediately", m_bDownloadImmediately ? "true" : "false");
			xmlBuilder.WriteAttributeString("notifyBeforeExecution", m_bNotifyBeforeExecution ? "true" : "false");
			xmlBuilder.WriteAttributeString("maxExecutionDeferral", Convert.ToString(m_maxExecutionDeferral));
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteEndElement();
		}
		
		/// <summary>
		/// Reads the policyData written by OnSaveState. Speeds and the execution deferral go
		/// through Convert.ToInt16, so text outside the short range throws OverflowException.
		/// Guids, display texts and source site are not touched, and no saved import state is
		/// applied.
		/// </summary>
		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			base.OnRestoreState(restoreXmlElement);

			string text = null;
			
			// Falls back to this server's host name, as OnFromXml does.
			m_originalNS = XmlUtils.GetXmlNodeText(restoreXmlElement, "originalNS", Server.HostName);

			text = XmlUtils.GetXmlNodeText(restoreXmlElement, "priority");
			if(StringUtils.IsNumeric(text)) Priority = Convert.ToInt16(text);

			StatusEventsEnabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "statusEvents/@enabled"));
			m_originatorType = XmlUtils.GetXmlNodeText(restoreXmlElement, "originatorType", "NS");
			
			text = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@option", "always");
			if(String.Compare(text, "always", true) == 0)
				DownloadOption = DownloadOption.Always;
			else if(String.Compare(text, "conditional", true) == 0)
				DownloadOption = DownloadOption.Conditional;
			else if(String.Compare(text, "never", true) == 0)
				DownloadOption = DownloadOption.Never;
			else
				throw new ApplicationException(string.Format("Unknown downloadOption \"{0}\" in AdvertisementItem", text));

			UseClientDownloadDefaults = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@useClientDefaults"));
			text = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@minDownloadSpeed","1");
			// Defaults to 1 when missing, matching OnFromXml.
			if(StringUtils.IsNumeric(text))MinimumDownloadSpeed = Convert.ToInt16(text);
			text = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@minExecuteSpeed");
			if(StringUtils.IsNumeric(text)) MinimumExecutionSpeed = Convert.ToInt16(text);
			DownloadImmediately = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@immediately"));
			RequiresUserActivation = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@requiresUserActivation"));
			NotifyWhenAvailable = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@notifyWhenAvailable"));
			RemoveAfterRun = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@removeAfterRun"));
			NotifyBeforeExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@notifyBeforeExecution"));
			text = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@maxExecutionDeferral");
			if(StringUtils.IsNumeric(text)) MaximumExecutionDeferral = Convert.ToInt16(text);
			text = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@multicast", "Enable");
			if(String.Compare(text, "Default", true)==0)
				MulticastDownload = MulticastOption.Default;
			else if(String.Compare(text, "Disable", true)==0)
				MulticastDownload = MulticastOption.Disable;
			else
				MulticastDownload = MulticastOption.Enable;
						
			// Flags are reset first, so each date is in force only when its attribute is present.
			ValidPeriodFlags = ValidPeriodFlags.None;
			ValidDatesAreUTC = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "validPeriod/@validDatesAreUTC"));
			text = XmlUtils.GetXmlNodeText(restoreXmlElement, "validPeriod/@after");
			if( text.Length > 0 )
			{
				ValidPeriodFlags |= ValidPeriodFlags.StartDate;
				ValidPeriodStart = DateTime.Parse(text);
			}
			text = XmlUtils.GetXmlNodeText(restoreXmlElement, "validPeriod/@before");
			if( text.Length > 0 )
			{
				ValidPeriodFlags |= ValidPeriodFlags.EndDate;
				ValidPeriodEnd = DateTime.Parse(text);
			}
			
			AllowIndependentExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "clientSchedule/@allowIndependentExecution", "true"));
			AllowScheduleRetry = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "clientSchedule/@allowScheduleRetry", "true"));
			// Rebuilds the schedule through the setter, using the AllowIndependentExecution value
			// restored just above.
			ClientScheduleXml = XmlUtils.GetNodeOuterXml(restoreXmlElement, ".//clientSchedule", "");
		}
		#endregion

		#region Private Properties
		private BrarezaResourceManager ResMgr
		{
			// Created on first use because the backing field is not serialized.
			get { if( null == m_resMgr ) m_resMgr = new BrarezaResourceManager( typeof(AdvertisementItem) ); return m_resMgr; }
		}
		#endregion
		
		#region Public Properties
		public static string CollectionReferenceHint
		{
			get { return "PolicyAppliesToCollection"; }
		}

		public static string ProgramReferenceHint
		{
			// The key under which OnSave records the single program reference.
			get { return "SWDAdvertisement uses SWDProgram"; }
		}
        #endregion

		/// <summary>
		/// This method gets all the dependent items of this advertisement item.
		/// In addition to base class retrieved dependent items, it includes the
		/// program guids referenced by an SWDAdvertisement policy.
		/// </summary>
		/// <returns></returns>
		public override GuidCollection GetDependentItems()
		{
			// Adds the program guid to the base list when it is set and not already there, so the
			// list never holds it twice; the package guid is not added.
			GuidCollection dependentItems = base.GetDependentItems();

			if(ProgramGuid != Guid.Empty)
			{
				if(!dependentItems.Contains(ProgramGuid))
				{
					dependentItems.Add(ProgramGuid);
				}
			}

			return dependentItems;
		}
	}
}
