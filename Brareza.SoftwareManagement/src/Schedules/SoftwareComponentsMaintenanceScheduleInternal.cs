/*
 * Runs a nightly maintenance pass over software component data. OnSchedule first calls
 * AssociateComponentsToProducts, which splits the applicable components into hex-keyed groups. For
 * each group it reconciles the computed product associations against the current ones, then writes
 * updates, deletions and IsManaged states through the injected bridge. OnSchedule then imports
 * corrected component states and executable info, removes stale execution and component-state
 * records, and finally raises a message that the associations were updated.
 */
using Brareza.Common;
using Brareza.SoftwareManagement.DataAccess;
using Brareza.NS.Logging;
using Brareza.SoftwareManagement.Messaging;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Brareza.SoftwareManagement.Schedules
{
    internal sealed class SoftwareComponentsMaintenanceScheduleInternal
    {
        /// <summary>
        /// Read-only and set once in the constructor. It serves the component count, the per-group
        /// association queries and the inconsistent-state lookup.
        /// </summary>
        private IInvDataAccess DataAccessLayer { get; }

        private INsFrameworkBridge NsFrameworkBridge { get; }

        public SoftwareComponentsMaintenanceScheduleInternal(IInvDataAccess dataAccessLayer, INsFrameworkBridge nsFrameworkBridge)
        {
            DataAccessLayer = dataAccessLayer;
            NsFrameworkBridge = nsFrameworkBridge;
        }

        internal void AssociateComponentsToProducts()
        {
            try
            {
                long componentsCount = DataAccessLayer.CountOfSoftwareComponentsApplicableForAssociation();

                // groupLevels is the number of hex digits in the group key, and combineArray is 16
                // to that power, which is the number of groups processed.
                int groupLevels = 0;

                var combineArray = 1;

                // Each group level adds one hex character to the group key, splitting the components into 16 times more groups.
                while ((componentsCount/combineArray) > 10000L) { 
                    groupLevels++;

                    // For example, with 50,000 components, 50000/1 exceeds 10000, so groupLevels
                    // becomes 1 and combineArray becomes 16. Then 50000/16 is 3125, so the loop
                    // stops with 16 groups.
                    combineArray*=16;
                }

                EventLog.ReportVerbose(String.Format("Found {0} software components to check for association, devided into {1} groups", componentsCount, combineArray));
                
                var comparer = new AssociationComparer();

                for (int i = 0; i < combineArray; i++)
                {
                    EventLog.ReportVerbose(String.Format("Software component association iteration {0} of {1}", i + 1, combineArray));

                    // With zero levels the format is X0 and the substring is empty, so the key is
                    // just "%" and a single pass is made. With two levels, i = 5 formats as "05",
                    // which gives "%05".
                    var groupKey = "%" + i.ToString(String.Format("X{0}", groupLevels)).Substring(0, groupLevels);

                    // Computed associations carry weight 2 and current ones carry weight 1, so the
                    // summed weight below tells which side an association came from.
                    var computedAssociations = DataAccessLayer.GetAllSoftwareProductAssociations(groupKey).Select(x => new Pair<int, SoftwareProductAssociation>(2, x)).ToList();


                    EventLog.ReportVerbose(String.Format("Found {0} software components for associations ", computedAssociations.Count));

                    var currentAssociations = DataAccessLayer.GetCurrentSoftwareProductAssociations(groupKey).ToList();

                    // Summing over comparer-equal associations gives 2 for computed only, 1 for
                    // current only and 3 for both. Keeping weights above 1 drops current-only
                    // associations. Per component the highest weight wins, so an association that
                    // already exists is preferred over a new one for the same component.
                    var newAssociations = computedAssociations.Concat(currentAssociations.Select(x => new Pair<int, SoftwareProductAssociation>(1, x)))
                             .GroupBy(ass => ass.Association, comparer)
                             .Select(grp => new Pair<int, SoftwareProductAssociation>(grp.Sum(aw => aw.Weight), grp.First().Association))
                             .Where(ass => ass.Weight > 1)
                             .GroupBy(ass => ass.Association.ComponentGuid)
                             .Select(grp => grp.OrderByDescending(x => x.Weight).First().Association)
                             .ToList();

                    // Inserting Product<->Component Associations
                    newAssociations
                        .GroupBy(ass => ass.ProductGuid)
                        .Select(grp =>
                        {
                            // Each product gets a single Update operation that lists all of its
                            // chosen component guids.
                            var associationData = new Brareza.NS.ResourceManagement.ResourceAssociationData(Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareProductToSoftwareComponentGuid, grp.Key, NS.ResourceManagement.ResourceAssociationOperationType.Update);
                            associationData.ChildResourceGuids.AddRange(grp.Select(component => component.ComponentGuid));
                            return associationData;
                        })
                        .UpdateResourceAssociations(NsFrameworkBridge);
                    
                    // Removing Old Product<->Component Associations that are Not in New Associations
                    currentAssociations.Except(newAssociations, comparer)
                        .GroupBy(ass => ass.ProductGuid)
                        .Select(grp =>
                        {
                            // Current associations that are absent from the new set, judged by the
                            // same comparer, are deleted, with one Delete operation per product.
                            var associationData = new Brareza.NS.ResourceManagement.ResourceAssociationData(Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareProductToSoftwareComponentGuid, grp.Key, NS.ResourceManagement.ResourceAssociationOperationType.Delete);
                            associationData.ChildResourceGuids.AddRange(grp.Select(component => component.ComponentGuid));
                            return associationData;
                        })
                        .UpdateResourceAssociations(NsFrameworkBridge);

                    // Assign IsManaged State to Associted Components.
                    computedAssociations.Select(ass => new SoftwareComponentState { ComponentGuid = ass.Association.ComponentGuid, IsManaged = ass.Association.IsManaged })
                        .ImportSoftwareComponentStates(NsFrameworkBridge);
                }
            }
            catch (Exception ex)
            {
                // A failure stops the remaining groups but is only logged, so OnSchedule still
                // runs its later steps. Groups finished before the failure stay applied.
                Brareza.NS.Logging.EventLog.ReportWarning("Associate Component to product." + ex.Message);
            }
            
        }

        public void OnSchedule(string identifier)
        {
            EventLog.ReportInfo("Nightly schedule triggered, Next schedule will be triggered at 00:30");
            EventLog.ReportVerbose("Updating the \"IsManaged\" state of the \"UnAssociated\" software components and Make them Newly Discovered");

            // Association runs before the state and cleanup steps. Its exceptions are swallowed
            // inside it.
            AssociateComponentsToProducts();

            // Handling of components with inconsistent state.
            IEnumerable<SoftwareComponentState> components = DataAccessLayer.GetSoftwareComponentsWithInconsistentState();
            // The cleanup steps that follow read through the static InvDataAccess instance, not
            // the injected DataAccessLayer.
            components.ImportSoftwareComponentStates(NsFrameworkBridge);

            // Handling of UnAssosicated executables.
            Brareza.NS.DataAccessLayer.DataAccessLayer<InvDataAccess>.Instance.spInvKeyExecutable()
                .ImportSoftwareExecutionInfo(NsFrameworkBridge);

            // Handling of Non assosiated Software Execution Records.
            Brareza.NS.DataAccessLayer.DataAccessLayer<InvDataAccess>.Instance.GetUnassociatedExecutables()
                .RemoveDataClassRecords(Constants.DataClasses.SoftwareExecution, NsFrameworkBridge);

            // Handling of ToBeRemoved component records.    
            Brareza.NS.DataAccessLayer.DataAccessLayer<InvDataAccess>.Instance.GetSoftwareComponentsWithStateToBeRemoved()
                .RemoveDataClassRecords(Constants.DataClasses.SoftwareComponentState, NsFrameworkBridge);

            // Raise message that the component associations were updated.
            new SoftwareComponentAssociationsUpdatedMsg().Raise();

            // Reached only if none of the steps after the association pass throws, because they
            // have no catch here.
            EventLog.ReportInfo("Exited nightly schedule");
        }        
    }
}
