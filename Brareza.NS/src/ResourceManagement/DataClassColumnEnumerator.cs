/*
 * Walks the values of a Hashtable of columns in the hashtable's unspecified order, casting each
 * value to DataClassColumn.
 */
using System.Collections;

namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// Summary description for DataClassColumnEnumerator.
	/// </summary>
	public class DataClassColumnEnumerator
	{
		private IDictionaryEnumerator m_enumerator;

		public DataClassColumnEnumerator(System.Collections.Hashtable columns)
		{
			m_enumerator = columns.GetEnumerator();
		}

		public bool MoveNext()
		{
			return m_enumerator.MoveNext();
		}

		public DataClassColumn Current
		{
			get
			{
				// Read this only after MoveNext returns true; a value that is not a
				// DataClassColumn fails the cast.
				return (DataClassColumn)m_enumerator.Value;
			}
		}
	}
}
