using System;
using System.Collections.Generic;
using System.Data;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement.DelayLoad;

namespace Brareza.NS.UI.DataProviders
{
	// The namespace Brareza.Resource would hide the Resource class from code under Brareza.
	using Resource = Brareza.NS.ResourceManagement.Resource;
	/// <summary>
	/// The item selector allows an arbitrary criteria to be applied for acceptable values.
	/// </summary>
	public class ReplicationRuleItemSelectorProvider : ItemSelectorProvider
	{
		public ReplicationRuleItemSelectorProvider()
			: base() { }

		public ReplicationRuleItemSelectorProvider(System.Guid startNodeGuid, System.Guid classGuid)
			: base(startNodeGuid, classGuid) { }

		/// <summary>
		/// Retrieves item data from the server
		/// </summary>
		/// <returns>Data set containing post-processed item data</returns>
		public override DataTable GetGridData(Guid currentGroup)
		{
			string sortExpression = "Name";

			DataTable itemTable = new DataTable("itemTable");
			itemTable.Columns.Add("ItemGuid");
			itemTable.Columns.Add(sortExpression);


			Folder folder = Item.GetItem<Folder>(currentGroup, ItemLoadFlags.IgnoreSecurity);
			if (null != folder)
			{
				// Build the list of possible items
				Brareza.Common.Collections.Generic.ISet<Guid> descendents = new Set<Guid>(Folder.GetDescendants(currentGroup, false));
				Brareza.Common.Collections.Generic.ISet<Guid> descendentResources = new Set<Guid>(Folder.GetChildrenByClass(currentGroup, typeof (Resource).GUID));
				descendents = Set<Guid>.Difference(descendents, descendentResources);

				// Keep only the items the current user can read
				Brareza.Common.Collections.Generic.ISet<Guid> targets = SecurityCache.Demand(descendents, new Set<Guid>(new Guid[] { SecurityPermissionConstant.Read }));

				IList<DelayLoadIItem<Item>> delayLoadItems = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Item>(targets, true, ItemLoadFlags.Default, false);

				Dictionary<Guid, bool> folderAttributes = new Dictionary<Guid, bool>();

				foreach (DelayLoadIItem<Item> delayLoadItem in delayLoadItems)
				{
					try
					{
						bool parentVisible = (delayLoadItem.ItemAttributes & ItemAttributes.Hidden) != ItemAttributes.Hidden;
						if (parentVisible && !folderAttributes.TryGetValue(delayLoadItem.ParentFolderGuid, out parentVisible))
						{
							DelayLoadIItem<Item> parentFolder = new DelayLoadIItem<Item>(delayLoadItem.ParentFolderGuid);
							parentVisible = (parentFolder.ItemAttributes & ItemAttributes.Hidden) != ItemAttributes.Hidden;
							folderAttributes[delayLoadItem.ParentFolderGuid] = parentVisible;
						}

						bool thisVisible = (delayLoadItem.ItemAttributes & ItemAttributes.ReadAccessDenied) != ItemAttributes.ReadAccessDenied;

						// List only visible, accessible items
						if (parentVisible && thisVisible)
						{
							DataRow itemRow = itemTable.NewRow();
							itemRow[0] = delayLoadItem.Guid;
							itemRow[1] = delayLoadItem.Name;
							itemTable.Rows.Add(itemRow);
						}
					}
					catch (Exception e)
					{
						EventLog.ReportVerbose(string.Format("ItemSelectorProvider failure: {0}", e.Message));
					}
				}
			}
			// Sort the data
			DataView sortedView = itemTable.DefaultView;
			sortedView.Sort = sortExpression + " asc";

			return sortedView.ToTable();
		}

	}
}
