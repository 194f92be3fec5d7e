/*
 * Gives read and write access to the item that contains the implementing object.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("E64E4021-B53A-43c6-A081-B772B6865204")]
	public interface IContainingItem
	{
		/// <exclude />
		IItem ContainingItem
		{
			get;
			set;
		}
	}
}
