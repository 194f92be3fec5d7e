/*
 * Groups, for one policy and a list of resource targets, the target's member devices and the
 * policy's task instances for those devices. The constructor runs the whole computation at once
 * and keeps the result in TargetsTaskInstanceData. The computation reads every cached target
 * device and every raw instance row for the policy. It keeps only rows whose resource is a cached
 * device. Then, for each target, it uses that target's membership set to pick out matching devices
 * and instance entries. TargetTaskInstanceData holds one target with its two filtered collections.
 * TaskInstanceEntry copies three columns out of a DataRow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib;
using Brareza.NS.ItemManagement;
using Brareza.NS.Targeting;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.TaskBasedPolicies.Data
{
    internal class TaskBasedPolicyTaskInstanceData
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        internal TaskBasedPolicyTaskInstanceData(Guid policyGuid, IResourceTargetList targets)
        {
            TargetsTaskInstanceData = GetTargetsTaskInstanceData(policyGuid, targets);
        }

        internal IEnumerable<TargetTaskInstanceData> TargetsTaskInstanceData { get; private set; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        private static IEnumerable<TargetTaskInstanceData> GetTargetsTaskInstanceData(Guid policyGuid, IResourceTargetList targets)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("TaskBasedPolicyTaskInstanceData", "GetTargetsTaskInstanceData"))
            {
                // Keyed by resource guid. Rows for resources missing from this dictionary are
                // dropped below, so instance entries only ever refer to known devices.
                IDictionary<Guid, TaskTargetDeviceEntry> cachedTargetData = TaskTargetDeviceCache.GetTargetDevices();

                // Fetched once, outside the target loop, so the instance query runs a single time
                // however many targets are passed.
                DataTable instanceData = TaskStatusData.GetRawTaskInstanceDataLite(new BrarezaGuid(policyGuid), NSItemGuid.EmptyItem, false);

                Set<TaskInstanceEntry> taskInstanceEntries = new Set<TaskInstanceEntry>(128);

                foreach (DataRow instanceRow in instanceData.Rows)
                {
                    // The unboxing cast throws if the ResourceGuid column holds DBNull or a
                    // non-Guid value.
                    if (cachedTargetData.ContainsKey((Guid)instanceRow["ResourceGuid"]))
                    {
                        taskInstanceEntries.Add(new TaskInstanceEntry(instanceRow));
                    }
                }

                Set<TargetTaskInstanceData> returnValue = new Set<TargetTaskInstanceData>();

                // For each target, every cached device and every kept instance entry is scanned.
                // With 3 targets, 1,000 devices and 500 entries that is 3 × 1,500 membership
                // tests. A device that belongs to two targets appears in both results.
                foreach (IResourceTarget target in targets)
                {
                    Set<Guid> targetGuids = TargetMembershipCache.GetMembers(target.Guid);
                    
                    Set<TaskTargetDeviceEntry> targetResources = new Set<TaskTargetDeviceEntry>(16);

                    foreach (KeyValuePair<Guid, TaskTargetDeviceEntry> kvp in cachedTargetData)
                    {
                        if (targetGuids.Contains(kvp.Key))
                        {
                            targetResources.Add(kvp.Value);
                        }
                    }

                    Set<TaskInstanceEntry> targetTaskInstanceEntries = new Set<TaskInstanceEntry>(16);

                    foreach (TaskInstanceEntry entry in taskInstanceEntries)
                    {
                        if (targetGuids.Contains(entry.ResourceGuid))
                        {
                            targetTaskInstanceEntries.Add(entry);
                        }
                    }

                    // A target with no members still gets an entry, with empty device and instance
                    // collections.
                    returnValue.Add(new TargetTaskInstanceData(target, targetResources, targetTaskInstanceEntries));
                }

                return returnValue;
            }
        }
    }

    internal class TargetTaskInstanceData
    {
        internal TargetTaskInstanceData(IResourceTarget target, ICollection<TaskTargetDeviceEntry> targetResources, ICollection<TaskInstanceEntry> instanceEntries)
        {
            Target = target;
            TargetResources = targetResources;
            TaskInstanceEntries = instanceEntries;
        }

        internal IResourceTarget Target { get; private set; }
        internal ICollection<TaskTargetDeviceEntry> TargetResources { get; private set; }
        internal ICollection<TaskInstanceEntry> TaskInstanceEntries { get; private set; }

        /// <summary>
        /// True when there are no resources at all (null or empty). Otherwise only the first
        /// resource the collection yields decides. For example, [user, computer] gives false and
        /// [computer, user] gives true.
        /// </summary>
        internal bool IsComputerTarget
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get
            {
                ICollection<TaskTargetDeviceEntry> targetResources = TargetResources;

                return (null == targetResources || targetResources.Count <= 0 || targetResources.First().IsComputerResource);
            }
        }
    }

    internal class TaskInstanceEntry
    {
        /// <summary>
        /// Each unboxing cast throws if its column is DBNull or of a different type. The status
        /// cast requires the boxed value's type to match the enum's underlying type.
        /// </summary>
        internal TaskInstanceEntry(DataRow data)
        {
            ResourceGuid = (Guid)data["ResourceGuid"];
            TaskInstanceGuid = (Guid)data["TaskInstanceGuid"];
            Status = (TaskInstanceStatus)data["InstanceStatus"];
        }

        internal Guid ResourceGuid { get; private set; }
        internal Guid TaskInstanceGuid { get; private set; }
        internal TaskInstanceStatus Status { get; private set; }
    }
}
