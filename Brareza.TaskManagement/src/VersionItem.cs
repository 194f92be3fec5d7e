/*
 * Keeps a numbered history of an item's version-specific state (name, description and an XML blob
 * rooted at vItem) alongside the item's ordinary state. Loading reads one version row, lets the
 * base item load its own state, then applies the version's name, description and XML on top.
 * Saving and importing compare the current values with a snapshot of what was last stored and
 * write a new version row only when they differ, unless a per-thread switch makes the save
 * overwrite the current row instead. Export writes the full version history as XML, and import
 * deletes the stored history and rebuilds it from those elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Common.Collections.Generic;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Data;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Logging;

using Brareza.Diagnostics.Utility;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Serialization;

using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;

using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.Exceptions;
using Brareza.TaskManagement.ServerTasks;

using Brareza.Database;

namespace Brareza.TaskManagement
{
	[Guid( "6a6051c4-744c-4318-9303-d5d748bb0960" )]
	public class VersionItem : VersionItemBase, IItemVersion
	{
		/// <summary>
		/// Category name passed to the code profiler and the event log by every method here.
		/// </summary>
		const string LogCategory = "VersionItem";

		// Version Item Members		
		protected ItemVersionGuid m_versionGuid = new ItemVersionGuid();
		/// <summary>
		/// Version number of the loaded row; -1 means no version has been loaded yet, and Load uses
		/// that value to decide whether to fetch the latest version.
		/// </summary>
		protected int m_version = -1;

		/// <summary>
		/// Who saved the loaded version and when; set from the database row, from an imported
		/// version element or from a successful SaveVersion.
		/// </summary>
		protected string m_versionModifiedBy = String.Empty;
		protected DateTime m_versionModifiedDate = DateTime.Now;

		/// <summary>
		/// Version-level name and description; the Name and Description setters write here as well
		/// as to the base item, and an empty value means the base item's own value is kept on load.
		/// </summary>
		protected string m_versionName = string.Empty;
		protected string m_versionDescription = string.Empty;
		
		/// <summary>
		/// Set at the end of a row load; with non-default load flags a second load into the same
		/// object throws.
		/// </summary>
		protected bool m_bIsLoaded = false;
		/// <summary>
		/// True only while Import is running, so OnSave skips writing a version while the base
		/// import saves the item.
		/// </summary>
		protected bool m_bIsImporting = false;

		/// <summary>
		/// Snapshot of the version XML, name and description last read from or committed to the
		/// database; HasVersionSpecificInformationChanged compares against these, and Clone clears
		/// them.
		/// </summary>
		string _lastVersionXml = string.Empty;

		string _latestVersionName = string.Empty;
		string _latestVersionDescription = string.Empty;

		/// <summary>
		/// Each thread has its own flag; when set on the current thread, SaveVersion overwrites the
		/// current version row instead of adding a new one.
		/// </summary>
		[ThreadStatic()]
		internal static bool IsVersioningDisabled = false;

		#region Operations / Static Methods

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
		public static IItemVersion GetVersion( ItemVersionGuid versionGuid )
		{
			// Non-strict lookup; the strict flag is only passed on to the cache.
			return GetVersion( versionGuid, false );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
		internal static IItemVersion GetVersion( ItemVersionGuid versionGuid, bool strict )
		{
			// A null GUID yields null without consulting the cache.
			if ( versionGuid == null )
			{
				return null;
			}

			return ItemVersionCache.GetItemVersion( versionGuid.Guid, strict );
		}


		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
		public static IItemVersion GetVersion( NSItemGuid itemGuid )
		{

			// Looks up by item GUID rather than by version GUID.
			return ItemVersionCache.GetItemVersion( itemGuid.Guid );
		}


		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
		public static IItemVersion LoadItemVersion( ItemVersionGuid itemVersionGuid )
		{
			// Loads through the version cache rather than reading the database directly.
			return ItemVersionCache.LoadVersion( itemVersionGuid );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
		public static ItemVersionGuid GetLatestVersionForVersion( ItemVersionGuid itemVersionGuid )
		{
			// Asks the database which version GUID is newest for the item owning the given
			// version; the returned GUID is wrapped as a version GUID.
			Guid latestVersionGuid 
				= DatabaseAbilities.ExecuteScalarGuid( CommandType.StoredProcedure
				, "tmSelectLatestVersionGuid"
				, "@VersionGuid", itemVersionGuid.SafeGuid()
				);
			return ItemVersionGuid.CreateItemVersionGuid( latestVersionGuid );
		}

		/// <summary>
		/// Fallback used when a version GUID is not found: loads the latest version (-1) of the
		/// item whose GUID is given, and returns normally if that works.
		/// </summary>
		protected void LoadVersionAsLatestForItem( ItemVersionNotFoundException tnfe, NSItemGuid itemGuid )
		{
			
			// On failure the warning is logged and a not-found exception is thrown with the
			// original not-found exception as its inner exception.
			try
			{
				LoadVersion( itemGuid, -1 );
			}
			catch( Exception innerEx )
			{
				EventLog.ReportException( EventLog.SEVERITY_WARNING, "Error loading latest version for item GUID: " + itemGuid, innerEx );

				// Let's throw the ItemVersionNotFoundException in terms of what
				// was happening in the higher scope.  If we were unable to find the version
				// by GUID, then we just need to pass along the orginal exception, albeit with some
				// lower-level exceptions attached.
				throw new ItemVersionNotFoundException( "Unable to find version by searching for latest by item GUID.", ItemVersionGuid.CreateItemVersionGuid( itemGuid ), tnfe );
			}
		}


		#endregion

		#region Base Overrides

		/// <summary>
		/// Version items may be kept in the item cache.
		/// </summary>
		public override bool IsCacheable
		{
			get { return true; }
		}

		#endregion

		#region Object Members
		public int Version
		{
			get { return m_version; }
		}

		public ItemVersionGuid VersionGuid
		{
			get { return m_versionGuid; }
		}

		/// <summary>
		/// For log text: "'Name' (item guid, version guid)".
		/// </summary>
		public string NameGuidVersion()
		{
			return "'" + (!string.IsNullOrEmpty(Name) ? Name : "<unknown name>") + "' (" + Guid + ", " + m_versionGuid + ")";
		}

		public string VersionModifiedBy
		{
			get { return m_versionModifiedBy; }
		}

		public DateTime VersionModifiedDate
		{
			get { return m_versionModifiedDate; }
		}

		public string VersionName
		{
			get { return m_versionName; }
		}

		public string VersionDescription
		{
			get { return m_versionDescription; }
		}
		#endregion

		#region Loading Methods
		/// <summary>
		/// Loads the version with the given GUID; if no row exists, the GUID is treated as an item
		/// GUID and that item's latest version is loaded instead.
		/// </summary>
		public virtual void LoadVersion( ItemVersionGuid versionGuid )
		{
			using ( CodeProfiler profiler = CodeProfiler.StartProfiling( LogCategory, "LoadVersion" ) )
			{
				if ( profiler != null )
				{
					profiler.AttachNotNull( "itemGuid", versionGuid );
				}

				try
				{
					// The current culture name is passed so the procedure can return
					// culture-specific text.
					DataTable dt = DatabaseAbilities.ExecuteDataTable( CommandType.StoredProcedure,
																	   "spLoadItemVersion",
																	   "@versionGuid",
																	   versionGuid.SafeGuid(),
																	   "@Culture",
																	   CultureInfo.CurrentCulture.Name );

					// An empty result is turned into a not-found exception so the catch below can
					// try the item-GUID fallback.
					if ( dt == null || dt.Rows.Count <= 0 )
					{
						throw new ItemVersionNotFoundException( "Unable to find version in the database, query is empty", versionGuid );
					}

					LoadVersion( dt.Rows[0] );

				}
				catch ( ItemVersionNotFoundException ivnfe )
				{
					// Exceptions thrown from this handler, including the fallback's not-found
					// exception, leave the method unwrapped; the general catch below only wraps
					// failures from the try block.
					LoadVersionAsLatestForItem( ivnfe, NSItemGuid.CreateNSItemGuid( versionGuid ) );
				}
				catch ( Exception ex )
				{
					// Any other failure, such as a database error or bad XML in the row, is
					// wrapped with the version GUID in braces format.
					throw new Exception( "Unable to load version " + versionGuid.ToString( "B" ), ex );
				}
			}
		}

		/// <summary>
		/// Loads a specific version of an item; a version of -1 is how Load and the fallback
		/// request the latest one.
		/// </summary>
		public void LoadVersion( NSItemGuid guid, int version )
		{

			using ( CodeProfiler profiler = CodeProfiler.StartProfiling( LogCategory, "LoadVersionNS" ) )
			{
				if( profiler != null )
				{
					profiler.AttachNotNull( "itemGuid", guid );

					profiler.Attach( "version", version );
				}

				DataTable dt = DatabaseAbilities.ExecuteDataTable( CommandType.StoredProcedure,
				                                                   "spLoadItemByGuidAndVersion",
				                                                   "@itemGuid",
				                                                   guid.SafeGuid(),
				                                                   "@Culture",
				                                                   CultureInfo.CurrentCulture.Name,
				                                                   "@version",
				                                                   version );

				// No row throws a not-found exception carrying the item GUID converted to a
				// version GUID.
				if ( dt == null || dt.Rows.Count <= 0 )
					throw new ItemVersionNotFoundException( String.Format( "Unable to load item {0} version {1}", guid, version ), ItemVersionGuid.CreateItemVersionGuid( guid ) );

				LoadVersion( dt.Rows[0] );
			}
		}

		/// <summary>
		/// Fills the version fields from one row, then loads the base item by its GUID, then
		/// overlays version-specific values; the order matters because base.Load would otherwise
		/// replace the version's name and description.
		/// </summary>
		protected virtual void LoadVersion( DataRow dr )
		{
			// Reloading is refused only when already loaded and the load flags are not Default.
			if ( m_bIsLoaded && ( ItemLoadFlags != ItemLoadFlags.Default ) )
				throw new Exception( "There is already a version loaded into this object. You cannot re-load into the same object." );

			// Load the version specific information

			_lastVersionXml = dr["State"].ToString();

			// The snapshot fields get the same values as the live fields, so a freshly loaded
			// object reports no changes until something is edited.
			_latestVersionName = m_versionName = dr["Name"].ToString();
			_latestVersionDescription = m_versionDescription = dr["Description"].ToString();
			m_versionModifiedBy = dr["ModifiedBy"].ToString();
			// The stored version GUID replaces whatever the object held before.
			m_versionModifiedDate = Convert.ToDateTime( dr["ModifiedDate"] );
			m_version = Convert.ToInt32( dr["Version"] );
			m_versionGuid = new ItemVersionGuid( (Guid)dr["VersionGuid"] );

			// Save these vars out
			Guid id = (Guid)dr["ItemGuid"];

			// Let the item load its overall state
			base.Load( id );

			// Only non-empty version names and descriptions override the base item's values; the
			// base setters are used, so m_versionName is not touched again.
			if ( String.Empty != m_versionName )
				base.Name = m_versionName;

			// The description follows the same rule as the name: an empty version description
			// keeps the base item's value.
			if ( String.Empty != m_versionDescription )
				base.Description = m_versionDescription;

			// Let the Task load state specific items
			FromVersionXml( _lastVersionXml );

			// Set last, so a failure earlier in the load leaves the object marked as not loaded.
			m_bIsLoaded = true;
		}

		/// <summary>
		/// Logs a warning with the current stack trace and returns an empty string without reading
		/// the reader.
		/// </summary>
		[Obsolete( "This function is no longer called." )]
		protected virtual string LoadVersion( SqlDataReader reader )
		{
			EventLog.ReportWarning( "Obsolete function called.\n" + Environment.StackTrace );

			return String.Empty;
		}

		#endregion

		#region Versioning Methods

		/// <summary>
		/// Serializes version state by wrapping whatever OnToVersionXml writes in a vItem root
		/// element, the root FromVersionXml requires.
		/// </summary>
		protected virtual string ToVersionXml()
		{
			using( CodeProfiler.StartProfiling( LogCategory, "ToVersionXml" ) )
			{
				return XmlFormatOps.ToXml( this.OnToVersionXml, "vItem", false );
			}
		}

		/// <summary>
		/// Parses stored version XML and hands its vItem root to OnFromVersionXml.
		/// </summary>
		protected virtual void FromVersionXml( string itemStateXml )
		{
			using ( CodeProfiler.StartProfiling( LogCategory, "FromVersionXml" ) )
			{
				XmlDocument xd = new XmlDocument();
				// Malformed XML throws from LoadXml; it is not caught here.
				xd.LoadXml( itemStateXml );

				XmlNode itemNode = xd.SelectSingleNode( "/vItem" );
				// Well-formed XML with another root element is rejected with the XML text in the
				// message.
				if ( itemNode == null )
				{
					throw new Exception( "The xml for this version item is invalid: " + itemStateXml );
				}

				try
				{
					// Errors raised by the subclass while applying state are logged and swallowed,
					// so the load still completes.
					OnFromVersionXml( itemNode );
				}
				catch ( Exception e )
				{
					Brareza.NS.Logging.EventLog.ReportException( "An unhandled exception occurred while loading version for: " + Brareza.NS.ItemManagement.Item.ToString( this ), e );
				}
			}
		}

		/// <summary>
		/// Hook for subclasses to read their version-specific state; the base reads nothing.
		/// </summary>
		protected virtual void OnFromVersionXml( XmlNode itemNode )
		{

		}

		/// <summary>
		/// Hook for subclasses to write version-specific state inside vItem; with nothing written
		/// the state is an empty vItem element.
		/// </summary>
		protected virtual void OnToVersionXml( XmlTextWriter xmlBuilder )
		{
			// Task doesn't currently need to serialize anything
		}

		/// <summary>
		/// Writes one version row in its own transaction: an update of the current row when
		/// versioning is disabled on this thread and a version GUID is already set, otherwise an
		/// insert under the given GUID or a new random one.
		/// </summary>
		protected void SaveVersion( string versionStateXml, ItemVersionGuid versionGuid )
		{
			bool updateInPlace = VersionItem.IsVersioningDisabled && !m_versionGuid.IsEmpty();
			if ( updateInPlace )
			{
				versionGuid = m_versionGuid;
			}
			else if ( versionGuid.IsNullOrEmpty() )
			{
				versionGuid = new ItemVersionGuid( Guid.NewGuid() );
			}

			// Commit happens only after the output version number is checked; any failure rolls
			// back and is rethrown wrapped with the current version GUID and number.
			using( AdminDatabaseContext ctx = AdminDatabaseContext.GetContext( true, IsolationLevel.ReadCommitted ) )
			{
				try
				{
					using ( SqlCommand cmd = (SqlCommand)ctx.CreateCommand() )
					{
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.CommandText = updateInPlace ? "spUpdateItemVersionData" : "spInsertItemVersionData";
	
						// A missing authentication name is stored as an empty string.
						string modifiedBy = SecurityContextManager.GetAuthenticationNameFromContext();
	
						if ( modifiedBy == null )
						{
							modifiedBy = String.Empty;
						}
	
						// Passing through SqlDateTime rounds the time to SQL datetime precision,
						// so the value kept in m_versionModifiedDate is the same as the stored
						// one.
						DateTime now = new SqlDateTime( DateTime.Now ).Value;
						string name = this.m_versionName;
						string description = this.m_versionDescription;
	
						#region Check text, trimming as necessary
						// Long text is cut rather than rejected: a 300-character name is stored as
						// its first 250 characters, and a 1200-character description as its first
						// 1000.
						if ( name.Length > 250 )
						{
							name = name.Substring( 0, 250 );
						}
	
						if ( description.Length > 1000 )
						{
							description = description.Substring( 0, 1000 );
						}
						#endregion
	
						// The item GUID is sent only for inserts; an update identifies the row by
						// version GUID alone.
						if ( !updateInPlace )
						{
							cmd.Parameters.Add( "@ItemGuid", SqlDbType.UniqueIdentifier ).Value = this.Guid;
						}
						cmd.Parameters.Add( "@VersionGuid", SqlDbType.UniqueIdentifier ).Value = ( versionGuid.SafeGuid() );
						cmd.Parameters.Add( "@State", SqlDbType.NText ).Value = versionStateXml;
						cmd.Parameters.Add( "@Name", SqlDbType.NVarChar ).Value = name;
						cmd.Parameters.Add( "@Description", SqlDbType.NVarChar ).Value = description;
						cmd.Parameters.Add( "@ModifiedBy", SqlDbType.NVarChar ).Value = modifiedBy;
						cmd.Parameters.Add( "@ModifiedDate", SqlDbType.DateTime ).Value = now;
	
						// The procedure reports the resulting version number through this output
						// parameter.
						SqlParameter verParam = cmd.Parameters.Add( "@Version", SqlDbType.Int );
						verParam.Direction = ParameterDirection.Output;
	
						cmd.ExecuteNonQuery();
	
						// A returned -1 is treated as a failed insert; the exception is raised
						// inside the try, so the transaction is rolled back.
						if ( -1 == (int)verParam.Value )
						{
							throw new Exception( "An error occurred while inserting a new version, the version is -1" );
						}
	
						// The in-memory version fields change before the commit, while the
						// snapshots below change only after it.
						this.m_version = (int)verParam.Value;
						this.m_versionGuid = versionGuid;
						this.m_versionModifiedBy = modifiedBy;
						this.m_versionModifiedDate = now;
					}
	
					ctx.Commit();

					// Updating the snapshots makes the next HasVersionSpecificInformationChanged
					// report no change for these values.
					_lastVersionXml = versionStateXml;
					_latestVersionName = m_versionName;
					_latestVersionDescription = m_versionDescription;
				}
				catch ( Exception e )
				{
					ctx.Rollback();

					throw new Exception( "Unable to save this version - current version Guid: " + this.VersionGuid.ToString( "B" ) + " current version: " + this.Version, e );
				}
			}			
		}

		/// <summary>
		/// Saves under an automatically chosen version GUID.
		/// </summary>
		protected void SaveVersion( string versionStateXml )
		{
			SaveVersion( versionStateXml, null );
		}

		#endregion

		#region Item Overrides
		/// <summary>
		/// Setting the name also records it as the version name, so a rename counts as a version
		/// change on the next save.
		/// </summary>
		public override string Name
		{
			get
			{
				return base.Name;
			}

			set
			{
				m_versionName = value;

				base.Name = m_versionName;
			}
		}

		/// <summary>
		/// Setting the description also records it as the version description, with the same effect
		/// on change detection.
		/// </summary>
		public override string Description
		{
			get
			{
				return base.Description;
			}

			set
			{
				m_versionDescription = value;

				base.Description = m_versionDescription;
			}
		}

		/// <summary>
		/// Adds only profiling around the base XML load.
		/// </summary>
		protected override void OnFromXml( XmlNode itemNode )
		{
			using ( CodeProfiler.StartProfiling( LogCategory, "OnFromXml" ) )
			{
				base.OnFromXml( itemNode );
			}
		}

		/// <summary>
		/// Replaces the item's whole stored version history with the given version elements inside
		/// one transacted call that retries on deadlock.
		/// </summary>
		protected virtual void ImportVersionNodes( XmlNodeList versionNodes )
		{
			// Delete them all
			using( CodeProfiler profiler = CodeProfiler.StartProfiling( LogCategory, "ImportVersionNodes" ) )
			{
				if ( profiler != null )
				{
					profiler.AttachCount( "versionNodesCount", versionNodes, false );
				}

				AdminDatabaseContext.PerformTransactedDeadlockRetry( delegate( IDatabaseContext ctx )
				{
					// All existing version rows for this item are deleted before any element is
					// inserted.
					DatabaseAbilities.ExecuteNonQuery( CommandType.StoredProcedure,
													   "spDeleteItemVersionData",
													   "@ItemGuid", this.Guid );

					// Now, let's import them from XML
					foreach ( XmlNode versionNode in versionNodes )
					{
						// Each element's guid attribute becomes the version GUID of the inserted
						// row.
						ItemVersionGuid versionGuid = new ItemVersionGuid( XmlHelper.GetAttr( versionNode, "guid" ) );

						if ( EventLog.IsVerbose && ServerTaskVerboseLevel.VerboseLevel > 0 )
						{
							EventLog.ReportVerbose( "Reading version " + versionGuid + " for task: " + Item.ToString( this ), "VersionItem.ImportVersionNodes" );
						}

						using( SqlCommand cmd = (SqlCommand)ctx.CreateCommand() )
						{
							// After the loop the version fields hold the values of the last
							// element that was inserted without error.
							InsertVersionFromXml( cmd, versionGuid, versionNode );
						}
					}
				}, "Importing task versions", LogCategory );
			}
		}

		/// <summary>
		/// Inserts one version parsed from an export element into both version tables in one batch,
		/// then makes it the object's current version.
		/// </summary>
		protected virtual void InsertVersionFromXml( SqlCommand cmd, ItemVersionGuid versionGuid, XmlNode versionNode )
		{
			try
			{
				string modifiedBy = string.Empty;
				string name = string.Empty;
				string description = string.Empty;
				string state = string.Empty;

				object dbName = DBNull.Value;
				object dbDesc = DBNull.Value;

				// Read in the required information, number, name, modified by, modified date, description
				// and versionState are all required

				// Core version item
				DateTime modifiedDate = new DateTime( Convert.ToInt64( versionNode.SelectSingleNode( "modifiedDate" ).InnerText ) ).ToLocalTime();

				// The number attribute is required; a missing or non-numeric value throws.
				int version = Convert.ToInt32( ( (XmlElement)versionNode ).GetAttribute( "number" ) );

				// Version item
				XmlNode node = versionNode.SelectSingleNode( "modifiedBy" );
				if ( node != null )
				{
					modifiedBy = node.InnerText;
				}
					
				node = versionNode.SelectSingleNode( "name" );
				if ( node != null )
				{
					name = node.InnerText;
				}
					
				node = versionNode.SelectSingleNode( "description" );
				if ( node != null )
				{
					description = node.InnerText;
				}

				// Update legacy files
				XmlNode vItemDataNode = versionNode.SelectSingleNode( "state/vItem" );
				if ( vItemDataNode != null )
				{
					this.UpdateLegacyVersionXml( vItemDataNode );

					state = vItemDataNode.OuterXml;
				}

				// Empty names and descriptions are stored as database nulls rather than empty
				// strings.
				if ( !string.IsNullOrEmpty( name ) )
				{
					dbName = name;
				}

				if ( !string.IsNullOrEmpty( description ) )
				{
					dbDesc = description;
				}

				DbHelper.ExecuteNonQuery( cmd
					, "insert into [dbo].[ItemVersions] ( [ItemGuid], [Version], [VersionGuid] )  values ( @ItemGuid, @Version, @VersionGuid ) insert into [dbo].[ItemVersionData] ( [VersionGuid], [State], [Name], [Description], [ModifiedBy], [ModifiedDate] )  values ( @VersionGuid, @State, @Name, @Description, @ModifiedBy, @ModifiedDate )"
					, "@ItemGuid", SqlDbType.UniqueIdentifier, this.Guid
					, "@Version", SqlDbType.Int, version
					, "@VersionGuid", SqlDbType.UniqueIdentifier, versionGuid.SafeGuid()
					, "@State", SqlDbType.NText, state
					, "@Name", SqlDbType.NVarChar, dbName
					, "@Description", SqlDbType.NVarChar, dbDesc
					, "@ModifiedBy", SqlDbType.NVarChar, modifiedBy
					, "@ModifiedDate", SqlDbType.DateTime, modifiedDate
					);

				// These fields are set only when the insert succeeds.
				this.m_version = version;
				this.m_versionGuid = versionGuid;
				this.m_versionName = name;
				this.m_versionDescription = description;
				this.m_versionModifiedBy = modifiedBy;
				this.m_versionModifiedDate = modifiedDate;
			}
			catch ( Exception ex )
			{
				// Every failure is logged, but only SqlException is rethrown to the surrounding
				// transaction; any other error, such as a missing modifiedDate element, skips that
				// version and the import goes on.
				EventLog.ReportException( "Failed to insert version " + versionGuid + " for: " + Item.ToString( this ), ex );

				if ( ex is SqlException )
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Hook called on each imported vItem node before it is stored; the base leaves the node
		/// unchanged.
		/// </summary>
		protected virtual void UpdateLegacyVersionXml( XmlNode vItemXmlNode )
		{
			// For example, you can call an xslt here or what have you if there are legacy
			// nodes in the XML that you need to change
		}

		/// <summary>
		/// Returns every stored version row for this item; OnToXml reads the Version, VersionGuid,
		/// ModifiedBy, ModifiedDate, Name, Description and State columns of each row.
		/// </summary>
		protected virtual DataTable GetAllVersions()
		{
			return DataAccessLayer<TaskVersion>.Instance.GetAllVersions( this.Guid );
		}

		/// <summary>
		/// Collects every version of an item; any failure to load the item or a single version is
		/// logged only at sufficient verbosity and skipped, so the result can be empty but the
		/// method does not throw for them.
		/// </summary>
		public static ICollection<IItemVersion> GetVersions( NSItemGuid nsItemGuid )
		{
			Set<IItemVersion> versions = new Set<IItemVersion>();

			try
			{
				// The item GUID is converted to a version GUID for the cache lookup; a result that
				// is not a VersionItem gives an empty set.
				VersionItem vi = LoadItemVersion( ItemVersionGuid.CreateItemVersionGuid( nsItemGuid ) ) as VersionItem;
				if ( vi != null )
				{
					DataTable dt = vi.GetAllVersions();

					foreach ( DataRow dr in dt.Rows )
					{
						try
						{
							// Each row is loaded separately through the cache; a null result is
							// skipped.
							IItemVersion version = LoadItemVersion( new ItemVersionGuid( (Guid)dr["VersionGuid"] ) );

							if ( version == null )
							{
								continue;
							}

							// Make sure name and description are dirty
							// to ensure they are not overwritten during OnPostImport()
							// which is called when they are being read from xml
							VersionItem v = version as VersionItem;
							if ( v != null )
							{
								v.m_nameDirty = true;
								v.m_descriptionDirty = true;
							}

							versions.Add( version );
						}
						catch ( Exception ex )
						{
							if ( ServerTaskVerboseLevel.High )
							{
								EventLog.ReportException( EventLog.SEVERITY_PROFILE, "Failed to load version row", ex );
							}
						}
					}
				}
			}
			catch ( Exception ex )
			{
				if ( ServerTaskVerboseLevel.Medium )
				{
					EventLog.ReportException( EventLog.SEVERITY_PROFILE, "Failed to load versions for: " + nsItemGuid, ex );
				}
			}

			return versions;
		}

		/// <summary>
		/// Exports the version history only in content sharing, pickling or configuration sharing
		/// scopes, then always writes the base item XML.
		/// </summary>
		protected override void OnToXml( XmlTextWriter xmlBuilder )
		{
			using ( CodeProfiler.StartProfiling( LogCategory, "OnToXml" ) )
			{
				if ( SerializationContext.IsScope( SerializationScope.ContentSharing, SerializationScope.Pickling, SerializationScope.ConfigurationSharing ) )
				{
					using( EventLog.IMeasureOperation msr = EventLog.MeasureOperation( EventLog.SEVERITY_VERBOSE, "Exporting versions for task: " + Item.ToString( this ), LogCategory, "ExportingTaskVersions" ) )
					{
						DataTable myVersions = this.GetAllVersions();

						if ( msr != null )
						{
							msr.AttachProfilerParameter( "count", myVersions.Rows.Count );
						}

						// Writes a versions element with a count attribute and one version element
						// per row, in the layout InsertVersionFromXml reads back.
						using( ElementWriter versionsElement = new ElementWriter( xmlBuilder, "versions" ) )
						{
							xmlBuilder.WriteAttributeString( "count", myVersions.Rows.Count.ToString() );

							foreach ( DataRow versionRow in myVersions.Rows )
							{
								using( ElementWriter versionElement = new ElementWriter( xmlBuilder, "version" ) )
								{
									if ( EventLog.IsVerbose )
									{
										EventLog.ReportVerbose( string.Format( "Exporting version {0} ({1}) for task \"{2}\"", versionRow["VersionGuid"], versionRow["Version"], this.Name ) );
									}

									xmlBuilder.WriteAttributeString( "guid", Convert.ToString( versionRow["VersionGuid"] ) );
									xmlBuilder.WriteAttributeString( "number", Convert.ToString( versionRow["Version"] ) );
									xmlBuilder.WriteElementString( "modifiedBy", Convert.ToString( versionRow["ModifiedBy"] ) );
									// Written as UTC ticks so import can restore the time
									// regardless of the machine's time zone.
									xmlBuilder.WriteElementString( "modifiedDate", Convert.ToDateTime( versionRow["ModifiedDate"] ).ToUniversalTime().Ticks.ToString() );
									xmlBuilder.WriteElementString( "name", Convert.ToString( versionRow["Name"] ) );

									xmlBuilder.WriteElementString( "description", Convert.ToString( versionRow["Description"] ) );

									// For sharing scopes, not pickling, the stored state is
									// re-read and re-serialized through a fresh instance of this
									// type, so the current type's serializer shapes the exported
									// state.
									if ( SerializationContext.IsScope( SerializationScope.ContentSharing, SerializationScope.ConfigurationSharing ) )
									{
										XmlDocument xdState = new XmlDocument();
										xdState.LoadXml( Convert.ToString( versionRow["State"] ) );

										try
										{
											// First attempt uses a plain instance created from
											// this type's GUID.
											VersionItem vItem = (VersionItem)Item.CreateInstance( this.GetType().GUID );

											vItem.OnFromVersionXml( xdState.SelectSingleNode( "vItem" ) );

											using ( new ElementWriter( xmlBuilder, "state" ) )
											{
												xmlBuilder.WriteRaw( vItem.ToVersionXml() );
											}
											// Skips the raw state written at the end of the
											// element, since the state was already written.
											continue;
										}
										catch ( Exception e )
										{
											EventLog.ReportException( EventLog.SEVERITY_WARNING, string.Format( "Cannot serialize the item \"{0}\" ({1}). Creating real item for serialization.", this.Name, this.Guid ), e );

											VersionItem tempItem = null;
											
											try
											{
												// If the plain instance fails, a real item is
												// created to serialize the state, and the finally
												// block deletes it whether serialization succeeds or
												// not.
												tempItem = (VersionItem)Item.CreateItem( Constants.Guids.Product, this.GetType().GUID );

												tempItem.OnFromVersionXml( xdState.SelectSingleNode( "vItem" ) );

												using( new ElementWriter( xmlBuilder, "state" ) )
												{
													xmlBuilder.WriteRaw( tempItem.ToVersionXml() );
												}
											}
											finally
											{
												if ( tempItem != null )
												{
													AdminDatabaseContext.PerformTransactedDeadlockRetry( delegate
													{
														tempItem.Delete();
													}, "Deleting temporary item", null );
												}
											}
											continue;
										}
									}

									// Pickling, or any version not handled above, writes the
									// stored state XML exactly as it is in the database.
									using ( new ElementWriter( xmlBuilder, "state" ) )
									{
										xmlBuilder.WriteRaw( Convert.ToString( versionRow["State"] ) );
									}
								}
							}
						}
					}
				}

				base.OnToXml( xmlBuilder );
			}
		}

		/// <summary>
		/// When no version has been loaded yet, loads the item's latest version, which also loads
		/// the base item; otherwise only the base item state is reloaded.
		/// </summary>
		public override void Load( Guid itemGuid )
		{
			if ( m_version == -1 )
			{
				LoadVersion( new NSItemGuid( itemGuid ), -1 );
			}
			else
			{
				base.Load( itemGuid );
			}
		}

		/// <summary>
		/// Marks the object as importing for the length of the base import, so OnSave does not
		/// write versions while the base import runs; the finally block resets the flag even when
		/// import throws.
		/// </summary>
		public override void Import( XmlNode itemNode )
		{
			using ( CodeProfiler.StartProfiling( LogCategory, "Import" ) )
			{
				try
				{
					m_bIsImporting = true;
					base.Import( itemNode );
				}
				finally
				{
					m_bIsImporting = false;
				}
			}
		}

		/// <summary>
		/// After the base import, either rebuilds the history from the version elements or saves
		/// one new version if the imported state changed.
		/// </summary>
		protected override void OnPostImport( XmlNode itemNode )
		{
			using ( CodeProfiler.StartProfiling( LogCategory, "OnPostImport" ) )
			{
				base.OnPostImport( itemNode );

				// Let's first see if there are any other versions to save
				XmlNodeList versionNodes = itemNode.SelectNodes( "versions/version" );
	
				if ( versionNodes != null && versionNodes.Count > 0 )
				{
					// Version history should be imported on versioned items from pkg
					using( EventLog.MeasureOperation( EventLog.SEVERITY_INFORMATION, "Importing " + versionNodes.Count + " versions", LogCategory, "OnPostImport", Item.ToString( this ) ) )
					{
						this.ImportVersionNodes( versionNodes );
					}
				}
	
				// The item node itself is handed to OnFromVersionXml here, not a vItem node.
				this.OnFromVersionXml( itemNode );
	
				// By default, let's unset the overridden name/description.  When they load, they will go
				// to the version item props as appropriate.
				m_versionName = string.Empty;
				m_versionDescription = string.Empty;
				
				// A new version is saved only when the package carried no version history.
				if ( versionNodes == null || versionNodes.Count <= 0 )
				{
					// Okay, only save the latest version
					string newVersionXml;
	
					// If the name/desc/xml has changed, let's save a new version
					if ( this.HasVersionSpecificInformationChanged( out newVersionXml ) )
					{
						this.SaveVersion( newVersionXml );
					}
					else
					{
						EventLog.ReportInfo( "Version XML has not changed, not saving a new version for: " + Item.ToString( this ), LogCategory );
					}
				}
			}
		}

		/// <summary>
		/// Serializes the current version state and reports a change when the name, description or
		/// XML differs ordinally from the snapshot; for example, a name that differs only in letter
		/// case counts as changed.
		/// </summary>
		bool HasVersionSpecificInformationChanged( out string versionXml )
		{
			using ( CodeProfiler profiler = CodeProfiler.StartProfiling( LogCategory, "HasVersionSpecificInformationChanged" ) )
			{
				versionXml = this.ToVersionXml();
	
				bool changed = !( String.CompareOrdinal( m_versionName, _latestVersionName ) == 0 && String.CompareOrdinal( m_versionDescription, _latestVersionDescription ) == 0 && 0 == String.CompareOrdinal( versionXml, _lastVersionXml ) );
	
				if ( profiler != null )
				{
					profiler.Attach( "changed", changed );
				}
	
				return changed;
			}
		}

		/// <summary>
		/// Writes the version-specific XML before the base item's export content.
		/// </summary>
		protected override void OnExport( XmlTextWriter xmlBuilder )
		{
			using ( CodeProfiler.StartProfiling( LogCategory, "OnExport" ) )
			{
				this.OnToVersionXml( xmlBuilder );
				base.OnExport( xmlBuilder );
			}
		}

		/// <summary>
		/// After the base save, writes a new version when the version state changed or when
		/// ShouldSaveUnmodifedVersion requires it; nothing is written while importing.
		/// </summary>
		protected override void OnSave( bool bExistingItem )
		{
			using ( CodeProfiler.StartProfiling( LogCategory, "OnSave" ) )
			{
				base.OnSave( bExistingItem );
	
				if ( !m_bIsImporting )
				{
					string versionXml;
					// Okay, only save the latest version
					if ( this.HasVersionSpecificInformationChanged( out versionXml ) )
					{
						if( EventLog.IsVerbose )
						{
							EventLog.ReportVerbose( "version info saving: Version info changed and will be saved for: " + Item.ToString( this ), LogCategory );
						}
	
						this.SaveVersion( versionXml );
					}
					else if ( ShouldSaveUnmodifedVersion() )
					{
						if ( EventLog.IsVerbose )
						{
							EventLog.ReportVerbose( "version info saving: Version info not changed, but object type requires version save for: " + Item.ToString( this ), LogCategory );
						}

						// The unchanged XML is saved anyway, which adds a version row unless
						// versioning is disabled on this thread.
						this.SaveVersion( versionXml );
					}
					else if ( EventLog.IsVerbose )
					{
						EventLog.ReportVerbose( "version info saving: Version info not changed, ignoring version save for: " 
							+ Item.ToString( this ) 
							+ ( ( LogHelper.General > 0 ) ? "\n" + System.Environment.StackTrace : null ), LogCategory );
					}
				}
			}
		}

		/// <summary>
		/// Refuses to delete while an instance of the task is running; otherwise it calls the
		/// subclass hook, deletes the version data, drops the current version from the cache and
		/// then runs the base delete.
		/// </summary>
		protected override void OnPreDelete()
		{
			using( DatabaseContext context = DatabaseContext.GetContext() )
			{
				if ( !DataAccessLayer<TaskManagementDal>.Instance.CanDeleteTask( this.Guid ) )
				{
					throw new Exception( "At least one instance of the task " + this.NameType() + " " + this.NameGuid() + " is running and cannot be deleted. You can delete the task after it has completed or stop it manually and try again." );
				}

				// Delete the versions
				OnBeforeDeleteVersion( context );

				// Delete the version data
				DataAccessLayer<TaskManagementDal>.Instance.DeleteItemVersionData( this.Guid );
			}

			// Remove it from the version cache
			ItemVersionCache.RemoveItemVersion( this.VersionGuid );

			base.OnPreDelete();
		}


		/// <summary>
		/// The database check runs only when the base class would already allow deletion.
		/// </summary>
		public override bool CanShowDeleteMenu()
		{
			bool val = base.CanShowDeleteMenu();
			if ( val )
			{
				val = DataAccessLayer<TaskManagementDal>.Instance.CanDeleteTask( this.Guid );
			}

			return val;
		}

		/// <summary>
		/// Removes the delete entry from the context menu while the task cannot be deleted.
		/// </summary>
		protected override void OnGetCurrentContextMenu( Hashtable args, ContextMenu contextMenu )
		{
			base.OnGetCurrentContextMenu( args, contextMenu );

			if ( !CanShowDeleteMenu() )
			{
				contextMenu.Items.Remove( Item.ItemDeleteContextMenuGuid );
			}
		}

		/// <summary>
		/// Hook run inside the delete's database context before the version data is deleted; the
		/// base does nothing.
		/// </summary>
		protected virtual void OnBeforeDeleteVersion( DatabaseContext ctx )
		{

		}

		
		/// <summary>
		/// Clears the snapshots before the base clone, so the clone's next save compares against
		/// empty values rather than the source's stored state; afterwards the whole version cache
		/// is cleared.
		/// </summary>
		public override void Clone()
		{
			if ( EventLog.IsVerbose )
			{
				EventLog.ReportVerbose( "Cloning version: " + Item.ToString( this ), LogCategory );
			}

			_lastVersionXml = string.Empty;
			_latestVersionDescription = string.Empty;
			_latestVersionName = string.Empty;

			base.Clone();

			ItemVersionCache.Clear();
		}

		#endregion
	}
}
