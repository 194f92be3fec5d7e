using System;
using System.Collections;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Walks a ParameterCollection by index.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	internal class ParameterEnumerator : IEnumerator
	{
		private readonly ParameterCollection m_collection;
		private int m_index = -1;

		public ParameterEnumerator(ParameterCollection collection)
		{
			m_collection = collection;
		}

		public object Current
		{
			get { return m_collection[m_index]; }
		}

		public bool MoveNext()
		{
			return ++m_index < m_collection.Count;
		}

		public void Reset()
		{
			m_index = -1;
		}
	}
}
