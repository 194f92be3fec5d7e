using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Brareza.Common;
using Brareza.Common.Collections;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Delegates;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.SiteServer.Resources;
using Brareza.NS.StandardItems.Targeting;
using Brareza.Resource.StandardResources;

namespace Brareza.NS.StandardItems.SiteServer
{
    using Resource = Brareza.NS.ResourceManagement.Resource;
    using Brareza.Common.Collections.Generic;
    public static class UserData
    {
        #region GetSite

        /// <summary>
        /// Returns all sites that the user has read permission
        /// with. This method will return results even
        /// if the site server(s) are down.
        /// </summary>
        /// <returns>An list of site resources.</returns>
        public static IList<SiteResource> GetAllSites()
        {
            ICollection<Guid> resourceGuids = SiteSubnetRelationCache.GetSiteGuids();

            if (resourceGuids.IsNullOrEmpty())
                return new List<SiteResource>();

            return GetFilteredResources<SiteResource>(resourceGuids);
        }

        /// <summary>
        /// Returns all sites that the user has read permission
        /// on.
        /// </summary>
        /// <returns>An list of site resource guids.</returns>
        public static IList<Guid> GetAllSiteGuids()
        {
            ICollection<Guid> resourceGuids = SiteSubnetRelationCache.GetSiteGuids();

            if (resourceGuids.IsNullOrEmpty())
                return new List<Guid>();

            return GetFilteredResourceGuids(resourceGuids);
        }

        /// <summary>
        /// Gets the sites for which a <paramref name="siteServer"/> is
        /// serving.  This method does not take scope into account.
        /// </summary>
        /// <param name="siteServer">The resource node.</param>
        /// <returns>The list of sites which the <paramref name="siteServer"/>
        /// is assigned to serve.</returns>
        public static IList<Guid> GetSiteServerSiteGuids(Guid siteServer)
        {
            //get all manually assigned sites
            ISet<Guid> siteGuids = SiteServiceRelationCache.GetSiteManualAssignmentsByServer(siteServer);
            // The manual-assignment lookup may return null, so start from an empty set before
            // adding the auto-assigned sites. Both sources are merged into one set, so a site
            // found in both is counted once.
            if (siteGuids == null)
                siteGuids = new Set<Guid>();

            //get all auto assigned sites
            siteGuids.AddRange(SiteServiceRelationCache.GetSitesForSiteServer(siteServer));

            return GetFilteredResourceGuids(siteGuids);
        }

        /// <summary>
        /// Gets the sites for which a <paramref name="siteServer"/> is
        /// serving.  This method does not take scope into account.
        /// </summary>
        /// <param name="siteServer">The resource node.</param>
        /// <returns>The list of sites which the <paramref name="siteServer"/>
        /// is assigned to serve.</returns>
        public static IList<SiteResource> GetSiteServerSites(Guid siteServer)
        {
            //get all manually assigned sites
            ISet<Guid> siteGuids = SiteServiceRelationCache.GetSiteManualAssignmentsByServer(siteServer);
            if (siteGuids == null)
                siteGuids = new Set<Guid>();

            //get all auto assigned sites
            siteGuids.AddRange(SiteServiceRelationCache.GetSitesForSiteServer(siteServer));

            return GetFilteredResources<SiteResource>(siteGuids);
        }

        #endregion GetSite

        #region GetSubnet

        /// <summary>
        /// Returns the subnets that are assoicated with the given site. 
        /// Unless requested, this method will not return speciality subnets that 
        /// are covered by more encompassing boundaries.
        /// </summary>
        /// <param name="siteGuid">The guid of the site in question. </param>
        /// <param name="includeEncompassedSubnets">Inidicates if the returned collection should include covered speciality subnets.</param>
        /// <returns>The subnets that are assigned to the given site.</returns>
        public static IList<SubnetResource> GetSubnetsAssignedToSite(Guid siteGuid, bool includeEncompassedSubnets)
        {
            ICollection<Guid> subnetGuids = SiteSubnetRelationCache.GetSubnetsAssignedToSite(siteGuid);

            if (subnetGuids == null)
                return new List<SubnetResource>();

            ICollection<Guid> filteredGuids = GetFilteredSubnetGuids(subnetGuids, siteGuid, includeEncompassedSubnets);

            return Brareza.NS.ItemManagement.Item.GetItems<SubnetResource>(filteredGuids);
        }

        /// <summary>
        /// This overload takes a scope list fetched beforehand. That lets GetSitesGridData count
        /// subnets for many sites with a single scope query.
        /// </summary>
        public static IList<Guid> GetSubnetGuidsAssignedToSite(Guid siteGuid, IResourceList usersScopedResources, bool includeEncompassedSubnets)
        {
            ICollection<Guid> subnetGuids = SiteSubnetRelationCache.GetSubnetsAssignedToSite(siteGuid);

            if (subnetGuids.IsNullOrEmpty())
                return new List<Guid>();

            return GetFilteredSubnetGuids(subnetGuids, siteGuid, usersScopedResources, includeEncompassedSubnets);
        }

        /// <summary>
        /// Gets subnets that are associated with a given site.
        /// </summary>
        /// <param name="siteGuid">The guid of the site in question.</param>
        /// <param name="includeEncompassedSubnets">Indicates if the returned list should include encompassed
        /// subnets.</param>
        /// <returns>A list of all subnet guids.</returns>
        public static IList<Guid> GetSubnetGuidsAssignedToSite(Guid siteGuid, bool includeEncompassedSubnets)
        {
            ICollection<Guid> subnetGuids = SiteSubnetRelationCache.GetSubnetsAssignedToSite(siteGuid);

            if (subnetGuids.IsNullOrEmpty())
                return new List<Guid>();

            return GetFilteredSubnetGuids(subnetGuids, siteGuid, includeEncompassedSubnets);
        }

        /// <summary>
        /// Gets all subnets guids in the system.  This method will return
        /// all subnets regardless of if they are assigned to a site or not.
        /// </summary>
        /// <param name="includeEncompassedSubnets">Indicates if the returned list should include
        /// subnets that are encompassed.</param>
        /// <returns>A list of subnet guids.</returns>
        public static IList<Guid> GetAllSubnetGuids(bool includeEncompassedSubnets)
        {
            // Guid.Empty selects the root of the whole subnet tree. Its children are every
            // top-level subnet, whether or not it is assigned to a site. Passing Guid.Empty as the
            // site turns off the site-mismatch pruning.
            SubnetHierarchyNode root = SiteSubnetRelationCache.GetSubnetHierarchy(Guid.Empty);
            if (root == null)
                return new List<Guid>();

            return GetFilteredSubnetGuids(root.Children, Guid.Empty, includeEncompassedSubnets);
        }

        public static IList<SubnetResource> GetAllSubnets(bool includeEncompassedSubnets)
        {
            IList<Guid> subnetGuids = GetAllSubnetGuids(includeEncompassedSubnets);

            return Brareza.NS.ItemManagement.Item.GetItems<SubnetResource>(subnetGuids);
        }

        /// <summary>
        /// Gets the subnets encompassed by a given subnet.
        /// </summary>
        /// <param name="subnetGuid">The guid of the subnet encompassing the returned set.</param>
        /// <param name="optionalSiteGuid">The guid of a site the subnet <paramref name="subnetGuid"/> is
        /// assigned to (if any).</param>
        /// <param name="includeAllEncompassedSubnets">Indicates if the returned result should
        /// recursively include encompassed subnets.  If set to true, the method returns all subnets
        /// encompassed by <paramref name="subnetGuid"/>; otherwise,
        /// the method returns the top-most set of encompassed subnets.</param>
        /// <returns>A list of subnets encompassed by the subnet defined by
        /// <paramref name="subnetGuid"/>.</returns>
        public static IList<Guid> GetEncompassedSubnetGuids(Guid subnetGuid, Guid optionalSiteGuid, bool includeAllEncompassedSubnets)
        {
            SubnetHierarchyNode current = SiteSubnetRelationCache.GetSubnetHierarchy(subnetGuid);
            if (current == null)
                return new List<Guid>();

            return GetFilteredSubnetGuids(current.Children, optionalSiteGuid, includeAllEncompassedSubnets);
        }

        public static IList<SubnetResource> GetEncompassedSubnets(Guid subnetGuid, Guid optionalSiteGuid, bool includeAllEncompassedSubnets)
        {
            IEnumerable<Guid> subnetGuids = GetEncompassedSubnetGuids(subnetGuid, optionalSiteGuid, includeAllEncompassedSubnets);

            return Brareza.NS.ItemManagement.Item.GetItems<SubnetResource>(subnetGuids);
        }

        /// <summary>
        /// Gets the subnets guids the site server's sites contain.
        /// </summary>
        /// <param name="siteServer">The site server guid.</param>
        /// <param name="includeEncompassedSubnets">Indiciates if the returned list should included
        /// encompassed subnets.</param>
        /// <returns>A non-null list of subnet guids the sites served by the site server guid.</returns>
        public static IList<Guid> GetSubnetGuidsServedBySiteServer(Guid siteServer, bool includeEncompassedSubnets)
        {
            //get all manually assigned sites
            ISet<Guid> siteGuids = SiteServiceRelationCache.GetSiteManualAssignmentsByServer(siteServer);
            if (siteGuids == null)
                siteGuids = new Set<Guid>();

            //get all auto assigned sites
            siteGuids.AddRange(SiteServiceRelationCache.GetSitesForSiteServer(siteServer));

            ISet<Guid> subnetGuids = new Set<Guid>();
            // Subnets are collected into a set, so a subnet reachable through several served sites
            // appears once. The final list order is the set's order and is not sorted.
            foreach(Guid siteGuid in siteGuids)
            {
                IList<Guid> sitesubnetGuids = GetSubnetGuidsAssignedToSite(siteGuid, includeEncompassedSubnets);
                subnetGuids.AddRange(sitesubnetGuids);
            }
                
            return new List<Guid>(subnetGuids);
        }

        public static IList<SubnetResource> GetSubnetsServedBySiteServer(Guid siteServer, bool includeEncompassedSubnets)
        {
            IEnumerable<Guid> subnetGuids = GetSubnetGuidsServedBySiteServer(siteServer, includeEncompassedSubnets);
            return Brareza.NS.ItemManagement.Item.GetItems<SubnetResource>(subnetGuids);
        }

        /// <summary>
        /// Gets all the subnets the <paramref name="guid"/> is a child within.
        /// </summary>
        public static IList<Guid> GetParentSubnetGuids(Guid guid)
        {
            IList<Guid> subnetGuids = SiteSubnetRelationCache.GetParentSubnets(guid);

            if (subnetGuids.IsNullOrEmpty())
                return new List<Guid>();

            return GetFilteredResourceGuids(subnetGuids);
        }

        #endregion GetSubnet

        #region GetSiteServer

        /// <summary>
        /// Gets the guids of all the site servers the user has access to.
        /// </summary>
        /// <returns>A list of site server guids.</returns>
        public static IList<Guid> GetAllSiteServerGuids()
        {
            ICollection<Guid> resourceGuids = SiteServiceRelationCache.GetAllSiteServers();
            
            if (resourceGuids.IsNullOrEmpty())
                return new List<Guid>();

            return GetFilteredResourceGuids(resourceGuids);
        }

        public static IList<ComputerResource> GetAllSiteServers()
        {
            ICollection<Guid> resourceGuids = SiteServiceRelationCache.GetAllSiteServers();

            if (resourceGuids.IsNullOrEmpty())
                return new List<ComputerResource>();

            return GetFilteredResources<ComputerResource>(resourceGuids);
        }

        /// <summary>
        /// Gets the guids of the site servers for which this site participates in.
        /// Whether they are manually assigned or automatically encompassed
        /// by the defined site subnets will be taken into account.  Note that all of the site
        /// serving sites should be scoped in for the open administrator.
        /// </summary>
        /// <param name="siteGuid">The site in question.</param>
        /// <returns>A list of site servers guids which serve resources for this site, which the user
        /// has scoped.</returns>
        public static IList<Guid> GetSiteServerGuidsInSite(Guid siteGuid)
        {
            // This merges servers that fall inside the site's subnets with those manually assigned
            // to it. A server in both groups is counted once.
            ISet<Guid> siteServerGuids = SiteServiceRelationCache.GetSiteServersInSite(siteGuid);
            
            if (siteServerGuids == null)
                siteServerGuids = new Set<Guid>();
            
            ISet<Guid> manuallyAssignedSiteServerGuids = SiteServiceRelationCache.GetSiteServersManuallyAssignedToSite(siteGuid);
            if (manuallyAssignedSiteServerGuids != null)
                siteServerGuids.AddRange(manuallyAssignedSiteServerGuids);

            return GetFilteredResourceGuids(siteServerGuids);    
        }

        public static IList<ComputerResource> GetSiteServersInSite(Guid siteGuid)
        {
            ISet<Guid> siteServerGuids = SiteServiceRelationCache.GetSiteServersInSite(siteGuid);

            if (siteServerGuids == null)
                siteServerGuids = new Set<Guid>();

            ISet<Guid> manuallyAssignedSiteServerGuids = SiteServiceRelationCache.GetSiteServersManuallyAssignedToSite(siteGuid);
            if (manuallyAssignedSiteServerGuids != null)
                siteServerGuids.AddRange(manuallyAssignedSiteServerGuids);

            return GetFilteredResources<ComputerResource>(siteServerGuids);  
        }

        /// <summary>
        /// Gets site servers which host a type of service.
        /// </summary>
        /// <param name="service">The service in question.</param>
        /// <param name="siteServers">If not null, the site servers to intersect with.</param>
        /// <returns>The guids of site servers which host the specified service.</returns>
        public static IList<Guid> GetSiteServersWithSiteService(SiteServiceController service, ICollection<Guid> siteServers)
        {
            if (service == null)
                throw new ArgumentNullException("service");

            // With siteServers null, every server of the service type is filtered. With an empty
            // siteServers collection, the intersection is empty.
            ISet<Guid> siteServerGuids = SiteServiceRelationCache.GetSiteServersByType(service);
                        
            if (siteServerGuids.IsNullOrEmpty())
                return new List<Guid>();
            else if ( siteServers == null )
                return GetFilteredResourceGuids(siteServerGuids);

            // Intersect is called for its effect on siteServerGuids, and its return value is not
            // used. Only servers also present in siteServers should then go on to the scope and
            // read filter.
            siteServerGuids.Intersect(siteServers);

            return GetFilteredResourceGuids(siteServerGuids);
        }

        /// <summary>
        /// Gets the site servers which are in the given subnet.
        /// </summary>
        /// <param name="subnetGuid">The container subnet.</param>
        /// <param name="includeEncompassedSubnets">Indicates if the results should include
        /// favor the most specific subnet to determine a site server's association with a subnet.
        /// </param>
        /// <returns>A non-null collection of site server guids.</returns>
        public static IList<Guid> GetSiteServerGuidsInSubnet(Guid subnetGuid, bool includeEncompassedSubnets)
        {
            ICollection<Guid> siteServerGuids = SiteServiceRelationCache.GetSiteServersInSubnet(subnetGuid);

            if (siteServerGuids.IsNullOrEmpty())
                return new List<Guid>();
            
            if (!includeEncompassedSubnets)
            {
                //remove site servers which are more specialized in subnets which we do not
                //want to include

                //make sure modifying the collection doesn't change underlying cache
                siteServerGuids = new Set<Guid>(siteServerGuids);
                // The hierarchy node for subnetGuid is used without a null check. Only the direct
                // children are examined, and each one's servers are removed from the result. This
                // keeps only servers whose most specific subnet is this one.
                SubnetHierarchyNode root = SiteSubnetRelationCache.GetSubnetHierarchy(subnetGuid);
                foreach (SubnetHierarchyNode subnetNode in root.Children)
                {
                    Guid encompassedSubnetGuid = subnetNode.ItemGuid;
                    ICollection<Guid> siteServersInEncompassedSubnet = SiteServiceRelationCache.GetSiteServersInSubnet(encompassedSubnetGuid);
                    foreach (Guid encompassedSiteServerGuid in siteServersInEncompassedSubnet)
                    {
                        siteServerGuids.Remove(encompassedSiteServerGuid);
                    }
                }
            }

            return GetFilteredResourceGuids(siteServerGuids);

        }

        public static IList<ComputerResource> GetSiteServersInSubnet(Guid subnetGuid, bool includeEncompassedSubnets)
        {
            ICollection<Guid> siteServerGuids = GetSiteServerGuidsInSubnet(subnetGuid, includeEncompassedSubnets);

            return Brareza.NS.ItemManagement.Item.GetItems<ComputerResource>(siteServerGuids);
        }
        #endregion GetSiteServer

        #region GetSiteService

        /// <summary>
        /// Gets the guids of the site services for which the site server hosts.
        /// </summary>
        /// <param name="siteServerGuid">The resource's guid to examine.</param>
        /// <returns>A list of site service guids for which the site
        /// server hosts.</returns>
        public static IList<Guid> GetSiteServiceGuidsByComputer(Guid siteServerGuid)
        {
            ISet<Guid> siteServicesGuids = SiteServiceRelationCache.GetSiteServicesByComputer(siteServerGuid);

            if (siteServicesGuids.IsNullOrEmpty())
                return new List<Guid>();

            return GetFilteredResourceGuids(siteServicesGuids);
        }

        /// <summary>
        /// Gets the site services for which the site server hosts.
        /// </summary>
        /// <param name="siteServerGuid">The resource's guid to examine.</param>
        /// <returns>A list of site services for which the site
        /// server hosts.</returns>
        public static IList<SiteServiceResource> GetSiteServicesByComputer(Guid siteServerGuid)
        {
            ISet<Guid> siteServicesGuids = SiteServiceRelationCache.GetSiteServicesByComputer(siteServerGuid);

            if (siteServicesGuids.IsNullOrEmpty())
                return new List<SiteServiceResource>();

            return GetFilteredResources<SiteServiceResource>(siteServicesGuids);
        }

        #endregion GetSiteService

        #region GetResourceTargets
        /// <summary>
        /// Gets the site's manually assigned targets.
        /// </summary>
        /// <param name="siteGuid">The site's guid.</param>
        /// <returns>The list of manually assigned targets.</returns>
        public static IList<ResourceTarget> GetResourceTargetsManuallyAssignedToSite(Guid siteGuid)
        {
            IEnumerable<Guid> targetGuids = SiteServiceRelationCache.GetResourceTargetsManuallyAssignedToSite( siteGuid );

            if ( targetGuids.IsNullOrEmpty() )
                return new List<ResourceTarget>();
            
            return Brareza.NS.ItemManagement.Item.GetItems< ResourceTarget >( targetGuids );
        }

        /// <summary>
        /// Gets the site server's manually assigned targets.
        /// </summary>
        /// <param name="siteServerGuid">The site server's guid.</param>
        /// <returns>The list of manually assigned targets.</returns>
        public static IList<ResourceTarget> GetResourceTargetsManuallyAssignedToSiteServer(Guid siteServerGuid)
        {
            //get guids of all previously assigned targets
            IEnumerable<Guid> targetGuids = SiteServiceRelationCache.GetResourceTargetsManuallyAssignedToSiteServer(siteServerGuid);

            if (targetGuids.IsNullOrEmpty())
                return new List<ResourceTarget>();
            
            return Brareza.NS.ItemManagement.Item.GetItems<ResourceTarget>(targetGuids);
        }
        #endregion GetResourceTargets

        #region Utilities

        /// <summary>
        /// Returns loaded resources of type T that the user is scoped to and may read. A null guid
        /// collection throws. An empty one returns an empty list without a scope query.
        /// </summary>
        private static IList<T> GetFilteredResources<T>( ICollection<Guid> resourceGuids ) where T : Resource
        {
            if (resourceGuids == null)
                throw new ArgumentNullException("resourceGuids");

            if (resourceGuids.Count == 0)
                return new List<T>();

            // Scope filtering comes first and the read-permission check runs per resource. Only
            // items that are both of type T and readable are returned. The list is sorted by item
            // name, so callers get a stable, name-ordered list.
            IResourceList scopedResources = ScopeHelper.FilterResources(resourceGuids);

            IList<T> valid = new List<T>(scopedResources.Count);
            foreach(Resource resource in scopedResources)
            {
                if(resource is T && resource.CanRead())
                {
                    valid.Add((T)resource);
                }
            }

            ListHelper.Sort<T>( valid, Comparisons.ConvertThenCompare<T,string>( new Converter<T, string>( Item.GetName ) ) );

            return valid;
        }

        /// <summary>
        /// Returns guids the user is scoped to and holds Read on. The result order follows the set
        /// returned by SecurityCache.Demand and is not sorted, unlike GetFilteredResources.
        /// </summary>
        private static IList<Guid> GetFilteredResourceGuids( ICollection<Guid> resourceGuids )
        {
            if ( resourceGuids == null )
                throw new ArgumentNullException( "resourceGuids" );
            
            IResourceList scopedResources = ScopeHelper.FilterResources(resourceGuids);
            if (scopedResources == null || scopedResources.Count == 0)
                return new List<Guid>();
                        
            ISet<Guid> permission = new Set<Guid>();
            permission.Add(SecurityPermissionConstant.Read);

            ISet<Guid> scopedGuids = new Set<Guid>(scopedResources.Count);
            scopedGuids.AddRange(scopedResources.Keys);
            // Demand returns the subset of scopedGuids for which the Read permission is granted.
            // It replaces the set rather than changing it in place.
            scopedGuids = SecurityCache.Demand(scopedGuids, permission);

            IList<Guid> retVal = new List<Guid>();
            foreach(Guid guid in scopedGuids)
                retVal.Add( guid );

            return retVal;
        }

        /// <summary>
        /// Filter resource guids through an existing IResourceList.
        /// </summary>
        /// <param name="resourceGuids">The list of resource guids.</param>
        /// <param name="preloadedUserResourceGuids">The preloaded resource list from the ScopeHelper.</param>
        /// <returns>The filtered list of resource guids from <paramref name="resourceGuids"/>.</returns>
        /// <remarks>This method is used like a factored out method from the 
        /// GetFilteredResourceGuids(ICollection&lt;Guid&gt;) to chain
        /// filters on the same trustee scoped list to limit the number of queries run
        /// against the database</remarks>
        private static IList<Guid> GetFilteredResourceGuids( ICollection<Guid> resourceGuids, IResourceList preloadedUserResourceGuids )
        {
            if (resourceGuids == null)
                throw new ArgumentNullException("resourceGuids");

            if (preloadedUserResourceGuids == null)
                throw new ArgumentNullException("preloadedUserResourceGuids");

            IList<Guid> filteredVersion = new List<Guid>(resourceGuids.Count);
            foreach (Guid guid in resourceGuids)
            {
                if (preloadedUserResourceGuids.ContainsKey(guid))
                {
                    filteredVersion.Add(guid);
                }
            }

            return filteredVersion;
        }

        /// <summary>
        /// Loads the user's subnet scope once, then delegates. Subnets outside scope are skipped,
        /// but their in-scope descendants can still be returned.
        /// </summary>
        private static IList<Guid> GetFilteredSubnetGuids( IList<SubnetHierarchyNode> subnetNodes, Guid siteGuid, bool includeEncompassed )
        {
            if (subnetNodes == null)
                throw new ArgumentNullException("subnetNodes");

            if (subnetNodes.Count == 0)
                return new List<Guid>();

            IResourceList scopedResources = ScopeHelper.GetTrusteeResourcesByResourceType(SubnetResource.SubnetResourceTypeGuid);

            return GetFilteredSubnetGuids(subnetNodes, siteGuid, scopedResources, includeEncompassed);
        }

        private static IList<Guid> GetFilteredSubnetGuids(IList<SubnetHierarchyNode> subnetNodes, Guid siteGuid, IResourceList usersScopedResources, bool includeEncompassed)
        {
            if (subnetNodes == null)
                throw new ArgumentNullException("subnetNodes");

            if (subnetNodes.Count == 0)
                return new List<Guid>();

            
            ISet<Guid> filteredGuids = new Set<Guid>();

            foreach (SubnetHierarchyNode rootNode in subnetNodes)
            {
                if (rootNode != null)
                {
                    FilterSubnetAndChildrenRecursive(rootNode, filteredGuids, siteGuid, includeEncompassed, usersScopedResources);
                }
            }

            return new List<Guid>(filteredGuids);
        }

        /// <summary>
        /// Resolves each guid to its hierarchy node and skips guids with no node. The recursive
        /// filter then walks those nodes against the given scope list.
        /// </summary>
        private static IList<Guid> GetFilteredSubnetGuids( ICollection<Guid> subnetGuids, Guid siteGuid, IResourceList usersScopedResources, bool includeEncompassed )
        {
            if (subnetGuids == null)
                throw new ArgumentNullException("subnetGuids");

            if (subnetGuids.Count == 0)
                return new List<Guid>();

            IList<SubnetHierarchyNode> rootHierarchy = new List<SubnetHierarchyNode>();
            SubnetHierarchyNode rootNode;

            foreach (Guid subnetGuid in subnetGuids)
            {
                rootNode = SiteSubnetRelationCache.GetSubnetHierarchy(subnetGuid);
                if (rootNode != null)
                    rootHierarchy.Add(rootNode);
            }

            return GetFilteredSubnetGuids(rootHierarchy, siteGuid, usersScopedResources, includeEncompassed);
        }

        /// <summary>
        /// This does the same as the overload above, but it fetches the user's subnet scope itself.
        /// That costs one scope query per call.
        /// </summary>
        private static IList<Guid> GetFilteredSubnetGuids( ICollection<Guid> subnetGuids, Guid siteGuid, bool includeEncompassed )
        {
            if ( subnetGuids == null )
                throw new ArgumentNullException( "subnetGuids" );

            if ( subnetGuids.Count == 0 )
                return new List<Guid>();

            IResourceList scopedResources = ScopeHelper.GetTrusteeResourcesByResourceType(SubnetResource.SubnetResourceTypeGuid);

            IList<SubnetHierarchyNode> rootHierarchy = new List<SubnetHierarchyNode>();
            SubnetHierarchyNode rootNode;

            foreach (Guid subnetGuid in subnetGuids)
            {
                rootNode = SiteSubnetRelationCache.GetSubnetHierarchy(subnetGuid);
                if (rootNode != null)
                    rootHierarchy.Add(rootNode);
            }

            return GetFilteredSubnetGuids(rootHierarchy, siteGuid, scopedResources, includeEncompassed );
        }

        /// <summary>
        /// Filters subnets into a List that the sites can serve based on the rules of the
        /// Site architecture.  All passed in nodes will be evaluated if they should be allowed into
        /// the targetResult list.  The method will recursively walk the node's children and determine
        /// if they belong in the result list with the rules of site serving.
        /// </summary>
        /// <param name="subnetNode">A subnet node to inspect.</param>
        /// <param name="resultTarget">A set of guids to target for adding.</param>
        /// <param name="siteGuid">The site the the administrator is viewing.</param>
        /// <param name="includeEncompassed">Indicates if the function should continue to recurse.</param>
        /// <param name="usersScopedResources">The functions scoped resources.</param>
        private static void FilterSubnetAndChildrenRecursive( SubnetHierarchyNode subnetNode, ISet<Guid> resultTarget, Guid siteGuid, bool includeEncompassed, IResourceList usersScopedResources )
        {
            if (subnetNode == null)
                throw new ArgumentNullException("subnetNode");

            if (resultTarget == null)
                throw new ArgumentNullException("resultTarget");

            if (usersScopedResources == null)
                throw new ArgumentNullException("usersScopedResources");

            // Guid.Empty stands for the hierarchy root in GetAllSubnetGuids. It must never reach
            // here as a real subnet, or it would be reported as one.
            if (subnetNode.ItemGuid == Guid.Empty)
                throw new ArgumentException("subnetNode.ItemGuid is empty", "subnetNode");

            Guid currentSubnetGuid = subnetNode.ItemGuid;

            //The subnet is already being reported..
            if (resultTarget.Contains(currentSubnetGuid))
                return;

            //The subnet is already assigned to a site..
            Guid subnetSiteGuid = SiteSubnetRelationCache.GetSiteAssignmentForSubnet(currentSubnetGuid);
            // Drop the subnet and its whole subtree when it is assigned to a different site. The
            // check applies only when both guids are non-empty. When siteGuid is Guid.Empty, as in
            // GetAllSubnetGuids, subnets assigned to any site stay in.
            if (
                subnetSiteGuid != Guid.Empty &&     //and it's to a site
                siteGuid != Guid.Empty &&           //and we expect a site (pass in in)
                subnetSiteGuid != siteGuid          //doesn't match the current site
                )       
                return;

            // Default to true so that nothing is pruned when no scope list applies. The null check
            // below can never be false, because a null list already threw above.
            bool foundInScope = true;
            
            #region check scopedResources can prune
            if (usersScopedResources != null)
            {
                if (!usersScopedResources.ContainsKey(currentSubnetGuid))
                    foundInScope = false;
            }
            #endregion check scopedResources can prune

            if (foundInScope)
                resultTarget.Add(currentSubnetGuid);

            //
            //Encompassing means that a subnet is within the subnet above it
            //in the subnet tree
            //
            if ( includeEncompassed || !foundInScope )
            {
                //walk the subnet's children
                foreach (SubnetHierarchyNode childNode in subnetNode.Children)
                {
                    FilterSubnetAndChildrenRecursive(childNode, resultTarget, siteGuid, includeEncompassed, usersScopedResources);
                }
            }
        }
        #endregion Utilities

        #region GridData
        public static GridData GetSitesGridData( ICollection<Guid> sites )
        {
            return GetSitesGridData(sites, Guid.Empty);
        }

        /// <summary>
        /// Gets the site grid data populated with the sites defined by the guids.
        /// </summary>
        /// <param name="sites">The sites guids to include in the grid data.</param>
        /// <returns>The populated grid data.</returns>
        public static GridData GetSitesGridData( ICollection<Guid> sites, Guid siteServer )
        {
            if ( sites == null )
                throw new ArgumentNullException( "sites" );

            using ( CodeProfiler profiler = CodeProfiler.StartProfiling("UserData", "GetSitesGridData") )
            {
                CodeProfiler.AttachFunctionParameter(profiler, "Count", ((sites == null) ? -1 : sites.Count));

                DataTable table = new DataTable("Sites");
                table.Columns.Add("Guid", typeof(Guid));
                table.Columns.Add("Site", typeof(string));
                table.Columns.Add("Subnets", typeof(int));
                table.Columns.Add("SiteServers", typeof(int));

                // The column type depends on the mode. With no siteServer it holds a count of
                // manually assigned servers. With a siteServer it holds whether that server is
                // manually assigned to each site.
                if (siteServer == Guid.Empty)
                    table.Columns.Add("ManuallyAssigned",typeof(int));
                else
                    table.Columns.Add("ManuallyAssigned",typeof(bool));

                IList<DelayLoadIItem<SiteResource>> items = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<SiteResource>(
                                                                sites, true);
                SortItems(items);

                ISet< Guid > permission = new Set< Guid >();
                permission.Add(SecurityPermissionConstant.Read);

                IResourceList scopedResources = ScopeHelper.GetTrusteeResourcesByResourceType(SubnetResource.SubnetResourceTypeGuid);

                foreach(DelayLoadIItem<SiteResource> site in items)
                {
                    #region number of manually assigned site servers to this site
                    bool isAssigned = false;
                    int numManuallyAssigned = 0;

                    ISet< Guid > manuallyAssigned = SiteServiceRelationCache.GetSiteServersManuallyAssignedToSite(site.Guid);
                    if ( manuallyAssigned != null && manuallyAssigned.Count != 0 )
                    {
                        // Membership is checked before the Read demand. A server the user cannot
                        // read still marks the site as assigned, while the count below includes
                        // only readable servers.
                        if ( manuallyAssigned.Contains( siteServer ) )
                            isAssigned = true;

                        manuallyAssigned = SecurityCache.Demand(manuallyAssigned, permission);
                        numManuallyAssigned = manuallyAssigned.Count;
                    }
                    #endregion

                    #region number of site servers by site/auto encompass+manual 
                    // This starts from the readable manual count, which stands when no servers
                    // fall in the site's subnets. Otherwise the count is the size of the union, so
                    // a server both auto- and manually assigned counts once. For example, manual
                    // {A,B} plus auto {B,C} gives 3.
                    int numSiteServers = numManuallyAssigned;

                    //  site server   auto      +         manual
                    ISet< Guid > siteServers = SiteServiceRelationCache.GetSiteServersInSite(site.Guid);
                    if ( siteServers != null && siteServers.Count > 0 )
                    {
                        ISet< Guid > unionSiteServers = new Set<Guid>();

                        siteServers = SecurityCache.Demand( siteServers, permission );
                        if ( manuallyAssigned != null )
                            unionSiteServers.AddRange( manuallyAssigned );
                        unionSiteServers.AddRange( siteServers );
                        numSiteServers = unionSiteServers.Count;
                    }
                    #endregion

                    DataRow row = table.NewRow();
                    row[0] = site.Guid;
                    row[1] = site.Name;
                    // The subnet count includes encompassed subnets and uses the scope list loaded
                    // once before the loop.
                    row[2] = GetSubnetGuidsAssignedToSite(site.Guid, scopedResources, true).Count;
                    row[3] = numSiteServers;
                    
                    if (siteServer == Guid.Empty)
                        row[4] = numManuallyAssigned;
                    else
                        row[4] = isAssigned;

                    table.Rows.Add(row);
                }
                table.AcceptChanges();

                return CreateGridData(table);
            }
        }

        /// <summary>
        /// Gets the site servers grid data populated with the servers defined by the guids.
        /// </summary>
        /// <param name="servers">The servers guids to include in the grid data.</param>
        /// <returns>The populated grid data.</returns>
        public static GridData GetSiteServersGridData( ICollection<Guid> servers, Guid siteGuid )
        {
            if ( servers == null )
                throw new ArgumentNullException( "servers" );

            using ( CodeProfiler profiler = CodeProfiler.StartProfiling("UserData", "GetSiteServersGridData") )
            {
                CodeProfiler.AttachFunctionParameter(profiler, "Count", servers.Count);
                bool siteSelected = siteGuid != Guid.Empty;
                DataTable table = new DataTable("SiteServers");
                table.Columns.Add("Guid", typeof(Guid));
                table.Columns.Add("Name", typeof(string));
                table.Columns.Add("Domain", typeof(string));
                table.Columns.Add("IPAddress", typeof(string));
                table.Columns.Add("SiteServices", typeof(int));
                table.Columns.Add("ManuallyAssigned", typeof(bool));

                // An empty server list must return before the query is built, because an "in ()"
                // clause would be invalid SQL.
                if (servers.Count == 0)
                    return CreateGridData(table);   
 
                using (DatabaseContext context = DatabaseContext.GetContext())
                {
                    // SiteServices and ManuallyAssigned are returned as 0 placeholders, so the
                    // Fill-created columns line up with the table's columns. Both are overwritten
                    // per row below. Rows arrive ordered by name from the query.
                    string query = "select [Guid],[Name],[Domain],[IP Address] AS [IPAddress],0 AS [SiteServices], 0 AS [ManuallyAssigned] from vComputer\r\n" +
                                "                                where Guid in (" + Escaping.EscapeListForSql(servers) + ") order by [Name]";

                    using (SqlDataAdapter sqlAdapter = (SqlDataAdapter)context.CreateDataAdapter(query))
                    {
                        sqlAdapter.Fill(table);
                    }
                }

                ISet<Guid> siteServers = null;
                if ( siteSelected )
                    siteServers = SiteServiceRelationCache.GetSiteServersManuallyAssignedToSite( siteGuid );
                IResourceList scopedServices = ScopeHelper.GetTrusteeResourcesByResourceType(SiteServiceResource.SiteServiceResourceTypeGuid);

                foreach (DataRow row in table.Rows)
                {
                    Guid guid = (Guid)row[0];
                    ISet<Guid> originalSiteServices = SiteServiceRelationCache.GetSiteServicesByComputer(guid);
                    IList<Guid> siteServices = GetFilteredResourceGuids(originalSiteServices, scopedServices);

                    // A server with no scoped services keeps the 0 from the query.
                    if (siteServices.Count != 0)
                        row[4] = siteServices.Count;

                    // This is false when no site is selected or the site has no manual
                    // assignments. The column is also hidden in that case.
                    row[5] = (siteSelected && siteServers != null && siteServers[guid]);
                }                
                table.AcceptChanges();

                GridData targetData = CreateGridData(table);

                targetData.SetColumnVisible("ManuallyAssigned", siteSelected);

                return targetData;
            }
        }

        public static GridData GetResourceTargetsGridData( IList<ResourceTarget> resourceTargets )
        {
            using ( CodeProfiler profiler = CodeProfiler.StartProfiling("UserData", "GetSiteResourceTargetsGridData") )
            {
                // A null or empty input becomes an empty list, so the grid is still built with its
                // columns.
                if (resourceTargets.IsNullOrEmpty())
                    resourceTargets = new List<ResourceTarget>();

                SortItems(resourceTargets);

                CodeProfiler.AttachFunctionParameter(profiler, "Count", resourceTargets.Count);

                DataTable table = new DataTable("ResourceTargets");
                table.Columns.Add("Guid", typeof(Guid));
                table.Columns.Add("Name", typeof(string));
                
                foreach( ResourceTarget target in resourceTargets )
                {
                    DataRow row = table.NewRow();
                    row[0] = target.Guid;
                    row[1] = target.Name;
                    table.Rows.Add(row);
                }
                table.AcceptChanges();
                
                return CreateGridData(table);
            }
        }

        /// <summary>
        /// Gets the subnets grid data populated with the subnets defined by the guids.
        /// </summary>
        /// <param name="subnets">The subnet guids to include in the grid data.</param>
        /// <returns>The populated grid data.</returns>
        public static GridData GetSubnetGridData( ICollection<Guid> subnets )
        {
            if ( subnets == null )
                throw new ArgumentNullException( "subnets" );


            using ( CodeProfiler profiler = CodeProfiler.StartProfiling("UserData", "GetSubnetGridData") )
            {
                CodeProfiler.AttachFunctionParameter(profiler, "Count", subnets.Count);
                
                DataTable table = new DataTable("Subnets");
                table.Columns.Add("Guid", typeof(Guid));
                table.Columns.Add("Subnet", typeof(string));
                table.Columns.Add("Site", typeof(string));
                table.Columns.Add("SiteServers",typeof(int));
                table.Columns.Add("Encompassed", typeof(bool));
            

                if (Brareza.Common.Collections.Generic.ListHelper.IsNullOrEmpty(subnets))
                    return CreateGridData(table);

                //first populate datatable attributes that we can
                IList<DelayLoadIItem<SubnetResource>> delayItems 
                    = DelayLoadItemHelper.GetDelayLoadIItemsByGuid< SubnetResource >(subnets,true);
                SortItems(delayItems);

                ISet< Guid > siteGuids = new Set< Guid >(GetAllSiteGuids());

                foreach(DelayLoadIItem<SubnetResource> item in delayItems)
                {
                    #region site participation
                    Guid participatingSiteGuid = SiteSubnetRelationCache.GetSiteParticipationForSubnet( item.Guid );

                    string sitename = string.Empty;
                    if ( participatingSiteGuid != Guid.Empty )
                    {
                        // The site name is shown only when the user may see that site. Otherwise a
                        // placeholder is shown, so the site's existence is still indicated without
                        // revealing its name.
                        if (siteGuids[participatingSiteGuid])
                            sitename = Item.GetName(participatingSiteGuid);
                        else //protect the site name
                            sitename = "***";
                    }
                    #endregion site participation

                    #region encompassed
                    // A subnet counts as encompassed when it takes part in a site but has no
                    // direct assignment of its own. That means it belongs to the site only through
                    // a containing subnet.
                    bool encompassed = false;
                    if ( participatingSiteGuid != Guid.Empty )
                    {
                        Guid assignedSiteGuid = SiteSubnetRelationCache.GetSiteAssignmentForSubnet( item.Guid );
                        if ( assignedSiteGuid == Guid.Empty )
                            encompassed = true;
                    }
                    #endregion encompassed

                    #region siteservers
                    ICollection< Guid > siteServers =  SiteServiceRelationCache.GetSiteServersInSubnet(item.Guid);
                    // The server count is filtered only when non-empty, which avoids a scope query
                    // for empty sets. The collection is used without a null check.
                    if( siteServers.Count > 0)
                        siteServers = GetFilteredResourceGuids(siteServers);
                    #endregion siteservers

                    DataRow row = table.NewRow();
                    row[0] = item.Guid;
                    row[1] = item.Name;
                    row[2] = sitename;
                    row[3] = siteServers.Count;
                    row[4] = encompassed;
                    table.Rows.Add(row);
                }
                table.AcceptChanges();

                return CreateGridData(table);;
            }
        }

        /// <summary>
        /// Every grid is keyed and hidden on the Guid column. Each column's header is looked up
        /// under the resource key "col" plus its column name, for example "colSiteServers".
        /// </summary>
        private static GridData CreateGridData(DataTable table)
        {            
            GridData grid = new GridData(table);
            grid.DataKeyField = "Guid";           
            grid.SetColumnVisible("Guid", false);            
            grid.ShowBoolsAsCheckboxes = true;

            BrarezaResourceManager m = ResMgr;
            foreach (DataColumn col in grid.GetGridData().Columns)
            {
                string key = "col" + col.ColumnName;
                string name = m.GetString(key);
                grid.SetLocalizedColumnName(col.ColumnName, name);
            }

            return grid;
        }
        #endregion GridData

        #region Utility Functions

        /// <summary>
        /// A method for sorting DelayLoadIItems. The method will
        /// lazy load the Item properties and then sort the list.
        /// </summary>
        /// <typeparam name="T">An implementor of IItem.</typeparam>
        /// <param name="items">The items to sort.</param>
        private static void SortItems<T>( IList<DelayLoadIItem<T>> items ) where T : IItem
        {
            ListHelper.Sort( items, Comparisons.ConvertThenCompare<DelayLoadIItem<T>, string>( item => item.Name ) );
        }
        private static void SortItems<T>( IList<T> items ) where T : IItem
        {
            Converter<T, string> conv = delegate(T iitem)
            {
                return iitem.Name;
            };
            Comparison<T> comp = Comparisons.ConvertThenCompare<T, string>(conv);
            ListHelper.Sort<T>(items, comp);
        }
        #endregion Utility Functions   

        /// <summary>
        /// The resource manager for localized strings.
        /// </summary>
        private static BrarezaResourceManager ResMgr
        {
            get
            {
                // Resolves the "Localized" resource type in this class's namespace. A new manager
                // is built on every access.
                return new BrarezaResourceManager(Type.GetType(MethodBase.GetCurrentMethod().ReflectedType.Namespace + ".Localized"));
            }
        }
    }
}
