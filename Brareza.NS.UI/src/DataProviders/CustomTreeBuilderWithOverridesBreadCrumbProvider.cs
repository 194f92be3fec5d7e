using System;
using System.Collections.Generic;

using Brareza.Common;
using Brareza.Common.Collections;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Logging;
using Brareza.NS.Tree;
using Brareza.WebControls;

using Object=System.Object;

namespace Brareza.NS.UI.DataProviders
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// Gets data from provider and combines with state parameter to retrieve the tree
	/// bread crumb data.
	/// </summary>
	[System.Runtime.InteropServices.Guid("89823316-7303-4abc-be74-e63d5ee9f7bb")]
	public abstract class CustomTreeBuilderWithOverridesBreadCrumbProvider : IBreadCrumbProvider
	{
		/// <summary>
		/// Created on first use in GetTreeBuilder and kept for the life of this provider instance.
		/// </summary>
		private Dictionary<Guid, TreeBuilder> _treeBuilderCache;
		private MenuProvider               _menuProvider;
		/// <summary>
		/// Upper limit on child entries shown in one breadcrumb drop-down menu.
		/// </summary>
		private const int                  MaxItemsInDropdown = 25;

		#region IBreadCrumbProvider Members

		/// <summary>
		/// The ordered path from the root to the current node. It may span more than one tree, and
		/// null gives an empty trail.
		/// </summary>
		protected abstract IList<TreeNodeId> GetPath();

		public virtual IList<IBreadCrumbNode> GetBreadCrumbs(int maxEntryCount)
		{
			try
			{
				//The path we will use
				IList<TreeNodeId> path = null;

				//Get this path from derived class.
				try
				{
					path = GetPath();
				}
				catch (Exception exc)
				{
					EventLog.ReportException("Override failed to load bread-crumb path.", exc);
				}
            
				// A path that failed to load or is null gives an empty trail, not an exception.
				if (path == null)
					return new List<IBreadCrumbNode>();

				//Get builders and fragments:
				IDictionary<Guid, TreeBuilder> treeBuilders;
				IDictionary<Guid, TreeFragment> treeFragments;
				GetBuildersAndFragments(path, out treeBuilders, out treeFragments);

				//Found all parts of path
				List<IBreadCrumbNode> retList = new List<IBreadCrumbNode>();
				IList<TreeNodeId> nodesSoFar = new List<TreeNodeId>();

				int maxsofar = 0;

				foreach (TreeNodeId nodeId in path)
				{
					// maxsofar is incremented after the comparison, so exactly maxEntryCount
					// crumbs are produced. A count of zero or less never matches after the first
					// step and puts no limit on the trail.
					if (maxEntryCount == maxsofar++)
						break;
					TreeBuilder builder  = treeBuilders[nodeId.TreeId];
					TreeFragment fragment = treeFragments[nodeId.TreeId];

					TreeNode treeNode;
					// The trail stops at the first node that cannot be resolved, so later nodes
					// are never shown past a gap.
					if (!fragment.NodeLookup.TryGetValue(nodeId, out treeNode))
						break;
                              
					BreadCrumbNode crumb = new BreadCrumbNode();
					crumb.Text      = treeNode.Name;
					crumb.Value     = NodeIdToCrumbId(nodeId);
					crumb.TargetUrl = builder.GetNodeUrl(treeNode.Id.EntityId);
					crumb.HasChildren = true;
                              
					// nodesSoFar is shared and keeps growing, so the override sees the path up to
					// and including this crumb.
					nodesSoFar.Add(nodeId);
					OnPopulateBreadCrumbNode(crumb, builder, treeNode, nodesSoFar);
                              
					retList.Add(crumb);
				}
            
				return retList;
			}
			catch (Exception exc)
			{
				EventLog.ReportException("Failed to GetBreadCrumbs", exc);
				throw;
			}
		}


		/// <summary>
		/// Builds the drop-down entries for one crumb: the children of the node named by
		/// sectionEntryId.
		/// </summary>
		public virtual IList<IBreadCrumbNode> GetBreadCrumbs(string sectionEntryId, int maxEntryCount)
		{
			try
			{
				//Find the tree node indicated by 'sectionEntryId'.
				TreeNodeId treeNodeId = CrumbIdToNodeId(sectionEntryId);
            
				//The tree that owns this node:
				TreeBuilder treeBuilder = GetTreeBuilder(treeNodeId.TreeId);         

				//Get contents of top-node on treelevel 1:
				TreeFragment fragment = treeBuilder.RetrieveFragment(treeNodeId.EntityId, 1);

				//Node selected in breadcrumbs
				TreeNode selectedTreeNode = fragment.NodeLookup[treeNodeId];

				//Remove deeper levels in path
				IList<TreeNodeId> path;
				try
				{
					path = GetPath();
					int indexOfSelectedNode = path.IndexOf(treeNodeId);
					// Cuts the path after the selected node. For a path of 5 with the node at
					// index 1, entries 2 to 4 are removed. If the node is missing, IndexOf gives
					// -1 and everything is removed.
					ListHelper.RemoveRange(path, indexOfSelectedNode + 1, path.Count - indexOfSelectedNode - 1);
				}
				catch (Exception exc)
				{
					EventLog.ReportException("Failed to create path to bread-crumb menu item.", exc);
					// On failure the children get a path that contains only themselves.
					path = new List<TreeNodeId>();
				}
            
				//The result list of items
				List<IBreadCrumbNode> retList = new List<IBreadCrumbNode>();
            
				int maxsofar = 0;
            
				//Look at all children to the selected node, 
				//and add all these to the resultlist:
				foreach (TreeNode childNode in selectedTreeNode.Children)
				{
					if (maxEntryCount == maxsofar++)
						break;

					BreadCrumbNode crumb = new BreadCrumbNode();
					TreeBuilder tb = GetTreeBuilder(childNode.Id.TreeId);
					crumb.Text      = childNode.Name;
					crumb.Value     = NodeIdToCrumbId(childNode.Id);
					crumb.TargetUrl = tb.GetNodeUrl(childNode.Id.EntityId);
					crumb.HasChildren = true;

					//The path to this child
					List<TreeNodeId> pathToParent = new List<TreeNodeId>(path);
					pathToParent.Add(childNode.Id);
                              
					// The child node is passed here. It is also the last entry of
					// pathToParent.
					OnPopulateBreadCrumbNode(crumb, tb, childNode, pathToParent);
                              
					retList.Add(crumb);
				}
            
				return retList;
			}
			catch (Exception exc)
			{
				EventLog.ReportException("Failed to get bread crumbs for section.", exc);
				throw;
			}
		}
		#endregion

		#region Helpers                    
		/// <summary>
		/// Create a string id from a TreeNodeId object.
		/// </summary>
		static private string NodeIdToCrumbId(TreeNodeId nodeId)
		{
			// The format is "entity|tree". CrumbIdToNodeId reads the parts in the same order, so
			// the two must be changed together.
			return String.Format("{0}|{1}", nodeId.EntityId, nodeId.TreeId);
		}

		/// <summary>
		/// Create a TreeNodeId object from a string.
		/// </summary>
		static private TreeNodeId CrumbIdToNodeId(string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
         
			try
			{
				string[] items = value.Split('|'); 
				// Missing parts or parts that are not guids come out as a FormatException that
				// keeps the original input.
				return new TreeNodeId(new Guid(items[0]), new Guid(items[1]));
			}
			catch (Exception exc)
			{
				throw new FormatException("Failed to convert CrumbID: " + value, exc);
			}
		}

		/// <summary>
		/// Get the tree builder from cache, or create it if not found.
		/// </summary>
		private TreeBuilder GetTreeBuilder(Guid treeGuid)
		{
			if (_treeBuilderCache == null)
				_treeBuilderCache = new Dictionary<Guid,TreeBuilder>();

         
			TreeBuilder builder;
			if (_treeBuilderCache.TryGetValue(treeGuid, out builder))
				return builder;
         
			// A builder is never cached for a tree whose builder could not be loaded, so each
			// later call retries.
			builder = TreeBuilder.GetBuilder(treeGuid, new System.Collections.Hashtable());
			if (builder == null)
				throw new ApplicationException("Could not load tree builder: " + treeGuid.ToString());
         
			_treeBuilderCache[treeGuid] = builder;
         
			return builder;
		}
      
		/// <summary>
		/// Loads 'TreeBuilders' and 'TreeFragment's for all the nodes.
		/// </summary>
		/// <param name="nodeIDs"></param>
		/// <param name="treeBuilders"></param>
		/// <param name="treeFragments"></param>
		private void GetBuildersAndFragments(IEnumerable<TreeNodeId> nodeIDs, out IDictionary<Guid, TreeBuilder> treeBuilders, out IDictionary<Guid, TreeFragment> treeFragments)
		{
			if (nodeIDs == null)
				throw new ArgumentNullException("nodeIDs");
         
			//The nodes may belong to different trees, so they are 
			//grouped by tree.
			MultiDictionary<Guid, Guid> multiDict = new MultiDictionary<Guid,Guid>();
			// Grouping by tree gives one fragment request per tree, not one per node.
			foreach (TreeNodeId nodeId in nodeIDs)
			{
				multiDict.Add(nodeId.TreeId, nodeId.EntityId);
			}
         
         
			//For each group: get corresponding 'TreeBuilder' and 'TreeFragment'.
			ICollection<Guid> treeIds = multiDict.Keys;
         
			treeBuilders = new Dictionary<Guid, TreeBuilder>();
			foreach (Guid treeId in treeIds)
				treeBuilders[treeId] = GetTreeBuilder(treeId);
         
			treeFragments = new Dictionary<Guid, TreeFragment>();
			foreach (Guid treeId in treeIds)
			{
				//All the nodes in the current group of tree-nodes:
				ISet<Guid> entityIds = multiDict[treeId];
				TreeBuilder builder = treeBuilders[treeId];
				// Depth 0 fetches only the listed nodes, which is enough for name and image
				// lookups.
				TreeFragment frag = builder.RetrieveFragment(new List<Guid>(entityIds), 0);
				treeFragments[treeId] = frag;
			}
		}													    



		#endregion
		#region Virtual

		/// <summary>
		/// Called for each bread-crumb node, giving child classes chance
		/// to set Text, TargetUrl and HasChildren after their own preference.
		/// </summary>
		protected virtual void OnPopulateBreadCrumbNode(BreadCrumbNode crumb,
			TreeBuilder treeBuilder, TreeNode node, IList<TreeNodeId> path)
		{
		}

		public virtual IMenuProvider ContextMenuDataProvider
		{
			get
			{
				if (_menuProvider == null)
					_menuProvider = new MenuProvider(this);
				return _menuProvider;
			}
		}

		public virtual BreadCrumbControlColors BackgroundColor
		{
			get
			{
				return Brareza.WebControls.BreadCrumbControlColors.blue;
			}
		}
		#endregion
      
		#region MenuProvider
		/// <summary>
		/// Builds the drop-down menu for a crumb from that crumb's child nodes.
		/// </summary>
		public class MenuProvider : IMenuProvider
		{
			protected CustomTreeBuilderWithOverridesBreadCrumbProvider m_breadCrumbProvider;

			public MenuProvider(CustomTreeBuilderWithOverridesBreadCrumbProvider breadCrumbProvider)
			{
				m_breadCrumbProvider = breadCrumbProvider;
			}

			#region IMenuProvider Members

			public virtual MenuItemControlCollection GetMenu(List<string> ids)
			{
				return new MenuItemControlCollection();
			}

			public virtual MenuItemControlCollection GetMenu()
			{
				// With no entry limit, the last crumb is the current node, and its children make
				// up the default menu.
				IList<IBreadCrumbNode> lastCrumbList = m_breadCrumbProvider.GetBreadCrumbs(int.MaxValue);
            
				if (lastCrumbList.Count == 0)
					return new MenuItemControlCollection();
            
				return GetMenu(lastCrumbList[lastCrumbList.Count - 1].Value);
			}

			public virtual MenuItemControlCollection GetMenu(string id)
			{
				MenuItemControlCollection menu = new MenuItemControlCollection();
            
				try
				{
					// A second lookup is needed because the crumbs carry no node image.
					IList<IBreadCrumbNode> crumbList = m_breadCrumbProvider.GetBreadCrumbs(id, MaxItemsInDropdown);

					IList<TreeNodeId> nodeIdList = new List<TreeNodeId>(crumbList.Count);
					foreach (IBreadCrumbNode crumb in crumbList)
						nodeIdList.Add(CustomTreeBuilderWithOverridesBreadCrumbProvider.CrumbIdToNodeId(crumb.Value));


					IDictionary<Guid, TreeBuilder> treeBuilders;
					IDictionary<Guid, TreeFragment> treeFragments;
					m_breadCrumbProvider.GetBuildersAndFragments(nodeIdList, out treeBuilders, out treeFragments);
                  
					foreach (IBreadCrumbNode crumb in crumbList)
					{
						TreeNodeId nodeId = CustomTreeBuilderWithOverridesBreadCrumbProvider.CrumbIdToNodeId(crumb.Value);

						TreeFragment fragment = treeFragments[nodeId.TreeId];

						// Throws if a child is missing from the fragment. The catch below then
						// logs it and returns only the items added so far.
						TreeNode treeNode = fragment.NodeLookup[nodeId];
                  
						MenuItemControl item = new MenuItemControl();
						item.LeftIconUrl = treeNode.Image;
						item.Text        = crumb.Text;
						string onClick   = crumb.ClientSideOnClick;
						// A crumb without its own click script navigates to its URL, escaped for
						// an HTML attribute.
						if (onClick == null)
							onClick = String.Format("window.location='{0}';", Escaping.Escape(crumb.TargetUrl, EscapeFor.HtmlAttribute));
						item.ClientSideOnClick =  onClick;

						menu.Add(item);
					}
				}
				catch (Exception exc)
				{
					EventLog.ReportException("Failed to create bread-crumb menu.", exc);
				}

				return menu;
			}
			#endregion
		}
		#endregion

	}
}
