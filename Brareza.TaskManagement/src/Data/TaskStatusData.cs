/*
 * Reads task execution instances from stored procedures into DataTables, can add one synthetic row
 * per schedule of a task, and can enrich these tables with display columns for a user interface.
 * Public methods wrap internal workers in an operation measurement. The raw worker turns missing
 * filters into DBNull, updates the target-device cache, and then runs either the extended or the
 * lite procedure. Schedule rows are built on a clone of that same procedure's cached schema, so
 * they can be imported into the query result. The UI path takes the raw table, adds and fills
 * display columns row by row, and then removes the rows the user should not see. Two further
 * methods return instance and device summary counts.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Brareza.NS;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.Resource;
using System.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Jobs.Conditions;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.TaskManagement.DAL;

namespace Brareza.TaskManagement.Data
{
	/// <summary>
	/// Data access for task status information.
	/// </summary>
	[System.Runtime.InteropServices.Guid("81093f1e-655e-4644-b11e-413a03c76597")]
	public sealed class TaskStatusData
	{
		/// <summary>
		/// Resource manager for this class; its strings supply the status text of schedule rows in
		/// the UI pass, chosen by whether the next fire time has already passed.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskStatusData));
		private const string LogCategory = "TaskStatusData";

		/// <summary>
		/// Empty tables that hold the column layout of the extended and lite procedures. Each is
		/// filled on the first read of its property and reused afterwards, so schedule rows can be
		/// built in the exact shape the matching query returns.
		/// </summary>
		private static DataTable _rawTaskInstanceDataExtendedSchemaTable;
		private static DataTable _rawTaskInstanceDataLiteSchemaTable;

		/// <summary>
		/// Asks the database once for the result shape of the extended procedure, with all five
		/// parameters left null, and caches it. Later reads return the cached table without a
		/// database call. Callers clone it rather than adding rows to it, which keeps the cached
		/// table empty.
		/// </summary>
		private static DataTable RawTaskInstanceDataExtendedSchemaTable
		{
			get
			{
				if (_rawTaskInstanceDataExtendedSchemaTable != null)
				{
					return _rawTaskInstanceDataExtendedSchemaTable;
				}

				using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "RawTaskInstanceDataExtendedSchemaTable"))
				{
					SqlCommandDefinition cmdDef =
						new SqlCommandDefinition(
							"tmSelectTaskInstanceDataExtended",
							CommandType.StoredProcedure,
							"@ParentTaskInstanceGuid", SqlDbType.UniqueIdentifier, null,
							"@TaskItemGuid", SqlDbType.UniqueIdentifier, null,
							"@TaskInstanceGuid", SqlDbType.UniqueIdentifier, null,
							"@JobNodeGuid", SqlDbType.UniqueIdentifier, null,
							"@InstanceStatus", SqlDbType.Int, null
						);

					_rawTaskInstanceDataExtendedSchemaTable = BrarezaSqlHelper.GetSchemaTable(cmdDef);
				}

				return _rawTaskInstanceDataExtendedSchemaTable;
			}
		}

		/// <summary>
		/// Same fetch-once-and-cache pattern as the extended schema, but for the lite procedure.
		/// The schedule builder writes its extended-only columns only into tables cloned from the
		/// other schema.
		/// </summary>
		private static DataTable RawTaskInstanceDataLiteSchemaTable
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				if (_rawTaskInstanceDataLiteSchemaTable != null)
				{
					return _rawTaskInstanceDataLiteSchemaTable;
				}

				using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "RawTaskInstanceDataLiteSchemaTable"))
				{
					SqlCommandDefinition cmdDef =
						new SqlCommandDefinition(
							"tmSelectTaskInstanceData",
							CommandType.StoredProcedure,
							"@ParentTaskInstanceGuid", SqlDbType.UniqueIdentifier, null,
							"@TaskItemGuid", SqlDbType.UniqueIdentifier, null,
							"@TaskInstanceGuid", SqlDbType.UniqueIdentifier, null,
							"@JobNodeGuid", SqlDbType.UniqueIdentifier, null,
							"@InstanceStatus", SqlDbType.Int, null
						);

					_rawTaskInstanceDataLiteSchemaTable = BrarezaSqlHelper.GetSchemaTable(cmdDef);
				}

				return _rawTaskInstanceDataLiteSchemaTable;
			}
		}

		/// <summary>
		/// Extended variant of the raw query. Parameter values are attached only while profiling is
		/// active, but the row count is attached whenever a measurement object exists; a null
		/// result is recorded as zero instances.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static DataTable GetRawTaskInstanceData(BrarezaGuid parentGuid, NSItemGuid taskItemGuid, TaskInstanceGuid taskInstanceGuid, JobNodeGuid jobNodeGuid, object instanceStatus, bool includeSchedules)
		{
			using (EventLog.IMeasureOperation measuring = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, "Getting task instance extended data ", LogCategory, "GetRawTaskInstanceData"))
			{
				// Only compute profiling parameters if we are profiling
				if (measuring != null && measuring.IsProfiling)
				{
					measuring.AttachProfilerParameter("parentGuid", parentGuid);
					measuring.AttachProfilerParameter("taskItemGuid", taskItemGuid);
					measuring.AttachProfilerParameter("taskInstanceGuid", taskInstanceGuid);
					measuring.AttachProfilerParameter("jobNodeGuid", jobNodeGuid);
					measuring.AttachProfilerParameter("instanceStatus", instanceStatus);
					measuring.AttachProfilerParameter("includeSchedules", includeSchedules);
				}

				// Passing true selects the extended procedure, and with it the extended schedule
				// schema.
				DataTable result = GetRawTaskInstanceData(true, parentGuid, taskItemGuid, taskInstanceGuid, jobNodeGuid, instanceStatus, includeSchedules);

				// Create smaller measuring summary
				if (measuring != null)
				{
					measuring.AttachResult("instances", result != null ? result.Rows.Count : 0);
				}

				return result;
			}
		}

		/// <summary>
		/// Convenience overload that leaves instance, job node and status unfiltered by passing
		/// nulls; the worker sends each of them to the procedure as DBNull.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static DataTable GetRawTaskInstanceDataLite(BrarezaGuid parentGuid, NSItemGuid taskItemGuid, bool includeSchedules)
		{
			return
				GetRawTaskInstanceDataLite(
					parentGuid,
					taskItemGuid,
					(TaskInstanceGuid)null,
					(JobNodeGuid)null,
					(object)null,
					includeSchedules
				);
		}

		/// <summary>
		/// Lite variant of the measured wrapper, with the same attachment rules as the extended
		/// one.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static DataTable GetRawTaskInstanceDataLite(
			BrarezaGuid parentGuid,
			NSItemGuid taskItemGuid,
			TaskInstanceGuid taskInstanceGuid,
			JobNodeGuid jobNodeGuid,
			object instanceStatus,
			bool includeSchedules
		)
		{
			using (EventLog.IMeasureOperation measuring = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, "Getting task instance lite data ", LogCategory, "GetRawTaskInstanceDataLite"))
			{
				// Only compute profiling parameters if we are profiling
				if (measuring != null && measuring.IsProfiling)
				{
					measuring.AttachProfilerParameter("parentGuid", parentGuid);
					measuring.AttachProfilerParameter("taskItemGuid", taskItemGuid);
					measuring.AttachProfilerParameter("taskInstanceGuid", taskInstanceGuid);
					measuring.AttachProfilerParameter("jobNodeGuid", jobNodeGuid);
					measuring.AttachProfilerParameter("instanceStatus", instanceStatus);
					measuring.AttachProfilerParameter("includeSchedules", includeSchedules);
				}

				// Passing false selects the lite procedure and the lite schedule schema.
				DataTable result = GetRawTaskInstanceData(false, parentGuid, taskItemGuid, taskInstanceGuid, jobNodeGuid, instanceStatus, includeSchedules);

				// Create smaller measuring summary
				if (measuring != null)
				{
					measuring.AttachResult("instances", result != null ? result.Rows.Count : 0);
				}

				return result;
			}
		}

		/// <summary>
		/// Overload that returns raw task instance data without UI. Used by reporting since some of the data we don't want will cause reporting to fail.
		/// Setting includeSchedules to true will include any schedules (GuidType = 'schedule') as part of the returned DataTable.
		/// </summary>
		/// <param name="extended">true for an extended version of the information</param>
		/// <param name="parentGuid">The parent task for an instance</param>
		/// <param name="taskItemGuid">The guid for the actual task</param>
		/// <param name="taskInstanceGuid">The guid that ties all of the instances of a task together</param>
		/// <param name="instanceStatus">An NAntTaskStatus value</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static DataTable GetRawTaskInstanceData(bool extended, BrarezaGuid parentGuid, NSItemGuid taskItemGuid, TaskInstanceGuid taskInstanceGuid, JobNodeGuid jobNodeGuid, object instanceStatus, bool includeSchedules)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "GetRawTaskInstanceData"))
			{
				if (cp != null)
				{
					CodeProfiler.Attach(cp, "extended", extended);
					CodeProfiler.Attach(cp, "parentTaskInstanceGuid", parentGuid);
					CodeProfiler.Attach(cp, "taskItemGuid", taskItemGuid);
					CodeProfiler.Attach(cp, "taskInstanceGuid", taskInstanceGuid);
					CodeProfiler.Attach(cp, "jobNodeGuid", jobNodeGuid);
					CodeProfiler.Attach(cp, "instanceStatus", instanceStatus);
					CodeProfiler.Attach(cp, "includeSchedules", includeSchedules);
				}

				// Each absent filter becomes DBNull so that the procedure receives SQL NULL for
				// it. parentGuid is tested against null, the three typed guids go through
				// IsNotEmpty, and instanceStatus is passed through as given when it is not null.
				object parentGuidForProc = DBNull.Value;
				if (parentGuid != null)
				{
					parentGuidForProc = parentGuid.Guid;
				}

				object taskItemGuidForProc = DBNull.Value;
				if (taskItemGuid.IsNotEmpty())
				{
					taskItemGuidForProc = taskItemGuid.Guid;
				}

				object taskInstanceGuidForProc = DBNull.Value;
				if (taskInstanceGuid.IsNotEmpty())
				{
					taskInstanceGuidForProc = taskInstanceGuid.Guid;
				}

				object jobNodeGuidForProc = DBNull.Value;
				if (jobNodeGuid.IsNotEmpty())
				{
					jobNodeGuidForProc = jobNodeGuid.Guid;
				}

				object instanceStatusForProc = DBNull.Value;
				if (instanceStatus != null)
				{
					instanceStatusForProc = instanceStatus;
				}

				// Runs before either query, so the procedure executes only after the target-device
				// cache update has returned.
				TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();

				DataTable result;
				// Both procedures take the same five parameters. Only the procedure name differs,
				// and so does the column set that comes back.
				if (extended)
				{
					result = DatabaseAbilities.ExecuteDataTable(
						CommandType.StoredProcedure,
						"tmSelectTaskInstanceDataExtended",
						"@ParentTaskInstanceGuid", parentGuidForProc,
						"@TaskItemGuid", taskItemGuidForProc,
						"@TaskInstanceGuid", taskInstanceGuidForProc,
						"@JobNodeGuid", jobNodeGuidForProc,
						"@InstanceStatus", instanceStatusForProc
					);
				}
				else
				{
					result = DatabaseAbilities.ExecuteDataTable(
						CommandType.StoredProcedure,
						"tmSelectTaskInstanceData",
						"@ParentTaskInstanceGuid", parentGuidForProc,
						"@TaskItemGuid", taskItemGuidForProc,
						"@TaskInstanceGuid", taskInstanceGuidForProc,
						"@JobNodeGuid", jobNodeGuidForProc,
						"@InstanceStatus", instanceStatusForProc
					);
				}

				// Without schedules, the query result is returned as it is.
				if (!includeSchedules)
				{
					return result;
				}

				// We need to combine the results from the task instance data and the schedules
				DataTable schedules = GetRawSchedulesForTaskItem(extended, taskItemGuid);

				// The schedule rows come from a clone of the same procedure's schema, so ImportRow
				// copies them column for column. Building them reads taskItemGuid.Guid, so a task
				// guid is required whenever includeSchedules is true. BeginLoadData suspends
				// notifications, index upkeep and constraints during the copy, and EndLoadData in
				// finally restores them even if an import throws. Example: three instance rows
				// plus two schedules give a five-row table.
				result.BeginLoadData();
				try
				{
					foreach (DataRow dr in schedules.Rows)
					{
						result.ImportRow(dr);
					}
				}
				finally
				{
					result.EndLoadData();
				}

				return result;
			}
		}

		/// <summary>
		/// Queries the instances run against one resource through its own procedure. No schedule
		/// rows are added, and resourceGuid must be non-null because its Guid is read directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static DataTable GetRawTaskInstanceDataByResource(BrarezaResourceGuid resourceGuid)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "GetRawTaskInstanceDataByResource"))
			{
				if (cp != null)
				{
					CodeProfiler.Attach(cp, "resourceGuid", resourceGuid);
				}

				TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();

				return DatabaseAbilities.ExecuteDataTable(
					CommandType.StoredProcedure,
					"tmSelectResourceTaskInstanceData",
					"@ResourceGuid", resourceGuid.Guid
				);
			}
		}

		/// <summary>
		/// Public form that always builds extended schedule rows.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static DataTable GetRawSchedulesForTaskItem(NSItemGuid taskItemGuid)
		{
			return GetRawSchedulesForTaskItem(true, taskItemGuid);
		}

		/// <summary>
		/// Returns a datatable representing any schedule instances associated with this task.
		/// This is used to fill the Task Status section of a task
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static DataTable GetRawSchedulesForTaskItem(bool extended, NSItemGuid taskItemGuid)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "GetRawSchedulesForTaskItem"))
			{
				// Clone copies the columns and constraints but no rows, giving an empty table
				// shaped like the matching procedure's output.
				DataTable schedules = !extended ? RawTaskInstanceDataLiteSchemaTable.Clone() : RawTaskInstanceDataExtendedSchemaTable.Clone();

				// Get all of the schedules for this task
				Set<Guid> scheduleGuids = GetSchedulesForTask(taskItemGuid.Guid);
				// The Guid argument binds to the internal overload, which reads through the data
				// access layer and returns a set rather than the public list.
				schedules.BeginLoadData();
				try
				{
					foreach (Guid scheduleGuid in scheduleGuids)
					{
						// Each schedule is handled in its own try block, so a schedule that cannot
						// be loaded, cast or written is logged and skipped, and the others are
						// still added.
						try
						{
							TaskSchedule taskSchedule = (TaskSchedule)Item.GetItem(scheduleGuid);

							// The next fire time becomes the row's StartTime, which the UI pass
							// later compares with the current local time to choose the status
							// text.
							DateTime nextFire = taskSchedule.NextFire;

							DataRow drSchedule = schedules.NewRow();
							IBaseTask taskItem = (IBaseTask)VersionItem.GetVersion((ItemVersionGuid)taskSchedule.TaskToRunGuid);
							// Columns that only make sense for real instances get fixed
							// placeholder values. The GuidType marker is what the UI pass checks
							// to tell schedule rows apart from executions.
							drSchedule["GuidType"] = "schedule";
							drSchedule["TaskInstanceGuid"] = scheduleGuid;
							drSchedule["TaskVersionGuid"] = taskSchedule.TaskToRunGuid.Guid;
							// The instance type follows the kind of task the schedule runs: a
							// client task gives Client, and anything else gives Server.
							drSchedule["InstanceType"] = taskItem is IClientTask ? "Client" : "Server";
							drSchedule["InstanceName"] = taskSchedule.Name;
							drSchedule["ParentTaskInstanceGuid"] = Guid.Empty;
							drSchedule["JobNodeGuid"] = Guid.Empty;
							drSchedule["CreateTime"] = taskSchedule.CreatedDate;
							drSchedule["ResourceGuid"] = Guid.Empty;
							drSchedule["ExecutedBy"] = taskSchedule.ExecutedBy;
							drSchedule["StartTime"] = nextFire;
							drSchedule["EndTime"] = DBNull.Value;
							drSchedule["InstanceStatus"] = 0;
							drSchedule["Result"] = -1;
							drSchedule["Success"] = -1;
							drSchedule["IsInventory"] = 0;
							// These columns are written only into extended clones; for a lite
							// table this block is skipped.
							if (extended)
							{
								drSchedule["NotStarted"] = 0;
								drSchedule["Started"] = 0;
								drSchedule["CompletedFail"] = 0;
								drSchedule["StopRequested"] = 0;
								drSchedule["CompletedSuccess"] = 0;
								drSchedule["LastEventTime"] = DBNull.Value;
								drSchedule["LastEventType"] = DBNull.Value;
								drSchedule["Replicated"] = taskSchedule.IsHierarchyManaged;
							}

							schedules.Rows.Add(drSchedule);
						}
						catch (Exception e)
						{
							EventLog.ReportException("Error processing data row for schedule: " + scheduleGuid, e);
						}
					}
				}
				finally
				{
					schedules.EndLoadData();
				}

				return schedules;
			}
		}

		/// <summary>
		/// Returns a list of all schedules (TaskSchedule) that are associated with this task.
		/// </summary>
		/// <param name="taskItemGuid"></param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static List<NSItemGuid> GetSchedulesForTask(NSItemGuid taskItemGuid)
		{
			// Reads schedule guids with an inline exec of the schedule-loading procedure, adding
			// one NSItemGuid per result row from column 0. The list starts with capacity 3 and
			// grows as needed.
			return DatabaseAbilities.ExecuteContainer(
				"exec tmLoadSchedulesForTask @guid",
				new List<NSItemGuid>(3),
				(reader, list) => list.Add(new NSItemGuid(reader.GetGuid(0))),
				"@guid", taskItemGuid.Guid
			);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static Set<Guid> GetSchedulesForTask(Guid taskItemGuid)
		{
			// Delegates to the data access layer singleton. The resulting set of raw guids drives
			// the schedule row builder.
			return DataAccessLayer<TaskManagementDal>.Instance.LoadSchedulesForTask(taskItemGuid);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		private static string GetDateTimeText(object obj)
		{
			// DBNull maps to the localized not-available text. Any other value goes through
			// Convert.ToString, which formats a DateTime using the current thread culture.
			if (DBNull.Value.Equals(obj))
			{
				return Resources.GetString("na");
			}

			return Convert.ToString(obj);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static DataTable GetUITaskInstanceData(Guid parentGuid, NSItemGuid taskItemGuid, bool includeSchedules)
		{
			// Wraps the plain Guid in the parent guid type, leaves the other filters null, and
			// takes the extended UI route.
			return
				GetUITaskInstanceData(
					new BrarezaGuid(parentGuid),
					taskItemGuid,
					(TaskInstanceGuid)null,
					(JobNodeGuid)null,
					(object)null,
					includeSchedules
				);
		}

		/// <summary>
		/// Extended UI entry point. It measures the call like the raw wrappers and records the row
		/// count that remains after filtering.
		/// </summary>
		public static DataTable GetUITaskInstanceData(BrarezaGuid parentGuid, NSItemGuid taskItemGuid, TaskInstanceGuid taskInstanceGuid, JobNodeGuid jobNodeGuid, object instanceStatus, bool includeSchedules)
		{
			using (EventLog.IMeasureOperation measuring = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, "Getting task instance extended UI data ", LogCategory, "GetUITaskInstanceData"))
			{
				// Only compute profiling parameters if we are profiling
				if (measuring != null && measuring.IsProfiling)
				{
					measuring.AttachProfilerParameter("parentGuid", parentGuid);
					measuring.AttachProfilerParameter("taskItemGuid", taskItemGuid);
					measuring.AttachProfilerParameter("taskInstanceGuid", taskInstanceGuid);
					measuring.AttachProfilerParameter("jobNodeGuid", jobNodeGuid);
					measuring.AttachProfilerParameter("instanceStatus", instanceStatus);
					measuring.AttachProfilerParameter("includeSchedules", includeSchedules);
				}

				DataTable result = GetUITaskInstanceData(true, parentGuid, taskItemGuid, taskInstanceGuid, jobNodeGuid, instanceStatus, includeSchedules);

				// Create smaller measuring summary
				if (measuring != null)
				{
					measuring.AttachResult("instances", result != null ? result.Rows.Count : 0);
				}

				return result;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static DataTable GetUITaskInstanceDataLite(BrarezaGuid parentGuid, NSItemGuid taskItemGuid, bool includeSchedules)
		{
			// Convenience overload for the lite UI table, with instance, job node and status left
			// unfiltered.
			return
				GetUITaskInstanceDataLite(
					parentGuid,
					taskItemGuid,
					(TaskInstanceGuid)null,
					(JobNodeGuid)null,
					(object)null,
					includeSchedules
				);
		}

		/// <summary>
		/// Lite UI entry point; it passes false so that the lite procedure and lite schedule schema
		/// are used.
		/// </summary>
		public static DataTable GetUITaskInstanceDataLite(
			BrarezaGuid parentGuid,
			NSItemGuid taskItemGuid,
			TaskInstanceGuid taskInstanceGuid,
			JobNodeGuid jobNodeGuid,
			object instanceStatus,
			bool includeSchedules
		)
		{
			using (EventLog.IMeasureOperation measuring = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, "Getting task instance lite UI data", LogCategory, "GetUITaskInstanceDataLite"))
			{
				// Only compute profiling parameters if we are profiling
				if (measuring != null && measuring.IsProfiling)
				{
					measuring.AttachProfilerParameter("parentGuid", parentGuid);
					measuring.AttachProfilerParameter("taskItemGuid", taskItemGuid);
					measuring.AttachProfilerParameter("taskInstanceGuid", taskInstanceGuid);
					measuring.AttachProfilerParameter("jobNodeGuid", jobNodeGuid);
					measuring.AttachProfilerParameter("instanceStatus", instanceStatus);
					measuring.AttachProfilerParameter("includeSchedules", includeSchedules);
				}

				DataTable result = GetUITaskInstanceData(false, parentGuid, taskItemGuid, taskInstanceGuid, jobNodeGuid, instanceStatus, includeSchedules);

				// Create smaller measuring summary
				if (measuring != null)
				{
					measuring.AttachResult("instances", result != null ? result.Rows.Count : 0);
				}

				return result;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static DataTable GetUITaskInstanceData(bool extended, BrarezaGuid parentGuid, NSItemGuid taskItemGuid, TaskInstanceGuid taskInstanceGuid, JobNodeGuid jobNodeGuid, object instanceStatus, bool includeSchedules)
		{
			// Builds the raw table, with schedules if requested, then adds and fills the display
			// columns and drops rows in place; the same table object is returned.
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "GetUITaskInstanceData"))
			{
				if (cp != null)
				{
					CodeProfiler.Attach(cp, "extended", extended);                    
				}

				DataTable dt = GetRawTaskInstanceData(extended, parentGuid, taskItemGuid, taskInstanceGuid, jobNodeGuid, instanceStatus, includeSchedules);
				UpdateUITaskInstanceData(dt);
                return dt;
			}
		}

		public static DataTable GetUITaskInstanceDataByResource(BrarezaResourceGuid resourceGuid)
		{
			using (EventLog.IMeasureOperation measuring = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, "Getting task instance UI data by resource", LogCategory, "GetUITaskInstanceDataByResource"))
			{
				// Only compute profiling parameters if we are profiling
				if (measuring != null && measuring.IsProfiling)
				{
					measuring.AttachProfilerParameter("resourceGuid", resourceGuid);
				}

				// The by-resource result gets the same display enrichment and row filtering as the
				// task-based tables.
				DataTable dt = GetRawTaskInstanceDataByResource(resourceGuid);
				UpdateUITaskInstanceData(dt);

				return dt;
			}
		}

		/// <summary>
		/// Updates a table used for the UI (top, executed tasks)
		/// </summary>
		/// <param name="dt"></param>
		private static void UpdateUITaskInstanceData(DataTable dt)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "UpdateUITaskInstanceData"))
			{
				// Adds 20 display columns. Columns.Add throws DuplicateNameException when a name
				// already exists, so a table may pass through here only once, and the query result
				// must not already contain these names.
				dt.Columns.Add("StartTimeText", typeof(string));
				dt.Columns.Add("CreateTimeText", typeof(string));
				dt.Columns.Add("EndTimeText", typeof(string));
				dt.Columns.Add("StatusText", typeof(string));
				dt.Columns.Add("Icon", typeof(string));
				dt.Columns.Add("StatusIcon", typeof(string));
				dt.Columns.Add("DrilldownUrl", typeof(string));
				dt.Columns.Add("TaskUrl", typeof(string));
				dt.Columns.Add("TaskName", typeof(string));
				dt.Columns.Add("Total", typeof(int));
				dt.Columns.Add("PercentSuccess", typeof(int));
				dt.Columns.Add("PercentReplicated", typeof(int));
				dt.Columns.Add("PercentFailure", typeof(int));
				dt.Columns.Add("PercentStarted", typeof(int));
				dt.Columns.Add("PercentNotStarted", typeof(int));
				dt.Columns.Add("StartDate", typeof(DateTime));
				dt.Columns.Add("StartDateText", typeof(string));
				dt.Columns.Add("EndDate", typeof(DateTime));
				dt.Columns.Add("EndDateText", typeof(string));
				dt.Columns.Add("TaskServerName", typeof(string));

				dt.BeginLoadData();
				try
				{
					string textValueNa = Resources.GetString("na");
					string textValueUnknown = Resources.GetString("unknown");
					// taskVersions caches task lookups by version guid for this table, so many
					// rows of one task version load that version only once.
					Dictionary<Guid, IBaseTask> taskVersions = new Dictionary<Guid, IBaseTask>();
					Set<Guid> computersWithViewPermission = new Set<Guid>();

					// Obtain list of all computers. This list does not take into account user settings for which population they would have viewing rights with.
					using (CodeProfiler cpInner = CodeProfiler.StartProfiling(LogCategory, "FilterResources"))
					{
						// Every key of the target device cache goes into this set, regardless of
						// the user's scope. Rows whose resource is outside the set are kept only
						// if they are schedules or server instances.
						var targetDevices = TaskTargetDeviceCache.GetTargetDevices();
						computersWithViewPermission.AddRange(targetDevices.Keys);
					}

					// Rows to drop are collected during the loop and removed afterwards. Removing
					// inside an index-based loop shifts later rows down: with rows A, B and C,
					// removing B at index 1 moves C to index 1, and the next step at index 2 would
					// skip it. The list is created only on the first removal.
					List<DataRow> removeTheseRows = null;

					for (int i = 0; i < dt.Rows.Count; i++)
					{
						DataRow dr = dt.Rows[i];
						if (!UpdateUITaskInstanceData(dr, textValueNa, textValueUnknown, taskVersions, computersWithViewPermission))
						{
							if (removeTheseRows == null)
							{
								removeTheseRows = new List<DataRow>(4);
							}
							removeTheseRows.Add(dr);
						}
					}

					if (removeTheseRows != null)
					{
						foreach (DataRow dr in removeTheseRows)
						{
                            dt.Rows.Remove(dr);
						}

                        // The removed-row count is attached only when a profiler is active.
                        if (cp != null)
					    {
							CodeProfiler.AttachCountOf(cp, "removedNotDisplayble", removeTheseRows);
                        }
					}
				}
				finally
				{
					dt.EndLoadData();
				}
			}
		}

		/// <summary>
		/// Fills one row's display columns. It returns false, meaning the row is to be removed,
		/// when the task is hidden, not viewable by the current user, or a condition task, or when
		/// any step throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		private static bool UpdateUITaskInstanceData(DataRow dr, string textNa, string unknownText, Dictionary<Guid, IBaseTask> taskVersions, Brareza.Common.Collections.Generic.ISet<Guid> computersWithViewPermission)
		{
			try
			{
				// A DBNull ResourceGuid turns into an empty string, which the Guid constructor
				// rejects. Such a row lands in the catch and is removed.
				var computerGuid = new Guid(dr["ResourceGuid"].ToString());

				// Case-insensitive check for the marker that the schedule builder writes.
				bool isSchedule = string.Compare(dr["GuidType"].ToString(), "schedule", StringComparison.OrdinalIgnoreCase) == 0;

				// Schedules are always included, otherwise make sure they have permission to view it.
				if (isSchedule || computersWithViewPermission.Contains(computerGuid) || string.Compare("Server", dr["InstanceType"].ToString(), StringComparison.OrdinalIgnoreCase) == 0)
				{
					IBaseTask taskItem;
					var taskVersionGuid = new Guid(dr["TaskVersionGuid"].ToString());
					// On a cache miss the version is loaded once and stored. Later rows with the
					// same version guid reuse that instance.
					if (!taskVersions.TryGetValue(taskVersionGuid, out taskItem))
					{
						taskItem = (IBaseTask)VersionItem.GetVersion(new ItemVersionGuid(taskVersionGuid));
						taskVersions.Add(taskVersionGuid, taskItem);
					}

					// Hidden tasks, tasks the user cannot view and condition tasks are dropped
					// from the display.
					if ((taskItem.ItemAttributes.IsHidden()) || !taskItem.UserCanView || (taskItem is IConditionTask))
					{
						return false;
					}

					// Each time column gets a text form; a DBNull time shows the not-available
					// text.
					dr["StartTimeText"] = GetDateTimeText(dr["StartTime"]);
					dr["CreateTimeText"] = GetDateTimeText(dr["CreateTime"]);
					dr["EndTimeText"] = GetDateTimeText(dr["EndTime"]);
					// Only tasks that implement the presentation interface get an icon and a task
					// URL; for other tasks these columns stay null.
					IItemPresentation taskPresentation = taskItem as IItemPresentation;
					if (taskPresentation != null)
					{
						dr["Icon"] = taskPresentation.GetTreeNodeImage(TreeNodeImage.Open);
						dr["TaskUrl"] = taskPresentation.GetUrl(new Hashtable());
					}
					dr["TaskName"] = taskItem.Name;
					// A null start or end time gets DateTime.MinValue's date, so the DateTime
					// column is still filled, paired with the not-available text. Example: a
					// StartTime of 14:30 on some day gives that day at midnight in StartDate and
					// its short-date string in StartDateText.
					if (!dr.IsNull("StartTime"))
					{
						DateTime startDate = Convert.ToDateTime(dr["StartTime"]).Date;
						dr["StartDate"] = startDate;
						dr["StartDateText"] = startDate.ToShortDateString();
					}
					else
					{
						dr["StartDate"] = DateTime.MinValue.Date;
						dr["StartDateText"] = textNa;
					}
					if (!dr.IsNull("EndTime"))
					{
						DateTime endDate = Convert.ToDateTime(dr["EndTime"]).Date;
						dr["EndDate"] = endDate;
						dr["EndDateText"] = endDate.ToShortDateString();
					}
					else
					{
						dr["EndDate"] = DateTime.MinValue.Date;
						dr["EndDateText"] = textNa;
					}
					// The total and the percentages default to zero. Only instance rows that have
					// child instances overwrite them below.
					dr["Total"] = 0;
					dr["PercentSuccess"] = 0;
					dr["PercentReplicated"] = 0;
					dr["PercentFailure"] = 0;
					dr["PercentStarted"] = 0;
					dr["PercentNotStarted"] = 0;
					
					// ComputerName must be a column of the query result. If it is missing, IsNull
					// throws and the catch drops the row.
					if (dr.IsNull("ComputerName"))
					{
						dr["ComputerName"] = unknownText;
					}

					if (!isSchedule)
					{
						// The task loads its execution instance from this row. That instance
						// supplies the progress text, status icon, drilldown URL and child counts.
						ITaskExecutionInstance taskInstance = taskItem.LoadTaskInstance(dr);
						dr["StatusText"] = taskInstance.Progress;
						dr["StatusIcon"] = taskInstance.StatusIcon;
						dr["DrilldownUrl"] = taskInstance.StatusDrilldownUrl;
						dr["Total"] = taskInstance.ChildInstancesTotal;
						// The child status percentages are read only when there is at least one
						// child instance; otherwise they stay at zero.
						if (taskInstance.ChildInstancesTotal > 0)
						{
							TaskExecutionInstanceExtensions.TaskExecutionInstanceChildrenStatusInfo statusInfo =
								taskInstance.GetChildInstancesStatusInfo();

							dr["PercentSuccess"] = statusInfo.PercentSucceeded;
							dr["PercentReplicated"] = statusInfo.PercentReplicated;
							dr["PercentFailure"] = statusInfo.PercentFailed;
							dr["PercentStarted"] = statusInfo.PercentStarted;
							dr["PercentNotStarted"] = statusInfo.PercentNotStarted;
						}

						// The task server name defaults to not-available. It is looked up only for
						// a server in the device set. A null name or a BrireRenException gives the
						// unknown text, and other exceptions reach the outer catch and drop the
						// row.
						dr["TaskServerName"] = textNa;
						if (!dr.IsNull("TaskServerGuid"))
						{
							Guid computerGuidForName = new Guid(dr["TaskServerGuid"].ToString());
							if (computersWithViewPermission.Contains(computerGuidForName))
							{
								try
								{
									dr["TaskServerName"] = Item.GetName(computerGuidForName) ?? unknownText;
								}
								catch (BrireRenException)
								{
									dr["TaskServerName"] = unknownText;
								}
							}
						}
					}
					else
					{
						// The schedule is loaded with security ignored, and read permission on it
						// is then checked explicitly. Only a user with read permission gets the
						// status text, icon and drilldown link.
						TaskSchedule taskSchedule = (TaskSchedule)Item.GetItem(new Guid(dr["TaskInstanceGuid"].ToString()), ItemLoadFlags.IgnoreSecurity);

						// Now check permissions on the instance
						if (SecurityCache.Demand(taskSchedule.Guid, SecurityPermissionConstant.Read))
						{
							// For a schedule row, StartTime holds the next fire time; if it is
							// earlier than the local current time, the past-schedule text is used.
							// The cast needs a non-null StartTime; otherwise the exception drops
							// the row.
							string statusText = _rm.GetString((DateTime)dr["StartTime"] < DateTime.Now ? "pastscheddesc" : "defaultscheddesc");
							dr["StatusText"] = statusText;
							dr["StatusIcon"] = taskSchedule.GetTreeNodeImage(TreeNodeImage.Open);
							// The drilldown link opens the schedule maintenance page in modify
							// mode for this schedule's guid.
							dr["DrilldownUrl"] = String.Format("/Brareza/TaskManagement/TaskScheduleMaintenance.aspx?ScheduleGuid={0}&Function=modify", taskSchedule.Guid);
							dr["TaskServerName"] = textNa;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure while filling a row is logged and the row is removed, so one bad row
				// never aborts the whole table.
				EventLog.ReportException("Error processing data row", e);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the number of task instances, and of failed ones, that match taskItemGuid, parentTaskInstanceGuid
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static void GetTaskStatusSummary(NSItemGuid taskItemGuid, Guid parentTaskInstanceGuid, out int nInstances, out int nFailed)
		{
			// An array seeded with two zeros is filled from the first two columns of the
			// procedure's row, with NULL mapped to 0. Column 0 becomes the instance count and
			// column 1 the failed count.
			int[] results = DatabaseAbilities.ExecuteRow<int[], int[]>(
				CommandType.StoredProcedure,
				"tmGetTaskStatusSummary",
				new int[2],
				(reader, ints) =>
				{
					ints[0] = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
					ints[1] = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);

					return ints;
				},
				"@TaskItemGuid", taskItemGuid.Guid,
				"@ParentTaskInstanceGuid", parentTaskInstanceGuid
			);

			// If the call yields null, both outputs fall back to zero; for example, a null result
			// gives nInstances 0 and nFailed 0.
			nInstances = results != null ? results[0] : 0;
			nFailed = results != null ? results[1] : 0;
		}

		public static void GetTaskDevicesSummary(out int nTotalTaskServers, out int nTotalDevices, out int nActive, out int nInactive, out int nUnmanaged, out int nUnassigned)
		{
			// A null summary is replaced by a default-constructed row, so every out parameter is
			// still assigned.
			var stats = GetTaskDevicesSummary() ?? new TaskDeviceSummaryRow();
			nTotalDevices = stats.TotalDevices;
			nTotalTaskServers = stats.TaskServers;
			nActive = stats.Active;
			nInactive = stats.Inactive;
			nUnmanaged = stats.Unmanaged;
			nUnassigned = stats.Unassigned;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static TaskDeviceSummaryRow GetTaskDevicesSummary()
		{
			// A single call through the data access layer singleton for task summary data.
			return DataAccessLayer<DAL.TaskSummaryData>.Instance.CtsGetTaskDeviceSummary();
		}
	}
}
