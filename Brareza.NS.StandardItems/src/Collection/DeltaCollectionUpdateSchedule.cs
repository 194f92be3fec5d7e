/*
 * Runs a scheduled refresh of resource collection membership that only touches collections
 * affected by changes since the last run, one run at a time. The entry point reads the last-run
 * time from configuration and calls a stored procedure. The procedure returns a run time, a count
 * of changed resources, a collection count and, when resources changed, the guids of the
 * collections to refresh. Those collections are loaded and ordered so that collections named in
 * another's include or exclude lists come first. Delta tables are then prepared from the oldest
 * membership time among non-manual collections. Each collection updates its membership with a
 * delta-enabled message, and the run time from the procedure becomes the next last-run value.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.Messaging;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.StandardItems.Collection.DataAccessLayer;

using Brareza.Common;
using Brareza.Common.Collections.Generic;

using Brareza.Profiling.CodeProfiling;

using System.Globalization;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// The Delta Update Schedule can be used to automatically update resource collections
	/// at a predefined schedule. Only collections that contain resources other than the deafult
	/// subcollections (tor example All software, or All windows) will be updated.
	/// The delta update fucntionality will only update resource collections that should
	/// be updated based on inventory received since the collection was last updated.
	/// If a collection referes to subcollections, the membership for the collection will also
	/// be updated. All other collections will be ignored.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.Guid("8749C3E8-E007-46d1-961A-DB766E7615C2")]
	public class DeltaCollectionUpdateSchedule : ManagementItem, IItemScheduling
	{
		#region statics, fields, helper classes
        /// <summary>
        /// Configuration settings key for the last-run time; DeltaUpdateCollections writes it and
        /// LastRunDate reads it, so both depend on this one name.
        /// </summary>
        private readonly string lastRunSettingName = "DeltaCollectionUpdateLastRunDate";
        /// <summary>
        /// Format shared by the writer and the parser of the last-run value; the quoted separators
        /// keep culture-specific date and time separators from replacing '-' and ':', and HH gives
        /// a 24-hour clock, so ParseExact in LastRunDate can read back exactly what was written.
        /// </summary>
        private readonly string lastRunDateFormat = "yyyy'-'MM'-'dd HH':'mm':'ss";
		/// <summary>
		/// Tracks whether a collection has already been added to the sorted list.
		/// </summary>
		private class CollectionMember
		{
			/// <summary>
			/// The loaded collection item this entry wraps; it is what gets appended to the sorted
			/// output.
			/// </summary>
			public IItem IResourceCollection;

			/// <summary>
			/// Set when the item is placed in the output list; every branch of the sort checks it
			/// first, so each collection appears at most once and finished collections are not
			/// walked again.
			/// </summary>
			public bool Added = false;

			public CollectionMember(IItem col)
			{
				IResourceCollection = col;
			}
		}
		#endregion statics, fields, helper classes
		#region constructors
		/// <summary>
		/// Default constructor, initializes the item attributes.
		/// </summary>
		public DeltaCollectionUpdateSchedule() : base()
		{
			// ORs the System flag into whatever attributes the base constructor set, rather than
			// replacing them.
			ItemAttributes |= ItemAttributes.System;
		}
		#endregion constructors
		#region DeltaCollectionUpdater OnSchedule
		/// <summary>
		/// This method will be called when the collection update schedule item is run.  This
		/// method will kick off other methods to start the delta collection update process.  This method
		/// will also enter a Monitor to quarentee only one instance of Collection update will run
		/// unless OnSchedule is overridden in a child class.
		/// </summary>
		/// <param name="identifier"></param>
		public override void OnSchedule(string identifier)
		{
			// Locks on the Type object of CollectionUpdateSchedule rather than this class, so a
			// run is serialized with concurrent runs of this schedule and with any other code in
			// the process that locks on that same Type object.
			lock(typeof(CollectionUpdateSchedule))
			{
				OnSchedule_Impl();
			}
		}

		/// <summary>
		/// Loads the given collections, orders them by their include and exclude references,
		/// prepares the delta tables, updates each collection's membership, and finally stores
		/// lastRunTime as the new last-run setting. lastRunTime is the time returned by the stored
		/// procedure in OnSchedule_Impl, not the local clock.
		/// </summary>
		private void DeltaUpdateCollections(GuidCollection collectionGuids, DateTime lastRunTime)
		{
			using (Brareza.NS.ContextManagement.DatabaseContext context = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
			{
                // Declared outside the retry delegate so the sorted list produced inside it is
                // still available to the update loop below.
                IList<IItem> collections = null;
	
				// Loading, sorting and table preparation are repeated as one unit on deadlock, up
				// to the configured retry count; collections is reassigned on each attempt, so the
				// update loop uses the result of the last one.
				DatabaseContext.PerformWithDeadlockRetry(Brareza.NS.Configuration.Core.DBDeadlockMaxRetries, delegate(Brareza.Database.IDatabaseContext dbccontext) 
                {
                    // Turn Collection Guids into collection items.
                    if (!Item.TryGetItems(collectionGuids, out collections))
                    {
                        // A loading problem is only logged; processing goes on with whatever the
                        // out list holds.
                        EventLog.ReportError("An error occured when loading the collections to update. Some collections will not be updated.");
                    }

                    // sort collections so that parents are before children
                    collections = SortByDependencies(collections);

                    //
                    // determine the smallest of last update membership for all collections
                    //
                    DateTime oldestUpdateTime = DateTime.Now;
                    // Starting from the current time, each non-manual collection can lower the
                    // minimum to its LastUpdatedMembership; for example, times of 09:00 and 10:30
                    // with the clock at 12:00 give 09:00. Manual-update collections are ignored,
                    // and if none qualify the value stays at the current time.
                    foreach (IItem component in collections)
                    {
                        // There are two collection families, INSResourceCollection over
                        // NSResourceCollectionBase and IResourceCollection over BaseCollection,
                        // and each needs its own cast to reach IsManualUpdate and
                        // LastUpdatedMembership.
                        INSResourceCollection nsCollection = component as INSResourceCollection;

                        if (nsCollection != null)
                        {
                            NSResourceCollectionBase resourceCollection = nsCollection as NSResourceCollectionBase;

                            if (resourceCollection != null)
                            {
                                if (!resourceCollection.IsManualUpdate )
                                {
                                    oldestUpdateTime = oldestUpdateTime < resourceCollection.LastUpdatedMembership ? oldestUpdateTime : resourceCollection.LastUpdatedMembership;
                                }
                            }
                        }
                        else
                        {
                            IResourceCollection icollection = component as IResourceCollection;

                            if (icollection != null)
                            {
                                BaseCollection resourceCollection = icollection as BaseCollection;

                                if (resourceCollection != null)
                                {
                                    if (!resourceCollection.IsManualUpdate)
                                    {
                                        oldestUpdateTime = oldestUpdateTime < resourceCollection.LastUpdatedMembership ? oldestUpdateTime : resourceCollection.LastUpdatedMembership;
                                    }
                                }
                            }
                            else
                            {
                                // Only items implementing neither interface reach this log; they
                                // do not affect the minimum.
                                EventLog.ReportError(string.Format("Delta Update Schedule: Invalid collection type found. Type:'{0}'.", component.GetType().ToString()));
                            }
                        }
                    }

                    //
                    // populate tables used to determine delta resource memberships where inventory has changed or deleted.
                    //
                    using (DatabaseContext deltaCreateTableContext = DatabaseContext.GetContext())
                    {
                        // create tables that will hold delta results
                        string sql;
                        // The data layer hands back the table-creation script as text, and it is
                        // executed here on a separate context so its timeout can be set.
                        DataAccessLayer<DeltaCollectionUpdateScheduleDAL>.Instance.spDeltaUpdateTableDefinitionsGet(out sql);
                        // No command timeout, since the script may take longer than a normal command.
                        IDbCommand createTableCommand = deltaCreateTableContext.CreateCommand(sql);
                        createTableCommand.CommandTimeout = 0;
                        createTableCommand.ExecuteNonQuery();
                    }

                    // Fills the delta tables starting from oldestUpdateTime, so they reach back to
                    // the least recently updated collection in this pass.
                    DataAccessLayer<DeltaCollectionUpdateScheduleDAL>.Instance.spDeltaTablesPopulate(oldestUpdateTime);
                });

                // One message instance is reused for every collection, with only CollectionGuid
                // changed per iteration; the flags ask for a delta, non-forced update that does
                // not also update subcollections.
                CollectionUpdateScheduleMessage updateScheduleMessage = new CollectionUpdateScheduleMessage();
				updateScheduleMessage.ForceUpdate = false;
				updateScheduleMessage.UpdateSubCollections = false;
                updateScheduleMessage.EnableDeltaUpdate = true;

                // Update collection membership
                foreach (IItem component in collections)
				{
					// Iterates in the order from SortByDependencies, so a collection referenced by
					// another is updated before the one referring to it.
					IResourceCollection iResourceCollection = component as IResourceCollection;

					if (iResourceCollection != null)
					{
						// Captured outside the try so the error message can name the collection.
						Guid collectionGuid = iResourceCollection.Guid;
						// Each update has its own try, so one failure is logged with its guid and
						// the loop goes on with the rest.
						try
						{
							updateScheduleMessage.CollectionGuid = collectionGuid;
							iResourceCollection.UpdateMembership(updateScheduleMessage);
						}
						catch (Exception e)
						{
							EventLog.ReportError(String.Format( "Error delta updating collection '{0}': {1}", collectionGuid, e.ToString()), GetType().FullName);
						}
					}
					else
					{
                        // Reached for items that implement INSResourceCollection but not
                        // IResourceCollection; the sort already drops items of neither type.
                        EventLog.ReportError(string.Format("Delta Update Schedule: Invalid collection type found. Collection:'{0}'. Type:'{1}'.", component.Guid, component.GetType().ToString()));
                    }
				}

                // Written after the loop whether or not individual updates failed, so the next
                // run's @LastRunDate starts from this pass's run time.
                Brareza.NS.Configuration.Core.Settings[lastRunSettingName] = lastRunTime.ToString(lastRunDateFormat);
            }
        }

		/// <summary>
		/// Returns the distinct input collections reordered so that a collection listed in
		/// another's include or exclude set comes before it, when both are in the input, except
		/// where a cycle is found. For example, if A includes B and B includes C, input [A, C, B]
		/// yields [C, B, A]: visiting A recurses into B and then C, and each one is appended after
		/// the ones it refers to. Items that implement neither collection interface are left out.
		/// </summary>
		private IList<IItem> SortByDependencies(IList<IItem> collections)
		{
			// O(n)
			Dictionary<Guid, CollectionMember> collectionLookup = new Dictionary<Guid, CollectionMember>();
			// Duplicate guids in the input collapse to one entry, so a repeated collection is
			// output once.
			foreach(IItem col in collections)
			{
				if(!collectionLookup.ContainsKey(col.Guid))
				{ 
					collectionLookup.Add(col.Guid, new CollectionMember(col));
				}
			}
			// O(n*recursion)
			IList<IItem> newCollections = new List<IItem>(collections.Count);
			// Input order decides the order among unrelated collections; each item either starts a
			// depth-first walk or, for types without reference lists, is appended directly.
			foreach(IItem col in collections)
			{
                // A fresh set for each top-level item; it gathers every guid visited in that walk
                // and lets AddCollection spot cycles.
                Set<Guid> parentCollectionGuids = new Set<Guid>();
                INSResourceCollection nscol = col as INSResourceCollection;
                if (nscol != null)
                {
                    // Only this data-source-based explicit type is walked for include and exclude
                    // lists; other NS collections are appended without looking at references.
                    NSDataSrcBasedWithExplicitResourceCollection nsDSCollection =
                        nscol as NSDataSrcBasedWithExplicitResourceCollection;
                    if (nsDSCollection != null)
                    {
                        AddCollection(nsDSCollection, collectionLookup, parentCollectionGuids, newCollections);
                    }
                    else
                    {
                        CollectionMember member;
                        // Appended in input order unless an earlier walk already placed it.
                        if (collectionLookup.TryGetValue(nscol.Guid, out member))
                        {
                            if (!member.Added)
                            {
                                member.Added = true;
                                newCollections.Add(member.IResourceCollection);
                            }
                        }
                    }
                }
                else
                {
                    IResourceCollection rcol = col as IResourceCollection;
                    if (rcol != null)
                    {
                        // BaseCollection provides the include and exclude lists; other
                        // IResourceCollection implementations are appended as they are.
                        BaseCollection resourceCollection = rcol as BaseCollection;
                        if (resourceCollection != null)
                        {
                            AddCollection(resourceCollection, collectionLookup, parentCollectionGuids, newCollections);
                        }
                        else
                        {
                            CollectionMember member;
                            if (collectionLookup.TryGetValue(rcol.Guid, out member))
                            {
                                if (!member.Added)
                                {
                                    member.Added = true;
                                    newCollections.Add(member.IResourceCollection);
                                }
                            }
                        }
                    }
                }
			}
			return newCollections;
		}
		
		/// <summary>
		/// Depth-first step: appends each not-yet-added collection that this one includes or
		/// excludes, recursing into those that are also BaseCollection, then appends this one.
		/// Referenced guids that are not in the input are ignored, since only input collections are
		/// output.
		/// </summary>
		private void AddCollection(BaseCollection collection ,Dictionary<Guid, CollectionMember> collectionLookup, Set<Guid> parentCollectionGuids, IList<IItem> outList)
		{
			// find all nested collections first
			GuidCollection nestedCollections = collection.GetIncludeCollections();
			// Includes and excludes are treated alike for ordering.
			nestedCollections.AddRange(collection.GetExcludeCollections());
            // Guids are never removed from the set. A finished collection is already marked Added
            // and skipped before the set check, so a hit in the set can only be a collection still
            // on the current recursion path, which means a cycle.
            parentCollectionGuids.Add(collection.Guid);
            
			foreach(Guid filterGuid in nestedCollections)
			{
				CollectionMember member;
				if (collectionLookup.TryGetValue(filterGuid, out member))
				{
					if (!member.Added)
					{
						// A referenced collection of another type is appended at once without
						// looking at its own references.
						BaseCollection nestedCol = member.IResourceCollection as BaseCollection;
						if (nestedCol != null)
						{
                            if (!parentCollectionGuids.Contains(filterGuid))
                            {
                                AddCollection(nestedCol, collectionLookup, parentCollectionGuids, outList);
                            }
                            else
                            {
                                // On a cycle this reference is skipped and logged; the collection
                                // already on the path is appended when its own call finishes, so
                                // members of a cycle simply follow the order of the walk.
                                LogCircularReferenceDetectedErrorMessage(filterGuid, parentCollectionGuids);
                            }
						}
						else
						{
							member.Added = true;
							outList.Add(member.IResourceCollection);
						}
					}
				}
			}

			CollectionMember thisMember;
			// SortByDependencies calls this even for a collection already appended by an earlier
			// walk; this check keeps it from being added twice, and the collection always comes
			// after everything it refers to.
			if (collectionLookup.TryGetValue(collection.Guid, out thisMember))
			{
				if (!thisMember.Added)
				{
					thisMember.Added = true;
					outList.Add(thisMember.IResourceCollection);
				}
			}
		}

		/// <summary>
		/// Same walk as the BaseCollection overload, using the IncludedCollections and
		/// ExcludedCollections properties of the data-source-based explicit collection type.
		/// </summary>
		private void AddCollection(NSDataSrcBasedWithExplicitResourceCollection collection, Dictionary<Guid, CollectionMember> collectionLookup, Set<Guid> parentCollectionGuids, IList<IItem> outList)
		{
			// find all nested collections first
            GuidCollection nestedCollections = collection.IncludedCollections;
			nestedCollections.AddRange(collection.ExcludedCollections);
            parentCollectionGuids.Add(collection.Guid);

			foreach(Guid filterGuid in nestedCollections)
			{
				CollectionMember member;
				if (collectionLookup.TryGetValue(filterGuid, out member))
				{
					if (!member.Added)
					{
						NSDataSrcBasedWithExplicitResourceCollection nestedCol = member.IResourceCollection as NSDataSrcBasedWithExplicitResourceCollection;
						if (nestedCol != null)
						{
                            if (!parentCollectionGuids.Contains(filterGuid))
                            {
                                AddCollection(nestedCol, collectionLookup, parentCollectionGuids, outList);
                            }
                            else
                            {
                                LogCircularReferenceDetectedErrorMessage(filterGuid, parentCollectionGuids);
                            }
						}
						else
						{
							member.Added = true;
							outList.Add(member.IResourceCollection);
						}
					}
				}
			}

			CollectionMember thisMember;
			if (collectionLookup.TryGetValue(collection.Guid, out thisMember))
			{
				if (!thisMember.Added)
				{
					thisMember.Added = true;
					outList.Add(thisMember.IResourceCollection);
				}
			}
		}

        /// <summary>
        /// Builds one event-log error naming the guid where the cycle was found and every guid in
        /// the set. The set holds the path leading to it along with any collections finished
        /// earlier in the same walk.
        /// </summary>
        private static void LogCircularReferenceDetectedErrorMessage(Guid filterGuid, Set<Guid> parents)
        {
            System.Text.StringBuilder logString = new System.Text.StringBuilder();
            logString.AppendLine("Circular reference detected during delta filter membership update. Filter memberships may be not be updated correctly.");
            logString.AppendFormat("A filter contains a circular reference in a sub filter. Guid of filter where discovered = {0}.", filterGuid.ToString());
            logString.AppendLine();

            if (parents != null)
            {
                logString.Append("Parent list for this filter: ");
                foreach (Guid guid in parents)
                {
                    logString.AppendFormat("{0} ", guid.ToString());
                }
            }

            EventLog.ReportError(logString.ToString());
        }

		/// <summary>
		/// This method contains the actual DeltaCollectionUpdateSchedule logic.  This method will
		/// call the DeltaUpdateCollections method to do its work.
		/// </summary>
        private void OnSchedule_Impl()
		{   
            // Profiling scope for the whole pass; values read from the stored procedure are
            // attached to it, and each attach is skipped when the profiler is null.
            using( CodeProfiler codeProfiler = CodeProfiler.StartProfiling("DeltaCollectionUpdateSchedule", "OnSchedule_Impl") )
            {
                // Every exception, including an unreadable last-run setting or a wrapped SQL
                // failure, ends in the catch below, which logs it; nothing is rethrown to the
                // caller.
                try
                {
                    GuidCollection collectionGuids = new GuidCollection();

                    // Read before any database work; an unreadable setting throws here and skips
                    // the whole pass.
                    DateTime lastRunDate = this.LastRunDate;
                
                    using (DatabaseContext context = DatabaseContext.GetContext())
                    {
                        // -1 and MinValue mark values not yet read, so the SQL error message shows
                        // how far reading got before it failed.
                        int numCollections = -1;
                        int numChangedResources = -1;
                        DateTime currentRunTime = DateTime.MinValue;
            
                        // The read is repeated on deadlock, and the guid list is filled inside the
                        // delegate.
                        DatabaseContext.PerformWithDeadlockRetry(Brareza.NS.Configuration.Core.DBDeadlockMaxRetries, delegate(Brareza.Database.IDatabaseContext dbccontext)
                        {
                            // Retrieve data to use to calculate the delta membership
                            try
                            {
                                // Create the prepared statement for retrieving the modified resources
                                using (SqlCommand spcmd = (SqlCommand)dbccontext.CreateCommand())
                                {
                                    spcmd.CommandText = "spDeltaCollectionUpdate";
                                    spcmd.CommandType = System.Data.CommandType.StoredProcedure;
                                    spcmd.Parameters.Add("@LastRunDate", System.Data.SqlDbType.DateTime).Value = lastRunDate;
                                    spcmd.Parameters.Add("@DependantDataClassHint", System.Data.SqlDbType.NVarChar).Value = BaseCollection.DEPENDANT_DATACLASS_HINT;

                                    // get a list of collections that referes to resources other than it's default subcollections (ie. All software dont count)
                                    using (SqlDataReader dataReader = spcmd.ExecuteReader())
                                    {
                                        // spDeltaUpdateResourceScanTimes results
                                        dataReader.Read();
                                        // First result set: a single time taken as this run's
                                        // time; it is stored as the next last-run value if an
                                        // update follows.
                                        currentRunTime = dataReader.GetDateTime(0);

                                        if (codeProfiler != null)
                                        {
                                            CodeProfiler.AttachFunctionParameter(codeProfiler, "currentRunTime", currentRunTime);
                                        }

                                        // Result sets are read strictly in order: run time,
                                        // changed-resource count, collection count, then
                                        // collection guids.
                                        dataReader.NextResult();

                                        // spDeltaCalculateResourceUpdates table created successfully
                                        if (dataReader.Read())
                                        {
                                            numChangedResources = dataReader.GetInt32(0);
                                            if (codeProfiler != null)
                                            {
                                                CodeProfiler.AttachFunctionParameter(codeProfiler, "numChangedResources", numChangedResources);
                                            }
                                        }
                                        else
                                        {
                                            // A missing count row aborts the pass; this exception
                                            // is not a SqlException, so the handler below does not
                                            // wrap it and the outer catch logs it.
                                            throw new BrireRenException("Create of changed resource table failed");
                                        }

                                        dataReader.NextResult();

                                        if (dataReader.Read())
                                        {
                                            // Total collection count, used only in the info log
                                            // and for profiling.
                                            numCollections = dataReader.GetInt32(0);
                                            if (codeProfiler != null)
                                            {
                                                CodeProfiler.AttachFunctionParameter(codeProfiler, "numCollections", numCollections);
                                            }
                                        }
                                        else
                                        {
                                            throw new BrireRenException("Collection count failed.");
                                        }

                                        // Get the collections
                                        if (numChangedResources > 0)
                                        {
                                            // The guid result set is read only when resources
                                            // changed; with none changed the list stays empty and
                                            // no update runs.
                                            dataReader.NextResult();

                                            while (dataReader.Read())
                                            {
                                                collectionGuids.Add(dataReader.GetGuid(0));
                                            }
                                        }
                                    }
                                }
                            }
                            catch (SqlException e)
                            {
                                // Wraps the SQL error with the values read so far, showing which
                                // result set was reached.
                                throw new BrireRenException(string.Format("Unhandled SQL exception during delta collection update - DebugInfo: numCollections={0}, numChangedResources={1}, currentRunTime={2}", numCollections, numChangedResources, currentRunTime), e);
                            }
                        });
            
                        // With no changed resources the update is skipped and the last-run setting
                        // is left as it is, so the next run looks back from the same time.
                        if (numChangedResources > 0)
                        {
                            // Reports changed resources, collections to update and total
                            // collections, for example 'Updating 3 of 40 collections'.
                            EventLog.ReportInfo(string.Format("Delta collection update: {0} resource(s) have changed since last delta collection update schedule run. Updating {1} of {2} collections.", numChangedResources, collectionGuids.Count, numCollections),  GetType().FullName);
                            DeltaUpdateCollections(collectionGuids, currentRunTime);
                        }
                        else 
                        {
                            EventLog.ReportVerbose("Delta collection update: No inventory received since last delta collection update schedule run. Skipping delta collection updates.", GetType().FullName);
                        }
                    }
                    // Runs after either branch, but not when an exception jumps to the catch.
                    WriteLegacyRegistryKey();
                }
                catch ( Exception e )
                {
                    EventLog.ReportError("Error occurred during delta collection updating: " + e.ToString(), GetType().FullName);
                }
            }
		}
		#endregion DeltaCollectionUpdater OnSchedule
		#region Methods and Properties
        /// <summary>
        /// Gets the date and time the delta collection update schedule last ran.
        /// </summary>
        /// <exception cref="BrireRenException">Throws BrireRenException when last run data or format is invalid.</exception>
        public DateTime LastRunDate
        {
            // A missing or blank setting gives a fixed early default date, so the first run passes
            // a far-past time to the procedure; any read or parse failure is rethrown as
            // BrireRenException carrying the raw value and the format.
            get
            {
                DateTime time;
                string value = "";
                try
                {
                    value = Convert.ToString(Brareza.NS.Configuration.Core.Settings[lastRunSettingName]);
                    if (value == null  ||  value.Trim().Length == 0)
                    {
                        time = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        // The culture is fixed to en-US so parsing does not depend on the server
                        // culture; the value must match lastRunDateFormat exactly.
                        time = DateTime.ParseExact(value, lastRunDateFormat, new CultureInfo("en-US") );
                    }
                    return time;
                }
                catch (Exception ex)
                {
                    throw new BrireRenException( String.Format("Error retrieving Collection Last Run Date or it has an invalid format. Value '{0}', Format '{1}'", value, lastRunDateFormat), ex); 
                }
            }
        }

        /// <summary>
        /// Writes the current time to the legacy collection update last run date setting.
        /// </summary>
        public void WriteLegacyRegistryKey()
        {
            // Writes the local clock rather than the procedure's run time, under a separate key,
            // wrapped in ODBC {ts'...'} timestamp syntax.
            Brareza.NS.Configuration.Core.Settings["CollectionsUpdateLastRunDate"] = "{ts'" + DateTime.Now.ToString(lastRunDateFormat) + "'}";
        }
        #endregion Methods and Properties
		/// <summary>
		/// Protect version number used to indicate any version changes for future
		/// schema change updates.
		/// </summary>
		protected virtual int ItemSchemaVersion
		{
			get
			{
				// Constant 1; derived classes can override it to mark a schema change.
				return 1;
			}
		}
		#region OnSaveState/OnRestoreState overrides
		/// <summary>
		/// Saves the item state inside a deltaCollectionUpdateScheduleItem element.
		/// </summary>
		/// <param name="xmlBuilder">The xml reference to add new sections to</param>
		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			// The base state is written inside this wrapper element, so in the saved XML it sits
			// one level down.
			xmlBuilder.WriteStartElement("deltaCollectionUpdateScheduleItem");
			base.OnSaveState(xmlBuilder);
			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// Restores the item state from the given element.
		/// </summary>
		/// <param name="restoreXmlElement">The child section to restore information from</param>
		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			// Only the base class restores anything; this type has no state of its own to read.
			base.OnRestoreState(restoreXmlElement);
 		}
		#endregion OnSaveState/OnRestoreState overrides
	}
}
