/*
 * A serializable item with a fixed COM Guid that adds nothing to BaseOpenSaveItem.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.SiteServer
{
	[Serializable]
	[Guid( "F192E144-BD53-45cd-9A5A-35E67FB279FC")]
	public class SubnetOpenSaveItem : BaseOpenSaveItem
    {

		public SubnetOpenSaveItem ()
		{
		}
	}
}
