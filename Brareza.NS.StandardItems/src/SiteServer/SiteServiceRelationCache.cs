/*
 * Keeps in-memory lookups between site services, the servers hosting them, their resource types,
 * addresses and host names, the sites and subnets those addresses fall into, and manual site and
 * resource target assignments. Five DbTransactedSingletonCache snapshots are filled by Load
 * handlers attached in the static constructor. The site and subnet snapshots are derived from the
 * base site service snapshot plus SiteSubnetRelationCache, while the others come straight from
 * SiteServerDAL queries. Most set-returning queries read a snapshot through Get() and build a new
 * set, empty when a key is missing, though a few lookups throw for unknown ids. All five snapshots
 * are dropped together by LocalInvalidate, which runs on a five-minute timer, on site-subnet
 * invalidation, on a shared event from another channel member, and from Invalidate, which also
 * raises that event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brareza.Resource.StandardResources;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems.SiteServer.DataAccessLayer;
using Brareza.NS.Logging;
using System.Net;
using Brareza.NS.DataAccessLayer;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Common.Collections.Generic;
using Brareza.GroupCommunications.Constructs;
using Brareza.GroupCommunications;
using Brareza.NS.Configuration;
using Brareza.Common.Caching;
using Brareza.NS.Caching;
using Brareza.NS.Exceptions;
using Brareza.NS.Targeting;

namespace Brareza.NS.StandardItems.SiteServer
{
    using Brareza.Common.Collections.Generic;
    /// <summary>
    /// This class provides the site - site service relations. Use this instead of the normal relation 
    /// cache for faster access.
    /// </summary>
    public static class SiteServiceRelationCache
    {
        #region Private fields
        /// <summary>
        /// Five minutes (300000 ms), used as both the first due time and the period of the
        /// invalidation timer, so the first timed flush comes five minutes after the class
        /// initializes.
        /// </summary>
        private static int invalidateTime = 300000;
        /// <summary>
        /// Held in a static field so the timer stays referenced and is not garbage-collected. Timed
        /// invalidation is local only: it calls LocalInvalidate and never raises the shared event,
        /// so each process flushes on its own schedule.
        /// </summary>
        private static Timer invalidater = new Timer(InvalidateTimerCallback, null, invalidateTime, invalidateTime);

        /// <summary>
        /// One minute (60000 ms), used as both the first due time and the period of the statistics
        /// timer.
        /// </summary>
        private static int cacheStatTime = 60000;
        private static Timer cacheStatReporter = new Timer(CacheStatTimerCallback, null, cacheStatTime, cacheStatTime);

        public static readonly Guid SiteServerSiteManualAssignmentAssociationTypeGuid = new Guid("{5E8E3C61-A80C-4b0a-A228-DBF97607CEE4}");
        #endregion

        #region Timer callback
        /// <summary>
        /// Runs on a thread-pool thread; every exception is caught and logged because an unhandled
        /// exception in a timer callback ends the process.
        /// </summary>
        private static void InvalidateTimerCallback(object state)
        {
            try
            {
                // LocalInvalidate runs inside the using scope of ImpersonateAsSvc, so any
                // Invalidated handlers it raises also run within that scope.
                using (Impersonate.ImpersonateAsSvc())
                {
                    LocalInvalidate();
                }
            }
            catch (Exception exception)
            {
                EventLog.ReportException("Site-service relation cache failed to invalidate on timer.", exception);
            }
        }

        /// <summary>
        /// Writes one verbose log entry per cache, each labelled with the cache's name.
        /// </summary>
        private static void CacheStatTimerCallback(object state)
        {
            try
            {
                EventLog.ReportVerbose(siteServiceSiteCaches.FormatCacheStats("SiteServiceSiteCache"));
                EventLog.ReportVerbose(siteServiceManuallyAssignedCaches.FormatCacheStats("SiteServiceManuallyAssignedCache"));
                EventLog.ReportVerbose(siteServiceSubnetCaches.FormatCacheStats("SiteServiceSubnetCache"));
                EventLog.ReportVerbose(resourceTargetManuallyAssignedCaches.FormatCacheStats("ResourceTargetManuallyAssignedCache"));
                EventLog.ReportVerbose(siteServiceCaches.FormatCacheStats("SiteServiceCache"));
            }
            catch (Exception exception)
            {
                // Logging the failure can itself throw; the inner catch swallows that too, so
                // nothing escapes the timer callback.
                try
                {
                    EventLog.ReportException("Unexpected failure reporting cache statistics.", exception);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Reloading
        /// <summary>
        /// Site id to (resource type id to site service ids), derived from siteServiceCaches and
        /// site-subnet relations. All five caches take the same ten-second TimeSpan argument.
        /// </summary>
        private static DbTransactedSingletonCache<SiteServiceSiteCaches> siteServiceSiteCaches = new DbTransactedSingletonCache<SiteServiceSiteCaches>(TimeSpan.FromMilliseconds(10000));
        /// <summary>
        /// Manual site server to site assignments, kept in both directions.
        /// </summary>
        private static DbTransactedSingletonCache<SiteServiceManuallyAssignedCaches> siteServiceManuallyAssignedCaches = new DbTransactedSingletonCache<SiteServiceManuallyAssignedCaches>(TimeSpan.FromMilliseconds(10000));
        /// <summary>
        /// Subnet id to (resource type id to site service ids), derived the same way as the site
        /// snapshot.
        /// </summary>
        private static DbTransactedSingletonCache<SiteServiceSubnetCaches> siteServiceSubnetCaches = new DbTransactedSingletonCache<SiteServiceSubnetCaches>(TimeSpan.FromMilliseconds(10000));
        /// <summary>
        /// Manual resource target assignments to sites and to site servers, each kept in both
        /// directions.
        /// </summary>
        private static DbTransactedSingletonCache<ResourceTargetManualAssignmentCaches> resourceTargetManuallyAssignedCaches = new DbTransactedSingletonCache<ResourceTargetManualAssignmentCaches>(TimeSpan.FromMilliseconds(10000));
        /// <summary>
        /// Base snapshot of installed site services. The site and subnet loaders call its Get()
        /// while building their own data.
        /// </summary>
        private static DbTransactedSingletonCache<SiteServiceCaches> siteServiceCaches = new DbTransactedSingletonCache<SiteServiceCaches>(TimeSpan.FromMilliseconds(10000));

        /// <summary>
        /// Attaches each loader to its cache's Load event; these handlers are what fill LoadedData
        /// for every cache.
        /// </summary>
        static SiteServiceRelationCache()
        {
            siteServiceCaches.Load += LoadSiteServices;
            siteServiceManuallyAssignedCaches.Load += LoadSiteServersBySiteManuallyAssigned;
            siteServiceSiteCaches.Load += LoadSiteServicesBySite;
            siteServiceSubnetCaches.Load += LoadSiteServicesBySubnet;
            resourceTargetManuallyAssignedCaches.Load += LoadResourceTargetManualAssignments;
        }

        /// <summary>
        /// Holder for one snapshot; each loader assigns a new instance on every load rather than
        /// editing an existing one.
        /// </summary>
        private class SiteServiceSiteCaches
        {
            /// <summary>
            /// The outer key is a site id and the inner key a resource type id. A service whose
            /// server's addresses map to several closest sites appears under each of them.
            /// </summary>
            public Dictionary<Guid, MultiDictionary<Guid, Guid>> SiteServicesBySite;
        }

        private class SiteServiceManuallyAssignedCaches
        {
            /// <summary>
            /// Site id to manually assigned site server ids.
            /// </summary>
            public MultiDictionary<Guid, Guid> SiteServersBySiteManuallyAssigned;
            /// <summary>
            /// Reverse of the map above, site server id to site ids; both are filled from the same
            /// rows.
            /// </summary>
            public MultiDictionary<Guid, Guid> SitesBySiteServerManuallyAssigned;
        }

        private class SiteServiceSubnetCaches
        {
            /// <summary>
            /// The outer key is a subnet id and the inner key a resource type id, with site service
            /// ids as values; all-encompassing subnets are never keys.
            /// </summary>
            public Dictionary<Guid, MultiDictionary<Guid, Guid>> SiteServicesBySubnet;
        }

        private class ResourceTargetManualAssignmentCaches
        {
            /// <summary>
            /// These four maps hold two relations, each in both directions: resource target to
            /// site, and resource target to site server, filled from two separate queries.
            /// </summary>
            public MultiDictionary<Guid, Guid> ResourceTargetsBySiteManuallyAssigned;
            public MultiDictionary<Guid, Guid> SitesByResourceTargetManuallyAssigned;
            public MultiDictionary<Guid, Guid> ResourceTargetsBySiteServerManuallyAssigned;
            public MultiDictionary<Guid, Guid> SiteServersByResourceTargetManuallyAssigned;
        }

        private class SiteServiceCaches
        {
            /// <summary>
            /// Keyed by site server (computer) id, not by site service id, and holds only addresses
            /// that passed the load-time filter.
            /// </summary>
            public MultiDictionary<Guid, IPAddress> SiteServiceComputerIPs;
            /// <summary>
            /// Site service id to its hosting server id; its keys are exactly the loaded services,
            /// which is why GetAllSiteServices reads them.
            /// </summary>
            public Dictionary<Guid, Guid> SiteServiceComputers;
            /// <summary>
            /// Site service id to resource type id, with the same keys as SiteServiceComputers
            /// because both are added in the same step.
            /// </summary>
            public Dictionary<Guid, Guid> SiteServiceResourceTypes;
            /// <summary>
            /// Server id to the ids of the site services it hosts.
            /// </summary>
            public MultiDictionary<Guid, Guid> ComputerSiteServices;
            /// <summary>
            /// Resource type id to the ids of the site services of that type.
            /// </summary>
            public MultiDictionary<Guid, Guid> ResourceTypeSiteServices;
            /// <summary>
            /// Server id to host name; a server appears only if a usable name was found.
            /// </summary>
            public Dictionary<Guid, string> ComputerNames;
        }


        /// <summary>
        /// Flushes this process's caches, then raises the shared event so other channel members
        /// flush too. EnsureListening must run before Raise because it is what creates
        /// remoteInvalidation; without it the first call would use a null field.
        /// </summary>
        public static void Invalidate()
        {
            LocalInvalidate();
            EnsureListening();
            remoteInvalidation.Raise(EventArgs.Empty);
        }

        /// <summary>
        /// Raised by LocalInvalidate with a null sender after all five caches are dropped, whatever
        /// triggered it: the timer, Invalidate, a remote event or a site-subnet invalidation.
        /// </summary>
        public static event EventHandler Invalidated;

        /// <summary>
        /// Drops all five snapshots together; later Get() calls rebuild them through the Load
        /// handlers. It never raises the shared event, which keeps remote-triggered flushes from
        /// echoing back out.
        /// </summary>
        private static void LocalInvalidate()
        {
            siteServiceCaches.Invalidate();
            siteServiceManuallyAssignedCaches.Invalidate();
            siteServiceSiteCaches.Invalidate();
            siteServiceSubnetCaches.Invalidate();
            resourceTargetManuallyAssignedCaches.Invalidate();
            if (Invalidated != null)
                Invalidated(null, EventArgs.Empty);
        }

        private static SharedEvent<EventArgs> remoteInvalidation;
        private static object invalidLock = new object();
        /// <summary>
        /// Creates the shared event on the NS channel, named SiteServiceRelationCache, at most
        /// once. The null check is repeated inside the lock so two threads that both pass the first
        /// check cannot create two instances and attach the handler twice.
        /// </summary>
        private static void EnsureListening()
        {
            if (remoteInvalidation == null)
                lock (invalidLock)
                {
                    if (remoteInvalidation == null)
                    {
                        remoteInvalidation = new SharedEvent<EventArgs>(Server.GetNSChannel(), "SiteServiceRelationCache");
                        remoteInvalidation.Event += remoteInvalidation_Event;
                    }
                }
        }

        /// <summary>
        /// Ignores events this process raised itself, because Invalidate has already flushed
        /// locally before raising; events from any other address flush the local caches.
        /// </summary>
        private static void remoteInvalidation_Event(Address sender, EventArgs args)
        {
            if (!Server.GetNSChannel().LocalAddress.Equals(sender))
                LocalInvalidate();
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Looks up the site, then the type's resource type id within it; a missing site or a
        /// missing type yields an empty set.
        /// </summary>
        public static ISet<Guid> GetSiteServicesInSite(Guid siteId, SiteServiceController siteServiceType)
        {
            SiteServiceSiteCaches cache = siteServiceSiteCaches.Get();
            MultiDictionary<Guid, Guid> siteServices;
            if (cache.SiteServicesBySite.TryGetValue(siteId, out siteServices))
            {
                ISet<Guid> ssIDsOfType;
                if (siteServices.TryGetValue(siteServiceType.SiteServiceResourceTypeId, out ssIDsOfType))
                {
                    return new Set<Guid>(ssIDsOfType);
                }
            }
            return new Set<Guid>();
        }

        /// <summary>
        /// Maps the typed services found in the site to their hosting servers; several services on
        /// one server collapse to one id.
        /// </summary>
        public static ISet<Guid> GetSiteServersInSite(Guid siteId, SiteServiceController siteServiceType)
        {
            return ConvertSiteServicesToComputers(GetSiteServicesInSite(siteId, siteServiceType));
        }

        /// <summary>
        /// Unions the service ids across every resource type recorded for the site.
        /// </summary>
        public static ISet<Guid> GetSiteServicesInSite(Guid siteId)
        {
            SiteServiceSiteCaches cache = siteServiceSiteCaches.Get();
            MultiDictionary<Guid, Guid> siteServices;
            if (cache.SiteServicesBySite.TryGetValue(siteId, out siteServices))
            {
                Set<Guid> ssIDs = new Set<Guid>();
                foreach (KeyValuePair<Guid, ISet<Guid>> pair in siteServices)
                {
                    ssIDs.AddRange(pair.Value);
                }
                return ssIDs;
            }
            else
                return new Set<Guid>();
        }

        public static ISet<Guid> GetSiteServersInSite(Guid siteId)
        {
            return ConvertSiteServicesToComputers(GetSiteServicesInSite(siteId));
        }

        /// <summary>
        /// Resolves the service to its server and returns that server's manual site assignments.
        /// Throws if the service is not in the loaded snapshot, which includes services skipped at
        /// load because their resource type is not installed.
        /// </summary>
        public static ISet<Guid> GetSiteManualAssignmentsBySiteService(Guid siteServiceId)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();
            Guid siteServerId;
            if (cache.SiteServiceComputers.TryGetValue(siteServiceId, out siteServerId))
                return GetSiteManualAssignmentsByServer(siteServerId);

            throw new BrireRenException("Site service id specified is invalid.");
        }

        /// <summary>
        /// Returns an empty set when the server has no manual site assignment.
        /// </summary>
        public static ISet<Guid> GetSiteManualAssignmentsByServer(Guid siteServerId)
        {
            SiteServiceManuallyAssignedCaches cache = siteServiceManuallyAssignedCaches.Get();

            ISet<Guid> sites;
            if (cache.SitesBySiteServerManuallyAssigned.TryGetValue(siteServerId, out sites))
                return new Set<Guid>(sites);
            return new Set<Guid>();
        }

        /// <summary>
        /// Takes the servers manually assigned to the site and returns their services of the given
        /// type.
        /// </summary>
        public static ISet<Guid> GetSiteServicesManuallyAssignedToSite(Guid siteId, SiteServiceController siteServiceType)
        {
            return ConvertComputersToSiteServices(GetSiteServersManuallyAssignedToSite(siteId), siteServiceType);
        }

        public static ISet<Guid> GetSiteServicesManuallyAssignedToSite(Guid siteId)
        {
            return ConvertComputersToSiteServices(GetSiteServersManuallyAssignedToSite(siteId));
        }

        /// <summary>
        /// Unions every service hosted by each given server; servers missing from the snapshot
        /// contribute nothing.
        /// </summary>
        private static ISet<Guid> ConvertComputersToSiteServices(IEnumerable<Guid> siteServers)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();

            Set<Guid> siteServices = new Set<Guid>();
            foreach (Guid serverId in siteServers)
            {
                ISet<Guid> serverSiteServices;
                if (cache.ComputerSiteServices.TryGetValue(serverId, out serverSiteServices))
                    siteServices.AddRange(serverSiteServices);
            }
            return siteServices;
        }

        /// <summary>
        /// Same as the overload above, but keeps only services whose resource type matches the
        /// given type.
        /// </summary>
        private static ISet<Guid> ConvertComputersToSiteServices(IEnumerable<Guid> siteServers, SiteServiceController siteServiceType)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();

            Set<Guid> siteServices = new Set<Guid>();
            foreach (Guid serverId in siteServers)
            {
                ISet<Guid> serverSiteServices;
                if (cache.ComputerSiteServices.TryGetValue(serverId, out serverSiteServices))
                {
                    foreach (Guid ssId in serverSiteServices)
                    {
                        // The indexer cannot miss here: within one snapshot, every service in
                        // ComputerSiteServices was added to SiteServiceResourceTypes in the same
                        // step.
                        if (cache.SiteServiceResourceTypes[ssId] == siteServiceType.SiteServiceResourceTypeId)
                            siteServices.Add(ssId);
                    }
                }
            }
            return siteServices;
        }

        public static ISet<Guid> GetSiteServersManuallyAssignedToSite(Guid siteId)
        {
            SiteServiceManuallyAssignedCaches cache = siteServiceManuallyAssignedCaches.Get();

            ISet<Guid> servers;
            if (cache.SiteServersBySiteManuallyAssigned.TryGetValue(siteId, out servers))
                return new Set<Guid>(servers);
            return new Set<Guid>();
        }

        public static ISet<Guid> GetResourceTargetsManuallyAssignedToSite(Guid siteId)
        {
            ResourceTargetManualAssignmentCaches cache = resourceTargetManuallyAssignedCaches.Get();

            ISet<Guid> rtids;
            if (cache.ResourceTargetsBySiteManuallyAssigned.TryGetValue(siteId, out rtids))
                return new Set<Guid>(rtids);
            return new Set<Guid>();
        }
        
        public static ISet<Guid> GetResourceTargetsManuallyAssignedToSiteServer(Guid siteServerId)
        {
            ResourceTargetManualAssignmentCaches cache = resourceTargetManuallyAssignedCaches.Get();

            ISet<Guid> rtids;
            if (cache.ResourceTargetsBySiteServerManuallyAssigned.TryGetValue(siteServerId, out rtids))
                return new Set<Guid>(rtids);
            return new Set<Guid>();
        }
        
        /// <summary>
        /// Walks every resource target that has a manual site assignment and asks
        /// TargetMembershipCache whether the computer belongs to it, unioning the sites of each
        /// match. The cost grows with the number of assigned targets. For example, with targets R1
        /// (sites A, B) and R2 (site C) and the computer only in R1, the result is {A, B}.
        /// </summary>
        public static ISet<Guid> GetSitesForResourceTargetAssignedMachine(Guid computerId)
        {
            ResourceTargetManualAssignmentCaches cache = resourceTargetManuallyAssignedCaches.Get();

            Set<Guid> sites = new Set<Guid>();
            foreach (Guid rtId in cache.SitesByResourceTargetManuallyAssigned.Keys)
            {
                if (TargetMembershipCache.TargetContains(rtId, computerId))
                {
                    sites.AddRange(cache.SitesByResourceTargetManuallyAssigned[rtId]);
                }
            }
            return sites;
        }

        /// <summary>
        /// Same walk over the site server assignments; despite the local name, the set collects
        /// site server ids.
        /// </summary>
        public static ISet<Guid> GetSiteServersForResourceTargetAssignedMachine(Guid computerId)
        {
            ResourceTargetManualAssignmentCaches cache = resourceTargetManuallyAssignedCaches.Get();

            Set<Guid> sites = new Set<Guid>();
            foreach (Guid rtId in cache.SiteServersByResourceTargetManuallyAssigned.Keys)
            {
                if (TargetMembershipCache.TargetContains(rtId, computerId))
                {
                    sites.AddRange(cache.SiteServersByResourceTargetManuallyAssigned[rtId]);
                }
            }
            return sites;
        }

        /// <summary>
        /// Returns the services of the given type on the servers that manual resource target
        /// assignments give this computer.
        /// </summary>
        public static ISet<Guid> GetSiteServicesForResourceTargetAssignedMachine(Guid computerId, SiteServiceController siteServiceType)
        {
            return ConvertComputersToSiteServices(GetSiteServersForResourceTargetAssignedMachine(computerId), siteServiceType);
        }

        /// <summary>
        /// Same lookup as the site version, keyed by subnet; a subnet skipped at load as
        /// all-encompassing always yields an empty set.
        /// </summary>
        public static ISet<Guid> GetSiteServicesInSubnet(Guid subnetId, SiteServiceController siteServiceType)
        {
            SiteServiceSubnetCaches cache = siteServiceSubnetCaches.Get();

            MultiDictionary<Guid, Guid> siteServices;
            if (cache.SiteServicesBySubnet.TryGetValue(subnetId, out siteServices))
            {
                ISet<Guid> ssIDsOfType;
                if (siteServices.TryGetValue(siteServiceType.SiteServiceResourceTypeId, out ssIDsOfType))
                {
                    return new Set<Guid>(ssIDsOfType);
                }
            }
            return new Set<Guid>();
        }

        public static ISet<Guid> GetSiteServersInSubnet(Guid subnetId, SiteServiceController siteServiceType)
        {
            return ConvertSiteServicesToComputers(GetSiteServicesInSubnet(subnetId, siteServiceType));
        }

        /// <summary>
        /// Unions the service ids across every resource type recorded for the subnet.
        /// </summary>
        public static ISet<Guid> GetSiteServicesInSubnet(Guid subnetId)
        {
            SiteServiceSubnetCaches cache = siteServiceSubnetCaches.Get();

            MultiDictionary<Guid, Guid> siteServices;
            if (cache.SiteServicesBySubnet.TryGetValue(subnetId, out siteServices))
            {
                Set<Guid> ssIDs = new Set<Guid>();
                foreach (KeyValuePair<Guid, ISet<Guid>> pair in siteServices)
                {
                    ssIDs.AddRange(pair.Value);
                }
                return ssIDs;
            }
            return new Set<Guid>();
        }

        public static ISet<Guid> GetSiteServersInSubnet(Guid subnetId)
        {
            return ConvertSiteServicesToComputers(GetSiteServicesInSubnet(subnetId));
        }

        /// <summary>
        /// Goes from service to server to the server's addresses, then asks SiteSubnetRelationCache
        /// for the closest sites. A server with no usable address gives an empty set, while an
        /// unknown or skipped service throws.
        /// </summary>
        public static ISet<Guid> GetSitesForSiteService(Guid siteServiceId)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();

            Guid computerId;
            if (cache.SiteServiceComputers.TryGetValue(siteServiceId, out computerId))
            {
                ISet<IPAddress> computerIPs;
                if (cache.SiteServiceComputerIPs.TryGetValue(computerId, out computerIPs))
                {
                    return SiteSubnetRelationCache.GetClosestSitesForAddresses(computerIPs);
                }
                else
                {
                    return new Set<Guid>();
                }
            }
            else
            {
                throw new BrireRenException("Site service does not exist.");
            }
        }
        
        /// <summary>
        /// A server counts as known only if it hosts at least one loaded service; otherwise this
        /// throws.
        /// </summary>
        public static ISet<Guid> GetSitesForSiteServer(Guid siteServerId)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();

            if (cache.ComputerSiteServices.ContainsKey(siteServerId))
            {
                ISet<IPAddress> computerIPs;
                if (cache.SiteServiceComputerIPs.TryGetValue(siteServerId, out computerIPs))
                {
                    return SiteSubnetRelationCache.GetClosestSitesForAddresses(computerIPs);
                }
                else
                {
                    return new Set<Guid>();
                }
            }
            else
                throw new BrireRenException("Invalid site server id.");
        }

        /// <summary>
        /// Returns an empty set when no loaded service has this resource type, including types that
        /// are not installed.
        /// </summary>
        public static ISet<Guid> GetSiteServicesByType(SiteServiceController siteServiceType)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();
            ISet<Guid> services;
            if (cache.ResourceTypeSiteServices.TryGetValue(siteServiceType.SiteServiceResourceTypeId, out services))
                return new Set<Guid>(services);
            else
                return new Set<Guid>();
        }

        public static ISet<Guid> GetSiteServersByType(SiteServiceController siteServiceType)
        {
            return ConvertSiteServicesToComputers(GetSiteServicesByType(siteServiceType));
        }

        /// <summary>
        /// Returns null when no name was recorded for the server, for example when every row for it
        /// had an empty host name.
        /// </summary>
        public static string GetSitesServerName(Guid siteServerId)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();
            string name;
            if (cache.ComputerNames.TryGetValue(siteServerId, out name))
                return name;
            return null;
        }

        public static ISet<Guid> GetAllSiteServices()
        {
            SiteServiceCaches cache = siteServiceCaches.Get();
            return new Set<Guid>(cache.SiteServiceComputers.Keys);
        }

        /// <summary>
        /// Values repeat when a server hosts several services, and the set collapses them: services
        /// X and Y on server S give {S}.
        /// </summary>
        public static ISet<Guid> GetAllSiteServers()
        {
            SiteServiceCaches cache = siteServiceCaches.Get();
            return new Set<Guid>(cache.SiteServiceComputers.Values);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown or skipped service. This method does not wrap
        /// it in an BrireRenException.
        /// </summary>
        public static Guid GetSiteServiceResourceType(Guid siteServiceId)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();
            // Services skipped at load because their resource type is not installed are missing
            // here too.
            return cache.SiteServiceResourceTypes[siteServiceId];
        }

        /// <summary>
        /// Ids with no entry in the snapshot are dropped silently rather than throwing.
        /// </summary>
        internal static ISet<Guid> ConvertSiteServicesToComputers(IEnumerable<Guid> siteServices)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();

            Set<Guid> servers = new Set<Guid>();
            foreach (Guid ssId in siteServices)
            {
                Guid computerId;
                if (cache.SiteServiceComputers.TryGetValue(ssId, out computerId))
                    servers.Add(computerId);
                    
            }
            return servers;
        }

        /// <summary>
        /// Returns every service on the computer regardless of type, or an empty set for an unknown
        /// computer.
        /// </summary>
        public static ISet<Guid> GetSiteServicesByComputer(Guid computerId)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();
            ISet<Guid> ssIds;
            if (cache.ComputerSiteServices.TryGetValue(computerId, out ssIds))
                return new Set<Guid>(ssIds);
            else
                return new Set<Guid>();
        }

        public static Guid GetSiteServiceByComputerByType(Guid computerId, SiteServiceController siteServiceType)
        {
            return GetSiteServiceByComputerByType(computerId, siteServiceType.SiteServiceResourceTypeId);
        }

        /// <summary>
        /// Returns the first service on the computer whose type matches, or Guid.Empty when none
        /// does; if several match, the one returned depends on the set's enumeration order.
        /// </summary>
        public static Guid GetSiteServiceByComputerByType(Guid computerId, Guid siteServiceResourceTypeId)
        {
            foreach (Guid ss in GetSiteServicesByComputer(computerId))
            {
                if (GetSiteServiceResourceType(ss) == siteServiceResourceTypeId)
                    return ss;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Unlike ConvertSiteServicesToComputers, an unknown id throws here instead of being
        /// dropped.
        /// </summary>
        public static Guid GetSiteServerForSiteService(Guid siteServiceId)
        {
            SiteServiceCaches cache = siteServiceCaches.Get();
            Guid siteServerId;
            if (cache.SiteServiceComputers.TryGetValue(siteServiceId, out siteServerId))
                return siteServerId;
            else
                throw new BrireRenException("Site service id specified does not belong to any server.");
        }
        #endregion

        #region Load methods
        private static void LoadSiteServicesBySite(object sender, LoadEventArgs<SiteServiceSiteCaches> args)
        {
            args.LoadedData = new SiteServiceSiteCaches();    

            SiteServiceCaches siteServices = siteServiceCaches.Get();
            EnsureInvalidatedEventAttached();
            

            // for each site, create a summary list of site services - use subnet membership and the subnet-site relationships.
            args.LoadedData.SiteServicesBySite = new Dictionary<Guid, MultiDictionary<Guid, Guid>>();
            foreach (KeyValuePair<Guid, Guid> pair in siteServices.SiteServiceComputers)
            {
                // get machine ip
                ISet<IPAddress> addresses;
                if (siteServices.SiteServiceComputerIPs.TryGetValue(pair.Value, out addresses))
                {
                    // determine closest site
                    ISet<Guid> closestSites = SiteSubnetRelationCache.GetClosestSitesForAddresses(addresses);
                    foreach (Guid id in closestSites)
                    {
                        MultiDictionary<Guid, Guid> subnetSites;
                        if (!args.LoadedData.SiteServicesBySite.TryGetValue(id, out subnetSites))
                        {
                            subnetSites = new MultiDictionary<Guid, Guid>();
                            args.LoadedData.SiteServicesBySite.Add(id, subnetSites);
                        }

                        // Cannot miss: every key of SiteServiceComputers has a resource type in
                        // the same snapshot.
                        Guid resourceTypeId = siteServices.SiteServiceResourceTypes[pair.Key];
                        subnetSites.Add(resourceTypeId, pair.Key);
                    }
                }
            }

            // Starts listening for remote invalidations once a cache has been built, so a process
            // that only reads still receives other members' flushes.
            EnsureListening();
        }
        /// <summary>
        /// Reads the manual site server to site rows and files each row in both maps. On failure
        /// the exception is logged and rethrown, so the failure reaches the caller of the load
        /// instead of being hidden.
        /// </summary>
        private static void LoadSiteServersBySiteManuallyAssigned(object sender, LoadEventArgs<SiteServiceManuallyAssignedCaches> args)
        {
            args.LoadedData = new SiteServiceManuallyAssignedCaches();
            try
            {
                // load
                TypedRecordset<SiteServerSiteMapRow> records = SiteServerDAL.Instance.spGetManualSiteServerSiteAssignments();

                // process
                args.LoadedData.SiteServersBySiteManuallyAssigned = new MultiDictionary<Guid, Guid>();
                args.LoadedData.SitesBySiteServerManuallyAssigned = new MultiDictionary<Guid, Guid>();
                foreach (SiteServerSiteMapRow row in records)
                {
                    Guid sssid = row.SiteServerId;
                    Guid sid = row.SiteId;

                    args.LoadedData.SiteServersBySiteManuallyAssigned.Add(sid, sssid);
                    args.LoadedData.SitesBySiteServerManuallyAssigned.Add(sssid, sid);
                }
            }
            catch (Exception exception)
            {
                EventLog.ReportException("Unable to load a site server manual assignment base details.", exception);
                throw;
            }
            EnsureListening();
        }
        /// <summary>
        /// Mirrors LoadSiteServicesBySite but keys by subnet: each service is filed under every
        /// subnet that contains one of its server's addresses. Subnets that SiteSubnetRelationCache
        /// reports as all-encompassing are skipped, so they never become keys.
        /// </summary>
        private static void LoadSiteServicesBySubnet(object sender, LoadEventArgs<SiteServiceSubnetCaches> args)
        {
            args.LoadedData = new SiteServiceSubnetCaches();

            SiteServiceCaches siteServices = siteServiceCaches.Get();
            EnsureInvalidatedEventAttached();

            // for each subnet, create a summary list of site services - use subnet membership and the subnet-site relationships.
            args.LoadedData.SiteServicesBySubnet = new Dictionary<Guid, MultiDictionary<Guid, Guid>>();
            foreach (KeyValuePair<Guid, Guid> pair in siteServices.SiteServiceComputers)
            {
                // get machine ip
                ISet<IPAddress> addresses;
                if (siteServices.SiteServiceComputerIPs.TryGetValue(pair.Value, out addresses))
                {
                    // determine subnetId
                    ISet<Guid> subnets = SiteSubnetRelationCache.GetSubnetsForAddresses(addresses);
                    foreach (Guid id in subnets)
                    {
                        // skip all-encompasing subnets
                        if (SiteSubnetRelationCache.IsSubnetAllEncompasing(id))
                            continue;

                        MultiDictionary<Guid, Guid> subnetSites;
                        if (!args.LoadedData.SiteServicesBySubnet.TryGetValue(id, out subnetSites))
                        {
                            subnetSites = new MultiDictionary<Guid, Guid>();
                            args.LoadedData.SiteServicesBySubnet.Add(id, subnetSites);
                        }
                        
                        Guid resourceTypeId = siteServices.SiteServiceResourceTypes[pair.Key];
                        subnetSites.Add(resourceTypeId, pair.Key);
                    }
                }
            }

            EnsureListening();
        }

        /// <summary>
        /// Fills the four maps from two queries, first the resource target to site rows, then the
        /// resource target to site server rows, adding each row in both directions. Any failure is
        /// logged and rethrown.
        /// </summary>
        private static void LoadResourceTargetManualAssignments(object sender, LoadEventArgs<ResourceTargetManualAssignmentCaches> args)
        {
            args.LoadedData = new ResourceTargetManualAssignmentCaches();

            // resource target - site
            args.LoadedData.ResourceTargetsBySiteManuallyAssigned = new MultiDictionary<Guid, Guid>();
            args.LoadedData.ResourceTargetsBySiteServerManuallyAssigned = new MultiDictionary<Guid, Guid>();
            args.LoadedData.SitesByResourceTargetManuallyAssigned = new MultiDictionary<Guid, Guid>();
            args.LoadedData.SiteServersByResourceTargetManuallyAssigned = new MultiDictionary<Guid, Guid>();
            
            try
            {
                // get resource target site assignments
                TypedRecordset<ResourceTargetSiteAssignmentRow> assignments = SiteServerDAL.Instance.spGetManualResourceTargetSiteAssignments();

                // add to our site/resource target cache
                foreach (ResourceTargetSiteAssignmentRow row in assignments)
                {
                    args.LoadedData.ResourceTargetsBySiteManuallyAssigned.Add(row.SiteId, row.ResourceTargetId);
                    args.LoadedData.SitesByResourceTargetManuallyAssigned.Add(row.ResourceTargetId, row.SiteId);
                }

                // get resource target site server assignments
                TypedRecordset<ResourceTargetSiteServerAssignmentRow> sssassignments = SiteServerDAL.Instance.spGetManualResourceTargetSiteServerAssignments();

                // add to our site/resource target cache
                foreach (ResourceTargetSiteServerAssignmentRow row in sssassignments)
                {
                    args.LoadedData.ResourceTargetsBySiteServerManuallyAssigned.Add(row.SiteServerId, row.ResourceTargetId);
                    args.LoadedData.SiteServersByResourceTargetManuallyAssigned.Add(row.ResourceTargetId, row.SiteServerId);
                }
            }
            catch (Exception exception)
            {
                EventLog.ReportException("Unable to load the resource target based manual assignment details from the database.", exception);
                throw;
            }
        }

        #region Helpers
        private static object invalidateLock = new object();
        private static bool invalidateEventAttached = false;
        /// <summary>
        /// Both derived loaders call this on every load. The flag, checked under the lock, attaches
        /// the handler only once; repeated += would make each site-subnet invalidation run
        /// LocalInvalidate once per attachment.
        /// </summary>
        private static void EnsureInvalidatedEventAttached()
        {
            lock (invalidateLock)
            {
                if (!invalidateEventAttached)
                {
                    SiteSubnetRelationCache.Invalidated += SiteSubnetRelationCache_Invalidated;
                    invalidateEventAttached = true;
                }
            }
        }

        /// <summary>
        /// Flushes all five snapshots, not just the two derived from site-subnet data, and does not
        /// raise the shared event.
        /// </summary>
        private static void SiteSubnetRelationCache_Invalidated(object sender, EventArgs e)
        {
            LocalInvalidate();
        }

        /// <summary>
        /// A helper for loading site service characteristics from the DB.
        /// </summary>
        private static void LoadSiteServices(object sender, LoadEventArgs<SiteServiceCaches> args)
        {
            // Builds all six maps of the base snapshot from one query, keeping only services whose
            // resource type belongs to an installed site service.
            args.LoadedData = new SiteServiceCaches();
            try
            {
                // get all site services
                TypedRecordset<SiteServiceRow> siteServices = SiteServerDAL.Instance.spGetSiteServices();

                // load all services
                args.LoadedData.SiteServiceResourceTypes = new Dictionary<Guid, Guid>();
                args.LoadedData.SiteServiceComputerIPs = new MultiDictionary<Guid, IPAddress>();
                args.LoadedData.SiteServiceComputers = new Dictionary<Guid, Guid>();
                args.LoadedData.ComputerSiteServices = new MultiDictionary<Guid, Guid>();
                args.LoadedData.ResourceTypeSiteServices = new MultiDictionary<Guid, Guid>();
                args.LoadedData.ComputerNames = new Dictionary<Guid, string>();

                // create a list of resourcetypeids of installed site services
                Set<Guid> resourceTypes = new Set<Guid>();
                // Collects the resource type ids of installed services; rows of any other type are
                // skipped.
                foreach (SiteServiceController service in SiteServicesManager.GetInstalledServices())
                {
                    resourceTypes.Add(service.SiteServiceResourceTypeId);
                }

                // A service id can appear in more than one row. Only its first row registers the
                // service in the four id maps, while each later row of a registered service can
                // still add an address or a host name.
                foreach (SiteServiceRow record in siteServices)
                {
                    // This per-row catch logs a bad row, such as one with an unparseable IP
                    // string, and moves on to the next. Anything that row added before the failure
                    // stays in the maps.
                    try
                    {
                        // fill out our type
                        Guid siteServiceId = record.SiteServiceId;
                        Guid siteServerId = record.SiteServerId;

                        if (!args.LoadedData.SiteServiceResourceTypes.ContainsKey(siteServiceId))
                        {
                            // The set's indexer below yields a bool and is used as a membership
                            // test.
                            Guid resourceTypeId = record.SiteServiceResourceTypeId;

                            // skip unknown site service
                            if(!resourceTypes[resourceTypeId])
                                continue;

                            // These four adds run together, which keeps SiteServiceResourceTypes
                            // and SiteServiceComputers on the same keys; other methods index one
                            // map with keys taken from another.
                            args.LoadedData.SiteServiceResourceTypes.Add(siteServiceId, resourceTypeId);
                            args.LoadedData.ResourceTypeSiteServices.Add(resourceTypeId, siteServiceId);
                            args.LoadedData.SiteServiceComputers.Add(siteServiceId, siteServerId);
                            args.LoadedData.ComputerSiteServices.Add(siteServerId, siteServiceId);
                        }

                        // get the ipaddress
                        IPAddress address = IPAddress.Parse(record.SiteServerIP);
                        if (!address.Equals(IPAddress.Any) && !address.Equals(IPAddress.Broadcast) && !IPAddress.IsLoopback(address) && !address.Equals(IPAddress.IPv6Any))
                            args.LoadedData.SiteServiceComputerIPs.Add(siteServerId, address);

                        // get the machine name
                        if (!args.LoadedData.ComputerNames.ContainsKey(siteServerId))
                        {
                            // The local NS server gets Server.HostName. Other servers get the
                            // row's host name, with the DNS suffix appended when present, so host
                            // ss01 with suffix example.com gives ss01.example.com. A row with no
                            // host name adds nothing, which leaves a later row of the same server
                            // free to supply one.
                            if (siteServerId == Configuration.Core.NSResourceGuid)
                                args.LoadedData.ComputerNames.Add(siteServerId, Server.HostName);
                            else
                                if (!string.IsNullOrEmpty(record.SiteServerHostName))
                                {
                                    string computerName = record.SiteServerHostName;
                                    if (!string.IsNullOrEmpty(record.SiteServerDNSSuffix))
                                        computerName += "." + record.SiteServerDNSSuffix;
                                    args.LoadedData.ComputerNames.Add(siteServerId, computerName);
                                }
                        }
                    }
                    catch (Exception exception)
                    {
                        EventLog.ReportException("Unable to load a site service base details.", exception);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures outside the row loop, such as in the query or the installed-services
                // lookup, are logged and rethrown.
                EventLog.ReportException("Unable to load the site service details from the database.", exception);
                throw;
            }
            EnsureListening();
        }
        #endregion
        #endregion
    }
}
