/*
 * Caches the codebase lists of packages under a key made of a package and a package service. On a
 * miss it loads the list from the database, and it drops entries on request. Callers get the
 * single instance through GetInstance and ask for codebases either per package service, through
 * GetPackageCodebasesForPackageServices, or with no service (Guid.Empty), through
 * GetNSPackageCodebases. Both paths fill misses synchronously, and AddCodeBasesToCache stores
 * every load result, even an empty one. Per-package and per-service miss counters, guarded by
 * syncRoot, queue a background bulk load of a whole package or a whole service once a count passes
 * the configured threshold. The static Invalidate methods drop entries by exact key, or by package
 * id or service id through the secondary keys each item maps, and they log failures instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.GroupCommunications;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.PerfCounters;
using Brareza.NS.StandardItems.SiteServer.PackageServer.DataAccessLayer;
using Brareza.NS.StandardItems.SiteServer.Resources;
using Brareza.NS.Threading;
using Brareza.SoftwareManagement;
using Brareza.Common.Caching;

namespace Brareza.NS.StandardItems.SiteServer.PackageServer
{
    /// <summary>
    /// The private constructor and GetInstance keep one instance in a static field, and every
    /// public entry point, static or instance, works on that instance's shared cache.
    /// </summary>
    public class PackageCodebaseCache
    {
        /// <summary>
        /// One package has one entry per package service; a Guid.Empty PackageServiceId marks the
        /// service-less entry that GetNSCodebasesFromCache reads.
        /// </summary>
        [Serializable]
        private struct CodebaseCacheKey
        {
            public System.Guid PackageId;
            public System.Guid PackageServiceId;
            public CodebaseCacheKey(System.Guid packageId, System.Guid packageServiceId)
            {
                PackageId = packageId;
                PackageServiceId = packageServiceId;
            }
        }

        /// <summary>
        /// The item repeats the key's two ids so MapSecondaryKeys can register the entry under each
        /// id separately, which lets Invalidate remove entries by package or by service without the
        /// other half of the key.
        /// </summary>
        [Serializable]
        private class CodebaseCacheItem : ISecondaryKeyProvider<CodebaseCacheKey, CodebaseCacheItem>
        {
            public System.Guid PackageId = System.Guid.Empty;
            public System.Guid PackageServiceId = System.Guid.Empty;
            /// <summary>
            /// Once stored this is never null, because AddCodeBasesToCache puts an empty collection
            /// here when a load finds nothing.
            /// </summary>
            public PackageInfoProvider.CodebaseCollection Codebases;

            public CodebaseCacheItem()
            {
            }

            /// <summary>
            /// Registers the entry's primary key under its package id and its service id, reading
            /// both from this item, so the item's ids must match its key.
            /// </summary>
            public void MapSecondaryKeys(ICache<CodebaseCacheKey, CodebaseCacheItem> cache, CodebaseCacheKey key)
            {
                cache.MapSecondaryKey(CodebaseCacheSecondaryKey.PackageID, key, PackageId);
                cache.MapSecondaryKey(CodebaseCacheSecondaryKey.PackageServiceID, key, PackageServiceId);
            }

            /// <summary>
            /// Removes exactly the two mappings MapSecondaryKeys added, so the ids must not change
            /// while the item is cached.
            /// </summary>
            public void UnMapSecondaryKeys(ICache<CodebaseCacheKey, CodebaseCacheItem> cache, CodebaseCacheKey key)
            {
                cache.UnMapSecondaryKey(CodebaseCacheSecondaryKey.PackageID, key, PackageId);
                cache.UnMapSecondaryKey(CodebaseCacheSecondaryKey.PackageServiceID, key, PackageServiceId);
            }
        }

        /// <summary>
        /// Names the two secondary indexes used by the Invalidate calls that take a single Guid
        /// instead of a full key.
        /// </summary>
        private enum CodebaseCacheSecondaryKey
        {
            PackageID,
            PackageServiceID
        }

        /// <summary>
        /// The shared cache is built first, then the perf counters are zeroed for the new instance.
        /// </summary>
        private PackageCodebaseCache()
        {
            InitializeCodeBaseCache();
            InitializePerfMonCounters();
        }

        /// <summary>
        /// Created lazily by GetInstance under the static m_syncRoot lock.
        /// </summary>
        private static PackageCodebaseCache m_PackageCodebaseCacheInstance = null;
        /// <summary>
        /// Miss counts per package id here and per service id in the next field; both are touched
        /// only under syncRoot and are reset to 0 after a bulk load is queued, so their keys stay
        /// in the dictionaries.
        /// </summary>
        private Dictionary<System.Guid, int> cacheMissesPerPackage = new Dictionary<System.Guid, int>();
        private Dictionary<System.Guid, int> cacheMissesPerPackageService = new Dictionary<System.Guid, int>();
        /// <summary>
        /// Instance lock for the two miss dictionaries only; m_syncRoot below is the static lock
        /// that guards creation of the singleton.
        /// </summary>
        private Object syncRoot = new Object();
        private static Object m_syncRoot = new Object();
        private int m_cacheItemSlidingWindowExpiryMins = 60;  
        /// <summary>
        /// The default is replaced from configuration. The comparison is strictly greater-than, so
        /// with a threshold of 20 the 21st miss triggers a bulk load.
        /// </summary>
        private int m_missCountLoadAllThreshold = 20;
        private SharedCache<CodebaseCacheKey, CodebaseCacheItem> packageCodebaseCache = null;

        /// <summary>
        /// Takes the lock on every call, so the instance is created once even when threads race;
        /// later calls just return the stored instance.
        /// </summary>
        public static PackageCodebaseCache GetInstance()
        {
            lock (m_syncRoot)
            {
                if (m_PackageCodebaseCacheInstance == null)
                {
                    m_PackageCodebaseCacheInstance = new PackageCodebaseCache();
                }
            }
            return m_PackageCodebaseCacheInstance;
        }

        /// <summary>
        /// Invalidates all packages on the specified packageServices.
        /// </summary>
        /// <param name="packageServices"></param>
        public static void InvalidateAllPackageServicesPackages(System.Collections.Generic.IEnumerable<System.Guid> packageServices)
        {
            // Any failure, including a null sequence in the foreach, is logged and swallowed, so
            // invalidation never throws to the caller.
            try
            {
                PackageCodebaseCache cache = PackageCodebaseCache.GetInstance();
                foreach (System.Guid packageService in packageServices)
                {
                    // Removes every entry whose item mapped this service id, across all packages;
                    // passing Guid.Empty would target the service-less entries.
                    cache.packageCodebaseCache.Invalidate(CodebaseCacheSecondaryKey.PackageServiceID, packageService);
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("InvalidateAllPackageServicesPackages", ex);
            }
        }

        /// <summary>
        /// Invalidates all packages on the specified packageService.
        /// </summary>
        /// <param name="packageService"></param>
        public static void InvalidateAllPackageServicePackages(System.Guid packageService)
        {
            // Wraps the single id in a list to reuse the multi-service path and its exception
            // handling.
            InvalidateAllPackageServicesPackages(new List<System.Guid>() { packageService });
        }

        public static void InvalidatePackage(System.Guid packageId)
        {
            try
            {
                EventLog.ReportVerbose(string.Format("Invalidating package {0} from all sites", packageId.ToString("B")));

                PackageCodebaseCache cache = PackageCodebaseCache.GetInstance();
                if (cache != null)
                {
                    // Goes through the package-id secondary key, so one call removes the package's
                    // entries for every service, including its service-less entry.
                    cache.packageCodebaseCache.Invalidate(CodebaseCacheSecondaryKey.PackageID, packageId);
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("InvalidatePackage", ex);
            }
        }

        /// <summary>
        /// Invalidates the specified packages in the specified service.
        /// </summary>
        /// <param name="packageService"></param>
        /// <param name="packages"></param>
        public static void InvalidatePackageServicePackages(System.Guid packageService, IEnumerable<System.Guid> packages)
        {
            try
            {
                // Builds exact (package, service) keys, so only those pairs are dropped; the same
                // package's entries for other services and its service-less entry stay cached.
                List<CodebaseCacheKey> keysToInvalidate = new List<CodebaseCacheKey>();
                foreach (System.Guid package in packages)
                {
                    keysToInvalidate.Add(new CodebaseCacheKey(package, packageService));
                }
                // An empty package list yields no keys, and InvalidateCacheEntries then returns
                // without touching the cache.
                InvalidateCacheEntries(keysToInvalidate);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("InvalidatePackageServicePackages", ex);
            }
        }

        private static void InvalidateCacheEntries(ICollection<CodebaseCacheKey> keysToInvalidate)
        {
            // The early exit on an empty collection also avoids constructing the singleton, and
            // with it the database-backed cache, just to invalidate nothing.
            if (keysToInvalidate.Count > 0)
            {
                PackageCodebaseCache cache = PackageCodebaseCache.GetInstance();
                if (cache != null)
                {
                    foreach (CodebaseCacheKey key in keysToInvalidate)
                    {
                        // Invalidates by primary key, one entry at a time.
                        cache.packageCodebaseCache.Invalidate(key);
                    }
                }
            }
        }

        public static void InvalidatePackageServicePackage(System.Guid packageService, System.Guid packageId)
        {
            // A one-item collection routes the call through InvalidatePackageServicePackages,
            // which builds the key and logs any failure.
            Brareza.Common.GuidCollection packageGuids = new Brareza.Common.GuidCollection();
            packageGuids.Add(packageId);
            InvalidatePackageServicePackages(packageService, packageGuids);
        } 

        #region Codebase cache performance monitor counters

        /// <summary>
        /// Sets each of the ten codebase cache counters to 0 when the instance is created, so they
        /// start from this instance's activity.
        /// </summary>
        private void InitializePerfMonCounters()
        {
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheHitsGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheMissesGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheInvalidGetsGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheExpiredGetsGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheGetsGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheTotalEntriesGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheRemovedExpiredGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheRemovedInvalidGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheRemovedRemovedGuid, 0);
            PerfMonCounters.SetRawValue(PerfMonCounters.CodebaseCacheRemovedScavengedGuid, 0);
        }
        #endregion

        #region Initialization Methods

        /// <summary>
        /// Reads sizes and intervals from Core configuration and builds the shared cache. This must
        /// finish before any lookup, because every method dereferences packageCodebaseCache.
        /// </summary>
        private void InitializeCodeBaseCache()
        {
            m_cacheItemSlidingWindowExpiryMins = Configuration.Core.CodebaseCacheItemExpirySlidingWindowMins;
            m_missCountLoadAllThreshold = Configuration.Core.CodebaseCacheMissCountLoadAllThreshold;
            int MinScavengerUtilization = Configuration.Core.CodebaseCacheMinScavengerUtilization;
            int MaxScavengerUtilization = Configuration.Core.CodebaseCacheMaxScavengerUtilization;
            int maxSize = Configuration.Core.CodebaseCacheSize;
            int expiryIntervalMins = Configuration.Core.CodebaseCacheExpiryIntervalMins;

            // The first argument is the configured CodebaseCacheSize;
            // HandlePackageCodebaseCacheFlooded later reports it back through MaxSize.
            packageCodebaseCache = new NSSharedCache<CodebaseCacheKey, CodebaseCacheItem>(maxSize, "PackageCodebaseCache", true);
            packageCodebaseCache.UseDefaultHashComparison = true;
            packageCodebaseCache.SlidingWindowInterval = TimeSpan.FromMinutes(60);
            // The absolute expiry comes from CodebaseCacheExpiryIntervalMins, in minutes.
            packageCodebaseCache.AbsoluteExpiryInterval = TimeSpan.FromMinutes(expiryIntervalMins);
            packageCodebaseCache.FloodDetectionInterval = TimeSpan.FromMilliseconds(100);
            // The handler logs a size warning each time the cache raises Flooded; the detection
            // interval set above is 100 ms.
            packageCodebaseCache.Flooded += new EventHandler(HandlePackageCodebaseCacheFlooded);
        }

        private void HandlePackageCodebaseCacheFlooded(object sender, EventArgs e)
        {
            // Reports the current MaxSize so the log shows which CodebaseCacheSize value to raise.
            EventLog.ReportWarning(string.Format("Core setting CodebaseCacheSize is too small to efficiently handle incoming package codebase requests. Current Size:{0}", packageCodebaseCache.MaxSize));
        }
        #endregion

        #region GetXXXCodebasesFromCache locators

        /// <summary>
        /// Get the codebases for the specified package, this method will get Codebases for the package without a specific PackageService Id, this should be limited to NS purposes only, such as backwards compatability
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        private PackageInfoProvider.CodebaseCollection GetNSCodebasesFromCache(System.Guid packageId, string nsSnapshot)
        {
            // Looks up only the service-less key, with Guid.Empty as the service.
            CodebaseCacheKey cacheKey;
            cacheKey.PackageId = packageId;
            cacheKey.PackageServiceId = System.Guid.Empty;

            CodebaseCacheItem cacheItem;
            // A hit returns the stored collection itself, including any snapshots that were filled
            // in from the nsSnapshot passed by the call that loaded it.
            if (packageCodebaseCache.TryGetValue(cacheKey, out cacheItem))
            {
                PackageInfoProvider.CodebaseCollection codebases = cacheItem.Codebases;
                return codebases;
            }
            else
            {
                PackageInfoProvider.CodebaseCollection Codebases = null;
                // A miss loads synchronously and returns the loaded collection, which is also
                // cached. Misses on this path do not touch the miss counters or trigger bulk
                // loads.
                Codebases = LoadNSPackageCodebasesIntoCache(packageId, nsSnapshot);
                return Codebases;
            }
        }
        
        /// <summary>
        /// Gets the codebases for the specified packageServices.
        /// </summary>
        /// <param name="packageId"></param>
        /// <param name="packageServices"></param>
        /// <returns></returns>
        private PackageInfoProvider.CodebaseCollection GetCodebasesFromCache(System.Guid packageId, IEnumerable<System.Guid> packageServices)
        {
            // Results from every requested service are appended into one collection; a service
            // whose entry still cannot be found after loading contributes nothing.
            PackageInfoProvider.CodebaseCollection codebases = new PackageInfoProvider.CodebaseCollection();
            CodebaseCacheKey cacheKey;
            // cacheKey is reused across iterations, and both fields are reassigned before each
            // lookup.
            foreach (System.Guid packageService in packageServices)
            {
                cacheKey.PackageId = packageId;
                cacheKey.PackageServiceId = packageService;
                CodebaseCacheItem cacheItem;
                if (packageCodebaseCache.TryGetValue(cacheKey, out cacheItem))
                {
                    codebases.AddRange(cacheItem.Codebases);
                }
                else
                {
                    //  Cache Miss. Increment CacheMissesPerPackage counter for this package 
                    //  As well as the CacheMissesPerPackageService counter
                    int cacheMissesForPackage;
                    int cacheMissesForPackageService;

                    // Both dictionaries are updated in one lock and the counts are copied to
                    // locals, so the threshold checks below use this call's values. For example,
                    // with a threshold of 20 and a package already at 20 misses, this miss makes
                    // 21 and queues the package-wide load.
                    lock (syncRoot)
                    {
                        cacheMissesPerPackage.TryGetValue(packageId, out cacheMissesForPackage);
                        cacheMissesForPackage++;
                        cacheMissesPerPackage[packageId] = cacheMissesForPackage;

                        cacheMissesPerPackageService.TryGetValue(packageService, out cacheMissesForPackageService);
                        cacheMissesForPackageService++;
                        cacheMissesPerPackageService[packageService] = cacheMissesForPackageService;
                    }

                    //  Trigger code to load in all package codebases for this 
                    //  package as we've encounted a cache miss for this package
                    if (cacheMissesForPackage > m_missCountLoadAllThreshold)
                    {
                        EventLog.ReportVerbose(string.Format("Starting background loading of all codebases for package {0} from database into codebase cache", packageId.ToString("B")));
                        // Queued on the global thread pool and not awaited; the synchronous single
                        // load below still runs for this request.
                        BackgroundLoadAllPackageCodebasesForPackageIntoCache(packageId);
                        lock (syncRoot)
                        {
                            cacheMissesPerPackage[packageId] = 0; //Clear Count so we don't trigger this again
                        }
                    }

                    //  Trigger code to load in the codebases for all packages for 
                    //  this package service as we've encounted a cache miss for this service 
                    //  (we may have just flushed the cache due to package modification)
                    if (cacheMissesForPackageService > m_missCountLoadAllThreshold)
                    {
                        EventLog.ReportVerbose(string.Format("Starting background loading of all codebases for all packages from package service {0} from database into codebase cache", packageService.ToString("B")));
                        // The service follows the same pattern, and its count is reset right after
                        // queueing, not when the background job finishes.
                        BackgroundLoadAllPackagesCodebasesForPackageServiceIntoCache(packageService);
                        lock (syncRoot)
                        {
                            cacheMissesPerPackageService[packageService] = 0; //Clear Count so we don't trigger this again
                        }                        
                    }

                    //  Load codebases from database (single package, single package server)
                    EventLog.ReportVerbose(string.Format("Loading codebases for package {0} from package service {1} from database into codebase cache", packageId.ToString("B"), packageService.ToString("B")));
                    // This one pair is always loaded, even when a bulk load was just queued, so
                    // the caller gets data without waiting for the background job.
                    LoadPackageCodebasesForPackageServiceIntoCache(packageId, packageService);
                    // Reads the cache again instead of using the loaded collection, so if the
                    // entry is gone by now, nothing is appended for this service.
                    if (packageCodebaseCache.TryGetValue(cacheKey, out cacheItem))
                    {
                        codebases.AddRange(cacheItem.Codebases);
                    }
               }
            }
            return codebases;
        }
        #endregion

        #region background cache loaders

        /// <summary>
        /// Passes the service id to the pool as the state object; the callback unboxes it back to a
        /// Guid.
        /// </summary>
        private void BackgroundLoadAllPackagesCodebasesForPackageServiceIntoCache(Guid packageService)
        {
            GlobalThreadPool.QueueGlobalUserWorkItem(LoadAllPackagesCodebasesForPackageServiceIntoCacheCallback, packageService);
        }

        /// <summary>
        /// Runs on a pool thread; exceptions are logged here because nothing else observes the
        /// queued work.
        /// </summary>
        private void LoadAllPackagesCodebasesForPackageServiceIntoCacheCallback(object state)
        {
            try
            {
                LoadAllPackagesCodebasesForPackageServiceIntoCache((System.Guid)state);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Background load of all package codebases for package service failed.", ex);
            }
        }

        private void BackgroundLoadAllPackageCodebasesForPackageIntoCache(Guid packageId)
        {
            // Same queueing pattern as the service loader, keyed by package id.
            GlobalThreadPool.QueueGlobalUserWorkItem(LoadAllPackageCodebasesForPackageIntoCacheCallback, packageId);
        }

        private void LoadAllPackageCodebasesForPackageIntoCacheCallback(object state)
        {
            try
            {
                LoadAllPackageCodebasesForPackageIntoCache((System.Guid)state);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Background load of all package codebases for package failed.", ex);
            }
        }
        #endregion

        #region database codebase loaders

        /// <summary>
        /// Maps the service to the computer hosting it, queries that computer's codebases for the
        /// package, and stamps each codebase with the service id. The result is cached even when no
        /// rows come back, so the next request finds an empty entry instead of querying again.
        /// </summary>
        private void LoadPackageCodebasesForPackageServiceIntoCache(System.Guid packageId, System.Guid packageService)
        {
            PackageInfoProvider.CodebaseCollection codebases = new PackageInfoProvider.CodebaseCollection();

            System.Guid computer = SiteServiceRelationCache.GetSiteServerForSiteService(packageService);
            foreach (PackageCodebaseRow row in DataAccessLayer<PackageCodebaseDAL>.Instance.spGetPackageCodebasesByPackageAndPackageServer(packageId, computer))
            {
                PackageInfoProvider.Codebase codebase = new PackageInfoProvider.Codebase(row.Url, row.Snapshot, packageService);
                codebases.Add(codebase);
            }

            AddCodeBasesToCache(packageId, packageService, codebases);
        }

        /// <summary>
        /// Groups one query's rows by package id, then stores one entry per package for this
        /// service; a package with no rows gets no entry and will still miss.
        /// </summary>
        private void LoadAllPackagesCodebasesForPackageServiceIntoCache(System.Guid packageService)
        {
            Dictionary<System.Guid, PackageInfoProvider.CodebaseCollection> package2CodebaseCollection = new Dictionary<System.Guid, PackageInfoProvider.CodebaseCollection>();

            // The stored procedure works by server computer, so the service is mapped to its
            // computer first.
            System.Guid computer = SiteServiceRelationCache.GetSiteServerForSiteService(packageService);
            foreach (PackageCodebaseRow row in DataAccessLayer<PackageCodebaseDAL>.Instance.spGetPackageCodebasesByPackageServer(computer))
            {
                PackageInfoProvider.CodebaseCollection codebases;
                // The first row of a package creates its collection, and later rows append to it.
                if (!package2CodebaseCollection.TryGetValue(row.PackageId, out codebases))
                {
                    codebases = new PackageInfoProvider.CodebaseCollection();
                    package2CodebaseCollection.Add(row.PackageId, codebases);
                }
                PackageInfoProvider.Codebase codebase = new PackageInfoProvider.Codebase(row.Url, row.Snapshot, packageService);
                codebases.Add(codebase);
            }

            foreach(KeyValuePair<System.Guid, PackageInfoProvider.CodebaseCollection> entry in package2CodebaseCollection)
            {
                AddCodeBasesToCache(entry.Key, packageService, entry.Value);
            }
        }

        /// <summary>
        /// Loads the package's codebases from every server, groups them by service, and stores one
        /// entry per service found.
        /// </summary>
        private void LoadAllPackageCodebasesForPackageIntoCache(System.Guid packageId)
        {
            // Fetched once and passed to each lookup below, which maps a server computer to its
            // site service of this controller's type.
            PsController psController = Item.GetItem<PsController>(PsController.PackageServiceGuid);
            Dictionary<System.Guid, PackageInfoProvider.CodebaseCollection> packageService2CodebaseCollection = new Dictionary<System.Guid, PackageInfoProvider.CodebaseCollection>();

            foreach (PackageCodebaseRow row in DataAccessLayer<PackageCodebaseDAL>.Instance.spGetPackageCodebasesByPackage(packageId))
            {
                System.Guid packageServiceId;
                // Rows with no server go under Guid.Empty, the key GetNSCodebasesFromCache reads,
                // so this bulk load can also fill or replace the service-less entry.
                if (row.PackageServerId.HasValue)
                {
                    packageServiceId = SiteServiceRelationCache.GetSiteServiceByComputerByType(row.PackageServerId.Value, psController);
                }
                else
                {
                    packageServiceId = System.Guid.Empty;
                }

                PackageInfoProvider.CodebaseCollection codebases;
                if (!packageService2CodebaseCollection.TryGetValue(packageServiceId, out codebases))
                {
                    codebases = new PackageInfoProvider.CodebaseCollection();
                    packageService2CodebaseCollection.Add(packageServiceId, codebases);
                }
                // Each codebase carries the resolved service id, which is Guid.Empty for rows
                // without a server.
                PackageInfoProvider.Codebase codebase = new PackageInfoProvider.Codebase(row.Url, row.Snapshot, packageServiceId);
                codebases.Add(codebase);
            }

            foreach (KeyValuePair<System.Guid, PackageInfoProvider.CodebaseCollection> entry in packageService2CodebaseCollection)
            {
                AddCodeBasesToCache(packageId, entry.Key, entry.Value);
            }
        }
        /// <summary>
        /// Runs spGetNSPackageCodebases for one package, builds codebases without a service id,
        /// caches them under Guid.Empty, and returns the same collection.
        /// </summary>
        private PackageInfoProvider.CodebaseCollection LoadNSPackageCodebasesIntoCache(System.Guid packageId, string nsSnapshot)
        {
            PackageInfoProvider.CodebaseCollection codebases = new PackageInfoProvider.CodebaseCollection();
            // The reader's inner using closes it before the context is disposed at the end of this
            // block.
            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                System.Data.IDbCommand cmd = dbContext.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "spGetNSPackageCodebases";
                dbContext.AddParameter(cmd, "@packageId", System.Data.DbType.Guid).Value = packageId;
                using (System.Data.IDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Column 0 is the URL; rows without one are skipped rather than producing
                        // a codebase with no URL.
                        if (dr.IsDBNull(0))
                            continue;
                        string url = dr.GetString(0);
                        string snapshot;
                        // The snapshot is read from column 1; when it is null the caller's
                        // nsSnapshot is used.
                        if (dr.IsDBNull(1))
                            snapshot = nsSnapshot;
                        else
                            snapshot = dr.GetString(1);
                        PackageInfoProvider.Codebase codebase = new PackageInfoProvider.Codebase(url, snapshot);
                        codebases.Add(codebase);
                    }
                }
            }

            // Cached even when empty, so a package with no rows is not queried again until its
            // entry expires or is invalidated.
            AddCodeBasesToCache(packageId, System.Guid.Empty, codebases);
            return codebases;
        }
        #endregion

        /// <summary>
        /// Gets the cached package codebases in NSPackageCodebaseCollection structure for all codebases of a package that belong to all of the specified packages.
        /// </summary>
        /// <param name="packages"></param>
        /// <returns></returns>
        public PackageInfoProvider.PackageCodebaseCollection GetNSPackageCodebases(System.Collections.Generic.IEnumerable<System.Guid> packages, string nsSnapshot)
        {
            // Builds one PackageCodebase per package that has at least one codebase; packages with
            // none are left out, so the result can be shorter than the input.
            PackageInfoProvider.PackageCodebaseCollection packageCodebases = new PackageInfoProvider.PackageCodebaseCollection();
            foreach (System.Guid package in packages)
            {
                // Copied into a fresh collection so the returned PackageCodebase does not hold the
                // very collection stored in the cache.
                PackageInfoProvider.CodebaseCollection codebases = new PackageInfoProvider.CodebaseCollection();
                PackageInfoProvider.CodebaseCollection NSCodebases = GetNSCodebasesFromCache(package, nsSnapshot);
                if (!ListHelper.IsNullOrEmpty(NSCodebases))
                {
                    foreach (PackageInfoProvider.Codebase codebase in NSCodebases)
                    {
                        codebases.Add(codebase);
                    }
                }
                if (!ListHelper.IsNullOrEmpty(codebases))
                {
                    PackageInfoProvider.PackageCodebase packageCodebase = new PackageInfoProvider.PackageCodebase(package, codebases);
                    packageCodebases.Add(packageCodebase);
                }
            }
            return packageCodebases;
        }

        /// <summary>
        /// Gets the cached package codebases in NSPackageCodebaseCollection structure for all the codebases of a package that belong to all of the specified packages.
        /// </summary>
        /// <param name="packages"></param>
        /// <returns></returns>
        public PackageInfoProvider.PackageCodebaseCollection GetPackageCodebasesForPackageServices(System.Collections.Generic.IEnumerable<System.Guid> packages, System.Collections.Generic.IEnumerable<System.Guid> packageServices)
        {
            // Same shape as GetNSPackageCodebases, but it merges the entries of all given
            // services, and these lookups feed the miss counters. For example, two packages and
            // three services make up to six key lookups.
            PackageInfoProvider.PackageCodebaseCollection packageCodebases = new PackageInfoProvider.PackageCodebaseCollection();
            foreach (System.Guid package in packages)
            {
                PackageInfoProvider.CodebaseCollection codebases = new PackageInfoProvider.CodebaseCollection();
                PackageInfoProvider.CodebaseCollection serviceCodebases = GetCodebasesFromCache(package, packageServices);
                if (!ListHelper.IsNullOrEmpty(serviceCodebases))
                {
                    foreach (PackageInfoProvider.Codebase codebase in serviceCodebases)
                    {
                        codebases.Add(codebase);
                    }
                }
                if (!ListHelper.IsNullOrEmpty(codebases))
                {
                    PackageInfoProvider.PackageCodebase packageCodebase = new PackageInfoProvider.PackageCodebase(package, codebases);
                    packageCodebases.Add(packageCodebase);
                }
            }
            return packageCodebases;
        }


        /// <summary>
        /// Builds the key and the item from the same ids so the item's secondary mappings match its
        /// key. The given collection is stored by reference, and a null or empty one becomes a new
        /// empty collection.
        /// </summary>
        private void AddCodeBasesToCache(System.Guid packageId, System.Guid packageServiceId, PackageInfoProvider.CodebaseCollection codeBases)
        {
            CodebaseCacheKey cacheKey;
            cacheKey.PackageId = packageId;
            cacheKey.PackageServiceId = packageServiceId;

            CodebaseCacheItem codebaseCacheItem = new CodebaseCacheItem();
            codebaseCacheItem.PackageId = packageId;
            codebaseCacheItem.PackageServiceId = packageServiceId;
            if (ListHelper.IsNullOrEmpty(codeBases))
                codebaseCacheItem.Codebases = new PackageInfoProvider.CodebaseCollection();
            else
                codebaseCacheItem.Codebases = codeBases;

            packageCodebaseCache.Add(cacheKey, codebaseCacheItem);
        }
    }
}
