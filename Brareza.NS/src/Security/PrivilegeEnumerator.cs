using System;
using System.Collections;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Indexes the collection directly with no version check, so changes made to the collection
	/// during enumeration are not detected.
	/// </summary>
	[Serializable]
	public class PrivilegeEnumerator : IEnumerator
	{
		private int							m_index;
		private PrivilegeCollection		m_collection;	
	
		/// <summary>
		/// constructs a new enumerator
		/// </summary>
		/// <param name="collection">Collection</param>
		public PrivilegeEnumerator( PrivilegeCollection collection ) 
		{
			m_collection	= collection;
			// Starting at -1 means Current is invalid until MoveNext has been called once.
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
			// Stops on the last element; on an empty collection it returns false without moving.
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
}
