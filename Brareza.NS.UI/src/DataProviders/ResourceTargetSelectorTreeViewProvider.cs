using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Brareza.WebControls;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.Targeting;

namespace Brareza.NS.UI.DataProviders
{
	[Guid("920c0329-4be9-49b0-9060-2e00b6eb6281")]
	public class ResourceTargetSelectorTreeViewProvider : RoleSecTreeViewProvider
	{
		public ResourceTargetSelectorTreeViewProvider() : base(ResourceTargetFolder.DefaultTargetTree, ResourceTargetFolder.DefaultTargetFolder)
		{
			EscapeMode = Brareza.Common.EscapeFor.Html;
		}

		/// <summary>
		/// Returns the tree nodes that comprise the tree.
		/// </summary>
		/// <param name="depth">How deep the tree should be expanded.</param>
		/// <returns>Collection of nodes.</returns>
		public override IList<ITreeViewNode> GetTreeNodes(int depth)
		{
			// Node loading runs inside an admin database context that is disposed once the nodes
			// are built.
			using (ThreadDatabaseContext<AdminDatabaseContext>.GetTopContext())
			{
				// The first level of nodes counts toward the requested depth, so children are
				// expanded one level less; zero or negative depth expands none.
				return GetNodes(RootNodes, depth > 0 ? depth - 1 : 0);
			}
		}
	}
}
