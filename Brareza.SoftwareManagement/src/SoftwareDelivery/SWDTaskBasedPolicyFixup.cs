/*
 * A one-off delayed activity that loads SWD task-based policies from the database and saves each
 * one again, so it is rewritten through its own Save. Schedule queues a new instance with retry
 * and disable flags. FixAll then runs three passes in order under one admin database context. The
 * first rebuilds supercedence lists for policies whose stored state holds superceded or
 * superceding components, the second resaves enabled policies that use a DownloadSoftware task,
 * and the third resaves policies with a client-task reference. Each pass catches its own
 * exceptions, so a failure in one still lets the later passes run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.DelayedActivities;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.AgentManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.SoftwareManagement.Tasks;
using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
    /// <summary>
    /// The instance itself is handed to the delayed-activity queue in ScheduleMe.
    /// </summary>
    [Serializable]
    public class SwdTaskBasedPolicyFixup : IDelayedActivity
    {
        private static readonly Guid SwdTaskBasePolicyFixupActivity = new Guid("B7343C2A-6617-466F-963B-5B7E37FD9BD1");
        private const string LogCategory = "SWDTaskBasePolicyFixup";

        /// <summary>
        /// Any exception escaping FixAll, for instance from opening the database context, is logged
        /// as a warning and not rethrown. The whole run is timed under LogCategory.
        /// </summary>
        public void ExecuteDelayedActivity(object state)
        {
            using (EventLog.MeasureOperation(EventLog.SEVERITY_INFORMATION, "Fixing SWD Task Based Policies", LogCategory, "ExecuteDelayedActivity"))
            {
                try
                {
                    FixAll();
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to fix some Managed Delivery Policies on upgrade ", ex);
                }
            }
        }

        public static void Schedule(DateTime startTime)
        {
            ScheduleMe(new SwdTaskBasedPolicyFixup(), startTime);
        }

        private static void ScheduleMe(IDelayedActivity obj, DateTime startTime)
        {
            EDelayedCoreActivity taskProperties = EDelayedCoreActivity.ExecutionRetry | EDelayedCoreActivity.ExecutionDisableAccess | EDelayedCoreActivity.ExecutionDisableTask | EDelayedCoreActivity.ForceFirstExecution;
            // A start time at or before the current UTC time adds ExecuteOnNewRun. A future time
            // queues with only the base flags.
            if (startTime <= DateTime.UtcNow)
            {
                taskProperties |= EDelayedCoreActivity.ExecuteOnNewRun;
            }
            DelayedCoreActivities.QueueExecuteInstance(SwdTaskBasePolicyFixupActivity, obj, taskProperties, startTime);
        }

        private static void FixAll()
        {
            // The passes run in sequence inside this context. A policy that matches several
            // queries is loaded and saved once per matching pass.
            using (AdminDatabaseContext.GetTopContext())
            {
                FixSupercedenceNodesForSwdTaskBasedPolicies();
                FixDownloadSoftwareTask();
                FixMdpReferences();
            }
        }


        private static void FixMdpReferences()
        {
            try
            {
                EventLog.ReportInfo("Start updating MDP item references");
                // Selects distinct items whose class has the given base class and that are the
                // parent in a 'manageddelivery uses client task' reference. Unlike the
                // DownloadSoftware pass, this query includes disabled policies.
                const string query = @"
				select distinct ic.Guid
				from ItemClass  ic
				join ClassBaseClass cbc  on cbc.ClassGuid = ic.ClassGuid
 			      join ItemReference ir on ic.Guid = ir.ParentItemGuid and ir.Hint = 'manageddelivery uses client task'
			      where cbc.BaseClassGuid = 'e7ec983c-1d55-4e9c-91fb-4f6f69c2330e'";

                using (AdminDatabaseContext.GetTopContext())
                {
                    var guids = DatabaseAbilities.ExecuteGuidCollection(query, 100);
                    foreach (Guid guid in guids)
                    {
                        try
                        {
                            // The as cast yields null for an item of another type, and that item
                            // is skipped. A failure on one Guid is logged and the loop goes on.
                            var policy = Item.GetItem(guid, ItemLoadFlags.Writeable) as SWDTaskBasedPolicy;
                            if (null == policy)
                            {
                                continue;
                            }
                            EventLog.ReportInfo("Processing  policy  " + policy);
                            // No property is changed before Save; the update comes entirely from
                            // the policy's own save logic.
                            policy.Save();
                        }
                        catch (Exception ex)
                        {
                            EventLog.ReportException("Unexpected Exception occurred while restoring policy " + guid + ": ", ex);
                        }
                    }
                }
                
                EventLog.ReportInfo("Finished updating MDP item references");
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Unexpected Exception occurred: ", ex);
            }
        }


        private static void FixDownloadSoftwareTask()
        {
            EventLog.ReportInfo("Fix Download Software Task - start");
            try
            {
                const string query = @"select distinct ir.ParentItemGuid  
					from ItemReference  ir
					join ItemClass pc
					on ir.ParentItemGuid = pc.Guid and ir.Hint = 'manageddelivery uses client task'
					join ClassBaseClass cbc
					-- SWDTaskBasedPolicy class 
					on cbc.BaseClassGuid = 'e7ec983c-1d55-4e9c-91fb-4f6f69c2330e' and pc.ClassGuid = cbc.ClassGuid
					-- update only enabled policies. The others will be resaved upon enablement anyway
					join ItemActive ia
					on ia.Guid = ir.ParentItemGuid and ia.Enabled = 1
					join ItemClass dlTask
					on dlTask.Guid = ir.ChildItemGuid and dlTask.ClassGuid = '95c1ea8b-ed67-4c81-bf01-8614f7537a24'	-- DownloadSoftware task type";

                // Unlike the MDP pass, there is no per-policy catch. One exception ends this pass
                // for the remaining Guids, though the finish message is still logged.
                var guids = DatabaseAbilities.ExecuteGuidSet(query, 100);
                foreach (var policyGuid in guids)
                {
                    SWDTaskBasedPolicy policy;
                    if (Item.TryGetItem(policyGuid, ItemLoadFlags.Writeable, out policy))
                    {
                        if (EventLog.IsProfile)
                        {
                            EventLog.ReportProfile("Fixing policy " + policy);
                        }
                        policy.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Unexpected Exception occurred during fix of DownloadSoftware tasks of SwdTaskBasedPolicies", ex);
            }
            EventLog.ReportInfo("Fix Download Software Task - finish");
        }

        internal static void FixSupercedenceNodesForPolicy(SWDTaskBasedPolicy pol)
        {
            // Only entries that are SoftwareDeliveryItem instances are walked, and each starts at
            // level 0.
            foreach (var di in pol.DeliveryItems.OfType<SoftwareDeliveryItem>())
            {
                FixSupercedenceNodesForPolicyRecursive(pol, di, 0);
            }
        }

        internal static void FixSupercedenceNodesForPolicyRecursive(SWDTaskBasedPolicy pol, SoftwareDeliveryItem softwareDeliveryItem, int level)
        {
            // allow dependency depth no more than 10
            if (level == 10)
                return;

            // Each list is rebuilt only when it already has entries. An item whose superceded and
            // superceding lists are both empty is only walked through.
            if (softwareDeliveryItem.SupercededComponents.Count > 0)
            {
                if (EventLog.IsProfile)
                {
                    EventLog.ReportProfile("Fixing superceded components for Delivery Item  " + softwareDeliveryItem);
                }
                softwareDeliveryItem.CreateSupercededComponentList();
            }

            if (softwareDeliveryItem.SupercedingComponents.Count > 0)
            {
                if (EventLog.IsProfile)
                {
                    EventLog.ReportProfile("Fixing superceding components for Delivery Item  " + softwareDeliveryItem);
                }
                softwareDeliveryItem.CreateSupercedingComponentList();
            }

            // Children in both Dependencies and ServicePacksAndUpdates are visited one level
            // deeper. Entries that are not SoftwareDeliveryItem are passed over.
            foreach (DeliveryItem deliveryItem in softwareDeliveryItem.Dependencies)
            {
                if (deliveryItem is SoftwareDeliveryItem)
                {
                    FixSupercedenceNodesForPolicyRecursive(pol, deliveryItem as SoftwareDeliveryItem, level + 1);
                }
            }

            foreach (DeliveryItem spu in softwareDeliveryItem.ServicePacksAndUpdates)
            {
                if (spu is SoftwareDeliveryItem)
                {
                    FixSupercedenceNodesForPolicyRecursive(pol, spu as SoftwareDeliveryItem, level + 1);
                }
            }
        }


        internal static void FixSupercedenceNodesForSwdTaskBasedPolicies()
        {
            EventLog.ReportInfo("Fix Supercedence Nodes For SwdTaskBasedPolicies - start");
            try
            {
                // Matches policies whose stored State, cast to XML, holds a SupercededComponents
                // or SupercedingComponents element at any depth.
                const string query = @"select p.Guid
				from Item p
				join ItemClass ic
				on p.Guid = ic.Guid
				join ClassBaseClass cbc
				--Brareza.SoftwareManagement.SoftwareDelivery.SWDTaskBasedPolicy
				on ic.ClassGuid = cbc.ClassGuid and cbc.BaseClassGuid = 'e7ec983c-1d55-4e9c-91fb-4f6f69c2330e' 
				where Cast(p.State as Xml).exist('//SupercededComponents') = 1
				or 
				Cast(p.State as Xml).exist('//SupercedingComponents') = 1";

                List<Guid> list = DatabaseAbilities.ExecuteGuidList(CommandType.Text, query, 10);

                foreach (Guid guid in list)
                {
                    SWDTaskBasedPolicy policy;
                    // A policy that cannot be loaded writable is skipped, with a message only when
                    // profiling is on.
                    if (Item.TryGetItem(guid, ItemLoadFlags.Writeable, out policy))
                    {
                        if (EventLog.IsProfile)
                        {
                            EventLog.ReportProfile("Fixing policy " + policy);
                        }

                        // The lists are rebuilt in memory first and then stored by Save. An
                        // exception here ends the pass for all remaining policies.
                        FixSupercedenceNodesForPolicy(policy);
                        policy.Save();
                    }
                    else
                    {
                        if (EventLog.IsProfile)
                        {
                            EventLog.ReportProfile("Could not load policy " + guid + " Skipping...");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Unexpected Exception occurred during fix of supercedence nodes For SwdTaskBasedPolicies", ex);
            }
            EventLog.ReportInfo("Fix Supercedence Nodes For SwdTaskBasedPolicies - finish");
        }
    }
}
