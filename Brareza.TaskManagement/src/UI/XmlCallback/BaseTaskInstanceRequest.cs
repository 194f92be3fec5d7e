/*
 * Shared helpers for callback requests that receive comma-separated task guids in the request
 * body. They parse the body, count matching task instances or whole instance trees in SQL, split
 * schedules from instances by item class, and queue work on the global thread pool. A subclass
 * reads the guids once and splits them, then uses the counts and thresholds to choose between
 * running now and queueing through ScheduleDelayed. The queued state comes back through AllGuids.
 */
using Brareza.Common.Collections;
using Brareza.Common.Collections.Generic;
using Brareza.Diagnostics.Utility;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Logging;
using static Brareza.NS.Configuration.Core;

using Brareza.TaskManagement.Common.XmlHttp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Brareza.TaskManagement.UI.XmlCallback
{
    /// <summary>
    /// Common functionality for task instance requests.
    /// </summary>
    [Guid("ab6b625c-9310-4ed0-ad16-461dbd866217")]
    public abstract class BaseTaskInstanceRequest : BaseTextXmlHttpCallback
    {
        internal static int TaskAsyncTopInstanceCountThreshold
        {
            get
            {
                return Settings.GetInt("TaskAsyncTopInstanceCountThreshold", 1, Int32.MaxValue, 5);
            }
        }

        protected bool IsGetTypesRequest
        {
            // Only the presence of the GetTypes query key matters; any value, including an empty
            // one, makes this a describe-only request.
            get { return Request.QueryString["GetTypes"] != null; }
        }

        protected List<Guid> ReadGuids()
        {
            var sr = new StreamReader(Request.InputStream, System.Text.Encoding.UTF8);
            var guidstrings = sr.ReadToEnd().Split(',');
            var guids = new List<Guid>();
            foreach (var s in guidstrings)
            {
                // Each comma-separated piece must parse as a Guid, or the Guid constructor throws
                // and no list is returned.
                guids.Add(new Guid(s));
            }
            return guids;
        }

        internal Set<Guid> ReadGuidSet()
        {
            var sr = new StreamReader(Request.InputStream, System.Text.Encoding.UTF8);
            var s = sr.ReadToEnd();
            // Capacity is estimated as one guid per 32 characters, plus one; for example, three
            // hyphenated guids joined by commas make 110 characters, giving 110 / 32 + 1 = 4.
            return GuidOps.AllGuids<Set<Guid>>(new Set<Guid>(s.Length / 32 + 1), s);
        }

        protected int InstanceCount(List<Guid> guids)
        {
            return InstanceCount(guids as ICollection<Guid>);
        }
        /// <summary>
        /// Simple aggregate instances count method.
        /// </summary>
        internal static int InstanceCount(ICollection<Guid> guids)
        {
            // Null or empty input returns 0 without a database call; otherwise the guids are sent
            // as one comma-joined string, and only those matching TaskInstances rows are counted.
            if (guids == null || guids.Count <= 0) return 0;
            return DatabaseAbilities.ExecuteScalarInt(
                @"select count(*) from [dbo].[fnListToGuidTableDal2](@guids) t inner join TaskInstances ic on ic.[TaskInstanceGuid]=t.[ui]",
                "@guids", guids.Glue(',')
            );
        }

        /// <summary>
        /// Simple aggregate instances (with children) count method.
        /// Note, that instances being counted must already exist in database
        /// (for the counting procedure relies on summary table
        /// which is only updated upon instance deletion or on notification)
        /// </summary>
        internal static int InstanceTreeCount(ICollection<Guid> guids)
        {
            if (guids == null || guids.Count <= 0) return 0;
            // The result adds the requested guids themselves to the summed child totals; for
            // example, 2 instances with 40 and 10 children give 2 + 50 = 52.
            return guids.Count + DatabaseAbilities.ExecuteScalarInt(
                @"SELECT SUM(ChildInstancesTotal) from [dbo].[fnListToGuidTableDal2](@guids) t join TaskInstanceChildCountSummaries su on su.TaskInstanceGuid = t.ui",
                "@guids", guids.Glue(',')
            );
        }

        /// <summary>
        /// Loads items one at a time, so the cost grows with the list; a guid counts only if its
        /// item exists and is a TaskSchedule.
        /// </summary>
        protected int ScheduleCount(List<Guid> guids)
        {
            int scheduleCount = 0;
            foreach (var guid in guids)
            {
                try
                {
                    if (Item.ItemExists(guid))
                    {
                        IItem i = Brareza.NS.ItemManagement.Item.GetItem(guid);
                        if (i != null && i is TaskSchedule)
                            ++scheduleCount;
                    }
                }
                catch
                {
                }
            }
            return scheduleCount;
        }

        /// <summary>
        /// Filters guids with specified class guid.
        /// </summary>
        internal static Set<Guid> FilterItemsByClass(ICollection<Guid> guids, Guid classGuid)
        {
            return DataAccessLayer<ItemHelperDal>.Instance.spFilterNonResourceItemGuidsByClassGuidsAsSet(guids.Glue(','), classGuid.ToString(), true);
        }

        internal static void SplitInstancesFromSchedules(Set<Guid> guids, out Set<Guid> instances, out Set<Guid> schedules)
        {
            schedules = FilterItemsByClass(guids, typeof(TaskSchedule).GUID);
            // Anything not classed as a TaskSchedule is treated as an instance; when no schedules
            // are found, the input set itself is returned as the instances rather than a copy.
            instances = (schedules == null || schedules.Count <= 0) ? guids : Set<Guid>.Difference(guids, schedules);
        }

        internal static void ScheduleDelayed(WaitCallback callback, object state)
        {
            Brareza.NS.Threading.GlobalThreadPool.QueueGlobalUserWorkItem(callback, state, true, false);
        }

        /// <summary>
        /// Accepts queued state in any of its forms: null gives an empty set, a Set is returned as
        /// it is, any other guid collection is copied, and anything else is turned into a string
        /// and parsed with the same capacity estimate as ReadGuidSet.
        /// </summary>
        internal static Set<Guid> AllGuids(object state)
        {
            if (state == null)
                return new Set<Guid>();
            var guids = state as Set<Guid>;
            if (guids != null)
                return guids;

            var c = state as ICollection<Guid>;
            if (c != null)
                return new Set<Guid>(c);
            var str = StringOps.ToString(state);
            return GuidOps.AllGuids<Set<Guid>>(new Set<Guid>(str.Length / 32 + 1), str);
        }
    }
}
