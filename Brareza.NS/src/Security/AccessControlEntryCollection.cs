using System;
using System.Collections;

namespace Brareza.NS.Security
{
	// The entries of an access control list, in order.
	[Serializable]
	public class AccessControlEntryCollection : IEnumerable
	{
		private readonly ArrayList m_entries = new ArrayList();

		public int Count
		{
			get { return m_entries.Count; }
		}

		public AccessControlEntry this[ int index ]
		{
			get { return (AccessControlEntry)m_entries[index]; }
			set { m_entries[index] = value; }
		}

		public int Add( AccessControlEntry ace )
		{
			return m_entries.Add( ace );
		}

		public bool Contains( AccessControlEntry ace )
		{
			return m_entries.Contains( ace );
		}

		public int IndexOf( AccessControlEntry ace )
		{
			return m_entries.IndexOf( ace );
		}

		public void Remove( AccessControlEntry ace )
		{
			m_entries.Remove( ace );
		}

		public void RemoveAt( int index )
		{
			m_entries.RemoveAt( index );
		}

		// A copy holding copies of the entries, so changing one collection leaves the other as it is.
		public AccessControlEntryCollection Copy()
		{
			var copy = new AccessControlEntryCollection();
			foreach( AccessControlEntry ace in m_entries )
				copy.Add( ace.Copy() );
			return copy;
		}

		public IEnumerator GetEnumerator()
		{
			return new AccessControlEntryEnumerator( this );
		}
	}
}
