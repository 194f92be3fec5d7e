/*
 * Pushes software product-to-component associations and component managed states to the framework
 * bridge for a batch of component guids. ProcessMessages opens an admin database context, reads
 * the associations for the guids, sends one association update per product, and then imports a
 * managed state per component. Both steps run inside the same context and the same profiling
 * scope. Any failure other than a thread abort or profiling shutdown ends the batch with a
 * warning, so the caller is not told that it failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Threading;
using Brareza.SoftwareManagement.DataAccess;

namespace Brareza.SoftwareManagement.Messaging
{
    public class AddComponentMessageProcessor
    {
        /// <summary>
        /// Must be set before ProcessMessages runs; it supplies the database context and the
        /// association rows.
        /// </summary>
        public IInvDataAccess DataAccessLayer { get; set; }

        /// <summary>
        /// Must be set before ProcessMessages runs; both the association updates and the state
        /// import are sent through it.
        /// </summary>
        public INsFrameworkBridge NsFrameworkBridge { get; set; }
    
        public void ProcessMessages(List<Guid> guids)
        {
            try
            {
                using (CodeProfiler cp = CodeProfiler.StartProfiling("Inventory", "ProcessMessages"))
                {
                    // Records how many guids the batch holds, so profiles of large and small
                    // batches can be told apart.
                    CodeProfiler.AttachCount(cp, "count", guids);

                    // The context is disposed when the block ends, after both bridge calls have
                    // finished.
                    using (DataAccessLayer.GeAdminDatabaseTopContext())
                    {
                        // Materialized once because the rows are enumerated twice, first for the
                        // product updates and then for the managed-state lookup.
                        var associations = DataAccessLayer.GetSoftwareProductAssociations(guids).ToList();

                        // Duplicate components are dropped first, then each product gets one Add
                        // operation listing its components.
                        associations.Distinct(new AsociationByComponentComparer()).GroupBy(
                                ass => ass.ProductGuid).Select(grp =>
                                        {
                                            // The product guid is the parent resource, and the
                                            // operation type is Update.
                                            var data = new NS.ResourceManagement.ResourceAssociationData(Constants.ResourceAssociations.SoftwareProductToSoftwareComponentGuid, 
                                                                        grp.Key, 
                                                                        NS.ResourceManagement.ResourceAssociationOperationType.Update);
                                            // Each component left in this product's group becomes
                                            // a child of the product.
                                            data.ChildResourceGuids.AddRange(grp.Select(componentGuid => componentGuid.ComponentGuid));
                                            return data;
                                        })
                                                    .UpdateResourceAssociations(NsFrameworkBridge);

                        //
                        // mark associations managed state
                        associations.ToLookup(ass => ass.ComponentGuid, ass => ass.IsManaged).Union(
                                                    guids.ToLookup(guid => guid, guid => 0), new GuidBasedKeyValuePairComparer<int>()).
                                                    Select(grp =>
                                                    {
                                                        // The grouping has more than one value when a
                                                        // component has several associations; only the first
                                                        // IsManaged value is kept.
                                                        if(grp.Count() > 1)
                                                        {
                                                            EventLog.ReportVerbose(string.Format("Software component asspciation collision detected for component {0}", grp.Key));
                                                        }
                                                        // Each requested guid also contributes a group with
                                                        // the value 0, and the comparer decides which groups
                                                        // count as duplicates in the union.
                                                        return new SoftwareComponentState
                                                        {
                                                            ComponentGuid = grp.Key,
                                                            IsManaged = grp.First()
                                                        };
                                                    })
                                                    .ImportSoftwareComponentStates(NsFrameworkBridge);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Thread aborts and profiling shutdown are let through; every other failure is
                // only logged as a warning.
                throw;
            }
            catch (ProfilingShutdownException)
            {
                throw;
            }
            catch (Exception e)
            {
                EventLog.ReportWarning("Message processing failed.", e);
            }
        }        
    }
}
