using System;
using System.Collections.Generic;
using Brareza.Resource.Replication;

namespace Brareza.Resource
{
	/// <summary>
	/// The replication modes of a resource type's data classes, by data class guid.
	/// </summary>
	[Serializable]
	public class DataClassReplicationModeCollection
	{
		private Dictionary<Guid, DataClassReplicationMode> m_modes = new Dictionary<Guid, DataClassReplicationMode>();

		/// <summary>
		/// The mode recorded for the data class, or null when none is.
		/// </summary>
		public DataClassReplicationMode this[Guid dataClassGuid]
		{
			get
			{
				DataClassReplicationMode mode;
				return m_modes.TryGetValue(dataClassGuid, out mode) ? mode : null;
			}
		}

		public bool Contains(Guid dataClassGuid)
		{
			return m_modes.ContainsKey(dataClassGuid);
		}

		public void Add(Guid dataClassGuid, ResourceReplicationMode mode)
		{
			m_modes.Add(dataClassGuid, new DataClassReplicationMode(mode));
		}

		public void Clear()
		{
			m_modes.Clear();
		}
	}
}
