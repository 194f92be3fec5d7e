using System;

namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for CachedItemPriority.
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public enum CachedItemPriority
	{
		Low = 0,
		
		Normal,
		
		High,
		
		/// <summary>
		/// The scavenger never removes items with this priority. The numeric order of the values
		/// also breaks ties in LFU ordering.
		/// </summary>
		NotRemovable
	}
}
