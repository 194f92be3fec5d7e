using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Tree.DataAccessLayer;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Builds the item tree a selector shows: the folders under the roots rootSql selects, holding the
	/// items of includeAllQuery that excludeQuery does not select and on which the user holds every
	/// given permission.
	/// </summary>
	internal static class SelectorTree
	{
		private const int MaxDepth = 64;

		/// <summary>
		/// hideEmptyFolders drops the empty folders marked hidden-on-empty; alwaysHideEmptyFolders drops
		/// every folder with nothing to select below it. The result is an itemTree element holding
		/// nested item elements (guid, name, imgUrl, isFolder).
		/// </summary>
		public static string BuildSelectorTreeXml(string includeAllQuery, string rootSql, string excludeQuery,
			GuidCollection permissions, bool hideEmptyFolders, bool alwaysHideEmptyFolders)
		{
			List<Guid> roots = DatabaseAbilities.ExecuteGuidList(rootSql, 16);
			Set<Guid> included = string.IsNullOrEmpty(includeAllQuery) ? null : new Set<Guid>(DatabaseAbilities.ExecuteGuidList(includeAllQuery, 256));
			Set<Guid> excluded = string.IsNullOrEmpty(excludeQuery) ? new Set<Guid>() : new Set<Guid>(DatabaseAbilities.ExecuteGuidList(excludeQuery, 16));

			var children = new Dictionary<Guid, List<QueryItemTreeRow>>();
			var rootRows = new List<QueryItemTreeRow>();
			if (roots.Count > 0)
			{
				foreach (QueryItemTreeRow row in TreeDAL.Instance.spGetTree3(roots, MaxDepth, false))
				{
					if (row.ItemGuid == row.RootItemGuid)
					{
						rootRows.Add(row);
						continue;
					}
					List<QueryItemTreeRow> list;
					if (!children.TryGetValue(row.ParentFolderGuid, out list))
						children[row.ParentFolderGuid] = list = new List<QueryItemTreeRow>();
					list.Add(row);
				}
			}

			XmlDocument doc = new XmlDocument();
			XmlElement tree = doc.CreateElement("itemTree");
			doc.AppendChild(tree);
			foreach (QueryItemTreeRow row in rootRows)
				AddRow(tree, row, children, included, excluded, permissions, hideEmptyFolders, alwaysHideEmptyFolders, new Set<Guid>());
			return doc.OuterXml;
		}

		// Adds the row's element under the parent when it is selectable or (for a folder) kept; true when added.
		private static bool AddRow(XmlElement parent, QueryItemTreeRow row, Dictionary<Guid, List<QueryItemTreeRow>> children,
			Set<Guid> included, Set<Guid> excluded, GuidCollection permissions, bool hideEmptyFolders, bool alwaysHideEmptyFolders, Set<Guid> visited)
		{
			if (visited.Contains(row.ItemGuid) || excluded.Contains(row.ItemGuid))
				return false;
			visited.Add(row.ItemGuid);
			foreach (Guid permission in permissions)
			{
				if (!SecurityCache.Demand(row.ItemGuid, permission))
					return false;
			}

			XmlElement element = parent.OwnerDocument.CreateElement("item");
			element.SetAttribute("guid", row.ItemGuid.ToString());
			element.SetAttribute("name", Item.GetName(row.ItemGuid));
			element.SetAttribute("imgUrl", row.ImageUrl ?? string.Empty);
			element.SetAttribute("isFolder", row.IsFolder ? "true" : "false");

			bool hasContent = false;
			List<QueryItemTreeRow> list;
			if (children.TryGetValue(row.ItemGuid, out list))
			{
				foreach (QueryItemTreeRow child in list)
					hasContent |= AddRow(element, child, children, included, excluded, permissions, hideEmptyFolders, alwaysHideEmptyFolders, visited);
			}

			bool keep;
			if (!row.IsFolder)
				keep = included == null || included.Contains(row.ItemGuid);
			else if (hasContent)
				keep = true;
			else if (alwaysHideEmptyFolders)
				keep = false;
			else
				keep = !(hideEmptyFolders && (row.Attributes & (int)ItemAttributes.HiddenOnEmpty) != 0);

			if (keep)
				parent.AppendChild(element);
			return keep;
		}
	}
}
