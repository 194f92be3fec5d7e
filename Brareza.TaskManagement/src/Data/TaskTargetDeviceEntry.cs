/*
 * Holds one target device's identity and attributes, builds one from a SQL reader row, and orders
 * devices by name without regard to case. A cache entry then groups such devices under read-only
 * Guid keys together with an expiry time. The cache entry's expiry check uses the current UTC
 * time, so callers set ExpireTime in UTC or use DateTime.MaxValue for an entry that never expires.
 */
using System;
using Brareza.DotNetLib;
using Brareza.TaskManagement.Common;
using Brareza.NS.ResourceManagement;

namespace Brareza.TaskManagement.Data
{
	/// <summary>
	/// Both CompareTo overloads order by Name using ordinal comparison that ignores case, so "pc1"
	/// and "PC1" compare as 0 and sorting keeps no defined order between them.
	/// </summary>
	public class TaskTargetDeviceEntry : IComparable, IComparable<TaskTargetDeviceEntry>
	{
		protected string		m_macAddress;
		protected BrarezaResourceGuid	m_guid;
		protected NSItemGuid	m_resourceTypeGuid;
		protected string		m_name;
		protected bool			m_bIsManaged;
		protected bool			m_bIsLocal;
		protected string		m_oSName;
		protected string m_domain;
		protected string		m_iPAddress;

		public string MACAddress
		{
			get { return m_macAddress; }
			set { m_macAddress = value; }
		}
		public BrarezaResourceGuid Guid
		{
			get { return m_guid; }
			set { m_guid = value; }
		}
		public NSItemGuid ResourceTypeGuid
		{
			get { return m_resourceTypeGuid; }
			set { m_resourceTypeGuid = value; }
		}
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		public bool IsManaged
		{
			get { return m_bIsManaged; }
			set { m_bIsManaged = value; }
		}
		public bool IsLocal
		{
			get { return m_bIsLocal; }
			set { m_bIsLocal = value; }
		}
		public string OSName
		{
			get { return m_oSName; }
			set { m_oSName = value; }
		}
		public string Domain
		{
			get { return m_domain; }
			set { m_domain = value; }
		}
		public string IPAddress
		{
			get { return m_iPAddress; }
			set { m_iPAddress = value; }
		}
		public bool IsComputerResource
		{
			get
			{
				// ResourceTypeGuid is cast to BrarezaGuid before comparing, so only the computer
				// and virtual machine types count; any other resource type gives false.
				return (BrarezaGuid)ResourceTypeGuid == ResourceType.ComputerTypeGuid
					|| (BrarezaGuid)ResourceTypeGuid == ResourceType.VirtualMachineTypeGuid;
			}
		}


		public TaskTargetDeviceEntry()
		{
		}

		public TaskTargetDeviceEntry(
			BrarezaResourceGuid guid,
			NSItemGuid	 resourceTypeGuid,
			string name,
			bool bIsManaged,
			bool bIsLocal,
			string iPAddress,
			string macAddress,
			string oSName,
			string domain)
		{
			m_guid = guid;
			m_resourceTypeGuid = resourceTypeGuid;
			m_name = name;
			m_bIsManaged = bIsManaged;
			m_bIsLocal = bIsLocal;
			m_iPAddress = iPAddress;
			m_macAddress = macAddress;
			m_oSName = oSName;
			m_domain = domain;
		}

		public int CompareTo(object obj)
		{
			// An argument that is not a TaskTargetDeviceEntry throws InvalidCastException at the
			// cast.
			return string.Compare(Name, ((TaskTargetDeviceEntry)obj).Name, StringComparison.OrdinalIgnoreCase);
		}

		public int CompareTo(TaskTargetDeviceEntry other)
		{
			return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
		}
		
		

		/// <summary>
		/// The resource guid comes from the caller rather than from the row. IsManaged and IsLocal
		/// are read as integers, so any nonzero value such as 1 or -1 gives true and only 0 gives
		/// false. Column names must match exactly, including the spaces in "IP Address", "MAC
		/// Address" and "OS Name".
		/// </summary>
		internal static TaskTargetDeviceEntry Read(System.Data.SqlClient.SqlDataReader dr, Guid guid)
		{
			return new TaskTargetDeviceEntry(
				new BrarezaResourceGuid(guid),
				new NSItemGuid(Diagnostics.Utility.GuidOps.Obj2Guid(dr["ResourceTypeGuid"])),
				Diagnostics.Utility.StringOps.ToString(dr["Name"]),
				Convert.ToInt32(dr["IsManaged"]) != 0,
				Convert.ToInt32(dr["IsLocal"]) != 0,
				Diagnostics.Utility.StringOps.ToString(dr["IP Address"]),
				Diagnostics.Utility.StringOps.ToString(dr["MAC Address"]),
				Diagnostics.Utility.StringOps.ToString(dr["OS Name"]),
				Diagnostics.Utility.StringOps.ToString(dr["Domain"])
				);
		}
	}

	internal class TaskTargetDeviceCacheEntry
	{
		/// <summary>
		/// Mutable so an entry can be given a new expiry without rebuilding its device map.
		/// </summary>
		internal DateTime ExpireTime;
		internal readonly Brareza.Common.Collections.Generic.ReadOnlyDictionary<Guid, TaskTargetDeviceEntry> TargetDevices;



		public int Count
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get { return TargetDevices.Count; }
		}

		public bool IsEmpty
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get { return Count == 0; }
		}



		public TaskTargetDeviceCacheEntry(System.Collections.Generic.IDictionary<Guid, TaskTargetDeviceEntry> devices, DateTime expireTime)
		{
			// Wraps the caller's dictionary in a read-only view, so the entry itself offers no way
			// to add or remove devices.
			TargetDevices = new Brareza.Common.Collections.Generic.ReadOnlyDictionary<Guid, TaskTargetDeviceEntry>(devices);
			ExpireTime = expireTime;
		}



		public TaskTargetDeviceCacheEntry(DateTime expireTime, Brareza.Common.Collections.Generic.ReadOnlyDictionary<Guid, TaskTargetDeviceEntry> devices)
		{
			// Keeps the same read-only dictionary reference the caller passed in.
			TargetDevices = devices;
			ExpireTime = expireTime;
		}

		public bool IsExpired
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get { return (ExpireTime != DateTime.MaxValue && DateTime.UtcNow >= ExpireTime); }
		}
	}
	
}
