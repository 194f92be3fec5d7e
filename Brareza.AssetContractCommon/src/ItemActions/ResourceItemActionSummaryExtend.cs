/*
 * Resource item action whose save empties its AppliesToClasses list before the base save runs, so
 * every saved version carries an empty class list, whatever was set before.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.ItemActions;
using Brareza.TaskManagement.Jobs;

namespace Brareza.AssetContractCommon.ItemActions
{
	[Guid("85AFB544-1820-4a18-9276-319A812CA838")]
	[Serializable]
    public class ResourceItemActionSummaryExtend : ResourceItemAction
	{
		public ResourceItemActionSummaryExtend()
		{
			
		}

		protected override void OnSave(bool bExistingItem)
		{
			// Default is we apply to everything
			this.AppliesToClasses.Clear();

			base.OnSave (bExistingItem);
		}
	}
}
