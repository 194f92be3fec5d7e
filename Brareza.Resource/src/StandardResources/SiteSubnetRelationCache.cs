using System;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using Brareza.Common.Caching;
using Brareza.Common.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.NS;
using Brareza.NS.Caching;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Resource.StandardResources.DataAccessLayer;
using Brareza.GroupCommunications.Constructs;

namespace Brareza.Resource.StandardResources
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// Caches site/subnet relation data. This class periodically invalidates the cache to keep the site/subnet mappings
	/// as up to date as possible. However, if the Invalidate() method is called, the cache is invalidated immediately.
	/// 
	/// In addition, whenever the cache is invalidated, an event is sent to other servers so that they will also invalidate
	/// their caches. However, this first check is optimistic if an Invalidate() call happens while another is already taking
	/// place. The synchronization between multiple invalidations is handled by the SingletonCache class.
	/// </summary>
	public static class SiteSubnetRelationCache
	{
		#region Private objects

		private static int invalidateTime = 300000;
		private static Timer invalidater;

		private static int cacheStatTime = 60000;
		private static Timer cacheStatReporter;

		private static SharedEvent<EventArgs> remoteInvalidation;
		private static object invalidLock = new object();

		#endregion

		#region Instantiation

		/// <summary>
		/// Static constructor to setup cache objects
		/// </summary>
		static SiteSubnetRelationCache()
		{
			// Both timers first fire after one period and then repeat: invalidation every 300000
			// ms (five minutes), statistics every 60000 ms.
			invalidater = new Timer(new TimerCallback(InvalidateTimerCallback), null, invalidateTime, invalidateTime);
			cacheStatReporter = new Timer(new TimerCallback(CacheStatTimerCallback), null, cacheStatTime, cacheStatTime);

			// The caches are created before their Load handlers are attached, so each handler is
			// in place before any Get can trigger a load.
			siteSubnetCaches = new DbTransactedSingletonCache<SiteSubnetCaches>(TimeSpan.FromMilliseconds(timeout));
			siteCaches = new DbTransactedSingletonCache<SiteCaches>(TimeSpan.FromMilliseconds(timeout));
			subnetCaches = new DbTransactedSingletonCache<SubnetCaches>(TimeSpan.FromMilliseconds(timeout));
			subnetHierarchyCaches = new DbTransactedSingletonCache<SubnetHierarchyCaches>(TimeSpan.FromMilliseconds(timeout));

			subnetCaches.Load +=new EventHandler<LoadEventArgs<SiteSubnetRelationCache.SubnetCaches>>(LoadSubnets);
			siteCaches.Load +=new EventHandler<LoadEventArgs<SiteSubnetRelationCache.SiteCaches>>(LoadSites);
			siteSubnetCaches.Load +=new EventHandler<LoadEventArgs<SiteSubnetRelationCache.SiteSubnetCaches>>(LoadSiteSubnets);
			subnetHierarchyCaches.Load+=new EventHandler<LoadEventArgs<SubnetHierarchyCaches>>(LoadSubnetHierarchy);
		}

		/// <summary>
		/// Occurs when timer for invalidation fires.
		/// </summary>
		/// <param name="state">Unused.</param>
		private static void InvalidateTimerCallback(object state)
		{
			try
			{
				// Timer callbacks run on a pool thread with no caller identity, so the reload runs
				// under the service account.
				using(Impersonate.ImpersonateAsSvc())
					LocalInvalidate();
			}
			catch(Exception ex)
			{
				// Timer callbacks must not throw, since an unhandled exception on a pool thread
				// would end the process.
				EventLog.ReportException("Site-subnet relation cache failed to invalidate on timer.", ex);
			}
		}

		/// <summary>
		/// Occurs when time expires to gather cache statisticas and report them on the eventlog
		/// </summary>
		/// <param name="state">Unused.</param>
		private static void CacheStatTimerCallback(object state)
		{
			try
			{
				EventLog.ReportVerbose(siteSubnetCaches.FormatCacheStats("SiteSubnetCache"));
				EventLog.ReportVerbose(siteCaches.FormatCacheStats("SiteCache"));
				EventLog.ReportVerbose(subnetCaches.FormatCacheStats("SubnetCache"));
				EventLog.ReportVerbose(subnetHierarchyCaches.FormatCacheStats("SubnetHierarchyCache"));
			}
			catch(Exception ex)
			{
				// Reporting the failure is itself guarded, so a failing event log cannot throw out
				// of the timer callback.
				try
				{
					EventLog.ReportException("Unexpected failure reporting cache statistics.", ex);
				}
				catch
				{ }
			}
		}

		#endregion

		/// <summary>
		/// Invalidates the cache, and sends an event to all other servers so they can do the
		/// same.
		/// </summary>
		public static void Invalidate()
		{
			// The local caches are cleared before the other servers are told, so this server never
			// serves old data after returning.
			LocalInvalidate();
			EnsureListening();

			remoteInvalidation.Raise(EventArgs.Empty);
		}
		
		/// <summary>
		/// Invalidates the cache without sending a cluster event.
		/// </summary>
		private static void LocalInvalidate()
		{
			// All four caches are invalidated together. The hierarchy cache is built from the
			// subnet cache, so clearing only one of them would leave the two out of step.
			subnetCaches.Invalidate();
			siteCaches.Invalidate();
			siteSubnetCaches.Invalidate();
			subnetHierarchyCaches.Invalidate();

			if(Invalidated != null)
				Invalidated(null, EventArgs.Empty);
		}

		/// <summary>
		/// Double-checked lock so the shared event is created and subscribed only once, even when
		/// several loads or invalidations run at the same time.
		/// </summary>
		private static void EnsureListening()
		{
			if(remoteInvalidation == null)
			{
				lock(invalidLock)
				{
					if(remoteInvalidation == null)
					{
						remoteInvalidation = new SharedEvent<EventArgs>(Server.GetNSChannel(), "SiteSubnetRelationCache");

						remoteInvalidation.Event += new SharedEvent<EventArgs>.SharedEventHandler(remoteInvalidation_Event);
					}
				}
			}
		}

		private static void remoteInvalidation_Event(Brareza.GroupCommunications.Address sender, EventArgs args)
		{
			// Raise in Invalidate also reaches this server. Ignoring our own address avoids
			// invalidating twice, since Invalidate has already invalidated locally.
			if(!Server.GetNSChannel().LocalAddress.Equals(sender))
				LocalInvalidate();
		}

		/// <summary>
		/// This event is raised when the cache is invalidated.
		/// </summary>
		public static event EventHandler Invalidated;

		#region Main Cache Code

		private class SiteSubnetCaches
		{
			public Dictionary<Guid, Guid> SubnetToSites = null;

			public MultiDictionary<Guid, Guid> SitesToSubnets = null;
		}
		
		private static int timeout = 10000;

		/// <summary>
		/// Contains the singleton cache for site/subnet relation data.
		/// </summary>
		private static DbTransactedSingletonCache<SiteSubnetCaches> siteSubnetCaches;
		
		/// <summary>
		/// Loads the site/subnet relation data when the SingletonCache requests it.
		/// </summary>
		/// <param name="sender">The object requesting the load.</param>
		/// <param name="args">Receives the loaded data.</param>
		private static void LoadSiteSubnets(object sender, LoadEventArgs<SiteSubnetCaches> args)
		{
			args.LoadedData = new SiteSubnetCaches();
			try
			{
				TypedRecordset<SiteSubnetMapRow> rs = SiteSubnetDAL.Instance.spGetSiteSubnetMap();

				args.LoadedData.SubnetToSites = new Dictionary<Guid, Guid>();
				args.LoadedData.SitesToSubnets = new MultiDictionary<Guid, Guid>();

				foreach(SiteSubnetMapRow row in rs)
				{
					Guid siteId = row.SiteId;
					Guid subnetId = row.SubnetId;

					// A subnet keeps only the first site seen for it. Each further site for the
					// same subnet is logged and otherwise ignored.
					if(!args.LoadedData.SubnetToSites.ContainsKey(subnetId))
					{
						args.LoadedData.SubnetToSites.Add(subnetId, siteId);
						args.LoadedData.SitesToSubnets.Add(siteId, subnetId);
					}
					else
					{
						Guid additionalSiteId = args.LoadedData.SubnetToSites[subnetId];

						// The exception is thrown and caught here only to give ReportException an
						// exception object; it never leaves the loop.
						try
						{
							throw new BrireRenException($"Subnet is resource associated with more then one site. Subnet:{subnetId} First Site {additionalSiteId}, Additional Site: {siteId}");
						}
						catch(Exception ex)
						{
							EventLog.ReportException("Subnet in multiple sites", ex);
						}
					}
				}
			}
			catch(Exception ex)
			{
				EventLog.ReportException("An error occured loading site/subnet relation data from the database.", ex);
				throw;
			}

			// Every loader calls EnsureListening, so the first load subscribes this server to
			// remote invalidations even if Invalidate is never called.
			EnsureListening();
		}

		private class SiteCaches
		{
			public Dictionary<Guid, SiteResource> Sites = null;
		}
		
		/// <summary>
		/// Contains the singleton cache for site data.
		/// </summary>
		private static DbTransactedSingletonCache<SiteCaches> siteCaches;
		
		/// <summary>
		/// Loads the site data when the SingletonCache requests it.
		/// </summary>
		/// <param name="sender">The object requesting the load.</param>
		/// <param name="args">Receives the loaded data.</param>
		private static void LoadSites(object sender, LoadEventArgs<SiteCaches> args)
		{
			List<Guid> siteGuids = new List<Guid>();

			try
			{
				TypedRecordset<SiteRow> rsSites = SiteSubnetDAL.Instance.spSWDGetSites();

				foreach(SiteRow siteResourceRow in rsSites)
					siteGuids.Add(siteResourceRow.SiteId);
			}
			catch(Exception exc)
			{
				EventLog.ReportError(String.Format("Unable to get the defined sites (Exception: {0})", exc.ToString()));
				throw;
			}

			args.LoadedData = new SiteCaches();
			// Sites are loaded with security checks ignored, so the cache holds every site
			// whatever the identity of the caller that triggered the load.
			IList<SiteResource> sites = Item.GetItems<SiteResource>(siteGuids, ItemLoadFlags.IgnoreSecurity);

			args.LoadedData.Sites = new Dictionary<Guid, SiteResource>();
			foreach(SiteResource site in sites)
				args.LoadedData.Sites.Add(site.Guid, site);

			EnsureListening();
		}

		private class SubnetCaches
		{
			public Dictionary<int, Dictionary<IPAddress, Guid>> SubnetLookup = null;

			public Dictionary<Guid, SubnetData> Subnets = null;

		}

		private class SubnetData
		{
			public IPAddress SubnetIP;
			public IPAddress SubnetMask;
			public int SubnetMaskSize;
		}

		/// <summary>
		/// Contains the singleton cache for subnet data.
		/// </summary>
		private static DbTransactedSingletonCache<SubnetCaches> subnetCaches;

		/// <summary>
		/// Loads the subnet data when the SingletonCache requests it.
		/// </summary>
		/// <param name="sender">The object requesting the load.</param>
		/// <param name="args">Receives the loaded data.</param>
		private static void LoadSubnets(object sender, LoadEventArgs<SubnetCaches> args)
		{
			args.LoadedData = new SubnetCaches();

			try
			{
				TypedRecordset<SubnetRow> rs = SiteSubnetDAL.Instance.spGetSubnets();

				args.LoadedData.Subnets = new Dictionary<Guid, SubnetData>();
				args.LoadedData.SubnetLookup = new Dictionary<int, Dictionary<IPAddress, Guid>>();
				foreach(SubnetRow row in rs)
				{
					try
					{
						string subnetMask = row.SubnetMask;

						// Host masks (/32) are skipped, so single-address entries never take part
						// in lookups or in the hierarchy.
						if(subnetMask == "255.255.255.255")
						{
							continue;
						}

						IPAddress subnetIP = IPAddress.Parse(row.SubnetIP);
						IPAddress subnetMaskIP = IPAddress.Parse(subnetMask);

						int subnetMaskBits = SubnetResource.CountMaskBits(subnetMaskIP);
						subnetIP = SubnetResource.ApplyMask(subnetIP, subnetMaskBits);

						Guid subnetId = row.SubnetId;

						SubnetData data = new SubnetData();
						data.SubnetIP = subnetIP;
						data.SubnetMask = subnetMaskIP;
						data.SubnetMaskSize = subnetMaskBits;
						args.LoadedData.Subnets.Add(subnetId, data);

						Dictionary<IPAddress, Guid> subnetMapForMaskSize;
						if(!args.LoadedData.SubnetLookup.TryGetValue(subnetMaskBits, out subnetMapForMaskSize))
						{
							subnetMapForMaskSize = new Dictionary<IPAddress, Guid>();
							args.LoadedData.SubnetLookup.Add(subnetMaskBits, subnetMapForMaskSize);
						}
						// The indexer, unlike Add, lets a later row with the same masked address
						// and mask size replace the id in the lookup. Subnets.Add above still
						// throws on a duplicate subnet id, and that row is then skipped by the
						// catch below.
						subnetMapForMaskSize[subnetIP] = subnetId;
					}
					catch(Exception ex)
					{
						// A bad row is logged and skipped so one malformed subnet does not fail
						// the whole load.
						EventLog.ReportWarning(string.Format("Unable to load a subnet (Exception: {0}), Continuing.", ex.ToString()));
					}
				}
			}
			catch(Exception ex)
			{
				EventLog.ReportException("Unable to load subnets.", ex);
				throw;
			}

			EnsureListening();
		}
		
		/// <summary>
		/// Gets a list of all the sites.
		/// </summary>
		/// <returns>A set containing guids</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetSiteGuids()
		{
			SiteCaches cache = siteCaches.Get();

			return new Set<Guid>(cache.Sites.Keys);
		}

		/// <summary>
		/// Gets a list of all the sites.
		/// </summary>
		/// <returns>A set of SiteResources</returns>
		public static Brareza.Common.Collections.Generic.ISet<SiteResource> GetSites()
		{
			SiteCaches cache = siteCaches.Get();

			return new Set<SiteResource>(cache.Sites.Values);
		}

		/// <summary>
		/// Determines if there are any site resources.
		/// </summary>
		public static bool SitesExist
		{
			get
			{
				SiteCaches cache = siteCaches.Get();

				return cache.Sites.Count > 0;

			}
		}
		#endregion

		#region Subnet Hierarchy Members

		private class SubnetHierarchyCaches
		{
			public Dictionary<Guid, SubnetHierarchyNode> SubnetHierarchy = null;
		}

		/// <summary>
		/// Contains the singleton cache for Subnet Hierarchy data.
		/// </summary>
		private static DbTransactedSingletonCache<SubnetHierarchyCaches> subnetHierarchyCaches;

		/// <summary>
		/// Builds the subnet hierarchy when the SingletonCache requests it.
		/// </summary>
		/// <param name="sender">The object requesting the load.</param>
		/// <param name="args">Receives the loaded data.</param>
		private static void LoadSubnetHierarchy(object sender, LoadEventArgs<SubnetHierarchyCaches> args)
		{
			args.LoadedData = new SubnetHierarchyCaches();

			// The hierarchy is built from the subnet cache, so it shows the subnet data as of this
			// load.
			SubnetCaches subnetCache = subnetCaches.Get();

			args.LoadedData.SubnetHierarchy = new Dictionary<Guid, SubnetHierarchyNode>();

			SubnetHierarchyNode root = new SubnetHierarchyNode();
			args.LoadedData.SubnetHierarchy.Add(Guid.Empty, root);

			// Subnets are placed in order of increasing mask size, so every possible parent (a
			// shorter mask) is already in the tree when a child is added; reversing this order
			// would attach children to the root. The upper bound 128 covers IPv6 as well as IPv4.
			for(int iMaskSize = 0; iMaskSize <= 128; iMaskSize++)
			{
				Dictionary<IPAddress, Guid> subnetsForMaskSize;
				if(subnetCache.SubnetLookup.TryGetValue(iMaskSize, out subnetsForMaskSize))
				{
					foreach(KeyValuePair<IPAddress, Guid> subnet in subnetsForMaskSize)
					{
						Guid subnetId = subnet.Value;

						SubnetHierarchyNode child = new SubnetHierarchyNode();
						child.ItemGuid = subnetId;

						// FindParent descends only through nodes whose mask is shorter than this
						// subnet's, so the node returned is the deepest already-placed subnet that
						// contains this one.
						SubnetHierarchyNode parent = FindParent(root, subnet.Key, iMaskSize);
						parent.Children.Add(child);

						Dictionary<IPAddress, SubnetHierarchyNode> childrenLookup;
						if(!parent.ChildrenLookup.TryGetValue(iMaskSize, out childrenLookup))
						{
							childrenLookup = new Dictionary<IPAddress, SubnetHierarchyNode>();
							parent.ChildrenLookup.Add(iMaskSize, childrenLookup);
						}

						SubnetHierarchyNode existingChild;
						if(!childrenLookup.TryGetValue(subnet.Key, out existingChild))
						{
							childrenLookup.Add(subnet.Key, child);
						}
						else
						{
							// Two subnets with the same masked address and mask size under one
							// parent should not occur, because LoadSubnets keeps only one id per
							// address and mask size; hitting this aborts the whole hierarchy load.
							throw new Exception("Subnet hierarchy loading broken, badly.");
						}

						args.LoadedData.SubnetHierarchy.Add(subnetId, child);
					}
				}
			}

			EnsureListening();
		}

		/// <summary>
		/// Gets the immediate parent/child chain for the specified subnet.
		/// </summary>
		/// <param name="subnetId">The subnet id.</param>
		/// <returns>A hierarchy node containing parent/child chain.</returns>
		public static SubnetHierarchyNode GetSubnetHierarchy(Guid subnetId)
		{
			SubnetHierarchyCaches cache = subnetHierarchyCaches.Get();

			SubnetHierarchyNode node;
			if(cache.SubnetHierarchy.TryGetValue(subnetId, out node))
				return node;

			return null;
		}

		/// <summary>
		/// Gets all parent subnets for a specified subnet id.
		/// </summary>
		/// <param name="subnetId">The subnet id.</param>
		/// <returns>An ordered list from closest parent subnet to furthest parent subnet, or null if the subnet is unknown.</returns>
		public static IList<Guid> GetParentSubnets(Guid subnetId)
		{
			SubnetCaches cache = subnetCaches.Get();

			SubnetData sn;
			// Null, rather than an empty list, means the subnet is unknown. Callers such as
			// GetSiteParticipationForSubnet depend on this.
			if(!cache.Subnets.TryGetValue(subnetId, out sn))
				return null;

			List<Guid> results = new List<Guid>();
			IPAddress subnetAddress = sn.SubnetIP;

			int currentSubnetBitsInUse = sn.SubnetMaskSize;

			// Walks the mask sizes from one shorter than this subnet's down to 0, so the parents
			// come closest first. Example: for a /24, masks 23 down to 0 are checked, and a /16
			// and a /0 that exist would be returned in that order.
			for(int subnetBitsInUse = currentSubnetBitsInUse - 1; subnetBitsInUse >= 0; subnetBitsInUse--)
			{
				Dictionary<IPAddress, Guid> subnetsForMaskSize;
				if(cache.SubnetLookup.TryGetValue(subnetBitsInUse, out subnetsForMaskSize))
				{
					IPAddress parentSubnetAddress = SubnetResource.ApplyMask(subnetAddress, subnetBitsInUse);
					Guid subnet;
					if(subnetsForMaskSize.TryGetValue(parentSubnetAddress, out subnet))
					{
						results.Add(subnet);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Walks matching hierarchy nodes to find the immediate parent of a subnet. Does not take greedy masks into account.
		/// </summary>
		private static SubnetHierarchyNode FindParent(SubnetHierarchyNode currentPossible, IPAddress ipAddress, int level)
		{
			// Each ChildrenLookup key is a mask size. Only shorter masks can contain a subnet of
			// size "level", so equal or longer ones are skipped.
			foreach(KeyValuePair<int, Dictionary<IPAddress, SubnetHierarchyNode>> pair in currentPossible.ChildrenLookup)
			{
				if(level <= pair.Key)
					continue;

				IPAddress bitEditedIP = SubnetResource.ApplyMask(ipAddress, pair.Key);

				SubnetHierarchyNode parent;
				if(pair.Value.TryGetValue(bitEditedIP, out parent))
				{
					// Recurses into the first containing child. The search then continues below
					// that child rather than comparing it with sibling mask sizes.
					return FindParent(parent, ipAddress, level);
				}
			}

			return currentPossible;
		}

		#endregion

		#region TCP/IP Resolution Members

		/// <summary>
		/// Gets the most immediate subnet for a collection of tcpip addresses.
		/// 
		/// If there are no subnets found, an empty set is returned.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>The closest subnet for each address (or empty set if not found).</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetClosestSubnetsForAddresses(IEnumerable<string> tcpipAddresses)
		{
			return GetClosestSubnetsForAddresses(ConvertIPStrings(tcpipAddresses));
		}

		/// <summary>
		/// Gets the most immediate subnet for a collection of tcpip addresses.
		/// 
		/// If there are no subnets found, an empty set is returned.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>The closest subnet for each address (or empty set if not found).</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetClosestSubnetsForAddresses(IEnumerable<IPAddress> tcpipAddresses)
		{
			SubnetLimit subnetLimit = SubnetLimit.ClosestOnly;

			return GetSubnetsForAddresses(tcpipAddresses, subnetLimit);
		}

		/// <summary>
		/// Gets all subnets for a collection of tcpip addresses.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>All subnets for each address.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetSubnetsForAddresses(IEnumerable<string> tcpipAddresses)
		{
			return GetSubnetsForAddresses(ConvertIPStrings(tcpipAddresses));
		}

		/// <summary>
		/// Gets all subnets for a collection of tcpip addresses.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>All subnets for each address.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetSubnetsForAddresses(IEnumerable<IPAddress> tcpipAddresses)
		{
			SubnetLimit subnetLimit = SubnetLimit.All;

			return GetSubnetsForAddresses(tcpipAddresses, subnetLimit);
		}

		/// <summary>
		/// Gets subnets for a collection of tcpip addresses limited to the closest site's subnets.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>Subnets limited by site.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetSubnetsLimitedBySitesForAddresses(IEnumerable<string> tcpipAddresses)
		{
			return GetSubnetsLimitedBySitesForAddresses(ConvertIPStrings(tcpipAddresses));
		}

		/// <summary>
		/// Gets subnets for a collection of tcpip addresses limited to the closest site's subnets.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>Subnets limited by site.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetSubnetsLimitedBySitesForAddresses(IEnumerable<IPAddress> tcpipAddresses)
		{
			SubnetLimit subnetLimit = SubnetLimit.Sites;

			return GetSubnetsForAddresses(tcpipAddresses, subnetLimit);
		}

		/// <summary>
		/// Limits which subnets are returned for an address.
		/// </summary>
		private enum SubnetLimit
		{
			ClosestOnly,
			Sites,
			All
		}


		/// <summary>
		/// Fetches subnets for specified TCP/IP addresses.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <param name="subnetLimit">Type of results to return.</param>
		/// <returns>All subnets for each address.</returns>
		private static Brareza.Common.Collections.Generic.ISet<Guid> GetSubnetsForAddresses(IEnumerable<IPAddress> tcpipAddresses, SubnetLimit subnetLimit)
		{
			SubnetCaches subnetCache = subnetCaches.Get();
			SiteSubnetCaches siteSubnetCache = null;
			if(subnetLimit == SubnetLimit.Sites)
				siteSubnetCache = siteSubnetCaches.Get();

			Set<Guid> results = new Set<Guid>();
			foreach(IPAddress tcpipAddress in tcpipAddresses)
			{
				// Any, broadcast, loopback and IPv6 Any addresses are skipped, so they add nothing
				// to the result.
				if(IsInvalidIPAddress(tcpipAddress))
					continue;

				GetSubnetsForAddress(results, tcpipAddress, subnetLimit, subnetCache, siteSubnetCache);
			}

			return results;
		}

		/// <summary>
		/// Gets subnets for specified TCP/IP address.
		/// </summary>
		/// <param name="results">The result container.</param>
		/// <param name="tcpipAddress">The IP Address to search.</param>
		/// <param name="subnetLimit">The limit of subnets to return.</param>
		/// <param name="subnetCache">The subnet cache.</param>
		/// <param name="siteSubnetCache">The site subnet cache. Only used when limiting subnets to site.</param>
		private static void GetSubnetsForAddress(Brareza.Common.Collections.Generic.ISet<Guid> results, IPAddress tcpipAddress, SubnetLimit subnetLimit, SubnetCaches subnetCache, SiteSubnetCaches siteSubnetCache)
		{
			// Scans from the full address length down to 0, so the longest (most specific)
			// matching mask is found first. Example: an IPv4 address gives 4 bytes << 3 = 32, so
			// masks 32 through 0 are tried; an IPv6 address tries 128 through 0.
			for(int addressBits = tcpipAddress.GetAddressBytes().Length << 3; addressBits >= 0; addressBits--)
			{
				Dictionary<IPAddress, Guid> bitEditedSubnets;
				if(subnetCache.SubnetLookup.TryGetValue(addressBits, out bitEditedSubnets))
				{
					IPAddress maskedAddress = SubnetResource.ApplyMask(tcpipAddress, addressBits);
					Guid subnet;
					if(bitEditedSubnets.TryGetValue(maskedAddress, out subnet))
					{
						results.Add(subnet);

						// In Sites mode the walk keeps adding enclosing subnets until it reaches
						// the first one that has a site assigned, then stops, so the result is
						// every subnet from the closest up to and including the nearest
						// site-bearing one.
						if(subnetLimit == SubnetLimit.Sites && siteSubnetCache.SubnetToSites.ContainsKey(subnet))
						{
							return;
						}

						// ClosestOnly returns after the first hit, which is the longest matching
						// mask because of the descending loop.
						if(subnetLimit == SubnetLimit.ClosestOnly)
						{
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the closest sites for multiple addresses.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>The closest site for each address.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetClosestSitesForAddresses(IEnumerable<string> tcpipAddresses)
		{
			return GetClosestSitesForAddresses(ConvertIPStrings(tcpipAddresses));
		}

		/// <summary>
		/// Gets the closest sites for multiple addresses.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>The closest site for each address.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetClosestSitesForAddresses(IEnumerable<IPAddress> tcpipAddresses)
		{
			bool getClosestSiteOnly = true;

			return GetSitesForAddresses(tcpipAddresses, getClosestSiteOnly);
		}

		/// <summary>
		/// Gets the closest site for one TCP/IP address.
		/// </summary>
		/// <param name="tcpipAddress">The TCP/IP address.</param>
		/// <returns>The guid of the closest site, if it exists. Returns <see cref="Guid.Empty"/> otherwise.</returns>
		public static Guid GetClosestSiteForAddress(IPAddress tcpipAddress)
		{
			// Returns the single element if there is one. An address that is skipped or unmatched
			// gives Guid.Empty.
			Brareza.Common.Collections.Generic.ISet<Guid> sites = GetClosestSitesForAddresses(new IPAddress[] { tcpipAddress });
			foreach(Guid siteId in sites)
				return siteId;

			return Guid.Empty;
		}

		/// <summary>
		/// Gets the sites for multiple addresses.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>All sites for each address.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetSitesForAddresses(IEnumerable<string> tcpipAddresses)
		{
			return GetSitesForAddresses(ConvertIPStrings(tcpipAddresses));
		}

		/// <summary>
		/// Gets the sites for multiple addresses.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <returns>All sites for each address.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetSitesForAddresses(IEnumerable<IPAddress> tcpipAddresses)
		{
			bool getClosestSiteOnly = false;

			return GetSitesForAddresses(tcpipAddresses, getClosestSiteOnly);
		}

		/// <summary>
		/// Converts a set of IP strings to IPAddress' 
		/// </summary>
		private static IEnumerable<IPAddress> ConvertIPStrings(IEnumerable<string> tcpipAddresses)
		{
			List<IPAddress> addresses = new List<IPAddress>();

			foreach(string address in tcpipAddresses)
			{
				// IPAddress.Parse throws on a malformed string, so one bad entry fails the whole
				// call.
				addresses.Add(IPAddress.Parse(address));
			}

			return addresses;
		}

		/// <summary>
		/// Gets sites for multiple addresses.
		/// </summary>
		/// <param name="tcpipAddresses">The addresses to look up the subnet for.</param>
		/// <param name="getClosestSiteOnly">Should only closest site be returned?</param>
		/// <returns>The sites found for the addresses.</returns>
		private static Brareza.Common.Collections.Generic.ISet<Guid> GetSitesForAddresses(IEnumerable<IPAddress> tcpipAddresses, bool getClosestSiteOnly)
		{
			SubnetCaches subnetCache = subnetCaches.Get();
			SiteSubnetCaches siteSubnetCache = siteSubnetCaches.Get();

			Set<Guid> results = new Set<Guid>();
			foreach(IPAddress tcpipAddress in tcpipAddresses)
			{
				if(IsInvalidIPAddress(tcpipAddress))
					continue;

				GetSitesForAddress(results, tcpipAddress, getClosestSiteOnly, subnetCache, siteSubnetCache);
			}

			return results;
		}

		/// <summary>
		/// Determines if the specified IP address is invalid (AnyAddress, BroadcastAddress, etc.)
		/// </summary>
		/// <param name="tcpipAddress">The address to test.</param>
		/// <returns><c>True</c> if the address is invalid, <c>False</c> if valid.</returns>
		private static bool IsInvalidIPAddress(IPAddress tcpipAddress)
		{
			return tcpipAddress.Equals(IPAddress.Any) ||
				tcpipAddress.Equals(IPAddress.Broadcast) ||
				IPAddress.IsLoopback(tcpipAddress) ||
				tcpipAddress.Equals(IPAddress.IPv6Any);
		}

		/// <summary>
		/// Gets sites for an address.
		/// </summary>
		/// <param name="results">Sites results container.</param>
		/// <param name="tcpipAddress">IP Address to find sites for.</param>
		/// <param name="closestSiteOnly">Should only closest site be returned?</param>
		/// <param name="subnetCache">The subnet cache. </param>
		/// <param name="siteSubnetCache">The site subnet cache.</param>
		private static void GetSitesForAddress(Brareza.Common.Collections.Generic.ISet<Guid> results, IPAddress tcpipAddress, bool closestSiteOnly, SubnetCaches subnetCache, SiteSubnetCaches siteSubnetCache)
		{
			for(int addressBits = tcpipAddress.GetAddressBytes().Length << 3; addressBits >= 0; addressBits--)
			{
				Dictionary<IPAddress, Guid> bitEditedSubnets;
				if(subnetCache.SubnetLookup.TryGetValue(addressBits, out bitEditedSubnets))
				{
					IPAddress maskedAddress = SubnetResource.ApplyMask(tcpipAddress, addressBits);
					Guid subnet;
					if(bitEditedSubnets.TryGetValue(maskedAddress, out subnet))
					{
						Guid site;
						// Subnets with no site are passed over, and the walk continues to wider
						// masks until a site is found.
						if(siteSubnetCache.SubnetToSites.TryGetValue(subnet, out site))
						{
							results.Add(site);

							if(closestSiteOnly)
								return;
						}
					}
				}
			}
		}

		#endregion

		#region API Members

		/// <summary>
		/// Gets the site assigned to a given subnet.
		/// </summary>
		/// <param name="subnetId">The subnet to get the site for.</param>
		/// <returns>A site Guid, or <see cref="Guid.Empty"/> if none is assigned.</returns>
		public static Guid GetSiteAssignmentForSubnet(Guid subnetId)
		{
			SiteSubnetCaches siteSubnetCache = siteSubnetCaches.Get();

			Guid siteGuid;
			if(siteSubnetCache.SubnetToSites.TryGetValue(subnetId, out siteGuid))
				return siteGuid;

			return Guid.Empty;
		}

		/// <summary>
		/// Returns a site for the specified subnet. If the subnet has no direct site relation,
		/// will return the closest site. The site returned can be the subnet itself if it has
		/// a site relation.
		/// </summary>
		/// <param name="subnetId">The subnet id.</param>
		/// <returns>A site Guid, or <see cref="Guid.Empty"/> if none is found.</returns>
		public static Guid GetSiteParticipationForSubnet(Guid subnetId)
		{
			Guid siteId = GetSiteAssignmentForSubnet(subnetId);
			if(siteId != Guid.Empty)
				return siteId;

			IList<Guid> parentSubnetIds = GetParentSubnets(subnetId);
			if(parentSubnetIds == null)
				return Guid.Empty;

			SiteSubnetCaches cache = siteSubnetCaches.Get();
			foreach(Guid parentSubnetId in parentSubnetIds)
			{
				// Parents are checked closest first, so the site of the nearest enclosing subnet
				// that has one wins.
				if(cache.SubnetToSites.TryGetValue(parentSubnetId, out siteId))
					return siteId;
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Returns all subnets belonging to the specified site.
		/// </summary>
		/// <param name="siteId">The site's guid.</param>
		/// <returns>Subnet GUIDs.</returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetSubnetsAssignedToSite(Guid siteId)
		{
			SiteSubnetCaches cache = siteSubnetCaches.Get();

			Set<Guid> results;
			Brareza.Common.Collections.Generic.ISet<Guid> found;
			// The result is copied, so callers can change it without touching the cached set.
			if(cache.SitesToSubnets.TryGetValue(siteId, out found))
				results = new Set<Guid>(found);
			else
				results = new Set<Guid>();

			return results;
		}

		/// <summary>
		/// Determines if the specified subnet encompasses all IP addresses.
		/// </summary>
		/// <param name="subnetId">The subnet to check.</param>
		/// <returns><c>True</c> if the subnet encompasses all IP addresses, <c>false</c> otherwise.</returns>
		public static bool IsSubnetAllEncompasing(Guid subnetId)
		{
			SubnetCaches cache = subnetCaches.Get();

			SubnetData data;
			if(cache.Subnets.TryGetValue(subnetId, out data))
			{
				// A mask size of 0 means the subnet matches every address. Unknown ids throw
				// instead of returning false.
				return data.SubnetMaskSize == 0;
			}
			else
				throw new ArgumentException("Specified subnet parameter is not a subnet.");
		}
		
		#endregion
	}
}
