using System;

namespace Brareza.NS.Security
{
	// The base of discretionary and system access control lists. The entry collection is created
	// on first add.
	[Serializable]
	public abstract class AccessControlList
	{
		protected AccessControlEntryCollection m_aces;
		protected AccessControlListFlag m_flags;
		private readonly AccessControlListType m_type;

		protected AccessControlList( AccessControlListType type )
			: this( type, AccessControlListFlag.None )
		{
		}

		protected AccessControlList( AccessControlListType type, AccessControlListFlag flags )
		{
			m_type = type;
			m_flags = flags;
		}

		public AccessControlListType Type
		{
			get { return m_type; }
		}

		public AccessControlListFlag Flags
		{
			get { return m_flags; }
		}

		public int Count
		{
			get { return m_aces == null ? 0 : m_aces.Count; }
		}

		public AccessControlEntry this[ int index ]
		{
			get
			{
				if( m_aces == null )
					throw new ArgumentOutOfRangeException( "index" );
				return m_aces[index];
			}
		}

		// The entries; setting replaces them all.
		public AccessControlEntryCollection AccessControlEntries
		{
			get
			{
				if( m_aces == null )
					m_aces = new AccessControlEntryCollection();
				return m_aces;
			}
			set { m_aces = value; }
		}

		public void RemoveAt( int index )
		{
			if( m_aces == null )
				throw new ArgumentOutOfRangeException( "index" );
			m_aces.RemoveAt( index );
		}
	}
}
