using System;

namespace Brareza.NS.Security
{
	// The allow and deny entries of a security descriptor.
	[Serializable]
	public class DiscretionaryAccessControlList : AccessControlList
	{
		public DiscretionaryAccessControlList()
			: base( AccessControlListType.Discretionary )
		{
		}

		public DiscretionaryAccessControlList( AccessControlListFlag flags )
			: base( AccessControlListType.Discretionary, flags )
		{
		}

		public int Add( AccessControlEntry ace )
		{
			return AccessControlEntries.Add( ace );
		}

		public bool Contains( AccessControlEntry ace )
		{
			return m_aces != null && m_aces.Contains( ace );
		}

		public void Remove( AccessControlEntry ace )
		{
			if( m_aces != null )
				m_aces.Remove( ace );
		}

		public DiscretionaryAccessControlList Copy()
		{
			var copy = new DiscretionaryAccessControlList( m_flags );
			if( m_aces != null )
				copy.m_aces = m_aces.Copy();
			return copy;
		}
	}
}
