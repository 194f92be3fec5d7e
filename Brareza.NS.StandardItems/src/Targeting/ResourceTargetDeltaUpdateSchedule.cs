/*
 * Brings resource targets up to date by delta update when the item's schedule fires. The
 * identifier picks the path: if it parses as a guid equal to one fixed value, every resource
 * target guid is fetched and each update runs with the dailyUpdate flag set. Otherwise only the
 * targets returned by the get-and-purge-invalid call are processed. Each target's add and remove
 * counts, duration and full-update flag go to an event row and a verbose log line, and a summary
 * follows the loop.
 */
using System;
using System.Collections.Generic;

using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Targeting.DataAccessLayer;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.StandardItems.Targeting
{
    [Serializable]
    [System.Runtime.InteropServices.Guid("0A03D450-E8CE-4739-A1D5-931527CF3330")]
    public class ResourceTargetDeltaUpdateSchedule : ManagementItem, IItemScheduling
    {
        public ResourceTargetDeltaUpdateSchedule() : base()
        {
        }

        #region IItemScheduling Members
        public override void OnSchedule(string identifier)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("ResourceTargetDeltaUpdateSchedule", "OnSchedule"))
            {
                CodeProfiler.AttachFunctionParameter(profiler, "identifier", identifier);

                // Locking on the type object keeps runs from any instance in this process from
                // overlapping, so two schedules never update targets at the same time.
                lock (typeof(ResourceTargetDeltaUpdateSchedule))
                {

                    using (DatabaseContext dbc = DatabaseContext.GetContext())
                    {
                        bool dailyUpdate = false;
                        // A null or empty identifier skips parsing and leaves dailyUpdate false.
                        if (!string.IsNullOrEmpty(identifier))
                        {
                            Guid g;
                            // An identifier that is not a valid guid throws in the Guid
                            // constructor; the empty catch swallows it, leaving dailyUpdate false
                            // and sending the run down the second path.
                            try
                            {
                                g = new Guid(identifier);

                                if (g == new Guid("{bce0a681-47d2-4702-accb-6c248940639a}"))
                                {
                                    dailyUpdate = true;
                                }
                            }
                            catch { }
                        }

                        List<Guid> resourceTargets = null;
                        if (dailyUpdate)
                        {
                            resourceTargets = DataAccessLayer<TargetingDataAccessLayer>.Instance.spGetResourceTargetGuids(true);
                        }
                        else
                        {
                            resourceTargets = DataAccessLayer<TargetingDataAccessLayer>.Instance.spGetAndPurgeInvalidResourceTargets(true);
                        }

                        if (resourceTargets != null && resourceTargets.Count > 0)
                        {
                            foreach (Guid g in resourceTargets)
                            {
                                int numAdded = 0;
                                int numRemoved = 0;
                                bool? fullUpdateUsed = null;
                                DateTime start = DateTime.Now;
                                int tickCountBeforeUpdate = Environment.TickCount;
                                // The counts and the nullable full-update flag come back through
                                // out parameters, so their defaults above only remain if the call
                                // does not assign them.
                                DataAccessLayer<TargetingDataAccessLayer>.Instance.spResourceTargetDeltaUpdate(g, dailyUpdate, out numAdded, out numRemoved, out fullUpdateUsed);
                                int tickCountAfterUpdate = Environment.TickCount;
                                DataClassRow row = new DataClassRow();
                                // The start time is formatted with the invariant culture, so the
                                // stored text is year-month-day hours:minutes:seconds whatever the
                                // server locale.
                                row.AddColumn(new DataClassColumn("StartTime", start.ToString("yyyy-MM-dd HH\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture)));
                                row.AddColumn(new DataClassColumn("ResourceTargetGuid", g.ToString("B")));
                                // The duration in milliseconds is the absolute difference of the
                                // two tick counts, for example before 1000 and after 1350 gives
                                // "350".
                                row.AddColumn(new DataClassColumn("UpdateDuration", (tickCountAfterUpdate > tickCountBeforeUpdate) ? (tickCountAfterUpdate - tickCountBeforeUpdate).ToString() : (tickCountBeforeUpdate - tickCountAfterUpdate).ToString()));
                                row.AddColumn(new DataClassColumn("ResourcesAdded", numAdded.ToString()));
                                row.AddColumn(new DataClassColumn("ResourcesRemoved", numRemoved.ToString()));
                                if (fullUpdateUsed != null && fullUpdateUsed.HasValue)
                                {
                                    row.AddColumn(new DataClassColumn("FullUpdateUsed", fullUpdateUsed.Value ? "1" : "0"));
                                }
                                else
                                {
                                    // When no flag came back, the column is still added, with a
                                    // null value.
                                    row.AddColumn(new DataClassColumn("FullUpdateUsed", (string)null));
                                }
                                EventLog.ReportEvent(new Guid("DBF20337-6B6C-4289-80C6-5C78E6D7FBBF"), row);
                                EventLog.ReportVerbose(string.Format("Resource Target Delta Update - Guid: {0} Added: {1} Removed: {2}", g.ToString("B"), numAdded.ToString(), numRemoved.ToString()));
                            }
                        }

                        // The excess container-change purge runs only on the dailyUpdate path,
                        // after every target in the list has been updated.
                        if (dailyUpdate == true)
                        {
                            DataAccessLayer<TargetingDataAccessLayer>.Instance.spPurgeExcessResourceTargetContainerChanges();
                        }

                        EventLog.ReportInfo(string.Format("Resource Target Delta Update: {0} target(s) have changed.", resourceTargets.Count.ToString()));
                    }
                }
            }
        }
        #endregion
    }
}
