using System;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.Resource
{
	/// <summary>
	/// The associations of one resource at one end (parent or child), one entry per association
	/// type.
	/// </summary>
	[Serializable]
	public class ResourceAssociationsCollection : IEnumerable
	{
		private List<IResourceAssociations> m_associations = new List<IResourceAssociations>();

		/// <summary>
		/// The associations of this type, or null when none are held.
		/// </summary>
		public IResourceAssociations this[Guid resourceAssociationTypeGuid]
		{
			get
			{
				foreach (IResourceAssociations associations in m_associations)
				{
					if (associations.ResourceAssociationTypeGuid == resourceAssociationTypeGuid)
						return associations;
				}
				return null;
			}
		}

		/// <summary>
		/// The position of the associations of this type, or -1.
		/// </summary>
		public int IndexOf(Guid resourceAssociationTypeGuid)
		{
			return m_associations.FindIndex(delegate(IResourceAssociations associations) { return associations.ResourceAssociationTypeGuid == resourceAssociationTypeGuid; });
		}

		public int Count
		{
			get { return m_associations.Count; }
		}

		/// <summary>
		/// Adds the associations, replacing any held for the same association type.
		/// </summary>
		public void Add(IResourceAssociations associations)
		{
			IResourceAssociations existing = this[associations.ResourceAssociationTypeGuid];
			if (existing != null)
				m_associations.Remove(existing);
			m_associations.Add(associations);
		}

		public IEnumerator GetEnumerator()
		{
			return m_associations.GetEnumerator();
		}
	}
}
