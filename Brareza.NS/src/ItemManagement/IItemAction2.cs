using System;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Implementing this interface allows an implementation of this interface
	/// to register for functional item actions that can display on the actions button
	/// </summary>
	[Guid("B1B7DA93-95F3-4dae-AC3A-481ED21FD76C")]
	public interface IItemAction2 : IItemAction
	{
		/// <summary>
		/// Determines whether the item action should apply or not, based on the server side criteria.;
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		bool DoesItemActionApply(ItemActionData data);
	}
}
