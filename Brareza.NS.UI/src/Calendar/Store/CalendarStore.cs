using System;
using Brareza.NS.Scheduling;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Scoping;
using Brareza.NS.Targeting;
using Brareza.Common;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using System.Collections.Generic;
using Brareza.NS.UI.Calendar.Importing;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling;
using Brareza.NS.ResourceManagement;

namespace Brareza.NS.UI.Calendar.Store
{
    // The namespace Brareza.Resource would hide the Resource class from code under Brareza.
    using Resource = Brareza.NS.ResourceManagement.Resource;
    using Brareza.Common.Collections.Generic;

    /// <summary>
    /// Base class for implementation of a calendar data store.
    /// </summary>
    public abstract class CalendarStore
    {
        #region Abstract functions.

        /// <summary>
        /// Inserts occurrences into the store.
        /// </summary>
        /// <param name="sourceItemGuid">guid for store insert</param>
        /// <param name="occurrences">occurrences to insert</param>
        protected abstract void InsertScheduledItemOccurrences(Guid sourceItemGuid, ScheduledItemOccurrence[] occurrences);
        
        /// <summary>
        /// Breaks relations from parent guid to other scheduled items.
        /// </summary>
        /// <param name="parentGuid">Guid of the parent to remove relations to.</param>
        internal abstract void BreakRelationsFromParent(Guid parentGuid);


        /// <summary>
        /// Breaks relations to child guid to other scheduled items.
        /// </summary>
        /// <param name="childGuid">Guid of the child to remove relations to.</param>
        internal abstract void BreakRelationsToChild(Guid childGuid);

        /// <summary>
        /// Inserts a relationship between two scheduled items.
        /// </summary>
        /// <param name="parentGuid">The parent of the relationship.</param>
        /// <param name="childGuid">The child of the relationship.</param>
        protected abstract void InsertScheduledItemRelation(Guid parentGuid, Guid childGuid);

        protected abstract void InsertOrUpdateScheduledItemOnly(ScheduleInfo info);

        protected abstract void InsertResourceTargetReferences(Guid sourceItemGuid, IResourceTargetList targets);

        protected abstract void InsertResourceReferences(Guid sourceItemGuid, GuidCollection resourceGuids);

        internal abstract StoreScheduledItemOccurrence[] GetStoredOccurrencesForScheduledItem(Guid scheduledItemGuid, DateTime? queryStartTime, DateTime? queryEndTime);

        internal abstract void DeleteScheduledItemAndOccurrences(Guid sourceItemGuid);

        internal abstract void DeleteScheduledItemOccurrences(Guid sourceItemGuid);

        protected abstract void DoDeletionOfAllScheduledItemsAndOccurrencesForImporter(Guid CalendarSerializerTypeGuid);

        protected abstract void DeleteResourceAndResourceTargetReferences(Guid sourceItemGuid);

        internal abstract void ClearEntireStore();

        /// <summary>
        /// Gets the earliest and latest non-null times for occurrences in the store.
        /// </summary>
        public abstract DateTime[] GetOccurrenceTimeExtents();
        
        /// <summary>
        /// Checks to see if there are any occurrences in the store for the given 
        /// source item guid provided.
        /// </summary>
        /// <param name="sourceItemGuid">Source item guid to check on.</param>
        /// <returns>true, if the source item guid is in the store, otherwise false.</returns>
        public abstract bool IsScheduledItemInStore(Guid sourceItemGuid);

        protected abstract Brareza.Common.Collections.Generic.ISet<Guid> GetStoredResourceTargetsForScheduledItem(Guid sourceItemGuid);

        public abstract ISet<Guid> GetStoredResourcesForScheduledItem(Guid sourceItemGuid);

        /// <summary>
        /// Gets occurrences by date range for certain itemTypes, sources, and resource targets.
        /// </summary>
        /// <param name="filterBy">how to filter your query</param>
        /// <param name="filterText">text to filter by (can be passed as null string for empty list)</param>
        /// <param name="itemTypeGuids">Scheduled item types to filter by (can be passed as list with 0 elements for empty list)</param>
        /// <param name="frequencyThreshold">something that indicates we only want the events going back in time.</param>
        /// <param name="start">query start time</param>
        /// <param name="end">query end time</param>
        /// <param name="parentItemGuid">If you only want occurrences for child items, pass in the guid of the parent event.</param>
        public abstract ScheduledItemResultSet GetScheduledItemsByDateRange(CalendarFilterByType filterBy, 
            string filterText, 
            GuidCollection itemTypeGuids, 
            TimeSpan frequencyThreshold, 
            DateTime start, 
            DateTime end, 
            Guid parentItemGuid);

        /// <summary>
        /// Gets schedule info for scheduled items specified by their source item guids.
        /// </summary>
        /// <param name="sourceItemGuids">the guids to look for scheduled items for</param>
        /// <param name="occurrenceCreationStartTime">The occurrenceCreationStartTime for the bounds of range query</param>
        /// <param name="occurrenceCreationEndTime">The occurrenceCreationEndTime value for the bounds of the range query</param>
        public abstract List<ScheduleInfoResult> GetScheduledItemsBySourceItemGuid(GuidCollection sourceItemGuids, DateTime occurrenceCreationStartTime, DateTime occurrenceCreationEndTime);

        /// <summary>
        /// Search the store
        /// </summary>
        /// <param name="searchString">Snail searchString</param>
        /// <returns>Full text items - returns a collection of source item guids that matches the searchString.</returns>
        public abstract ReadOnlyGuidCollection SearchStore(string searchString);

        /// <summary>
        /// Returns a dictionary of guids and modified dates - those scheduled items in the store that were last updated within the specification start and end time.
        /// </summary>
        /// <param name="startTime">the time to start looking in the store for updated scheduled items</param>
        /// <param name="endTime">the time to stop looking in the store for updated scheduled items</param>
        /// <returns>a dictionary of guids and modified dates</returns>
        public abstract Dictionary<Guid, DateTime> GetScheduledItemsByLastUpdateTime(DateTime startTime, DateTime endTime);

        /// <summary>
        /// Checks the store to see if a scheduled item type can have child scheduled items.
        /// </summary>
        /// <param name="sourceItemGuid">Guid to look for.</param>
        /// <returns>true, if the scheduled item can have child events</returns>
        protected abstract bool IsScheduledItemAPeriodItem(Guid sourceItemGuid);

        /// <summary>
        /// Get the schedule relationships from the store eagerly.
        /// </summary>
        /// <param name="parentGuids">Guids to get child relationship data for.</param>
        /// <returns>A dictionary of Parent guids mapped to child guids.</returns>
        internal abstract Dictionary<Guid, GuidCollection> GetScheduleRelationships(GuidCollection parentGuids);
        #endregion

        #region Public Accessors
        /// <summary>
        /// Inserts a scheduled item and its occurrences into the store.  If a scheduled item with the same source item
        /// guid was previously in the store, its scheduled item record and all its previous occurrences are deleted.
        /// This function should only be called by CalendarItems.
        /// </summary>
        /// <param name="info">info to insert</param>
        /// <param name="occurrenceGenerationSettings">Occurrence generation settings.</param>
        internal void InsertOrUpdateScheduledItem(ScheduleInfoInput info, OccurrenceGenerationSettings occurrenceGenerationSettings)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("Calendar", "InsertOrUpdateScheduledItem"))
            {
                // The profiler returns null when profiling is off. The parameters are attached
                // only when it is on.
                if (cp != null)
                {
                    CodeProfiler.AttachFunctionParameter("occurrenceGenerationStart", occurrenceGenerationSettings.GetOccurrenceCreationStartTime());
                    CodeProfiler.AttachFunctionParameter("occurrenceGenerationEnd", occurrenceGenerationSettings.GetOccurrenceCreationEndTime());
                }

                // Insert or update the schedule info.
                using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "InsertOrUpdateScheduledItemOnly"))
                {
                    // The item record is written before its references and occurrences, so those
                    // rows have a parent record to attach to.
                    InsertOrUpdateScheduledItemOnly(info);
                }

                // Create or recreate the resource target/resource references.
                using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "CreateOrRecreateResourceTargetReferences"))
                {
                    // clear the database of all instances of the targets and resources with that source guid.
                    DeleteResourceAndResourceTargetReferences(info.SourceItemGuid);

                    // recreate all the targets
                    if (info.GetResourceTargets() != null)
                    {
                        InsertResourceTargetReferences(info.SourceItemGuid, info.GetResourceTargets());
                    }

                    // create all the resource guids.  This will not break if the resource guid and the target guids
                    // overlap.  It is possible to have duplicate target guids for an event with the same target, its an issue
                    // when Snail creates those duplicates, but Calendar doesn't care.  When Calendar finds more than one
                    // event from any of these calls it ignores it.
                    if (info.ResourceGuids.Count > 0)
                    {
                        InsertResourceReferences(info.SourceItemGuid, new GuidCollection(info.ResourceGuids));
                    }
                }

                // Create or recreate the occurrence data.
                using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "CreateOrRecreateOccurrenceData"))
                {
                    // delete all occurrence guids
                    DeleteScheduledItemOccurrences(info.SourceItemGuid);

                    if (info.Schedule != null)
                    {
                        using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "GenerateOccurrencesAndInsertIntoStore"))
                        {
                            // Only occurrences inside the generation window are stored. Widening
                            // the window requires a reinsert to fill in the missing range.
                            InsertScheduledItemOccurrences(info.SourceItemGuid,
                                info.Schedule.GetOccurrencesForSchedule(occurrenceGenerationSettings.GetOccurrenceCreationStartTime(),
                                                                        occurrenceGenerationSettings.GetOccurrenceCreationEndTime()));	// occurrence in occurrenceGenerationStart..occurrenceGenerationEnd range
                        }
                    }
                    else
                    {
                        // A null Schedule is expected when the item uses a shared schedule, so
                        // nothing is generated for it. The warning fires only when both the
                        // schedule and the shared guid are missing. The old occurrences have
                        // already been deleted at that point.
                        if (info.SharedScheduleGuid == Guid.Empty)
                        {
                            // if its null, it should be a shared schedule guid and not null!
                            EventLog.ReportWarning(string.Format("A schedule was encountered ({0}) which has neither a shared schedule Guid or schedule XML. " +
                                "This is most likely an error in the Calendar serializer for that item type.", info.SourceItemGuid));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts occurrences into the store.
        /// </summary>
        /// <param name="sourceItemGuid">guid for store insert</param>
        /// <param name="occurrenceGroups">occurrences to insert</param>
        protected void InsertScheduledItemOccurrences(Guid sourceItemGuid, IEnumerable<ScheduledItemOccurrenceGroup> occurrenceGroups)
        {
            // Groups are flattened so the store receives one batch. Empty groups add nothing, and
            // the flattened array may be empty.
            List<ScheduledItemOccurrence> allOccurrences = new List<ScheduledItemOccurrence>();

            foreach (ScheduledItemOccurrenceGroup scheduledItemOccurrenceGroup in occurrenceGroups)
            {
                allOccurrences.AddRange(scheduledItemOccurrenceGroup.Occurrences);
            }

            InsertScheduledItemOccurrences(sourceItemGuid, allOccurrences.ToArray());
        }

        /// <summary>
        /// Relate two scheduled items.
        /// </summary>
        /// <param name="parentGuid">The parent scheduled item guid</param>
        /// <param name="childGuid">The child scheduled item guid</param>
        internal void RelateScheduledItems(Guid parentGuid, Guid childGuid)
        {
            // If the childGuid source doesn't point to an item that can generate
            // child events, throw
            if (!IsScheduledItemAnEventItem(childGuid))
            {
                throw new ArgumentException(
                    string.Format("Scheduled item: {0} is not an event item, so cannot be a \"child\".",
                                  childGuid));
            }

            // insert/update the relationship
            InsertScheduledItemRelation(parentGuid, childGuid);
        }

        /// <summary>
        /// Deletes the scheduled item and all occurrences of the scheduled item for the given CalendarSerializerType.
        /// </summary>
        /// <param name="CalendarSerializerType">Calendar serializer type.</param>
        internal void DeleteAllScheduledItemsAndOccurrencesForImporter(Type CalendarSerializerType)
        {
            // Only direct subclasses of CalendarSerializer pass; a type that derives through an
            // intermediate serializer class is rejected here too. The type's GUID is what
            // identifies the importer's rows in the store.
            if (CalendarSerializerType.BaseType != typeof(CalendarSerializer))
            {
                throw new ArgumentException(string.Format("{0} is not a calendar serializer type.", CalendarSerializerType.FullName));
            }
            
            DoDeletionOfAllScheduledItemsAndOccurrencesForImporter(CalendarSerializerType.GUID);
        }

        /// <summary>
        /// Gets an instance of the store with which to perform calendar management operations.
        /// </summary>
        /// <returns>Instance of the calendar store using the specified provider.</returns>
        public static CalendarStore GetInstance()
        {
            // Every call returns a new DatabaseStore; no instance is cached or shared.
            return new DatabaseStore();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Filters the resource target guids by user read permission.
        /// </summary>
        /// <param name="resourceTargetGuids">The resource target guids.</param>
        /// <returns>Resource target guids whose source item the user has read permission for.</returns>
        protected ISet<Guid> FilterResourceTargetGuidsByUserReadPermission(ISet<Guid> resourceTargetGuids)
        {
            // Get a list of resources that the user has scope on
            string userMemberships = String.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());
            // The result of this call is not used; only the membership string built above feeds
            // the scope filter further down.
            ScopeHelper.GetTrusteeResources(userMemberships);

            // Filter out any resource targets that aren't readable with the current users permissions.
            ISet<Guid> authorizedResources = SecurityCache.Demand(resourceTargetGuids, new Set<Guid>(new Guid[]{SecurityPermissionConstant.Read}));

            // Collect all the resources that are readable for this user, taking into account resource scope.
            Set<Guid> filteredResourceTargetGuids = new Set<Guid>();
            foreach (Guid resourceTargetGuid in authorizedResources)
            {
                // Get the item from the guid.
                ItemManagement.IItem item = ItemManagement.Item.GetItem(resourceTargetGuid);
                // Guids that no longer resolve to an item, or that resolve to an item which is not
                // an IResourceTarget, are skipped silently rather than treated as errors.
                if (item != null)
                {
                    IResourceTarget resourceTarget = item as IResourceTarget;
                    if (resourceTarget != null)
                    {
                        IResourceList evaluatedResources = resourceTarget.Evaluate();
                        IResourceList filteredResources = ScopeHelper.FilterResources(evaluatedResources, userMemberships);
                        // A target is kept only if at least one of its evaluated resources is in
                        // the user's scope. A target that evaluates to no resources is always
                        // dropped.
                        if (filteredResources.Count > 0)
                        {
                            filteredResourceTargetGuids.Add(resourceTargetGuid);
                        }
                    }
                }
            }

            return filteredResourceTargetGuids;
        }

        /// <summary>
        /// Every call evaluates each target again, so the cost grows with resources × targets × the
        /// size of each evaluation. An empty target set always returns false.
        /// </summary>
        private bool IsResourceInResourceTargets(Guid resourceGuid, ISet<Guid> resourceTargetGuids)
        {
            foreach (Guid resourceTargetGuid in resourceTargetGuids)
            {
                ItemManagement.IItem item = ItemManagement.Item.GetItem(resourceTargetGuid);
                if (item != null)
                {
                    IResourceTarget resourceTarget = item as IResourceTarget;
                    if (resourceTarget != null)
                    {
                        IResourceList evaluatedResources = resourceTarget.Evaluate();
                        // Evaluate returns an IResourceList, and it is cast so its members can be
                        // read as items with a Guid.
                        foreach (ItemManagement.IItem resource in (IEnumerable<Resource>)evaluatedResources)
                        {
                            if (resource.Guid == resourceGuid)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks to see if all of the resources in resourceGuids are in the resource target with
        /// ID resourceTargetId.
        /// </summary>
        /// <param name="resourceGuids">Resource guids to check</param>
        /// <param name="resourceTargetGuids">Resource target guid to check</param>
        /// <returns>
        /// TRUE if all the resources in resourceGuids are in resourceTargetId.
        /// FALSE, if at least one of the resources is NOT in resourceTargetId.
        /// </returns>
        protected bool AreResourcesInResourceTargets(ISet<Guid> resourceGuids, ISet<Guid> resourceTargetGuids)
        {
            if (resourceGuids == null)
            {
                throw new ArgumentNullException("resourceGuids");
            }
            if (resourceTargetGuids == null)
            {
                throw new ArgumentNullException("resourceTargetGuids");
            }

            // An empty resource set returns false rather than the vacuous true. Callers get "not
            // contained" for items that have no resources.
            if (resourceGuids.Count == 0)
            {
                // None of the resources are included - they aren't all in the targeting list.
                return false;
            }

            foreach (Guid resourceGuid in resourceGuids)
            {
                if (!IsResourceInResourceTargets(resourceGuid, resourceTargetGuids))
                {
                    // At least one of the resources is not included - they aren't all in the targeting list.
                    return false;
                }
            }

            // All of the resources are in the list - they are in the targeting list.
            return true;
        }

        /// <summary>
        /// Checks to see if ANY of the resources in resourceGuids are in the resource target with
        /// ID resourceTargetId.
        /// </summary>
        /// <param name="resourceGuids">Resource guids to check</param>
        /// <param name="resourceTargetGuids">Resource target guids to check</param>
        /// <returns>
        /// TRUE if at least one of the resources in resourceGuids
        /// is in resourceTargetId.
        /// FALSE, if NONE of the resources is in resourceTargetId.
        /// </returns>
        protected bool DoesResourceListIntersectResourceTargetList(ISet<Guid> resourceGuids, ISet<Guid> resourceTargetGuids)
        {
            // No null checks are made here, unlike AreResourcesInResourceTargets. An empty
            // resourceGuids returns false.
            foreach (Guid resourceGuid in resourceGuids)
            {
                if (IsResourceInResourceTargets(resourceGuid, resourceTargetGuids))
                {
                    return true;
                }
            }

            // If none of the resource guids were in the list, return false. 
            return false;
        }

        /// <summary>
        /// Converts a comma separated string of GUIDs to a GuidCollection.  This is necessary
        /// to handle the case of searching for one GUID and we accidentally did not just use
        /// a GUID.
        /// </summary>
        /// <param name="str">String to convert.</param>
        /// <returns>GuidCollection of converted GUIDs.</returns>
        protected GuidCollection StringToGuidCollection(string str)
        {
            // Null and whitespace-only input both give an empty collection, not an error.
            if (str == null)
            {
                str = string.Empty;
            }
            else
            {
                str = str.Trim();
            }

            if (str == string.Empty)
            {
                // return an empty GuidCollection
                return new GuidCollection();
            }

            List<string> guidStringList = new List<string>();

            // single or multiple Guids handling
            if (str.Contains(","))
            {
                // multiple guids in a string
                guidStringList.AddRange(str.Split(','));
            }
            else
            {
                // single guid in a string
                guidStringList.Add(str);
            }

            // parse the strings into guids
            GuidCollection guidCollection = new GuidCollection();
            foreach (string guidString in guidStringList)
            {
                try
                {
                    // may throw a format exception or overflow exception
                    Guid foundGuid = new Guid(guidString);
                    guidCollection.Add(foundGuid);
                }
                catch (FormatException)
                {
                    LogInvalidGuidString(guidString);
                }
                catch (OverflowException)
                {
                    LogInvalidGuidString(guidString);
                }
            }

            return guidCollection;
        }

        private void LogInvalidGuidString(string guidString)
        {
            // The stack trace is appended so the warning shows which query passed the bad filter
            // text.
            EventLog.ReportWarning(
                string.Format("Encountered an invalid filter Guid string ({0}) while querying the Calendar Data Store. "
                              + "It has been disregarded in the processing of the query.", 
                              guidString)
                + " \n"
                + Environment.StackTrace);
        }

        /// <summary>
        /// Determines if a scheduled item can be a child (has no occurrences of its own).
        /// </summary>
        /// <param name="sourceItemGuid">The item to check if it is an event item.</param>
        /// <returns>true if it is an event item, false if not.</returns>
        protected bool IsScheduledItemAnEventItem(Guid sourceItemGuid)
        {
            // if it is not a period item, it must be an event item.
            return !IsScheduledItemAPeriodItem(sourceItemGuid);
        }

        /// <summary>
        /// Gets a list of Guids of known parent items for the passed results set.
        /// </summary>
        /// <param name="results">The results to get parent items for.</param>
        /// <returns>A GuidCollection filled with the Guids of parent items.</returns>
        protected GuidCollection GetParentItemGuids(ScheduleInfoResult[] results)
        {
            // The collection is built so that child relations can be loaded in one store query. An
            // empty results array gives an empty collection.
            GuidCollection parentGuidCollection = new GuidCollection();

            // We only need the parent guids - this collection will be used to 
            // load child relationships in a single query to the database.

            // if the source item type is an event...
            // add the shared schedule guid.
            // if the source item type is a period...
            // add the source item guid.
            foreach (ScheduleInfoResult scheduledResult in results)
            {
                // Period items are parents in their own right. An event's parent is its shared
                // schedule, and events without one have no parent. The Contains checks keep each
                // guid in the list only once.
                if (scheduledResult.ScheduledItemType == ScheduledItemType.Period)
                {
                    // add source item guid
                    if (!parentGuidCollection.Contains(scheduledResult.SourceItemGuid))
                    {
                        parentGuidCollection.Add(scheduledResult.SourceItemGuid);
                    }
                }
                else if (scheduledResult.ScheduledItemType == ScheduledItemType.Event)
                {
                    // add shared schedule guid
                    if ((scheduledResult.SharedScheduleGuid != Guid.Empty) 
                        && !parentGuidCollection.Contains(scheduledResult.SharedScheduleGuid))
                    {
                        parentGuidCollection.Add(scheduledResult.SharedScheduleGuid);
                    }
                }
            }

            return parentGuidCollection;
        }

        #endregion
    }
}
