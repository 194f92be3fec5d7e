using System;
using System.Collections;
using Brareza.NS.ContextManagement;
using Brareza.NS.LoggingService;

namespace Brareza.NS.Security
{
	[Serializable]
	public class TrusteeEnumerator : IEnumerator
	{
		private int				m_index;
		private TrusteeCollection	m_collection;
	
		/// <summary>
		/// constructs a new enumerator
		/// </summary>
		/// <param name="collection">Collection</param>
		public TrusteeEnumerator( TrusteeCollection collection ) 
		{
			m_collection	= collection;
			m_index			= -1;
		}
		
		#region IEnumerator Members
	
		/// <summary>
		/// gets the current object
		/// </summary>
		public object Current
		{
			// Reading this before the first MoveNext, or after MoveNext has returned false,
			// indexes at -1 or at the last element, as the collection's indexer allows.
			get { return m_collection[ m_index ]; }
		}
		
		/// <summary>
		/// moves to the next object
		/// </summary>
		public bool MoveNext()
		{
			// The index only advances while there is a next element, so it never moves past the
			// last one.
			if( m_index < m_collection.Count - 1 )
			{
				m_index++;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// resets the index to the start
		/// </summary>
		public void Reset()
		{
			m_index = -1;
		}
	
		#endregion
	}

	[Serializable]
	public class ItemPermissionEntryEnumerator : IEnumerator
	{
		private int							m_index;
		private ItemPermissionEntryCollection	m_collection;	
	
		/// <summary>
		/// constructs a new enumerator
		/// </summary>
		/// <param name="collection">Collection</param>
		public ItemPermissionEntryEnumerator( ItemPermissionEntryCollection collection ) 
		{
			m_collection	= collection;
			m_index			= -1;
		}
		
		#region IEnumerator Members
	
		/// <summary>
		/// gets the current object
		/// </summary>
		public object Current
		{
			get { return m_collection[ m_index ]; }
		}
		
		/// <summary>
		/// moves to the next object
		/// </summary>
		public bool MoveNext()
		{
			// On an empty collection Count - 1 is -1, so MoveNext returns false on the first call.
			if( m_index < m_collection.Count - 1 )
			{
				m_index++;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// resets the index to the start
		/// </summary>
		public void Reset()
		{
			// Moves back to before the first element, so MoveNext must be called before Current is
			// read again.
			m_index = -1;
		}
	
		#endregion
	}
}
