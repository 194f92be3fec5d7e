using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Logging;
using Brareza.NS.Tree;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// A base class for a fly-out style bread-crumb provider that fills its data directly from
	/// a tree builder.  The inheriting class should implement the "GetPath" method and return the
	/// full path of nodes that make up the bread-crumb items.  This class will then make sure the
	/// breadcrumb UI contains all items along the path.  Note - the provide can optionally be
	/// explicitly hooked as a context menu provider - by default bread-crumb controls will add a
	/// menu item to the background control style menu but the menu shows the bread-crumb fly-out
	/// menus.  It may be desirable to explicitly set this provider as the context menu provider
	/// to get different fly-out behavior.  
	/// 
	/// For Best peformance have the Bread crumb tree's GetPath Provider return only the path to the last node that the bread crumb should display in its display
	/// The callers of this class, will have to pass in the correct paths, because the call to the TreeBuilder get Fragment is uses this path to build the part
	///  of the tree that will be returned.
	/// 
	/// <see cref="ISection" />
	/// </summary>
	[Guid("ea192876-9a47-4ad6-8c9d-150842ff9292")]
	public abstract class CustomTreeBuilderBreadCrumbProvider : IBreadCrumbProvider
	{
		private const int MaxItemsInDropdown = 25;

		private Guid _treeGuid;
		private TreeBuilder _treeBuilder;
		private MenuProvider _menuProvider;

		/// <summary>
		/// Return a fully qualified path to the bread-crumb items that should appear 
		/// in the entire bread-crumb control.  Note that this presumes that only
		/// a single UI section this object is responsible for controlling all
		/// of the entry ids and bread-crumb data.
		/// </summary>
		/// <returns></returns>
		protected abstract IList<Guid> GetPath();

		/// <summary>
		/// Create a breadcrumb provider that is filled with data from the tree builder
		/// with id treeGuid
		/// </summary>
		/// <param name="treeGuid">Guid identifying the tree builder</param>
		public CustomTreeBuilderBreadCrumbProvider( Guid treeGuid )
		{
			_treeGuid = treeGuid;
		}

		#region IBreadCrumbProvider Members

		/// <summary>
		/// Return the full path to the bread-crumb in this control
		/// </summary>
		/// <param name="maxEntryCount"></param>
		/// <returns><see cref="IBreadCrumbProvider.GetBreadCrumbs"/></returns>
		public virtual IList<IBreadCrumbNode> GetBreadCrumbs(int maxEntryCount)
		{
			// With no path, a single root node from the tree builder is used instead.
			IList<Guid> path = GetPath();

			if ( path == null || path.Count == 0 )
			{
				path = new List<Guid>();
				path.Add(ListHelper.GetAny(TreeBuilder.RetrieveRootNodes()));
			}

			// Depth 0 loads only the nodes on the path, which is enough to name each crumb.
			TreeFragment fragment = TreeBuilder.RetrieveFragment(path, 0);

			IList<IBreadCrumbNode> nodes = new List<IBreadCrumbNode>();

			IList<Guid> partialPath = new List<Guid>();
			int x = 0;
			foreach (Guid guid in path)
			{
				//Don't return more than the requested number of entries
				if(maxEntryCount == x++)
				{
					break;
				}

				TreeNodeId nodeIdentifier = new TreeNodeId(guid, TreeBuilder.TreeId);

				TreeNode node;
				// Stops at the first path node missing from the fragment, so crumbs after a gap
				// are never shown.
				if (!fragment.NodeLookup.TryGetValue(nodeIdentifier, out node))
				{
					break;
				}

				BreadCrumbNode crumb = new BreadCrumbNode();
				crumb.Text = node.Name;
				crumb.Value = node.Id.EntityId.ToString();
				crumb.TargetUrl  = TreeBuilder.GetNodeUrl(node.Id.EntityId);
				crumb.HasChildren = true;

				// partialPath grows with each crumb, so each callback sees the path from the root
				// down to its own node.
				partialPath.Add(guid);
				OnPopulateBreadCrumbNode(crumb, TreeBuilder, node, partialPath);

				nodes.Add(crumb);
			}

			return nodes;
		}

		/// <summary>
		/// Obtain the collection of display nodes along with the full path from
		/// root to this node.  The this method call passes a section entry id, the
		/// path returned is not produced by a call to GetPath (it is filled from the tree builder).
		/// The section entry Id presumes that items are being drilled into and that we just want to
		/// obtain information about how to build a context menu display for the UI (you can't drill
		/// to a parent item).  The full path is obtained in order to know how to populate nodes
		/// (the tree builder requires it) but to simplify calling code, the full path is not
		/// included in the bread-crumb fly-out display.
		/// </summary>
		/// <param name="sectionEntryId"></param>
		/// <param name="maxEntryCount"></param>
		/// <returns><see cref="IBreadCrumbProvider.GetBreadCrumbs(string,int)"/></returns>
		public virtual IList<IBreadCrumbNode> GetBreadCrumbs(string sectionEntryId, int maxEntryCount)
		{
			Guid entityGuid = new Guid(sectionEntryId);

			// Depth 1 loads the entry's direct children. The lookup that follows throws if the
			// entry is not in the fragment.
			TreeFragment fragment = TreeBuilder.RetrieveFragment(entityGuid, 1);

			TreeNodeId nodeIdentifier = new TreeNodeId(entityGuid, TreeBuilder.TreeId);

			TreeNode node = fragment.NodeLookup[nodeIdentifier];

			List<Guid> path;
			int position;

			try
			{
				// It's possible something anomalous happens and the callback from a bread-crumb control isn't really
				// setup with section entry ids that map back into a context menu provider.  For robustness, in the case of
				// an error with the GetPath code, ignore the exception and set a path state of an empty
				// list.
				path = new List<Guid>(GetPath());
				// Cuts the path just after the entry. If the entry is not on the path, IndexOf
				// gives -1 and the whole path is removed.
				position = path.IndexOf(entityGuid);
				path.RemoveRange(position + 1, path.Count - position - 1);
			}
			catch (Exception e)
			{
				EventLog.ReportException("Failed to create path to bread-crumb menu item.", e);
				path = new List<Guid>();
			}

			IList<IBreadCrumbNode> nodes = new List<IBreadCrumbNode>();

			int x = 0;
			foreach (TreeNode child in node.Children)
			{
				//Don't return more than the requested number of entries
				if(maxEntryCount == x++)
				{
					break;
				}

				BreadCrumbNode crumb = new BreadCrumbNode();
				crumb.Text = child.Name;
				crumb.Value = child.Id.EntityId.ToString();
				crumb.TargetUrl = TreeBuilder.GetNodeUrl(child.Id.EntityId);
				crumb.HasChildren = true;

				List<Guid> childPath = new List<Guid>(path);
				childPath.Add(child.Id.EntityId);

				// The child node is passed here. It is also the last entry of childPath.
				OnPopulateBreadCrumbNode(crumb, TreeBuilder, child, childPath);

				nodes.Add(crumb);
			}

			return nodes;
		}

		#endregion

		/// <summary>
		/// Get the tree builder that sources data for the bread-crumb control
		/// </summary>
		protected TreeBuilder TreeBuilder
		{
			get
			{
				// The builder is created on first use and reused for the life of this provider.
				if (null == _treeBuilder)
				{
					_treeBuilder = TreeBuilder.GetBuilder(_treeGuid, new Hashtable());
				}

				return _treeBuilder;
			}
		}
		#region IBreadCrumbProvider Members

		public virtual IMenuProvider ContextMenuDataProvider
		{
			get
			{
				if (null == _menuProvider)
				{
					_menuProvider = new MenuProvider(this);
				}
				
				return _menuProvider;
			}
		}

		#endregion

		/// <summary>
		/// Common and possibly overriden method for determining the color saturation of a control
		/// </summary>
		public virtual BreadCrumbControlColors BackgroundColor
		{
			get{ return BreadCrumbControlColors.custom;}
		}

		/// <summary>
		/// Called when a node in the final bread-crummb path has been populated.  The created crumb
		/// can be modified by custom code.
		/// </summary>
		/// <param name="crumb"></param>
		/// <param name="treeBuilder"></param>
		/// <param name="node"></param>
		/// <param name="path"></param>
		protected virtual void OnPopulateBreadCrumbNode(BreadCrumbNode crumb, TreeBuilder treeBuilder, TreeNode node
			, IList<Guid> path)
		{
		}

		#region Nested types

		/// <summary>
		/// Provide data to context menu controls based on a bread-crumb path.  Note that this is coded
		/// somewhat awkwardly.  The explicit implementation here does not accurately wrap the implementation
		/// of its parent class (and there's the additional complication that the tree builder just doesn't
		/// offer good support for partial fragment updates).  The intention of this design is to call the
		/// bread-crumb provider's GetBreadCrumbs(int) method directly, get the order list of breadcrumbs
		/// and request a new tree fragment based on this known path.
		/// </summary>
		public class MenuProvider : IMenuProvider
		{
			private CustomTreeBuilderBreadCrumbProvider _breadCrumbProvider;

			public MenuProvider(CustomTreeBuilderBreadCrumbProvider breadCrumbProvider )
			{
				_breadCrumbProvider = breadCrumbProvider;
			}

			public virtual MenuItemControlCollection GetMenu(List<string> ids)
			{
				return new MenuItemControlCollection();
			}

			public virtual MenuItemControlCollection GetMenu()
			{
				//This is not the same parent/child style menu generation the
				//other overload implies.  For sanity, just delegate to the GetMenu(string)
				//method...may have the side effect of skipping an extra SQL query though
				IList<IBreadCrumbNode> nodes = _breadCrumbProvider.GetBreadCrumbs(Int32.MaxValue);
				if (0 == nodes.Count)
				{
					//Shouldn't ever happen...but just in case!
					return new MenuItemControlCollection();
				}

				//Get the last node
				return GetMenu(nodes[nodes.Count - 1].Value);
			}

			public virtual MenuItemControlCollection GetMenu(string id)
			{
				MenuItemControlCollection col = new MenuItemControlCollection();

				try
				{
					// Note: this really doesn't make logical sense. It would seem that we are getting 
					// context menu items, but it's actually done using the bread-crumb provider in order
					// to know what path to drill through.
					IList<IBreadCrumbNode> nodes = _breadCrumbProvider.GetBreadCrumbs(id, MaxItemsInDropdown);

					//Get the path
					IList<Guid> path = new List<Guid>(nodes.Count);
					foreach (IBreadCrumbNode node in nodes)
					{
						path.Add(new Guid(node.Value));
					}

					//Get a tree fragment
					TreeFragment fragment = _breadCrumbProvider.TreeBuilder.RetrieveFragment(path, 0);

					foreach (IBreadCrumbNode node in nodes)
					{
						Guid guid = new Guid(node.Value);

						TreeNodeId nodeIdentifier = new TreeNodeId(guid, _breadCrumbProvider.TreeBuilder.TreeId);

						TreeNode internalNode = fragment.NodeLookup[nodeIdentifier];

						//Create a menu item
						MenuItemControl item = new MenuItemControl();
						item.LeftIconUrl = internalNode.Image;
						item.Text = node.Text;

						string onClick = node.ClientSideOnClick;
						// A crumb with no client handler navigates to its URL, HTML-escaped
						// because it is placed in markup.
						if (null == onClick)
						{
							onClick = String.Format("window.location='{0}';", Escaping.Escape(node.TargetUrl, EscapeFor.Html));
						}

						item.ClientSideOnClick = onClick;
						col.Add(item);
					}
				}
				catch (Exception e)
				{
					//Exceptions here will cause the entire page to not render correctly...so catch and log any
					EventLog.ReportException("Failed to create bread-crumb menu.", e);
				}

				return col;
			}
		}

		#endregion
	}
}
