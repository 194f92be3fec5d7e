using System.Collections.Generic;
using System.Net;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.SiteServer.Resources;
using Brareza.NS.Security.Authentication;
using Brareza.Resource.StandardResources;

namespace Brareza.NS.StandardItems.SiteServer
{
    using Brareza.Common.Collections.Generic;
    /// <summary>
    /// Locates site service resources.
    /// </summary>
    /// <remarks>
    /// NS does not throw NotFoundExceptions if the item is not found for any SiteServiceResource, rather null
    /// is returned.
    /// </remarks>
    public static class SiteServiceLocator
    {
        #region GetSiteServicesForAddresses

        /// <summary>
        /// Gets the site services for target ipAddresses.
        /// </summary>
        /// <param name="ipAddresses"></param>
        /// <param name="siteServiceType"></param>
        /// <returns></returns>
        public static SiteServiceResource[] GetSiteServicesForAddresses(IEnumerable<IPAddress> ipAddresses, SiteServiceController siteServiceType)
        {
            // The resulting array has one slot per distinct id, so duplicates across addresses
            // collapse to a single resource.
            return ConvertSiteServiceIdsToResources(GetSiteServiceIdsForAddresses(ipAddresses, siteServiceType));
        }

        private static ISet<System.Guid> GetSiteServiceIdsForAddresses(IEnumerable<IPAddress> addresses, SiteServiceController siteServiceType)
        {
            // When any site exists, lookup goes by closest site and subnets are ignored entirely;
            // subnet matching is used only when no sites are defined.
            if (SiteSubnetRelationCache.SitesExist)
                return GetSiteServiceIdsForAddressesBySite(addresses, siteServiceType);
            else
                return GetSiteServiceIdsForAddressesBySubnet(addresses, siteServiceType);
        }

        #endregion GetSiteServicesForAddresses

        #region GetSiteServicesForAddressesBySite

        public static SiteServiceResource[] GetSiteServicesForAddressesBySite(IEnumerable<IPAddress> ipAddresses, SiteServiceController siteServiceType)
        {
            ISet<System.Guid> siteServiceIds = GetSiteServiceIdsForAddressesBySite(ipAddresses, siteServiceType);
            return ConvertSiteServiceIdsToResources(siteServiceIds);
        }

        public static ISet<System.Guid> GetSiteServiceIdsForAddressesBySite(IEnumerable<IPAddress> ipAddresses, SiteServiceController siteServiceType)
        {
            // Several addresses can map to the same site; the set returned here keeps each site
            // once.
            ISet<System.Guid> sites = SiteSubnetRelationCache.GetClosestSitesForAddresses(ipAddresses);
            ISet<System.Guid> siteServices = GetSiteServiceIdsForSites(sites, siteServiceType);
            return siteServices;
        }

        public static ISet<System.Guid> GetSiteServiceIdsForSites(IEnumerable<System.Guid> sites, SiteServiceController siteServiceType)
        {
            // A set is used so a service found both in a site and by manual assignment to that
            // site is returned once.
            Set<System.Guid> siteServices = new Set<System.Guid>();
            foreach (System.Guid site in sites)
            {
                siteServices.AddRange(SiteServiceRelationCache.GetSiteServicesInSite(site, siteServiceType));
                // Manual assignments to a site are added alongside services physically in the
                // site, not instead of them.
                siteServices.AddRange(SiteServiceRelationCache.GetSiteServicesManuallyAssignedToSite(site, siteServiceType));
            }
            return siteServices;
        }

        #endregion GetSiteServicesForAddressesBySite

        #region GetSiteServicesForAddressesBySubnet

        public static SiteServiceResource[] GetSiteServicesForAddressesBySubnet(IEnumerable<IPAddress> ipAddresses, SiteServiceController siteServiceType)
        {
            ISet<System.Guid> siteServiceIds = GetSiteServiceIdsForAddressesBySubnet(ipAddresses, siteServiceType);
            return ConvertSiteServiceIdsToResources(siteServiceIds);
        }

        public static ISet<System.Guid> GetSiteServiceIdsForAddressesBySubnet(IEnumerable<IPAddress> ipAddresses, SiteServiceController siteServiceType)
        {
            Set<System.Guid> siteServices = new Set<System.Guid>();
            // Services are collected per subnet only; no site or manual assignment is consulted on
            // this path.
            foreach (System.Guid subnet in SiteSubnetRelationCache.GetSubnetsForAddresses(ipAddresses))
            {
                siteServices.AddRange(SiteServiceRelationCache.GetSiteServicesInSubnet(subnet, siteServiceType));
            }
            return siteServices;
        }
        #endregion GetSiteServicesForAddressesBySubnet

        private static SiteServiceResource[] ConvertSiteServiceIdsToResources(ICollection<System.Guid> siteServiceIds)
        {
            // Sized from Count before iterating, so the collection must not change while being
            // converted.
            SiteServiceResource[] siteServices = new SiteServiceResource[siteServiceIds.Count];
            int index = 0;
            foreach (System.Guid siteServiceId in siteServiceIds)
            {
                // The cast assumes every id belongs to a SiteServiceResource; per the class
                // remarks a missing item yields null, so the array may hold null entries.
                siteServices[index] = (SiteServiceResource)Item.GetItem(siteServiceId);
                ++index;
            }
            return siteServices;
        }

        #region GetSiteServicesByManualAssignment

        /// <summary>
        /// Gets all manually assigned site services for this machine and the site.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="siteServiceType"></param>
        /// <returns></returns>
        public static SiteServiceResource[] GetSiteServicesByManualAssignment(System.Guid resourceId, SiteServiceController siteServiceType)
        {
            return ConvertSiteServiceIdsToResources(GetSiteServiceIdsByManualAssignment(resourceId, siteServiceType));
        }

        /// <summary>
        /// Gets all manually assigned site service ids for this machine and the site.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="siteServiceType"></param>
        /// <returns></returns>
        public static ISet<System.Guid> GetSiteServiceIdsByManualAssignment(System.Guid resourceId, SiteServiceController siteServiceType)
        {
            Set<System.Guid> assignedSiteServices = new Set<System.Guid>();
            assignedSiteServices.AddRange(SiteServiceRelationCache.GetSiteServicesForResourceTargetAssignedMachine(resourceId, siteServiceType));
            // Services of every site the machine is assigned to are merged with services assigned
            // to the machine directly.
            assignedSiteServices.AddRange(GetSiteServiceIdsForSites(SiteServiceRelationCache.GetSitesForResourceTargetAssignedMachine(resourceId), siteServiceType));
            return assignedSiteServices;
        }
        #endregion GetSiteServicesByManualAssignment

        /// <summary>
        /// Gets the site server names for computer.
        /// </summary>
        /// <param name="resourceId">The resource id.</param>
        /// <param name="ipAddresses">The ip addresses.</param>
        /// <param name="siteServiceType">Type of the site service.</param>
        /// <returns></returns>
        public static ISet<string> GetSiteServerNames(System.Guid resourceId, ISet<IPAddress> ipAddresses, SiteServiceController siteServiceType)
        {
            // IPAddresses is an advanced data item and is not present on pure resources so it must be used last.
            ISet<System.Guid> siteServices = GetSiteServiceIdsByManualAssignment(resourceId, siteServiceType);
            // Address-based lookup is a fallback only: any manual assignment, direct or by site,
            // suppresses it completely.
            if (ListHelper.IsNullOrEmpty(siteServices))
                siteServices = GetSiteServiceIdsForAddresses(ipAddresses, siteServiceType);

            // Several services can share one computer, so converting to computers first avoids
            // duplicate server names.
            ISet<System.Guid> computers = SiteServiceRelationCache.ConvertSiteServicesToComputers(siteServices);
            Set<string> serverNames = new Set<string>();
            string serverName;
            foreach (System.Guid computer in computers)
            {
                serverName = SiteServiceRelationCache.GetSitesServerName(computer);
                // Computers with no server name are skipped rather than adding an empty entry.
                if (!string.IsNullOrEmpty(serverName))
                    serverNames.Add(serverName);
            }
            return serverNames;
        }

        // The computers hosting the machine's site services with their server names: the manually assigned ones, else those found by the machine's addresses; computers without a name are left out.
        public static IEnumerable<KeyValuePair<System.Guid, string>> GetSiteServers(System.Guid resourceId, ISet<IPAddress> ipAddresses, SiteServiceController siteServiceType)
        {
            ISet<System.Guid> siteServices = GetSiteServiceIdsByManualAssignment(resourceId, siteServiceType);
            if (ListHelper.IsNullOrEmpty(siteServices))
                siteServices = GetSiteServiceIdsForAddresses(ipAddresses, siteServiceType);
            return ToNamedComputers(siteServices);
        }

        // The servers of an agent on the internet: only those assigned to it (directly or by site), never by its addresses.
        public static IEnumerable<KeyValuePair<System.Guid, string>> GetSiteServersForInternet(System.Guid resourceId, SiteServiceController siteServiceType)
        {
            return ToNamedComputers(GetSiteServiceIdsByManualAssignment(resourceId, siteServiceType));
        }

        private static IEnumerable<KeyValuePair<System.Guid, string>> ToNamedComputers(ISet<System.Guid> siteServices)
        {
            foreach (System.Guid computer in SiteServiceRelationCache.ConvertSiteServicesToComputers(siteServices))
            {
                string serverName = SiteServiceRelationCache.GetSitesServerName(computer);
                if (!string.IsNullOrEmpty(serverName))
                    yield return new KeyValuePair<System.Guid, string>(computer, serverName);
            }
        }
    }
}
