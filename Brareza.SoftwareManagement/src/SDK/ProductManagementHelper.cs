/*
 * Applies a component filter to a software product and keeps the database's product-to-component
 * associations, component managed states and metered-file states in line with it. SetProductFilter
 * runs the filter through GetComponentsByFilter and compares the result with a snapshot of every
 * current association. It deletes the associations the new filter drops, plus, when forced, other
 * products' claims on the same components. It then stores the filter and re-reads the product's
 * associations to find and register the ones added. GetComponentsByFilter turns the filter's DNF
 * tree into SQL and maps each row to a component with at most one product.
 * UpdateProductMeteredFilesState works on its own, marking a product's executable files metered or
 * not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.NS.Logging;

using Brareza.SoftwareManagement.Utilities;
using Brareza.SoftwareManagement.Messaging;
using Brareza.NS.ContextManagement;
using Brareza.NS.ResourceManagement;
using Task = System.Threading.Tasks.Task;
using System.Data;
using Brareza.NS.DataAccessLayer;
using Brareza.SoftwareManagement.DataAccess;
using Brareza.Database;
using System.Data.SqlClient;
using Brareza.SoftwareManagement.Resources;

namespace Brareza.SoftwareManagement.SDK
{
    public static class ProductManagementHelper
    {

        /// <summary>
        /// Primary routine for applying a filter to a SoftwareProduct.
        /// </summary>
        /// <param name="productGuid">The guid of the Product to modify</param>
        /// <param name="filter">The filter to apply</param>
        /// <param name="settings">If set to null sets all default settings.</param>
        /// <returns>A collection of the AffectedAssociations (removed or modified) by this operation.</returns>
        public static IEnumerable<AffectedAssociations>
            SetProductFilter(Guid productGuid, IProductFilter filter,
                SetProductFilterSettings settings = null)
        {
            // The framework bridge takes every association and state write below, while the
            // inventory object serves both association reads.
            var dataAccess = new DataAccess.NsFrameworkBridgeImpl();
            var invDataAccess = new DataAccess.InventoryDataAccessImp();


            // Snapshot of the current associations, taken before anything changes; ToList fixes it
            // in memory so the comparisons further down still see the old state after the writes.
            var affectedAssociations = invDataAccess.GetCurrentSoftwareProductAssociations("%").ToList();
            // Components the new filter matches; the projection in GetComponentsByFilter is
            // deferred, so each pass over this sequence below runs it again.
            var requestedAssociations = GetComponentsByFilter(filter);

            // Associations to delete: forced takeovers from other products first, then this
            // product's dropped ones.
            List<SoftwareProductAssociation> associationToUpdate = new List<SoftwareProductAssociation>();

            // Only the Force flag reaches into other products; with null settings or without the
            // flag their associations are left untouched.
            if (settings != null && settings.flags.HasFlag(SetProductFilterFlags.Force))
            {
                //previous associations for all other products
                associationToUpdate.AddRange(affectedAssociations.Where(ea =>
                    {

                        //only add mappings for other products.
                        if (productGuid == ea.ProductGuid)
                            return false;

                        // Example: the filter matches C1 and C2 and product Q owns C1; Q–C1 is
                        // kept here, so the product being set takes C1 over, unless C1 is in
                        // preserveAssociation. A null preserveAssociation preserves nothing.
                        foreach (var ra in requestedAssociations)
                        {
                            //match same component
                            if (ra.ComponentGuid == ea.ComponentGuid)
                            {
                                //add to the list unless preserved.
                                if (settings.preserveAssociation == null ||
                                    !settings.preserveAssociation.Contains(ea.ComponentGuid))
                                    return true;
                            }
                        }
                        return false;
                    }
                    ));

            }

            //previous associations for this product, that didn't make it into the new list
            var previousAsscoiations =
                     affectedAssociations.Where(ea =>
                     {
                         // Example: the product owned C1 and C3 and the filter now matches C1 and
                         // C2, so only the C3 association lands here. If the filter matches
                         // nothing, All is true and every association of the product is dropped.
                         return productGuid == ea.ProductGuid && requestedAssociations.All(ra => ra.ComponentGuid != ea.ComponentGuid);
                     }
                     ).ToList();

            associationToUpdate.AddRange(previousAsscoiations);

            //All associations
            NsLinqExtensions.UpdateResourceAssociations(
                associationToUpdate
                    .GroupBy(ass => ass.ProductGuid).Select(grp =>
                    {
                        // One Delete per product, listing all of that product's components to
                        // unlink; with nothing to delete no group forms and the sequence passed is
                        // empty.
                        var association = new ResourceAssociationData(
                            Constants.ResourceAssociations.SoftwareProductToSoftwareComponentGuid,
                            grp.Key,
                            ResourceAssociationOperationType.Delete);
                        association.ChildResourceGuids.AddRange(grp.Select(component => component.ComponentGuid));
                        return association;
                    }
                     ), dataAccess);


            //======store the filter=========
            var filters = SoftwareProductFilterHelper.DnfTreeToSoftwareProdutFilters(filter.DNFExpression.DnfTree, productGuid);
            // Stored after the deletes and before the re-read below, which picks up the product's
            // associations as they stand once the filter is saved.
            ProductManagementInternal.CreateProductFilters(filters.ToList());


            // Survivors are the snapshot minus the deleted rows, matched with AssociationComparer;
            // removing every re-read association that AsociationByComponentComparer equates with a
            // survivor leaves the ones new to this call. Except also drops duplicates.
            var deltaAssociationsAdded = invDataAccess
                .GetSoftwareProductAssociationsByProduct(new List<Guid>() { productGuid })
                .Except(affectedAssociations.Except(associationToUpdate, new AssociationComparer()),
                    new AsociationByComponentComparer()).ToList();

            // One Update for this product carries every added component; it is sent even when the
            // delta is empty.
            ResourceAssociationData productComponentAssociation = new ResourceAssociationData(Constants.ResourceAssociations.SoftwareProductToSoftwareComponentGuid, productGuid, ResourceAssociationOperationType.Update);
            productComponentAssociation.ChildResourceGuids.AddRange(deltaAssociationsAdded.Select(a => a.ComponentGuid));

            NsLinqExtensions.UpdateResourceAssociations(
                new[] { productComponentAssociation }, dataAccess);


            // Added components take the IsManaged value read back with their association.
            NsLinqExtensions.ImportSoftwareComponentStates(
                deltaAssociationsAdded.Select(ass => new SoftwareComponentState()
                {
                    ComponentGuid = ass.ComponentGuid,
                    IsManaged = ass.IsManaged,
                }), dataAccess);

            // Components this product dropped are set unmanaged; components taken from other
            // products under Force get no state change here.
            NsLinqExtensions.ImportSoftwareComponentStates(
                previousAsscoiations.Select(ass => new SoftwareComponentState()
                {
                    ComponentGuid = ass.ComponentGuid,
                    IsManaged = 0,
                }), dataAccess);

			// Raised only after all writes; an exception earlier propagates and leaves it
			// unraised.
			new SoftwareComponentAssociationsUpdatedMsg().Raise();


            // Both sources are in-memory lists, so enumerating the result does no database work;
            // added entries come first, then removed ones, each keeping the product it was taken
            // from.
            return deltaAssociationsAdded.Select(a =>
                    new AffectedAssociations() { ComponentGuid = a.ComponentGuid, ProductGuid = productGuid, flags = SetAssociationFlags.Added })
                .Concat(associationToUpdate.Select(a => new AffectedAssociations() { ComponentGuid = a.ComponentGuid, ProductGuid = a.ProductGuid, flags = SetAssociationFlags.Removed })
                );
        }


        /// <summary>
        /// Primary routine for returning a list of components that match a filter.
        /// </summary>
        /// <param name="filter">The filter to consider.</param>
        /// <returns>The matching components with their associated products.</returns>
        public static IEnumerable<ComponentAssociation> GetComponentsByFilter(IProductFilter filter)
        {
            // ReadUncommitted lets the query see rows that other transactions have not yet
            // committed.
            using (DatabaseContext<AdminDatabaseContext>.GetContext(false, IsolationLevel.ReadUncommitted))
            {
                // Guid.Empty as the product, since the filter rows here only feed query building
                // and are not stored.
                var filters = SoftwareProductFilterHelper.DnfTreeToSoftwareProdutFilters(filter.DNFExpression.DnfTree, Guid.Empty);

                var cmd = ProductManagement.BuildFilterSqlString2(filters);

                try
                {
                    // The list starts with room for 10 pairs and grows as needed, so 10 is not a
                    // limit; the lambda adds one pair per row read.
                    return DatabaseAbilities.ExecuteContainer(cmd,
                        new List<ComponentProductPair>(10),
                        (SqlDataReader reader, List<ComponentProductPair> pairs) =>
                        {
                            Guid prodGuid = Guid.Empty;

                            try
                            {
                                // GetGuid throws on a NULL product column; the empty catch then
                                // leaves Guid.Empty, meaning the component has no product. Column
                                // 0 has no such guard.
                                prodGuid = reader.GetGuid(1);
                            }
                            catch (Exception)
                            {

                            }
                            pairs.Add(new ComponentProductPair()
                            {
                                ComponentGuid = reader.GetGuid(0),
                                ProductGuid = prodGuid
                            });
                        })
                        .Select(cpPair =>
                        {
                            // Zero or one product per entry: rows are not grouped, so a component
                            // returned with two products yields two separate entries.
                            List<Guid> AssociatedProducts = new List<Guid>();

                            if (cpPair.ProductGuid != Guid.Empty)
                            {
                                AssociatedProducts.Add(cpPair.ProductGuid);
                            }

                            return new ComponentAssociation()
                            {
                                ComponentGuid = cpPair.ComponentGuid,
                                AssociatedProducts = AssociatedProducts
                            };
                        });
                }
                catch (Exception ex)
                {
                    // Logs and rethrows, so callers such as SetProductFilter still see the
                    // failure; it covers errors while ExecuteContainer runs, not ones raised later
                    // while the deferred projection is enumerated.
                    EventLog.ReportException("Failed to get list of components", ex);
                    throw;
                }
            }
        }


        public static void UpdateProductMeteredFilesState(Guid productId, bool isMeteringEnabled)
        {
            using (DatabaseContext<AdminDatabaseContext>.GetContext(false, IsolationLevel.ReadUncommitted))
            {
                NsFrameworkBridgeImpl dataAccess = new NsFrameworkBridgeImpl();

                // Files reached from the product in two hops, first through the association type
                // of the first join and then through that of the second, kept only if they have
                // Inv_Software_Execution rows; distinct folds files reached through several
                // components.
                string cmd =
                    @"select distinct ra1.ChildResourceGuid
            from vSoftwareProduct p
            inner join ResourceAssociation ra On ra.ParentResourceGuid = p.Guid  And ra.ResourceAssociationTypeGuid = '9D67B0C6-BEFF-4FCD-86C1-4A40028FE483'
            inner join ResourceAssociation ra1 on ra1.ParentResourceGuid = ra.ChildResourceGuid and ra1.ResourceAssociationTypeGuid = 'EABE86D3-AAFD-487A-AF63-5C95D7511AF6'
            inner join Inv_Software_Execution se on se._ResourceGuid= ra1.ChildResourceGuid
            where p.Guid = @productId";

                //when turning metering off, skip files shared with other metered products.
                if (!isMeteringEnabled)
                {
                    // Example: file F belongs to products A and B, and B has IsUsageTracked = 1;
                    // turning metering off for A leaves F out of the list, so F stays metered.
                    // Turning metering on skips this check.
                    cmd += @" AND ra1.ChildResourceGuid not in (
                select distinct ra1.ChildResourceGuid
                from vSoftwareProduct p
				inner join Inv_Software_Product_Usage pu on pu._ResourceGuid = p.Guid
                inner join ResourceAssociation ra On ra.ParentResourceGuid = p.Guid  And ra.ResourceAssociationTypeGuid = '9D67B0C6-BEFF-4FCD-86C1-4A40028FE483'
                inner join ResourceAssociation ra1 on ra1.ParentResourceGuid = ra.ChildResourceGuid and ra1.ResourceAssociationTypeGuid = 'EABE86D3-AAFD-487A-AF63-5C95D7511AF6'
                inner join Inv_Software_Execution se on se._ResourceGuid= ra1.ChildResourceGuid
                where p.Guid <> @productId
                and  pu.IsUsageTracked = 1)";
                }

                try
                {
                    // The product id is bound as the @productId parameter, which both the outer
                    // query and the appended subquery use.
                    DatabaseAbilities.ExecuteGuidList(cmd, 10, "@productId", productId)
                        .Select(g => new KeyExecutable()
                        {
                            FileResourceGuid = g,
                            IsMetered = isMeteringEnabled ? 1 : 0
                        }).ImportSoftwareExecutionInfo(
                                dataAccess);
                }
                catch (Exception ex)
                {
                    // Logged and swallowed: unlike GetComponentsByFilter, the caller gets no sign
                    // that the update failed.
                    EventLog.ReportException("Failed to update product metering file state", ex);
                }
            }
        }

        /// <summary>
        /// Row holder for GetComponentsByFilter; ProductGuid stays Guid.Empty when reading the
        /// row's product column fails.
        /// </summary>
        private class ComponentProductPair
        {
            public Guid ComponentGuid;
            public Guid ProductGuid;
        }
    }
}
