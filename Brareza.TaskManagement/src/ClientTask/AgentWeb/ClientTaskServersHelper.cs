/*
 * Reads and writes the client task server tables through the data access layer and data class row
 * collections. Registering a task server writes an active row for it, and shutting one down marks
 * it inactive and then moves its active clients to inactive. Client assignment and registration
 * rows are inserted in batches. Every write goes through the private Commit helper, which commits
 * a row collection only once it holds enough rows, retries on deadlock and then disposes it.
 * Lookups of task servers and site server names are read-only wrappers around the data access
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Runtime;
using System.Linq;
using System.Runtime.CompilerServices;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib.Logging;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Utilities;
using Brareza.Profiling.Support;
using Brareza.TaskManagement.ClientTask.SiteServer;
using Brareza.TaskManagement.Constants;
using Brareza.TaskManagement.DAL;

using ResourceDataClass = Brareza.Resource.ResourceDataClass;
using ResourceDataTable = Brareza.Resource.ResourceDataTable;

namespace Brareza.TaskManagement.ClientTask.AgentWeb
{
    /// <summary>
    /// All members are static, and the class keeps no state between calls.
    /// </summary>
    public class ClientTaskServersHelper
    {
        /// <summary>
        /// Category passed to the event log measurements and to the deadlock retry in Commit.
        /// </summary>
        private const string LogCategory = "TaskServiceApi";

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static bool IsTaskServer(Guid guid)
        {
            // A guid counts as a task server when the data access layer finds a ports row for it;
            // a null row means it does not.
            var ctsRow = DataAccessLayer<TaskManagementDal>.Instance.GetClientTaskServerPortsRow(guid);
            return ctsRow != null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static Dictionary<Guid, String> GetTaskServers()
        {
            // Scoped to this notification server's resource guid; GetAllTaskServers copies the
            // values of this map.
            return DataAccessLayer<TaskServer>.Instance.GetAllRegisteredTaskServersMap(Core.NSResourceGuid);
        }

        /// <summary>
        /// Determines whether a client has active jobs.
        /// </summary>
        /// <param name="resourceGuid">The client's resource guid.</param>
        /// <param name="taskServerGuid">The task server session identifier.</param>
        /// <returns>
        ///   <c>true</c> if [has active jobs] [the specified resource guid]; otherwise, <c>false</c>.
        /// </returns>
        public static bool CheckClientActiveJobs(Guid resourceGuid, Guid taskServerGuid)
        {
            // Any returned row means an active job, and a null table is treated the same as an
            // empty one.
            DataTable result = DataAccessLayer<TaskServer>.Instance.CheckClientActiveJobs(resourceGuid, taskServerGuid);
            return result != null && result.Rows.Count > 0;
        }

        /// <summary>
        /// Register the Task Server.
        /// </summary>
        /// <param name="notificationServerGuid">guid of notification server</param>
        /// <param name="taskServerGuid">The task server guid.</param>
        /// <param name="resourceGuid">resource identifier of task server</param>
        /// <param name="secretToken">The secret token.</param>
        public static void RegisterTaskServer(Guid notificationServerGuid, Guid taskServerGuid, Guid resourceGuid, Guid secretToken, string version, int buildNumber, int? httpPort, int? httpsPort)
        {
            // The write runs inside a top-level admin database context and under the application
            // identity's account, whatever context the caller has.
            using (AdminDatabaseContext.GetTopContext())
            using (SecurityContext.GetContext(AppIdentity.AccountGuid, false))
            {
                try
                {
                    SetTaskServerStatusOn(notificationServerGuid, taskServerGuid, resourceGuid, secretToken, version, buildNumber, httpPort, httpsPort);
                }
                catch (Exception ex)
                {
                    // The failure is logged with the task server guid and rethrown, unlike
                    // ShutdownTaskServer, which only logs.
                    EventLog.ReportException("Failed to register task server: " + taskServerGuid, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts a Task Server assignment record for each client.
        /// </summary>
        /// <param name="computerAndSiteServer">Guid of client resource to Guid of Site Server</param>
        public static void InsertTaskServerAssignment(IDictionary<Guid, Guid> computerAndSiteServer)
        {
            // Null or empty input returns before any measurement or database context is opened.
            if (computerAndSiteServer == null || computerAndSiteServer.Count <= 0)
            {
                return;
            }

            using (var statistics = EventLog.MeasureOperation(EventLog.SEVERITY_INFORMATION, "Inserting Task Server assignments", LogCategory, "InsertTaskServerAssignment", computerAndSiteServer.Count))
            using (AdminDatabaseContext.GetTopContext())
            {
                var resourceDc = Item.GetItem<DataClass>(Guids.ClientTaskResourcesDc, ItemLoadFlags.SuppressAutoDownload);

                // Caches the braced task server guid string per site server guid, so each site
                // server is resolved once; an empty string marks one that could not be resolved.
                var site2CtsGuid = new DefaultedDictionary<Guid, String>(5);

                // Formatted once with the invariant culture, down to milliseconds, and shared by
                // every row inserted in this call.
                var nowStr = DateTime.Now.ToString("yyyy-MM-dd HH\\:mm\\:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                // Created only when the first resolvable client arrives; after Commit flushes it,
                // the null check below builds a new one.
                DataClassRowCollection rows = null;

                int empty = 0;
                int inserted = 0;

                try
                {
                    // Each pair holds a client resource guid as Key and its site server guid as
                    // Value.
                    foreach (var guid in computerAndSiteServer)
                    {
                        // Empty client guids are counted and skipped, and the count is reported as
                        // the "empty" result.
                        if (guid.Key == Guid.Empty) 
                        { 
                            empty++; 
                            continue; 
                        }

                        string clientTaskServerStr;
                        if (!site2CtsGuid.TryGetValue(guid.Value, out clientTaskServerStr))
                        {
                            var clientTaskServerGuid = DataAccessLayer<TaskServer>.Instance.FigureOutCtsGuidBySsGuid(guid.Value);
                            if (clientTaskServerGuid != Guid.Empty)
                            {
                                // The "B" format writes the guid in braces, the form stored in the
                                // client rows.
                                clientTaskServerStr = clientTaskServerGuid.ToString("B");
                                site2CtsGuid[guid.Value] = clientTaskServerStr;
                            }
                            else
                            {
                                // We normally would blow up, so we want to at least check that all the site stuff has been registered prior
                                site2CtsGuid[guid.Value] = string.Empty;
                                // The warning is logged once per site server, because the cached
                                // empty value stops later lookups for it.
                                SellarixLog.ReportWarning("Unable to resolve Task Server @ Site Server: " + guid.Value);
                            }
                        }

                        // Clients of unresolved site servers are skipped and are not counted
                        // anywhere.
                        if(string.IsNullOrEmpty(clientTaskServerStr))
                            continue;

                        if(rows == null)
                            rows = new DataClassRowCollection(resourceDc);

                        rows.AddResource(guid.Key, false);
                        rows.SetColumn("ClientTaskServerGuid", clientTaskServerStr);
                        rows.SetColumn("HasTaskAgent", "1");
                        rows.SetColumn("IsActive", "0");
                        rows.SetColumn("LastRegistered", nowStr);
                        // Each client gets one insert row naming its task server, with
                        // HasTaskAgent 1, IsActive 0 and the shared timestamp.
                        rows.AddRow(DataClassRow.Action.Insert);

                        // With the default batch size of 1000, this returns 0 for the first 999
                        // rows and commits all 1000 on the 1000th.
                        inserted += Commit(ref rows);
                    }

                    // With -1 the size check can never stop a non-null collection, so the
                    // remainder is committed; if nothing is queued, rows is null and 0 is added.
                    inserted += Commit(ref rows, -1);
                }
                finally
                {
                    // Counts are attached in finally, so a failing commit still reports how many
                    // rows were inserted before it.
                    if (statistics != null)
                    {
                        statistics.AttachResult("inserted", inserted);
                        if (empty > 0)
                        {
                            statistics.AttachResult("empty", empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of rows committed, or 0 when there is nothing to flush yet. rows is
        /// passed by reference so that the caller's own variable is what gets handed to SafeDispose
        /// after a commit attempt.
        /// </summary>
        private static int Commit(ref DataClassRowCollection rows, int batchSize = 1000)
        {
            // Below the batch size the collection is kept for more rows, so a caller must finish
            // with batchSize -1 to flush the rest.
            if (rows == null || rows.RowCount < batchSize)
                return 0;

            try
            {
                // Copied to a local because C# does not let a lambda capture a ref parameter.
                DataClassRowCollection t = rows;

                // The delegate opens its own BatchSqlClientConnection, so each attempt made by
                // PerformWithDeadlockRetry uses a new connection.
                return AdminDatabaseContext.PerformWithDeadlockRetry(ctx =>
                    {
                        using (var conn = new BatchSqlClientConnection())
                        {
                            t.CommitData(conn);

                            // The result is the collection's row count, not a count of rows
                            // reported by the database.
                            return t.RowCount;
                        }
                    }, "Saving data class changes", LogCategory);
            }
            finally
            {
                // Runs even when the commit throws, so a failed batch is discarded, not kept for a
                // later call.
                SafeOps.SafeDispose(ref rows);
            }
        }

        /// <summary>
        /// Updates the client task registration for the specified resources.
        /// </summary>
        /// <param name="resourceGuids">Resource guids.</param>
        /// <param name="isActive">
        /// A value indicating whether the client is active, 
        /// 0 if it should not be used,
        /// 1 if it should be used.
        /// </param>
        /// <param name="clientTaskServerGuid">
        /// The guid of the Client Task Server
        /// </param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static void UpdateClientTaskRegistration(IEnumerable<Guid> resourceGuids, int isActive, Guid clientTaskServerGuid)
        {
            // Uses the argument as it is when it is already a collection; otherwise it is
            // enumerated once into a Set, so its Count can be read before batching.
            var resourceGuidCollection = resourceGuids as ICollection<Guid> 
                ?? new Set<Guid>(resourceGuids);
            // The overloads differ only in parameter order; this one forwards to the internal
            // overload that takes the collection first.
            UpdateClientTaskRegistration(resourceGuidCollection, clientTaskServerGuid, isActive);
        }

        /// <summary>
        /// Updates the client task registration.
        /// </summary>
        /// <param name="resourceGuids">The resource guids.</param>
        /// <param name="clientTaskServerGuid">The client task server guid.</param>
        /// <param name="isActive">
        /// A value indicating whether the client should use this Task Server for communication,
        /// 0 if it should not be used,
        /// 1 if it should be used.
        /// </param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static void UpdateClientTaskRegistration(ICollection<Guid> resourceGuids, Guid clientTaskServerGuid, int isActive)
        {
            // Runs the private overload under the application identity, so the write does not
            // depend on the caller's security context.
            SecurityContext.ExecuteAsAppIdentity(() => UpdateClientTaskRegistration(clientTaskServerGuid, resourceGuids, isActive));
        }

        private static void UpdateClientTaskRegistration(Guid clientTaskServerGuid, ICollection<Guid> resourceGuids, int isActive)
        {
            // Null or empty input returns before any measurement starts.
            if (resourceGuids == null || resourceGuids.Count <= 0)
            {
                return;
            }

            using (var statistics = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, "Updating client task server registrations", LogCategory, "UpdateClientTaskRegistration", String.Concat(clientTaskServerGuid, ", ", resourceGuids.Count)))
            {
                if (statistics != null && statistics.IsProfiling)
                {
                    statistics.AttachProfilerParameter("server", clientTaskServerGuid);
                }

                ResourceDataClass dc = Item.GetItem<ResourceDataClass>(Guids.ClientTaskResourcesDc, ItemLoadFlags.SuppressAutoDownload);

                // Braced "B" form, matching the value written by InsertTaskServerAssignment.
                string taskServerGuidAsStr = clientTaskServerGuid.ToString("B");
                string now = DateTime.Now.ToString("yyyy-MM-dd HH\\:mm\\:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                string isActiveStr = isActive.ToString();

                String query = null;
                
                // Clients are checked for another current task server only when deactivating
                // (isActive 0); activation writes every given client.
                if(0 == isActive)
                {
                    // Finds the clients in a batch whose existing row names a different task
                    // server. These are left alone, so deactivating one server does not overwrite
                    // a client now assigned elsewhere.
                    query =
@"select i.[_ResourceGuid] from dbo.fnListToGuidTableDal2(@resources) t join " + dc.CommonDataTableNameEscaped + @" i on i._ResourceGuid = t.ui where i.ClientTaskServerGuid != @cts";
                }

                int foreign = 0;
                int empty = 0;

                int affected = 0;

                try
                {
                    // Guids are handled in blocks of 1000, and each block is committed in full
                    // with -1.
                    foreach (var realBatch in resourceGuids.InBatchesOf(1000))
                    {
                        List<Guid> block = realBatch;
                        if (query != null)
                        {
                            // The block is joined into one comma-separated string and passed to
                            // the database list function as @resources.
                            Set<Guid> predefinedForeign = DatabaseAbilities.ExecuteGuidSet(query,
                                                                                           3,
                                                                                           "@resources",
                                                                                           GuidOps.Glue(block, ','),
                                                                                           "@cts",
                                                                                           clientTaskServerGuid);
                            if (null != predefinedForeign && predefinedForeign.Count > 0)
                            {
                                foreign += predefinedForeign.Count;
                                // When the foreign set is at least as large as the block, the
                                // whole block is foreign and is skipped. Otherwise the foreign
                                // guids are filtered out; for example, 1000 guids with 200 foreign
                                // leave 800 rows.
                                block = predefinedForeign.Count >= block.Count 
                                            ? null
                                            : block.Where(t => !predefinedForeign.Contains(t)).ToList();

                                if (null == block || block.Count <= 0) continue;
                            }
                        }

                        var rows = new DataClassRowCollection(dc);

                        foreach (Guid guid in block)
                        {
                            // Empty guids are counted and skipped, and the count is reported as
                            // the "empty" result.
                            if (guid == Guid.Empty) { empty++; continue; }

                            rows.AddResource(guid, false);
                            rows.SetColumn("ClientTaskServerGuid", taskServerGuidAsStr);
                            rows.SetColumn("HasTaskAgent", "1");
                            rows.SetColumn("IsActive", isActiveStr);
                            rows.SetColumn("LastRegistered", now);
                            // Registration rows use the Insert action, like new assignments, with
                            // IsActive taken from the argument.
                            rows.AddRow(DataClassRow.Action.Insert);
                        }

                        // Each block is committed and disposed here, and a new collection is built
                        // for the next block.
                        affected += Commit(ref rows, -1);
                    }
                }
                finally
                {
                    // Attached in finally, so partial counts are reported even when a block fails.
                    if (statistics != null)
                    {
                        statistics.AttachResult("updated", affected);
                        if (foreign > 0)
                        {
                            statistics.AttachResult("foreign", foreign);
                        }
                        if (empty > 0)
                        {
                            statistics.AttachResult("empty", empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shutdowns the task server.
        /// </summary>
        /// <param name="taskServerGuid">The task server's guid.</param>
        public static void ShutdownTaskServer(Guid taskServerGuid)
        {
            // The measurement, the admin database context and the application identity context all
            // wrap both status updates.
            using (EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, "Shutting down task server", LogCategory, "ShutdownTaskServer", taskServerGuid))
            using (AdminDatabaseContext.GetTopContext())
            using (SecurityContext.GetContext(AppIdentity.AccountGuid, false))
            {
                try
                {
                    // The server row is marked inactive first, and then its clients are switched
                    // to inactive.
                    SetTaskServerStatusOff(taskServerGuid);
                    UpdateClientsActivityStatus(taskServerGuid, false);
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so a failed shutdown is never reported
                    // to the caller.
                    EventLog.ReportException("Failed to shutdown task server: " + taskServerGuid, ex);
                }
            }
        }

        /// <summary>
        /// Gets a list of all Client Task Servers GUIDs.
        /// </summary>
        /// <returns>String list of all task serve GUIDS</returns>
        public static List<string> GetAllTaskServers()
        {
            // Copies only the map's string values into a new list, which the caller may extend.
            return new List<string>(GetTaskServers().Values);
        }

        /// <summary>
        /// Gets a list of all possible Client Task Servers.
        /// </summary>
        /// <param name="resourceGuid">The resource GUID.</param>
        /// <param name="UserHostAddress">The user host address.</param>
        /// <returns></returns>
        public static List<string> GetAllPossibleTaskServers(Guid resourceGuid, string UserHostAddress)
        {
            List<string> allTaskServers;
            // Records whether this call created the context data, so only that case frees it.
            bool isContextSet = false;

            //if context data empty then get it, else use the current one
            if (SecurityContextManager.IsRawContextDataEmpty())
            {
                // Context data is set only when none exists and is freed in finally only in that
                // case, so a caller's existing context stays intact.
                SecurityContextManager.SetContextData();
                isContextSet = true;
            }

            try
            {
                TaskServiceController tsController = Item.GetItem<TaskServiceController>(TaskServiceController.TaskServiceGuid, ItemLoadFlags.SuppressAutoDownload);
                Set<IPAddress> foundIPAddresses = new Set<IPAddress>();
                // IPAddress.Parse throws on a null or unparsable address before any lookup; the
                // finally block still frees any context data set here.
                foundIPAddresses.Add(IPAddress.Parse(UserHostAddress));

                //Get all the client Task Servers
                allTaskServers = GetAllTaskServers();

                //Add all registered site servers aswell
                allTaskServers.AddRange(SiteServiceLocator.GetSiteServerNames(resourceGuid, foundIPAddresses, tsController));
            }
            finally
            {
                //if context was set by this function then free it else don't
                if (isContextSet)
                {
                    SecurityContextManager.FreeContextData();
                }
            }

            // The list holds the names from GetAllTaskServers, followed by the site server names
            // found for the resource and the caller's address.
            return allTaskServers;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        private static Set<Guid> GetClientsByActivity(Guid taskServerGuid, bool isActive)
        {
            // isActive is sent as 1 or 0 to compare with the IsActive column.
            return DatabaseAbilities.ExecuteGuidSet("select [_ResourceGuid] from  [dbo].[Inv_Client_Task_Resources] where [ClientTaskServerGuid] = @ClientTaskServerGuid and [IsActive] = @IsActive",
                    16,
                    "@ClientTaskServerGuid",
                    taskServerGuid,
                    "@IsActive",
                    isActive ? 1 : 0);
        }

        private static void UpdateClientsActivityStatus(Guid taskServerGuid, bool isActive)
        {
            using (var profiler = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, "Update task server clients activity status", LogCategory, "SetActive", taskServerGuid + ", " + isActive))
            {
                if (profiler != null && profiler.IsProfiling)
                {
                    profiler.AttachProfilerParameter("server", taskServerGuid);
                }

                // Loads the clients in the opposite state, so only rows that change are written;
                // for example, isActive false loads the clients still marked active.
                var clients = GetClientsByActivity(taskServerGuid, !isActive);
                // No clients to change means no row collection is built and nothing is committed.
                if(null == clients || clients.Count <= 0)
                    return;

                if(null != profiler)
                {
                    profiler.AttachResult("clients", clients.Count);
                }

                var resourceDc = Item.GetItem<DataClass>(Guids.ClientTaskResourcesDc, ItemLoadFlags.SuppressAutoDownload);

                var rows = new DataClassRowCollection(resourceDc);

                var ctsGuid = taskServerGuid.ToString("B");

                foreach (var guid in clients)
                {
                    if (guid == Guid.Empty) continue;

                    // These rows use the Update action and set only ClientTaskServerGuid and
                    // IsActive, unlike the insert paths, which also write HasTaskAgent and
                    // LastRegistered.
                    rows.AddResource(guid, true);
                    rows.SetColumn("ClientTaskServerGuid", ctsGuid);
                    rows.SetColumn("IsActive", isActive ? "1" : "0");
                    rows.AddRow(DataClassRow.Action.Update);
                }

                // The committed count is discarded here; only the client count appears in the
                // measurement.
                Commit(ref rows, -1);
            }
        }

        private static void SetTaskServerStatusOn(Guid notificationServerGuid, Guid taskServerGuid, Guid resourceGuid, Guid secretToken, string version, int buildNumber, int? httpPort, int? httpsPort)
        {
            DataClass dc = Item.GetItem<DataClass>(Guids.ClientTaskServersDc, ItemLoadFlags.SuppressAutoDownload);

            DataClassRowCollection dataClassRowCollection = new DataClassRowCollection(dc);

            // The task server's own resource guid keys the row, while taskServerGuid goes in the
            // ClientTaskServerGuid column.
            dataClassRowCollection.AddResource(resourceGuid, false);

            // Guids here use the default hyphenated format, without braces, unlike the "B" format
            // written for client rows.
            dataClassRowCollection.SetColumn("ClientTaskServerGuid", taskServerGuid.ToString());
            dataClassRowCollection.SetColumn("IsActive", "1");
            dataClassRowCollection.SetColumn("LastRegistered", DateTime.Now.ToString("yyyy-MM-dd HH\\:mm\\:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
            dataClassRowCollection.SetColumn("Secret", secretToken.ToString());
            dataClassRowCollection.SetColumn("Version", version);
            dataClassRowCollection.SetColumn("Build", buildNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
            dataClassRowCollection.SetColumn("NSGuid", notificationServerGuid.ToString());
            // A null port becomes an empty string, because Nullable<T>.ToString returns "" when
            // there is no value.
            dataClassRowCollection.SetColumn("HttpPort", httpPort.ToString());
            dataClassRowCollection.SetColumn("HttpsPort", httpsPort.ToString());

            dataClassRowCollection.AddRow(DataClassRow.Action.Insert);

            // A single row, committed at once with -1.
            Commit(ref dataClassRowCollection, -1);
        }

        private static void SetTaskServerStatusOff(Guid taskServerGuid)
        {
            ResourceDataClass taskServersDc = Item.GetItem<ResourceDataClass>(Guids.ClientTaskServersDc, ItemLoadFlags.SuppressAutoDownload);
            ResourceDataTable table = new ResourceDataTable(taskServersDc);
            // Loads the server's row by guid and changes only IsActive; when no row exists,
            // nothing is saved.
            table.Load(taskServerGuid);

            if (table.Rows.Count > 0)
            {
                table.SingletonRow["IsActive"] = 0;
                table.Save();
            }
        }
    }
}
