using System;
using System.Collections.Generic;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.SiteServer.DataAccessLayer;
using Brareza.NS.StandardItems.SiteServer.Resources;
using Brareza.NS.StandardItems.Targeting;
using Brareza.Resource.StandardResources;

namespace Brareza.NS.StandardItems.SiteServer
{
    using Brareza.Common.Collections.Generic;
    /// <summary>
    /// Manager class for dealing with SiteServer related utilities, such as assigning
    /// Site Service controllers for targets and determining which managed site
    /// services are associated with a target.
    /// </summary>
    public class SiteServicesManager
    {
        #region Hints

        /// <summary>
        /// Associates a target to a site.
        /// </summary>
        public static string TargetToSiteHint = "targetservedbysite";
        /// <summary>
        /// Associated a target to a site server.
        /// </summary>
        public static string TargetToSiteServerHint = "targetservedbysiteserver";

        #endregion

        /// <summary>
        /// Gets all of our registered site service controllers.
        /// </summary>
        /// <returns>The registered site service controllers.</returns>
        public static SiteServiceController[] GetInstalledServices()
        {
            IList<SiteServiceController> installedTypes;

            // A partial load only logs a warning; the controllers that did load are still
            // returned.
            if (!ItemHelper.TryGetItemsByClass(ItemLoadFlags.Shallow, out installedTypes))
            {
                EventLog.ReportWarning("Not all installed site service controlers were loaded.");
            }

            return ListHelper.ToArray(installedTypes);
        }

        /// <summary>
        /// Gets the guids of the registered site service controllers.
        /// </summary>
        /// <returns>Registered site service controler guids.</returns>
        public static ISet<Guid> GetInstalledServiceGuids()
        {
            IList<SiteServiceController> installedTypes = ItemHelper.GetItemsByClass<SiteServiceController>(ItemLoadFlags.Shallow);

            Set<Guid> installedTypesGuids = new Set<Guid>();
            foreach (SiteServiceController controller in installedTypes)
                installedTypesGuids.Add(controller.Guid);
            return installedTypesGuids;
        }

        /// <summary>
        /// Retreives the Site Service Controller for a given site service.
        /// </summary>
        /// <param name="siteServiceId">Must be a service relavent to this site server, use GetAssociatedServicesByType of description server.</param>
        /// <returns>The associated site service controller.</returns>
        public static SiteServiceController GetSiteServiceControllerForSiteService(Guid siteServiceId)
        {
            // Controllers are matched by the site service's resource type, and the first installed
            // controller with that type wins.
            Guid resourceType = SiteServiceRelationCache.GetSiteServiceResourceType(siteServiceId);

            foreach (SiteServiceController foundType in GetInstalledServices())
                if (foundType.SiteServiceResourceTypeId == resourceType)
                    return foundType;

            // Thrown when no installed controller claims the resource type, for example after a
            // controller has been removed.
            throw new Exceptions.BrireRenException("Site Service controller requested for site service which has no controller registered.");
        }

        /// <summary>
        /// Associates a target to a site server. Bypasses the License acquisition check.
        /// </summary>
        /// <param name="server">The site server.</param>
        /// <param name="resourceTarget">The target being associated.</param>
        public static void ForceAssignResourceTargetToSiteServer(Guid server, Guid resourceTarget)
        {
            // Only read access to both items is demanded here, even though the target is modified
            // and saved.
            if (!SecurityCache.DemandForItem(server, SecurityPermissionConstant.Read))
                throw new Exceptions.BrireRenSecurityException(string.Format("The current user does not have read acess to the site server ({0}).", server.ToString("B")));
            if (!SecurityCache.DemandForItem(resourceTarget, SecurityPermissionConstant.Read))
                throw new Exceptions.BrireRenSecurityException(string.Format("The current user does not have read acess to the resource target ({0}).", resourceTarget.ToString("B")));

            ResourceTarget target = Item.GetItem<ResourceTarget>(resourceTarget, ItemLoadFlags.Filters);

            // The hint distinguishes a site server reference from a site reference on the same
            // target; removal must use the same hint to match.
            ItemReference itemRef = new ItemReference(server, TargetToSiteServerHint);
            target.References.Add(itemRef);

            // The relation cache is invalidated only after the save, so readers never see a cache
            // rebuilt from unsaved references.
            target.Save();

            SiteServiceRelationCache.Invalidate();
        }

        /// <summary>
        /// Removes a resource target from our list of site services. Bypasses the License acquisition check.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="resourceTarget"></param>
        public static void ForceUnassignResourceTargetFromSiteServer(Guid server, Guid resourceTarget)
        {
            if (!SecurityCache.DemandForItem(server, SecurityPermissionConstant.Read))
                throw new Exceptions.BrireRenSecurityException(string.Format("The current user does not have read acess to the site server ({0}).", server.ToString("B")));
            if (!SecurityCache.DemandForItem(resourceTarget, SecurityPermissionConstant.Read))
                throw new Exceptions.BrireRenSecurityException(string.Format("The current user does not have read acess to the resource target ({0}).", resourceTarget.ToString("B")));


            ResourceTarget target = Item.GetItem<ResourceTarget>(resourceTarget, ItemLoadFlags.Filters);

            ItemReference itemRef = new ItemReference(server, TargetToSiteServerHint);
            // Removal relies on ItemReference equality of server and hint; if no matching
            // reference exists the target is still saved and the cache cleared.
            target.References.Remove(itemRef);

            target.Save();

            SiteServiceRelationCache.Invalidate();
        }

        /// <summary>
        /// Associates a target to a site. This has the effect of adding
        /// the target as a served resource target to any associated site servers.
        /// Bypasses the License acquisition check.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="resourceTarget">The target to be associated.</param>
        public static void ForceAssignResourceTargetToSite(Guid site, Guid resourceTarget)
        {
            if (!SecurityCache.DemandForItem(site, SecurityPermissionConstant.Read))
                throw new Exceptions.BrireRenSecurityException(string.Format("The current user does not have read acess to the site ({0}).", site.ToString("B")));
            if (!SecurityCache.DemandForItem(resourceTarget, SecurityPermissionConstant.Read))
                throw new Exceptions.BrireRenSecurityException(string.Format("The current user does not have read acess to the resource target ({0}).", resourceTarget.ToString("B")));

            ResourceTarget target = Item.GetItem<ResourceTarget>(resourceTarget, ItemLoadFlags.Filters);

            ItemReference itemRef = new ItemReference(site, TargetToSiteHint);
            // Serving by site is resolved through the relation cache, so every site server
            // associated with the site picks up the target once the cache is invalidated.
            target.References.Add(itemRef);

            target.Save();

            SiteServiceRelationCache.Invalidate();
        }

        /// <summary>
        /// Removes a resource target from our list of sites. This has the effect of
        /// removing the target as a served resource target from any associated site servers.
        /// Bypasses the License acquisition check.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="resourceTarget">The target to be unassociated.</param>
        public static void ForceUnassignResourceTargetFromSite(Guid site, Guid resourceTarget)
        {
            if (!SecurityCache.DemandForItem(site, SecurityPermissionConstant.Read))
                throw new Exceptions.BrireRenSecurityException(string.Format("The current user does not have read acess to the site ({0}).", site.ToString("B")));
            if (!SecurityCache.DemandForItem(resourceTarget, SecurityPermissionConstant.Read))
                throw new Exceptions.BrireRenSecurityException(string.Format("The current user does not have read acess to the resource target ({0}).", resourceTarget.ToString("B")));


            ResourceTarget target = Item.GetItem<ResourceTarget>(resourceTarget, ItemLoadFlags.Filters);

            ItemReference itemRef = new ItemReference(site, TargetToSiteHint);
            target.References.Remove(itemRef);

            target.Save();

            SiteServiceRelationCache.Invalidate();
        }

        /// <summary>
        /// Removes site servers from the associated target lists of targets to which a site server serves.
        /// </summary>
        /// <param name="resources">The site servers to be removed.</param>
        public static void RemoveSiteServers(IEnumerable<Guid> resources)
        {
            // A set, so a site service shared by several listed computers is deleted only once.
            Set<Guid> resourceServers = new Set<Guid>();
            foreach (Guid resource in resources)
            {
                resourceServers.AddRange(SiteServiceRelationCache.GetSiteServicesByComputer(resource));
            }

            // Services are loaded writeable because RemoveService marks each one deleted and saves
            // it.
            RemoveService(Item.GetItems<SiteServiceResource>(resourceServers, ItemLoadFlags.Writeable));
        }

        /// <summary>
        /// Forces a specific type of site service on a set of machines.
        /// 
        /// </summary>
        /// <param name="resources">Resources to convert to site servers.</param>
        /// <param name="siteServiceType">The type of site service to convert to.</param>
        /// <remarks>Returns list of site servers created.</remarks>
        public static IEnumerable<Guid> AddService(IEnumerable<Guid> resources, SiteServiceController siteServiceType)
        {
            if (resources == null) throw new ArgumentNullException("resources");
            if (siteServiceType == null) throw new ArgumentNullException("siteServiceType");

            List<Guid> createdSiteServices = new List<Guid>();

            // Create a set we can use to see what systems are currently already servers
            Set<Guid> resourceOldServers = new Set<Guid>(SiteServiceRelationCache.GetSiteServersByType(siteServiceType));

            // All the actions that follow are part of the "SiteServiceAddOrRemove" action
            using (BulkActionContext.Start("SiteServiceAddOrRemove"))
            {
                foreach (Guid resource in resources)
                {
                    if (!resourceOldServers.Contains(resource))
                    {
                        // Can reinstall an existing service record, so the returned guid is not
                        // always of a newly created item.
                        SiteServiceResource siteServiceResource = SiteServiceResource.CreateOrReinstallSiteService(resource, siteServiceType);
                        createdSiteServices.Add(siteServiceResource.Guid);
                    }
                }
            } // end bulk context

            return createdSiteServices;
        }

        /// <summary>
        /// Removes a list of managed site services.
        /// </summary>
        /// <param name="serverServices">The site services to be removed.</param>
        /// <remarks>Users need to call GetInstalledRelevantServers if they want to filter by installed type first.</remarks>
        public static void RemoveService(IEnumerable<SiteServiceResource> serverServices)
        {
            if (serverServices == null) throw new ArgumentNullException("serverServices");

            // Grab a list of the site servers we are deleting.
            List<Guid> siteResources = new List<Guid>();
            // The sequence is enumerated twice, here and in the delete loop, so a lazily produced
            // sequence must yield the same items both times.
            foreach (SiteServiceResource siteResource in serverServices)
            {
                siteResources.Add(siteResource.Guid);
            }

            // Determine the list of computers which are affected by this removal
            ISet<Guid> computerIds = SiteServiceRelationCache.ConvertSiteServicesToComputers(siteResources);

            // All the actions that follow are part of the "SiteServiceAddOrRemove" action
            using (BulkActionContext.Start("SiteServiceAddOrRemove"))
            {
                // Delete all of the site servers specified
                foreach (SiteServiceResource siteResource in serverServices)
                {
                    siteResource.Deleted = 1;
                    siteResource.Save();
                }
            } // end bulk context

            // Now also remove any manually assigned site affiliations where those
            // computers are now no longer a site server.
            List<Guid> orphanedComputers = new List<Guid>();
            foreach (Guid computer in computerIds)
            {
                // Relies on the cache already reflecting the deletions; a computer with any
                // remaining site service keeps its manual assignments.
                if (SiteServiceRelationCache.GetSiteServicesByComputer(computer).Count == 0)
                    orphanedComputers.Add(computer);
            }

            // Remove manual site assignment for those computers with no more
            // site server services.
            foreach (Guid orphanedComputer in orphanedComputers)
            {
                RemoveManualSiteAssignments(orphanedComputer);
            }
        }

        /// <summary>
        /// Removes all manual site assignments for a resource.
        /// 
        /// </summary>
        /// <param name="computer">The resource to remove all manual site assignments for.</param>
        public static void RemoveManualSiteAssignments(Guid computer)
        {
            // Remove any manual site assignments
            ComputerResource foundComputer = Item.GetItem<ComputerResource>(computer, ItemLoadFlags.Writeable);

            // Indexing assumes the manual assignment association is present on the computer; all
            // manual sites are cleared in one step.
            foundComputer.Data.ParentResourceAssociations[SiteServiceRelationCache.SiteServerSiteManualAssignmentAssociationTypeGuid].Resources.Clear();

            // Save the changes to the database
            foundComputer.Save();

            // Invalidate the cache so the new changes will be immidiately available
            SiteServiceRelationCache.Invalidate();
        }

        /// <summary>
        /// Removes a manual assignment of a site server to a site.
        /// 
        /// </summary>
        /// <param name="computer">The computer site to be modified.</param>
        /// <param name="site">The site to be removed.</param>
        public static void RemoveManualSiteAssignment(Guid computer, Guid site)
        {
            ComputerResource foundComputer = Item.GetItem<ComputerResource>(computer, ItemLoadFlags.Writeable);
            Brareza.Common.Collections.Generic.ISet<Guid> siteAssociations = foundComputer.Data.ParentResourceAssociations[SiteServiceRelationCache.SiteServerSiteManualAssignmentAssociationTypeGuid].Resources;
            // Removing a site that is not assigned is a no-op, but the computer is still saved and
            // the cache invalidated.
            if (siteAssociations.Contains(site)) siteAssociations.Remove(site);

            foundComputer.Save();

            SiteServiceRelationCache.Invalidate();
        }

        /// <summary>
        /// Manually assigns sites to a site server.
        /// 
        /// </summary>
        /// <param name="computer">The computer to which to assign the sites.</param>
        /// <param name="sites">The sites.</param>
        public static void AddManualSiteAssignments(Guid computer, IEnumerable<Guid> sites)
        {
            ComputerResource foundComputer = Item.GetItem<ComputerResource>(computer, ItemLoadFlags.Writeable);

            foreach (Guid site in sites)
            {
                // Sites are added one at a time with no check for ones already assigned, so any
                // duplicate handling rests on GuidCollection.Add.
                foundComputer.Data.ParentResourceAssociations[SiteServiceRelationCache.SiteServerSiteManualAssignmentAssociationTypeGuid].Resources.Add(site);
            }

            foundComputer.Save();

            SiteServiceRelationCache.Invalidate();
        }

        /// <summary>
        /// Returns a set of keys which associate potential site services with their
        /// relevent resources.
        /// </summary>
        /// <param name="computerResources">List of resources which we will be calculating potential site service assignments.</param>
        /// <remarks>Keys are the computers, associated values are the potential site service controllers for them.</remarks>
        public static IMultiDictionary<Guid, Guid> GetPotentialSiteServiceControllersForComputers(IList<Guid> computerResources)
        {
            MultiDictionary<Guid, Guid> computersToServiceControllers = new MultiDictionary<Guid, Guid>();

            Brareza.Database.DataAccessLayer.TypedRecordset<PotentialServiceControllerRow> potentialServices = DataAccessLayer<SiteServerDAL>.Instance.spGetPotentialSiteServicesForComputers(computerResources);

            foreach (PotentialServiceControllerRow potentialService in potentialServices)
            {
                // A computer may appear in several rows, giving it several potential controllers
                // under the same key.
                computersToServiceControllers.Add(potentialService.ComputerId, potentialService.ServiceControllerId);
            }

            return computersToServiceControllers;
        }

        /// <summary>
        /// Returns a list of site service type resources where the type is relavent to at least one computer.
        /// Will collect managed services and potential services.
        /// Will look up service controller on behalf of installed managed services.
        /// </summary>
        /// <param name="computerResources">List of resources which we will be calculating potential/managed site service dependencies.</param>
        /// <returns>List of resource type GUIDs.</returns>
        public static ISet<Guid> GetRelevantSiteServiceControllersForComputers(IList<Guid> computerResources)
        {
            // Union of potential controllers from the database and controllers of services already
            // installed, with duplicates merged by the set.
            ISet<Guid> serviceControllers = new Set<Guid>();

            IMultiDictionary<Guid, Guid> serviceControllerDictionary = GetPotentialSiteServiceControllersForComputers(computerResources);

            foreach (ISet<Guid> installedServicesPerResource in serviceControllerDictionary.Values)
            {
                serviceControllers.AddRange(installedServicesPerResource);
            }

            foreach (Guid computerResource in computerResources)
            {
                foreach (Guid serviceResource in SiteServiceRelationCache.GetSiteServicesByComputer(computerResource))
                {
                    // Throws if an installed service has no registered controller, which aborts
                    // the whole lookup.
                    Guid serviceController = GetSiteServiceControllerForSiteService(serviceResource).Guid;
                    serviceControllers.Add(serviceController);
                }

            }

            return serviceControllers;
        }

    }
}
