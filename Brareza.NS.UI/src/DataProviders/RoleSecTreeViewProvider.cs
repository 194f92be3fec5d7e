/*
 * Supplies tree view nodes for a configured tree. It asks a TreeBuilder for a fragment, writes the
 * fragment to XML and turns the XML elements into TreeViewNodeClass objects. The builder is set up
 * from this provider's options: roles, class filter, hidden and resource exclusion, and the
 * empty-name and hide-on-empty modes. Each level is capped at MaxChildNodes children, and a "more
 * than N items" placeholder node is added at the cap. When a selected node Guid is set but was not
 * reached, LoadSelectedNode walks its ancestors, loading missing nodes and their children so the
 * path to it is expanded.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Xml;
using Brareza.Common;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Tree.Filters;
using Brareza.NS.UI.Controls;

using Brareza.NS.Tree;
using Brareza.NS.UI.Portal;
using Brareza.NS.Utilities;
using Brareza.Profiling.Support;
using Brareza.WebControls;

using Brareza.Common.Collections.Generic;

namespace Brareza.NS.UI.DataProviders
{
	[System.Runtime.InteropServices.Guid("0b8b2a98-1c87-4f7f-93e6-22a953c0f22d")]
	public class RoleSecTreeViewProvider: NSTreeViewProvider
	{
		/// <summary>
		/// Maximum node guid.
		/// </summary>
		public static readonly Guid MaxNodeGuid = new Guid("71c4537e-65a3-4e4b-984a-7cc711ce255a");
		/// <summary>
		/// The string form is compared with node Ids in LoadSelectedNode to detect the placeholder
		/// node.
		/// </summary>
		private const string MaxNodeGuidString = @"71c4537e-65a3-4e4b-984a-7cc711ce255a";
		private TreeViewNodeClass _oSelectedNode;
		private bool _bShowHiddenItems = false;
		private HideOnEmpty _eHideOnEmptyMode = HideOnEmpty.HiddenOnEmptyItems;

		public RoleSecTreeViewProvider() : base()
		{
		}

		public RoleSecTreeViewProvider(Guid treeGuid, Guid rootNode):base(treeGuid,rootNode)
		{
		}

		internal bool ShowGuidOnEmptyName
		{
			get;
			set;
		}
		public HideOnEmpty HideOnEmptyMode
		{
			get { return _eHideOnEmptyMode; }
			set { _eHideOnEmptyMode = value; }
		}
		/// <summary>
		/// Setting this to true also turns on ExcludeResources; setting it to false leaves
		/// ExcludeResources as it was.
		/// </summary>
		public bool ShowHiddenItems
		{
			get
			{
				return _bShowHiddenItems;
			}
			set
			{
				_bShowHiddenItems = value;
				if (_bShowHiddenItems)
				{
					ExcludeResources = true;
				}
			}
		}

		/// <summary>
		/// Shares its field with ShowHiddenItems, so both properties read and write one value.
		/// </summary>
		public bool ShowItemsWithoutPresentation
		{
			get
			{
				return _bShowHiddenItems;
			}
			set
			{
				_bShowHiddenItems = value;
				if (_bShowHiddenItems)
				{
					ExcludeResources = true;
				}
			}
		}

		[
		Description("If the the property is set to true, it will not return resources"),
		DefaultValue(false)
		]
		public virtual bool ExcludeResources
		{
			get;
			set;
		}

		/// <summary>
		/// Roles.
		/// </summary>
		public string[] Roles { get; set; }

		public override IList<ITreeViewNode> GetTreeNodes(int depth)
		{
			IList<ITreeViewNode> nodes;

			using (AdminDatabaseContext.GetTopContext())
			{
				// The depth passed to the builder is one less than requested, so depth 3 asks for
				// 2, and depth 0, 1 or any negative value asks for 0.
				nodes = GetNodes(RootNodes, (depth > 0) ? (depth - 1) : 0);

				// The selected path is loaded only if AddNode did not already meet the selected
				// node while building.
				if (_oSelectedNode == null && SelectedNodeGuid != Guid.Empty)
				{
					LoadSelectedNode(nodes);
				}
			}

			return nodes;
		}

		protected override ITreeViewNode GetNode(IList<Guid> nodesList, int depth)
		{
			TreeBuilder oTreeBuilder = GetTreeBuidler();

			// An empty list retrieves the whole fragment at the given depth; otherwise the
			// fragment is rooted at the listed Guids.
			TreeFragment oFragment = ((nodesList.Count > 0) ? oTreeBuilder.RetrieveFragment(nodesList, depth) : oTreeBuilder.RetrieveFragment(depth));

			if (null == oFragment || !oFragment.HaveNodes)
			{
				return null;
			}

			// The fragment is written under a "tree" root and parsed again, and only the first
			// tree/node element becomes the result.
			string strXmlOutput = XmlFormatOps.ToXml(delegate(XmlTextWriter xwr) { oFragment.OldWriteXml(xwr); }, "tree", true);

			XmlDocument doc = XmlHelper.LoadXml(strXmlOutput, true);

			XmlElement rootNode = (XmlElement)doc.SelectSingleNode("tree/node");

			TreeViewNodeClass oTreeViewNode = rootNode != null ? CreateNodeFromXmlNode(rootNode) : null;

			return oTreeViewNode;
		}

		private TreeBuilder GetTreeBuidler()
		{
			// Throws when TreeGuid is empty or no builder is returned for it.
			TreeBuilder oTreeBuilder = (TreeGuid != Guid.Empty) ? TreeBuilder.GetBuilder(TreeGuid, new Hashtable()) : null;
			if (TreeGuid == Guid.Empty || oTreeBuilder == null)
			{
				throw new Exception("You must set a TreeGuid.");
			}
			else
			{
				QueryItemTreeBuilder queryItemTreeBuilder = oTreeBuilder as QueryItemTreeBuilder;
				if (queryItemTreeBuilder != null)
				{
					queryItemTreeBuilder.ExcludeResources = ExcludeResources;
					// Hidden items are excluded unless ShowHiddenItems is set.
					queryItemTreeBuilder.ExcludeHidden = !ShowHiddenItems;
					queryItemTreeBuilder.ExcludeWithoutPresentation = false; // this functionality is enabled via ExcludeHidden parameter
				}

				if (Roles != null)
				{
					oTreeBuilder.Roles = Roles;
				}

				oTreeBuilder.ShowGuidOnEmptyName = ShowGuidOnEmptyName;
				oTreeBuilder.HideOnEmptyMode = HideOnEmptyMode;

				// The class filter is added only when it has entries.
				if (ItemClassFilter != null && ItemClassFilter.Count > 0)
				{
					oTreeBuilder.Filters.Add(new ItemClassesTreeFilter(ItemClassFilter, true));
				}

				return oTreeBuilder;
			}
		}

		protected virtual IList<ITreeViewNode> GetNodes(IList<Guid> nodesList, int depth)
		{
			TreeBuilder oTreeBuilder = GetTreeBuidler();

			TreeFragment oFragment = ((nodesList.Count > 0) ? oTreeBuilder.RetrieveFragment(nodesList, depth) : oTreeBuilder.RetrieveFragment(depth));

			if (null == oFragment || !oFragment.HaveNodes)
			{
				return EmptyList<ITreeViewNode>.Instance;
			}

			string strXmlOutput = XmlFormatOps.ToXml(delegate(XmlTextWriter xwr) { oFragment.OldWriteXml(xwr); }, "tree", true);

			XmlDocument doc = XmlHelper.LoadXml(strXmlOutput, true);

			XmlNodeList rootNodeList = doc.SelectNodes("tree/node");
			var nodes = new List<ITreeViewNode>(rootNodeList != null ? rootNodeList.Count : 0);

			if (rootNodeList != null)
			{
				foreach (XmlNode node in rootNodeList)
				{
					TreeViewNodeClass oTreeViewNode = CreateNodeFromXmlNode(node);
					nodes.Add(oTreeViewNode);
				}
			}

			return nodes;
		}

		protected override void AddNode(XmlElement child, ITreeViewNode node)
		{
			// Caps a level. For example, with MaxChildNodes at 50, the call that finds 50 children
			// adds the placeholder, making 51, and every later call finds more than 50 and
			// returns, dropping that child and its subtree.
			if (node.ChildNodes.Count >= MaxChildNodes)
			{
				if (node.ChildNodes.Count == MaxChildNodes)
					CreateMaxNode(node);
				return;
			}
			bool expanded = false;
			if (child.Attributes["expanded"] != null)
			{
				// bool.Parse throws on any value other than "true" or "false", ignoring case.
				expanded = bool.Parse(child.Attributes["expanded"].Value);
			}
			var oTreeViewNode = new TreeViewNodeClass
									 	{
											Expanded = expanded,
									 		Id = child.Attributes["guid"].Value,
									 		ImageUrl = child.Attributes["img"].Value,
									 		Text = Escaping.Escape(child.Attributes["name"].Value, EscapeMode)
									 	};
			// Ids are matched ignoring case, and the last matching node becomes _oSelectedNode.
			if (SelectedNodeGuid != Guid.Empty)
			{
				if (oTreeViewNode.Id.Equals(SelectedNodeGuid.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					oTreeViewNode.Selected = true;
					_oSelectedNode = oTreeViewNode;
				}
			}

			// Here isFolder must be exactly "true", while CreateNodeFromXmlNode reads it with
			// GetAttrBool.
			bool bIsFolder = child.Attributes["isFolder"].Value == "true";

			if (bIsFolder)
			{
				if (!FoldersSelectable)
					oTreeViewNode.Selectable = false;
			}
			else
			{
				// Non-folders are shown expanded and not expandable, so they show no expand
				// control.
				oTreeViewNode.Expanded = true;
				oTreeViewNode.Expandable = false;

			}

			// With ShowFoldersOnly, a non-folder node is not attached, and its children, which are
			// added under it, are not shown either.
			if (!ShowFoldersOnly || bIsFolder)
			{
				node.ChildNodes.Add(oTreeViewNode);
			}

			foreach (XmlElement childNode in child.ChildNodes)
			{
				AddNode(childNode, oTreeViewNode);
			}
		}

		public override string CanRenameTreeNode(string nodeId, string newName)
		{
			return "Cannot Rename";
		}

		protected override void CreateMaxNode(ITreeViewNode oParentNode)
		{
			BrarezaResourceManager rm = BrarezaResourceManager.GetResourceManager(typeof(RoleSecTreeViewProvider));
			var oTreeViewNode = new TreeViewNodeClass
									 	{
											Expanded = true,
											Expandable = false,
											Id = MaxNodeGuid.ToString(),
											ImageUrl = "/brareza/console/images/icnFolderView.gif",
											Text = Escaping.Escape(string.Format(rm.GetString("MoreThanNItems") ?? "More than {0} items in this folder...", MaxChildNodes), EscapeMode)
									 	};

			oParentNode.ChildNodes.Add(oTreeViewNode);
		}

		private void LoadSelectedNode(IList<ITreeViewNode> lstExistingNodes)
		{
			//get the ancestors list and reverse it.
			var rguidAncestors = new List<Guid>(Item.GetAncestors(SelectedNodeGuid, true));
			rguidAncestors.Reverse();

			//now as said earlier we already have loaded the nodes at level 0
			var nodesToSearch = lstExistingNodes;

			// Each ancestor is looked up among the current level's nodes, and a match becomes the
			// next level to search. If there is no match, the same level is searched for the next
			// ancestor.
			foreach (var rguidNode in rguidAncestors)
			{

				// the node must be presnt against one of now.
				TreeViewNodeClass oExpanded = null;
				bool bIsMaxNode = false;
				string strGuidTocheck =
					rguidNode.ToString();

				foreach (var oTreeViewNode in nodesToSearch)
				{
					if (oTreeViewNode.Id == strGuidTocheck)
					{
						oExpanded = oTreeViewNode as TreeViewNodeClass;
						break;
					}
					// Seeing the placeholder before a match marks this level as truncated, so the
					// ancestor may exist beyond the cap.
					if (oTreeViewNode.Id == MaxNodeGuidString)
					{
						bIsMaxNode = true;
					}
				}



				if (oExpanded == null)	//this case can occur when there are more than *50* child node at one level.
				{
					if (bIsMaxNode) //oops .. some how some *MaxNode* guid is present in list.
					{
						//now load this node only
						var requiredGuids = new List<Guid>()
											   	{
													rguidNode
											   	};

						// Loads just that node at depth 0 and inserts it before the last entry of
						// the level, which is where the placeholder sits.
						ITreeViewNode resolvedNode = GetNode(requiredGuids, 0);

						if (resolvedNode != null)
						{
							nodesToSearch.Insert(nodesToSearch.Count - 1, resolvedNode);

							//also try setting it as selected node

							oExpanded = resolvedNode as TreeViewNodeClass;
							if (oExpanded != null)
							{
								if (SelectedNodeGuid != Guid.Empty)
								{
									if (oExpanded.Id.Equals(SelectedNodeGuid.ToString(), StringComparison.OrdinalIgnoreCase))
									{
										oExpanded.Selected = true;
										_oSelectedNode = oExpanded;
									}
								}
							}
						}
					}
				}

				if (oExpanded != null)
				{
					// Children are fetched only if none are loaded yet, by retrieving this node at
					// depth 1 and moving its children under the existing node.
					if (oExpanded.ChildNodes.Count == 0)
					{

						//now load this node only
						var guids = new List<Guid>()
										{
											rguidNode
										};
						ITreeViewNode rn = GetNode(guids, 1);

						if (rn != null)
						foreach (ITreeViewNode t in rn.ChildNodes)
						{
							oExpanded.ChildNodes.Add(t);
							oExpanded.Expanded = true;
						}
					}

					nodesToSearch = oExpanded.ChildNodes;
				}
			}
		}

		private TreeViewNodeClass CreateNodeFromXmlNode(XmlNode xmlNode)
		{
			bool expanded = XmlHelper.GetAttrBool(xmlNode, "expanded");
			var oTreeViewNode = new TreeViewNodeClass
									 	{
											Expanded = expanded,
											Id = XmlHelper.GetAttr(xmlNode, "guid"),
											ImageUrl = XmlHelper.GetAttr(xmlNode, "img"),
											Text = Escaping.Escape(XmlHelper.GetAttr(xmlNode, "name"), EscapeMode)
									 	};
			bool bIsFolder = XmlHelper.GetAttrBool(xmlNode, "isFolder");

			if (bIsFolder)
			{
				if (!FoldersSelectable)
					oTreeViewNode.Selectable = false;
			}
			else
			{
				oTreeViewNode.Expanded = true;
				oTreeViewNode.Expandable = false;
			}

			// Stops at the cap. For example, with MaxChildNodes at 50, after the 50th child is
			// added the placeholder is appended and the remaining XML children are skipped.
			foreach (XmlElement childNode in xmlNode.ChildNodes)
			{
				AddNode(childNode, oTreeViewNode);
				if (oTreeViewNode.ChildNodes.Count >= MaxChildNodes)
				{
					CreateMaxNode(oTreeViewNode);
					break;
				}
			}
			return oTreeViewNode;
		}
	}
}
