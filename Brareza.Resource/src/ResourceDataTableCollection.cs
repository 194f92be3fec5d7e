using System;
using System.Collections;
using System.Collections.Generic;

using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// The data class tables of one resource, by data class guid or table name; each table is
	/// loaded from its data class the first time it is asked for.
	/// </summary>
	[Serializable]
	public class ResourceDataTableCollection : IEnumerable
	{
		private Guid m_resourceGuid;
		private GuidCollection m_dataClassGuids;
		private Dictionary<Guid, ResourceDataTable> m_tables = new Dictionary<Guid, ResourceDataTable>();

		public ResourceDataTableCollection(Guid resourceGuid, GuidCollection dataClassGuids)
		{
			m_resourceGuid = resourceGuid;
			m_dataClassGuids = dataClassGuids;
		}

		/// <summary>
		/// The table of the data class, or null when the resource type has no such data class.
		/// </summary>
		public ResourceDataTable this[Guid dataClassGuid]
		{
			get
			{
				ResourceDataTable table;
				if (m_tables.TryGetValue(dataClassGuid, out table))
					return table;
				if (!m_dataClassGuids.Contains(dataClassGuid))
					return null;

				IResourceDataClass dataClass = Item.GetItem(dataClassGuid) as IResourceDataClass;
				if (dataClass == null)
					return null;
				table = dataClass.GetResourceTable(m_resourceGuid) as ResourceDataTable;
				m_tables[dataClassGuid] = table;
				return table;
			}
		}

		/// <summary>
		/// The table with this name (e.g. "Inv_Subnet"), or null when no data class of the
		/// resource type has it.
		/// </summary>
		public ResourceDataTable this[string dataTableName]
		{
			get
			{
				foreach (Guid dataClassGuid in m_dataClassGuids)
				{
					ResourceDataClass dataClass;
					if (m_tables.ContainsKey(dataClassGuid))
					{
						if (m_tables[dataClassGuid] != null && string.Equals(m_tables[dataClassGuid].TableName, dataTableName, StringComparison.OrdinalIgnoreCase))
							return m_tables[dataClassGuid];
					}
					else if (Item.TryGetItem(dataClassGuid, out dataClass) && dataClass != null
						&& string.Equals(dataClass.DataTableName, dataTableName, StringComparison.OrdinalIgnoreCase))
					{
						return this[dataClassGuid];
					}
				}
				return null;
			}
		}

		public int Count
		{
			get { return m_dataClassGuids.Count; }
		}

		/// <summary>
		/// Enumerates the tables loaded so far.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			foreach (ResourceDataTable table in m_tables.Values)
			{
				if (table != null)
					yield return table;
			}
		}

		internal void Add(Guid dataClassGuid, ResourceDataTable table)
		{
			m_tables[dataClassGuid] = table;
			if (!m_dataClassGuids.Contains(dataClassGuid))
				m_dataClassGuids.Add(dataClassGuid);
		}
	}
}
