/*
 * Keeps the AgentPushData table in step with in-memory machine entries, and declares the
 * data-access calls that read, search, delete and update its rows. SavePushData turns a hashtable
 * of EnteredMachineData into a DataTable, deletes the rows it replaces and bulk-copies the new
 * rows, all inside one transaction. UpdatePushData swaps a single row by running deletes for the
 * old and new row followed by a parameterized insert. LoadPushData fetches rows into a
 * PushDataHashtable, whose read-only and changed flags let callers freeze or track it.
 * AgentPushDataMap keys loaded rows by machine Guid or, when there is none, by
 * AgentPushDataWindowsView.GetKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.Database.DataAccessLayer.Batching;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Discovery;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Settings;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;

namespace Brareza.NS.AgentManagement.ClientPushInstall
{
    /// <summary>
    /// Dictionary of push rows keyed by machine Guid when the row has one and by
    /// AgentPushDataWindowsView.GetKey otherwise, so Contains can find a row by either identifier.
    /// It is the return type of the DAL's AsMap methods for Windows rows.
    /// </summary>
    public class AgentPushDataMap<T> : NullableDictionary<Guid, AgentPushDataWindowsRow> where T : AgentPushDataWindowsRow
    {
        public AgentPushDataMap() : base(5)
        {
            
        }

        /// <summary>
        /// A later row with the same key overwrites the earlier one, because the indexer is used
        /// instead of a throwing Add. Rows with an empty MachineGuid collide only when GetKey
        /// yields the same Guid for both.
        /// </summary>
        public void Add(T value)
        {
            if (value.MachineGuid != Guid.Empty)
            {
                this[value.MachineGuid] = value;
            }
            else
            {
                this[AgentPushDataWindowsView.GetKey(value)] = value;
            }
        }

        /// <summary>
        /// Checks the dictionary key first, then scans every stored value and compares its view
        /// key, so a row stored under its MachineGuid is still found by its view key. The fallback
        /// is linear in the number of rows.
        /// </summary>
        public bool Contains(Guid key)
        {
            return ContainsKey(key) || Values.Select(AgentPushDataWindowsView.GetKey).Any(rkey => rkey == key);
        }
    }

	public static class AgentPushData
    {
        #region fields

        /// <summary>
        /// Category string passed to every profiler and event-log call in AgentPushData.
        /// </summary>
        private const string LogCategory = "AgentPushData";

        /// <summary>
        /// Guid of the cached item that UpdatePushData invalidates after changing a row.
        /// </summary>
        internal static readonly Guid WindowsAgentPushItemGuid = new Guid("124D0571-4725-466c-8F43-998160D3CFF2");
        internal static readonly Guid UnixAgentPushItemGuid = new Guid("b1238e4d-f821-4a77-94b5-7a3b4b312e9f");
        internal static readonly Guid[] AgentPushItemGuids = new[] { WindowsAgentPushItemGuid, UnixAgentPushItemGuid };

        #endregion fields

        #region methods

        /// <summary>
        /// Replaces stored push rows for one system type with the entries in hash, inside a single
        /// transaction. With full set, every row whose System Type is NULL or LIKE systemType is
        /// deleted first; otherwise only rows matching the new entries by Guid or InputName are
        /// deleted. A full save of an empty or null hash therefore clears that system type, while a
        /// partial save of one writes nothing. Failures are logged and rolled back, and the
        /// exception does not reach the caller.
        /// </summary>
        internal static void SavePushData(IDictionary hash, string systemType, bool full = true)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "SavePushData"))
            {
                if (profiler != null)
                {
                    profiler.AttachCount("count", hash);
                    profiler.Attach("full", full);
                }
                // The timing measure exists only when medium network-discovery activity logging is
                // on; the outer finally disposes it, so the measurement ends on both success and
                // failure.
                EventLog.IMeasureOperation measure = NetworkDiscoveryActivitySettings.Medium ? EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, "Saving push data: count=" + hash.Count + ", type='" + systemType + "', full=" + full, LogCategory, "SavePushData") : null;
                try
                {
                    using (AdminDatabaseContext ctx = AdminDatabaseContext.GetContext())
                    {
                        // The delete and the bulk copy share this transaction, so a failure in
                        // either one rolls back both and the old rows are not left deleted.
                        SqlTransaction transaction = (SqlTransaction)ctx.Connection.BeginTransaction();
                        try
                        {
                            var dt = BuildPushDataTable(hash, systemType);
                            // Passing null for dt selects the delete-by-system-type query, and
                            // passing the table selects one delete per row. For a partial save
                            // with nothing to write, no delete runs and count stays 0.
                            int count = full || dt != null ? DeletePushData(ctx, transaction, full ? null : dt, systemType) : 0;
                            if (count > 0 && EventLog.IsProfile)
                            {
                                EventLog.ReportProfile("(" + systemType + ") SMA push data table cleaned: " + count + " rows deleted.", LogCategory);
                            }
                            // Runs after the delete, so a row that already existed is replaced
                            // instead of duplicated.
                            WritePushData(ctx, dt, transaction);
                            transaction.Commit();
                            if (EventLog.IsProfile)
                            {
                                EventLog.ReportProfile("(" + systemType + ") SMA push data table updated: " + (dt != null ? dt.Rows.Count : 0) + " rows added.", LogCategory);
                            }
                        }
                        catch (Exception ex)
                        {
                            EventLog.ReportException("Failed to save SMA push data.", ex);
                            transaction.Rollback();
                        }
                        finally
                        {
                            transaction?.Dispose();
                        }
                    }
                }
                finally
                {
                    measure?.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs either the system-type delete (dt null) or the per-row batch from
        /// BuildDeletePushDataQuery in the caller's transaction. It returns the affected count that
        /// ExecuteNonQuery reports, which SavePushData only logs. Only the system-type query takes
        /// a parameter: a null systemType is sent as an empty string, and because it is used as a
        /// LIKE pattern, any % or _ in it acts as a wildcard.
        /// </summary>
        private static int DeletePushData(IDatabaseContext ctx, IDbTransaction transaction, DataTable dt, string systemType)
        {
            using (var p = CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "DeletePushData", true))
            {
                var query = dt == null ? "DELETE FROM AgentPushData WHERE [System Type] IS NULL OR [System Type] LIKE @systemType" : BuildDeletePushDataQuery(dt);
                using (var cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = query;
                    cmd.Transaction = transaction;
                    if (dt == null)
                    {
                        var parameter = cmd.CreateParameter();
                        parameter.ParameterName = "@systemType";
                        parameter.Value = systemType ?? string.Empty;
                        cmd.Parameters.Add(parameter);
                    }
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds one delete statement per table row, each on its own line, so that all of them run
        /// as one batch in a single command. Rows with neither a Guid nor an InputName are skipped.
        /// Example: a row with an empty Guid and InputName pc01 yields delete from AgentPushData
        /// where [InputName]='pc01'.
        /// </summary>
        private static string BuildDeletePushDataQuery(DataTable dt)
        {
            var sb = StringBuilderOps.Get(dt.Rows.Count * 128);
            foreach (DataRow row in dt.Rows)
            {
                var guid = Brareza.Diagnostics.Utility.GuidOps.Obj2Guid(row["Guid"]);
                var name = Brareza.Diagnostics.Utility.StringOps.ToString(row["InputName"]);
                if (guid == Guid.Empty && String.IsNullOrEmpty(name))
                {
                    continue;
                }
                sb.Append("delete from AgentPushData where ");
                // When a Guid is present it is the only condition, so an old row with the same
                // name but a different Guid survives.
                if (guid != Guid.Empty)
                {
                    sb.Append("[Guid]='");
                    sb.Append(guid);
                    sb.Append("'");
                }
                // The name is passed through Escaping.Escape with EscapeFor.Values before it goes
                // inside the quoted literal, because this batch is run without parameters.
                if (guid == Guid.Empty && !String.IsNullOrEmpty(name))
                {
                    if (guid != Guid.Empty)
                    {
                        sb.Append(" and ");
                    }
                    sb.Append("[InputName]='");
                    sb.Append(Escaping.Escape(name, EscapeFor.Values));
                    sb.Append("'");
                }
                sb.AppendLine();
            }
            return StringBuilderOps.Exit(ref sb);
        }

        /// <summary>
        /// Bulk-copies all rows into the table named by dt.TableName, under the caller's
        /// transaction, so the copy commits or rolls back with the preceding delete. No column
        /// mappings are set, so SqlBulkCopy matches columns by ordinal. The column order built in
        /// BuildPushDataTable must therefore match the database table's column order. TableLock
        /// locks the whole table for the copy.
        /// </summary>
        private static void WritePushData(IDatabaseContext ctx, DataTable dt, SqlTransaction transaction)
        {
            if (dt == null || dt.Rows.Count <= 0)
            {
                return;
            }
            using (SqlBulkCopy copy = new SqlBulkCopy((SqlConnection)ctx.Connection, SqlBulkCopyOptions.TableLock, transaction))
            {
                copy.BulkCopyTimeout = ctx.CommandTimeout;
                copy.DestinationTableName = dt.TableName;
                copy.WriteToServer(dt);
            }
        }

        /// <summary>
        /// Returns null when there is nothing to save, which SavePushData reads as no rows to
        /// write; otherwise the table holds one row per deduplicated entry from BuildPushDataMap.
        /// </summary>
        private static DataTable BuildPushDataTable(IDictionary hash, string systemType)
        {
            if (hash == null || hash.Count <= 0)
            {
                return null;
            }
            var map = BuildPushDataMap(hash, systemType);
            if (map == null || map.Count <= 0)
            {
                return null;
            }
            // The table name is the bulk-copy destination, and the order of the columns added here
            // is the order SqlBulkCopy writes them in.
            var dt = new DataTable("dbo.AgentPushData");
                dt.Columns.Add("Guid", typeof(Guid));
                dt.Columns.Add("InputName", typeof(string));
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("Domain", typeof(string));
                dt.Columns.Add("IP Address", typeof(string));
                dt.Columns.Add("EnteredDomainName", typeof(string));
                dt.Columns.Add("DiscoveryError", typeof(string));
                dt.Columns.Add("ShowInPushGrid", typeof(bool));
                dt.Columns.Add("CreatedDate", typeof(DateTime));
                dt.Columns.Add("ModifiedDate", typeof(DateTime));
                dt.Columns.Add("System Type", typeof(string));
                dt.Columns.Add("State", typeof(byte));
                dt.Columns.Add("Key", typeof(Guid));
            try
            {
                // BeginLoadData suspends notifications, index maintenance and constraints while
                // rows are added. EndLoadData in the finally block restores them even if a row
                // fails.
                dt.BeginLoadData();
                foreach (var kvp in map)
                {
                    // InputName receives the map key, not data.EnteredName, so for Win32 entries
                    // with a machine Guid it holds the Guid's default string form.
                    string enteredName = kvp.Key;
                    var data = kvp.Value;
                    var dr = dt.NewRow();
                    dr[0] = data.MachineGuid;
                    dr[1] = enteredName;
                    dr[2] = data.MachineName;
                    dr[3] = data.DomainName;
                    dr[4] = data.IPAddress;
                    dr[5] = data.EnteredDomainName;
                    dr[6] = data.DiscoveryError;
                    dr[7] = data.ShowInPushGrid;
                    dr[8] = data.CreatedDate;
                    dr[9] = data.ModifiedDate;
                    dr[10] = data.SystemType;
                    // Saved rows always start with State 0. Key comes from
                    // AgentPushDataWindowsView.GetKey, the same key that AgentPushDataMap and the
                    // key-based DAL queries match on.
                    dr[11] = 0;
                    dr[12] = AgentPushDataWindowsView.GetKey(data);
                    dt.Rows.Add(dr);
                }
            }
            finally
            {
                dt.EndLoadData();
            }
            return dt;
        }

        /// <summary>
        /// Deduplicates the entered machines. The key is the machine Guid's string when systemType
        /// is exactly "Win32" and the Guid is non-empty, and the entered name otherwise. The first
        /// entry per key wins, except that an entry without a Guid is replaced by a later one with
        /// a Guid. Example: for a non-Win32 type, pc01 without a Guid followed by pc01 with Guid G
        /// keeps the second, and a third pc01 is skipped. Keys compare case-sensitively. Each value
        /// in hash must be an EnteredMachineData, or the foreach cast throws; a null EnteredName
        /// key makes the dictionary throw ArgumentNullException.
        /// </summary>
        private static Dictionary<string, EnteredMachineData> BuildPushDataMap(IDictionary hash, string systemType)
        {
            if (hash == null || hash.Count <= 0)
            {
                return null;
            }
            var map = new Dictionary<string, EnteredMachineData>(hash.Count);
            foreach (EnteredMachineData data in hash.Values)
            {
                var thisKey = data.MachineGuid != Guid.Empty && systemType == "Win32" ? data.MachineGuid.ToString() : data.EnteredName;
                if (!map.TryGetValue(thisKey, out var oldData))
                {
                    map[thisKey] = data;
                }
                else if (oldData.MachineGuid == Guid.Empty && data.MachineGuid != Guid.Empty)
                {
                    map[thisKey] = data;
                    if (EventLog.IsVerbose)
                    {
                        EventLog.ReportVerbose("Replacing computer with name '" + thisKey + "': a computer with that name already exists but has no guid, replacing it with entry with guid: " + data.MachineGuid, LogCategory);
                    }
                }
                else if (EventLog.IsVerbose)
                {
                    EventLog.ReportVerbose("Skipping computer with name '" + thisKey + "': a computer with that name has already been processed and will already be saved to the database.", LogCategory);
                }
            }
            return map;
        }

        /// <summary>
        /// Replaces one stored row with a single batch: a delete for from, a delete for to and,
        /// when to is non-null, an insert of to, run through
        /// AdminDatabaseContext.PerformTransactedDeadlockRetry. With to null the call only deletes;
        /// with from null it inserts after clearing rows that match to. Unlike SavePushData,
        /// database exceptions propagate. When both arguments are null nothing runs and the cache
        /// is left alone.
        /// </summary>
        internal static void UpdatePushData(AgentPushDataWindowsRow from, AgentPushDataWindowsRow to, bool invalidateManagerItem = true)
        {
            if (from == null && to == null)
            {
                return;
            }
            using (var p = CodeProfiler.StartProfiling(LogCategory, "UpdatePushData"))
            {
                if (p != null)
                {
                    p.Attach("from", from);
                    p.Attach("to", to);
                }
                if (Core.CoreVerboseLevel > 2 && EventLog.IsProfile)
                {
                    EventLog.ReportProfile("Updating push data: " + (from != null ? from.ToString() : "<null>") + " => " + (to != null ? to.ToString() : "<null>"), LogCategory);
                }
                try
                {
                    var sql = BuildUpdatePushDataSql(from, to);
                    if (string.IsNullOrEmpty(sql))
                    {
                        return;
                    }
                    AdminDatabaseContext.PerformTransactedDeadlockRetry(ctx =>
                    {
                        if (to != null)
                        {
                            // @iname uses the braced "B" Guid format when the row has a Guid and
                            // the entered name otherwise. All values come from to, which is always
                            // non-null when the batch holds the insert, since
                            // BuildUpdatePushDataSql adds the insert only in that case.
                            DatabaseAbilities.ExecuteNonQuery(CommandType.Text, sql, "@guid", to.MachineGuid, "@iname", (to.MachineGuid == Guid.Empty ? to.EnteredName : to.MachineGuid.ToString("B")), "@name", to.MachineName, "@domain", to.DomainName, "@ip", to.IPAddress, "@edomain", to.EnteredDomainName, "@error", to.DiscoveryError, "@show", to.ShowInPushGrid, "@cdate", to.CreatedDate, "@mdate", to.ModifiedDate, "@type", to.SystemType);
                        }
                        else
                        {
                            // Without to, the batch holds only deletes and needs no parameters.
                            DatabaseAbilities.ExecuteNonQuery(sql);
                        }
                    }, "Updating agent push data table", LogCategory);
                }
                finally
                {
                    // This finally block also runs after the early return for an empty batch and
                    // after a failure. The cached WindowsAgentPushItemGuid item is therefore
                    // invalidated whenever at least one row was given and invalidateManagerItem is
                    // true.
                    if (invalidateManagerItem)
                    {
                        Item.InvalidateCachedItem(WindowsAgentPushItemGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the deletes before the insert, so the inserted row replaces any existing row with
        /// the same Guid or name instead of sitting beside it. Returns an empty string when neither
        /// row yields a statement, which UpdatePushData treats as nothing to do. Example: a from
        /// row with no Guid and EnteredName pc01, and a to row with Guid G, give a delete by
        /// InputName or Name, then a delete by [Guid]='G', then the insert.
        /// </summary>
        private static string BuildUpdatePushDataSql(AgentPushDataWindowsRow from, AgentPushDataWindowsRow to)
        {
            var sb = StringBuilderOps.Get();
            //delete
            BuildDeleteQuery(sb, from);
            BuildDeleteQuery(sb, to);
            //insert
            if (to != null)
            {
                // State and Key are not in the column list, so this insert does not set them.
                sb.AppendLine("insert into AgentPushData (Guid,InputName,Name,Domain,[IP Address],[EnteredDomainName],[DiscoveryError],[ShowInPushGrid],[CreatedDate],[ModifiedDate],[System Type])");
                sb.AppendLine("values (@guid,@iname,@name,@domain,@ip,@edomain,@error,@show,@cdate,@mdate,@type)");
            }
            //exit
            return StringBuilderOps.Exit(ref sb);
        }

        /// <summary>
        /// Appends one delete line for a row, or nothing when e is null or has no Guid, entered
        /// name or machine name. A Guid alone decides the match; without one, the row is matched by
        /// InputName or Name, so any row sharing either name is deleted. Example: EnteredName pc01
        /// and MachineName PC01 with no Guid give delete from AgentPushData where
        /// [InputName]='pc01' or [Name]='PC01'.
        /// </summary>
        private static void BuildDeleteQuery(System.Text.StringBuilder sb, AgentPushDataWindowsRow e)
        {
            if (e == null)
            {
                return;
            }
            if (e.MachineGuid == Guid.Empty && String.IsNullOrEmpty(e.EnteredName) && String.IsNullOrEmpty(e.MachineName))
            {
                return;
            }
            sb.Append("delete from AgentPushData where ");
            // isFirstArg decides whether " or " must come before the Name condition.
            bool isFirstArg = true;
            if (e.MachineGuid != Guid.Empty)
            {
                sb.Append("[Guid]='");
                sb.Append(e.MachineGuid);
                sb.Append("'");
                isFirstArg = false;
            }
            else
            {
                if (!String.IsNullOrEmpty(e.EnteredName))
                {
                    sb.Append("[InputName]='");
                    sb.Append(Escaping.Escape(e.EnteredName, EscapeFor.Values));
                    sb.Append("'");
                    isFirstArg = false;
                }
                if (!String.IsNullOrEmpty(e.MachineName))
                {
                    if (!isFirstArg)
                    {
                        sb.Append(" or ");
                    }
                    sb.Append("[Name]='");
                    sb.Append(Escaping.Escape(e.MachineName, EscapeFor.Values));
                    sb.Append("'");
                    isFirstArg = false;
                }
            }
            sb.AppendLine();
        }

		/// <summary>
		/// Loads all stored rows for systemType ("Win32" by default) through the legacy DAL call
		/// into a PushDataHashtable. It then clears IsChanged, so a freshly loaded table reports no
		/// changes however the DAL filled it. The timing measure is created only when the core
		/// verbose level is above 1 and profile logging is on; otherwise it is null, which the
		/// using statement accepts.
		/// </summary>
		internal static PushDataHashtable<EnteredMachineData> LoadPushData(string systemType = "Win32")
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "LoadPushData"))
            {
                using (var measure = Core.CoreVerboseLevel > 1 && EventLog.IsProfile ? EventLog.MeasureOperationTime(EventLog.SEVERITY_PROFILE, "Loading push data: type='" + systemType + "'", LogCategory, 0) : null)
                {
                    var pushData = AgentPushDataWindowsDal.Instance.spAgentPushDataGetLegacy(systemType);
                    if (profiler != null)
                    {
                        profiler.AttachCount("loaded", pushData);
                    }
                    if (measure != null)
                    {
                        measure.AttachCompletionParameters("count=" + pushData.Count);
                    }
                    pushData.IsChanged = false;
                    return pushData;
                }
            }
        }

        /// <summary>
        /// Hashtable of push rows that also exposes them as ICollection&lt;T&gt;, with a read-only
        /// switch and a changed flag. Count, IsReadOnly and Clear come from the Hashtable members
        /// and serve both interfaces. Each member that writes checks _readOnly first and throws
        /// ReadOnlyException when it is set.
        /// </summary>
        public sealed class PushDataHashtable<T> : Hashtable, ICollection<T> where T : AgentPushDataWindowsRow
        {
            /// <summary>
            /// Set only by Add(object, object), Clear and Remove(object). It is cleared by
            /// SetReadOnly(t, false) and by the internal IsChanged setter.
            /// </summary>
            private bool _changed;
            /// <summary>
            /// This value only keeps track of the system.
            /// However, the datastructure as being masked as ReadOnly.
            /// This intended usage will allow an empty PushDataHashtable to be handed to the system (intrinsicly readt),
            /// then as the PushData is filled; the readonly value can serve as an indicator to disallow changes to any thread in the system. 
            /// </summary>
            private bool _readOnly;

            public PushDataHashtable()
                : base(5) { }

            public PushDataHashtable(IDictionary source)
                : base(source) { }

            public PushDataHashtable(int capacity)
                : base(capacity) { }

            public bool IsChanged
            {
                get { return _changed; }
                internal set { _changed = value; }
            }

            public override bool IsReadOnly
            {
                get { return _readOnly; }
            }

            /// <summary>
            /// Saves the table's read-only state when created, applies the requested state, and
            /// restores the saved state on Dispose, so nested scopes unwind in order. Only
            /// EnterReadOnly creates it.
            /// </summary>
            private sealed class ReadOnlyContext : IDisposable
            {
                private readonly bool _readonly;
                private readonly PushDataHashtable<T> _container;

                public ReadOnlyContext(PushDataHashtable<T> container, bool readOnly) {
                    _container = container;
                    _readonly = container.IsReadOnly;
                    container._readOnly = readOnly;
                }

                void IDisposable.Dispose()
                {
                    _container._readOnly = _readonly;
                }
            }

            /// <summary>
            /// Sets the flag directly, with no scope to restore it. Making the table writable again
            /// also clears _changed, so that point becomes the new baseline. Returns the same
            /// instance so the call can be chained.
            /// </summary>
            public static PushDataHashtable<T> SetReadOnly(PushDataHashtable<T> t, bool readOnly = true)
            {
                t._readOnly = readOnly;
                if (!readOnly) { t._changed = false; }
                return t;
            }
            /// <summary>
            /// Keys by the braced "B" form of the machine Guid when there is one, otherwise by the
            /// entered name (empty when null), upper-cased so that keys ignore case. A key already
            /// present keeps its first value, and the new one is dropped without error. Storing
            /// goes through the indexer, so _changed is not set. Example: entered name pc01 with no
            /// Guid is stored under PC01.
            /// </summary>
            public void Add(T value)
            {
                if (_readOnly) { throw new ReadOnlyException("Hashtable is readonly."); }
                string s = value.MachineGuid != Guid.Empty ? value.MachineGuid.ToString("B") : (value.EnteredName ?? "");
                s = s.ToUpper();
                if (!ContainsKey(s))
                {
                    this[s] = value;
                }
            }

            /// <summary>
            /// Hashtable.Add throws ArgumentException on a duplicate key, so _changed is set only
            /// when the entry was actually added.
            /// </summary>
            public override void Add(object key, object value)
            {
                if (_readOnly) { throw new ReadOnlyException("Hashtable is readonly."); }
                base.Add(key, value);
                _changed = true;
            }

            /// <summary>
            /// Marks the table changed even when it was already empty.
            /// </summary>
            public override void Clear()
            {
                if (_readOnly) { throw new ReadOnlyException("Hashtable is readonly."); }
                base.Clear();
                _changed = true;
            }

            /// <summary>
            /// Scans the values linearly and compares each with Equals.
            /// </summary>
            bool ICollection<T>.Contains(T item)
            {
                return ContainsValue(item);
            }

            /// <summary>
            /// Copies in the hashtable's enumeration order without checking the space left in
            /// array, so a short array throws IndexOutOfRangeException partway through.
            /// </summary>
            void ICollection<T>.CopyTo(T[] array, int arrayIndex)
            {
                var n = 0;
                foreach (var o in Values.Cast<T>())
                {
                    array[arrayIndex + n] = o;
                    ++n;
                }
            }

            /// <summary>
            /// Removes the first entry whose value equals item and returns at once, because
            /// continuing to enumerate a Hashtable after changing it would throw. It calls
            /// base.Remove directly, so _changed is not set.
            /// </summary>
            bool ICollection<T>.Remove(T item)
            {
                if (_readOnly) { throw new ReadOnlyException("Hashtable is readonly."); }
                foreach (DictionaryEntry o in this)
                {
                    if (o.Value.Equals(item))
                    {
                        base.Remove(o.Key);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Sets _changed even if key was not present.
            /// </summary>
            public override void Remove(object key)
            {
                if (_readOnly) { throw new ReadOnlyException("Hashtable is readonly."); }
                base.Remove(key);
                _changed = true;
            }

            /// <summary>
            /// Values are cast to T, so a non-T value stored through the object indexer makes
            /// enumeration throw InvalidCastException.
            /// </summary>
            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return this.Values.Cast<T>().GetEnumerator();
            }

            /// <summary>
            /// Reads are allowed in read-only mode. Writes are blocked then, and even when allowed
            /// they do not set _changed.
            /// </summary>
            public override object this[object key]
            {
                get
                {
                    return base[key];
                }
                set
                {
                    if (_readOnly) { throw new ReadOnlyException("Hashtable is readonly."); }
                    base[key] = value;
                }
            }

            /// <summary>
            /// Sets ReadOnly to readOnly if it has a different value.
            /// The dispose method resets ReadOnly to its previous value.
            /// </summary>
            public static IDisposable EnterReadOnly(Hashtable t, bool readOnly)
            {
                // Returns null when t is not a PushDataHashtable of this same T or already has the
                // requested state; a using statement accepts null, so callers can wrap the call
                // either way. Example: a writable table entered with readOnly true becomes
                // read-only, and becomes writable again when the scope is disposed.
                var o = t as PushDataHashtable<T>;
                if (o != null && o.IsReadOnly != readOnly)
                {
                    return new ReadOnlyContext(o, readOnly);
                }
                return null;
            }
        }
        #endregion methods
    }

    /// <summary>
    /// Declares the data-access calls for the AgentPushData table as abstract methods. Their
    /// attributes carry the SQL text or stored-procedure name, the delimited-list calling
    /// convention for Guid collections, and the row type used to fill map or hashtable results.
    /// </summary>
    public abstract class AgentPushDataWindowsDal : DataAccessLayer<AgentPushDataWindowsDal>
    {
        #region spAgentPushDataLoad

        [SqlCodeLocation("select * from AgentPushData where [System Type] = @systemType and (@forPushGrid = 0 or [ShowInPushGrid] = 1)")]
        public abstract List<AgentPushDataWindowsRow> spAgentPushDataLoad(bool forPushGrid, string systemType);

        [SqlCodeLocation(@"select * from AgentPushData where [System Type] = @systemType and (@forPushGrid = 0 or [ShowInPushGrid] = 1)")]
        [return: DataProcessor(Add = true, RowType = typeof(AgentPushDataWindowsRow))]
        public abstract AgentPushDataMap<AgentPushDataWindowsRow> spAgentPushDataLoadAsMap(bool forPushGrid, string systemType);

        [SqlCodeLocation(@"select a.* from dbo.fnListToGuidTableDal2(@keys) t inner join AgentPushData a on a.[Key] = t.ui or (a.[Guid]!=0x0 and a.[Guid]=t.ui)")]
        [CallingConventionByDelimitedList(Int32.MaxValue)]
        public abstract List<AgentPushDataWindowsRow> spAgentPushDataLoad(ICollection<Guid> keys);

        [SqlCodeLocation(@"select a.* from dbo.fnListToGuidTableDal2(@keys) t inner join AgentPushData a on a.[Key] = t.ui or (a.[Guid]!=0x0 and a.[Guid]=t.ui)")]
        [CallingConventionByDelimitedList(Int32.MaxValue)]
        [return: DataProcessor(Add = true, RowType = typeof(AgentPushDataWindowsRow))]
        public abstract AgentPushDataMap<AgentPushDataWindowsRow> spAgentPushDataLoadAsMap(ICollection<Guid> keys);

        /// <summary>
        /// Matches on Key or on a Guid other than 0x0, as the list form does.
        /// </summary>
        [SqlCodeLocation(@"select * from AgentPushData where [Key] = @key or ([Guid]!=0x0 and [Guid]=@key)")]
        public abstract AgentPushDataWindowsRow spAgentPushDataLoad(Guid key);
        #endregion spAgentPushDataLoad

        #region spAgentPushDataDelete

        [ReturnValue(ReturnValueType.AffectedRowCount)]
        public abstract int spAgentPushDataDelete(DataTable view);

        /// <summary>
        /// Deletes using the same Key-or-Guid match as the key-based loads and reports the affected
        /// row count.
        /// </summary>
        [SqlCodeLocation(@"delete a from dbo.fnListToGuidTableDal2(@keys) t inner join AgentPushData a on a.[Key] = t.ui or (a.[Guid]!=0x0 and a.[Guid]=t.ui)")]
        [CallingConventionByDelimitedList(Int32.MaxValue)]
        [ReturnValue(ReturnValueType.AffectedRowCount)]
        [RetryOnDeadlock]
        public abstract int spAgentPushDataDeleteByKeys(ICollection<Guid> keys);

        /// <summary>
        /// A showMode below 0 deletes every row of the system type; 0 or 1 deletes only rows whose
        /// ShowInPushGrid equals it.
        /// </summary>
        [SqlCodeLocation(@"delete from AgentPushData where [System Type]=@systemType and (@showMode < 0 or [ShowInPushGrid]=@showMode)")]
        [ReturnValue(ReturnValueType.AffectedRowCount)]
        public abstract int spAgentPushDataDelete(int showMode, string systemType);
        #endregion spAgentPushDataDelete

        #region spAgentPushDataAdd

        [ReturnValue(ReturnValueType.AffectedRowCount)]
        public abstract int spAgentPushDataAdd(DataTable view);

        #endregion spAgentPushDataAdd

        public abstract List<AgentPushDataStatusRow> spAgentPushDataStatusLoad(int showMode, string systemType, string trustees);

        [ProcedureName("spAgentPushDataStatusLoad")]
        public abstract DataTable spAgentPushStatusLoadAsTable(int showMode, string systemType, string trustees);

        public abstract DataTable spGetPushAgentStatus4(int showMode, string systemType, string trustees);

        /// <summary>
        /// Changes only State, finding the row by Key; the Guid column is not used here.
        /// </summary>
        [SqlCodeLocation(@"update AgentPushData set [State]=@state where [Key]=@key")]
        public abstract int spAgentPushDataSetState(Guid key, byte state);

        [ProcedureName("spAgentPushDataStatusLoad")]
        [return: DataProcessor(Add = true, RowType = typeof(AgentPushDataStatusRow))]
        public abstract AgentPushStatusMap<AgentPushDataStatusRow> spAgentPushDataStatusLoadAsMap(bool forPushGrid, string systemType, string trustees);

        [CallingConventionByDelimitedList(Int32.MaxValue)]
        public abstract List<AgentPushDataWindowsRow> spAgentPushDataGetForComputers(ICollection<Guid> guids, string trustees);

        [ProcedureName("spAgentPushDataGetForComputers")]
        [CallingConventionByDelimitedList(Int32.MaxValue)]
        [return: DataProcessor(Add = true, RowType = typeof(AgentPushDataWindowsRow))]
        public abstract AgentPushDataMap<AgentPushDataWindowsRow> spAgentPushDataGetForComputersAsMap(ICollection<Guid> guids, string trustees);

        [ProcedureName("spAgentPushDataGetForComputers")]
        public abstract AgentPushDataWindowsRow spAgentPushDataGetForComputer(string guids, string trustees);

        [ProcedureName("spAgentPushDataGetForComputers")]
        [CallingConventionByDelimitedList(Int32.MaxValue)]
        public abstract DataTable spAgentPushDataGetForComputersAsTable(ICollection<Guid> guids, string trustees);

        public abstract List<AgentPushDataWindowsRow> spAgentPushDataSearch(DataTable view);

        public abstract List<AgentPushDataWindowsRow> spAgentPushDataSearchDuplicates(DataTable view);

        public abstract List<AgentPushDataStatusRow> spGetPushAgentStatus3(DataTable view, string trustees);

        [return: DataProcessor(Add = true, RowType = typeof(AgentPushDataStatusRow))]
        public abstract AgentPushStatusMap<AgentPushDataStatusRow> spGetPushAgentStatus3AsMap(DataTable view, string trustees);

        /// <summary>
        /// Used by LoadPushData: rows are read as EnteredMachineData into a PushDataHashtable, and
        /// LoadPushData then clears its IsChanged flag.
        /// </summary>
        [ProcedureName("spAgentPushDataGet")]
        [return: DataProcessor(Add = true, RowType = typeof(EnteredMachineData))]
        public abstract AgentPushData.PushDataHashtable<EnteredMachineData> spAgentPushDataGetLegacy(string systemType);

        #region Deduplication
        [ProcedureName("spAgentPushDataAddWithDeduplication")]
        public abstract int spAgentPushDataAddWithDeduplication(DataTable view);

        [ProcedureName("spAgentPushDataDeleteDuplicates1")]
        public abstract int spAgentPushDataDeleteDuplicates1(string inputName, Guid key, Guid machineGuid);
	#endregion
    }
}
