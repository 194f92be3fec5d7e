#region Using directives
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Serialization;
using Brareza.NS.Scheduling;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.Utilities;
using Brareza.Common;
using Brareza.NS.AgentManagement;

using Brareza.NS;
using Configuration = Brareza.NS.Configuration;
#endregion

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
	/// <summary>
	/// The SMFAdvertisementItem class represents an available implementation of the software program.
	/// </summary>
	[Guid( "3443b6f6-13ee-40eb-91bb-c2a5c459f192" )]
	[Serializable]
	public class SMFAdvertisementItem : ClientConfigMessagingHandlerPolicy, IItemPresentation, IItemScheduling
	{
        /// <summary>
        /// Key used only with BasicCrypto legacy encrypt and decrypt: on the password sent to
        /// agents older than AgentParkCity, and on passwords read in OnFromXml outside install,
        /// upgrade, hierarchy and import/export scopes.
        /// </summary>
        private const string LEGACY_KEY = "{426F9427-4F0D-40c4-9DEF-DC9EBD279CB6}";
		#region -- Members -----------

		/// <summary>
		/// Not serialized, so it is null after deserialization; always read it through ResMgr,
		/// which recreates it on demand.
		/// </summary>
		[NonSerialized] private BrarezaResourceManager
			m_resMgr;


		#endregion
		#region -- Member variables --

		protected AdvertisementFlags m_eFlags;
		protected bool m_bAllowIndependentExec				= true;
		protected bool m_bAllowScheduleRetry				= true;
		protected bool m_bDownloadImmediately				= true;
		protected bool m_bNotifyBeforeExecution				= false;
		protected bool m_bNotifyWhenAvailable				= false;
		protected bool m_bRemoveAfterRun					= false;
		protected bool m_bRequiresUserActivation			= false;
		protected bool m_bStatusEventsEnabled				= true;
		protected bool m_bUseClientDLDefaults				= true;
		protected bool m_bValidDatesAreUTC					= true;
		protected DateTime m_validPeriodEnd					= System.DateTime.Today;
		protected DateTime m_validPeriodStart				= System.DateTime.Today;
		protected DownloadOption m_downloadOption			= DownloadOption.Always;
		protected Guid m_packageGuid						= Guid.Empty;
		protected Guid m_programGuid						= Guid.Empty;
		protected int m_maxExecutionDeferral				= 0;
		protected int m_minDownloadSpeed					= 0;
		protected int m_minExecutionSpeed					= 0;
		protected MulticastOption m_multicastDownload		= MulticastOption.Enable;
		protected short m_priority							= 2;
		protected string m_clientScheduleDescription		= string.Empty;
		protected string m_clientScheduleXML				= string.Empty;
		protected string m_displayDescription				= string.Empty;
		protected string m_displayName						= string.Empty;
		protected string m_originalNS						= string.Empty;
		protected string m_originatorType					= "NS";
		protected string m_sourceSite						= "Unnamed";
		protected ValidPeriodFlags m_eValidityDateFlags		= ValidPeriodFlags.Valid;


		// ExecutionEnvironment attributes:
		protected ExecutionContext m_eExecutionContext		= ExecutionContext.SystemAccount;
		protected string			m_sUserDomain			= string.Empty;
		protected string			m_sUserName				= string.Empty;
		protected string			m_sUserPassword			= string.Empty;

		// Execution attributes:
		protected StartWindow m_eStartWindow				= StartWindow.Normal;
		protected ActionAfterRun m_eActionAfterRun			= ActionAfterRun.Restart;
		protected int m_terminateAfter						= 360;
		protected RunRestriction m_eRunRestriction			= RunRestriction.UserIsLoggedOn;
		protected bool m_bRunOnceForEachLoggedOnUser		= false;
		protected bool m_bForceLogoffRestart				= false;
		protected int m_maxLogoffRestartDeferal				= 60;
		protected string m_sNotifyBeforeExecutionMessage	= string.Empty;
		protected string m_sPackageDestinationOnClient		= string.Empty;
		protected int m_iDeleteAfterInterval                = 0;
		#endregion

		#region -- Constructors ------

		/// <summary>
		/// Construct a new instance of the class with default parameters.
		/// </summary>
		public SMFAdvertisementItem()
		{

			m_bAllowIndependentExec				= true;
			m_bAllowScheduleRetry				= true;
			m_bDownloadImmediately				= true;
			m_bStatusEventsEnabled				= true;
			m_bUseClientDLDefaults				= true;
			m_bValidDatesAreUTC					= true;
			m_clientScheduleDescription			= string.Empty;
			m_clientScheduleXML					= string.Empty;
			m_downloadOption					= DownloadOption.Always;
			m_eFlags							= 0;
			m_eValidityDateFlags				= 0;
			m_multicastDownload					= MulticastOption.Enable;
			m_originalNS						= string.Empty;
			m_originatorType					= "NS";
			m_packageGuid						= System.Guid.Empty;
			m_priority							= 2;
			m_programGuid						= System.Guid.Empty;
			m_validPeriodEnd					= System.DateTime.Today.AddDays(-1);
			m_validPeriodStart					= System.DateTime.Today.AddDays(-1);
		}
		#endregion

		#region -- Properties --------

		/// <summary>
		/// The guid of the software program for this advertisement.
		/// </summary>
		public Guid ProgramGuid
		{
			get { return m_programGuid;	}
			set { m_programGuid = value; }
		}

		/// <summary>
		/// The guid of the package for this advertisement.
		/// </summary>
		public Guid PackageGuid
		{
			get { return m_packageGuid;	}
			set { m_packageGuid = value; }
		}

		/// <summary>
		/// Indicates if the Start and/or End dates are valid.
		/// </summary>
		public ValidPeriodFlags ValidPeriodFlags
		{
			get { return m_eValidityDateFlags; }
			set { m_eValidityDateFlags = value; }
		}

		/// <summary>
		/// This property determines when the advertisement is no longer active.
		/// </summary>
		/// <remarks>The day of the week is Monday..Sunday</remarks>
		public DateTime ValidPeriodEnd
		{
			get { return m_validPeriodEnd; }
			set { m_validPeriodEnd = value; }
		}

		/// <summary>
		/// This property determines when the advertisement becomes available.
		/// </summary>
		/// <remarks>The day of the week is Monday..Sunday</remarks>
		public DateTime ValidPeriodStart
		{
			get { return m_validPeriodStart; }
			set { m_validPeriodStart = value; }
		}

		/// <summary>
		/// Indicates if the before and after dates as represented in UTC.
		/// </summary>
		public bool ValidDatesAreUTC
		{
			get { return m_bValidDatesAreUTC; }
			set { m_bValidDatesAreUTC = value; }
		}

		/// <summary>
		/// The priority of user jobs from this advertisement.
		/// </summary>
		/// <seealso cref="Brareza.NS.StandardItems.SoftwareDelivery">Enumerated values with special meaning.</seealso>
		public short Priority
		{
			get { return m_priority; }
			set { m_priority = value; }
		}

		/// <summary>
		/// Informs the agent whether or not it can run this program independent of a server schedule.
		/// </summary>
		/// <seealso cref="ClientScheduleXml">Use to assign when this program can run via a server schedule.</seealso>
		public bool AllowIndependentExecution
		{
			get { return m_bAllowIndependentExec; }
			set { m_bAllowIndependentExec = value; }
		}

		/// <summary>
		/// A summary of when a policy should run.
		/// </summary>
		/// <remarks>
		/// If the property is blank, the client should never run the task and the property should
		/// be set to empty on NS import.
		/// </remarks>
		public string ClientScheduleDescription
		{
			get { return m_clientScheduleDescription; }
		}

		/// <summary>
		/// A server schedule policy.
		/// </summary>
		/// <remarks>
		/// <para>The default value is an empty string, which indicates the policy is never scheduled to run.</para>
		/// <para>To ensure a policy remains hierarchy editable when imported into a child NS, the
		/// OriginalTaskScheduleXml is assigned, otherwise the policy will be ignored on import.</para>
		/// </remarks>
		/// <exception cref="System.Xml.XmlException">Invalid XML string value.</exception>
		[HierarchyEditable( "ClientScheduleXml" )]
		public string ClientScheduleXml
		{
			// Every read parses the stored XML and localizes each trigger description again, so
			// callers get a new string each time, not the stored field.
			get 
			{
				// A null or empty field is returned unchanged. After any set the field is at least
				// a Schedule element, so this branch only applies before the setter has run.
				if( m_clientScheduleXML != null && m_clientScheduleXML.Length > 0 )
				{
					// Create a new xml document and load the task schedule xml value into it.
					XmlDocument trigXmlDoc = new XmlDocument();
					trigXmlDoc.LoadXml(m_clientScheduleXML);

					// Only direct Schedule/Trigger children are localized. The setter keeps
					// triggers at that level.
					XmlNodeList triggers = trigXmlDoc.SelectNodes("Schedule/Trigger");
					foreach (XmlNode trigger in triggers)
					{
						// Pass to ScheduleManager for localization
						try
						{
							// If one trigger fails to localize, the failure is logged at info
							// level and the loop moves on. The rest of the schedule is still
							// returned.
							string loc = ScheduleManager.LocalizeTriggerDescription(trigger, true);

							// If there is no current Description attribute.
							if (trigger.Attributes["Description"] == null)
							{
								// The Description attribute is added even when localization
								// returns nothing, so every returned trigger has the attribute,
								// though it may be empty.
								trigger.Attributes.Append(trigXmlDoc.CreateAttribute("Description"));
							}

							// Only if a valid result (with span) is returned.
							if (!string.IsNullOrEmpty(loc))
							{
								trigger.Attributes["Description"].Value = loc;
							}
						}
						catch (Exception ex)
						{
							EventLog.ReportInfo(
								string.Format("Failed to localize description for trigger for advertisment Guid: {0} Exception details: {1}",
									Guid,
									ex.ToString()));
						}
					}

					// return the localized xml as a string.
					return ( trigXmlDoc.OuterXml );
				}
				else
					return ( m_clientScheduleXML );
			}
			// The stored value is always rebuilt as <Schedule IndependentExecution="..."> holding
			// the triggers. IndependentExecution is read from AllowIndependentExecution at the
			// moment of the set, so set that property first; OnFromXml and OnRestoreState do it in
			// that order.
			set 
			{ 
				string val = string.Empty;
				if(!string.IsNullOrEmpty(value))
					val = value.Trim();
				// An empty or whitespace value becomes an empty Schedule. The stored XML is then
				// never empty, and the result is a Schedule with no triggers.
				if( val.Length <= 0 )
					val = "<Schedule/>";
				StringBuilder s = new StringBuilder();
				StringBuilder descriptions = new StringBuilder();
                XmlDocument xml = new XmlDocument();
				XmlNodeList nodes = null;

				// Schedule Element
				s.AppendFormat( "<Schedule IndependentExecution=\"{0}\">" , ( ( m_bAllowIndependentExec ) ? "true" : "false" ) );

				// Load the value as a XML Document and process and pull out values for descriptions
				xml.LoadXml( val );
				// "//Trigger" matches triggers at any depth, so the whole clientSchedule element
				// from OnFromXml can be passed in directly. The wrapper element itself is dropped.
				nodes = xml.SelectNodes( "//Trigger" );
				foreach( XmlElement node in nodes )
				{
					// Descriptions are joined with "; ". For example, triggers described "Daily"
					// and "At logon" give "Daily; At logon". A trigger without a Description adds
					// an empty entry.
					if( descriptions.Length > 0 )
						descriptions.AppendFormat( "; {0}",	node.GetAttribute( "Description" ) );
					else
						descriptions.Append( node.GetAttribute( "Description" ) );
					s.Append( node.OuterXml );
				}

				s.Append( "</Schedule>" );
				m_clientScheduleXML = s.ToString();
				m_clientScheduleDescription = descriptions.ToString();
			}
		}

		/// <summary>
		/// Informs the agent whether or not this item should create status events.
		/// </summary>
		/// <seealso cref="Brareza.NS.StandardItems.SoftwareDelivery">Status event description values.</seealso>
		public bool StatusEventsEnabled
		{
			get { return m_bStatusEventsEnabled; }
			set { m_bStatusEventsEnabled = value; }
		}

		/// <summary>
		/// If the job fails in some way, inform the agent whether or not to retry the failed action.
		/// </summary>
		public bool AllowScheduleRetry
		{
			get { return m_bAllowScheduleRetry; }
			set { m_bAllowScheduleRetry = value; }
		}

		/// <summary>
		/// Returns the type of 3rd party software management
		/// that created this advertisement.  May be blank
		/// if created on NS.
		/// </summary>
		public string OriginatorType
		{
			get { return m_originatorType; }
			set { m_originatorType = value; }
		}

		/// <summary>
		/// If originator is SMS, this is the SMS site ID.
		/// </summary>
		public string SourceSite
		{
			get { return m_sourceSite; }
			set { m_sourceSite = value; }
		}

		/// <summary>
		/// Returns the ID corresponding to the OriginatorID field in SWD tables.
		/// </summary>
		public int OriginatorID
		{
			// The originator row is looked up by source site, this server's host name, the
			// DbCatalog setting and originator type. The lookup can insert a new SWDOriginator
			// row, so reading this property can write to the database.
			get
			{
				// Versions prior to 6.1 created unique DB names for each item.
				// Now, the table supports reuseable items by ignoring the DB name.
				return GetOriginatorID(
					SourceSite, Server.HostName, (string)Configuration.Core.Settings["DbCatalog"], m_originatorType );
			}
		}

		/// <summary>
		/// Determines the extent to which a client will download a program to cache before running it.
		/// </summary>
		public DownloadOption DownloadOption
		{
			get { return m_downloadOption; }
			set { m_downloadOption = value; }
		}

		/// <summary>
		/// Defines whether or not and how a transfer moves across a network.
		/// </summary>
		/// <seealso cref="Brareza.NS.StandardItems.SoftwareDelivery">Transfer descriptions.</seealso>
		public bool UseClientDownloadDefaults
		{
			get { return m_bUseClientDLDefaults; }
			set { m_bUseClientDLDefaults = value; }
		}

		/// <summary>
		/// Immediately starts execution after the download.
		/// </summary>
		public bool DownloadImmediately
		{
			get { return m_bDownloadImmediately; }
			set { m_bDownloadImmediately = value; }
		}

		/// <summary>
		/// The minimum allowable speed defined as kilobytes per second (Kbps).
		/// </summary>
		/// <seealso cref="MinimumExecutionSpeed"/>
		public int MinimumDownloadSpeed
		{
			get { return m_minDownloadSpeed; }
			set { m_minDownloadSpeed = value; }
		}

		/// <summary>
		/// The minimum allowable execution speed defined as kilobytes per second (Kbps).
		/// </summary>
		/// <seealso cref="Brareza.NS">Kbps definition.</seealso>
		/// <seealso cref="MinimumDownloadSpeed"/>
		public int MinimumExecutionSpeed
		{
			get { return m_minExecutionSpeed; }
			set { m_minExecutionSpeed = value; }
		}

		/// <summary>
		/// Previously the SWD engine supported multicast protocol, but now it does not provide any extensions 
		/// for multicast functionality. The agent/pack service sometimes use this feature to update files,
		/// so this property is used to disable this feature for agent 6.3 and means nothing for 6.5 and later agents.
		/// </summary>
		public MulticastOption MulticastDownload
		{
			get { return m_multicastDownload; }
			set { m_multicastDownload = value; }
		}

		/// <summary>
		/// Indicates whether the program must be manually activated by the user.
		/// </summary>
		public bool RequiresUserActivation
		{
			get { return m_bRequiresUserActivation; }
			set { m_bRequiresUserActivation = value; }
		}

		/// <summary>
		/// Whether the client will remove the source and program files after the advertisement executes successfully.
		/// </summary>
		public bool RemoveAfterRun
		{
			get { return m_bRemoveAfterRun; }
			set { m_bRemoveAfterRun = value; }
		}

		/// <summary>
		/// Indicates whether or not the user is notified when the advertisment arrives at the client.
		/// </summary>
		public bool NotifyWhenAvailable
		{
			get { return m_bNotifyWhenAvailable; }
			set { m_bNotifyWhenAvailable = value; }
		}

		/// <summary>
		/// If the program is scheduled to execute from the user, and the client has disallowed user instigated execution, the client will
		/// notify the user and allow the execution to be deferred for a number of days specified in <see cref="MaximumExecutionDeferral">MaximumDeferral.</see>
		/// </summary>
		public bool NotifyBeforeExecution
		{
			get { return m_bNotifyBeforeExecution; }
			set { m_bNotifyBeforeExecution = value; }
		}

		/// <summary>
		/// The number of days that the program may be deferred because of user notification (<see cref="NotifyBeforeExecution">NotifyBeforeExecution</see> must be true).
		/// </summary>
		public int MaximumExecutionDeferral
		{
			get { return m_maxExecutionDeferral; }
			set { m_maxExecutionDeferral = value; }
		}

		/// <summary>
		/// Displayed to the user for NS Web Console lists, and other tags.
		/// </summary>
		public string DisplayName
		{
			get { return m_displayName; }
			set { m_displayName = value; }
		}

		/// <summary>
		/// Displayed to the user for NS Web Console lists, and other tags.
		/// </summary>
		public string DisplayDescription
		{
			get { return m_displayDescription; }
			set { m_displayDescription = value; }
		}

		/// <summary>
		/// The collection reference hint value accessible by Brareza.NS.ItemManagement.ItemReferenceCollection.
		/// </summary>
		public static string CollectionReferenceHint
		{
			get { return "PolicyAppliesToCollection"; }
		}

		/// <summary>
		/// The software program reference hint value accessible by Brareza.NS.ItemManagement.ItemReferenceCollection.
		/// </summary>
		public static string ProgramReferenceHint
		{
			get { return "SWDAdvertisement uses SWDProgram"; }
		}

		/// <summary>
		/// The context the program should run.
		/// </summary>
		/// <seealso cref="Brareza.NS.StandardItems.SoftwareDelivery">Context descriptions.</seealso>
		public ExecutionContext ExecutionContext
		{
			get { return m_eExecutionContext;	}
			set { m_eExecutionContext = value;	}
		}

		/// <summary>
		/// The credential's domain; applicable to the SpecifiedAccount context only.
		/// </summary>
		public string UserDomain
		{
			get { return m_sUserDomain;	}
			set
			{
				if(!string.IsNullOrEmpty(value))
					m_sUserDomain = value.Trim();
				else
					m_sUserDomain = string.Empty;
			}
		}

		/// <summary>
		/// The credential's username; applicable to the SpecifiedAccount context only.
		/// </summary>
		public string UserName
		{
			get { return m_sUserName;	}
			set
			{
				if(!string.IsNullOrEmpty(value))
					m_sUserName = value.Trim();
				else
					m_sUserName = string.Empty;
			}
		}

		/// <summary>
		/// The credential's password; applicable to the SpecifiedAccount context only.
		/// </summary>
		public string UserPassword
		{
			get { return m_sUserPassword; }
			set { m_sUserPassword = value;	}
		}

		/// <summary>
		/// Determines the day and time range that the program should execute.
		/// </summary>
		/// <remarks>
		/// <para>Clear the start window by setting StartWindow to StartWindow.Normal.</para>
		/// </remarks>
		public StartWindow StartWindow
		{
			get { return m_eStartWindow; }
			set { m_eStartWindow = value; }
		}

		/// <summary>
		/// Determines what the client will do when program execution completes on the client.
		/// </summary>
		public ActionAfterRun ActionAfterRun
		{
			get { return m_eActionAfterRun;	}
			set { m_eActionAfterRun = value; }
		}

		/// <summary>
		/// Terminates the job after a client-specified number of minutes.
		/// </summary>
		/// <seealso cref="Brareza.NS.Configuration">Client configuration data.</seealso>
		public int TerminateAfter
		{
			get { return m_terminateAfter; }
			set { m_terminateAfter = value; }
		}

		/// <summary>
		/// Specifies the user logon status required for program execution.
		/// </summary>
		public RunRestriction RunRestriction
		{
			get { return m_eRunRestriction; }
			set { m_eRunRestriction = value; }
		}

		/// <summary>
		/// When the program should or should not execute during or between user sessions.
		/// </summary>
		/// <seealso cref="Brareza.NS.StandardItems.SoftwareDelivery">Restarts.</seealso>
		public bool RunOnceForEachLoggedOnUser
		{
			get { return m_bRunOnceForEachLoggedOnUser; }
			set { m_bRunOnceForEachLoggedOnUser = value; }
		}

		/// <summary>
		/// Determines whether to force the user to log off in order periodicity for the client to complete the job restart if necessary.
		/// </summary>
		/// <seealso cref="AdvertisementFlags">Useful flags for this advertisement.</seealso>
		public bool ForceLogoffRestart
		{
			get { return m_bForceLogoffRestart; }
			set { m_bForceLogoffRestart = value; }
		}

		/// <summary>
		/// The number of minutes after the user logs on and periodically when the job should restart.
		/// </summary>
		public int MaximumLogoffRestartDeferal
		{
			get { return m_maxLogoffRestartDeferal; }
			set { m_maxLogoffRestartDeferal = value; }
		}
		
		
		/// <summary>
		/// The notification message to display to the user when NotifyBeforeExecution is enabled. Used to notify the user
		/// that a reboot is required when the program is run without full user interaction (e.g. when this program uses
		/// silent installer flags). Setting this field has no effect unless NotifyBeforeExecution is enabled.
		/// Limit 255 characters.
		/// </summary>
		public string NotifyBeforeExecutionMessage
		{
			get { return m_sNotifyBeforeExecutionMessage; }
			set {m_sNotifyBeforeExecutionMessage = value;}
		}

		/// <summary>
		/// The expanded folder on the client where the package source files will be extracted.
		/// </summary>
		public string PackageDestinationOnClient
		{
			get { return m_sPackageDestinationOnClient; }
			set { m_sPackageDestinationOnClient = value;}
		}

        /// <summary>
        /// Gets/sets DeleteAfterInterval attribute for package download options.
        /// </summary>
        public int DeleteAfterInterval
        {
            get { return m_iDeleteAfterInterval; }
            set { m_iDeleteAfterInterval = value; }
        }

		#endregion

		#region -- Methods -----------

		/// <summary>
		/// Called when xml describing a client configuration section corresponding to this item is to be built.
		/// </summary>
		/// <param name="workstationGuid">Guid of the workstation for which client configuration xml is being generated.</param>
		/// <param name="requestDocumentElement">Raw xml node containing the configuration request received from the client and
		///  containing the xml document for which client configuration is being generated. It also contains settings retrieved
		///   for the following new settings introduced for configuration according to the client agent version:
		///   <c>newSettingsRetrieved="1"</c>
		///  </param>
		/// <param name="xmlBuilder">The xml string into which the routine should insert the component's configuration data.</param>
		/// <exception cref="System.Exception">Could not create one or more nodes.</exception>
		/// <remarks>
		/// <para>It is the implementor's responsibility to ensure that xmlBuilder is a valid xml among other things.</para>
		/// <para>See agentClientConfig.xsd from Brareza CE installation for the complete config xml schema description.</para>
		/// </remarks>
		public override void OnBuildClientConfigXml2( Guid workstationGuid, XmlNode requestDocumentElement, XmlTextWriter xmlBuilder )
		{
			// The request context is disposed after the build, so BuildClientConfigXml must not
			// keep it.
			using( var ctx = ClientConfigRequestContext.GetContext( workstationGuid, requestDocumentElement ) )
			{
				BuildClientConfigXml( ctx, requestDocumentElement, xmlBuilder );
			}
		}

		/// <summary>
		/// Actuall configuration building
		/// </summary>
		/// <param name="request">request info</param>
		/// <param name="requestDocumentElement"></param>
		/// <param name="xmlBuilder">xml to build</param>
		protected virtual void BuildClientConfigXml( IClientConfigRequest request, XmlNode requestDocumentElement, XmlWriter xmlBuilder )
		{
			// If this method returns early or throws, it writes nothing at all. A ClientPolicy
			// element is written only after all database reads and the codebase check have passed.
			SqlCommand cmd = null;
			StringBuilder sqlCmd = null;
			DataTable dtSupPlatforms = new DataTable();
			dtSupPlatforms.Locale = CultureInfo.InvariantCulture;
			PackageItem label = null;
			ProgramItem program = null;
			string originatorType = "";
			string smsPackageId = "";
			string smsAdvertisementId = "";
			string pkgInternalVersion = "";
			string pkgSize = "";
			StringBuilder sbErrors = null;

			if(EventLog.IsVerbose)
				EventLog.ReportVerbose( "Started building xml SMFAdvertisementItem | OnBuildClientConfigXml2()" );

			try
			{
				// The null check sits inside the try, so it reaches the caller wrapped as
				// errClientConfig like every other failure.
				if (null == xmlBuilder) //Should never be null
				{
					throw new BrireRenNullReferenceException();
				}

				using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
				{
					EventLog.ReportVerbose("Check for PackageGuid: " + PackageGuid, "SMFAdvertisementItem | OnBuildClientConfigXml2()");
					// A missing package guid is filled in from the program. This changes the
					// item's PackageGuid itself, not just a local copy.
					if (PackageGuid == Guid.Empty && ProgramGuid != Guid.Empty)
					{
						PackageGuid = SWDSupport.DeterminePackageGuid( ProgramGuid );
					}

					// Get the data
					if ( PackageGuid != Guid.Empty )
					{
						cmd = (SqlCommand)ctx.CreateCommand();

						sqlCmd = new StringBuilder();
						sqlCmd.Append ( " SELECT SWDPackage.PackageId, SMSPkgsMap.SMSID as SMSPkgId, " );
						sqlCmd.Append ( " SWDPackage.[Package Version] as PkgVersion, SWDPackage.[Package Size] as PkgSize" );
						sqlCmd.Append ( " FROM SWDPackage LEFT OUTER JOIN SMSObjectMap SMSPkgsMap " );
						sqlCmd.Append ( " ON SWDPackage.PackageId = SMSPkgsMap.Guid " );
						// Only the row marked _Latest = 1 is read. If there is no such row, client
						// config building fails for this advertisement.
						sqlCmd.Append ( " WHERE SWDPackage._Latest = 1 AND SWDPackage.PackageId = @PackageGuid" );
						cmd.Parameters.AddWithValue ( "@PackageGuid", PackageGuid.ToString() );
						cmd.CommandText = sqlCmd.ToString();
						cmd.CommandType = CommandType.Text;

						using( SqlDataReader drAdInfo = cmd.ExecuteReader() )
						{
							if ( !drAdInfo.Read() )
							{
								string msg = string.Format ( "Did not get a Software Delivery Package row (guid:{0}) for Software Delivery Advertisement \"{1}\", Guid = {2} from the SWD tables."
									, PackageGuid.ToString ( "B" ), Name, Guid.ToString ( "B" ) );
								if ( EventLog.IsVerbose )
									EventLog.ReportVerbose( msg, "SMFAdvertisementItem | OnBuildClientConfigXml2()");
								throw new BrireRenException ( msg );
							}

							// The package version must come back as an int; NULL or any other type
							// stops the build. Its decimal text goes into the InternalVersion
							// attribute.
							if (drAdInfo["PkgVersion"] is Int32)
							{
								// If the version is 0, then the backend has not yet been updated to retrieve the internal version.
								pkgInternalVersion = Convert.ToString((int) (drAdInfo["PkgVersion"]));
							}
							else
							{
								throw new BrireRenException("Unable to locate the internal package version for this advertisement");
							}

							// Size is written with no decimals, for example 2048.6 becomes "2049".
							// NULL gives "0".
							if ( drAdInfo["PkgSize"] is Decimal )
							{
								Decimal pkgSizeVal = (Decimal) ( drAdInfo["PkgSize"] );
								pkgSize = pkgSizeVal.ToString( "F0" );
							}
							else
							{
								pkgSize = "0";
							}

							// The SMS package id stays empty when there is no SMSObjectMap row,
							// because of the LEFT OUTER JOIN.
							if ( drAdInfo["SMSPkgId"] is string )
							{
								smsPackageId = (string) ( drAdInfo["SMSPkgId"] );
							}
						}
						

					} // if (PackageGuid != System.Guid.Empty) 

					if(EventLog.IsVerbose)
						EventLog.ReportVerbose("Get Advertisement related properties: " + this, "SMSAdvertisementItem | OnBuildClientConfigXml2()");

					// This command is used again for the platform query below. That query clears
					// its parameters first, so the @AdvertisementId parameter does not carry over.
					cmd = (SqlCommand)ctx.CreateCommand();

					sqlCmd = new StringBuilder();
					sqlCmd.Append ( " SELECT SWDOriginator.[Type] as OriginatorType, SMSAdsMap.SMSID as SMSAdvId" );
					sqlCmd.Append ( " FROM SWDAdvertisement INNER JOIN SWDOriginator ON " );
					sqlCmd.Append ( " SWDAdvertisement._OriginatorId = dbo.SWDOriginator.OriginatorId LEFT OUTER JOIN " );
					sqlCmd.Append ( " SMSObjectMap SMSAdsMap ON SWDAdvertisement.AdvertisementId = SMSAdsMap.Guid" );
					sqlCmd.Append ( " WHERE SWDAdvertisement._Latest = 1 AND SWDAdvertisement.AdvertisementId = @AdvertisementId" );
					cmd.Parameters.AddWithValue ( "@AdvertisementId", this.Guid.ToString ( ) );
					cmd.CommandText = sqlCmd.ToString();
					cmd.CommandType = CommandType.Text;

					using (SqlDataReader drAdInfo = cmd.ExecuteReader())
					{
						if ( !drAdInfo.Read () )
						{
							string msg = "Did not get a row for Software Delivery Advertisement from the SWD tables: " + this;
							if (EventLog.IsVerbose)
								EventLog.ReportVerbose(msg, "SMFAdvertisementItem | OnBuildClientConfigXml2()");
							throw new BrireRenException(msg);
						}

						// The originator type is required. It controls the SMS element and whether
						// codebases must carry a source certificate.
						if ( drAdInfo["OriginatorType"] is string )
						{
							originatorType = (string)drAdInfo["OriginatorType"];
						}
						else
						{
							throw new BrireRenException("Unable to locate the originator type for this advertisement");
						}
						if ( drAdInfo["SMSAdvId"] is string )
						{
							smsAdvertisementId = ( string ) ( drAdInfo["SMSAdvId"] );
						}
					}

					EventLog.ReportVerbose("Load Package Item: " + PackageGuid, "SMFAdvertisementItem | OnBuildClientConfigXml2()");

					// The field is read here, not the property, but the package guid was already
					// derived above. An advertisement without a package gets an empty PackageItem
					// marked NoSource, which the client sees as NoSourceFiles="true".
					if(m_packageGuid != System.Guid.Empty)
					{
						label = Item.GetItem(m_packageGuid) as PackageItem;

						if(null == label)
						{
							throw new BrireRenException(string.Format(ResMgr.GetString("errPackageNotFound"), ProgramGuid));
						}
					}
					else
					{
						label = new PackageItem();
						label.SourceType = SourceType.NoSource;
					}

					EventLog.ReportVerbose("Load Program Item" + ProgramGuid, "SMFAdvertisementItem | OnBuildClientConfigXml2()");

					// A SoftwareCommandLine reference is followed to the ProgramItem it points at,
					// so the rest of the method always works with a ProgramItem.
					Item item = Item.GetItem(ProgramGuid) as Item;

					if (null == item)
						throw new BrireRenException(string.Format(ResMgr.GetString("errProgramNotFound"), ProgramGuid));

					// Automatically migrate command lines.
					if(item is SoftwareCommandLine)
						program = Item.GetItem(((SoftwareCommandLine)item).ProgramGuid) as ProgramItem;
					else
						program = (ProgramItem)item;

					// Get the platforms that support this program...
					sqlCmd = new StringBuilder();
					sqlCmd.Append("SELECT SWDSupportedPlatforms.OSName, SWDSupportedPlatforms.OSMinVersion, ");
					sqlCmd.Append("SWDSupportedPlatforms.OSMaxVersion, SWDSupportedPlatforms.DisplayText ");
					sqlCmd.Append("FROM SWDProgramPlatforms, SWDSupportedPlatforms ");
					sqlCmd.Append("WHERE SWDProgramPlatforms.PlatformId = SWDSupportedPlatforms.PlatformId ");
					// The program id is sent as lower-case braced text and compared with
					// Lower(ProgramId), so the match works whatever case the column uses.
					sqlCmd.Append("AND Lower( SWDProgramPlatforms.ProgramId ) = @ProgramId ");

					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@ProgramId", program.Guid.ToString("B").ToLower() );

					cmd.CommandText = sqlCmd.ToString();
					cmd.CommandType = CommandType.Text;

					// The platforms are read into dtSupPlatforms now, while the database context
					// is open. Rows are written later as name, minVersion, maxVersion, display, in
					// the column order of this SELECT.
					SqlDataAdapter adapSupPlatforms = new SqlDataAdapter(cmd);
					adapSupPlatforms.Fill(dtSupPlatforms);
				}

				if ( PackageGuid != Guid.Empty )
				{
					int configVersion = 0;

					// Check if the client is of 80sp1 version
					if( requestDocumentElement == null )
					{
						throw new BrireRenException("The requested document element is null");
					}
					XmlNode versionNode = requestDocumentElement.Attributes.GetNamedItem("configVersion");
					// A missing or non-numeric configVersion counts as 0, so the request is
					// handled as an older client and gets codebases.
					if ( ( null != versionNode ) && StringUtils.IsNumeric( versionNode.InnerText ) )
					{
						configVersion = int.Parse( versionNode.InnerText );
					}

					// Only clients with configVersion below 2 get codebases in the policy. Clients
					// at 2 or above get none here.
					if( configVersion < 2 )
					{
						// Build codebases string from bottom up to get the correct XML element nesting order
						XmlDocument codebases = null;
						XmlNodeList codebaseElements = null;
						sbErrors = new StringBuilder();
						// Despite its name, sbErrors collects the Codebase XML that is allowed
						// through. It is written raw into Implementation later.
						bool			mustUseSecurityCertificate = (int) Configuration.Core.Settings[ "PkgDownloadFromNS" ] == 0 ? false : true;
						// Policies from NSInternal always require certificated sources, whatever
						// PkgDownloadFromNS is set to.
						if(	string.Compare( originatorType, "NSInternal", true ) == 0 )
						{
							mustUseSecurityCertificate = true;
						}
						Uri			siteUrl = new Uri( Server.BaseUrl );

						codebases = new XmlDocument();
						codebases.LoadXml( GetPackageCodebases( label.Guid ) );
						codebaseElements = (XmlNodeList) codebases.SelectNodes( "//Codebase" );
						foreach( XmlElement codebase in codebaseElements )
						{
							// Relative or malformed href values throw UriFormatException here, and
							// the exception ends the whole build.
							Uri			codebaseURL = new Uri( codebase.GetAttribute( "href" ) );
							bool		addThisSource = true;

							// When certificates are not required, codebases on this server, by
							// host name or machine name, are dropped. So are codebases with an
							// empty source, which GetPackageCodebases writes when a row has no
							// source guid.
							if(		!mustUseSecurityCertificate
								&&	(	string.Compare( codebaseURL.Host, Server.HostName, true ) == 0
									||	string.Compare( codebaseURL.Host, Environment.MachineName, true ) == 0 )
								)
							{
								addThisSource = false;
							}

							/*
							 If we define an override to NOT download via NS, then we add everything. Otherwise we discriminate
							 between Security Certificated and non-certificated sources.
							*/
							if( !mustUseSecurityCertificate )
							{
								if( codebase.Attributes["source"].Value.Length == 0 )
								{
									addThisSource = false;
								}
							}

							if ( addThisSource )
							{
								sbErrors.Append ( codebase.OuterXml );
							}
						} // foreach ... codebases

						// If no codebase is left, the method returns and writes no ClientPolicy.
						// The client then gets an empty configuration for this task, and a warning
						// is logged.
						if( sbErrors.Length <= 0 )
						{
							EventLog.ReportWarning(string.Format("No codebases were found for the task {0} (Guid: {1}). An empty policy configuration will be generated", Name, Guid.ToString()));
							return;
						}
					} // if (configVersion < 2)
				} // if (PackageGuid != System.Guid.Empty)

				// Build XmlNode xmlwriter
				xmlBuilder.WriteStartElement("ClientPolicy");
				xmlBuilder.WriteAttributeString("agentClsid", "Brareza.SWD");

				//
				// COMMENTS: Build Package-related policy config nodes
				//
				if(EventLog.IsVerbose)
					EventLog.ReportVerbose("Building package related policy config nodes", "SMFAdvertisementItem | OnBuildClientConfigXml2()");
				xmlBuilder.WriteStartElement("SoftPkgs");

				xmlBuilder.WriteStartElement("SoftPkg");
				xmlBuilder.WriteAttributeString("Name", label.Name);
				xmlBuilder.WriteAttributeString("displayName", label.DisplayName);
				xmlBuilder.WriteAttributeString("Id", label.Guid.ToString("B").ToUpper());
				xmlBuilder.WriteAttributeString("Version", label.Version);
				xmlBuilder.WriteAttributeString("InternalVersion", pkgInternalVersion);
				xmlBuilder.WriteAttributeString("Originator", originatorType);
				xmlBuilder.WriteAttributeString("Destination", PackageDestinationOnClient);
				xmlBuilder.WriteAttributeString("CleanupAfter", DeleteAfterInterval.ToString());

				// Priority checks:
				string priority = "Low";
				// Values not listed map to "Low". Expedite is sent to the client as "Very High".
				switch(Priority)
				{
					case ((short)PriorityFlags.Low):		priority = "Low";						break;
					case ((short)PriorityFlags.Normal):		priority = "Normal";					break;
					case ((short)PriorityFlags.High):		priority = "High";						break;
					case ((short)PriorityFlags.Expedite):	priority = "Very High";					break;
				}
				xmlBuilder.WriteAttributeString("Priority", priority);

				// Status Events checks:
				xmlBuilder.WriteAttributeString("StatusEventsEnabled", ( label.StatusEventsEnabled ) ? "true" : "false");

				xmlBuilder.WriteStartElement("PackageDescription");
				// DisplayDescription and Description must not be null here, because .Length is
				// read and a null value throws.
				xmlBuilder.WriteCData((label.DisplayDescription.Length > 0) ? label.DisplayDescription : label.Description );
				xmlBuilder.WriteEndElement();

				// If we are able to get the SMS ID, then we use it instead of the Guid so that SMS works on a client.
				// Otherwise just use the guid.
				if(string.Compare(originatorType, "sms", true) == 0)
				{
					// need to remove "(SMS)" from name at the end
					int iIndex;
					xmlBuilder.WriteStartElement("SMS");
					xmlBuilder.WriteAttributeString("PackageId", smsPackageId);
					iIndex = label.Name.IndexOf("(SMS)", StringComparison.Ordinal);
					// Substring(0, iIndex-1) also drops the character just before "(SMS)". For
					// example, "Office (SMS)" becomes "Office".
					xmlBuilder.WriteAttributeString("PackageName", ( iIndex >= 0 ) ? label.Name.Substring(0,iIndex-1) : label.Name );
					xmlBuilder.WriteAttributeString("ProgramId", program.Guid.ToString("B"));
					iIndex = program.Name.IndexOf("(SMS)", StringComparison.Ordinal);
					xmlBuilder.WriteAttributeString("ProgramName", ( iIndex >= 0 ) ? program.Name.Substring(0,iIndex-1) : program.Name);
					xmlBuilder.WriteAttributeString("AdvertisementId", smsAdvertisementId);
					iIndex = Name.IndexOf("(SMS)", StringComparison.Ordinal);
					xmlBuilder.WriteAttributeString("AdvertisementName", ( iIndex >= 0 ) ? Name.Substring(0,iIndex-1) : Name);
					xmlBuilder.WriteEndElement();
				}

				// Job ID
				xmlBuilder.WriteStartElement("JobID");
				xmlBuilder.WriteAttributeString("StatusEventsEnabled", ( StatusEventsEnabled ) ? "true" : "false" ); 
				xmlBuilder.WriteString( Guid.ToString("B").ToUpper() );
				xmlBuilder.WriteEndElement();

				// Title and Abstract - default to item name and description; Use 
				xmlBuilder.WriteElementString("Title", (DisplayName.Length > 0) ? DisplayName : Name );

				xmlBuilder.WriteStartElement("Abstract");
				xmlBuilder.WriteCData((DisplayDescription.Length > 0) ? DisplayDescription : Description );
				xmlBuilder.WriteEndElement();			

			

				// ValidPeriod (after/before - dates and time are always stored as local times) are stored either with UTC or GMT normalized dates.
				DateTime executionPeriodStart =  ValidPeriodStart;
				DateTime executionPeriodEnd	 =  ValidPeriodEnd;
				xmlBuilder.WriteStartElement("ValidPeriod");
				// Without the After flag, the start sent to the client is 1 Jan 2000, so the
				// policy is available at once.
				if ((ValidPeriodFlags & ValidPeriodFlags.After) != ValidPeriodFlags.After)
				{
					executionPeriodStart = DateTime.Parse("1 Jan 2000");
				}

				// ToUniversalTime treats Unspecified dates, such as those from DateTime.Parse or
				// the constructor, as local server time.
				if (ValidDatesAreUTC)
				{
					executionPeriodStart = executionPeriodStart.ToUniversalTime();
					executionPeriodEnd = executionPeriodEnd.ToUniversalTime();
				}
                    
				// Escaping keeps ':' literal, so the time separator of the current culture cannot
				// change the text. For example, 2021-03-04 05:06:07 is written as "2021-03-04
				// 05:06:07".
				xmlBuilder.WriteAttributeString("after", executionPeriodStart.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
				xmlBuilder.WriteAttributeString("afterGMT", ValidDatesAreUTC ? "true" : "false");
				if ((ValidPeriodFlags & ValidPeriodFlags.Before) == ValidPeriodFlags.Before)
				{
					xmlBuilder.WriteAttributeString("before", executionPeriodEnd.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
					xmlBuilder.WriteAttributeString("beforeGMT", ValidDatesAreUTC ? "true" : "false");
				}
				xmlBuilder.WriteEndElement();

				// ExecutionEnvironment
				SecureXmlTextWriter.WriteStartElementSecure(xmlBuilder, "ExecutionEnvironment", SecureXmlTextWriter.SecureActionFlags.AutoEncrypt);
				xmlBuilder.WriteAttributeString("ExecutionContext", ProgramEnumUtils.GetExecutionContextString(ExecutionContext));
				// Logon credentials are sent only for the user context. For other contexts these
				// attributes are left out entirely.
				if(ExecutionContext == ExecutionContext.SpecifiedAccount)
				{
					SecureXmlTextWriter.WriteAttributeStringSecure(xmlBuilder, "LogonName", UserName, true);
					SecureXmlTextWriter.WriteAttributeStringSecure(xmlBuilder, "LogonDomain", UserDomain, true);
					// The stored password is converted to the format the requesting agent version
					// can read before it is written.
					SecureXmlTextWriter.WriteAttributeStringSecure(xmlBuilder, "LogonPassword", EnsureAgentCrypto(request, UserPassword), true);
				}
				xmlBuilder.WriteAttributeString("Interactive", ( program.IsInteractive ) ? "true" : "false");
				xmlBuilder.WriteAttributeString("AllowUserExecution", AllowIndependentExecution ? "true" : "false");
				xmlBuilder.WriteAttributeString("CanRunWhen", ProgramEnumUtils.GetRunRestrictionString(RunRestriction));
				xmlBuilder.WriteAttributeString("StartWindow", ProgramEnumUtils.GetStartWindowString(StartWindow));
				xmlBuilder.WriteAttributeString("ScheduleRetry", AllowScheduleRetry ? "true" : "false");

				xmlBuilder.WriteAttributeString("MinConnectionSpeed", program.MinimumConnectionSpeed.ToString());

				xmlBuilder.WriteAttributeString("RemoveAfterRun", RemoveAfterRun ? "true" : "false");
				xmlBuilder.WriteAttributeString("UserOptional", RequiresUserActivation ? "true" : "false");
				xmlBuilder.WriteAttributeString("NotifyUserArrival", NotifyWhenAvailable ? "true" : "false");
				xmlBuilder.WriteAttributeString("SuccessCodes", program.SuccessCodes);
				xmlBuilder.WriteAttributeString("FailureCodes", program.FailureCodes);
				SecureXmlTextWriter.WriteEndElementSecure(xmlBuilder);

				// Download - tells the dl engine how to act 
				xmlBuilder.WriteStartElement("Download");
				xmlBuilder.WriteAttributeString("useClientDefaults", UseClientDownloadDefaults ? "true" : "false");
				xmlBuilder.WriteAttributeString("Immediate", DownloadImmediately ? "true" : "false");
				xmlBuilder.WriteAttributeString("MinDownloadSpeed", MinimumDownloadSpeed.ToString());
				xmlBuilder.WriteAttributeString("MinExecutionSpeed", MinimumExecutionSpeed.ToString());
				xmlBuilder.WriteAttributeString("multicast", string.Format("{0}", MulticastDownload));

				// Any DownloadOption other than Always or Never is sent as "Conditional".
				if(DownloadOption == DownloadOption.Always)
					xmlBuilder.WriteAttributeString("Mode", "Always");
				else if(DownloadOption == DownloadOption.Never)
					xmlBuilder.WriteAttributeString("Mode", "Never");
				else
					xmlBuilder.WriteAttributeString("Mode", "Conditional");

				xmlBuilder.WriteEndElement(); // Download element

				// Policy Implementation
				xmlBuilder.WriteStartElement("Implementation");

				// The size comes from the SWDPackage row, not from label, so that it stays
				// consistent across a hierarchy.
				xmlBuilder.WriteAttributeString("PackageSize", pkgSize); // make sure is on client; change from label.Size for hierarchy
				xmlBuilder.WriteAttributeString("EstimatedSize", program.Size.ToString());
				xmlBuilder.WriteAttributeString("EstimatedDuration", program.Duration.ToString());
				// A negative TerminateAfter leaves KillAfter out, so the client applies no kill
				// limit from this policy.
				if(TerminateAfter >= 0)
					xmlBuilder.WriteAttributeString("KillAfter", TerminateAfter.ToString());
				xmlBuilder.WriteAttributeString("WorkingDirectory", program.WorkingDirectory);
				xmlBuilder.WriteAttributeString("Language", label.Language);
				xmlBuilder.WriteAttributeString("NoSourceFiles", ( label.SourceType == SourceType.NoSource ) ? "true" : "false");

				xmlBuilder.WriteAttributeString("NotifyBeforeExecution", NotifyBeforeExecution ? "true" : "false");
				xmlBuilder.WriteAttributeString("notifyBeforeRunMaxDefer", MaximumExecutionDeferral.ToString());
				xmlBuilder.WriteAttributeString("RunOnceForEachLoggedOnUser", RunOnceForEachLoggedOnUser ? "true" : "false");
		
				xmlBuilder.WriteStartElement("CommandLine");
				xmlBuilder.WriteCData(program.CommandLine);
				xmlBuilder.WriteEndElement();

				// codebases
				if (sbErrors != null && sbErrors.Length > 0)
				{		
					// The codebase XML is written without escaping. It was produced by
					// XmlTextWriter in GetPackageCodebases, so it is already well formed.
					xmlBuilder.WriteRaw(sbErrors.ToString());
				}

				xmlBuilder.WriteStartElement("AfterExecution");
				xmlBuilder.WriteAttributeString("action", ProgramEnumUtils.GetActionAfterRunString(ActionAfterRun));
				xmlBuilder.WriteAttributeString("force", ForceLogoffRestart ? "true" : "false");
				xmlBuilder.WriteAttributeString("maxtime", MaximumLogoffRestartDeferal.ToString());
				xmlBuilder.WriteEndElement();

				// Create platform support from the builder.
				xmlBuilder.WriteStartElement("Platforms");
				xmlBuilder.WriteAttributeString ( "allowAnyPlatform", program.AllowAnyPlatform ? "true" : "false" );
				foreach(DataRow platDataRow in dtSupPlatforms.Rows)
				{
					xmlBuilder.WriteStartElement("Platform");
					xmlBuilder.WriteAttributeString("name", platDataRow[0].ToString());
					xmlBuilder.WriteAttributeString("minVersion", platDataRow[1].ToString());
					xmlBuilder.WriteAttributeString("maxVersion", platDataRow[2].ToString());
					xmlBuilder.WriteAttributeString("display", platDataRow[3].ToString());
					xmlBuilder.WriteEndElement(); // Platform element
				}
				xmlBuilder.WriteEndElement(); // Platforms


				xmlBuilder.WriteEndElement(); // Implementation
				xmlBuilder.WriteEndElement(); // SoftPkg
				// The localized schedule is written raw inside SoftPkgs, after the SoftPkg element
				// and not inside it.
				xmlBuilder.WriteRaw(ClientScheduleXml);
				xmlBuilder.WriteEndElement(); // SoftPkgs

				xmlBuilder.WriteEndElement(); // ClientPolicy
			} //try
			catch(Exception e)
			{
				// Every failure, including the early checks, is wrapped in errClientConfig with
				// the advertisement guid. The original exception is kept as the inner exception.
				throw new BrireRenException(
					string.Format(ResMgr.GetString("errClientConfig"),
					Guid.ToString("B"),
					e.Message ),
					e );
			}
		} //protected override void OnBuildClientConfigXml2(XmlTextWriter xmlBuilder)

		private string EnsureAgentCrypto(IClientConfigRequest request, string data)
		{
			if (Version.TryParse(request.AgentVersion, out var agentVersion))
			{
				if (agentVersion < AgentParkCity)
				{
					try
					{
						// The data is first decrypted with the strong agent scheme. If it is not
						// in that form, a CryptographicException is raised here.
						return BasicCrypto.LegacyEncrypt(Helpers.StrongAgentDecrypt(data), LEGACY_KEY);
					}
					catch(System.Security.Cryptography.CryptographicException)
					{
						// On a cryptographic failure only an error is logged, and the unconverted
						// value is returned and sent.
						EventLog.ReportError($"SMFAdvertisementItem '{Guid}' contains sensitive data!");
					}
				}
			}
			else
			{
				if(EventLog.IsVerbose)
					EventLog.ReportVerbose("Unable to detect version of agent. So assume it is 8.0 or newer");
			}
			return data;
		}

		/// <summary>
		/// Boundary used by EnsureAgentCrypto: agents with a lower parsed version get the legacy
		/// password format.
		/// </summary>
		public static readonly Version AgentParkCity = new Version(8, 0, 0, 0);

		/// <summary>
		/// Called when this item is to be imported.  Gives the implemented
		/// item the opportunity to preProcess the raw data for the item before
		/// it is parsed.
		/// </summary>
		/// <param name="itemNode">
		/// <para>The complete xml node corresponding to the contents of a NS data record.</para>
		/// <para>The actual structure of the node is as follows:</para>
		/// <blockquote><c>
		/// <para>&lt;<i>itemCollectionClass</i>&gt;</para>
		/// <para>	&lt;<i>itemclassname</i> guid="<i>guid</i>" type="<i>typename</i>"&gt;</para>
		/// <para>		&nbsp;&nbsp;&lt;name&gt;<i>itemname</i>&lt;/name&gt;</para>
		/// <para>		&nbsp;&nbsp;&lt;description&gt;<i>itemdescription</i>&lt;/description&gt;</para>
		/// <para>		&nbsp;&nbsp;&lt;references type="<i>type</i>"&gt;</para>
		/// <para>		&nbsp;&nbsp;	&nbsp;&nbsp;&lt;reference guid="<i>guid</i>" hint="<i>hint</i>" type="<i>type</i>"/&gt;</para>
		/// <para>		&nbsp;&nbsp;&lt;/references&gt;</para>
		/// <para>		&nbsp;&nbsp;<i>itemcontent (implementation-dependent)</i></para>
		/// <para>	&lt;<i>itemclassname</i>&gt;</para>
		/// <para>&lt;<i>itemCollectionClass</i>&gt;</para>
		/// </c></blockquote>
		/// <para>where the SerializationContext is used to determine the serialization scope in which the node is being imported. This will
		/// be one of:</para>
		/// <para><c><see cref="Brareza.NS.Serialization.SerializationScope.InstallOrUpgrade">SerializationScope.InstallOrUpgrade</see></c> - used during  installation or
		/// upgrade procedures.</para>
		/// <para><c><see cref="Brareza.NS.Serialization.SerializationScope.ImportExport">SerializationScope.ImportExport</see></c> - used during NS import and export.</para>
		/// <para><c><see cref="Brareza.NS.Serialization.SerializationScope.Hierarchy">SerializationScope.Hierarchy</see></c> - used during the Hierarchy process.</para>
		/// </param>
		protected override void OnPreImport(XmlNode itemNode)
		{
			// Only hierarchy imports are handled here. Other scopes leave the saved state
			// untouched.
			base.OnPreImport(itemNode);

			// Saving the ClientScheduleXml into the Serialization context if coming from the Hierarchy context so we can bypass disabling the task in OnImport.
			if(SerializationContext.IsScope(SerializationScope.Hierarchy) && itemNode != null)
			{
				// Check if the item already exists.
				Guid guidOfItem = XmlUtils.GetXmlNodeGuid(itemNode, "//item/@guid");
				// Only existing items can keep their current schedule; a new item takes the
				// schedule from the incoming XML.
				bool bItemExists = Item.ItemExists(guidOfItem);

				// Miscellaneous booleans.
				bool bSaveClientScheduleXmlInSerializationContext = false;

				// Item exists so let's see if the clientscheduleXml is updateable. Only save the clientscheduleXml if it
				// is updatable, otherwise bypass.. we do not want to disable the task if we can't import the schedule.
				if(bItemExists)
				{
					// Get the hierarchy-editable-property nodes from the itemNode.
					XmlNodeList hierNodes = itemNode.SelectNodes("hierarchyEditableProperties/hierarchyEditableProperty");

					// Check if we have a clientScheduleXml property.
					bool bHasClientScheduleXml = false;
					// The schedule is saved only when ClientScheduleXml is hierarchy editable on
					// this class and also listed in the incoming node's
					// hierarchyEditableProperties.
					if(ItemHelper.IsHierarchyEditableProperty(this, "ClientScheduleXml"))
					{
						foreach(XmlNode node in hierNodes)
						{
							// The name comparison is ordinal and case-sensitive.
							if(string.Compare(node.InnerText, "ClientScheduleXml") == 0)
							{
								// Yep, it has the property.
								bHasClientScheduleXml = true;
								break;
							}
						}

						// Now check if we are able to look at that property.
						if(bHasClientScheduleXml)
						{
							// Save the ClientScheduleXml into the Serialization context for loading again within OnImport for processing.
							SerializationContext.SaveState("ClientScheduleXml", this.ClientScheduleXml);
							bSaveClientScheduleXmlInSerializationContext = true;
						}
					}
				}

				if(!bSaveClientScheduleXmlInSerializationContext)
				{
					// Null is stored on purpose, so OnFromXml cannot pick up a schedule left over
					// from an earlier item in the same context.
					SerializationContext.SaveState("ClientScheduleXml", null);
				}
			}
		} //protected override void OnPreImport( XmlNode itemNode )

		/// <summary>
		/// Called when this item is imported.  Gives the implemented
		/// item the opportunity to postProcess the raw data of the item after
		/// it is parsed.
		/// </summary>
		/// <param name="itemNode">
		/// <para>The complete xml node corresponding to the contents of a NS data record.</para>
		/// <para>The actual structure of the node is as follows:</para>
		/// <blockquote><c>
		/// <para>&lt;<i>itemCollectionClass</i>&gt;</para>
		/// <para>	&lt;<i>itemclassname</i> guid="<i>guid</i>" type="<i>typename</i>"&gt;</para>
		/// <para>		&nbsp;&nbsp;&lt;name&gt;<i>itemname</i>&lt;/name&gt;</para>
		/// <para>		&nbsp;&nbsp;&lt;description&gt;<i>itemdescription</i>&lt;/description&gt;</para>
		/// <para>		&nbsp;&nbsp;&lt;references type="<i>type</i>"&gt;</para>
		/// <para>		&nbsp;&nbsp;	&nbsp;&nbsp;&lt;reference guid="<i>guid</i>" hint="<i>hint</i>" type="<i>type</i>"/&gt;</para>
		/// <para>		&nbsp;&nbsp;&lt;/references&gt;</para>
		/// <para>		&nbsp;&nbsp;<i>itemcontent (implementation-dependent)</i></para>
		/// <para>	&lt;<i>itemclassname</i>&gt;</para>
		/// <para>&lt;<i>itemCollectionClass</i>&gt;</para>
		/// </c></blockquote>
		/// <para>where the SerializationContext is used to determine the serialization scope in which the node is being imported. This will
		/// be one of:</para>
		/// <para><c><see cref="Brareza.NS.Serialization.SerializationScope.InstallOrUpgrade">SerializationScope.InstallOrUpgrade</see></c> - used during  installation or
		/// upgrade procedures.</para>
		/// <para><c><see cref="Brareza.NS.Serialization.SerializationScope.ImportExport">SerializationScope.ImportExport</see></c> - used during NS import and export.</para>
		/// <para><c><see cref="Brareza.NS.Serialization.SerializationScope.Hierarchy">SerializationScope.Hierarchy</see></c> - used during the Hierarchy process.</para>
		/// </param>
		protected override void OnImport(XmlNode itemNode)
		{
			base.OnImport(itemNode);
            
			// Preparing the target collection relation for importing.
			// Remove existing relation - if any.
			References[DelegateMessagesToItemHintString].Clear();
			// Target collection relation to "All Users".
			References.Add(new Guid("7BF5378B-6306-4fea-91F9-59F4488CD60F"), DelegateMessagesToItemHintString,ItemReferenceType.RelatedChild);

			if(EventLog.IsVerbose)
				EventLog.ReportVerbose("SMFAdvertisementItem " + Guid.ToString() + " OnImport");
		}

		/// <summary>
		/// May be called by external code to determine how a LiteItem will respond to an item message.
		/// </summary>
		public override void OnMessageToDisabledItem(string message)
		{
			// Messages sent to a disabled item go through the normal OnMessage handling.
			base.OnMessage(message);
		}

		/// <summary>
		/// Called when this item is newly created.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();

			References.Add(new Guid("7BF5378B-6306-4fea-91F9-59F4488CD60F"), DelegateMessagesToItemHintString, ItemReferenceType.RelatedChild);
		}

		/// <summary>
		/// Called when this item is saved.
		/// </summary>
		/// <exception cref="BrireRenException">Cannot save advertisment.</exception>
		protected override void OnSave(bool bExistingItem)
		{
			try
			{
				// The program reference is rebuilt on every save, so it always matches
				// m_programGuid. With no program there is no reference.
				References[ProgramReferenceHint].Clear();
				if ( System.Guid.Empty != m_programGuid ) 
				{
					References[ProgramReferenceHint].Add(m_programGuid, ProgramReferenceHint, ItemReferenceType.RelatedChild);
				}

				base.OnSave(bExistingItem);
				// Flags are recomputed from the booleans on every save; other bits never survive a
				// save.
				m_eFlags = 0;

				// Sort out the minute details of the m_eFlags and other related variables First.
				if(m_bStatusEventsEnabled)
					m_eFlags |= AdvertisementFlags.StatusMessagingEnabled;

				// Disallowing schedule retry is stored as the Expedite flag.
				if(!m_bAllowScheduleRetry)
					m_eFlags |= AdvertisementFlags.Expedite;


				// Without the After flag, the stored start date is fixed at 1 Jan 2000 and passed
				// to the procedure as @PresentDate.
				if((ValidPeriodFlags & ValidPeriodFlags.After) != ValidPeriodFlags.After)
					ValidPeriodStart = new DateTime(2000,1,1);

				// Now create the SPROC call to update the information in the DB
				// The SWD tables contain both the item information as well as the status
				// information.

				using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
				{
					using(SqlCommand insCmd = (SqlCommand)ctx.CreateCommand())
					{
						insCmd.CommandType = CommandType.StoredProcedure;
						insCmd.CommandText = "RefreshSWDAdvertisement";
						insCmd.Parameters.AddWithValue("@AdvertisementId", Guid);
						insCmd.Parameters.AddWithValue("@ProgramId", m_programGuid);
						insCmd.Parameters.AddWithValue("@Name", Name);
						insCmd.Parameters.AddWithValue("@Comment", Description);
						insCmd.Parameters.AddWithValue("@PresentDate", m_validPeriodStart);
						insCmd.Parameters.AddWithValue("@ExpirationDate", m_validPeriodEnd);

						// Make sure the end date denotes an expired event.
						if((ValidPeriodFlags & ValidPeriodFlags.Before) != ValidPeriodFlags.Before)
							insCmd.Parameters["@ExpirationDate"].Value = DBNull.Value;


						insCmd.Parameters.AddWithValue("@Priority", m_priority);
						// This can insert a new SWDOriginator row as part of the save.
						int OriginatorId = GetOriginatorID( 
							SourceSite, Server.HostName, (string) Configuration.Core.Settings["DbCatalog"], m_originatorType );
						insCmd.Parameters.AddWithValue("@OriginatorId", OriginatorId);
						// The procedure gets 6 when dates are UTC and 0 otherwise.
						insCmd.Parameters.AddWithValue("@GMT", (short)(m_bValidDatesAreUTC ? 6 : 0) );
						insCmd.Parameters.AddWithValue("@IndependentExecution", ( m_bAllowIndependentExec ? 1 : 0 ) );
						insCmd.Parameters.AddWithValue("@Flags", (int)m_eFlags);
						insCmd.Parameters.AddWithValue("@ScheduleDescription", ClientScheduleDescription);
						insCmd.Parameters.AddWithValue("@FirstScheduledRun", DBNull.Value );
						// The localized schedule and description are stored, not the raw field.
						insCmd.Parameters.AddWithValue("@ScheduleXML", ClientScheduleXml );
						insCmd.ExecuteNonQuery();
					}
				}
			}
			catch(Exception e)
			{
				EventLog.ReportException("Failed to save item: " + this, e);
				// The failure is logged, then the same exception is re-thrown so the caller's save
				// fails as well.
				throw;
			}
		}

		/// <summary>
		/// Called when this item is deleted.
		/// </summary>
		/// <exception cref="BrireRenException">Cannot delete item.</exception>
		protected override void OnDelete()
		{
			// Version 1.0 of -all- NS code must call this method so 
			// plugins may be notified.
			base.OnDelete();
			try
			{
				// Note:
				//
				// NS always return out of the MessagingHandlerPolicy class without a complete treatment
				// which is why the ClientPolicyResource record is not deleted from the database
				// for policies of this type.  Additionally, if the MessagingHandlerPolicy had been
				// valid, it is possible for multiple versions of SMFAdvertisementItem's to exist, which
				// makes it necessary to delete all matching Guid's in the SWD tables.
				//
				// We include the _Latest tagging to optimize the query.
				DatabaseAbilities.ExecuteNonQuery(
					System.Data.CommandType.Text,
					"UPDATE SWDAdvertisement SET _Latest = -1 WHERE AdvertisementId = @guid AND _Latest = 1",
					"@guid", this.Guid
					);
			}
			catch(Exception e)
			{
				EventLog.ReportException("OnDelete() failed for: " + this, e);
				throw;
			}
		}

		/// <summary>
		/// The console's URL to this locate this item with default context.
		/// </summary>
		/// <param name="args">Currently ignored.</param>
		/// <returns>A partially-qualified URI.</returns>
		protected override string OnGetBaseUrl(Hashtable args)
		{
			return string.Format("/Brareza/NS/Admin/SoftwareDelivery/advertisements2.aspx?Guid={0}", Guid.ToString());
		}

		/// <summary>
		/// The custom pre-scoped URI for the item at the specified size.
		/// </summary>
		/// <seealso cref="Brareza.NS.ItemManagement">Predefined image sizes.</seealso>
		/// <param name="image">Standardized image sizes suitable for console rendering.</param>
		/// <returns>Empty string to use default NS image and a filled string for custom images.</returns>
		public override string GetTreeNodeImage(TreeNodeImage image)
		{
			// Only the Enabled state chooses the icon; the requested size is not used.
			if(Enabled)
				return "/Brareza/images/icn20Tasks.gif";
			else
				return "/Brareza/images/icn20Tasks-disabled.gif";
		}

		/// <summary>
		/// The method is called after writing all the NS item's data has been written to the output XmlWriter by Note NSItem (an abstract class that this class extends). 
		/// </summary>
		/// <param name="xmlBuilder">An XmlWriter which is output to a string and then that string saved in the DB.</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			// Guids are written in braced "B" form; OnFromXml accepts that form through new Guid.
			xmlBuilder.WriteElementString("packageGuid", m_packageGuid.ToString("B"));
			xmlBuilder.WriteElementString("programGuid", m_programGuid.ToString("B"));
			xmlBuilder.WriteElementString("displayName", DisplayName);
			xmlBuilder.WriteElementString("displayDescription", DisplayDescription);
			xmlBuilder.WriteElementString("priority", System.Convert.ToInt16(Priority).ToString());
			xmlBuilder.WriteElementString("sourceSite", SourceSite);

			xmlBuilder.WriteStartElement("validPeriod");
			xmlBuilder.WriteAttributeString("validDatesAreUTC", m_bValidDatesAreUTC ? "true" : "false");
			// Bits 1 and 2 of ValidPeriodFlags control whether "after" and "before" are written.
			// OnFromXml sets After or Before when it finds those attributes.
			if((1 & (int)ValidPeriodFlags) == 1)
				xmlBuilder.WriteAttributeString("after", m_validPeriodStart.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
			if((2 & (int)ValidPeriodFlags) == 2)
				xmlBuilder.WriteAttributeString("before", m_validPeriodEnd.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteStartElement("clientSchedule");
			xmlBuilder.WriteAttributeString("allowIndependentExecution", AllowIndependentExecution ? "true" : "false");
			xmlBuilder.WriteAttributeString("allowScheduleRetry", m_bAllowScheduleRetry ? "true" : "false");
			// The content of the Schedule element goes inside clientSchedule. OnFromXml reads
			// clientSchedule back through the setter, which wraps it again.
			if(ClientScheduleXml.Length > 0)
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(ClientScheduleXml);
				xml.WriteContentTo(xmlBuilder);
			}
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteStartElement("statusEvents");
			xmlBuilder.WriteAttributeString("enabled", m_bStatusEventsEnabled ? "true" : "false");
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteElementString("originalNS", Convert.ToString(m_originalNS));
			xmlBuilder.WriteElementString("originatorType", m_originatorType);

			xmlBuilder.WriteStartElement("download");
			xmlBuilder.WriteAttributeString("useClientDefaults", UseClientDownloadDefaults ? "true" : "false");

			string option = "";
			switch(m_downloadOption)
			{
				case DownloadOption.Always: option = "always"; break;
				case DownloadOption.Conditional: option = "conditional"; break;
				case DownloadOption.Never: option = "never"; break;
				// A DownloadOption outside the three known values stops serialization with an
				// exception.
				default: throw new BrireRenException(string.Format("Unknown DownloadOption \"{0}\" in AdvertisementItem", m_downloadOption.ToString()));
			}
			xmlBuilder.WriteAttributeString("option", option);
			xmlBuilder.WriteAttributeString("multicast", string.Format("{0}", m_multicastDownload));
			xmlBuilder.WriteAttributeString("minDownloadSpeed", Convert.ToString(m_minDownloadSpeed));
			xmlBuilder.WriteAttributeString("minExecuteSpeed", Convert.ToString(m_minExecutionSpeed));
			xmlBuilder.WriteAttributeString("requiresUserActivation", m_bRequiresUserActivation ? "true" : "false");
			xmlBuilder.WriteAttributeString("notifyWhenAvailable", m_bNotifyWhenAvailable ? "true" : "false");
			xmlBuilder.WriteAttributeString("removeAfterRun", m_bRemoveAfterRun ? "true" : "false");
			xmlBuilder.WriteAttributeString("immediately", m_bDownloadImmediately ? "true" : "false");
			xmlBuilder.WriteAttributeString("notifyBeforeExecution", m_bNotifyBeforeExecution ? "true" : "false");
			xmlBuilder.WriteAttributeString("maxExecutionDeferral", Convert.ToString(m_maxExecutionDeferral));
			xmlBuilder.WriteAttributeString("packageDestinationOnClient", m_sPackageDestinationOnClient);
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("execution");

			// Enums are written as numbers here, and OnFromXml reads them back with
			// Convert.ToInt16. OnSaveState writes enum names instead.
			xmlBuilder.WriteAttributeString("executionContext", Convert.ToInt16(m_eExecutionContext).ToString());
			xmlBuilder.WriteAttributeString("userDomain", m_sUserDomain);
			xmlBuilder.WriteAttributeString("userName", m_sUserName);
			// The password is written exactly as it is stored in the item.
			xmlBuilder.WriteAttributeString("userPassword", m_sUserPassword);

			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteElementString("startWindow", Convert.ToInt16(m_eStartWindow).ToString());
			xmlBuilder.WriteElementString("runOnceForEachLoggedOnUser", m_bRunOnceForEachLoggedOnUser.ToString());
			xmlBuilder.WriteElementString("runRestriction", Convert.ToInt16(m_eRunRestriction).ToString());
			xmlBuilder.WriteElementString("actionAfterRun", Convert.ToInt16(m_eActionAfterRun).ToString());
			xmlBuilder.WriteElementString("terminateAfter", m_terminateAfter.ToString());
			xmlBuilder.WriteElementString("forceLogoffRestart", m_bForceLogoffRestart.ToString());
			xmlBuilder.WriteElementString("maxLogoffRestartDeferal", m_maxLogoffRestartDeferal.ToString());
			xmlBuilder.WriteElementString("notifyBeforeExecutionMessage", m_sNotifyBeforeExecutionMessage);
			xmlBuilder.WriteElementString("deleteAfterInterval", m_iDeleteAfterInterval.ToString());
		}

		/// <summary>
		/// Called when saved xml data is to be restored.
		/// This OnFromXml was implemented to work with the Policies
		/// which are still being saved using this function
		/// </summary>
		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			// Missing elements fall back to the defaults given here, not to the values the item
			// held before.
			DisplayName = XmlUtils.GetXmlNodeText(itemNode, "displayName", string.Empty);
			DisplayDescription = XmlUtils.GetXmlNodeText(itemNode, "displayDescription", string.Empty);
			SourceSite = XmlUtils.GetXmlNodeText(itemNode, "sourceSite", "Unnamed");

			// Reads "originatingServer", although OnToXml writes "originalNS". When that element
			// is absent, the local host name is used.
			m_originalNS = XmlUtils.GetXmlNodeText(itemNode, "originatingServer", Server.HostName);
			// A guid in bad format throws FormatException and stops the load.
			ProgramGuid = new Guid( XmlUtils.GetXmlNodeText( itemNode, "programGuid", System.Guid.Empty.ToString() ) );
			m_packageGuid = new Guid( XmlUtils.GetXmlNodeText( itemNode, "packageGuid", System.Guid.Empty.ToString() ) );

			string priority = XmlUtils.GetXmlNodeText(itemNode, "priority");
			if(StringUtils.IsNumeric(priority))
				Priority = System.Convert.ToInt16(priority);

			StatusEventsEnabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "statusEvents/@enabled"));
			m_originatorType = XmlUtils.GetXmlNodeText(itemNode, "originatorType", "NS");

			// A missing option counts as "always". Any unrecognized value throws.
			string downloadOption = XmlUtils.GetXmlNodeText(itemNode, "download/@option", "always");
			if(string.Compare(downloadOption, "always", true) == 0)
				DownloadOption = DownloadOption.Always;
			else if(string.Compare(downloadOption, "conditional", true) == 0)
				DownloadOption = DownloadOption.Conditional;
			else if(string.Compare(downloadOption, "never", true) == 0)
				DownloadOption = DownloadOption.Never;
			else
				throw new BrireRenException(string.Format("Unknown downloadOption \"{0}\" in AdvertisementItem", downloadOption));

			UseClientDownloadDefaults = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@useClientDefaults"));
			// Numeric values are read through Convert.ToInt16, so values outside -32768..32767
			// throw OverflowException. A missing minDownloadSpeed gives 1.
			downloadOption = XmlUtils.GetXmlNodeText(itemNode, "download/@minDownloadSpeed", "1");
			if(StringUtils.IsNumeric(downloadOption))
				MinimumDownloadSpeed = System.Convert.ToInt16(downloadOption);
			downloadOption = XmlUtils.GetXmlNodeText(itemNode, "download/@minExecuteSpeed");
			if(StringUtils.IsNumeric(downloadOption))
				MinimumExecutionSpeed = System.Convert.ToInt16(downloadOption);
			DownloadImmediately = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@immediately"));
			RequiresUserActivation = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@requiresUserActivation"));
			NotifyWhenAvailable = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@notifyWhenAvailable"));
			RemoveAfterRun = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@removeAfterRun"));
			NotifyBeforeExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "download/@notifyBeforeExecution"));
			downloadOption = XmlUtils.GetXmlNodeText(itemNode, "download/@maxExecutionDeferral");
			if(StringUtils.IsNumeric(downloadOption))
				MaximumExecutionDeferral = System.Convert.ToInt16(downloadOption);

			// This attribute is no longer used in agents 6.5 and later. It's left here for backward compatiblity with agents <=6.3
			downloadOption = XmlUtils.GetXmlNodeText(itemNode, "download/@multicast", "Enable");
			if(string.Compare(downloadOption, "Default", true) == 0)
				MulticastDownload = MulticastOption.Default;
			else if(string.Compare(downloadOption, "Disable", true) == 0)
				MulticastDownload = MulticastOption.Disable;
			else
				MulticastDownload = MulticastOption.Enable;

			// Validity flags are rebuilt from the attributes found, so a missing "after" or
			// "before" clears that flag.
			ValidPeriodFlags = ValidPeriodFlags.Valid;
			ValidDatesAreUTC = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "validPeriod/@validDatesAreUTC"));
			downloadOption = XmlUtils.GetXmlNodeText(itemNode, "validPeriod/@after");
			if(downloadOption.Length > 0)
			{
				ValidPeriodFlags |= ValidPeriodFlags.After;
				// DateTime.Parse uses the current culture. The stored "yyyy-MM-dd HH:mm:ss" form
				// parses to an Unspecified kind.
				ValidPeriodStart = DateTime.Parse(downloadOption);
			}
			downloadOption = XmlUtils.GetXmlNodeText(itemNode, "validPeriod/@before");
			if(downloadOption.Length > 0)
			{
				ValidPeriodFlags |= ValidPeriodFlags.Before;
				ValidPeriodEnd = DateTime.Parse(downloadOption);
			}

			// Independent execution must be set before ClientScheduleXml, because the setter
			// copies it into the Schedule element.
			AllowIndependentExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "clientSchedule/@allowIndependentExecution", "true"));
			AllowScheduleRetry = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "clientSchedule/@allowScheduleRetry", "true"));
			// A missing clientSchedule gives "", which the setter turns into an empty Schedule.
			ClientScheduleXml = XmlUtils.GetNodeOuterXml(itemNode, ".//clientSchedule", "");

			// Get original client task schedule xml from the serialization context.
			if(SerializationContext.IsImporting() && SerializationContext.IsScope(SerializationScope.Hierarchy))
			{
				// In hierarchy imports, a schedule saved by OnPreImport replaces the one just
				// read, so an existing item keeps its local schedule. A null saved state keeps the
				// incoming one.
				object ocrystal = SerializationContext.RestoreState("ClientScheduleXml");
				if(ocrystal != null)
				{
					this.ClientScheduleXml = ocrystal.ToString();
				}
			}

			// Package Destination
			PackageDestinationOnClient = XmlUtils.GetXmlNodeText(itemNode, "download/@packageDestinationOnClient");

			// Execution
			string executionSetting = XmlUtils.GetXmlNodeText(itemNode, "execution/@executionContext");
			if(executionSetting.Length > 0)
				ExecutionContext = (ExecutionContext)Convert.ToInt16(XmlUtils.GetXmlNodeText(itemNode, "execution/@executionContext"));
			UserDomain = XmlUtils.GetXmlNodeText(itemNode, "execution/@userDomain");
			UserName = XmlUtils.GetXmlNodeText(itemNode, "execution/@userName");

			// This is a security-related item
			// It's un-obfuscated when recieving from an agent (before installation or upgrade)
			// 			When recieving from a file-system (import and upgrade)
			//			When sending between servers (hierarchy)
			if (SerializationContext.IsImporting() 
				&& !SerializationContext.IsInstallOrUpgrade() 
				&& !SerializationContext.IsScope(SerializationScope.Hierarchy)
				&& !SerializationContext.IsScope(SerializationScope.ImportExport))
			{
				if(EventLog.IsVerbose)
					EventLog.ReportVerbose("SMFAdvertisementItem importing " + Guid.ToString() + " OnFromXml");

				try
				{
					this.UserPassword = Helpers.StrongAgentEncrypt(BasicCrypto.LegacyDecrypt(XmlUtils.GetXmlNodeText(itemNode, "execution/@userPassword"), LEGACY_KEY));
				}
				catch(System.Security.Cryptography.CryptographicException)
				{
					EventLog.ReportError($"SMFAdvertisementItem '{this.Guid}' onFromXml contains sensitive data!");
					// If legacy decryption fails, the raw attribute text is kept as the password
					// and an error is logged.
					this.UserPassword = XmlUtils.GetXmlNodeText(itemNode, "execution/@userPassword");
				}
			}
			else
			{
				// import/export, upgrade and hierarchies (only MDM-obfuscating) should NOT decrypt.
				this.UserPassword = XmlUtils.GetXmlNodeText(itemNode, "execution/@userPassword");
			}

			// Schedule
			string scheduleSetting = XmlUtils.GetXmlNodeText(itemNode, "startWindow");
			// Enum values are cast from numbers with no range check. A value written by name, as
			// OnSaveState does, makes Convert.ToInt16 throw.
			if(scheduleSetting.Length > 0)
				StartWindow = (Brareza.NS.StandardItems.SoftwareDelivery.StartWindow)Convert.ToInt16(scheduleSetting);
			string restartSetting = XmlUtils.GetXmlNodeText(itemNode, "runOnceForEachLoggedOnUser");
			if(restartSetting.Length > 0)
				RunOnceForEachLoggedOnUser = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "runOnceForEachLoggedOnUser"));
			string behaviorSetting = XmlUtils.GetXmlNodeText(itemNode, "runRestriction");
			if(behaviorSetting.Length > 0)
				RunRestriction = (Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction)Convert.ToInt16(XmlUtils.GetXmlNodeText(itemNode, "runRestriction"));

			// Post Execution
			string postExecutionSetting = XmlUtils.GetXmlNodeText(itemNode, "actionAfterRun");
			if(postExecutionSetting.Length > 0)
				ActionAfterRun = (Brareza.NS.StandardItems.SoftwareDelivery.ActionAfterRun)Convert.ToInt16(XmlUtils.GetXmlNodeText(itemNode, "actionAfterRun"));
			string afterSetting = XmlUtils.GetXmlNodeText(itemNode, "terminateAfter");
			if(afterSetting.Length > 0)
				TerminateAfter = Convert.ToInt16(XmlUtils.GetXmlNodeText(itemNode, "terminateAfter"));
			ForceLogoffRestart = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "forceLogoffRestart"));
			string restartDeferralSetting = XmlUtils.GetXmlNodeText(itemNode, "maxLogoffRestartDeferal");
			if(restartDeferralSetting.Length > 0)
				MaximumLogoffRestartDeferal = Convert.ToInt16(XmlUtils.GetXmlNodeText(itemNode, "maxLogoffRestartDeferal"));
			NotifyBeforeExecutionMessage = XmlUtils.GetXmlNodeText(itemNode, "notifyBeforeExecutionMessage");
			// Dont to see errors when importing older policies
			string deleteAfterInterval = XmlUtils.GetXmlNodeText(itemNode, "deleteAfterInterval");
			// Older policies have no deleteAfterInterval, so the current value is kept when the
			// element is missing.
			if (deleteAfterInterval.Length > 0)
				DeleteAfterInterval = Convert.ToInt16(XmlUtils.GetXmlNodeText(itemNode, "deleteAfterInterval"));
		}

		/// <summary>
		/// Called when this item is to be saved in the client backup data tables.  
		/// The client will use this data when unable to contact it's parent NS.
		/// Create a text writer to have the item write private data.
		/// </summary>
		/// <seealso cref="OnRestoreState">Used to restore xml saved via the OnSaveState method.</seealso>
		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			EventLog.ReportVerbose(string.Format("OnSaveState for Item \"{0}\"", Name));

			// Everything, including the base state, is wrapped in policyData. OnRestoreState
			// receives that element.
			xmlBuilder.WriteStartElement("policyData");

			base.OnSaveState(xmlBuilder);

			xmlBuilder.WriteElementString("priority", System.Convert.ToInt16(Priority).ToString());

			xmlBuilder.WriteStartElement("validPeriod");
			xmlBuilder.WriteAttributeString("validDatesAreUTC", m_bValidDatesAreUTC ? "true" : "false");
			if((1 & (int)ValidPeriodFlags) == 1)
				xmlBuilder.WriteAttributeString("after", m_validPeriodStart.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
			if((2 & (int)ValidPeriodFlags) == 2)
				xmlBuilder.WriteAttributeString("before", m_validPeriodEnd.ToString("yyyy-MM-dd HH\\:mm\\:ss"));
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("clientSchedule");
			xmlBuilder.WriteAttributeString("allowIndependentExecution", AllowIndependentExecution ? "true" : "false");
			xmlBuilder.WriteAttributeString("allowScheduleRetry", m_bAllowScheduleRetry ? "true" : "false");
			if(ClientScheduleXml.Length > 0)
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(ClientScheduleXml);
				xml.WriteContentTo(xmlBuilder);
			}
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteStartElement("statusEvents");
			xmlBuilder.WriteAttributeString("enabled", m_bStatusEventsEnabled ? "true" : "false");
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteElementString("originalNS", Convert.ToString(m_originalNS));
			xmlBuilder.WriteElementString("originatorType", m_originatorType);

			xmlBuilder.WriteStartElement("download");
			xmlBuilder.WriteAttributeString("useClientDefaults", UseClientDownloadDefaults ? "true" : "false");

			string option = "";
			switch(m_downloadOption)
			{
				case DownloadOption.Always: option = "always"; break;
				case DownloadOption.Conditional: option = "conditional"; break;
				case DownloadOption.Never: option = "never"; break;
				default: throw new BrireRenException(string.Format("Unknown DownloadOption \"{0}\" in AdvertisementItem", m_downloadOption.ToString()));
			}
			xmlBuilder.WriteAttributeString("option", option);
			xmlBuilder.WriteAttributeString("multicast", string.Format("{0}", m_multicastDownload));
			xmlBuilder.WriteAttributeString("minDownloadSpeed", Convert.ToString(m_minDownloadSpeed));
			xmlBuilder.WriteAttributeString("minExecuteSpeed", Convert.ToString(m_minExecutionSpeed));
			xmlBuilder.WriteAttributeString("requiresUserActivation", m_bRequiresUserActivation ? "true" : "false");
			xmlBuilder.WriteAttributeString("notifyWhenAvailable", m_bNotifyWhenAvailable ? "true" : "false");
			xmlBuilder.WriteAttributeString("removeAfterRun", m_bRemoveAfterRun ? "true" : "false");
			xmlBuilder.WriteAttributeString("immediately", m_bDownloadImmediately ? "true" : "false");
			xmlBuilder.WriteAttributeString("notifyBeforeExecution", m_bNotifyBeforeExecution ? "true" : "false");
			xmlBuilder.WriteAttributeString("maxExecutionDeferral", Convert.ToString(m_maxExecutionDeferral));
			xmlBuilder.WriteAttributeString("packageDestinationOnClient", m_sPackageDestinationOnClient);
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("execution");

			// Enums are written by name here, while OnToXml writes numbers. OnRestoreState does
			// not read this execution data back.
			xmlBuilder.WriteAttributeString("executionContext", m_eExecutionContext.ToString());
			xmlBuilder.WriteAttributeString("userDomain", m_sUserDomain);
			xmlBuilder.WriteAttributeString("userName", m_sUserName);
			xmlBuilder.WriteAttributeString("userPassword", m_sUserPassword);

			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteElementString("startWindow", m_eStartWindow.ToString());
			xmlBuilder.WriteElementString("runOnceForEachLoggedOnUser", m_bRunOnceForEachLoggedOnUser.ToString());
			xmlBuilder.WriteElementString("runRestriction", m_eRunRestriction.ToString());
			xmlBuilder.WriteElementString("actionAfterRun", m_eActionAfterRun.ToString());
			xmlBuilder.WriteElementString("terminateAfter", m_terminateAfter.ToString());
			xmlBuilder.WriteElementString("forceLogoffRestart", m_bForceLogoffRestart.ToString());
			xmlBuilder.WriteElementString("maxLogoffRestartDeferal", m_maxLogoffRestartDeferal.ToString());
			xmlBuilder.WriteElementString("notifyBeforeExecutionMessage", m_sNotifyBeforeExecutionMessage);

			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// Re-assigns the object back to the cached saved state.
		/// </summary>
		/// <param name="restoreXmlElement">An xml node point to the data that was returned from OnSaveState.</param>
		/// <seealso cref="OnSaveState">Used to create the xml restored in this method.</seealso>
		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			base.OnRestoreState(restoreXmlElement);
			// Like OnFromXml, this reads "originatingServer", not the "originalNS" element written
			// by OnSaveState, so it usually falls back to the host name.
			m_originalNS = XmlUtils.GetXmlNodeText(restoreXmlElement, "originatingServer", Server.HostName);

			string priority = XmlUtils.GetXmlNodeText(restoreXmlElement, "priority");
			if(StringUtils.IsNumeric(priority))
				Priority = System.Convert.ToInt16(priority);

			StatusEventsEnabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "statusEvents/@enabled"));
			m_originatorType = XmlUtils.GetXmlNodeText(restoreXmlElement, "originatorType", "NS");

			string downloadOption = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@option", "always");
			if(string.Compare(downloadOption, "always", true) == 0)
				DownloadOption = DownloadOption.Always;
			else if(string.Compare(downloadOption, "conditional", true) == 0)
				DownloadOption = DownloadOption.Conditional;
			else if(string.Compare(downloadOption, "never", true) == 0)
				DownloadOption = DownloadOption.Never;
			else
				throw new BrireRenException(string.Format("Unknown downloadOption \"{0}\" in AdvertisementItem", downloadOption));

			UseClientDownloadDefaults = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@useClientDefaults"));
			downloadOption = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@minDownloadSpeed", "1");
			if(StringUtils.IsNumeric(downloadOption))
				MinimumDownloadSpeed = System.Convert.ToInt16(downloadOption);
			downloadOption = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@minExecuteSpeed");
			if(StringUtils.IsNumeric(downloadOption))
				MinimumExecutionSpeed = System.Convert.ToInt16(downloadOption);
			DownloadImmediately = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@immediately"));
			RequiresUserActivation = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@requiresUserActivation"));
			NotifyWhenAvailable = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@notifyWhenAvailable"));
			RemoveAfterRun = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@removeAfterRun"));
			NotifyBeforeExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@notifyBeforeExecution"));
			downloadOption = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@maxExecutionDeferral");
			if(StringUtils.IsNumeric(downloadOption))
				MaximumExecutionDeferral = System.Convert.ToInt16(downloadOption);

			// This attribute is no longer used in agents 6.5 and later. It's left here for backward compatiblity with agents <=6.3
			downloadOption = XmlUtils.GetXmlNodeText(restoreXmlElement, "download/@multicast", "Enable");
			if(string.Compare(downloadOption, "Default", true) == 0)
				MulticastDownload = MulticastOption.Default;
			else if(string.Compare(downloadOption, "Disable", true) == 0)
				MulticastDownload = MulticastOption.Disable;
			else
				MulticastDownload = MulticastOption.Enable;

			ValidPeriodFlags = ValidPeriodFlags.Valid;
			ValidDatesAreUTC = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "validPeriod/@validDatesAreUTC"));
			downloadOption = XmlUtils.GetXmlNodeText(restoreXmlElement, "validPeriod/@after");
			if(downloadOption.Length > 0)
			{
				ValidPeriodFlags |= ValidPeriodFlags.After;
				ValidPeriodStart = DateTime.Parse(downloadOption);
			}
			downloadOption = XmlUtils.GetXmlNodeText(restoreXmlElement, "validPeriod/@before");
			if(downloadOption.Length > 0)
			{
				ValidPeriodFlags |= ValidPeriodFlags.Before;
				ValidPeriodEnd = DateTime.Parse(downloadOption);
			}

			AllowIndependentExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "clientSchedule/@allowIndependentExecution", "true"));
			AllowScheduleRetry = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(restoreXmlElement, "clientSchedule/@allowScheduleRetry", "true"));
			// The validity and independent-execution values must be restored before this line,
			// because the setter reads AllowIndependentExecution.
			ClientScheduleXml = XmlUtils.GetNodeOuterXml(restoreXmlElement, ".//clientSchedule", "");
		}
		#endregion
		#region -- Internals ---------

		/// <summary>
		/// Returns a resource managed object.  Uses the type referenced by this instance, performs a lazy-load
		/// if the resource manager is null.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				if(null == m_resMgr)
				{
					m_resMgr = new BrarezaResourceManager(GetType());
				}

				return m_resMgr;
			}
		}

		/// <summary>
		/// Return all guids which this Item is dependent on.
		/// In this case, we are dependent on the program that we deliver.
		/// </summary>
		/// <returns></returns>
		public override GuidCollection GetDependentItems()
		{
			GuidCollection guids = base.GetDependentItems();

			// The program guid is added only once, and only when it is set.
			if (m_programGuid != Guid.Empty && !guids.Contains(m_programGuid))
				guids.Add(m_programGuid);

			return guids;
		}

		/// <include file="AdvertisementItem.xml" path="AdvertisementItem/GetOriginatorID/*" />
		internal static int GetOriginatorID(string sSourceSite, string sServer, string sDatabase, string sType)
		{
			int iOriginatorId;
			try 
			{
				// See if the correct originator node exists.
				iOriginatorId = DatabaseAbilities.ExecuteScalarInt("SELECT [OriginatorId] FROM SWDOriginator WHERE [SourceSite] = @SourceSite AND [Server] = @Server AND [Database] = @Database AND [Type] = @Type", -1,
					"@SourceSite", sSourceSite,
					"@Server", sServer,
					"@Database", "[" + sDatabase + "]",
					"@Type", sType);

				// Add one in.
				if (iOriginatorId == -1)
				{
					iOriginatorId = DatabaseAbilities.ExecuteScalarInt(
						"INSERT INTO SWDOriginator ( [Server], [Database], [SourceSite], [Type] ) VALUES( @Server, @Database, @SourceSite, @Type )\n SELECT CAST( @@IDENTITY AS int )", -1,
						"@SourceSite", sSourceSite,
						"@Server", sServer,
						"@Database", "[" + sDatabase + "]",
						"@Type", sType);

					if (iOriginatorId == -1)
						throw new BrireRenException("Unexpected type returned for SWDOriginator.OriginatorId.");
				}
			}
			catch(Exception e)
			{
				EventLog.ReportException("Failed to ensure OriginatorID for: " + sSourceSite + ", " + sServer + ", " + sDatabase + ", " + sType, e);
				// Every failure is logged with all four keys, then re-thrown as an BrireRenException
				// that wraps the original.
				throw new BrireRenException("Unable to retrieve or set the OriginatorID", e);
			}
			return iOriginatorId;
		}

		/// <include file="AdvertisementItem.xml" path="AdvertisementItem/GetPackageCodebases/*" />
		internal static string GetPackageCodebases(Guid packageGuid)
		{
			string codebases = "";
			DataTable urls = null;
			System.IO.StringWriter sw = new System.IO.StringWriter();
			XmlTextWriter xml = new XmlTextWriter(sw);
			xml.Formatting = Formatting.Indented;

			using(AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			{
				SqlCommand cmd = (SqlCommand)ctx.CreateCommand("spSWDGetAllCodebases");
				// Get codebases
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@Packages", packageGuid.ToString());
				SqlDataAdapter adapter = (SqlDataAdapter)ctx.CreateDataAdapter(cmd);
				urls = new DataTable();
				urls.Locale = CultureInfo.InvariantCulture;
				adapter.Fill(urls);
			}

			UriBuilder snapshotUrl = new UriBuilder(Server.AgentUrl);
			// PreferredNSHost, when set, replaces only the host of the agent URL; scheme, port and
			// path are kept.
			string snapshotHost = Configuration.Core.PreferredNSHost;
			if (!string.IsNullOrEmpty(snapshotHost))
				snapshotUrl.Host = snapshotHost;
			string defSnapshotUrl = snapshotUrl.Uri.AbsoluteUri;
			// This avoids a doubled or missing slash before GetPackageSnapshot.aspx.
			if(defSnapshotUrl.EndsWith("/"))
				defSnapshotUrl = defSnapshotUrl + "GetPackageSnapshot.aspx";
			else
				defSnapshotUrl = defSnapshotUrl + "/GetPackageSnapshot.aspx";

			string url = "";
			string snapshot = "";
			Guid source = Guid.Empty;

			// Generate XML documents
			xml.WriteStartElement("Source");
			// With no rows, the result is an empty Source element, and the caller then finds no
			// codebases.
			if(urls != null && urls.Rows.Count > 0)
			{
				foreach(DataRow row in urls.Rows)
				{
					// Rows with a NULL or non-string URL are skipped.
					if( !row.IsNull("URL") && row["URL"] is string )
					{
						url = (string)row["URL"];

						if(row.IsNull("Source") || !(row["Source"] is Guid))
							source = Guid.Empty;
						else
							source = (Guid)row["Source"];

						// Codebases without a source guid always use this server's default
						// snapshot URL. Otherwise the row's own snapshot is used when present.
						if(source == Guid.Empty || row.IsNull("Snapshot") || !(row["Snapshot"] is string))
							snapshot = defSnapshotUrl;
						else
							snapshot = (string)row["Snapshot"];

						xml.WriteStartElement("Codebase");
						xml.WriteAttributeString("href", url);
						xml.WriteAttributeString("snapshot", snapshot);
						// An empty source attribute marks a codebase without a certificate source;
						// the client config build drops it when certificates are not required.
						xml.WriteAttributeString("source", ( Guid.Empty != source ) ? source.ToString("B") : "" );
						xml.WriteEndElement();
					}
				}
			}
			xml.WriteEndElement();
			if( sw != null )
			{
				codebases = sw.ToString();
			}

			return codebases;
		} //internal static string GetPackageCodebases( Guid packageGuid )
		#endregion
	}
}
