using System;
using System.Collections;

namespace Brareza.NS.Security
{
	/// <summary>
	/// AccessControlEntryEnumerator inherits from IEnumerator
	/// </summary>
	[Serializable]
	public class AccessControlEntryEnumerator : IEnumerator
	{
		AccessControlEntryCollection m_collection;
		int m_index;

		/// <summary>
		/// Constructor. Requires a collection class as a parameter
		/// </summary>
		/// <param name="collection">AccessControlEntryCollection</param>
		public AccessControlEntryEnumerator(AccessControlEntryCollection collection)
		{
			m_collection = collection;
			// The index starts at -1, so MoveNext must be called before Current is read.
			m_index = -1;
		}

		#region IEnumerator Members

		/// <summary>
		/// Return the Current item in the permission listing.
		/// </summary>
		public object Current
		{
			get
			{
				return m_collection[m_index];
			}
		}

		/// <summary>
		/// Move the iterator forward one item.
		/// </summary>
		public bool MoveNext()
		{
			// The range is checked against the collection's current Count on every move.
			if(m_index < m_collection.Count - 1)
			{
				m_index++;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Reset the iterator back to the beginning.
		/// </summary>
		public void Reset()
		{
			m_index = -1;
		}

		#endregion
	}
}
