/*
 * Keeps a collection's membership in the CollectionMembership table, computed from its include and
 * exclude tables plus a query that each subclass supplies through AddDynamicMembershipString. An
 * update message first goes through a date check and the manual-update rule. Sub-collections are
 * then updated, deepest first. After that, membership is either rebuilt in full through a global
 * temporary table or evaluated as a delta against session temp copies of the resource views. The
 * nested CollectionDataRow mirrors the collection's timestamp row in the Collection table and is
 * re-read after every rebuild. The include and exclude lists load lazily, are written back on
 * save, and are carried through XML import, export and cloning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Collection.DataAccessLayer;
using Brareza.NS.StandardItems.Query;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.Common;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Brareza.NS.Exceptions;
using System.Threading;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.Configuration;
using Brareza.Database;
using EventLog = Brareza.NS.Logging.EventLog;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Subclasses must supply the dynamic membership SQL; everything else about storing lists,
	/// syncing membership and persisting timestamps is handled here, keyed by the item's Guid.
	/// </summary>
	[Serializable]
	[GuidAttribute("AA4FC6AE-E7CC-4d6a-B6A5-5D6198BFC618")]
	public abstract class BaseCollection : ManagementItem, IItemReference, IResourceCollection
	{
		/// <summary>
		/// Also used as the profiler category in UpdateMembership and returned by the
		/// Classification property.
		/// </summary>
		public const string CollectionTableName = "Collection";

        /// <summary>
        /// Hint on item references that OnClone removes from the cloned item.
        /// </summary>
        public static readonly string DEPENDANT_DATACLASS_HINT = "dependant_dataclass";

        public const string IncludeResourcesTableName = "CollectionIncludeResource"; //table name
		public const string ExcludeResourcesTableName = "CollectionExcludeResource"; //table name
		public const string IncludeCollectionsTableName = "CollectionIncludeCollection"; //table name
		public const string ExcludeCollectionsTableName = "CollectionExcludeCollection"; //table name
		public const string MembershipTableName = "CollectionMembership";
		/// <summary>
		/// Hints under which UpdateMyReferences records one item reference per included or excluded
		/// sub-collection; both groups are cleared and rebuilt together.
		/// </summary>
		public const string IncludedHint = "CollectionIncludesCollection";
		public const string ExcludedHint = "CollectionExcludesCollection";

		/// <summary>
		/// For each of three resource views, builds SQL that copies into a #-prefixed session table
		/// of the same name only the rows whose Guid appears in deltaTempTable, then adds a
		/// clustered index on Guid. The index name comes from a new Guid on every call.
		/// DeltaUpdateMembership calls this with an empty table name and uses only the keys, which
		/// are the view names it redirects to the # copies.
		/// </summary>
		public static System.Collections.Hashtable GetSubstitutionHash(String deltaTempTable)
		{
			System.Collections.Hashtable hash = new System.Collections.Hashtable();
		
			hash["vResource"] =
				"\r\nselect vr.* into #vResource from vResource vr where Guid in (select Guid from " + deltaTempTable + ")\r\n" +
				"create clustered index [" + Guid.NewGuid().ToString().Replace("-", "") + "] on #vResource (Guid)\r\n";

			hash["vComputer"] =
				"\r\nselect vc.* into #vComputer from vComputer vc where Guid in (select Guid from " + deltaTempTable + ")\r\n" +
				"create clustered index [" + Guid.NewGuid().ToString().Replace("-", "") + "] on #vComputer (Guid)\r\n";

			hash["vComputerResource"] =
				"\r\nselect vcr.* into #vComputerResource from vComputerResource vcr where Guid in (select Guid from " + deltaTempTable + ")\r\n" +
				"create clustered index [" + Guid.NewGuid().ToString().Replace("-", "") + "] on #vComputerResource (Guid)\r\n";

			return hash;
		}

		/// <summary>
		/// The constructor fills this with a new guid string; OnToXml writes it whenever it is not
		/// null.
		/// </summary>
		protected string m_manufacturer;
		public string Manufacturer
		{
			get{return m_manufacturer;}
			set{m_manufacturer = value;}
		}

		protected string myVersion;
		public string Version
		{
			get{return this.myVersion;}
			set{this.myVersion = value;}
		}

		[Obsolete("This property is not used anymore")]
		public string Classification
		{
			get{return CollectionTableName;}
		}

		private Guid m_legacySolutionGroupGuid;
		[Obsolete( "This property appears to be 5_5 related." )]
		public Guid LegacySolutionGroupGuid
		{
			get{return m_legacySolutionGroupGuid;}
			set{m_legacySolutionGroupGuid = value;}
		}
		
		/// <summary>
		/// In-memory copy of this collection's row in the Collection table. A NULL LastUpdated or
		/// LastUpdateEventDate is held as Utils.SqlDataTimeMinValue, so HasBeenUpdated stays false
		/// until a membership update has stored a real time.
		/// </summary>
		[Serializable]
		protected class CollectionDataRow
		{
			/// <summary>
			/// Value that rows built with isNew true receive as LegacySolutionGroupGuid.
			/// </summary>
			public const string SolutionGroupGuidForNewCollections = "{34BE747F-C855-4f8f-93E7-50176076A200}";

			public DateTime LastUpdated;
			public DateTime CreatedDate;
			public DateTime ModifiedDate;
			public DateTime LastUpdateEventDate;

			[Obsolete( "Comment indicates it has been obsolete for ages." )]
			public Guid LegacySolutionGroupGuid;

			public bool HasBeenUpdated
			{
				get{return LastUpdated != Utils.SqlDataTimeMinValue;}
			}

			/// <summary>
			/// creates a new CollectionDataRow object
			/// </summary>
			/// <param name="collectionGuid">guid of collection</param>
			public CollectionDataRow(Guid collectionGuid) : this(collectionGuid, false){}
			/// <summary>
			/// With isNew true there is no database access, and the row exists only in memory until
			/// UpdateOrInsert runs. Otherwise Fetch loads the row, and any SqlException is rethrown
			/// as a BrireRenException.
			/// </summary>
			public CollectionDataRow(Guid collectionGuid, bool isNew)
			{
				if( isNew )
				{
					this.CreatedDate = DateTime.Now;
					this.LastUpdated = Utils.SqlDataTimeMinValue;
					this.LastUpdateEventDate = Utils.SqlDataTimeMinValue;
					this.ModifiedDate = DateTime.Now;
					this.LegacySolutionGroupGuid = new System.Guid(SolutionGroupGuidForNewCollections);
				}
				else
				{
					using (DatabaseContext.GetContext())
					{
						try
						{
							this.Fetch(collectionGuid);
						}
						catch (SqlException ex)
						{
							throw new BrireRenException("Failed to Fetch Collection data row.", ex);
						}
					}
				}
			}

			/// <summary>
			/// fetches row from database and sets parameters
			/// </summary>
			private void Fetch(Guid collectionGuid)
			{
				// Selects the row by guid, with the key schema added to the table.
				using(DatabaseContext context = DatabaseContext.GetContext())
				{
					DataTable dt = new DataTable();
					SqlDataAdapter adapter = null;

					try
					{
						SqlCommand command = (SqlCommand)context.CreateCommand();
						command.CommandText = "SELECT * FROM Collection WHERE Guid = @collectionGuid";
						command.Parameters.AddWithValue("@collectionGuid",  collectionGuid);
						adapter = new SqlDataAdapter(command);
						adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
						adapter.Fill(dt);
					}
					catch(SqlException ex)
					{
						throw new BrireRenException("Failed to fetch Collection datarow from database. Collection guid = " + collectionGuid.ToString(), ex);
					}

					// Exactly one row is required, so a collection without a saved Collection row
					// throws here. CreatedDate and ModifiedDate are cast directly and must not be
					// NULL.
					if(dt.Rows.Count!=1)
						throw new BrireRenException("Failed to fetch Collection datarow from database. No rows returned.");

					this.CreatedDate = (DateTime)dt.Rows[0]["CreatedDate"];
					this.ModifiedDate = (DateTime)dt.Rows[0]["ModifiedDate"];

					// NULL update dates become the sentinel value, which keeps HasBeenUpdated
					// false for a collection that was never updated.
					object o = dt.Rows[0]["LastUpdated"];
					this.LastUpdated = o is System.DBNull ? Utils.SqlDataTimeMinValue : (DateTime) o;

					o = dt.Rows[0]["LastUpdateEventDate"];
					this.LastUpdateEventDate = o is System.DBNull ? Utils.SqlDataTimeMinValue : (DateTime) o;

                    if (!dt.Rows[0].IsNull("LegacySolutionGroupGuid"))
                    {
                        this.LegacySolutionGroupGuid = (System.Guid)dt.Rows[0]["LegacySolutionGroupGuid"];
                    }
                    else
                    {
                        this.LegacySolutionGroupGuid = Guid.Empty;  //Legacy from batch test results
                    }
                    
				}
			}

			/// <summary>
			/// updates or inserts row if it does not exist
			/// </summary>
			public void UpdateOrInsert(Guid collectionGuid)
			{
				// Updating keeps CreatedDate and sets ModifiedDate; a first insert stores both
				// timestamps from this object.
				string sql=
					"if exists (select * from Collection where Guid=@collectionGuid) \n" +
					"		update Collection\n" +
					"		SET  LastUpdated=@lastUpdated, LastUpdateEventDate=@lastUpdateEventDate, ModifiedDate=GETDATE(), LegacySolutionGroupGuid=@legacySolutionGroupGuid \n" +
					"		WHERE Guid=@collectionGuid \n" +
					" else \n" +
					"		insert into Collection ( Guid, LegacySolutionGroupGuid, LastUpdated, LastUpdateEventDate, CreatedDate, ModifiedDate ) "+
					"		values ( @collectionGuid, @legacySolutionGroupGuid, @lastUpdated, @lastUpdateEventDate, GETDATE(), GETDATE()); \n";

				// The row's guid and legacy group guid are passed as parameters; the two update
				// dates are converted below before they are bound.
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand command = (SqlCommand)context.CreateCommand(sql);
					command.Parameters.AddWithValue("@collectionGuid", collectionGuid);
					command.Parameters.AddWithValue("@legacySolutionGroupGuid", LegacySolutionGroupGuid);

					System.Data.SqlTypes.SqlDateTime sqlDateTime;
					// LastUpdated is stored as NULL while HasBeenUpdated is false, so the sentinel
					// never reaches the table.
					if( this.HasBeenUpdated )
					{
						sqlDateTime = new System.Data.SqlTypes.SqlDateTime( this.LastUpdated );
					}
					else
					{
						sqlDateTime = System.Data.SqlTypes.SqlDateTime.Null;
					}

					command.Parameters.AddWithValue("@lastUpdated", sqlDateTime);

					// LastUpdateEventDate is written as NULL only when it equals
					// DateTime.MinValue; any other value, including the sentinel, is written as
					// given.
					if(this.LastUpdateEventDate != DateTime.MinValue)
						command.Parameters.AddWithValue("@lastUpdateEventDate",new System.Data.SqlTypes.SqlDateTime(this.LastUpdateEventDate));
					else
						command.Parameters.AddWithValue("@lastUpdateEventDate",System.Data.SqlTypes.SqlDateTime.Null);

					try{command.ExecuteNonQuery();}
					catch(SqlException ex){throw new BrireRenException("Database update failed for Collection Row. Guid=" + collectionGuid.ToString(), ex);}
				}
			}
		}

		/// <summary>
		/// Read-only access to the row object. The full and delta updates replace the private field
		/// with a freshly fetched row after their SQL has run.
		/// </summary>
		protected CollectionDataRow m_collectionDataRow 
		{ 
			get{ return this.myCollectionDataRow; } 
		}
		private CollectionDataRow myCollectionDataRow;

		/// <summary>
		/// Cached guid lists, where null means not loaded yet. The update methods reset members to
		/// null so the next read re-queries it. The other four lists are written back by OnSave
		/// only when they are not null.
		/// </summary>
		private GuidCollection members;
		private GuidCollection includeResources;
		private GuidCollection excludeResources;
		private GuidCollection includeCollections;
		private GuidCollection excludeCollections;

		/// <summary>
		/// Members is the guid collection of all the members of this collection
		/// </summary>
		public GuidCollection Members
		{
			// Members has no setter; it changes only through the membership update methods.
			get
			{
				if (this.members == null)
					this.members = this.GetMembers();
				return this.members;
			}
		}

		/// <summary>
		/// IncludeResources is the guid collection of resources that are to be permanently included inside of this collection
		/// </summary>
		public GuidCollection IncludeResources
		{
			get
			{
				if (this.includeResources == null)
					this.includeResources = this.GetIncludeResources();
				return this.includeResources;
			}
			// Assigning a list only replaces the cached copy. On save,
			// UpdateIncludedExcludedTables replaces every stored row for this collection with it,
			// and the other three list setters behave the same way.
			set
			{
				this.includeResources = value;
			}
		}

		/// <summary>
		/// ExcludeResources is the guid collection of resources that are to be permanently excluded inside of this collection
		/// </summary>
		public GuidCollection ExcludeResources
		{
			get
			{
				if (this.excludeResources == null)
					this.excludeResources = this.GetExcludeResources();
				return this.excludeResources;
			}
			set
			{
				this.excludeResources = value;
			}
		}

		/// <summary>
		/// IncludeCollections is the guid collection of the collections that are to be permanently included inside of this collection
		/// </summary>
		public GuidCollection IncludeCollections
		{
			get
			{
				if (this.includeCollections == null)
					this.includeCollections = this.GetIncludeCollections();
				return this.includeCollections;
			}
			set
			{
				this.includeCollections = value;
			}
		}

		/// <summary>
		/// ExcludeCollections is the guid collection of the collections that are to be permanently excluded inside of this collection
		/// </summary>
		public GuidCollection ExcludeCollections
		{
			get
			{
				if (this.excludeCollections == null)
					this.excludeCollections = this.GetExcludeCollections();
				return this.excludeCollections;
			}
			set
			{
				this.excludeCollections = value;
			}
		}

		/// <summary>
		/// While this is false, DeltaUpdateMembership falls back to a full UpdateMembership.
		/// </summary>
		public bool HaveUpdatedMembership
		{
			get {	return m_collectionDataRow.HasBeenUpdated;	}
		}

		public System.DateTime CreatedOn
		{
			get {	return CreatedDate;	}
		}

		public System.DateTime LastUpdatedMembership
		{
			get {	return m_collectionDataRow.LastUpdated;	}
		}

		/// <summary>
		/// When true, update messages are skipped unless a CollectionUpdateUserRequestMessage
		/// carries ForceUpdate.
		/// </summary>
		protected bool m_IsManualUpdate; 

		public bool IsManualUpdate
		{
			get{return m_IsManualUpdate;}
			set{m_IsManualUpdate = value;}
		}

		/// <summary>
		/// Guid.Empty in the base class; subclasses may override it.
		/// </summary>
		public virtual Guid ResourceTypeGuid
		{
			get{return Guid.Empty;}
		}
		
		/// <summary>
		/// A new collection gets a fresh guid string as Manufacturer and an in-memory data row
		/// marked as never updated. All four lists stay unloaded, so the first read of each fetches
		/// it from the database.
		/// </summary>
		protected BaseCollection()
		{
			bool isNew = true;

			this.Manufacturer = Guid.NewGuid().ToString();

			this.myCollectionDataRow = new CollectionDataRow(Guid, isNew);

			this.includeResources=null;
			this.excludeResources=null;
			this.includeCollections=null;
			this.excludeCollections=null;
		}

		/// <summary>
		/// Wraps a user request message for this collection and passes it to the message overload.
		/// Because it is not a schedule message, that overload updates sub-collections and takes
		/// the full update path.
		/// </summary>
		public bool UpdateMembership(bool bSubCollections)
		{
			CollectionUpdateUserRequestMessage collectionUpdateMessage = new CollectionUpdateUserRequestMessage(true);
			collectionUpdateMessage.CollectionGuid = this.Guid;

			return UpdateMembership((INSMessage) collectionUpdateMessage);
		}

		/// <summary>
		/// Returns false when the message is skipped and true once an update has been attempted. A
		/// message is skipped when its CreatedDate is not later than the stored
		/// LastUpdateEventDate; for example, a message equal to or older than the last one handled
		/// returns false. The new event date is persisted before any membership work starts, so a
		/// later failure still leaves that message counted as handled. Manual collections stop
		/// after that unless the message forces the update.
		/// </summary>
		public bool UpdateMembership(INSMessage collectionUpdateMessage)
		{
			using (CodeProfiler codeProfiler = CodeProfiler.StartProfiling(CollectionTableName, "UpdateMembership"))
			{
				if (codeProfiler != null)
				{
					CodeProfiler.AttachFunctionParameter(codeProfiler, "itemGuid", Guid);
				}

				if (this.m_collectionDataRow.LastUpdateEventDate != DateTime.MinValue && collectionUpdateMessage.CreatedDate <= this.m_collectionDataRow.LastUpdateEventDate)
				{
					CodeProfiler.AttachFunctionParameter(codeProfiler, "updateType", "NoUpdate");
					return false; // that update already happened
				}

				// Updated the event we process
				this.m_collectionDataRow.LastUpdateEventDate = collectionUpdateMessage.CreatedDate;
				this.m_collectionDataRow.UpdateOrInsert(Guid);

				// The item's stored row has just changed, so any cached copy of this item is
				// evicted.
				if (IsCacheable)
				{
					Item.RemoveFromItemCache(Guid);
				}

				// Check if the message contains a request to update a manual collection
                bool bForceUpdate = false;
				// Only user request messages can carry ForceUpdate; every other message type
				// leaves it false.
				if (collectionUpdateMessage is CollectionUpdateUserRequestMessage)
				{
					bForceUpdate = ((CollectionUpdateUserRequestMessage) collectionUpdateMessage).ForceUpdate;
				}

				// Should this update be skipped because it is a manual collection?
				if( IsManualUpdate && !bForceUpdate )
				{
					CodeProfiler.AttachFunctionParameter(codeProfiler, "updateType", "NoUpdate");
					return false;
				}

				using (DatabaseContext context1 = DatabaseContext.GetContext())
				{
					try
					{
						// Sub-collections are updated before this one because the static
						// membership SQL reads their stored CollectionMembership rows. Only a
						// schedule message can turn this step off.
						bool updateSubCollections = true;
						CollectionUpdateScheduleMessage collectionUpdateScheduleMessage = collectionUpdateMessage as CollectionUpdateScheduleMessage;
						if (collectionUpdateScheduleMessage != null)
						{
							updateSubCollections = collectionUpdateScheduleMessage.UpdateSubCollections;
						}

						if (updateSubCollections)
						{
							UpdateSubCollections(collectionUpdateMessage);
						}

						// Between retries after a deadlock the code sleeps DBDeadlockDelayMSecs
						// times the retry count; for example, a delay of 200 gives 200 ms, then
						// 400 ms, and so on.
						DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, delegate(IDatabaseContext context2)
						{
							try
							{
								// The delta path is taken only for a schedule message that has
								// EnableDeltaUpdate on and ForceUpdate off; every other message
								// gets the full rebuild.
								if (collectionUpdateScheduleMessage != null && !collectionUpdateScheduleMessage.ForceUpdate && collectionUpdateScheduleMessage.EnableDeltaUpdate)
								{
									CodeProfiler.AttachFunctionParameter(codeProfiler, "updateType", "DeltaUpdate");
									DeltaUpdateMembership();
								}
								else
								{
									CodeProfiler.AttachFunctionParameter(codeProfiler, "updateType", "FullUpdate");
									UpdateMembership();
								}
							}
							catch (BrireRenException brireRenException)
							{
								// These two exception types pass through unwrapped so callers and
								// the retry logic can still recognise them; any other BrireRenException
								// is wrapped as an update failure.
								if (brireRenException is EmptyParameterException || brireRenException is BrireRenSqlException)
								{
									throw;
								}
								throw new BrireRenCollectionUpdateFailedException("UpdateMembership of base collection failed, rolling back.", brireRenException);
							}
						}, retryArgs => Thread.Sleep((int)(Core.DBDeadlockDelayMSecs * retryArgs.RetryCount)));
					}
					catch (Exception ex)
					{
						// A deadlock that persists through all retries is logged and the method
						// still returns true; any other exception propagates.
						if (context1.IdentifyException(ex) == DatabaseExceptionType.Deadlock)
						{
							EventLog.ReportError(string.Format("Membership update for collection '{0}' chosen as deadlock victim. Too many retries.", Guid));
						}
						else
						{
							throw;
						}
					}
				}

                // Membership has changed, so the shared membership cache is dropped.
                CollectionMembershipCache.Invalidate();

                return true;
            }
		}

		/// <summary>
		/// Appends SQL that removes current members missing from the temp table. For example, with
		/// members {A,B} and temp rows {B,C}, A is deleted. After the matching insert, membership
		/// is {B,C}, and B keeps its original CreatedDate.
		/// </summary>
		private void AddDeleteMembershipString(SqlCommand command, string temporaryTableName)
		{
			string sqlText = 
				"\r\n" +
				//delete ALL BUT the pre-existing members (they're allowed to continue being members)...
				"DELETE m FROM {0} m \r\n" +
				//and any STILL NEED to be part of the collection (i.e. are listed in #T)...
				"LEFT JOIN {1} t on t.ResourceGuid = m.ResourceGuid \r\n" +
				"WHERE m.CollectionGuid = @collectionGuid and t.ResourceGuid is null\r\n";

			sqlText = string.Format(sqlText, MembershipTableName, temporaryTableName);
			command.CommandText += sqlText;
		}

		/// <summary>
		/// Appends SQL that inserts temp-table rows that are not yet members; in the example above,
		/// C is added stamped with the current time.
		/// </summary>
		private void AddInsertMembershipString(SqlCommand command, string TemporaryTableName)
		{
			//insert new members that need to be part of the collection but currently aren't:
			string sqlText = 
				"\r\n" +
				"INSERT {0} (CollectionGuid, ResourceGuid, CreatedDate) \r\n" +
				"SELECT @collectionGuid, t.ResourceGuid, GetDate() FROM {1} t\r\n" +//insert the Collection GUID and results from the source table
				"LEFT JOIN {0} m on t.ResourceGuid = m.ResourceGuid and m.CollectionGuid =  @collectionGuid\r\n"+//find results that AREN'T already members
				"WHERE m.ResourceGuid is null \r\n";

			sqlText = string.Format(sqlText, MembershipTableName, TemporaryTableName);
			command.CommandText += sqlText;
		}

		protected SqlCommand CreateMembershipTempTableCmd(string temporaryTableName, DatabaseContext context)
		{
			// The query is a set of instructions, which are executed one after the other until the we return the @now variable for the datetime that the update was submitted.
			// This means that everything chosen by the collection for membership will be updated in CollectionMembership, as it was present when the update was submitted to us.
			// It does NOT update the other fields in the collection's row, that happens during UpdateMembership(), otherwise we couldn't perform delta collection updates.

			// Create the table which will store the candidates for membership, and substitute it in the queries.
			SqlCommand command = (SqlCommand)context.CreateCommand();
			command.Parameters.Add(new SqlParameter("@collectionGuid", this.Guid));
			command.CommandText =
				"\r\n" +
				"				set nocount on\r\n" +
				"				declare @now datetime\r\n" +
				"				set @now = getdate()\r\n" +
				"				"
			;
			// The caller supplies the table name, so concurrent updates each work in their own
			// table.
			command.CommandText += "create table " + temporaryTableName + "(ResourceGuid uniqueidentifier)\n";

			AddStaticMembershipString(command, temporaryTableName);
			AddDynamicMembershipString(command, true);
			AddExcludedMembershipString(command, temporaryTableName);

			command.CommandText +=
				"\r\n" +
				"				set nocount off \r\n" +
				"				select @now\r\n" +
				"				";
			return command;
		}

		protected virtual bool UpdateMembership()
		{
			DateTime lastUpdated;

			int msecStart = Environment.TickCount;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				// A name starting with ## makes a SQL Server global temporary table, which other
				// sessions can see; this lets the second context read it. The dashless new guid
				// keeps the name unique.
				string temporaryTableName = "[##" + Guid.NewGuid().ToString().Replace("-", "") + "]";

				SqlCommand command = CreateMembershipTempTableCmd(temporaryTableName, context);
				try
				{
					// Execute the extensive create temporary table & select dynamic membership & exceptions query.
					lastUpdated = (DateTime) command.ExecuteScalar();
					// The row is re-read and the cached member list cleared once the candidate set
					// exists, so Members re-queries after the sync.
					this.myCollectionDataRow = new CollectionDataRow(Guid);
					members=null;

					// These SQL queries must NOT be run in a transaction with the above
					using (var context2 = DatabaseContext.GetContext())
					{
						// A surrounding transaction is only logged with a stack trace; the update
						// still proceeds.
						if (context2.InTransaction)
						{
							var st = new StackTrace(true);
							Brareza.NS.Logging.EventLog.ReportWarning(string.Format("Collection update should not be in transaction. Collection: '{0}' ({1}). Stack trace: {2}", this.Name, this.Guid, st.ToString()));
						}

						SqlCommand command2 = (SqlCommand)context2.CreateCommand();
						// The following must be in its own context!
						command2.Parameters.Add(new SqlParameter("@collectionGuid", this.Guid));

						// DELETE the collection membership that are no longer valid (residing in #T table)
						// INSERT the collection members (residing in #T table) not currently part of the collection
						AddDeleteMembershipString(command2, temporaryTableName);
						AddInsertMembershipString(command2, temporaryTableName);
						// Update the timestamp for the last sync time
						AddLastUpdatedString(command2);

						// Execute the [delete & insert] query as a simple non-query; Yes, we could have also used SqlBulkCopy, as well as other means... but this works (well)!
						command2.ExecuteNonQuery();
					}
				}
				catch (SqlException ex)
				{
					throw new BrireRenSqlException("Membership query failed.", command, ex);
				}
				catch (Exception)
				{
					throw;
				}
				finally
				{
					try {
                        // The drop runs whether or not the update failed. Any error from the drop
                        // is swallowed so it cannot replace the exception being thrown.
                        context.CreateCommand("drop table " + temporaryTableName).ExecuteNonQuery();
                    } catch (Exception) { }
                }

				// Replaces the GETDATE() value that command2 stored with the @now taken when the
				// candidate script started, and persists the row.
				m_collectionDataRow.LastUpdated = lastUpdated;
				m_collectionDataRow.UpdateOrInsert(Guid);
			}

			int msecFinish = Environment.TickCount;

			// Elapsed milliseconds as the absolute difference of the two tick counts; for example,
			// a start of 1000 and a finish of 1450 give 450.
			int updateDuration = 0;
			if (msecFinish < msecStart)
				updateDuration = msecStart - msecFinish;
			else
				updateDuration = msecFinish - msecStart;

			// Completion event with the collection guid, the duration and UpdateType "0" for a
			// full rebuild; DeltaUpdateMembership sends "1".
			DataClassRow row = new DataClassRow();
			row.AddColumn(new DataClassColumn("CollectionGuid", Guid.ToString()));
			row.AddColumn(new DataClassColumn("UpdateDuration", updateDuration.ToString()));
			row.AddColumn(new DataClassColumn("UpdateType", "0"));
			
			EventLog.ReportEvent(new Guid("FCF38687-FAD1-48AF-97DC-914AA7C41237"), row); //CollectionUpdateComplete

            // The cache is invalidated here as well, so callers of this protected method see fresh
            // membership even without the message overload.
            CollectionMembershipCache.Invalidate();

			if (IsCacheable)
			{
				Item.RemoveFromItemCache(Guid);
			}

            return true;
        }

		/// <summary>
		/// Updates each descendant in the order GetOrderedSubCollections gives, so deeper
		/// collections finish before the ones that include or exclude them. Each child gets its own
		/// context, and a failure is logged while the loop continues. Returns true if any child
		/// actually updated or now has a LastUpdatedMembership later than this collection's.
		/// </summary>
		protected bool UpdateSubCollections(INSMessage collectionUpdateMessage)
		{
			Guid currentGuid = Guid.Empty;
			GuidCollection subCollections = GetOrderedSubCollections(Guid, null);
			bool childChanged = false;

			for (int i=0; i<subCollections.Count; ++i)
			{
				try
				{
					using (DatabaseContext context = DatabaseContext.GetContext())
					{
						currentGuid = subCollections[i];

						// A guid whose item is not an IResourceCollection is passed over without
						// error.
						IResourceCollection subCollection = Item.GetItem(currentGuid) as IResourceCollection;

						if (null != subCollection)
						{
							if (subCollection.UpdateMembership(collectionUpdateMessage)) childChanged = true;
							// A child whose membership is newer than this collection's counts as
							// changed even when its own update was skipped.
							if (subCollection.LastUpdatedMembership > LastUpdatedMembership) childChanged = true;
						}
					}
				}
				catch (Exception ex)
				{
					EventLog.ReportError( string.Format( "Updating of a subcollection of '{0}' failed, child guid = '{1}'. Exception: {2}", Guid, currentGuid, ex.ToString() ) );
				}
			}

			return childChanged;
		}

		/// <summary>
		/// Static part of the candidate set: explicitly included resources plus the current stored
		/// members of every included sub-collection, with duplicates within this part removed by
		/// UNION.
		/// </summary>
		protected virtual void AddStaticMembershipString(SqlCommand command, string TemporaryTableName)
		{
			string  sqlText = "/* Put in the static resources */ \n" +
				"INSERT INTO " + TemporaryTableName + "(ResourceGuid) \n" +
				"(	SELECT ResourceGuid FROM CollectionIncludeResource WHERE CollectionGuid = @collectionGuid  " +
				" \n	UNION " +
				"SELECT ResourceGuid FROM CollectionMembership cm " +
				"JOIN CollectionIncludeCollection cic ON cm.CollectionGuid = cic.SubCollectionGuid " +
				"WHERE cic.CollectionGuid = @collectionGuid" +
				" \n" +
				") \n";
			command.CommandText += sqlText;
		}

		/// <summary>
		/// Removes explicitly excluded resources and the current members of excluded
		/// sub-collections. For example, with candidates {A,B}, B excluded directly and an excluded
		/// collection holding {A}, no candidates remain.
		/// </summary>
		protected virtual void AddExcludedMembershipString(SqlCommand command, string TemporaryTableName)
		{
			string  sqlText = string.Format(
				"\r\n/* remove excluded resources */ \r\n" +
				"DELETE FROM {0} WHERE ResourceGuid IN \r\n" +
				"	(\r\n" +
				"		SELECT ResourceGuid FROM {1} \r\n" +
				"			WHERE CollectionGuid = @collectionGuid\r\n" +
				"	) \r\n\r\n" +
				"/* remove excluded collections */\r\n" +
				"DELETE FROM {0} WHERE ResourceGuid IN \r\n" +
				"	( SELECT cm.ResourceGuid FROM CollectionMembership cm JOIN CollectionExcludeCollection ec \r\n" +
				"		ON cm.CollectionGuid = ec.SubCollectionGuid \r\n" +
				"WHERE ec.CollectionGuid=@collectionGuid )\r\n"
				, TemporaryTableName, ExcludeResourcesTableName);
			command.CommandText += sqlText;
		}

		protected virtual void AddLastUpdatedString(SqlCommand command)
		{
			string  sqlText = "\n UPDATE Collection SET LastUpdated = GETDATE() where Guid=@collectionGuid \n";
			command.CommandText += sqlText;
		}

		/// <summary>
		/// Subclasses append their membership SQL. On the delta path the caller prefixes non-empty
		/// text with "insert into #CurrentCollectionEval", so that text has to form a valid
		/// statement after an INSERT INTO.
		/// </summary>
		protected abstract void AddDynamicMembershipString(SqlCommand command, bool addUnion);

        public virtual void DeltaUpdateMembership()
        {
			int msecStart = Environment.TickCount;

			// A collection that has never been updated has no baseline, so it gets a full rebuild
			// instead.
			if( this.HaveUpdatedMembership == false ) 
			{
				UpdateMembership();
				return;
			}

			DateTime lastUpdated;
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand command = null;
				try
				{
					// Starting from empty text lets the check below tell whether the subclass
					// added anything.
					command = (SqlCommand)context.CreateCommand(string.Empty);

					AddDynamicMembershipString(command, false);

					if(!string.IsNullOrEmpty(command.CommandText))
					{
						command.CommandText = "insert into #CurrentCollectionEval " + command.CommandText;
					}

					// The truncate gives each run an empty #CurrentCollectionEval. Nothing here
					// creates that table or the # view copies, so they must already exist in the
					// session this context uses.
					command.CommandText = 
						(
						"\r\n" +
						"                        declare @now datetime\r\n" +
						"                        set nocount on \r\n" +
						"                        set @now = GetDate() \r\n" +
						"                        truncate table #CurrentCollectionEval \r\n" +
						"                        " 
						) + 
						command.CommandText;

					if (context.InTransaction)
					{
						var st = new StackTrace(true);
						Brareza.NS.Logging.EventLog.ReportWarning(string.Format("Collection update should not be in transaction. Collection: '{0}' ({1}). Stack trace: {2}", this.Name, this.Guid, st.ToString()));
					}

					// For the key vComputer, the pattern matches "[vComputer]" or "vComputer"
					// followed by a word boundary, ignoring case, and both become "#vComputer".
					// "vComputerResource" does not match that key, because no boundary follows
					// "vComputer" inside it.
					foreach (DictionaryEntry entry in GetSubstitutionHash(""))
					{
						string pattern = string.Format("\\[{0}\\]|{0}\\b+", (string) entry.Key);
						if (Regex.IsMatch(command.CommandText, pattern, RegexOptions.IgnoreCase))
						{
							command.CommandText = Regex.Replace(command.CommandText, pattern, "#" + (string) entry.Key, RegexOptions.IgnoreCase);
						}
					}

					command.CommandText += " set nocount off select @now";

					// The result is the @now taken at script start, and it becomes LastUpdated
					// below.
					lastUpdated = (DateTime) command.ExecuteScalar();

					DataAccessLayer<DeltaCollectionUpdateScheduleDAL>.Instance.spDeltaUpdateCollection(this.Guid);

					this.myCollectionDataRow = new CollectionDataRow(Guid);
					members = null;
				}
				catch (Exception ex)
				{
					// A SqlException is wrapped together with the built command; anything else is
					// rethrown unchanged.
					if (ex is SqlException)
					{
						throw new BrireRenSqlException("Membership query failed.", command, (SqlException) ex);
					}
					throw;
				}
			}

			m_collectionDataRow.LastUpdated = lastUpdated;
			m_collectionDataRow.UpdateOrInsert(Guid);

			int msecFinish = Environment.TickCount;

			int updateDuration = 0;
			if (msecFinish < msecStart)
				updateDuration = msecStart - msecFinish;
			else
				updateDuration = msecFinish - msecStart;

			DataClassRow row = new DataClassRow();
			row.AddColumn(new DataClassColumn("CollectionGuid", Guid.ToString()));
			row.AddColumn(new DataClassColumn("UpdateDuration", updateDuration.ToString()));
			row.AddColumn(new DataClassColumn("UpdateType", "1"));
			EventLog.ReportEvent(new Guid("FCF38687-FAD1-48AF-97DC-914AA7C41237"), row); //CollectionUpdateComplete

			if (IsCacheable)
			{
				Item.RemoveFromItemCache(Guid);
			}
		}

		/// <summary>
		/// These public getters query the database on every call, unlike the caching properties
		/// above.
		/// </summary>
		public GuidCollection GetIncludeResources()
		{
			return GetResources(this.Guid, IncludeResourcesTableName);
		}

		public GuidCollection GetExcludeResources()
		{
			return GetResources(this.Guid, ExcludeResourcesTableName);
		}

		public GuidCollection GetIncludeCollections()
		{
			return GetCollections(this.Guid, IncludeCollectionsTableName);
		}

		public GuidCollection GetExcludeCollections()
		{
			return GetCollections(this.Guid, ExcludeCollectionsTableName);
		}

		/// <summary>
		/// Querries database for all the members of this collection
		/// </summary>
		public GuidCollection GetMembers()
		{
			return GetResources(this.Guid, BaseCollection.MembershipTableName);
		}

		/// <summary>
		/// GetResources returns the resource guids for collections stored in the include or exclude tables
		/// </summary>
		/// <param name="collectionGuid">the guid of the collection</param>
		/// <param name="tableName">Either &quot;CollectionIncludeResource&quot; or &quot;CollectionExcludeResource&quot;</param>
		/// <returns>the guids of the resources</returns>
		private static GuidCollection GetResources(Guid collectionGuid, string tableName)
		{
			// The inner join with vResource drops rows whose resource is no longer in that view.
			// tableName is concatenated into the SQL, and within this class only the table-name
			// constants are passed.
			DataTable dt = new DataTable();

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand command = (SqlCommand)context.CreateCommand();

				command.CommandText =	"SELECT ResourceGuid FROM " + tableName + " t INNER JOIN vResource vr ON vr.[Guid] = t.[ResourceGuid] " + //inner joint on vResource to make sure we don't get deleted resources
										"WHERE CollectionGuid = @collectionGuid";
				command.Parameters.AddWithValue("@collectionGuid", collectionGuid);
				SqlDataAdapter adapter = new SqlDataAdapter(command);

				adapter.Fill(dt);

				GuidCollection resources = new GuidCollection();
				foreach (DataRow row in dt.Rows)
				{
					resources.Add((Guid)row["ResourceGuid"]);
				}
				return resources;
			}
		}

		/// <summary>
		/// GetCollections returns the collection guids for collections stored in the include or exclude tables
		/// </summary>
		/// <param name="collectionGuid">the guid of the collection</param>
		/// <param name="tableName">Either &quot;CollectionIncludeCollection&quot; or &quot;CollectionExcludeCollection&quot;</param>
		/// <returns>the guids of the collections</returns>
		private static GuidCollection GetCollections(Guid collectionGuid, string tableName)
		{
			// Reads the sub-collection guids for this collection from the named include or exclude
			// table. Failures are logged and then rethrown unchanged.
			DataTable dt = new DataTable();

			try
			{
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand command = (SqlCommand)context.CreateCommand();

					command.CommandText = string.Format("SELECT SubCollectionGuid FROM {0} WHERE CollectionGuid = @collectionGuid",
						tableName);
					command.Parameters.AddWithValue("@collectionGuid", collectionGuid);
					SqlDataAdapter adapter = new SqlDataAdapter(command);

					adapter.Fill(dt);

					GuidCollection collections = new GuidCollection();
					foreach (DataRow row in dt.Rows)
					{
						collections.Add((Guid) row["SubCollectionGuid"]);
					}
					return collections;
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to get collections. ", ex);
				throw;
			}
		}

		/// <summary>
		/// Recursive depth-first walk over both included and excluded sub-collections. It returns
		/// every descendant, with each child listed after its own descendants; for example, if A
		/// includes B and B includes C, A yields [C, B]. parents holds the current path. A guid
		/// already on that path throws BrireRenCollectionCircularRefException, and each guid is
		/// popped on return, so reaching one collection through two branches is not treated as a
		/// cycle.
		/// </summary>
		protected static GuidCollection GetOrderedSubCollections(Guid collectionGuid, GuidCollection parents)
		{
			if (null == parents) parents = new GuidCollection();

			if (parents.Contains(collectionGuid)) throw new BrireRenCollectionCircularRefException(collectionGuid, parents);

			parents.Add(collectionGuid);

			int lastParent = parents.Count - 1;

			string sql=	"/* Select all the sub collections for this guid */ \n" +
				"SELECT SubCollectionGuid FROM CollectionIncludeCollection WHERE CollectionGuid = @collectionGuid \n" +
				"UNION \n" +
				"SELECT SubCollectionGuid FROM CollectionExcludeCollection WHERE CollectionGuid = @collectionGuid \n";

			DataTable dt1 = new DataTable();
			try
			{
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand command = (SqlCommand)context.CreateCommand();                    
					command.CommandText = sql;
					command.Parameters.AddWithValue("@collectionGuid", collectionGuid);
					SqlDataAdapter adapter = new SqlDataAdapter(command);

					// Fetch the data
					adapter.Fill(dt1);
				}
			}
			catch (SqlException ex)
			{
				throw new BrireRenException("Failed to get subcollections with sql exception.", ex);
			}

			GuidCollection coll = new GuidCollection();
			foreach (DataRow row in dt1.Rows)
			{
				Guid childGuid = (Guid) row["SubCollectionGuid"];

				GuidCollection children = GetOrderedSubCollections(childGuid, parents);
				for (int i=0; i<children.Count; ++i)
				{
					// Descendants already listed through an earlier sibling are not added again.
					if (!coll.Contains(children[i]))
					{
						coll.Add(children[i]);
					}
				}
				coll.Add(childGuid);
			}

			parents.RemoveAt(lastParent);

			return coll;
		}

		/// <summary>
		/// Retrieves a resource item array containing a snapshot delete setting of a single collection.
		/// </summary>
		public ResourceItemArray GetResourceItemArray()
		{
			return new ResourceItemArray(this.Guid);
		}

		/// <summary>
		/// Returns the policy rows whose AppliesTo is this collection, with the columns PolicyID,
		/// Name and LastUpdated.
		/// </summary>
		public DataTable GetPolicyTable()
		{
			string sql = "SELECT t1.Id AS PolicyID, t1.Name, t1.LastUpdated FROM AeXNSPolicy t1 JOIN Collection t2 ON t1.AppliesTo = t2.Guid WHERE t2.Guid = @collectionGuid ";
			DataTable dt = new DataTable();

			try
			{
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand command = (SqlCommand)context.CreateCommand();
					command.CommandText = sql;
					command.Parameters.AddWithValue("@collectionGuid", this.Guid);
					SqlDataAdapter adapter = new SqlDataAdapter(command);

					// Fetch the data
					adapter.Fill(dt);

					return dt;
				}
			}
			catch (SqlException ex)
			{
				throw new BrireRenException("Failed SQL to get policy table for collection.", ex);
			}
		}

		/// <summary>
		/// Replaces every row for this collection in the given table. Tables that hold collections
		/// use the SubCollectionGuid column; all others use ResourceGuid.
		/// </summary>
		private static void UpdateCollectionGuidTable(string guidTable, Guid collectionGuid, GuidCollection updateGuids)
		{
			string guidField = "[ResourceGuid]";

			switch (guidTable)
			{
				case IncludeCollectionsTableName:
				case ExcludeCollectionsTableName:
                    guidField = "[SubCollectionGuid]";
					break;
				default:
					break;
			}

			try
			{
				// A null list leaves the table untouched, while an empty list deletes all of this
				// collection's rows.
				if (null==updateGuids)
					return;//nothing to update

				string sqlDelete = "\r\n" +
					"delete from {0} where CollectionGuid = @collectionGuid\r\n";

				string sqlInsert = "\r\n" +
					"insert into {0} ([CollectionGuid], {2}, [CreatedDate]) \r\n" +
					"values (@collectionGuid, '{1}',\tGetDate())\r\n";

				//convert to a set to ensure there are no more than one of each
				Set<Guid> ensureUnique = new Set<Guid>(updateGuids);

				// A single batch holds one delete followed by one insert per distinct guid; for
				// example, the list {A, A, B} yields the delete plus two inserts.
				StringBuilder sqlCommandText = new StringBuilder();
				//get rid of all the old guids first
				sqlCommandText.AppendFormat(sqlDelete, guidTable);
				//now insert the new ones
				foreach (Guid currentGuid in ensureUnique)
				{
					sqlCommandText.AppendFormat(sqlInsert, guidTable, currentGuid, guidField);
				}


				//and finally commit those to the database
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand command = (SqlCommand)context.CreateCommand();
					command.CommandText = sqlCommandText.ToString();
					command.Parameters.AddWithValue("@collectionGuid", collectionGuid);

					command.ExecuteNonQuery();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// These wrappers pass the cached list as it is, so an unloaded list makes the call do
		/// nothing.
		/// </summary>
		protected void UpdateIncludeResourcesTable()
		{
			UpdateCollectionGuidTable(BaseCollection.IncludeResourcesTableName, this.Guid, this.includeResources);
		}
		protected void UpdateExcludeResourcesTable()
		{
			UpdateCollectionGuidTable(BaseCollection.ExcludeResourcesTableName, this.Guid, this.excludeResources);
		}
		protected void UpdateIncludeCollectionsTable()
		{
			UpdateCollectionGuidTable(BaseCollection.IncludeCollectionsTableName, this.Guid, this.includeCollections);
		}
		protected void UpdateExcludeCollectionsTable()
		{
			UpdateCollectionGuidTable(BaseCollection.ExcludeCollectionsTableName, this.Guid, this.excludeCollections);
		}
        
		/// <summary>
		/// Runs the base import, then writes the four list tables. When the include or exclude
		/// element's completeUpdate attribute is true, existing rows in both matching tables are
		/// deleted first; otherwise new guids are merged in and existing rows kept. Text that is
		/// not a guid throws from the Guid constructor, and the error is logged and rethrown after
		/// any earlier statements have already executed.
		/// </summary>
		protected override void OnImport(XmlNode itemNode)
		{
			base.OnImport(itemNode);

			try
			{
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					bool completeIncludeUpdate = false;
					bool completeExcludeUpdate = false;
					SqlCommand command = (SqlCommand)context.CreateCommand();

					string deleteSql = "DELETE FROM {0} WHERE CollectionGuid = @CollectionGuid ";

					// A missing attribute reads as "false", so the merge is the default.
					completeIncludeUpdate = StringUtils.IsTrueText(
											XmlUtils.GetXmlNodeText(itemNode, "include/@completeUpdate", "false"));
					completeExcludeUpdate = StringUtils.IsTrueText(
											XmlUtils.GetXmlNodeText(itemNode, "exclude/@completeUpdate", "false"));

					string insertNodeIfNotExistsSql =
						"\r\n" +
						"						IF NOT EXISTS ( SELECT 1 FROM {0} WHERE CollectionGuid = @CollectionGuid AND ResourceGuid = @ResourceGuid )\r\n" +
						"							INSERT INTO {0} ( CollectionGuid, ResourceGuid, CreatedDate ) VALUES( @CollectionGuid, @ResourceGuid, GetDate() ) ";

					command.Parameters.AddWithValue("@CollectionGuid", this.Guid);
					// One command is reused for every node, with only @ResourceGuid changing. For
					// the collection tables, the same parameter supplies the SubCollectionGuid
					// value.
					command.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier);

					// Do the includes.

					if (completeIncludeUpdate)
					{
						SqlCommand delete = (SqlCommand)context.CreateCommand(string.Format(deleteSql, IncludeResourcesTableName));
						delete.Parameters.AddWithValue("@CollectionGuid", Guid);
						delete.ExecuteNonQuery();
					}

					command.CommandText = string.Format(insertNodeIfNotExistsSql, IncludeResourcesTableName);

					XmlNodeList nodes = itemNode.SelectNodes("include/resource");
					
					foreach (XmlNode resource in nodes)
					{
						command.Parameters["@ResourceGuid"].Value = new Guid( resource.InnerText );
						command.ExecuteNonQuery();
					}

					// Do the excludes.

					if (completeExcludeUpdate)
					{
						SqlCommand delete = (SqlCommand)context.CreateCommand(string.Format(deleteSql, ExcludeResourcesTableName));
						delete.Parameters.AddWithValue("@CollectionGuid", Guid);
						delete.ExecuteNonQuery();
					}

					command.CommandText = string.Format(insertNodeIfNotExistsSql, ExcludeResourcesTableName);

					nodes = itemNode.SelectNodes("exclude/resource");

					foreach (XmlNode resource in nodes)
					{
						command.Parameters["@ResourceGuid"].Value = new Guid( resource.InnerText );
						command.ExecuteNonQuery();
					}

					// Same existence check, but keyed on SubCollectionGuid for the two collection
					// tables.
					insertNodeIfNotExistsSql =
						"\r\n" +
						"						IF NOT EXISTS ( SELECT 1 FROM {0} WHERE CollectionGuid = @CollectionGuid AND SubCollectionGuid = @ResourceGuid )\r\n" +
						"							INSERT INTO {0} ( CollectionGuid, SubCollectionGuid, CreatedDate ) VALUES( @CollectionGuid, @ResourceGuid, GetDate() ) ";

					// Do the sub-include, we don't have a way of seeing flag and not doing, it doesn't hurt anything plus this will avoid most
					// of an problems if other collections are added to the mix.

					if (completeIncludeUpdate)
					{
						SqlCommand delete = (SqlCommand)context.CreateCommand( string.Format( deleteSql, IncludeCollectionsTableName ) );
						delete.Parameters.AddWithValue("@CollectionGuid", Guid);
						delete.ExecuteNonQuery();
					}

					command.CommandText = string.Format(insertNodeIfNotExistsSql, IncludeCollectionsTableName);
					nodes = itemNode.SelectNodes( "include/collection" );
					
					foreach (XmlNode resource in nodes)
					{
						command.Parameters["@ResourceGuid"].Value = new Guid( resource.InnerText );
						command.ExecuteNonQuery();
					}

					// Do the sub-exclude.

					if (completeExcludeUpdate)
					{
						SqlCommand delete = (SqlCommand)context.CreateCommand( string.Format( deleteSql, ExcludeCollectionsTableName) );
						delete.Parameters.AddWithValue("@CollectionGuid", Guid);
						delete.ExecuteNonQuery();
					}

					command.CommandText = string.Format(insertNodeIfNotExistsSql, ExcludeCollectionsTableName);
					nodes = itemNode.SelectNodes( "exclude/collection" );
					
					foreach (XmlNode resource in nodes)
					{
						command.Parameters["@ResourceGuid"].Value = new Guid( resource.InnerText );
						command.ExecuteNonQuery();
					}

					// The cached lists are cleared so the next read loads the imported rows.
					this.includeResources = null;
					this.excludeResources = null;
					this.includeCollections = null;
					this.excludeCollections = null;
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportException( string.Format( "failed to import collection: {0}", this.Guid.ToString("B")), ex);
				throw;
			}
		}

		/// <summary>
		/// Writes include and exclude elements only when they have entries, in the
		/// include/resource, include/collection, exclude/resource and exclude/collection shape that
		/// OnImport reads. No completeUpdate attribute is written, so re-importing the output
		/// merges.
		/// </summary>
		protected override void OnExport(XmlTextWriter xw)
		{
			base.OnExport(xw);

			// Reading these properties loads any list that is not cached yet from the database.
			if( this.IncludeResources.Count > 0 || this.IncludeCollections.Count > 0 )
			{
				xw.WriteStartElement("include");

				if( this.IncludeResources.Count > 0 )
				{
					foreach( Guid guid in this.IncludeResources )
						xw.WriteElementString("resource", guid.ToString());
				}

				if( this.IncludeCollections.Count > 0 )
				{
					foreach( Guid guid in this.IncludeCollections )
						xw.WriteElementString("collection", guid.ToString());
				}

				xw.WriteEndElement();
			}

			if( this.ExcludeResources.Count > 0 || this.ExcludeCollections.Count > 0 )
			{
				xw.WriteStartElement("exclude");

				if( this.ExcludeResources.Count > 0 )
				{
					foreach( Guid guid in this.ExcludeResources )
						xw.WriteElementString("resource", guid.ToString());
				}

				if( this.ExcludeCollections.Count > 0 )
				{
					foreach( Guid guid in this.ExcludeCollections )
						xw.WriteElementString("collection", guid.ToString());
				}

				xw.WriteEndElement();
			}
		}

		/// <summary>
		/// References are rebuilt before the base save. The loaded lists then replace their tables
		/// and the data row is upserted, with any failure wrapped in BrireRenException.
		/// </summary>
		protected override void OnSave(bool bExistingItem)
		{
			this.UpdateMyReferences();

			//save all additional tables
			base.OnSave(bExistingItem);

			try
			{
				using(DatabaseContext context = DatabaseContext.GetContext())
				{
					this.UpdateIncludedExcludedTables();

					m_collectionDataRow.UpdateOrInsert(Guid);
				}
			}
			catch (Exception ex)
			{
				throw new BrireRenException("Failed to update additional tables for persist of Collection Guid="+this.Guid.ToString(), ex);
			}

            // The membership cache is dropped only when the item is new.
            if( false == bExistingItem )
            {
				CollectionMembershipCache.Invalidate();
			}
        }

		/// <summary>
		/// Only loaded lists are written; an unloaded list keeps its stored rows.
		/// </summary>
		private void UpdateIncludedExcludedTables()
		{
			if (null!=this.includeResources)
				UpdateCollectionGuidTable(BaseCollection.IncludeResourcesTableName, this.Guid, this.includeResources);
			if (null!=this.excludeResources)
				UpdateCollectionGuidTable(BaseCollection.ExcludeResourcesTableName, this.Guid, this.excludeResources);
			if (null!=this.includeCollections)
				UpdateCollectionGuidTable(BaseCollection.IncludeCollectionsTableName, this.Guid, this.includeCollections);
			if (null!=this.excludeCollections)
				UpdateCollectionGuidTable(BaseCollection.ExcludeCollectionsTableName, this.Guid, this.excludeCollections);
		}

		/// <summary>
		/// Fetching the data row throws when the Collection row is missing.
		/// </summary>
		protected override void OnLoad()
		{
			base.OnLoad ();

			this.myCollectionDataRow = new CollectionDataRow(this.Guid);

			// The collection lists load right away, so UpdateMyReferences rebuilds references on
			// the next save. The resource lists are left to load on first read.
			this.includeCollections = GetIncludeCollections();
			this.excludeCollections = GetExcludeCollections();

			this.includeResources = null;
			this.excludeResources = null;
		}

		/// <summary>
		/// After the base delete, one batch removes this collection's membership, all four list
		/// tables and its Collection row.
		/// </summary>
		protected override void OnDelete()
		{
			base.OnDelete();

			string sql =	"delete from CollectionMembership where CollectionGuid = @collectionGuid; \n" +
				"delete from CollectionIncludeResource where CollectionGuid = @collectionGuid; \n" +
				"delete from CollectionExcludeResource where CollectionGuid = @collectionGuid; \n" +
				"delete from CollectionIncludeCollection where CollectionGuid = @collectionGuid; \n" +
				"delete from CollectionExcludeCollection where CollectionGuid = @collectionGuid; \n" +
				"delete from Collection where Guid = @collectionGuid; \n";

			try
			{
				using(DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand command = (SqlCommand)context.CreateCommand();
					command.CommandText = sql;
					command.Parameters.Add(new SqlParameter("@collectionGuid",this.Guid));

					command.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				throw new BrireRenException("Collection removal failed with an exception", ex);
			}
		}

		/// <summary>
		/// The old guid is read before base.OnClone, and Guid is read again afterwards as the new
		/// one. Loaded lists and references are written under the old guid first. Resetting
		/// LastUpdated to the sentinel makes HaveUpdatedMembership false, so the clone's first
		/// delta update becomes a full rebuild.
		/// </summary>
		protected override void OnClone ()
		{
			Guid oldCollectionGuid = this.Guid;

			//We are definitely out of date since we just got cloned.
			m_collectionDataRow.LastUpdated = Utils.SqlDataTimeMinValue;
		
			this.UpdateIncludedExcludedTables();
                                
            this.UpdateMyReferences();

			base.OnClone();

			Guid newCollectionGuid = this.Guid;

			ArrayList references = new ArrayList();
	
			// References carrying the dependant data class hint are gathered into a separate list
			// first and then removed from the clone.
			foreach (object ob  in base.References)
			{
				ItemReference itemReference = (ItemReference)ob;

				if (itemReference.Hint == BaseCollection.DEPENDANT_DATACLASS_HINT)
					references.Add( itemReference );
			}

			foreach (object ob in references )
			{
				ItemReference itemReference = (ItemReference)ob;
				base.References.Remove( itemReference );
			}

			// Copies every row of the four list tables from the old guid to the new one with a
			// fresh CreatedDate; membership rows are not copied.
			string sql = 
				@"

				insert into CollectionIncludeResource ([CollectionGuid], [ResourceGuid], [CreatedDate]) 
					select @newCollectionGuid as CollectionGuid, cir.ResourceGuid, GetDate()
					from  CollectionIncludeResource cir where CollectionGuid = @oldCollectionGuid;

				insert into CollectionExcludeResource ([CollectionGuid], [ResourceGuid], [CreatedDate])
					select @newCollectionGuid as CollectionGuid, cer.ResourceGuid, GetDate()
					from  CollectionExcludeResource cer where CollectionGuid = @oldCollectionGuid;

				insert into CollectionIncludeCollection ([CollectionGuid], [SubCollectionGuid], [CreatedDate]) 
					select @newCollectionGuid as CollectionGuid, cic.SubCollectionGuid, GetDate()
					from  CollectionIncludeCollection cic where CollectionGuid = @oldCollectionGuid;

				insert into CollectionExcludeCollection ([CollectionGuid], [SubCollectionGuid], [CreatedDate])
					select @newCollectionGuid as CollectionGuid, cec.SubCollectionGuid, GetDate()
					from  CollectionExcludeCollection cec where CollectionGuid = @oldCollectionGuid; ";
 
			try
			{
				using(DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand command = (SqlCommand)context.CreateCommand(sql);
					command.Parameters.AddWithValue("@oldCollectionGuid", oldCollectionGuid);
					command.Parameters.AddWithValue("@newCollectionGuid", newCollectionGuid);			

					command.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
                throw new Brareza.NS.Exceptions.BrireRenException("Cloning of included and excluded collection and resource tables for collection failed.", ex);
			}
		}

        #region Collection References Registeration

		/// <summary>
		/// Brings item references in line with the sub-collection lists.
		/// </summary>
		private void UpdateMyReferences()
		{
			// When neither collection list is loaded, the existing references are left as they
			// are. Otherwise both hint groups are cleared and re-added, and reading the properties
			// loads whichever list is still null.
			if (null==this.includeCollections && null==this.excludeCollections)
				return;

			this.References.ClearReferences( BaseCollection.IncludedHint );
			this.References.ClearReferences( BaseCollection.ExcludedHint );

			foreach (Guid guid in this.IncludeCollections)
			{
				this.References.Add( new ItemReference( guid, BaseCollection.IncludedHint ) );
			}

			foreach (Guid guid in this.ExcludeCollections)
			{
				this.References.Add( new ItemReference( guid, BaseCollection.ExcludedHint ) );
			}
		}

		#endregion

		/// <summary>
		/// isManualUpdate is always written as "true" or "false". manufacturer is written when not
		/// null, version when not empty, and legacySolutionGroupGuid when not Guid.Empty.
		/// </summary>
		protected override void OnToXml(XmlTextWriter xw)
		{
			base.OnToXml(xw);

            xw.WriteElementString("isManualUpdate", (this.IsManualUpdate? "true":"false") );

			if (null!=this.Manufacturer)
				xw.WriteElementString("manufacturer", this.Manufacturer);

            if (false == string.IsNullOrEmpty(this.Version))
            {
                xw.WriteElementString("version", this.Version);
            }

			if (Guid.Empty != LegacySolutionGroupGuid)
			{
				xw.WriteElementString( "legacySolutionGroupGuid", LegacySolutionGroupGuid.ToString() );
			}
		}

		/// <summary>
		/// Get a list of collections that need updating and generate the IItemCollection
		/// </summary>
		/// <returns>ItemCollection</returns>
		public static ItemCollection GetCollectionUpdateList()
		{
			GuidCollection guidCollection = new GuidCollection();

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)context.CreateCommand();
				// The stored procedure returns collection guids in its first column, and
				// Item.GetItems turns them into items.
				cmd.CommandText = "spGetCollectionUpdateList";
				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.Connection = (SqlConnection)context.Connection;

				using ( SqlDataReader dr = cmd.ExecuteReader() )
				{
					while ( dr.Read() )
					{
						guidCollection.Add( dr.GetGuid(0) );
					}
				}
			}

			return Item.GetItems( guidCollection );
		}
	}
}
