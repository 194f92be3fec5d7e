using System;
using System.Collections;
using System.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Tree.Filters;

namespace Brareza.NS.Tree
{
	// A tree item: builds fragments of its tree from given nodes, gives each node's URL and
	// context menu. The arguments of the request that asked for it (GetBuilder) are kept.
	public abstract class TreeBuilder : Item
	{
		private readonly List<ITreeFilter> _filters = new List<ITreeFilter>();
		private Hashtable _arguments = new Hashtable();

		public Hashtable Arguments
		{
			get { return _arguments; }
			set { _arguments = value ?? new Hashtable(); }
		}

		public Guid TreeId
		{
			get { return Guid; }
		}

		// Filters the built nodes pass through, in order.
		public IList<ITreeFilter> Filters
		{
			get { return _filters; }
		}

		public HideOnEmpty HideOnEmptyMode { get; set; }

		public bool ShowGuidOnEmptyName { get; set; }

		public bool IncludeAdditionalDetails { get; set; }

		// Trustee roles the tree is built for; null for the context user.
		public string[] Roles { get; set; }

		// Permissions a node must grant to be shown; null for none.
		public Brareza.Common.Collections.Generic.ISet<Guid> Permissions { get; set; }

		// The tree item, or null when the guid is no tree.
		public static TreeBuilder GetBuilder(Guid treeGuid, Hashtable args)
		{
			TreeBuilder builder = GetItem<TreeBuilder>(treeGuid);
			if (builder != null)
				builder.Arguments = args;
			return builder;
		}

		public abstract IList<Guid> RetrieveRootNodes();

		protected abstract TreeFragment OnRetrieveFragment(IList<Guid> nodes, int levels);

		// The nodes and their descendants down to levels below them; the fragment knows this
		// builder by the tree id.
		public TreeFragment RetrieveFragment(IList<Guid> nodes, int levels)
		{
			TreeFragment fragment = OnRetrieveFragment(nodes, levels);
			fragment.BuilderLookup[TreeId] = this;
			return fragment;
		}

		public TreeFragment RetrieveFragment(Guid node, int levels)
		{
			return RetrieveFragment(new List<Guid> { node }, levels);
		}

		public TreeFragment RetrieveFragment(int levels)
		{
			return RetrieveFragment(RetrieveRootNodes(), levels);
		}

		public string GetNodeUrl(Guid node)
		{
			return GetNodeUrl(node.ToString(), Arguments);
		}

		public abstract string GetNodeUrl(string node, Hashtable args);

		public ContextMenu GetNodeContextMenu(Guid node)
		{
			return GetNodeContextMenu2(node, Arguments);
		}

		public abstract ContextMenu GetNodeContextMenu2(Guid node, Hashtable args);
	}
}
