using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Resources;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using System.Data;			//Common data operations
using System.Data.SqlClient;
using System.Data.SqlTypes; //Strongly typed representations of SQL Server database types

/// <summary>
/// The following classes are required by the ProgramItem class.
/// </summary>
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;


namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// ProgramItem - The programItem class encapsulates a specific piece of work that an agent is capable of performing.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.Guid("112F4C64-9B31-4819-A927-31A5B9B22650")]
	public class ProgramItem : ManagementItem, IProgram
	{
		#region Private Data/Components

		//Platformid handling
		private IntCollection m_supportedPlatformIds;	//! collection of platform ids
		[NonSerialized()]
		private BrarezaResourceManager m_resMgr = null;	//! resource manager

		//Program Statement
		private ActionAfterRun		m_eActionAfterRun = ActionAfterRun.NoAction;	//! The action to take after the program executes
		private bool				m_bAllowAnyPlatform = true;
		private bool				m_bForceRestart = false;	// set to true if we should force a pending reboot when client starts
		private bool				m_bIsInteractive = true;
		private ExecutionContext	m_eExecutionContext = ExecutionContext.LoggedInAccount;
		private	Guid				m_packageGuid = Guid.Empty;			// Guid of the parent package
		private int					m_duration = 0;				// Estimated duration for modeling and display purposes
		private int					m_maxRestartDeferal = 60;	// set to actual minutes that a restart can be deferrred
		private int					m_minConnectionSpeed = 0;	// set to value of the connection speed or 0
		private string				m_originatorType = "NS";		// Originator type, use "NS" for all programs created inside the console
		private int					m_size = 0;					// Estimated disk space program consumes
		/// <summary>
		/// The sign selects the unit: 360 is six hours, -30 is thirty seconds.
		/// </summary>
		private int					m_terminateAfter = 360;		// Value > 0 is minutes, < 0 is seconds
		private RunRestriction		m_eRunRestriction = RunRestriction.UserIsLoggedOn;		// Specifies a restriction, usually time related
		private StartWindow			m_eStartWindow = StartWindow.Normal;			// Enumarated value, start window indicator 
		private string				m_failureCodes = string.Empty;
		private string				m_sCommandLine = string.Empty;
		private string				m_successCodes = string.Empty;
		private string				m_sUserDomain = string.Empty;
		private string				m_sUserName = string.Empty;
		private string				m_sUserPassword = string.Empty;
		private string				m_sWorkingDirectory = string.Empty;
		private bool				m_bRunOnceForEachLoggedOnUser = false;

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public ProgramItem()
		{
			// The platform list is allocated only here and never replaced. SupportedPlatforms
			// hands out this same instance, and callers change it in place.
			m_supportedPlatformIds = new IntCollection();
			m_bAllowAnyPlatform = true;
			m_bForceRestart = false;
			m_bIsInteractive = true;
			m_duration = 0;
			m_eActionAfterRun = ActionAfterRun.NoAction;
			m_eExecutionContext = ExecutionContext.LoggedInAccount;
			m_eRunRestriction = RunRestriction.UserIsLoggedOn;
			m_eStartWindow = StartWindow.Normal;
			m_maxRestartDeferal = 60;
			m_minConnectionSpeed = 0;
			m_originatorType = "NS";
			m_sCommandLine = "";
			m_size = 0;
			m_sUserDomain = "";
			m_sUserName = "";
			m_sUserPassword = "";
			m_sWorkingDirectory = "";
			m_terminateAfter = 360;
		}

		#endregion

		#region Properties and Property-Like Functions

		/// <summary>
		/// Gets the resource manager
		/// </summary>
		/// <value>The Brareza.NS.Utilities.BrarezaResourceManager resource manager.</value>
		private BrarezaResourceManager ResMgr 
		{
			get 
			{
				// m_resMgr is not serialized, so it is null after deserialization as well as on
				// first use. Creating it lazily here covers both cases.
				if( null == m_resMgr )
					m_resMgr = new BrarezaResourceManager( typeof(ProgramItem) );
				return m_resMgr;
			}
		}

		/// <summary>
		/// Gets/Sets the packageGuid.
		/// </summary>
		/// <value>the package guid.</value>
		public virtual Guid PackageGuid
		{
			get
			{
				return m_packageGuid;
			}
			set
			{
				m_packageGuid = value;
			}
		}

		/// <summary>
		/// Gets/Sets the command to execute.
		/// </summary>
		/// <value>the command line string.</value>
		public virtual string CommandLine
		{
			get
			{
				return m_sCommandLine;
			}
			set
			{
				// Surrounding whitespace is dropped. Assigning null throws NullReferenceException
				// from Trim. The same holds for WorkingDirectory, UserName and UserDomain.
				m_sCommandLine = value.Trim();
			}
		}

		/// <summary>
		/// Gets/Sets the working (base) directory.
		/// </summary>
		/// <value>the directory path to use as the working directory.</value>
		public virtual string WorkingDirectory
		{
			get
			{
				return m_sWorkingDirectory;
			}
			set
			{
				m_sWorkingDirectory = value.Trim();
			}
		}

		/// <summary>
		/// Gets/Sets the estimated program size.
		/// </summary>
		/// <value>the estimated disk space, in KB, that the program will require to execute.</value>
		public virtual int Size
		{
			get
			{
				return m_size;
			}
			set
			{
				m_size = value;
			}
		}

		/// <summary>
		/// Gets/Sets the estimated program duration.
		/// </summary>
		/// <value>the estimated duration.</value>
		public virtual int Duration
		{
			get
			{
				return m_duration;
			}
			set
			{
				m_duration = value;
			}
		}

		/// <summary>
		/// Gets/Sets the termination time (in minutes) for the task
		/// </summary>
		/// <value>the termination time, in minutes; or, if negative, in seconds; or 0.</value>
		public virtual int TerminateAfter
		{
			get
			{
				return m_terminateAfter;
			}
			set
			{
				m_terminateAfter = value;
			}
		}

		/// <summary>
		/// Gets/Sets whether the program is interactive.
		/// </summary>
		/// <value><b>true</b> if the program is interactive; otherwise, <b>false</b>.</value>
		public virtual bool IsInteractive
		{
			get
			{
				return m_bIsInteractive;
			}
			set
			{
				m_bIsInteractive = value;
			}
		}

		/// <summary>
		/// Gets/Sets the execution context.
		/// </summary>
		/// <value>the execution context.</value>
		public virtual ExecutionContext ExecutionContext 
		{ 
			get
			{
				return m_eExecutionContext;
			}
			set
			{
				m_eExecutionContext = value;
			} 
		}

		/// <summary>
		/// Gets/Sets the name of the domain account to use when RunAs_SpecifyDomainAccount is the run-restriction state.
		/// </summary>
		/// <value>the domain user name.</value>
		public virtual string UserName
		{
			get
			{
				return m_sUserName;
			}
			set
			{
				m_sUserName = value.Trim();
			}
		}

		/// <summary>
		/// Gets/Sets the name of the domain for the program to execute in.
		/// </summary>
		/// <value>the domain name.</value>
		public virtual string UserDomain
		{
			get
			{
				return m_sUserDomain;
			}
			set
			{
				m_sUserDomain = value.Trim();
			}
		}

		/// <summary>
		/// Gets/Sets the password of the account to use when RunAs_SpecifyDomainAccount is the run-restriction state.
		/// </summary>
		/// <value>the domain user password.</value>
		public virtual string UserPassword
		{
			get
			{
				return m_sUserPassword;
			}
			set
			{
				// Unlike the user name and domain, the password is stored untrimmed, so leading or
				// trailing spaces are kept.
				m_sUserPassword = value;
			}
		}

		/// <summary>
		/// Gets/Sets the start window state.
		/// </summary>
		/// <value>the window state the agent uses when it executes the program.</value>
		public virtual StartWindow StartWindow 
		{ 
			get
			{
				return m_eStartWindow;
			}
			set
			{
				m_eStartWindow = value;
			}
		}

		/// <summary>
		/// Gets/Sets what to do with the program after it has executed.
		/// </summary>
		/// <value>the action to take.</value>
		public virtual ActionAfterRun ActionAfterRun 
		{ 
			get
			{
				return m_eActionAfterRun;
			}
			set
			{
				m_eActionAfterRun = value;
			} 
		}

		/// <summary>
		/// Gets/Sets if / when the program can be executed.
		/// </summary>
		/// <value>the start restriction.</value>
		public virtual RunRestriction  ProgramCanRun
		{ 
			get
			{
				return m_eRunRestriction;
			}
			set
			{
				m_eRunRestriction = value;
			} 
		}

		/// <summary>
		/// Gets/Sets the minimum connection speed, in bits per second, required for the program to execute.
		/// </summary>
		/// <value>the minimum connection speed</value>
		public virtual int MinimumConnectionSpeed
		{
			get
			{
				return m_minConnectionSpeed;
			}
			set
			{
				m_minConnectionSpeed = value;
			}
		}

		/// <summary>
		/// Gets/Sets whether the program can be executed on all platforms.
		/// </summary>
		/// <value><b>true</b> if the program can execute on any platform, otherwise, <b>false</b>.</value>
		public virtual bool AllowAnyPlatform
		{
			get
			{
				return m_bAllowAnyPlatform;
			}
			set
			{
				m_bAllowAnyPlatform = value;
			}
		}

		/// <summary>
		/// Gets a list of the platform supported by this program, as specified by their platform_id.
		/// </summary>
		/// <value>A list of the platform ids supported this program.</value>
		public virtual IntCollection SupportedPlatforms
		{
			get 
			{
				return m_supportedPlatformIds;
			}
		}

		/// <summary>
		/// Gets/Sets whether the agent is to forcibly restart the computer when the program has completed.
		/// </summary>
		/// <value><b>true</b> if the agent should forcibly restart the managed computer, otherwise <b>false</b>.</value>
		public virtual bool ForceRestart 
		{ 
			get
			{
				return m_bForceRestart;
			}
			set
			{
				m_bForceRestart = value;
			} 
		}
		
		/// <summary>
		/// Gets/Sets the maximum restart deferral.
		/// </summary>
		/// <value>The maximum deferral time, in minutes; or, if negative, in seconds; or 0.</value>
		public virtual int MaximumRestartDeferal 
		{ 
			get
			{
				return m_maxRestartDeferal;
			}
			set
			{
				m_maxRestartDeferal = value;
			} 
		}

		/// <summary>
		/// Gets the originator type of the program.
		/// </summary>
		/// <value>the originator type</value>
		public virtual string OriginatorType
		{
			get
			{
				return m_originatorType;
			}
		}
		/// <summary>
		/// Gets the originator ID for this program.
		/// </summary>
		/// <value>the originator id.</value>
		public virtual int OriginatorID  
		{ 
			get
			{
				// Computed on every read, never cached, from the host name, the "DbCatalog"
				// setting and the current originator type.
				return SWDSupport.GetOriginatorID( "Unnamed",
											   Brareza.NS.Server.HostName,
											   (string)Configuration.Core.Settings["DbCatalog"], m_originatorType );
			}
		}

		/// <summary>
		/// Gets/Sets the success codes.
		/// </summary>
		/// <value>The success codes.</value>
		/// <exception cref="BrireRenException">A bad syntax has been detected in the return code specifications.</exception>
		public virtual string SuccessCodes
		{
			get
			{
				return m_successCodes;
			}
			set
			{
				// The value passes through ValidateReturnCodes, so the getter returns the
				// normalized text, not what was assigned. A bad list throws and leaves the stored
				// value unchanged.
				m_successCodes = ValidateReturnCodes( value );
			}
		}

		/// <summary>
		/// Gets/Sets the failure codes.
		/// </summary>
		/// <value>The failure codes.</value>
		/// <exception cref="BrireRenException">A bad syntax has been detected in the return code specifications.</exception>
		public virtual string FailureCodes
		{
			get
			{
				return m_failureCodes;
			}
			set
			{
				m_failureCodes = ValidateReturnCodes( value );
			}
		}
		
		/// <summary>
		/// Gets/Sets whether a back ground task should be run once for each user that logs onto their computer.
		/// </summary>
		/// <returns>true if the background task is a per-user task, otherwise false.</returns>
		/// <remarks>This value should only be set to true when executing a BackgroundTask.</remarks>
		public virtual bool RunOnceForEachLoggedOnUser
		{
			get
			{
				return m_bRunOnceForEachLoggedOnUser;
			}
			set
			{
				m_bRunOnceForEachLoggedOnUser = value;
			}
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Validates the return codes.
		/// </summary>
		/// <param name="returnCodes">The return codes.</param>
		/// <returns>Return codes string.</returns>
		/// <exception cref="BrireRenException">The list of return codes contains a bad syntax.</exception>
		/// <remarks>Valid syntax examples: 1, 15, -10, 8, 25, 30-40, 0-15, -999-50</remarks>
		private string ValidateReturnCodes( string returnCodes )
		{
			// Accepts one code, or a range of two, each side optionally negative and with spaces
			// allowed between parts: "15", "-10", "30 - 40", "-999-50", "30--5". Anything else,
			// including three numbers, fails here before any parsing.
			Regex objRegex = new Regex(@"^\s*-?\d+\s*(-\s*-?\d+\s*)?$" );	// Digits, optionally with leading negative sign, optionally a -digits after.
			StringBuilder retVal = new StringBuilder();

			string trimmedRC = returnCodes.Trim();
			// Commas and semicolons both separate entries, and the result is rebuilt with ", "
			// only: " 1;30-40,," becomes "1, 30-40". A null argument fails at the Trim above with
			// NullReferenceException. An empty one returns an empty string.
			string[] rcStrings = trimmedRC.Split( new char[]{',',';'} );			// Get the codes into a nice list to process

			foreach ( string rcString in rcStrings )
			{
				// Only truly empty entries, from a doubled or trailing separator, are skipped. An
				// entry holding only spaces fails the pattern and throws.
				if ( rcString.Length == 0 )                                 // skip empty ones
					continue;
				if ( ! objRegex.IsMatch(rcString) )         // Match the digits syntax
				{
					throw new BrireRenException( string.Format(ResMgr.GetString("errCodesFormat"), rcString ) );
				}
				bool bStartFound = false;
				bool bEndFound = false;
				Int32 rcBegin = 0;					// Initialize to min value
				Int32 rcEnd = Int32.MaxValue;		// Initialize to max value

				// Splitting on '-' mixes range dashes with minus signs, and an empty piece means
				// the next number was negative. "-999-50" gives ["", "999", "50"], so the range is
				// -999 to 50. "30--5" gives ["30", "", "5"], so the range is 30 to -5.
				string[] parsedStrings = rcString.Split( new char[]{'-'} ); // Check for a negative in the start of a range.
				if ( parsedStrings.Length > 1 )     // been split => there was a - in the code 
				{
					for ( int i = 0; i < parsedStrings.Length; i ++ )	// Go through trying to convert string => integer
					{
						string subString = (string)parsedStrings.GetValue(i);
						try
						{
							subString = subString.Trim();
							if ( subString.Length == 0 )	// Empty string => the negative on the start of the range!
								continue;
						
							if ( bEndFound )
								throw new BrireRenException( string.Format(ResMgr.GetString("errCodesFormat"), rcString ) );  // already have our rng
						
							int tmpCode = 0;				// Will hold converted value
							String prevSubString = null;

							if ( i > 0 )					// Check for a - in the previous token
							{
								prevSubString = (string)parsedStrings.GetValue(i-1);
								prevSubString = prevSubString.Trim();
							}
							// A number that matches the pattern but does not fit in Int32 throws
							// here and is reported through the catch below as the same format
							// error.
							tmpCode = Int32.Parse( subString );

							if ( prevSubString != null && prevSubString.Length == 0 )
							{
								// The number is negated only when the piece before it is empty,
								// which happens only when a minus sign sat directly in front of
								// it.
								tmpCode *= -1;			// add the negative back on
							}
							if ( ! bStartFound )
							{
								rcBegin = tmpCode;
								bStartFound = true;
							}
							else
							{
								rcEnd = tmpCode;
								bEndFound = true;
							}
						}
						catch ( Exception )
						{
							// we want to capture this and return a nice format error message instead of message
							throw new BrireRenException( string.Format(ResMgr.GetString("errCodesFormat"), rcString ) );
						}
					}
				}
				// A lone negative code such as "-10" also splits into two pieces, but rcEnd stays
				// at Int32.MaxValue, so it never trips this check. Only a second number can.
				// "30--5" (30 to -5) is rejected here with errCodeRange.
				if ( parsedStrings.Length > 1 && rcEnd < rcBegin )
				{	// We have a complete range and the max is below the min, throw an exception we got bad syntax
					throw new BrireRenException( string.Format(ResMgr.GetString("errCodeRange"), rcString ) );
				}
				else // valid single code or range
				{
					// The trimmed entry text is stored, not the parsed numbers, so inner spacing
					// such as "30 - 40" is kept as written.
					if ( ! (retVal.Length > 0) ) // add the first one w/o the leading comma
						retVal.Append( rcString.Trim() );
					else	// Add each successive with the leading comma separators
						retVal.AppendFormat(", {0}", rcString.Trim() );

				}

			}	// End foreach string in the array
			return retVal.ToString();
		}

		/// <summary>
		/// A customization opportunity when a derived class object is saved to the database.
		/// </summary>
		/// <remarks>Derived classes should report their state to the datasource by using the current ItemContext. For example:
		/// <code>using( ItemContext context = ItemContext.Open() {;}</code> 
		/// </remarks>
		/// <param name="bExistingItem"><b>true</b> if the item already existed in the datasource, otherwise <b>false</b>.</param>
		protected override void OnSave( bool bExistingItem )
		{
			// Base item state is saved before the program row and its platform rows.
			base.OnSave(bExistingItem);
			SqlCommand cmd = null;

			try
			{
				using( DatabaseContext dbContext = DatabaseContext.GetContext() ) {
					cmd = (SqlCommand)dbContext.CreateCommand();

					// Add program policy related info
					cmd.CommandText ="RefreshSWDProgram";
					cmd.CommandType = CommandType.StoredProcedure;
					// Program ids are sent in brace form. The platform queries below send the same
					// text lowercased because they compare against Lower( ProgramId ).
					cmd.Parameters.AddWithValue( "@ProgramId", Guid.ToString("B") );
					cmd.Parameters.AddWithValue( "@PackageId", PackageGuid );
					cmd.Parameters.AddWithValue( "@Name", Name );
					cmd.Parameters.AddWithValue( "@Comment", Description );
					cmd.Parameters.AddWithValue( "@CommandLine", CommandLine );
					cmd.Parameters.AddWithValue( "@WorkingDirectory", WorkingDirectory );
					cmd.Parameters.AddWithValue( "@Size", Size );
					cmd.Parameters.AddWithValue( "@Duration", Duration );
					cmd.Parameters.AddWithValue( "@TerminateAfter", TerminateAfter );
					// @NotifyTimeout and @RunFor do not come from item state. They are the same
					// for every program.
					cmd.Parameters.Add("@NotifyTimeout", SqlDbType.Bit).Value = 0;
					cmd.Parameters.AddWithValue( "@Interactive", IsInteractive ? 1 : 0 );
					cmd.Parameters.AddWithValue( "@ExecutionContext", ProgramEnumUtils.GetExecutionContextString( ExecutionContext ) );
					cmd.Parameters.AddWithValue( "@UserName", UserName );
					cmd.Parameters.AddWithValue( "@UserDomain", UserDomain );
					cmd.Parameters.AddWithValue( "@Password", UserPassword );
					cmd.Parameters.AddWithValue( "@StartWindow", ProgramEnumUtils.GetStartWindowString( StartWindow ) );
					cmd.Parameters.AddWithValue( "@AfterRunAction", ProgramEnumUtils.GetActionAfterRunString( ActionAfterRun ) );
					cmd.Parameters.AddWithValue( "@RunFor", "First user who logs in" );
					cmd.Parameters.AddWithValue( "@CanRun", ProgramEnumUtils.GetRunRestrictionString( ProgramCanRun ) );
					cmd.Parameters.AddWithValue( "@MinConnSpeed", MinimumConnectionSpeed );
					cmd.Parameters.AddWithValue( "@AnyPlatform", AllowAnyPlatform ? 1 : 0 );
					cmd.Parameters.AddWithValue( "@OriginatorId", OriginatorID );
					/* Execute the SP */
					cmd.ExecuteNonQuery();

					// Platform rows are replaced only when the list has entries. With an empty
					// list, the existing rows for this program are left as they are.
					if ( SupportedPlatforms.Count > 0 )
					{
						cmd.CommandType = CommandType.Text;
						cmd.CommandText = "DELETE FROM SWDProgramPlatforms WHERE Lower( ProgramId ) = @ProgramId ";
						// The stored procedure's parameters must be removed before the command is
						// reused, or they would be sent along with the text queries.
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue( "@ProgramId", Guid.ToString("B").ToLower() );
						cmd.ExecuteNonQuery();

						StringBuilder insertString = new StringBuilder();
						insertString.Append( "INSERT INTO SWDProgramPlatforms ( PlatformId, ProgramId ) " );
						insertString.Append( "( SELECT PlatformId, @ProgramId " );
						insertString.Append( "FROM SWDSupportedPlatforms " );
						insertString.Append( "WHERE PlatformId IN ( " );
						// Ids are ints, so formatting them into the text yields only digits and
						// signs. With ids 3 and 7 the clause reads "IN ( 3 , 7 ) )". Ids absent
						// from SWDSupportedPlatforms are dropped by the SELECT without error.
						IEnumerator supportedPlatformIter = SupportedPlatforms.GetEnumerator();
						if ( supportedPlatformIter.MoveNext() )
							insertString.AppendFormat( "{0} ", (int)supportedPlatformIter.Current );
						while ( supportedPlatformIter.MoveNext() )
							insertString.AppendFormat( ", {0} ", (int)supportedPlatformIter.Current );
						insertString.Append( ") ) " );
						cmd.CommandText = insertString.ToString();
						cmd.ExecuteNonQuery();
					}
					

				}

				cmd = null;
			}
			catch ( Exception me )
			{
				// Log caught exception before rethrowing it
				string msg = string.Format( "{0} caught in {1}. Reason: {2}",
									me.GetType().ToString(), MethodInfo.GetCurrentMethod().Name, me.ToString() );
				// Logged, then rethrown with throw, so the caller still receives the original
				// exception and stack trace.
				EventLog.ReportError( msg, MethodInfo.GetCurrentMethod().ReflectedType.ToString() );
				throw;
			}
		}

		/// <summary>
		/// A customization opportunity when a derived class object is deleted from the database.
		/// </summary>
		/// <remarks>Derived classes should report their state to the datasource by using the current ItemContext. For example:
		/// <code>using( ItemContext context = ItemContext.Open() {;}</code>
		/// </remarks>
		protected override void OnDelete() 
		{
			// Try to open the database
			try 
			{ 
				using( DatabaseContext dbContext = DatabaseContext.GetContext() ) 
				{

					// The row is not removed. Only the current version (_Latest = 1) is marked -1,
					// and older versions are untouched. The id is compared as lowercased
					// brace-form text, matching OnSave.
					string commandString = @"
						UPDATE SWDProgram SET _Latest = -1 
						WHERE Lower( ProgramId ) = @ProgramGuid 
						AND _Latest = 1 
					";

					IDbCommand dbCommand = dbContext.CreateCommand(commandString);
					dbContext.AddParameter( dbCommand, "@ProgramGuid", DbType.String ).Value = Guid.ToString("B").ToLower();
					dbCommand.ExecuteNonQuery();
	
				}
			}
			catch ( Exception e ) 
			{ 
				string message = string.Format( "{0} caught in {1}. Reason: {2}",
									e.GetType().ToString(), MethodInfo.GetCurrentMethod().Name, e.ToString() );
				EventLog.ReportError( message );
				throw;
			}
			// Reached only if the update succeeded. On failure the exception is logged and
			// rethrown, and the base delete does not run.
			base.OnDelete();
		}

		/// <summary>
		/// A customization opportunity for derived class instances of Item and ManagementItem.
		/// Serialize this instance to Xml. Derived classes should implement this function to
		/// add the Xml tags that describe their state. Derived classes should be sure to call
		/// OnToXml() in their base Item classes to assure all state information is serialized.
		/// </summary>
		/// <param name="xmlBuilder">An XmlTextWriter instance. Add Xml tags to this object.</param>
		protected override void OnToXml( XmlTextWriter xmlBuilder )
		{
			// The element names written here are the ones OnFromXml reads back. Renaming one on
			// either side loses that value on a round trip.
			base.OnToXml(xmlBuilder);

			try
			{
				// Add driver package Guid
				xmlBuilder.WriteElementString( "packageGuid", PackageGuid.ToString("B") );

				// Add originator type info
				xmlBuilder.WriteElementString( "originatorType", OriginatorType );

				// Add the estimated information
				xmlBuilder.WriteElementString( "estimatedSize", Size.ToString() );
				xmlBuilder.WriteElementString( "estimatedDuration", Duration.ToString() );

				// Add the info that has never been available before in the Xml
				xmlBuilder.WriteElementString( "terminateAfter", TerminateAfter.ToString() );
				xmlBuilder.WriteElementString( "forceRestart", ForceRestart ? "true" : "false" );
				xmlBuilder.WriteElementString( "maximumRestartDeferal", MaximumRestartDeferal.ToString() );
				xmlBuilder.WriteElementString( "successCodes", SuccessCodes );
				xmlBuilder.WriteElementString( "failureCodes", FailureCodes );
				xmlBuilder.WriteElementString( "runOnceForEachLoggedOnUser", RunOnceForEachLoggedOnUser ? "true" : "false" );

				// Add the run environment information
				xmlBuilder.WriteStartElement( "executionEnvironment" );
				xmlBuilder.WriteAttributeString( "executionContext", ProgramEnumUtils.GetExecutionContextString( ExecutionContext ) );
				xmlBuilder.WriteAttributeString( "userName", m_sUserName );
				xmlBuilder.WriteAttributeString( "userDomain", m_sUserDomain );
				xmlBuilder.WriteAttributeString( "userPassword", m_sUserPassword );
				xmlBuilder.WriteAttributeString( "interactive", m_bIsInteractive ? "true" : "false" );
				xmlBuilder.WriteAttributeString( "canRunWhen", ProgramEnumUtils.GetRunRestrictionString( ProgramCanRun ) );
				xmlBuilder.WriteAttributeString( "startWindow", ProgramEnumUtils.GetStartWindowString( StartWindow ) );
				xmlBuilder.WriteAttributeString( "minConnectionSpeed", MinimumConnectionSpeed.ToString() );
				xmlBuilder.WriteEndElement();

				// Add the command line
				xmlBuilder.WriteStartElement( "commandLine" );
				// WriteCData keeps characters like < and & unescaped. It throws ArgumentException
				// if the text contains "]]>", which the catch below wraps in BrireRenException.
				xmlBuilder.WriteCData( CommandLine );
				xmlBuilder.WriteEndElement();

				// Add the working directory
				xmlBuilder.WriteStartElement( "workingDirectory" );
				xmlBuilder.WriteCData( WorkingDirectory );
				xmlBuilder.WriteEndElement();

				// Add after execution info
				xmlBuilder.WriteStartElement( "afterExecution" );
				xmlBuilder.WriteAttributeString( "action", ProgramEnumUtils.GetActionAfterRunString( ActionAfterRun ) );
				xmlBuilder.WriteEndElement();

				// Add the supported platforms
				xmlBuilder.WriteStartElement( "supportedPlatforms" );
				xmlBuilder.WriteAttributeString( "allowAnyPlatform", AllowAnyPlatform ? "true" : "false" );
				foreach( int platformId in SupportedPlatforms )
					xmlBuilder.WriteElementString( "supportedPlatform", platformId.ToString() );
				xmlBuilder.WriteEndElement();

			}
			catch( Exception e )
			{
				throw new BrireRenException( "Unable to build the Xml encoding from the ProgramItem.", e );
			}
		}

		/// <summary>
		/// A customization opportunity for derived class instances of Item and ManagementItem.
		/// Deserialize Xml into this instance. Derived classes should implement this function to
		/// extract the tags that describe their state from the given Xml node. Derived classes should be sure to call
		/// OnFromXml() in their base Item classes to assure all state information is deserialized.
		/// </summary>
		/// <param name="itemNode">An Xml node containing information. Typically the information
		/// was generated by calls to OnToXml().</param>
		/// <remarks>The itemNode parameter is an 'Item' and should not have leading whitespace.</remarks>
		protected override void OnFromXml( XmlNode itemNode )
		{
			base.OnFromXml(itemNode);
			XmlElement xmlElement = null;

			try
			{
				// Parse the supported platforms
				AllowAnyPlatform = StringUtils.IsTrueText( XmlUtils.GetXmlNodeText( itemNode, "supportedPlatforms/@allowAnyPlatform", "true" ) );
				// Cleared first, so loading into an existing item replaces its platform list
				// rather than appending to it. Non-numeric entries are skipped.
				SupportedPlatforms.Clear();
				XmlNodeList platformNodelist = itemNode.SelectNodes( "supportedPlatforms/supportedPlatform" );
				foreach ( XmlNode platformNode in platformNodelist ) 
					if ( StringUtils.IsNumeric( platformNode.InnerText ) )
						SupportedPlatforms.Add( int.Parse( platformNode.InnerText ) );

				// Parse the execution environment
				xmlElement = (XmlElement)itemNode.SelectSingleNode( "executionEnvironment" );
				// executionEnvironment is required. Its absence throws ApplicationException, which
				// the general catch below wraps in BrireRenException with errFromXML.
				if ( xmlElement != null )
				{
					ExecutionContext     = ProgramEnumUtils.GetExecutionContextEnum( xmlElement.GetAttribute( "executionContext" ) );
					UserName             = xmlElement.GetAttribute( "userName" );
					UserDomain           = xmlElement.GetAttribute( "userDomain" );
					UserPassword         = xmlElement.GetAttribute( "userPassword" );
					IsInteractive        = StringUtils.IsTrueText( xmlElement.GetAttribute( "interactive" ) );
					ProgramCanRun        = ProgramEnumUtils.GetRunRestrictionEnum( xmlElement.GetAttribute( "canRunWhen" ) );
					StartWindow          = ProgramEnumUtils.GetStartWindowEnum( xmlElement.GetAttribute( "startWindow" ) );
					string minConnSpeed  = xmlElement.GetAttribute( "minConnectionSpeed" );
					if ( StringUtils.IsNumeric( minConnSpeed ) )
						MinimumConnectionSpeed = Convert.ToInt32( minConnSpeed );
				}
				else
					throw new ApplicationException( string.Format( ResMgr.GetString("errInvalidXmlNode"), "executionEnvironment" ) );
				
				// Parse the command line
				m_originatorType = XmlUtils.GetXmlNodeText( itemNode, "originatorType", "NS" );
				// The originator type above is assigned to the field because OriginatorType has no
				// setter. The command line and directory go through their trimming setters.
				CommandLine = XmlUtils.GetXmlNodeText( itemNode, "commandLine" );
				WorkingDirectory = XmlUtils.GetXmlNodeText( itemNode, "workingDirectory" );

				// Parse after run action
				ActionAfterRun = ProgramEnumUtils.GetActionAfterRunEnum( XmlUtils.GetXmlNodeText( itemNode, "afterExecution/@action", "No Action" ) );

				// Parse all the previously unavailable parts of the Xml
				PackageGuid                = new Guid( XmlUtils.GetXmlNodeText( itemNode, "packageGuid", Guid.Empty.ToString() ) );
				ForceRestart               = StringUtils.IsTrueText( XmlUtils.GetXmlNodeText( itemNode, "forceRestart", "false" ) );
				// Success and failure codes are revalidated. A syntax error there is already a
				// BrireRenException, so it passes through the first catch without being wrapped.
				SuccessCodes               = XmlUtils.GetXmlNodeText( itemNode, "successCodes" );
				FailureCodes               = XmlUtils.GetXmlNodeText( itemNode, "failureCodes" );
				RunOnceForEachLoggedOnUser = StringUtils.IsTrueText( XmlUtils.GetXmlNodeText( itemNode, "runOnceForEachLoggedOnUser", "false" ) );

				// Parse the estimated disk size and estimated time for all the user to complete their task
				string estSize = XmlUtils.GetXmlNodeText( itemNode, "estimatedSize" );
				// An absent or non-numeric size, duration, termination time or deferral leaves the
				// current value unchanged instead of failing.
				if ( StringUtils.IsNumeric( estSize ) )
					Size = Convert.ToInt32( estSize );
				string estDur = XmlUtils.GetXmlNodeText( itemNode, "estimatedDuration" );
				if ( StringUtils.IsNumeric( estDur ) )
					Duration = Convert.ToInt32( estDur );
				string terAfter = XmlUtils.GetXmlNodeText( itemNode, "terminateAfter" );
				if ( StringUtils.IsNumeric( terAfter ) )
					TerminateAfter = Convert.ToInt32( terAfter );
				string maxRestartDef = XmlUtils.GetXmlNodeText( itemNode, "maximumRestartDeferal", "60" );
				if ( StringUtils.IsNumeric( maxRestartDef ) )
					MaximumRestartDeferal = Convert.ToInt32( maxRestartDef );
			}
			catch ( BrireRenException )
			{
				// Propagate
				throw;
			}
			catch( Exception e )
			{
				throw new BrireRenException( string.Format( ResMgr.GetString("errFromXML"), e.Message ), e );
			}
		}

		/// <summary>
		/// Deserialize the given legacy program with the given GUID from the database into this Item instance.
		/// </summary>
		/// <param name="programGuid">The GUID of a legacy program in the database we are building an 
		/// Item. This GUID may come from SWDProgram.ProgramId, SWDPackageProgram.ProgramId, 
		/// and possibly some other single-use legacy program tables.</param>
		/// <exception cref="NotSupportedException">Always thrown.</exception> 
		[Obsolete( "5_5 upgrade is not supported.  This function has been changed to throw an exception.", false )]
		public void FromLegacyDatabase( Guid programGuid )
		{
			throw new NotSupportedException( "5_5 upgrade is not supported." );
		}

		/// <summary>
		/// Deserialize the program definition from the given XmlElement.
		/// </summary>
		/// <param name="programElem">An XmlElement instance containing information.</param>
		/// <param name="packageGuid">The GUID of the package this program belongs to.</param>
		/// <exception cref="NotSupportedException">Always thrown.</exception> 
		[Obsolete( "5_5 item xml is not supported.  This function has been changed to throw an exception.", false )]
		public void FromLegacyXml( XmlElement programElem, Guid packageGuid )
		{
			throw new NotSupportedException( "5_5 item xml is not supported." );
		}

		#endregion

		#region "LegacyTask compatability"
		/// <summary>
		/// Save the state of this class instance in the given xml stream.
		/// This instance can be serialized back into an instance using RestoreFromXml.
		/// </summary>
		/// <param name="xmlBuilder">The Xml serialization stream.</param>
		protected override void OnSaveState( XmlTextWriter xmlBuilder )
		{
			EventLog.ReportVerbose( string.Format( "OnSaveState for Item \"{0}\"", Name ) );

			// Everything, including the base state, is nested inside programPolicy. OnRestoreState
			// reads these names as direct children of the element it is given.
			xmlBuilder.WriteStartElement( "programPolicy" ); // BEGIN programPolicy
			{
				base.OnSaveState( xmlBuilder );
				xmlBuilder.WriteElementString( "terminateAfter", m_terminateAfter.ToString() );
				// Add the info that has never been available before in the Xml
				xmlBuilder.WriteElementString( "eStartWindow", m_eStartWindow.ToString() );
				// Enums are written by member name and read back with a case-insensitive
				// Enum.Parse, so renaming an enum member breaks restoring saved state.
				xmlBuilder.WriteElementString( "eActionAfterRun", m_eActionAfterRun.ToString() );
				xmlBuilder.WriteElementString( "eRunRestriction", m_eRunRestriction.ToString() );
				xmlBuilder.WriteElementString( "eExecutionContext", m_eExecutionContext.ToString() );
				xmlBuilder.WriteElementString( "sUserDomain", m_sUserDomain );
				xmlBuilder.WriteElementString( "sUserName", m_sUserName );
				xmlBuilder.WriteElementString( "sUserPassword", m_sUserPassword );
				xmlBuilder.WriteElementString( "minConnectionSpeed", m_minConnectionSpeed.ToString() );
				// bool.ToString writes "True" or "False", which Convert.ToBoolean reads back.
				xmlBuilder.WriteElementString( "bForceRestart", m_bForceRestart.ToString() );
				xmlBuilder.WriteElementString( "maxRestartDeferal", m_maxRestartDeferal.ToString() );
				xmlBuilder.WriteElementString( "runOnceForEachLoggedOnUser", m_bRunOnceForEachLoggedOnUser.ToString() );
			}
			xmlBuilder.WriteEndElement(); //END programPolicy
		}

		/// <summary>
		/// Deserialize LegacyTask class instance from the given Xml.
		/// </summary>
		/// <param name="restoreXmlElement">XmlElement instance containing the serialized Xml.</param>
		protected override void OnRestoreState( XmlElement restoreXmlElement )
		{
			// Unlike OnFromXml, every element is required here: a missing one makes
			// SelectSingleNode return null and throws NullReferenceException. Values are assigned
			// to fields, bypassing the setters, so strings are not trimmed.
			EventLog.ReportVerbose( string.Format( "OnRestoreState for Item \"{0}\"", Name ) );

            // Populate ManagementItem data
            base.OnRestoreState( restoreXmlElement );

			// BEGIN programPolicy
			// Restore LegacyTask.m_terminateAfter
			m_terminateAfter = Convert.ToInt32( restoreXmlElement.SelectSingleNode( "terminateAfter" ).InnerText );

			// Restore LegacyTask.eStartWindow
			m_eStartWindow = (StartWindow)Enum.Parse( typeof(StartWindow), restoreXmlElement.SelectSingleNode( "eStartWindow" ).InnerText, true );

			// Restore LegacyTask.eActionAfterRun
			m_eActionAfterRun = (ActionAfterRun)Enum.Parse( typeof(ActionAfterRun), restoreXmlElement.SelectSingleNode( "eActionAfterRun" ).InnerText, true );

			// Restore LegacyTask.eRunRestriction
			m_eRunRestriction = (RunRestriction)Enum.Parse( typeof(RunRestriction), restoreXmlElement.SelectSingleNode( "eRunRestriction" ).InnerText, true );

			// Restore LegacyTask.eExecutionContext
			m_eExecutionContext = (ExecutionContext)Enum.Parse( typeof(ExecutionContext), restoreXmlElement.SelectSingleNode( "eExecutionContext" ).InnerText, true );

			// Restore LegacyTask.sUserDomain
			m_sUserDomain = restoreXmlElement.SelectSingleNode( "sUserDomain" ).InnerText;

			// Restore LegacyTask.sUserName
			m_sUserName = restoreXmlElement.SelectSingleNode( "sUserName" ).InnerText;

			// Restore LegacyTask.sUserPassword
			m_sUserPassword = restoreXmlElement.SelectSingleNode( "sUserPassword" ).InnerText;

			// Restore LegacyTask.fMinConnectionSpeed
			m_minConnectionSpeed = Convert.ToInt32( restoreXmlElement.SelectSingleNode( "minConnectionSpeed" ).InnerText );

			// Restore LegacyTask.m_bForceRestart
			m_bForceRestart = Convert.ToBoolean( restoreXmlElement.SelectSingleNode( "bForceRestart" ).InnerText );

			// Restore LegacyTask.m_maxRestartDeferal
			m_maxRestartDeferal = Convert.ToInt32( restoreXmlElement.SelectSingleNode( "maxRestartDeferal" ).InnerText );

			// Restore LegacyTask.m_bRunOnceForEachLoggedOnUser
			m_bRunOnceForEachLoggedOnUser = Convert.ToBoolean( restoreXmlElement.SelectSingleNode( "runOnceForEachLoggedOnUser" ).InnerText );

			// END programPolicy
		}

		#endregion

		#region Item interface

		/// <summary>
		/// Gets the GUIDs of other items that are required by this Item instance.
		/// Most items are not dependent on any other items, e.g. PackageGuids.
		/// Dependent items are needed by the caller to resolve dependencies.
		/// </summary>
		/// <returns>A GuidCollection of all the Guids.</returns>
        public override Brareza.Common.GuidCollection GetDependentItems()
		{
			Brareza.Common.GuidCollection guids = base.GetDependentItems();
			// An empty guid means there is no parent package, so nothing is added. The Contains
			// check keeps the package from being listed twice when the base already returned it.
			if( PackageGuid != Guid.Empty )
			{
				if( guids.Contains(PackageGuid) == false )
				{
					guids.Add( PackageGuid );
				}
			}
			return guids;
		}
		#endregion
	}
}
