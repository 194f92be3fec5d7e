using System;
using System.Collections;
using System.Xml.Schema;

using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.LoggingService;


namespace Brareza.NS.ItemManagement
{
	[Serializable]
	public class ItemReferenceEnumerator : IEnumerator
	{
		private int							index;
		private ItemReferenceCollection		collection;

		/// <summary>
		/// constructs a new enumerator
		/// </summary>
		/// <param name="collection">Collection</param>
		public ItemReferenceEnumerator( ItemReferenceCollection collection ) 
		{
			// Starting at -1 means Current is not valid until MoveNext has been called once, as
			// IEnumerator requires.
			this.collection		= collection;
			index				= -1;
		}
		
		#region IEnumerator Members
	
		/// <summary>
		/// gets the current object
		/// </summary>
		public object Current
		{
			get { return collection[ index ]; }
		}
		
		/// <summary>
		/// moves to the next object
		/// </summary>
		public bool MoveNext()
		{
			// Count - 1 is the last valid index. An empty collection gives -1, so MoveNext returns
			// false at once.
			if( index < collection.Count - 1 )
			{
				index++;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// resets the index to the start
		/// </summary>
		public void Reset()
		{
			index = -1;
		}
	
		#endregion
	}
}
