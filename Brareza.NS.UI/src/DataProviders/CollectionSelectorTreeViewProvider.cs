/*
 * Builds a role-secured selector tree of collection folders with an extra leading "All Filters"
 * node. The constructor passes fixed tree and folder guids to the base class. GetTreeNodes opens a
 * database context, collects nodes below the root nodes, then prepends the synthetic node.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Resources;

using Brareza.WebControls;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Security;


namespace Brareza.NS.UI.DataProviders
{
	[Guid("40926878-9059-4a5e-98b1-4f53c7d606d7")]
	public class CollectionSelectorTreeViewProvider : RoleSecTreeViewProvider
	{
		public static readonly Guid RootFolderGuid = new Guid("DF5CACB8-D0AC-4483-8D34-FAC34691FC64");
		
		public CollectionSelectorTreeViewProvider() : base(s_guidTree, s_guidFilters)
		{
			EscapeMode = EscapeFor.Html;
		}

		/// <summary>
		/// Returns the tree nodes that comprise the tree.
		/// </summary>
		/// <param name="depth">How deep the tree should be expanded.</param>
		/// <returns>Collection of nodes.</returns>
		public override IList<ITreeViewNode> GetTreeNodes(int depth)
		{
			using (ThreadDatabaseContext<AdminDatabaseContext>.GetTopContext())
			{
				// The requested depth is reduced by one before it is passed on. For example, depth
				// 3 becomes 2, and depth 0 or any negative depth becomes 0.
				var nodeCollection = GetNodes(RootNodes, depth > 0 ? depth - 1 : 0);

				// Inserted at index 0 so it is listed ahead of every real folder node.
				nodeCollection.Insert(0, CreateAllFiltersNode());

				return nodeCollection;
			}
		}

		private ITreeViewNode CreateAllFiltersNode()
		{
			BrarezaResourceManager engine2BrarezaResourceManager = BrarezaResourceManager.GetResourceManager(typeof(CollectionSelectorTreeViewProvider));

			// Falls back to literal English text when the resource string is missing.
			string allFiltersText = engine2BrarezaResourceManager.GetString("strAllFilters") ?? "All Filters";
			// The node cannot be expanded and carries the empty guid as its id, which keeps it
			// apart from real folder ids.
			TreeViewNodeClass nodeClass = new TreeViewNodeClass()
			{
				Expanded = true,
				Expandable = false,
				Id = Guid.Empty.ToString(),
				ImageUrl = @"/Brareza/images/icn20Folder.gif",
				Text = Escaping.Escape(allFiltersText, EscapeMode)
			};

			return nodeClass;
		}

		private static readonly Guid s_guidFilters = new Guid("A725FB57-09E1-4E9F-BB13-B4600094CF61");
		private static readonly Guid s_guidTree = new Guid("0136C3E7-1502-4c08-8D80-3F5C1787EB75");
	}
}
