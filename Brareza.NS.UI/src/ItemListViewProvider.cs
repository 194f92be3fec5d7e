/*
 * Builds a DataTable of an item's direct children in a tree for a list control, with one row per
 * child in the node's default sort order. Query string values, the full URL and the browser
 * support level are passed to the tree builder as context. A fragment one level deep is retrieved
 * around the item. Each child's id and name fill the row, plus its item details when present.
 * Finally, column names are replaced by localized names from the resource manager.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;

using Brareza.NS.Utilities;
using Brareza.NS.Tree;
using Brareza.NS.Presentation;

namespace Brareza.NS.UI
{
	/// <summary>
	/// This class creates a datatable to be consumed by the ItemList WebControl
	/// See the ItemListView webusercontrol for usage
	/// </summary>
	[Guid("0fe991b1-d5bd-4e38-97fc-16cb3a37b8ee")]
	[Obsolete("This class will be made internal to the platform.")]
	public class ItemListViewProvider
	{
		public static DataTable GetItemListView(Guid treeGuid, Guid itemGuid, System.Web.UI.Page page)
		{
			BrarezaResourceManager resourceManager = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType); //returns "Brareza.NS.UI.ItemListViewProvider"
			// Pass through querystring variables for QueryableEntitySupportQuery filter criteria
			Hashtable contextData = new Hashtable();
			foreach (String key in page.Request.QueryString.Keys)
			{
				// Query string parts with no name give null keys; those are skipped, because a
				// Hashtable cannot hold a null key.
				if (key != null)
					contextData[key] = page.Request.QueryString[key];
			}

			contextData["Url"] = page.Request.Url.ToString(); // page.Request.QueryString is often not the complete URL
			contextData["BrowserSupportLevel"] = BrowserSupport.GetLevel(page.Request.Browser);

			DataTable dt = new DataTable();
			dt.Columns.Add("ItemGuid", typeof(Guid));
			dt.Columns.Add("Name", typeof(string));
			dt.Columns.Add("ItemType", typeof(string));
			dt.Columns.Add("Description", typeof(string));
			dt.Columns.Add("ModifiedBy", typeof(string));
			dt.Columns.Add("ModifiedDate", typeof(DateTime));
			TreeBuilder builder = TreeBuilder.GetBuilder(treeGuid, contextData);
			builder.IncludeAdditionalDetails = true;

			TreeFragment fragment = builder.RetrieveFragment(itemGuid, 1);
			TreeNode node = null;
			fragment.NodeLookup.TryGetValue(new TreeNodeId(itemGuid, treeGuid), out node);
			// A missing node, or one with no children, yields a table that has columns but no
			// rows.
			if (node != null && node.Children.Count != 0)
			{
				foreach (TreeNode treeNode in node.GetDefaultSortedChildren())
				{
					DataRow newRow = dt.NewRow();
					newRow["ItemGuid"] = treeNode.Id.EntityId;
					newRow["Name"] = treeNode.Name;
					// Children without item details keep DBNull in the type, description,
					// modified-by and modified-date columns.
					ItemTreeNodeAdditionalDetails addDetails = treeNode.AdditionalDetails as ItemTreeNodeAdditionalDetails;
					if (addDetails != null)
					{
						newRow["ItemType"] = addDetails.ItemType;
						newRow["Description"] = addDetails.Description;
						newRow["ModifiedBy"] = addDetails.ModifiedBy;
						newRow["ModifiedDate"] = addDetails.ModifiedTime;
					}

					dt.Rows.Add(newRow);
				}
			}

			LocaliseDataTableColumns(dt, resourceManager);
			return dt;
		}

		/// <summary>
		/// Renames each column that has a resource string, for example "ModifiedDate" to its
		/// localized text. Afterwards, callers must find columns by position or by their localized
		/// names.
		/// </summary>
		protected static DataTable LocaliseDataTableColumns(DataTable dt, System.Resources.ResourceManager rm)
		{
			foreach (DataColumn dc in dt.Columns)
			{
				if (rm.GetString(dc.ColumnName) != null)
				{
					dc.ColumnName = rm.GetString(dc.ColumnName);
				}
			}
			return dt;
		}
	}
}
