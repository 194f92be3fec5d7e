using System;
using System.Collections;

using Brareza.NS;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Encapsulates an enumerator for Brareza item query parameters.
	/// </summary>
	[Serializable]
	public class ItemQueryParamEnumerator: IEnumerator
	{
		#region Private Members

		private int						index;
		private ItemQueryParamCollection	collection;
		#endregion

		#region Public Constructors

		/// <summary>
		/// Constructs a new Brareza item query parameter enumerator.
		/// </summary>
		/// <param name="collection">
		/// The list being enumerated.
		/// </param>
		public ItemQueryParamEnumerator( ItemQueryParamCollection collection )
		{
			this.collection = collection;
			// The index starts at -1, before the first element, so MoveNext must be called before
			// Current. Reading Current first throws from the collection's indexer.
			index = -1;
		}
		#endregion

		#region IEnumerator Members

		/// <summary>
		/// Gets the object at the current position of the enumerator.
		/// </summary>
		/// <returns>
		/// The object at the current position of the enumerator.
		/// </returns>
		public object Current
		{
			get
			{
				return collection[index];
			}
		}

		/// <summary>
		/// Advances the enumerator to the next object.
		/// </summary>
		/// <returns>
		/// A boolean indicating whether the enumerator was advanced successfully.
		/// </returns>
		public bool MoveNext()
		{
			// Count is read on every call, so items added during enumeration are visited and
			// removals shorten the run. No error is raised either way.
			if(index < collection.Count - 1)
			{
				index++;
				return (true);
			}
			else
			{
				return (false);
			}
		}

		/// <summary>
		/// Resets the enumerator to its initial position.
		/// </summary>
		public void Reset()
		{
			index = -1;
		}
		#endregion
	}
}
