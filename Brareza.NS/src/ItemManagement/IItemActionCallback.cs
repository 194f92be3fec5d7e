using System;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// This item must be implemented if the ItemAction TargetType is "Callback."
	/// The ID passed in is the GUID for the item action and the guid and data are passed out
	/// </summary>
	[Guid("CED47511-FE64-4300-BFE7-AD369414FB42")]
	public interface IItemActionCallback
	{
		/// <summary>
		/// The guid for the passed-in item.
		/// </summary>
		/// <param name="itemGuid"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		Guid OnItemActionCallback(Guid itemGuid, string data);

		/// <summary>
		///The guid for a passed-in collection of items.
		/// </summary>
		/// <param name="itemGuids"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		Guid OnItemActionCallback(GuidCollection itemGuids, string data);
	}
}
