/*
 * Holds a replication depth and a parameter table; with the parameterless constructor the depth is
 * the enum's zero value.
 */
using System;

using System.Runtime.InteropServices;

using Brareza.NS.Logging;

namespace Brareza.NS.ItemManagement
{
	[Obsolete("Use SerializationContext", false)]
	[Guid("BB094864-DB8F-49bb-80C9-6FE420A8590E")]
	[Serializable]
	public class ReplicationOptions : IReplicationOptions
	{
		private Brareza.NS.ItemManagement.ReplicationDepth m_attribs;
		private System.Collections.Hashtable m_htParams = new System.Collections.Hashtable();

		public ReplicationOptions()
		{
		}

		public ReplicationOptions(ReplicationDepth ReplicationDepth)
		{
			m_attribs = ReplicationDepth;
		}

		public Brareza.NS.ItemManagement.ReplicationDepth ReplicationDepth
		{
			get { return m_attribs; }
			set { m_attribs = value; }
		}

		/// <summary>
		/// The table is created with the object and has no setter, so callers change its entries in
		/// place.
		/// </summary>
		public System.Collections.Hashtable Parameters
		{
			get
			{
				return m_htParams;
			}
		}
	}
}
