using System;
using Brareza.Resource.Replication;

namespace Brareza.Resource
{
	/// <summary>
	/// The replication mode recorded for one data class of a resource type.
	/// </summary>
	[Serializable]
	public class DataClassReplicationMode
	{
		private ResourceReplicationMode m_mode;

		public DataClassReplicationMode(ResourceReplicationMode mode)
		{
			m_mode = mode;
		}

		public ResourceReplicationMode Mode
		{
			get { return m_mode; }
		}
	}
}
