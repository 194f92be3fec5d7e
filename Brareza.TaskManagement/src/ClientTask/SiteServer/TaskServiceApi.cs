/*
 * Reads task service and device assignment rows from the database and works out which devices must
 * move to a different task service. UpdateAllTaskServerAssignments drives the flow. It clears the
 * target device cache, then loads the current assignments, the target devices, the controller and
 * the task services. It passes them to GetResourcesToBeReassigned, which resolves each automatic
 * device through manual assignment, then by IP, then through the notification server's own site
 * service. Changed devices are optionally logged and then written back through
 * ClientTaskServersHelper. The GetDeviceName helpers render a device as its quoted name followed
 * by its GUID for those log messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.Diagnostics.Utility;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.TaskManagement.ClientTask.AgentWeb;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.TaskManagement.Data;

using _DAL = Brareza.NS.DataAccessLayer.DatabaseAbilities;

using Brareza.Profiling.CodeProfiling;
using SBOps = Brareza.Profiling.Support.StringBuilderOps;

namespace Brareza.TaskManagement.ClientTask.SiteServer
{
    public static class TaskServiceApi
    {
        /// <summary>
        /// Category string shared by every profiler and event log call in this class, so its output
        /// can be filtered together.
        /// </summary>
        private const string LogCategory = "TaskServiceApi";
        #region GetAllTaskServicesLight

        // Avoid allocating new Actions for every call: 
        private static readonly Action<SqlDataReader, Dictionary<Guid, TaskServiceEntryLight>> _EntryReaderNotNullResults =
            (reader, entries) =>
            {
                // computer may not be a task service
                if (reader.IsDBNull(1))
                    return;

                // Columns: <ResourceGuid>, <TaskServiceResourceGuid>, <ClientTaskServerGuid>

                Guid taskServiceResourceGuid = reader.GetGuid(1);
                // Nullable columns become Guid.Empty instead of throwing, so a task service row
                // without a client task server or resource still produces an entry.
                Guid clientTaskServerGuid = reader.IsDBNull(2) ? Guid.Empty : reader.GetGuid(2);
                Guid resourceGuid = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0);

                // Keyed by the task service resource GUID with indexer assignment, so a duplicate
                // row silently replaces the earlier one and the last row wins.
                entries[taskServiceResourceGuid] = new TaskServiceEntryLight(resourceGuid, taskServiceResourceGuid, clientTaskServerGuid);
            };

        /// <summary>
        /// This gets all the Task Services.
        /// </summary>
        /// <returns>
        /// Dictionary of <see cref="TaskServiceResourceGuid"/> keys to <see cref="TaskServiceEntryLight"/> values.
        /// </returns>
        internal static IDictionary<Guid, TaskServiceEntryLight> GetAllTaskServicesLight()
        {
            // cp may be null, presumably when profiling is off, which is why every use below is
            // null-checked.
            using (var cp = CodeProfiler.StartProfiling(LogCategory, "GetAllTaskServices"))
            {
                // The dictionary created here, with initial capacity 5, is handed to the cached
                // reader callback for each row and comes back as the result. Rows with a null task
                // service GUID are skipped by that callback.
                var result = _DAL.ExecuteContainer(CommandType.StoredProcedure, "CtsGetTaskServices",
                    new Dictionary<Guid, TaskServiceEntryLight>(5), _EntryReaderNotNullResults);

                if (cp != null)
                    cp.AttachCountOf("result", result);

                return result;
            }
        }
        #endregion

        #region GetAllTaskServices

        /// <summary>
        /// DataSet-based counterpart of GetAllTaskServicesLight that calls the same stored
        /// procedure but reads columns by name and builds full TaskServiceEntry objects.
        /// </summary>
        public static TaskServiceDictionary GetAllTaskServices()
        {
            var taskServices = new TaskServiceDictionary();

            using (var bs = CodeProfiler.StartProfiling(LogCategory, "GetAllTaskServices"))
            {
                DataSet ds = BrarezaSqlHelper.ExecuteQuery(new SqlCommandDefinition("CtsGetTaskServices", CommandType.StoredProcedure));

                // An empty or table-less result falls through and returns the empty dictionary
                // created above.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // The try sits inside the loop, so a malformed row is reported and skipped
                        // while the remaining rows are still read.
                        try
                        {
                            // ToString on the column feeds the string constructor, so a value that
                            // does not parse throws here and only this row is dropped.
                            var tsGuid = new TaskServiceResourceGuid(row["TaskServiceResourceGuid"].ToString());

                            var csGuid = Guid.Empty;
                            if (!row.IsNull("ClientTaskServerGuid"))
                            {
                                // A null ClientTaskServerGuid keeps Guid.Empty rather than failing
                                // the row.
                                csGuid = new Guid(row["ClientTaskServerGuid"].ToString());
                            }

                            var entry = new TaskServiceEntry(
                                new BrarezaResourceGuid(row["ResourceGuid"].ToString()),
                                tsGuid,
                                csGuid
                            );

                            // Indexer assignment means a duplicate task service GUID overwrites
                            // the earlier entry.
                            taskServices[tsGuid] = entry;
                        }
                        catch (Exception ex)
                        {
                            EventLog.ReportException("TaskServiceApi.GetAllTaskServices(): Error processing row.", ex);
                        }
                    }
                }
            }

            return taskServices;
        }
        #endregion

        #region GetCurrentTaskServiceAssignmentsLight and GetCurrentTaskServiceAssignments
        /// <summary>
        /// Returns one entry per device, keyed by the device's resource GUID, limited to devices
        /// present in TaskTargetDeviceCache.
        /// </summary>
        internal static IDictionary<Guid, TaskServiceAssignmentLight> GetCurrentTaskServiceAssignmentsLight()
        {
            using (var cp = CodeProfiler.StartProfiling(LogCategory, "GetCurrentTaskServiceAssignments"))
            using (AdminDatabaseContext.GetTopContext())
            {
                // The cache is brought up to date before its devices are read, so the membership
                // filter below matches the current database state.
                TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();
                var devices = TaskTargetDeviceCache.GetTargetDevices();

                // Initial capacity 1000 reflects that there is one row per device here, compared
                // with a handful of task services.
                var result = _DAL.ExecuteContainer(CommandType.StoredProcedure, "CtsGetTaskServiceAssignments",
                    new Dictionary<Guid, TaskServiceAssignmentLight>(1000),
                    (reader, dictionary) =>
                    {
                        // Rows with no device GUID cannot be keyed and are dropped.
                        if (reader.IsDBNull(0))
                            return;

                        Guid resourceGuid = reader.GetGuid(0);

                        // Devices that are not task targets are filtered out here, so callers only
                        // see assignments they can act on.
                        if (!devices.ContainsKey(resourceGuid))
                            return;

                        Guid serverResourceGuid = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1);
                        Guid clientTaskServerGuid = reader.IsDBNull(2) ? Guid.Empty : reader.GetGuid(2);

                        // A null IsManaged is read as false, so such a device is treated as
                        // automatically assigned and can be reassigned.
                        bool isManaged = !reader.IsDBNull(3) && BoolOps.Obj2Bool(reader.GetValue(3));

                        dictionary[resourceGuid] = 
                            new TaskServiceAssignmentLight(resourceGuid, serverResourceGuid, clientTaskServerGuid, isManaged);
                    });

                if (cp != null)
                    cp.AttachCountOf("result", result);

                return result;
            }
        }

        /// <summary>
        /// This gets the current task service assignments.
        /// </summary>
        /// <returns>The task service assignments.</returns>
        [Obsolete("Use GetCurrentTaskServiceAssignmentsLight(), QX @ 2016/03/09")]
        internal static TaskServiceAssignmentDictionary GetCurrentTaskServiceAssignments()
        {
            // Older DataSet variant of the light method. Its result is keyed by
            // BrarezaResourceGuid instead of Guid.
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "GetCurrentTaskServiceAssignments"))
            using (AdminDatabaseContext.GetTopContext())
            {

                TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();

                DataSet ds = BrarezaSqlHelper.ExecuteQuery(new SqlCommandDefinition("CtsGetTaskServiceAssignments", CommandType.StoredProcedure));

                // Guards against both a null DataSet and one with no tables before rows are
                // touched.
                DataTable table = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
                if (table == null || table.Rows.Count <= 0)
                {
                    // Returns before the device cache is read, so an empty query costs no device
                    // lookup.
                    return new TaskServiceAssignmentDictionary();
                }

                IDictionary<Guid, TaskTargetDeviceEntry> devices = TaskTargetDeviceCache.GetTargetDevices();
                var assignments = new TaskServiceAssignmentDictionary(table.Rows.Count);

                foreach (DataRow row in table.Rows)
                {
                    try
                    {
                        Guid resourceGuid = GuidOps.Obj2Guid(row["ResourceGuid"]);
                        // Guid.Empty from Obj2Guid marks a missing or unreadable resource; like
                        // non-target devices, such rows are skipped.
                        if (resourceGuid == Guid.Empty || !devices.ContainsKey(resourceGuid))
                        {
                            continue;
                        }

                        var serverResourceGuid = BrarezaResourceGuid.EmptyResource;
                        var clientTaskServerGuid = Guid.Empty;

                        if (!row.IsNull("ServerResourceGuid"))
                        {
                            serverResourceGuid = new BrarezaResourceGuid(row["ServerResourceGuid"].ToString());
                        }

                        if (!row.IsNull("ClientTaskServerGuid"))
                        {
                            clientTaskServerGuid = new Guid(row["ClientTaskServerGuid"].ToString());
                        }

                        // Despite the variable name, this wraps the row's device ResourceGuid,
                        // which becomes both the dictionary key and the assignment's own GUID.
                        var taskServiceResourceGuid = new BrarezaResourceGuid(resourceGuid);
                        // Convert.ToBoolean throws on a DBNull IsManaged. The catch below then
                        // logs the row and skips it, whereas the light version treats null as
                        // false.
                        assignments[taskServiceResourceGuid] = new TaskServiceAssignment(taskServiceResourceGuid, clientTaskServerGuid,
                                                                                         serverResourceGuid,
                                                                                         Convert.ToBoolean(row["IsManaged"]));
                    }
                    catch (Exception ex)
                    {
                        EventLog.ReportException("TaskServiceApi.GetCurrentTaskServiceAssignments(): Error processing row.", ex);
                    }
                }

                if (cp != null)
                    cp.AttachCountOf("result", assignments);

                return assignments;
            }
        }
        #endregion

        #region Resource to TaskServiceResource (site server) determination
        /// <summary>
        /// Gets the task server.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceGuid">The resource guid.</param>
        /// <param name="ipList"></param>
        /// <returns>The task server resource guid.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static TaskServiceResourceGuid GetTaskServiceForComputer(TaskServiceController controller, BrarezaResourceGuid resourceGuid, IEnumerable<System.Net.IPAddress> ipList)
        {
            // Delegates to the Guid overload; SafeGuid is used to get a Guid from the wrapper
            // before lookup.
            Guid tsResourceGuid = GetTaskServiceForComputer(controller, resourceGuid.SafeGuid(), ipList);
            // If neither manual nor IP-based lookup finds a task service, the notification
            // server's own task service is used. The result can still wrap Guid.Empty when that
            // lookup also fails.
            return new TaskServiceResourceGuid((tsResourceGuid != Guid.Empty)
                ? tsResourceGuid
                // Fall back to the site server of the NS
                : SiteServiceRelationCache.GetSiteServiceByComputerByType(Core.NSResourceGuid, TaskServiceResource.TaskServiceResourceTypeGuid));
        }

        /// <summary>
        /// Returns the first matching site service GUID, or Guid.Empty when none is found. Callers
        /// decide on any fallback.
        /// </summary>
        internal static Guid GetTaskServiceForComputer(TaskServiceController controller, Guid resourceGuid, IEnumerable<System.Net.IPAddress> ipList)
        {
            // Manual assignment takes priority; the IP addresses are only consulted when it yields
            // nothing.
            var guids = SiteServiceLocator.GetSiteServiceIdsByManualAssignment(resourceGuid, controller);

            if (guids == null || guids.Count <= 0)
            {
                // Manual assignment failed, try going by IPs
                guids = SiteServiceLocator.GetSiteServiceIdsForAddressesBySite(ipList, controller);
            }

            // When several site services match, First picks the first in the order the locator
            // returned them.
            return (guids != null && guids.Count > 0) ? guids.First() : Guid.Empty;
        }
        #endregion

        #region UpdateAllTaskServerAssignments
        /// <summary>
        /// Updates all task server assignments.
        /// </summary>
        /// <param name="logSiteAssignmentChanges">
        /// Determines whether the changed site assignments are logged</param>
        /// <returns>
        /// number of Task Server assignments updated
        /// </returns>
        public static int UpdateAllTaskServerAssignments(bool logSiteAssignmentChanges)
        {
            // The measured operation and the admin database context both stay open for the whole
            // update, including the database write at the end.
            using (var mo = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, "Updating all Task Server assigments", LogCategory, "UpdateAllTaskServerAssignments"))
            using (AdminDatabaseContext.GetTopContext())
            {
                // The device cache is cleared first, so the assignment read and device list below
                // are rebuilt rather than served from stale entries.
                TaskTargetDeviceCache.Clear(true);

                // Must run after the Clear above, since it refreshes the device cache and filters
                // its rows against it.
                IDictionary<Guid, TaskServiceAssignmentLight> currentAssignments = GetCurrentTaskServiceAssignmentsLight();

                IDictionary<Guid, TaskTargetDeviceEntry> devices = TaskTargetDeviceCache.GetTargetDevices();

                // Get the list of task services
                var controller = Item.GetItem<TaskServiceController>(TaskServiceController.TaskServiceGuid);
                // Services are keyed by task service resource GUID, which is what
                // GetResourcesToBeReassigned looks up.
                var services = GetAllTaskServicesLight();

                // A list of resources that need to reassigned
                IDictionary<Guid, Guid> candidates = GetResourcesToBeReassigned(
                    currentAssignments, devices, services, controller);

                // A null result means every automatic device already has the right client task
                // server, so nothing is logged or written and 0 is returned.
                if (candidates == null || candidates.Count <= 0)
                    return 0;

                // The count is captured before logging and the insert, so the return value is the
                // number of devices sent for update.
                int result = candidates.Count;
                if (mo != null)
                    mo.AttachResult("candidates", result);

                // Logging uses only the in-memory dictionaries, so it reports the old and new
                // server for each device before the database is changed.
                if (logSiteAssignmentChanges)
                {
                    LogSiteAssignmentChanges(services, currentAssignments, devices, candidates);
                }

                // Update DB entries for changed resources
                ClientTaskServersHelper.InsertTaskServerAssignment(candidates);

                return result;
            }
        }

        /// <summary>
        /// Log all task server reassignments to event log.
        /// </summary>
        /// <param name="services"></param>
        /// <param name="tsDevices"></param>
        /// <param name="devices"></param>
        /// <param name="candidates"></param>
        private static void LogSiteAssignmentChanges(IDictionary<Guid, TaskServiceEntryLight> services,
            IDictionary<Guid, TaskServiceAssignmentLight> tsDevices,
            IDictionary<Guid, TaskTargetDeviceEntry> devices,
            IDictionary<Guid, Guid> candidates)
        {
            // Guards direct calls; the caller has already checked for an empty candidate set.
            if (candidates == null || candidates.Count <= 0) return;

            using (var cp = CodeProfiler.StartProfilingSubCategory(LogCategory, "LogSiteAssignmentChanges"))
            {
                // Created lazily so nothing is allocated or reported when no candidate can be
                // described.
                StringBuilder sb = null;
                foreach (var resourceAndTaskService in candidates)
                {
                    TaskServiceAssignmentLight ta;
                    // A candidate missing from the current assignments or from the services map
                    // cannot be described, so it is left out of the log.
                    if (!tsDevices.TryGetValue(resourceAndTaskService.Key, out ta))
                        continue;

                    TaskServiceEntryLight ts;
                    if (!services.TryGetValue(resourceAndTaskService.Value, out ts))
                        continue;

                    // The header is written each time a new builder is started, so every flushed
                    // chunk reads as a complete message.
                    if (sb == null) sb = SBOps.Get("Task server reassignments:\n");

                    sb.Append(' ');

                    // Device name
                    GetDeviceNameGuid(sb, ta.ResourceGuid, devices).Append(": ");

                    // The old server is printed only when the device had a client task server. A
                    // line then reads, for example, 'PC1' (g1): 'TS-A' (g2) => 'TS-B' (g3),
                    // otherwise 'PC1' (g1): 'TS-B' (g3).
                    if (ta.ClientTaskServerGuid != Guid.Empty)
                    {
                        GetDeviceNameGuid(sb, ta.ServerResourceGuid, devices)
                            .Append(" => ");
                    }

                    // TS device name
                    GetDeviceNameGuid(sb, ts.ResourceGuid, devices).AppendLine();

                    // Once the text passes 1024 characters it is reported and sb is handed to Exit
                    // by reference. If it comes back null, the next entry starts a new chunk with
                    // the header again.
                    if (sb.Length > 1024)
                    {
                        EventLog.ReportInfo(SBOps.Exit(ref sb), LogCategory);
                    }
                }

                // Reports whatever is left after the last chunk flush.
                if (sb != null)
                {
                    EventLog.ReportInfo(SBOps.Exit(ref sb), LogCategory);
                }
            }
        }

        /// <summary>
        /// This gets the resources that need to have their task servers changed.
        /// </summary>
        /// <param name="currentAssignments">
        /// Current assignments returned by <see cref="GetCurrentTaskServiceAssignmentsLight"/>.
        /// </param>
        /// <param name="devices">
        /// Targets returned by <see cref="TaskTargetDeviceCache.GetTargetDevices()"/>.
        /// </param>
        /// <param name="services">
        /// Services returned by <see cref="GetAllTaskServicesLight"/>.
        /// </param>
        /// <param name="controller"></param>
        /// <returns>Dictionary with key = resource GUID, value = new task service GUID</returns>
        /// <remarks>
        /// this does not resolve client server GUIDs as the performance is better to do this during
        /// the task server assignment
        /// </remarks>
        private static IDictionary<Guid, Guid> GetResourcesToBeReassigned(
            IDictionary<Guid, TaskServiceAssignmentLight> currentAssignments,
            IDictionary<Guid, TaskTargetDeviceEntry> devices,
            IDictionary<Guid, TaskServiceEntryLight> services,
            TaskServiceController controller)
        {
            // Result dictionaries are created lazily and stay null when empty. Callers must expect
            // null instead of an empty map.
            using (var cp = CodeProfiler.StartProfiling(LogCategory, "GetResourcesToBeReassigned"))
            {
                Dictionary<Guid, TaskServiceAssignmentLight> resourcesWithouTaskService = null;
                // Caches the notification server fallback lookup for this call. Once set, even a
                // Guid.Empty value is reused, so the lookup runs at most once however many devices
                // need it.
                Guid? csdFallback = null;
                Dictionary<Guid, Guid> result = null;

                // Iterate over the current assignments and look up each one in the target devices.

                foreach (var assignment in currentAssignments)
                {
                    // Each assignment is handled inside its own try, so a bad IP address, a lookup
                    // failure or the missing-service exception below only affects that device.
                    try
                    {
                        // Managed assignments: do nothing (Site is NOT automatic)
                        if (assignment.Value.IsManaged)
                            continue;

                        TaskTargetDeviceEntry entry;
                        if (devices.TryGetValue(assignment.Key, out entry))
                        {
                            // At most one address is passed on. IPAddress.Parse throws on a
                            // malformed string, and the catch below logs that device and moves on.
                            var tsArray = string.IsNullOrEmpty(entry.IPAddress)
                                          ? EmptyArray<System.Net.IPAddress>.Instance
                                          : new System.Net.IPAddress[] { System.Net.IPAddress.Parse(entry.IPAddress) };

                            Guid taskServerResourceGuid = GetTaskServiceForComputer(controller, assignment.Value.ResourceGuid, tsArray);
                            if (taskServerResourceGuid == Guid.Empty)
                            {
                                // Fall back to the site server of the NS
                                if (csdFallback == null) // not cached locally...
                                {
                                    csdFallback = SiteServiceRelationCache
                                        .GetSiteServiceByComputerByType(Core.NSResourceGuid, TaskServiceResource.TaskServiceResourceTypeGuid);
                                }

                                // The fallback can itself be Guid.Empty, which is then caught by
                                // the check that follows.
                                taskServerResourceGuid = csdFallback.Value;
                            }

                            if (taskServerResourceGuid == Guid.Empty)
                            {
                                // There is no TS for this target...
                                if (resourcesWithouTaskService == null)
                                {
                                    resourcesWithouTaskService =
                                        new Dictionary<Guid, TaskServiceAssignmentLight>(5);
                                }

                                // Devices with no task service at all are collected and reported
                                // together by LogUntaskServiced after the loop.
                                resourcesWithouTaskService[assignment.Key] = assignment.Value;
                            }
                            else
                            {
                                TaskServiceEntryLight ts;
                                // A task service chosen by the locator but missing from
                                // GetAllTaskServicesLight's results throws here. The exception is
                                // logged for this device and it is not reassigned.
                                if (!services.TryGetValue(taskServerResourceGuid, out ts))
                                {
                                    throw new Exception("Unable to get Task Service entry for " + taskServerResourceGuid);
                                }

                                // Only the client task server is compared. For example, a device
                                // on client task server X whose new task service also maps to X is
                                // left alone even if the task service GUID differs.
                                if (ts.ClientTaskServerGuid != assignment.Value.ClientTaskServerGuid)
                                {
                                    if (result == null)
                                    {
                                        result = new Dictionary<Guid, Guid>(3);
                                    }

                                    // The value is the new task service resource GUID; client task
                                    // server GUIDs are resolved later, during the insert.
                                    result[assignment.Key] = taskServerResourceGuid;
                                }
                            }
                        }
                        else
                        {
                            // Reached when a device has an assignment but no current target cache
                            // entry; the device is logged and skipped.
                            EventLog.ReportWarning("Device has now target cache entry: " + assignment.Key);
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLog.ReportError(SellarixLog.ExceptionMessage("Failed to update resource " + assignment.Key, ex));
                    }
                }

                // Unserviced devices are reported in one warning instead of one per device.
                if (resourcesWithouTaskService != null && resourcesWithouTaskService.Count > 0)
                {
                    LogUntaskServiced(devices, resourcesWithouTaskService);
                }

                if (cp != null)
                {
                    // The failed and changed counts are attached even when the dictionaries are
                    // still null.
                    cp.AttachCount("failed", resourcesWithouTaskService);
                    cp.AttachCountOf("result", result);
                }

                return result;
            }
        }

        /// <summary>
        /// Logs the resources for which no task service was found (at most 50 of them).
        /// </summary>
        private static void LogUntaskServiced(IDictionary<Guid, TaskTargetDeviceEntry> devices, Dictionary<Guid, TaskServiceAssignmentLight> resourcesWithouTaskService)
        {
            // The header carries the full count, even when the list below is cut short.
            StringBuilder sb = SBOps.Get();
            sb.AppendLine("Unable to find Task Service for [" + resourcesWithouTaskService.Count + "] resources:");

            int warnCount = 0;
            foreach (TaskServiceAssignmentLight resource in resourcesWithouTaskService.Values)
            {
                sb.Append(' ').Append(GetDeviceNameGuid(resource.ResourceGuid, devices)).AppendLine(";");
                // The list stops after 50 entries. For example, with 120 devices the header says
                // 120, 50 lines follow, and " ..." marks the rest.
                if (++warnCount >= 50) break;
            }

            if (resourcesWithouTaskService.Count > 50) sb.AppendLine(" ...");
            EventLog.ReportWarning(SBOps.Exit(ref sb));
        }
        #endregion

        #region GetDeviceName & GetDeviceNameGuid
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <param name="resourceGuid"></param>
        /// <param name="devices"></param>
        /// <returns>The device name.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static string GetDeviceName(BrarezaResourceGuid resourceGuid, Dictionary<BrarezaResourceGuid, TaskTargetDeviceEntry> devices)
        {
            TaskTargetDeviceEntry device;
            // Returns String.Empty for an unknown device, so log lines still show the GUID with an
            // empty name.
            return devices.TryGetValue(resourceGuid, out device) ? device.Name : String.Empty;
        }

        /// <summary>
        /// Unwraps to the Guid overload at the end of this class, so both dictionary shapes share
        /// one lookup rule.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static string GetDeviceName(BrarezaResourceGuid resourceGuid, IDictionary<Guid, TaskTargetDeviceEntry> devices)
        {
            return GetDeviceName(resourceGuid.Guid, devices);
        }

        /// <summary>
        /// This is the resource GUID in parentheses following the computer name.
        /// </summary>
        /// <param name="resourceGuid"></param>
        /// <param name="devices"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static string GetDeviceNameGuid(BrarezaResourceGuid resourceGuid, IDictionary<Guid, TaskTargetDeviceEntry> devices)
        {
            // Unwraps the resource GUID and reuses the Guid overload below.
            return GetDeviceNameGuid(resourceGuid.Guid, devices);
        }

        /// <summary>
        /// This is the resource GUID in parentheses following the computer name.
        /// </summary>
        /// <param name="resourceGuid"></param>
        /// <param name="devices"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static string GetDeviceNameGuid(Guid resourceGuid, IDictionary<Guid, TaskTargetDeviceEntry> devices)
        {
            var deviceName = GetDeviceName(resourceGuid, devices);
            // Produces, for example, 'PC01' (guid), or '' (guid) when the device is unknown.
            return '\'' + deviceName + "' (" + resourceGuid + ')';
        }
        #endregion

        #region GetDeviceNameGuid (StringBuilder)
        /// <summary>
        /// This is the resource GUID in parentheses following the computer name, using a
        /// StringBuilder. Frees the caller from having to allocate strings every time.
        /// </summary>
        /// <returns>
        /// <paramref name="sb"/>, not a new instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static StringBuilder GetDeviceNameGuid(StringBuilder sb, Guid resourceGuid, IDictionary<Guid, TaskTargetDeviceEntry> devices)
        {
            var deviceName = GetDeviceName(resourceGuid, devices);
            // Returns the same builder so calls can chain, as LogSiteAssignmentChanges does with
            // Append and AppendLine.
            return sb.Append('\'').Append(deviceName)
                .Append("' (").Append(resourceGuid).Append(')');
        }
        #endregion

        #region (Generic) GetDeviceName
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <param name="resourceGuid"></param>
        /// <param name="devices"></param>
        /// <returns>The device name.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static string GetDeviceName(Guid resourceGuid, IDictionary<Guid, TaskTargetDeviceEntry> devices)
        {
            TaskTargetDeviceEntry device;
            // Same missing-device rule as the dictionary overload above: an unknown GUID yields
            // String.Empty rather than throwing.
            return devices.TryGetValue(resourceGuid, out device) ? device.Name : String.Empty;
        }
        #endregion
    }
}
