/*
 * Scheduled item that adds the task service back to computers that lack it. On each schedule run
 * it opens an admin database context and reads the members of one resource collection. It keeps
 * the computers for which the site service cache holds no task-service relation, then passes each
 * one alone to SiteServicesManager.AddService. If at least one succeeds, it refreshes a second
 * collection's membership. Profiling and event log measurements record counts and per-computer
 * outcomes under one category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.ClientTask.SiteServer;

namespace Brareza.TaskManagement.Maintenance
{
    [Guid("36BF9444-B445-4e61-ADFE-679E4DD79DE4")]
    internal class RestoreTaskServers : Item, IItemScheduling
    {
        /// <summary>
        /// Collection whose members are checked for a missing task service.
        /// </summary>
        private static readonly Guid ComputersWithLatestTaskServicesInstalled =
        new Guid("4a467d30-a25d-4e40-8c21-7fd7c80f52c6");
        /// <summary>
        /// Collection whose membership is refreshed after at least one restore.
        /// </summary>
        private static readonly Guid ComputersAssignedTaskServices =
        new Guid("308f04ce-3c88-4a5b-b528-bb8340a8e555");
        private const string LogCategory = "RestoreTaskServers";

        #region OnSchedule
        public override void OnSchedule(string identifier)
        {
            EventLog.ReportInfo("Starting execution of Restore Task Servers schedule...");

            // Both the lookup and the restore run inside this context, which is disposed when the
            // block ends.
            using (AdminDatabaseContext.GetTopContext())
            {
                ICollection<Guid> collectedTaskServers = GetTaskServersToRestore();
                // GetTaskServersToRestore returns null rather than an empty collection when
                // nothing needs restoring, so both cases lead to the logging branch.
                if (collectedTaskServers != null && collectedTaskServers.Count > 0)
                {
                    RestoreTaskServiceForComputers(collectedTaskServers);
                }
                else
                {
                    EventLog.ReportInfo("No Task Servers to restore.");
                    return;
                }
            }
        }
        #endregion

        private static ICollection<Guid> GetTaskServersToRestore()
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "GetTaskServersToRestore"))
            {
                ICollection<Guid> toRestore = null;
                var nsResources =
                Item.GetItem<NSDataSrcBasedWithExplicitResourceCollection>(
                    ComputersWithLatestTaskServicesInstalled);      

                // The member computer GUIDs tested one by one below.
                var manuallyDefined = nsResources.GetMembers(true);
                foreach (var computerGuid in manuallyDefined)
                {
                    Guid serviceGuid =
                        SiteServiceRelationCache.GetSiteServiceByComputerByType(computerGuid,
                            TaskServiceResource.TaskServiceResourceTypeGuid);
                    // Guid.Empty from the cache means the computer has no site service of the task
                    // service type, so it is queued for restore.
                    if (serviceGuid == Guid.Empty)
                    {
                        // no relation for given type of task service exist yet
                        if (toRestore == null)
                            toRestore = new Brareza.Common.Collections.Generic.Set<Guid>(3);

                        toRestore.Add(computerGuid);
                    }
                }
                // The profiler is null-checked before every attach in this class.
                if (profiler != null)
                {
                    CodeProfiler.AttachCountOf(profiler, "servers", toRestore);
                }
                return toRestore;
            }
        }

        private static void RestoreTaskServiceForComputers(ICollection<Guid> computerGuids)
        {
            // Repeats the caller's check, so the method returns at once for null or empty input.
            if (computerGuids == null || computerGuids.Count <= 0)
                return;

            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "RestoreTaskServiceForComputers"))
            {
                if (profiler != null)
                {
                    CodeProfiler.AttachCountOf(profiler, "count", computerGuids);
                }

                var tsController =
                    Item.GetItem<SiteServiceController>(TaskServiceController.TaskServiceGuid);
                int restored = 0;
                foreach (Guid computerGuid in computerGuids)
                {
                    // Display name used in the log entries for this computer.
                    var member = Item.ToString(computerGuid, true);

                    using (var op = EventLog.MeasureOperation(
                        EventLog.SEVERITY_INFORMATION,
                        "Restoring task service",
                        LogCategory,
                        "RestoreTaskService",
                        member))
                    {
                        // One computer per call keeps each outcome separate; success means
                        // AddService returned at least one element.
                        bool result =
                            SiteServicesManager.AddService(new[] { computerGuid },
                                tsController).Any();
                        if (op != null)
                        {
                            op.AttachResult("succeeded", result);
                        }
                        if (result)
                        {
                            EventLog.ReportInfo("Task service has been successfully restored.");
                            restored++;
                        }
                        else
                        {
                            EventLog.ReportWarning("Task service not restored: " + member);
                        }
                    }
                }
                // The refresh runs once after the loop and only when something was restored; for
                // example, 3 attempts with 2 successes trigger one update.
                if (restored > 0)
                {
                    if (profiler != null)
                    {
                        CodeProfiler.Attach(profiler, "restored", restored);
                    }
                    NSDataSrcBasedWithExplicitResourceCollection automaticall = Item.GetItem<NSDataSrcBasedWithExplicitResourceCollection>(
                        ComputersAssignedTaskServices);
                    automaticall.UpdateMembership(true);
                }
            }

        }
    }
}
