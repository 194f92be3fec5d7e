using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Tree;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.WebControls;
using Brareza.NS.Security;

namespace Brareza.NS.UI.DataProviders {

	/// <summary>
	/// Data provider for a role selector tree view, based upon RoleSecTreeViewProvider
	/// </summary>
	[Guid("b83ff036-4cb7-4f9b-b2f8-8d97a20bf36a")]
	public class RoleSecSelectorTreeViewProvider : RoleSecTreeViewProvider {

		#region Constructor
		public RoleSecSelectorTreeViewProvider() : base() {
			EscapeMode = default(EscapeFor);
		}
		#endregion

		#region Overrides of ResourceTreeProviderBase

		/// <summary>
		/// Wraps whatever the base tree returns under one synthetic root node; an empty result is
		/// returned as is, with no root added.
		/// </summary>
		public override System.Collections.Generic.IList<ITreeViewNode> GetTreeNodes(int depth) {
			using (AdminDatabaseContext.GetTopContext()) {
				IList<ITreeViewNode> rtn;

				rtn = base.GetTreeNodes(depth);

				if (rtn.Count > 0) {
					List<Guid> guidsFound;
					Guid? guidCommonParentNodeGuid;
					bool parentsNotEqual;

					{
						// calculate the common parent folder for all folders above
						// if not found, then its potentially the root
						//
						guidCommonParentNodeGuid = null;
						parentsNotEqual = false;
						guidsFound = new List<Guid>();
						// Nodes whose Id is not a GUID are skipped here but are still moved under
						// the root below.
						foreach (ITreeViewNode node in rtn) {
							Guid guidFound;

							if (GuidOps.TryParse(node.Id, out guidFound)) {
								guidsFound.Add(guidFound);

								// An item with no parent folder counts as Guid.Empty, so two
								// parentless nodes agree on an empty parent.
								Guid guidParentFolder = Item.GetParentFolderGuidNullable(guidFound) ?? Guid.Empty;
								if (guidCommonParentNodeGuid == null || guidParentFolder != guidCommonParentNodeGuid) {
									if (guidCommonParentNodeGuid == null) {
										guidCommonParentNodeGuid = guidParentFolder;
									} else {
										// The first mismatch settles the outcome, so the loop
										// stops there.
										parentsNotEqual = true;
										break;
									}
								}
							}
						}

						if (parentsNotEqual) {
							// common parent lookup failed, use the root folder
							// make sure to add a beginning root node
							guidCommonParentNodeGuid = Guid.Empty;
						}
					}

					{
						// create root node
						ITreeViewNode rootNode = CreateRootNode(guidCommonParentNodeGuid ?? Guid.Empty);

						// add existing nodes to root
						foreach (ITreeViewNode node in rtn) {
							rootNode.ChildNodes.Add(node);
						}

						// recreate the nodes array and add root + items
						rtn = new List<ITreeViewNode> { rootNode };
					}
				}

				return rtn;
			}
		}

		#endregion

		/// <summary>
		/// The root's Id is always RootFolderGuid, whatever guidNode is; guidNode only supplies the
		/// caption and icon.
		/// </summary>
		private ITreeViewNode CreateRootNode(Guid guidNode)
		{
			string strName = "";
			string strItemName = "/Brareza/images/icn20Folder.gif";

			IItem item;
			if (guidNode != Guid.Empty
				&& Item.TryGetItem(guidNode, ItemLoadFlags.IgnoreSecurity, out item))
			{
				strName = item.Name;

				if (item is IItemPresentation)
				{
					strItemName = ((IItemPresentation)item).GetTreeNodeImage(TreeNodeImage.Default);
				}
			}

			// Also covers an item whose name is empty, not only a missing or Guid.Empty folder.
			if (String.IsNullOrEmpty(strName))
			{
				BrarezaResourceManager rm = BrarezaResourceManager.GetResourceManager(typeof(RoleSecSelectorTreeViewProvider));
				
				const string name = "strRootFolder";
				strName = rm.GetString(name) ?? "Root Folder";
			}

			var rootNode = new TreeViewNodeClass
			{
				Expanded = true,
				Expandable = true,
				Id = RootFolderGuid.ToString(),
				ImageUrl = strItemName,
				Text = Escaping.Escape(strName, EscapeMode)
			};

			return rootNode;
		}

		#region Constants

		/// <summary>
		/// The guid of the root folder; not necessarily the parent folder of everything returned
		/// </summary>
		public static readonly Guid RootFolderGuid = new Guid("DF5CACB8-D0AC-4483-8D34-FAC34691FC64");

		#endregion
	}
}
