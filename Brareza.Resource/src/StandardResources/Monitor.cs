/*
 * Monitor asset resource built on the fixed asset type: the constructor sets its resource type
 * from a constant, tree nodes show a fixed icon path, and context menu building goes straight to
 * the base class.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.Resource.Constants;
using Brareza.Resource.StandardResources;
using Brareza.Resource.StandardResources.DataAccessLayer;

namespace Brareza.Resource.StandardResources
{
	[Serializable]
	[Guid("7D82AFFD-C0A1-47d9-9C09-E6DCA6E51789")]
	public class Monitor : FixedAssetResource
	{
        public Monitor() : base()
        {
            ResourceTypeGuid = GeneralConstants.constMonitorTypeGuid;
        }

		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
		{	
			base.OnGetCurrentContextMenu (args, contextMenu);
		}

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/Icons/icn16monitor.ico";
        }
	}
}
