using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.Common;

namespace Brareza.Resource.StandardResources
{
	/// <summary>
	/// Represents a network attached printer.
	/// </summary>
	[Guid("BC1F2401-D9BF-46b1-A58D-E101E4FD2063")]
	[Serializable]
	public class NetworkPrinterResource : FixedAssetResource 
	{
		/// <summary>
		/// Constructor for the NetworkPrinterResource class.
		/// </summary>
		public NetworkPrinterResource()
		{
			// Every printer instance is created with the network printer resource type.
			ResourceTypeGuid = Brareza.Resource.Constants.GeneralConstants.constNetworkPrinterTypeGuid;
		}

		#region DO NOT DELETE Overrides of ResourceItem

		/// <summary>
		/// An override that only calls the base class; the region title marks it to be kept.
		/// </summary>
		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
		{
			base.OnGetCurrentContextMenu (args, contextMenu);
		}
		#endregion

		/// <summary>
		/// Gets the cached resource icon key.
		/// </summary>
		protected override string OnGetTreeNodeImage(Brareza.NS.ItemManagement.TreeNodeImage treeNodeImage)
		{
			return "/Brareza/Icons/icn16printer.ico";
		}

	}
}
