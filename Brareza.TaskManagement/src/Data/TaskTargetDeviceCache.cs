using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Brareza.DotNetLib;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Data
{
	/// <summary>
	/// The devices tasks can target, read from the database and kept for a while. The database keeps
	/// its own copy (rebuilt by tmRebuildTaskTargetDeviceCache), which resource changes mark stale.
	/// </summary>
	public static class TaskTargetDeviceCache
	{
		private const string LogCategory = "TaskTargetDeviceCache";

		private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(5);
		private static readonly object SyncObject = new object();
		private static TaskTargetDeviceCacheEntry s_entry;
		private static volatile bool s_databaseCacheStale = true;

		public static IDictionary<Guid, TaskTargetDeviceEntry> GetTargetDevices()
		{
			TaskTargetDeviceCacheEntry entry = s_entry;
			if (entry == null || entry.IsExpired)
			{
				lock (SyncObject)
				{
					entry = s_entry;
					if (entry == null || entry.IsExpired)
					{
						EnsureDatabaseCacheIsUpToDate();
						entry = new TaskTargetDeviceCacheEntry(Load(null), DateTime.UtcNow + CacheLifetime);
						s_entry = entry;
					}
				}
			}
			return entry.TargetDevices;
		}

		/// <summary>
		/// The entries of the given resources that are target devices. With reload, they are read from the
		/// database (they may be newer than the cache) and added to the cache.
		/// </summary>
		public static IDictionary<Guid, TaskTargetDeviceEntry> GetTargetDevices(ICollection<Guid> resources, bool reload)
		{
			Dictionary<Guid, TaskTargetDeviceEntry> found = new Dictionary<Guid, TaskTargetDeviceEntry>();
			if (resources == null || resources.Count == 0)
			{
				return found;
			}
			if (!reload)
			{
				IDictionary<Guid, TaskTargetDeviceEntry> all = GetTargetDevices();
				foreach (Guid resource in resources)
				{
					TaskTargetDeviceEntry device;
					if (all.TryGetValue(resource, out device))
					{
						found[resource] = device;
					}
				}
				return found;
			}

			found = Load(resources);
			if (found.Count > 0)
			{
				lock (SyncObject)
				{
					TaskTargetDeviceCacheEntry entry = s_entry;
					if (entry != null && !entry.IsExpired)
					{
						Dictionary<Guid, TaskTargetDeviceEntry> merged = new Dictionary<Guid, TaskTargetDeviceEntry>(entry.TargetDevices);
						foreach (KeyValuePair<Guid, TaskTargetDeviceEntry> device in found)
						{
							merged[device.Key] = device.Value;
						}
						s_entry = new TaskTargetDeviceCacheEntry(merged, entry.ExpireTime);
					}
				}
			}
			return found;
		}

		[Obsolete("Avoid using 'wrapped guid constructs', use GetTargetDevices")]
		public static Dictionary<BrarezaResourceGuid, TaskTargetDeviceEntry> GetAllDevices()
		{
			return GetTargetDevices().Values.ToDictionary(device => device.Guid);
		}

		/// <summary>
		/// The resources of the list that are target devices.
		/// </summary>
		public static Brareza.Common.Collections.Generic.ISet<Guid> FilterResources(Brareza.Common.Collections.Generic.ISet<Guid> resources)
		{
			IDictionary<Guid, TaskTargetDeviceEntry> devices = GetTargetDevices();
			return new Brareza.Common.Collections.Generic.Set<Guid>(resources.Where(devices.ContainsKey));
		}

		/// <summary>
		/// The name of the target device, from the devices given (the cache when null) or else the database; null when it is none.
		/// </summary>
		public static string ResolveTaskTargetDeviceName(ref Guid resourceGuid, IDictionary<Guid, TaskTargetDeviceEntry> devices)
		{
			TaskTargetDeviceEntry device;
			if ((devices ?? GetTargetDevices()).TryGetValue(resourceGuid, out device)
				|| GetTargetDevices(new[] { resourceGuid }, true).TryGetValue(resourceGuid, out device))
			{
				return device.Name;
			}
			return null;
		}

		/// <summary>
		/// Drops the cached devices; with rebuildDatabaseCache the database copy is rebuilt before the next read.
		/// </summary>
		public static void Clear(bool rebuildDatabaseCache)
		{
			lock (SyncObject)
			{
				s_entry = null;
				if (rebuildDatabaseCache)
				{
					s_databaseCacheStale = true;
				}
			}
		}

		/// <summary>
		/// Resources were added, removed or merged: the devices are read again, after the database copy is rebuilt.
		/// </summary>
		public static void ScheduleRebuild()
		{
			Clear(true);
		}

		public static void EnsureDatabaseCacheIsUpToDate()
		{
			if (!s_databaseCacheStale)
			{
				return;
			}
			lock (SyncObject)
			{
				if (s_databaseCacheStale)
				{
					DatabaseAbilities.ExecuteNonQuery("exec [tmRebuildTaskTargetDeviceCache]");
					s_databaseCacheStale = false;
				}
			}
		}

		// All target devices, or those of the given resources.
		private static Dictionary<Guid, TaskTargetDeviceEntry> Load(ICollection<Guid> resources)
		{
			Action<SqlDataReader, Dictionary<Guid, TaskTargetDeviceEntry>> read = (reader, devices) =>
			{
				Guid guid = reader.GetGuid(reader.GetOrdinal("Guid"));
				devices[guid] = TaskTargetDeviceEntry.Read(reader, guid);
			};
			if (resources == null)
			{
				return DatabaseAbilities.ExecuteContainer("exec [tmGetTaskTargetDevices]", new Dictionary<Guid, TaskTargetDeviceEntry>(), read);
			}
			if (EventLog.IsVerbose)
			{
				EventLog.ReportVerbose("Loading " + resources.Count + " target devices", LogCategory);
			}
			return DatabaseAbilities.ExecuteContainer("exec [tmGetTaskTargetDevicesByGuids] @ResourceGuids",
				new Dictionary<Guid, TaskTargetDeviceEntry>(), read, "@ResourceGuids", string.Join(",", resources));
		}
	}
}
