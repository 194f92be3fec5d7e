/*
 * Handles resource merge messages by moving references from the merged-away resource to the
 * surviving one. For companies, products and native software component types it repoints stored
 * KnownAs regex entries. For native software component types only, it then rewrites quick delivery
 * tasks and managed delivery policies whose software delivery items name the old GUID. Affected
 * items are found through item references that carry each item type's component hint to either
 * GUID; each is loaded uncached, changed and saved one by one. Failures are logged rather than
 * thrown, per item inside the loops and for the whole message in OnNSMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.ResourceManagement;
using Brareza.Profiling.CodeProfiling;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.SoftwareManagement.Tasks;

namespace Brareza.SoftwareManagement.Messaging
{
    /// <summary>
    /// Messages that allow publish resources information.
    /// </summary>
    [Guid("3a6d3e75-accc-4d3b-8259-65ff3053cb86")]
    public class SoftwareResourceMergeSubscriber : NSMessageSubscriber
    {
        #region Overrides

        /// <summary>
        ///  Handle NSMessage
        /// </summary>
        /// <param name="message">INSMessage holds all NSMessage instances.</param>
        public override void OnNSMessage(INSMessage message)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("SoftwareResourceMergeSubscriber", "OnNSMessage"))
            {
                try
                {
                    // The base handler runs first, for every message type.
                    base.OnNSMessage(message);

                    var rmMsg = message as ResourceMergedMessage;
                    if (rmMsg == null)
                        return;
                    CodeProfiler.Attach(cp, "resourceTypeGuid", rmMsg.ResourceTypeGuid);

                    // update KnownAs
                    if (rmMsg.ResourceTypeGuid == ResourceTypes.Company || 
                        rmMsg.ResourceTypeGuid == ResourceTypes.SoftwareProduct ||
                        ResourceTypes.IsNativeSoftwareComponentType(rmMsg.ResourceTypeGuid))
                    {
                        // Arguments go in the order type, target, source: ToResourceGuid is the
                        // new GUID and FromResourceGuid the old one.
                        UpdateKnowAs(rmMsg.ResourceTypeGuid, rmMsg.ToResourceGuid, rmMsg.FromResourceGuid);
                    }

                    // Not interested right now
                    if (!ResourceTypes.IsNativeSoftwareComponentType(rmMsg.ResourceTypeGuid))
                        return;
                    // scp merged
                    EventLog.ReportInfo("Software resource was merged. About to update policies and tasks from " +
                                        rmMsg.FromResourceGuid + " to " + rmMsg.ToResourceGuid);
                    // Tasks are updated before policies; an exception escaping either call skips
                    // what follows and reaches the outer catch, though each loop already catches
                    // failures per item.
                    UpdateDeliveryTasks(rmMsg.ToResourceGuid, rmMsg.FromResourceGuid);
                    UpdateManagedDeliveryPolicies(rmMsg.ToResourceGuid, rmMsg.FromResourceGuid);
                    EventLog.ReportInfo("Completed updating policies and tasks");

                    // complete
                }
                catch (Exception e)
                {
                    // Errors are logged here and not rethrown.
                    EventLog.ReportError(string.Format("Unable to process the resource merged message. Exception: {0}", e));
                }

            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Updates company and product know as tables
        /// </summary>
        /// <param name="resourceTypeGuid">Resource type. Product/Company</param>
        /// <param name="gNewGuid">New (target) resource Guid</param>
        /// <param name="gOldGuid">Old (source) resource guid</param>
        private static void UpdateKnowAs(Guid resourceTypeGuid, Guid gNewGuid, Guid gOldGuid)
        {
            // KnownAsType code: 1 for companies and any type not matched below, 2 for products, 3
            // for native software components.
            var kaType = 1;

                  if (resourceTypeGuid == ResourceTypes.SoftwareProduct)
                  {
                        kaType = 2;
                  }
                  else if (ResourceTypes.IsNativeSoftwareComponentType(resourceTypeGuid))
                  {
                        kaType = 3;
                  }

             // Repoints every entry of this KnownAsType from the old GUID to the new one; when
             // there are no such entries, nothing changes.
             const string sql1 = @"
if exists (select top 1 ResourceGuid from KnownAsRegEx where KnownAsType=@kaType and ResourceGuid = @oldGuid)
update [KnownAsRegEx] set ResourceGuid = @newGuid where KnownAsType=@kaType and ResourceGuid = @oldGuid";


            DatabaseAbilities.ExecuteNonQuery(System.Data.CommandType.Text, sql1, "@kaType", kaType, "@oldGuid",gOldGuid, "@newGuid", gNewGuid);
 
            // The table is flagged through the company KnownAs type for all three kaType values.
            KnownAsBase.SetKnownAsTableUpdated(typeof (KnownAs.CompanyKnownAs));
        }

        private static void UpdateDeliveryTasks(Guid gNewGuid, Guid gOldGuid)
        {
            uint affectedTasks = 0;

            // get union of tasks referencing old/new software components
            GuidCollection tgCollection = GetTaskGuidsForMergesComponents(gNewGuid, gOldGuid, DeliverSoftwareEx.ComponentReferenceHint.ToLowerInvariant());

            // update quick delivery tasks
            foreach (Guid gTask in tgCollection)
            {

                try
                {
                    DeliverSoftwareEx task;

                    // Skips GUIDs for which TryGetItem yields no DeliverSoftwareEx.
                    if (!Item.TryGetItem(gTask, ItemLoadFlags.NoCache, out task)) 
                        continue;
                    // Tasks found through the new GUID, or already pointing elsewhere, are left
                    // unsaved; only those still naming the old GUID change.
                    if (!task.SoftwareDeliveryItem.ItemGuid.Equals(gOldGuid))
                        continue;

                    task.SoftwareDeliveryItem.UpdateItemGuid(gNewGuid);
                    // Each task is saved on its own, so tasks finished before a later failure keep
                    // their change.
                    task.Save();
                    affectedTasks++;
                }
                catch (Exception ex)
                {
                    EventLog.ReportError(string.Format("Unable to update task \"{0}\" for software \"{1}\". Exception: {2}", gTask, gNewGuid, ex));
                }
            }

            EventLog.ReportProfile("Overall affected quick delivery tasks: " + affectedTasks);
        }

        /// <summary>
        /// For example, if tasks A and B reference the new GUID and B and C reference the old one,
        /// the combined list A, B, B, C becomes A, B, C, so B is loaded only once.
        /// </summary>
        private static GuidCollection GetTaskGuidsForMergesComponents(Guid gNewGuid, Guid gOldGuid, string hint)
        {
            // get tasks related to new/old software component
            GuidCollection tgCollection = SoftwareManagementHelper.GetItemReferences(gNewGuid, hint, true);
            // The second result is appended to the collection returned by the first call.
            tgCollection.AddRange(SoftwareManagementHelper.GetItemReferences(gOldGuid, hint, true));

            // remove duplicates
            return tgCollection.RemoveDuplicates();
        }

        private static void UpdateManagedDeliveryPolicies(Guid gNewGuid, Guid gOldGuid)
        {
            uint affectedPolicies = 0;

            // get union of tasks referencing old/new software components
            var tgCollection = GetTaskGuidsForMergesComponents(gNewGuid, gOldGuid, SWDTaskBasedPolicy.ComponentReferenceHint.ToLowerInvariant());


            foreach (Guid gPolicy in tgCollection)
            {
                try
                {
                    SWDTaskBasedPolicy mdPolicy;

                    // get SWD policy
                    if (!Item.TryGetItem(gPolicy, ItemLoadFlags.NoCache, out mdPolicy)) 
                        continue;

                    bool wasUpdated = false;
                    // Every software delivery item naming the old GUID is replaced and other
                    // delivery item kinds are ignored; the policy is saved once, and only if
                    // something changed.
                    foreach (var item in mdPolicy.DeliveryItems.OfType<SoftwareDeliveryItem>())
                    {
                        if (item.ItemGuid != gOldGuid)
                            continue;

                        item.UpdateItemGuid(gNewGuid);
                        wasUpdated = true;
                    }

                    // skip if not update 
                    if (!wasUpdated) 
                        continue;

                    affectedPolicies++;
                    EventLog.ReportProfile("Updating policy " + mdPolicy);
                    mdPolicy.Save();
                }
                catch (Exception ex)
                {
                    // A failing policy is logged and the loop moves on to the next one.
                    EventLog.ReportError(string.Format("Unable to update managed delivery \"{0}\" for software \"{1}\". Exception: {2}", gPolicy, gNewGuid, ex));
                }
            }

            EventLog.ReportProfile("Overall affected managed delivery policies: " + affectedPolicies);
        }
        #endregion
    }
}
