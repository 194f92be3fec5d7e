/*
 * An item with a settable Enabled flag, so callers can switch it on or off.
 */
using System;
using System.Runtime.InteropServices;


namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("DC8547C4-34D9-4e2b-B9B0-2BEEF9758EE1")]
	public interface IItemActive: IItem
	{
		/// <exclude />
		bool Enabled {
			get;
			set;
		}
	}
}
