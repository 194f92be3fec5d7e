using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.Scheduling.AdvancedScheduling
{
    /// <summary>
    /// This class provides methods that should be used by IScheduleGroup implementations.
    /// </summary>
    public static class ScheduleGroupHelper
    {
        private const string LogCategory = "ScheduleGroupHelper";

        /// <summary>
        /// Applies one group's answer to the shared result. The result stays null until the first
        /// real change, and only then is the input copied, so callers can detect "no change" by a
        /// null result. Example: items {A,B,C}, group {A,B}, regroup {B,D} gives {B,C,D}.
        /// </summary>
        private static void Regroup(ICollection<Guid> items, ref Set<Guid> result, ICollection<Guid> group, ICollection<Guid> regroup)
        {
            //
            // regroup is empty, therefore it is safe to remove this entire group of items from
            //
            if (regroup == null || regroup.Count <= 0)
            {
                //
                // this is it, it can be the first change on the input list
                //
                if (result == null)
                {
                    //
                    // this is the first change to the input list
                    // clone it
                    //
                    result = new Set<Guid>(items);
                }

                // An empty or null answer from the group drops every item of that group from the
                // result.
                result.RemoveRange(group);
                return;
            }

            //
            // check if the regroup contains anything from this group
            //
            foreach (Guid guid in group)
            {
                //
                // for each item that should not be in the group anymore
                // remove it from the result - although only create new object
                // if there is something to remove from the original list
                // once the list is cloned, no more cloning is needed - use result once it is not null
                //
                if (!regroup.Contains(guid))
                {
                    //
                    // this is it, it can be the first change on the input list
                    //
                    if (result == null)
                    {
                        //
                        // this is the first change to the input list
                        // clone it
                        //
                        result = new Set<Guid>(items);
                    }

                    // Items the group no longer wants are removed from the result.
                    result.Remove(guid);
                }
            }

            //
            // check if regroup contains items that are not in the group
            //
            foreach (Guid guid in regroup)
            {
                //
                // for each item that should now be part of the group add it here
                // although only create new object if there was something to be changed
                // in comparison to the original group
                // once the list is cloned, no more cloning is needed - use result once it is not null
                //
                if (!group.Contains(guid))
                {
                    //
                    // this is it, it can be the first change on the input list
                    //
                    if (result == null)
                    {
                        //
                        // this is the first change to the input list
                        // clone it
                        //
                        result = new Set<Guid>(items);
                    }

                    // Items the group adds need not have been in the original input.
                    result.Add(guid);
                }
            }
        }

        /// <summary>
        /// This method should usually be called at the start of all methods accepting item guids as parameters and returning IScheduleGroup.
        /// </summary>
        /// <param name="identifier">This identifier is used to distinguish consecutive calls of this operation IScheduleGroup.OnSchedule.</param>
        /// <param name="items">
        /// Collection of Item guids being processed by original operation.
        /// This collection can be null or empty prior to the call.
        /// </param>
        /// <param name="mappingType">Set this parameter to Guid.Empty unless these items are located under some relationship container (subitems).</param>
        /// <returns>Collection of scheduled guids or the same collection received as input parameter.</returns>
        public static ICollection<Guid> OnSchedule(string identifier, ICollection<Guid> items, Guid mappingType)
        {
            // Null or empty input is returned as it was, without a database call.
            if (items == null || items.Count <= 0)
            {
                return items;
            }

            using (CodeProfiler p = CodeProfiler.StartProfiling(LogCategory, "OnSchedule"))
            {
                // The admin database context is held for the whole pass, so the group lookup and
                // the item loads all run inside it.
                using (AdminDatabaseContext.GetTopContext())
                {
                    // Stays null while no group has changed anything, so the caller gets back the
                    // very same collection it passed in.
                    Set<Guid> result = null;
                    // Maps each schedule group guid to the subset of the input items that the
                    // group handles, for this mapping type.
                    NullableDictionary<Guid, Set<Guid>> groups = ScheduleGroupDal.Instance.spGetScheduleGroups(items, mappingType);

                    if (p != null)
                    {
                        CodeProfiler.Attach(p, "identifier", identifier);
                        CodeProfiler.AttachCountOf(p, "groups", groups);
                    }

                    // Groups are applied one after another, and each later group works on the
                    // result left by the earlier ones.
                    if (groups != null && groups.Count > 0)
                    {
                        //
                        // interate all schedule groups and give them a chance to modify the list
                        // if changed, stay with the modified list - it should be considered as valid from now on
                        // also perform the changes by iterating all schedule groups
                        // do not fail execution if one of the groups failed
                        //
                        foreach (KeyValuePair<Guid, Set<Guid>> group in groups)
                        {
                            // The category is the literal text "LogCategory", not the constant.
                            using (CodeProfiler pg = CodeProfiler.StartProfiling("LogCategory", "OnGroup"))
                            {
                                if (pg != null)
                                {
                                    CodeProfiler.AttachItemGuid(pg, group.Key);
                                    CodeProfiler.AttachCountOf(pg, "items", group.Value);
                                }

                                try
                                {
                                    //
                                    // load the schedule group
                                    //
                                    IScheduleGroup scheduleGroup;
                                    // A group item that cannot be loaded is skipped with a
                                    // warning, and its items stay as they are in the result.
                                    if (!Item.TryGetItem(group.Key, ItemLoadFlags.WriteableIgnoreAll, out scheduleGroup))
                                    {
                                        EventLog.ReportWarning("Unable to load schedule group item: " + group.Key, LogCategory);
                                        continue;
                                    }

                                    // The caller's identifier is passed on to the group.
                                    ICollection<Guid> regroup = scheduleGroup.OnSchedule(identifier, group.Value);

                                    if (pg != null)
                                    {
                                        CodeProfiler.AttachCountOf(pg, "result", regroup);
                                    }

                                    using (EventLog.IMeasureOperationTime op = EventLog.MeasureOperationTime(EventLog.SEVERITY_PROFILE, "Executing schedule group: " + scheduleGroup, LogCategory))
                                    {
                                        // Regroup may set result for the first time here, so any
                                        // later failure handling sees the copied list.
                                        Regroup(items, ref result, group.Value, regroup);

                                        if (op != null)
                                        {
                                            op.AttachCompletionParameters("input=" + group.Value.Count.ToString("N00"), "result=" + (regroup != null ? regroup.Count : 0).ToString("N00"));
                                        }
                                    }
                                }
                                catch (System.Threading.ThreadAbortException)
                                {
                                    // Thread aborts are rethrown so that a shutdown is not
                                    // swallowed by the general handler below.
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    // A failing group must not stop the pass. Its items are put
                                    // back so that they are scheduled as if the group did not
                                    // exist.
                                    EventLog.ReportException("Failed to process schedule group: " + group.Key + ", all " + group.Value.Count.ToString("N00") + " items in it will be fully processed.", ex);

                                    // When result is still null, the input already holds all of
                                    // the group's items, so nothing needs restoring. Items an
                                    // earlier group removed come back here.
                                    if (result != null)
                                    {
                                        result.AddRange(group.Value);
                                    }
                                }
                            }
                        }

                        if (p != null)
                        {
                            CodeProfiler.AttachCountOf(p, "result", result ?? items);
                        }

                        // The original instance is returned when no group changed anything.
                        return result ?? items;
                    }
                    else
                    {
                        return items;
                    }
                }
            }
        }

        internal static void EnsureGroup(Guid guidGroup, Guid itemClass, Guid mappingType, int order)
        {
            // Delete followed by insert behaves as an upsert keyed on the group guid, so saving
            // the same group again leaves exactly one row. Both statements run in one batch.
            DatabaseAbilities.ExecuteNonQuery(
                    CommandType.Text,
                    "delete from ScheduleGroups where [Guid]=@guid" + Environment.NewLine +
                    "insert into ScheduleGroups ([Guid],[ClassGuid],[MappingType],[Order]) values (@guid,@class,@mtype,@order)",
                "@guid", guidGroup, "@class", itemClass, "@mtype", mappingType, "@order", order);
        }

        internal static void DeleteGroup(Guid guidGroup)
        {
            // Deleting a group that has no row does nothing.
            DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "delete from ScheduleGroups where [Guid]=@guid", "@guid", guidGroup);
        }
    }
}
