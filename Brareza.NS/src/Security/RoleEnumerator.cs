/*
 * Walks a RoleCollection by index, starting one position before the first element.
 */
using System;
using System.Collections;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Implementation of the IEnumerator type for roles.
	/// </summary>
	[Serializable]
	public class RoleEnumerator : IEnumerator
	{
		#region Private members
		private int m_index;
		private RoleCollection m_collection;
		#endregion

		#region CTor
		public RoleEnumerator(RoleCollection collection)
		{
			m_collection = collection;
			m_index = -1;
		}
		#endregion

		#region Interface methods
		public object Current
		{
			get
			{
				// Before the first MoveNext, or after Reset, the index is -1 and that value is
				// passed to the collection's indexer.
				return m_collection[m_index];
			}
		}

		public bool MoveNext()
		{
			// With Count 3, indexes 0, 1 and 2 are reached; after that the test fails and the
			// index stays on the last element.
			if (m_index < m_collection.Count - 1)
			{
				m_index++;
				return true;
			}

			return false;
		}

		public void Reset()
		{
			m_index = -1;
		}
		#endregion
	}
}
