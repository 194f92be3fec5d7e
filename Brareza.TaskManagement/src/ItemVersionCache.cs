/*
 * Caches loaded item versions by current-culture name, one SafeObjectCache per culture, behind a
 * static instance that the public static methods use. A lookup resolves an item guid to its latest
 * version guid unless strict is set, then loads through the cache using a database loader.
 * Whenever the cached object's guids no longer match the key, the entry is reloaded. A timer
 * created in the constructor periodically asks each culture cache to clean up. Locker guards the
 * dictionary of caches, while calls on the SafeObjectCache instances run outside it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.UI;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.Exceptions;

namespace Brareza.TaskManagement
{
	public class ItemVersionCache
	{
		private const string LogCategory = "ItemVersionCache";

		[Obsolete("Not in use since 7.5. Please use the lock object \"Locker\" instead.")]
		protected Mutex m_accessCache;

		/// <summary>
		/// Guards m_cache only; the SafeObjectCache instances are called outside this lock.
		/// </summary>
		protected readonly Object Locker = new Object();
		protected Dictionary<string, SafeObjectCache> m_cache = new Dictionary<string, SafeObjectCache>();
		protected Timer m_timer;
		protected int m_timerInterval;

		protected static ItemVersionCache g_ItemVersionCache = new ItemVersionCache();

		public ItemVersionCache()
		{
			// 1,200,000 ms is 20 minutes, used both as the timer's first delay and as its period.
			m_timerInterval = 1200000;
			m_timer = new Timer(Cleanup, null, m_timerInterval, m_timerInterval);
		}

		protected Dictionary<string, SafeObjectCache> GetCacheCopy()
		{
			// This is a shallow copy: the SafeObjectCache objects are shared with m_cache.
			var result = new Dictionary<string, SafeObjectCache>(m_cache.Count);

			lock (Locker)
			{
				foreach (var item in m_cache)
				{
					result.Add(item.Key, item.Value);
				}
			}

			return result;
		}

		protected void Cleanup(object unused)
		{
			if (m_cache == null || m_cache.Count <= 0) return;
			ICollection<SafeObjectCache> cacheValues;

			lock (Locker)
			{
				// Values are copied under the lock, so each cache's own Cleanup runs without
				// holding Locker.
				cacheValues = m_cache.Values.ToList();
			}

			foreach (var safeObjectCache in cacheValues)
			{
				// The interval is passed in seconds: 1,200,000 / 1000 = 1200.
				safeObjectCache.Cleanup(m_timerInterval/1000);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		protected IItemVersion InternalGetItemVersion(Guid itemOrVersionGuid)
		{
			return InternalGetItemVersion(itemOrVersionGuid, false);
		}

		internal IItemVersion InternalGetItemVersion(Guid itemOrVersionGuid, bool strict)
		{
			using( CodeProfiler pr = CodeProfiler.StartProfiling(LogCategory, "InternalGetItemVersion") )
			{
				if ( pr != null )
				{
					CodeProfiler.AttachItemGuid(pr, itemOrVersionGuid);
					CodeProfiler.AttachTrue(pr, "strict", strict);
				}

				var t = typeof(VersionItem);
				var g = itemOrVersionGuid;
				// Each culture name gets its own cache, which is created under the lock the first
				// time it is needed.
				var c = CultureInfo.CurrentCulture.Name;

				SafeObjectCache cache;
				lock (Locker)
				{
					if (!m_cache.TryGetValue(c, out cache))
					{
						cache = new SafeObjectCache();
						m_cache[c] = cache;
					}
				}

				// In strict mode g stays the given guid. Otherwise the guid is treated as an item
				// guid and replaced by its latest version guid, and the given guid is kept when
				// that lookup returns Guid.Empty.
				if (!cache.ContainsObject(t, itemOrVersionGuid) || !strict)
				{
					var gv = strict ? itemOrVersionGuid : GetLatestVersionGuidForItem(new NSItemGuid(itemOrVersionGuid)).Guid;
					g = Guid.Empty != gv ? gv : g;
				}

				// On a miss, the cache calls InternalGetItemVersionFromDatabase with g as its
				// context.
				var item = (IItemVersion)cache.GetObject(t, g, new BrarezaGetObjectDelegate(InternalGetItemVersionFromDatabase), g);

				if (item == null) return null;
				// A hit is valid when g matches either the version guid or the item guid of the
				// cached object.
				if ( g == item.VersionGuid.Guid || g == item.Guid ) return item;

				if (ServerTaskVerboseLevel.Medium)
				{
					EventLog.ReportVerbose(string.Format("Version [Item Guid: {0} Version Guid: {1} Key: {2}] was modified", item.Guid, item.VersionGuid.Guid, g));
				}

				// The cached object no longer matches its key, so it is dropped and reloaded from
				// the database under g.
				item = InvalidateInternalVersion(g, t, cache);
				if (item == null) return null;

				if (ServerTaskVerboseLevel.Medium)
				{
					EventLog.ReportVerbose(string.Format("Loaded version [Item Guid: {0} Version Guid: {1} Key: {2}]", item.Guid, item.VersionGuid.Guid, g));
				}

				// When g was not the item guid, any entry cached under the item guid is also
				// reloaded so that both keys stay in step.
				if ( g == item.Guid ) return item;
				if (!cache.ContainsObject(t, item.Guid)) return item;

				if (ServerTaskVerboseLevel.Medium)
				{
					EventLog.ReportProfile( "Invalidating version by Item Guid: " + item.Guid);
				}

				InvalidateInternalVersion(item.Guid, t, cache);

				return item;
			}
		}

		private IItemVersion InvalidateInternalVersion(Guid versionGuid, Type versionItemType, SafeObjectCache cache)
		{
			if ( cache.ContainsObject(versionItemType, versionGuid) )
			{
				cache.RemoveObject(versionItemType, versionGuid);
			}

			// Loading throws ItemVersionNotFoundException, through GetClassGuidForVersionOrItem,
			// when the guid has no class.
			var item = (IItemVersion)InternalGetItemVersionFromDatabase(versionGuid);
			if (item != null)
			{
				// The item is re-added under the same guid; a null result is not cached.
				cache.AddObject(versionItemType, versionGuid, item, null, false);
			}

			return item;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		protected object InternalGetItemVersionFromDatabase(object context)
		{
			return LoadVersion(new ItemVersionGuid((Guid)context));
		}

		public static IItemVersion LoadVersion(ItemVersionGuid itemVersionGuid)
		{
			using (CodeProfiler pr = CodeProfiler.StartProfiling(LogCategory, "LoadVersion") )
			{
				using (AdminDatabaseContext.GetTopContext())
				{
					// The class guid decides which concrete IItemVersion type ClassActivator
					// creates before the version is loaded into it.
					var cg = GetClassGuidForVersionOrItem(itemVersionGuid.Guid);
					var instance = (IItemVersion)ClassActivator.CreateInstance(cg.Guid);

					instance.LoadVersion(itemVersionGuid);

					return instance;
				}
			}
		}

		public static void Clear()
		{
			lock (g_ItemVersionCache.Locker)
			{
				// Clears every culture's cache, not only the current culture's.
				g_ItemVersionCache.m_cache.Clear();
			}
		}

		public static NSClassGuid GetClassGuidForVersionOrItem(Guid versionOrItemGuid)
		{
			Guid g = DataAccessLayer<TaskManagementDal>.Instance.SelectClassGuidForVersionOrItem(versionOrItemGuid);

			if (g == Guid.Empty)
				throw new ItemVersionNotFoundException(new ItemVersionGuid(versionOrItemGuid));

			return new NSClassGuid(g);
		}

		public static ItemVersionGuid GetLatestVersionGuidForItem(NSItemGuid itemGuid)
		{
			// Selects the row with the highest Version for the item.
			Guid g = DatabaseAbilities.ExecuteScalarGuid(@"select iv.[VersionGuid]
                                           from [dbo].[ItemVersions] iv
                                           where iv.[ItemGuid] = @itemGuid and
                                                 iv.[Version] = (
                                                    select max( iv2.[Version] )
                                                       from [dbo].[ItemVersions] iv2
                                                       where iv2.[ItemGuid] = @itemGuid )", "@itemGuid", itemGuid.Guid);

			return new ItemVersionGuid(g);
		}

		protected void InternalRemoveItemVersion(ItemVersionGuid versionGuid)
		{
			var c = CultureInfo.CurrentCulture.Name;
			SafeObjectCache cache;
			lock (Locker)
			{
				// Removes only from the current culture's cache; other cultures' caches are left
				// untouched.
				if (!m_cache.TryGetValue(c, out cache)) return;
			}

			if(cache != null) cache.RemoveObject(typeof(VersionItem), versionGuid.Guid);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static IItemVersion GetItemVersion(Guid itemOrVersionGuid)
		{
			return GetItemVersion(itemOrVersionGuid, false);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static IItemVersion GetItemVersion(Guid itemOrVersionGuid, bool strict)
		{
			return g_ItemVersionCache.InternalGetItemVersion(itemOrVersionGuid, strict);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static void RemoveItemVersion(ItemVersionGuid itemVersionGuid)
		{
			g_ItemVersionCache.InternalRemoveItemVersion(itemVersionGuid);
		}
	}
}
