using System;
using System.Collections;

namespace Brareza.NS.StandardItems.Purge
{
	/// <summary>
	/// The purge entries of a purge item, in the order added.
	/// </summary>
	[Serializable]
	public class PurgeEntryCollection : CollectionBase
	{
		public int Add(PurgeEntry entry)
		{
			return List.Add(entry);
		}

		public PurgeEntry this[int index]
		{
			get { return (PurgeEntry)List[index]; }
		}
	}
}
