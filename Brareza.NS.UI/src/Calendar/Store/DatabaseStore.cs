using System;
using System.Data;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scheduling;
using Brareza.NS.Targeting;
using Brareza.NS.UI.Calendar.Store.DataAccessLayer;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using System.Data.SqlClient;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using ISet = Brareza.Common.Collections.Generic.ISet<System.Guid>;
using Brareza.Database.DataAccessLayer;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.UI.Calendar.Store
{
	public class DatabaseStore : CalendarStore
	{
		internal static DateTime SqlServerMinimumDateValue = new DateTime(1753, 1, 1);
		
		#region Protected / Private members and methods

		private const int INSERT_RESOURCE_REFERENCES_USING_BULK_COPY_THRESHOLD = 5;

		#region CalendarStore overrides

		protected override void InsertOrUpdateScheduledItemOnly(ScheduleInfo info)
		{
			DataAccessLayer<StoreDal>.Instance.spCalendarInsertUpdateScheduledItem(
				info.SourceItemGuid,
				info.SourceItemName, 
				info.CalendarScheduleXml, 
				info.SourceItemTypeGuid, 
				info.SerializerTypeGuid, 
				info.ScheduledItemType == ScheduledItemType.Period, 
				(int)info.TimeContext,
				info.SharedScheduleGuid);
		}

		#endregion

		#region Store specific abstract overrides

		public override DateTime[] GetOccurrenceTimeExtents()
		{
			try
			{
				TypedRecordset<OccurrenceDataExtentsDataSetRow> dataExtents = DataAccessLayer<StoreDal>.Instance.spCalendarGetOccurrenceTimeExtents();
				// Only row 0 is checked, so the recordset must always return exactly one row, even
				// when the table holds no occurrences; its null extents then read as DateTime.MinValue.
				if (dataExtents[0].EarliestOccurrence == DateTime.MinValue)
				{
					throw new BrireRenException("Calendar occurrence data has not yet been loaded into the store.");
				}
				// Element 0 is the earliest occurrence and element 1 is the latest.
				return new DateTime[]{dataExtents[0].EarliestOccurrence,dataExtents[0].LatestOccurrence};
			}
			catch(SqlException e)
			{
				throw new BrireRenException("Error accessing database.", e);
			}
		}

		internal override void DeleteScheduledItemAndOccurrences(Guid sourceItemGuid)
		{
			DataAccessLayer<StoreDal>.Instance.spCalendarDeleteScheduledItemAndReferences(sourceItemGuid);
		}

		protected override void DoDeletionOfAllScheduledItemsAndOccurrencesForImporter(Guid CalendarSerializerTypeGuid)
		{
			DataAccessLayer<StoreDal>.Instance.spCalendarDeleteScheduledItemsForImporter(CalendarSerializerTypeGuid);
		}

		protected override void InsertScheduledItemOccurrences(Guid sourceItemGuid, ScheduledItemOccurrence[] occurrences)
		{
			// The code always uses SqlBulkCopy for occurrences.
			InsertScheduledItemOccurrencesUsingSqlBulkCopy(sourceItemGuid, occurrences);
		}

		private void InsertScheduledItemOccurrencesUsingSqlBulkCopy(Guid sourceItemGuid, ScheduledItemOccurrence[] occurrences)
		{
			if(sourceItemGuid == Guid.Empty)
			{
				throw new ArgumentException("sourceItemGuid");
			}
			if(occurrences == null)
			{
				throw new ArgumentNullException("resourceGuids");
			}

			// This is somewhat ineffieicent, but we basically build a datatable with all of the information 
			// that we want to insert, then call SqlBulkCopy.WriteToServer(DataTable) to do the insert.

			// ASSUMPTIONS:
			// - The destination table is located on the database that our Context indicates we are using.
			//   i.e. we do not need to worry about having calls open on two connections.  This is
			//   important as SqlTransactions do not span connections and hence the sql that we output
			//   may not be rolled back properly if the inserts are done on two different connections.

			DataTable data = new DataTable();
			// The column names and their order must match the CalendarScheduledItemOccurrence
			// table. No column mappings are set, so SqlBulkCopy maps the columns by position.
			data.Columns.Add("Guid", typeof(Guid));
			data.Columns.Add("SourceItemGuid", typeof(Guid));
			data.Columns.Add("StartTime", typeof(DateTime));
			data.Columns.Add("EndTime", typeof(DateTime));
			data.Columns.Add("StatusGuid", typeof(Guid));

			foreach(ScheduledItemOccurrence scheduledItemOccurrence in occurrences)
			{
				if(scheduledItemOccurrence != null)
				{
					if(scheduledItemOccurrence.EndTime.HasValue)
					{
						// Each row gets a new occurrence GUID and an empty status GUID. Null
						// entries in the occurrences array are skipped without any error.
						data.Rows.Add(new object[] { Guid.NewGuid(), sourceItemGuid, scheduledItemOccurrence.StartTime, scheduledItemOccurrence.EndTime.Value, Guid.Empty });
					}
					else
					{
						// An occurrence with no end time is stored with SqlServerMinimumDateValue
						// as its end time. Readers of the table must treat that date as meaning no
						// end. 1753-01-01 is the earliest date the SQL Server datetime type
						// accepts, and a null column value is not used here.
						data.Rows.Add(new object[] { Guid.NewGuid(), sourceItemGuid, scheduledItemOccurrence.StartTime, SqlServerMinimumDateValue, Guid.Empty });
					}
				}
			}

			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				string transactionName = Guid.NewGuid().ToString("N");
				using(SqlTransaction transaction = ((SqlConnection)dbContext.Connection).BeginTransaction(transactionName))
				{
					// Sets a savepoint named after the transaction, so the catch block can roll
					// back to it by name. The whole table goes in one WriteToServer call and one
					// commit, because BatchSize 0 sends all rows as a single batch.
					transaction.Save(transactionName);
					try
					{
						using(SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)dbContext.Connection, SqlBulkCopyOptions.Default, transaction))
						{
							bulkCopy.DestinationTableName = "CalendarScheduledItemOccurrence";
							bulkCopy.BatchSize = 0;
							bulkCopy.WriteToServer(data);
						}
						transaction.Commit();
					}
					catch(Exception e)
					{
						try
						{
							// Rolls back to the savepoint and then commits, which leaves nothing
							// written. Any error from these calls is swallowed, so that the
							// original exception from the bulk copy is the one that gets processed
							// and rethrown.
							transaction.Rollback(transactionName);
							transaction.Commit();
						}
						catch
						{
							// For some reason in .net 1.x, an exception is thrown if 
							// you rollback a transaction that has already been rolled back.
						}
						dbContext.ProcessException(e);
						throw;
					}
				}
			}
		}

		private void InsertResourceReferencesUsingSqlBulkCopy(Guid sourceItemGuid, GuidCollection resourceGuids)
		{
			if(sourceItemGuid == Guid.Empty)
			{
				throw new ArgumentException("sourceItemGuid");
			}
			if(resourceGuids == null)
			{
				throw new ArgumentNullException("resourceGuids");
			}

			// This is somewhat ineffieicent, but we build a datatable full of all of the information 
			// that we want to insert, then call SqlBulkCopy.WriteToServer(DataTable) to do the insert.
			DataTable data = new DataTable();
			// No column mappings are set, so these columns map to CalendarScheduledItemResource by
			// position.
			data.Columns.Add("SourceItemGuid", typeof(Guid));
			data.Columns.Add("ResourceGuid", typeof(Guid));

			foreach(Guid resourceGuid in resourceGuids)
			{
				data.Rows.Add(new object[] { sourceItemGuid, resourceGuid });
			}

			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				string transactionName = Guid.NewGuid().ToString("N");
				using(SqlTransaction transaction = ((SqlConnection)dbContext.Connection).BeginTransaction(transactionName))
				{
					transaction.Save(transactionName);
					try
					{
						using(SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)dbContext.Connection, SqlBulkCopyOptions.Default, transaction))
						{
							bulkCopy.DestinationTableName = "CalendarScheduledItemResource";
							bulkCopy.BatchSize = 0;
							bulkCopy.WriteToServer(data);
						}
						transaction.Commit();
					}
					catch(Exception e)
					{
						try
						{
							transaction.Rollback(transactionName);
							transaction.Commit();
						}
						catch
						{
							// For some reason in .net 1.x, an exception is thrown if 
							// you rollback a transaction that has already been rolled back.
						}
						dbContext.ProcessException(e);
						throw;
					}
				}
			}
		}

		internal override void DeleteScheduledItemOccurrences(Guid sourceItemGuid)
		{
			DataAccessLayer<StoreDal>.Instance.spCalendarDeleteScheduledItemOccurrences(sourceItemGuid);
		}

		internal override void BreakRelationsFromParent(Guid parentGuid)
		{
			DataAccessLayer<StoreDal>.Instance.spCalendarDeleteChildRelationsForParentScheduledItem(parentGuid);
		}

		internal override void BreakRelationsToChild(Guid childGuid)
		{
			DataAccessLayer<StoreDal>.Instance.spCalendarDeleteParentRelationsForChildScheduledItem(childGuid);
		}

		protected override void InsertScheduledItemRelation(Guid parentGuid, Guid childGuid)
		{
			try
			{
				// A duplicate insert from concurrent writers surfaces here as a SqlException. It
				// is logged and not rethrown, so the caller goes on as if the insert succeeded.
				DataAccessLayer<StoreDal>.Instance.spCalendarInsertScheduledItemRelation(parentGuid, childGuid);
			}
			catch(SqlException ex)
			{
				// A SqlException can be thrown here if multiple processes attempt to insert the same relationship at the same
				// time. Logging the exception is fine as it should be common and has no affect.

				EventLog.ReportException(
					String.Format("A database exception occurred while writing Calendar scheduled item relation information to the database. Parent: {0}, Child: {1}. This may have resulted from two concurrent threads attempting to insert the same relationship data twice.", parentGuid, childGuid),
					ex);
			}
		}

		public override bool IsScheduledItemInStore(Guid sourceItemGuid)
		{
			// Any result other than 0 or 1 is treated as a store error and raises an exception,
			// instead of being read as a boolean.
			int result = DataAccessLayer<StoreDal>.Instance.spCalendarScheduledItemExists(sourceItemGuid); //only returns a 1 or 0

			bool exists;
			if(result == 0)
			{
				exists = false;
			}
			else if(result == 1)
			{
				exists = true;
			}
			else
			{
				throw new BrireRenException(
					String.Format("A value other than 0 or 1 was returned by spCalendarScheduledItemExists. This shoudn't happen.", sourceItemGuid));
			}

			return exists;
		}

		protected override void InsertResourceTargetReferences(Guid sourceItemGuid, IResourceTargetList targets)
		{
			// A null target is logged as a warning and skipped. The rest of the targets are still
			// inserted.
			foreach(IResourceTarget resourceTarget in targets)
			{
				if (resourceTarget == null)
				{
					EventLog.ReportWarning(String.Format("Encountered a null reference while enumerating the resource targets for the Item: {0}. The cause of this may be that the Item has inline resource target references and is being saved for the first time.", sourceItemGuid));

					// Will try to continue on...

					continue;
				}

				DataAccessLayer<StoreDal>.Instance.spCalendarInsertScheduledItemResourceTargetReference(
					sourceItemGuid,
					resourceTarget.Guid);
			}
		}

		protected override void InsertResourceReferences(Guid sourceItemGuid, GuidCollection resourceGuids)
		{
			// Fewer than 5 references are inserted with one stored-procedure call each. At 5 or
			// more, a single bulk copy is used instead. For example, 4 GUIDs make 4 calls, while 5
			// GUIDs make one bulk write.
			if(resourceGuids.Count < INSERT_RESOURCE_REFERENCES_USING_BULK_COPY_THRESHOLD)
			{
				foreach(Guid resourceGuid in resourceGuids)
				{
					// This message is logged once per GUID inside the loop, and each time it
					// reports the full count rather than a running number.
					EventLog.ReportVerbose(String.Format("Inserting {0} resource references for {1} using stored proc.", resourceGuids.Count, sourceItemGuid));
					DataAccessLayer<StoreDal>.Instance.spCalendarInsertScheduledItemResourceReference(
						sourceItemGuid,
						resourceGuid);
				}
			}
			else
			{
				EventLog.ReportVerbose(String.Format("Inserting {0} resource references for {1} using SQL bulk copy.", resourceGuids.Count, sourceItemGuid));
				InsertResourceReferencesUsingSqlBulkCopy(sourceItemGuid, resourceGuids);
			}
		}
		
		protected override void DeleteResourceAndResourceTargetReferences(Guid sourceItemGuid)
		{
			DataAccessLayer<StoreDal>.Instance.spCalendarDeleteResourceAndResourceTargetReferences(sourceItemGuid);
		}

		protected override ISet GetStoredResourceTargetsForScheduledItem(Guid sourceItemGuid)
		{
			TypedRecordset<GuidDataSetRow> storedResourceTargetGuids = DataAccessLayer<StoreDal>.Instance.spCalendarSelectScheduledItemResourceTargets(sourceItemGuid);

			Set<Guid> returnSet = new Set<Guid>();

			foreach(GuidDataSetRow row in storedResourceTargetGuids)
			{
				returnSet.Add(row.Guid);
			}

			return returnSet;
		}

		public override ISet GetStoredResourcesForScheduledItem(Guid sourceItemGuid)
		{
			TypedRecordset<GuidDataSetRow> storedResourceGuids = DataAccessLayer<StoreDal>.Instance.spCalendarSelectScheduledItemResources(sourceItemGuid);

			Set<Guid> returnSet = new Set<Guid>();

			foreach(GuidDataSetRow row in storedResourceGuids)
			{
				returnSet.Add(row.Guid);
			}

			return returnSet;
		}

		public override List<ScheduleInfoResult> GetScheduledItemsBySourceItemGuid(GuidCollection sourceItemGuids, DateTime occurrenceCreationStartTime, DateTime occurrenceCreationEndTime)
		{
			if(sourceItemGuids == null)
			{
				throw new ArgumentNullException("sourceItemGuids");
			}

			List<ScheduleInfoResult> returnList = new List<ScheduleInfoResult>();

			if(sourceItemGuids.Count > 0)
			{
				// The DAL is called only for a non-empty list. An empty input returns an empty
				// list without touching the database.
				string guidList = this.CreateGuidListStringForStoredProc(sourceItemGuids);
				List<ScheduledItemDataSetRow> rows = DataAccessLayer<StoreDal>.Instance.spCalendarSelectScheduledItemsBySourceItemGuid(guidList);
				Item item;
				foreach(ScheduledItemDataSetRow row in rows)
				{
					// Rows whose Item cannot be loaded are dropped and only logged, so the result
					// can be shorter than the input list.
					if (Item.TryGetItem(row.SourceItemGuid, out item))
					{
						ScheduleInfoResult singleReturnItem = new ScheduleInfoResult(item, row.ImporterTypeGuid, row.ScheduleXml, (ScheduleTimeContext) row.ScheduleTimeContext, row.IsPeriodItem ? ScheduledItemType.Period : ScheduledItemType.Event, row.SharedScheduleGuid, occurrenceCreationStartTime, occurrenceCreationEndTime);
						returnList.Add(singleReturnItem);
					}
					else
					{
						EventLog.ReportProfile(String.Format("Calendar query: Item {0} was excluded as the underlying Item could not be obtained.", row.SourceItemGuid.ToString()));
					}
				}
			}
      
			return returnList;
		}

		public override ScheduledItemResultSet GetScheduledItemsByDateRange(CalendarFilterByType filterBy, string filterText, GuidCollection itemTypeGuids, TimeSpan frequencyThreshold, DateTime start, DateTime end, Guid parentItemGuid)
		{
			if(filterText == null)
			{
				filterText = String.Empty;
			}

			// Make sure that an invalid value was not specified for the frequency threshold.

			if(frequencyThreshold < new TimeSpan(0))
			{
				throw new ArgumentException("frequencyThreshold cannot be negative.", "frequencyThreshold");
			}

			if(start >= end)
			{
				throw new ArgumentException("Start time must be before end time.");
			}

			// Child items are included when the configuration says parents load expanded, or when
			// a particular parent item is being queried.
			bool includeChildItems = (Brareza.NS.Configuration.Core.CalendarLoadParentItemsExpanded || parentItemGuid != Guid.Empty);

			GuidCollection filterResourceGuidsCollection = StringToGuidCollection(filterText);
			ISet queryResources = null;
			ISet queryResourceTargets = null;

			if(filterBy == CalendarFilterByType.Resource)
			{
				queryResources = new Set<Guid>(ItemHelper.FilterItemGuidsByType(filterResourceGuidsCollection, typeof(Brareza.Resource.IResource)));
				// The resource filter is narrowed to the resources the user can read. If nothing
				// remains, the query goes on with an empty set rather than failing.
				queryResources = SecurityCache.Demand(new Set<Guid>(queryResources), new Set<Guid>(new Guid[] { SecurityPermissionConstant.Read }));
				if(queryResources.Count == 0)
				{
					EventLog.ReportWarning("Attempting to query the Calendar, filtering by resource, but either no valid resource GUIDs were specified, or the current user does not have read permission to any of them.");
				}
			}
			else if(filterBy == CalendarFilterByType.ResourceTarget)
			{
				queryResourceTargets = new Set<Guid>(ItemHelper.FilterItemGuidsByType(filterResourceGuidsCollection, typeof(IResourceTarget)));
				queryResourceTargets = FilterResourceTargetGuidsByUserReadPermission(queryResourceTargets);

				if(queryResourceTargets.Count == 0)
				{
					EventLog.ReportWarning("Attempting to query the Calendar, filtering by resource target, but either no valid resource target GUIDs were specified, or the current user does not have read permission to any of them.");
				}
			}

			// This null check comes after the filter branches have already used
			// filterResourceGuidsCollection.
			if(filterResourceGuidsCollection == null)
			{
				throw new ArgumentException(String.Format("filterText ({0}) is not a valid comma-separated list of GUIDs.", filterText));
			}

			CodeProfiler calendarProfiler = CodeProfiler.StartProfiling("Calendar", "GetScheduledItemsByDateRange");

			try
			{
				if(calendarProfiler != null)
				{
					CodeProfiler.AttachFunctionParameter("filterBy", filterBy);
					CodeProfiler.AttachFunctionParameter("filterText", filterText);
					CodeProfiler.AttachFunctionParameter("itemTypeGuids", itemTypeGuids);
					CodeProfiler.AttachFunctionParameter("frequencyThreshold", frequencyThreshold);
					CodeProfiler.AttachFunctionParameter("startDate", start);
					CodeProfiler.AttachFunctionParameter("endDate", end);
					CodeProfiler.AttachFunctionParameter("parentItemGuid", parentItemGuid);
				}

				List<ScheduleInfoResult> returnList = new List<ScheduleInfoResult>();

				List<ScheduledItemDataSetRow> rows;
				using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "spCalendarSelectScheduledItemsByOccurrenceDateRange"))
				{
					rows = DataAccessLayer<StoreDal>.Instance.spCalendarSelectScheduledItemsByOccurrenceDateRange(start, end, parentItemGuid);
				}

				// If we don't filter by item type in the DAL, another way is to build a query here to filter out the innappropriate schedules
				// one row at a time in the foreach loop, but given the number of schedules and the amount of retrieved data being processed, it
				// should only make a few tens of milliseconds of difference or so in worse case scenarios of 2000-3000 schedules on a good production
				// SQL Server that is expecting 1000+ requests per second. It just didn't seem worth it.

				if(itemTypeGuids != null)
				{
					// An empty type list, or one that contains Guid.Empty, means no filter by item
					// type.
					if(itemTypeGuids.Count == 0 || itemTypeGuids.Contains(Guid.Empty))
					{
						itemTypeGuids = null;
					}
				}

				// If any of the schedules in the query results are shared schedules, either resource-based or client-based,
				// those will need to be handled separately.

				GuidCollection sharedScheduleGuids = new GuidCollection();

				// Enumerate the rows that are in the result data set.  The result records represent
				// 'base' schedules which may be direct schedule of a schedule that is shared and
				// may include resource or client-based schedules.

				foreach(ScheduledItemDataSetRow row in rows)
				{
					// The first pass collects the shared-schedule GUIDs that are referenced by
					// rows passing the type filter. In the second pass, rows whose own GUID is in
					// this set are kept even when their type does not match.
					if(itemTypeGuids == null || itemTypeGuids.Contains(row.ImporterTypeGuid))
					{
						if((row.SharedScheduleGuid != Guid.Empty) && !sharedScheduleGuids.Contains(row.SharedScheduleGuid))
						{
							sharedScheduleGuids.Add(row.SharedScheduleGuid);
						}
					}
				}

				// Now subject the results on another loop and check schedule info against current
				// parameter values.

				foreach(ScheduledItemDataSetRow singleResultData in rows)
				{
					try
					{
						if(itemTypeGuids != null && !itemTypeGuids.Contains(singleResultData.ImporterTypeGuid) && !sharedScheduleGuids.Contains(singleResultData.SharedScheduleGuid))
						{
							continue;
						}

						string calendarScheduleXml = null;
						if(singleResultData.SharedScheduleGuid != Guid.Empty)
						{
							using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "ObtainSharedScheduleXML"))
							{
								// This item has a shared schedule. We know that query for shared schedules got caught
								// in our query, but we need to get the the schedule xml for this item from those results.
								Guid sharedScheduleGuid = singleResultData.SharedScheduleGuid;

								// search for the shared schedule
								foreach(ScheduledItemDataSetRow searchData in rows)
								{
									if(searchData.SourceItemGuid == sharedScheduleGuid)
									{
										// found shared schedule
										calendarScheduleXml = searchData.ScheduleXml;
										break;
									}
								}

								if(calendarScheduleXml == null)
								{
									// didn't find shared schedule, so can't process this item
									EventLog.ReportWarning(String.Format("Could not find shared schedule info in calendar store for: {0}.", singleResultData.SourceItemGuid));
									continue;
								}
							}
						}
						else if(singleResultData.ScheduleXml != String.Empty)
						{
							calendarScheduleXml = singleResultData.ScheduleXml;
						}
						else
						{
							// There is a problem since there is no schedule XML in this calendar row,
							// and there is no shared schedule GUID to get the XML from elsewhere.

							string errorMessage = String.Format("Found a schedule in the CalendarScheduledItem table that doesn't have a value for CalendarScheduleXml or SharedScheduleGuid. SourceItemGuid: {0}. The calendar store may be corrupt.", singleResultData.SourceItemGuid);
							EventLog.ReportError(errorMessage);
							throw new BrireRenException(errorMessage);
						}
						CalendarSchedule scheduleManagerSchedule = null;
						using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "FromScheduleManagerXml"))
						{
							scheduleManagerSchedule = CalendarSchedule.FromCalendarXml(calendarScheduleXml);
						}

						// Schedules at or over the repetition threshold are left out.
						if(!scheduleManagerSchedule.IsAtRepetitionThreshold(frequencyThreshold))
						{
							// The row's own ScheduleXml is passed here, not the resolved shared
							// XML. For shared-schedule rows the two can differ.
							ScheduleInfoResult singleReturnItem = this.GetSingleScheduledItem(singleResultData.SourceItemGuid, singleResultData.ImporterTypeGuid, singleResultData.ScheduleXml, (ScheduleTimeContext) singleResultData.ScheduleTimeContext, singleResultData.IsPeriodItem ? ScheduledItemType.Period : ScheduledItemType.Event, singleResultData.SharedScheduleGuid, start, end, filterBy, queryResources, queryResourceTargets);
							if(singleReturnItem != null)
							{
								singleReturnItem.IncludeChildItemsInSerializerOutput = includeChildItems;
								returnList.Add(singleReturnItem);
								EventLog.ReportProfile(String.Format("Calendar query: Item {0} was *included* in the list of returned scheduled items.", singleResultData.SourceItemGuid.ToString()));
							}
							else
							{
								EventLog.ReportProfile(String.Format("Calendar query: Item {0} was not added to the list of returned scheduled items. See the previous log message(s) for the reason.", singleResultData.SourceItemGuid.ToString()));
							}
						}
					}
					catch(Exception e)
					{
						EventLog.ReportException("Failed to check a potentially matching scheduled item to the result set.", e);
					}
				}

				// Check for schedules inside the return list that are parents of other schedules in the result set.  add them 
				// to the set in order to ensure proper behavior when folding a single schedule in the UI.

				GuidCollection parentGuids = this.GetParentItemGuids(returnList.ToArray());
				GuidCollection filteredParents = new GuidCollection();

				// weed out any parent items that we have already included.

				foreach(Guid parentGuid in parentGuids)
				{
					bool found = false;
					foreach(ScheduleInfoResult res in returnList)
					{
						if (parentGuid == res.SourceItemGuid)
						{
							found = true;
							break;
						}
					}
					if(!found)
					{
						filteredParents.Add(parentGuid);
					}
				}
				foreach(ScheduleInfoResult singleReturnItem in this.GetScheduledItemsBySourceItemGuid(filteredParents, start, end))
				{
					if(includeChildItems)
					{
						singleReturnItem.IncludeChildItemsInSerializerOutput = true;
					}
					returnList.Add(singleReturnItem);
					EventLog.ReportProfile(String.Format("Calendar query: Item {0} was *included* in the list of returned scheduled items as it is a parent schedule to another item being returned.", singleReturnItem.SourceItemGuid.ToString()));
				}

				ScheduledItemResultSet returnScheduledItemResultSet;
				using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "CreateScheduledItemResultSet"))
				{
					// The relationships are looked up for all parent GUIDs, including parents that
					// were already in the list.
					returnScheduledItemResultSet = ScheduledItemResultSet.FromScheduleInfoResultArray(returnList.ToArray(), this.GetScheduleRelationships(parentGuids));
				}
				return returnScheduledItemResultSet;
			}
			finally
			{
				if (calendarProfiler != null)
				{
					calendarProfiler.Dispose();
				}
			}
		}

		private ScheduleInfoResult GetSingleScheduledItem(Guid scheduledItemGuid, Guid importerTypeGuid, string scheduleXml, ScheduleTimeContext timeContext, ScheduledItemType scheduledItemType, Guid sharedScheduleGuid, DateTime occurrenceGenerationStartTime, DateTime occurrenceGenerationEndTime, CalendarFilterByType filterBy, ISet queryResources, ISet queryResourceTargets)
		{
			// At most one of the query sets may be given, and the set that is given must match
			// filterBy.
			if(queryResources != null && queryResourceTargets != null)
			{
				throw new ArgumentException("Either queryResource or queryResourceTargets must be null.");
			}

			if((filterBy == CalendarFilterByType.All))
			{
				if(queryResources != null || queryResourceTargets != null)
				{
					throw new ArgumentException("Cannot query by resources or resource targets if filterBy == CalendarFilterByType.All.");
				}
			}

			if(filterBy == CalendarFilterByType.Resource && queryResources == null)
			{
				throw new ArgumentException("queryResources must have a value.");
			}

			if(filterBy == CalendarFilterByType.ResourceTarget && queryResourceTargets == null)
			{
				throw new ArgumentException("queryResourceTargets must have a value.");
			}

			ScheduleInfoResult returnItem = null;

			Item scheduledItem = null;

			using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "ScheduledItemLoad"))
			{
				try
				{
					scheduledItem = (Item)Item.GetItem(scheduledItemGuid);
				}
				catch(BrireRenUnauthorizedAccessException)
				{
					// so this item will be skipped by the Calendar Import and the
					// user will not see this item in the results
					return null;
				}
			}

			ScheduleInfoResult singleResultItem = new ScheduleInfoResult(
				scheduledItem,
				importerTypeGuid,
				scheduleXml,
				timeContext,
				scheduledItemType, sharedScheduleGuid,
				occurrenceGenerationStartTime,
				occurrenceGenerationEndTime);

			using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "FilterByResourceTarget"))
			{
				// See if it should even be included in the list given the directly
				// assigned resources and resource targets.

				ISet storedResources = GetStoredResourcesForScheduledItem(scheduledItemGuid);
				ISet storedResourceTargets = GetStoredResourceTargetsForScheduledItem(scheduledItemGuid);

				bool foundAccessiblePermission = false;

				// Items that are Schedule instances are returned before any check on resources or
				// permissions.
				if(scheduledItem is Schedule)
				{
					// we don't want to filter out items simply because no resources or resource targets are defined
					// for shared schedules. We know that shared schedules always affect the client that they run on.

					EventLog.ReportProfile(String.Format("Calendar query: Item {0} is automatically included as it is a shared schedule.", scheduledItem.Guid.ToString()));

					return singleResultItem;
				}

				// Under the All filter, an item with no resources and no targets is returned here,
				// even though the log message says it is excluded.
				if(filterBy == CalendarFilterByType.All && storedResourceTargets.Count == 0 && storedResources.Count == 0)
				{
					EventLog.ReportProfile(String.Format("Calendar query: Item {0} is not associated with any resources or targets so it is being excluded.", scheduledItem.Guid.ToString()));

					return singleResultItem;
				}

				if(storedResourceTargets.Count > 0)
				{
					ISet rtGuidSet;
					using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "FilterResourceTargetGuidsByUserReadPermission"))
					{
						rtGuidSet = FilterResourceTargetGuidsByUserReadPermission(storedResourceTargets);
					}
					if(rtGuidSet.Count > 0)
					{
						foundAccessiblePermission = true;
					}
				}
				// Resources are checked only when no readable resource target was found.
				if(foundAccessiblePermission == false)
				{
					ISet rGuidSet;
					using (CodeProfiler.StartProfilingNamedSubOperation("Calendar", "FilterResourceGuidsByReadPermission"))
					{
						// find the resources that the user has access to
						rGuidSet = SecurityCache.Demand(new Set<Guid>(storedResources), new Set<Guid>(new Guid[] { SecurityPermissionConstant.Read }));
						if(rGuidSet.Count > 0)
						{
							foundAccessiblePermission = true;
						}
					}
				}

				if(foundAccessiblePermission)
				{
					// now see if those resources are among the specified query resources/resource targets
					switch(filterBy)
					{
						case CalendarFilterByType.All:
							// Under the All filter, any item that has resources or targets is left
							// out. Only client schedules pass.
							if (storedResources.Count > 0 || storedResourceTargets.Count > 0)
							{
								returnItem = null;
								break;
							}
							else if (singleResultItem.IsClientSchedule)
							{
								returnItem = singleResultItem;
							}
							else
							{
								returnItem = null;
							}
							if (returnItem != null)
							{
								break;
							}
							EventLog.ReportProfile(String.Format("Calendar query: Item {0} is excluded as we are only looking for server-based schedules and this is resource-based.", singleResultItem.SourceItemGuid));
							break;
						case CalendarFilterByType.Resource:
							// A Resource match needs either a query resource that lies in a stored
							// target, or a stored resource that is also a query resource.
							if (DoesResourceListIntersectResourceTargetList(queryResources, storedResourceTargets) || !storedResources.ContainsNone(queryResources))
							{
								returnItem = singleResultItem;
								break;
							}
							EventLog.ReportProfile(String.Format("Calendar query: Item {0} is excluded as it does not run on one of the resources in the query.", singleResultItem.SourceItemGuid.ToString()));
							break;
						case CalendarFilterByType.ResourceTarget:
							if (DoesResourceListIntersectResourceTargetList(storedResources, queryResourceTargets))
							{
								// we found a resource in this schedule that exists inside one of the specified
								// resource targets
								returnItem = singleResultItem;
							}
							// A ResourceTarget match is either a stored resource inside a query
							// target, or a query target that is one of the item's own stored
							// targets.
							if (returnItem == null && !queryResourceTargets.ContainsNone(storedResourceTargets))
							{
								// we found a specified resource target that exists directly in this schedule's resource
								// targets list
								returnItem = singleResultItem;
							}
							if (returnItem != null)
							{
								break;
							}
							EventLog.ReportProfile(String.Format("Calendar query: Item {0} is excluded as it does not run on one of the resource targets in the query.", singleResultItem.SourceItemGuid.ToString()));
							break;
						default:
							EventLog.ReportError(String.Format("The {0} value of: {1} has not been handled. This a bug and needs to be fixed. \nStack:\n{2}",typeof(CalendarFilterByType).FullName, filterBy, Environment.StackTrace));
							break;
					}
				}
				else
				{
					EventLog.ReportProfile(String.Format("Calendar query: Item {0} is excluded as the current user does not have permission to view any of the resources that it applies to.", singleResultItem.SourceItemGuid.ToString()));
				}
			}

			return returnItem;
		}

		public override ReadOnlyGuidCollection SearchStore(string searchString)
		{
			GuidCollection returnCollection = new GuidCollection();

			List<GuidDataSetRow> records = DataAccessLayer<StoreDal>.Instance.spCalendarScheduledItemSearch(searchString);

			foreach(GuidDataSetRow record in records)
			{
				returnCollection.Add(record.Guid);
			}

			return new ReadOnlyGuidCollection(returnCollection);
		}

		internal override void ClearEntireStore()
		{
			DataAccessLayer<StoreDal>.Instance.spCalendarClearEntireStore();
		}

		protected override bool IsScheduledItemAPeriodItem(Guid sourceItemGuid)
		{
			TypedRecordset<BooleanDataSetRow> records = DataAccessLayer<StoreDal>.Instance.spCalendarIsScheduledItemAPeriodItem(sourceItemGuid);

			// No row means the item does not exist, and this throws. More than one row is treated
			// as a corrupt store.
			if(records.Count == 0)
			{
				throw new ArgumentException(String.Format("Scheduled item with Guid: {0} does not exist.", sourceItemGuid));
			}

			if(records.Count > 1)
			{
				throw new BrireRenException(String.Format("Found more than one scheduled item with the Guid: {0}. The calendar data store may be corrupt.", sourceItemGuid));
			}

			return records[0].Value;
		}

		internal override StoreScheduledItemOccurrence[] GetStoredOccurrencesForScheduledItem(Guid scheduledItemGuid, DateTime? queryStartTime, DateTime? queryEndTime)
		{
			List<StoreScheduledItemOccurrence> returnList = new List<StoreScheduledItemOccurrence>();

			List<ScheduledItemOccurrenceDataSetRow> rows = DataAccessLayer<StoreDal>.Instance.spCalendarSelectOccurrencesForScheduledItem(scheduledItemGuid, queryStartTime, queryEndTime);

			foreach(ScheduledItemOccurrenceDataSetRow row in rows)
			{
				returnList.Add(new StoreScheduledItemOccurrence(row.Guid, row.StartTime, row.EndTime, (ScheduledItemStatus) row.Status));
			}

			return returnList.ToArray();
		}

		internal override Dictionary<Guid, GuidCollection> GetScheduleRelationships(GuidCollection parentGuids)
		{
			Dictionary<Guid, GuidCollection> returnDictionary = new Dictionary<Guid, GuidCollection>();

			if(parentGuids == null)
			{
				throw new ArgumentNullException("parentGuids");
			}

			if(parentGuids.Count > 0)
			{
				string guidList = this.CreateGuidListStringForStoredProc(parentGuids);
				Guid currentParentGuid = Guid.Empty;

				List<ParentChildGuidDataSetRow> rows = DataAccessLayer<StoreDal>.Instance.spCalendarSelectPeriodEventRelationships(guidList);
				foreach(ParentChildGuidDataSetRow row in rows)
				{
					// Starts a new child list only when the parent GUID changes from the previous
					// row. This relies on the rows arriving grouped by parent. If one parent's
					// rows were split apart by another parent, Dictionary.Add would throw on the
					// repeated key. Guid.Empty is the starting value, so a row whose parent is
					// Guid.Empty would be added to a list that does not exist.
					if(currentParentGuid != row.ParentItemGuid)
					{
						returnDictionary.Add(row.ParentItemGuid, new GuidCollection());
						currentParentGuid = row.ParentItemGuid;
					}
					returnDictionary[row.ParentItemGuid].Add(row.ChildItemGuid);
				}
			}

			return returnDictionary;
		}

		public override Dictionary<Guid, DateTime> GetScheduledItemsByLastUpdateTime(DateTime startTime, DateTime endTime)
		{
			// See alse: CalendarStore.GetScheduledItemsByLastUpdateTime

			Dictionary<Guid, DateTime> scheduledItemsByLastUpdateTime = new Dictionary<Guid, DateTime>();

			List<GuidDateTimeDataSetRow> rows = DataAccessLayer<StoreDal>.Instance.spCalendarSelectScheduledItemsByLastUpdateTime(startTime, endTime);
			foreach(GuidDateTimeDataSetRow row in rows)
			{
				// Dictionary.Add throws if the same GUID comes back from the procedure more than
				// once.
				scheduledItemsByLastUpdateTime.Add(row.Guid, row.DateTime);
			}
			return scheduledItemsByLastUpdateTime;
		}

		#endregion  

		#region Private methods

		private string CreateGuidListStringForStoredProc(GuidCollection coll)
		{
			if(coll.Count > 0)
			{
				// Creates the separated string for the stored procedures used when doing a calendar refresh.
				string[] kk = new string[coll.Count];
				for(int i = 0; i < coll.Count; i++)
				{
					kk[i] = coll[i].ToString();
				}
				// Joins the GUID strings with the U+0001 control character as the separator, for
				// example "a-guid\x0001b-guid". This separator can never appear in a formatted
				// GUID, so the stored procedure can split on it without ambiguity. An empty
				// collection gives an empty string.
				return String.Join(Convert.ToString('\x0001'), kk);
			}
			else
			{
				return String.Empty;
			}
		}

		#endregion // Private members

		#endregion // Protected / Private members and methods

		#region Public members

		public DatabaseStore()
		{
		}
		#endregion
	}
}
