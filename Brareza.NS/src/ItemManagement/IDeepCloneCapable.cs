using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Hooks around a legacy deep clone; the state value is threaded from the Before call to the
	/// After call.
	/// </summary>
	[Guid("3127E5FC-8EF1-47f7-B461-ACCE5A5DFC65")]
	public interface IDeepCloneCapable
	{
		/// <summary>
		/// Implement GetEstimatedItemCount(). This is the number of items
		/// expected to be deep cloned. If the number is way off, it will
		/// still work, just less pretty. Must be immediate, not a cached
		/// value.
		/// </summary>
		/// <returns>Estimated number of items to be deep cloned.</returns>
		int GetEstimatedItemCount();

		/// <param name="state"></param> Can be any object, will be passed between OnBeforeLegacyClone and OnAfterLegacyClone
		/// <returns></returns> Returns state, so it can be passed on to OnAfterLegacyClone
		object OnBeforeLegacyClone(object state);

		/// <summary>
		/// Implement OnAfterLegacyClone, right before Save and Dispose
		/// </summary>
		/// <param name="state"></param> Object returned from OnBeforeLegacyClone().
		object OnAfterLegacyClone(object state);
	}
}
