using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Brareza.NS.Tree;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.DataProviders
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// Utilizes QueryItemTreeBuilder to generate an ITreeViewNode managable by a
	/// TreeViewControl instance.  This class is a
	/// condensed version of brareza/NS/includes/tv_inc.asp
	/// </summary>
	public class NSScopedTreeViewProvider : NSTreeViewProvider
	{
		/// <summary>
		/// set to a value for all item attributes
		/// that this prov should not return
		/// </summary>
        private ItemAttributes disableByItemAttributes;



		/// <summary>
		/// Both sets start empty, which turns off each kind of filtering until a caller fills them.
		/// </summary>
		private ISet<Guid> disableByClassGuid = new Set<Guid>();
		private ISet<Guid> disableByInstanceGuid = new Set<Guid>();

		/// <summary>
		/// Maps every child node added by AddNode by guid so the filters below can reach nodes by
		/// id; the root is not added.
		/// </summary>
		private Dictionary<Guid, TreeViewNodeClass> _nodesList = new Dictionary<Guid, TreeViewNodeClass>();
		private Guid _selectedNode = Guid.Empty;

		/// <summary>
		/// Initializes a new instance with no selected node
		/// </summary>
		public NSScopedTreeViewProvider()
		{
		}

		/// <summary>
		/// Initializes a new instance with the given selected node
		/// </summary>
		/// <param name="selectedNode"></param>
		public NSScopedTreeViewProvider(Guid selectedNode)
		{
			_selectedNode = selectedNode;
		}


		/// <summary>
		/// Returns an ITreeViewNode managable by TreeViewControl.
		/// Note: We are not taking advantage of the structure of the XML... not sure if there is
		/// any advantage in having a full-fledged XmlDocument here; its the perfect structure to take
		/// the Treebuilder's hierarchical structure and return it; then traverse it with vanilla
		/// recursive code, but it seems overkill.  The bulk of the methodology here is the same
		/// as that found in tv_inc.asp.
		/// </summary>
		/// <returns>ITreeViewNode</returns>
		protected override ITreeViewNode GetNode(IList<Guid> nodesList, int depth)
		{
			QueryItemTreeBuilder builder = new QueryItemTreeBuilder();
			builder.ExcludeResources = true;
			// The tree is rooted at one fixed non-resource item and resources are left out.
			builder.RootQuery = "SELECT i.[Guid] FROM [vNonResourceItem] i WHERE i.[Guid] = '42441bee-bc0f-469c-8a66-06288cb1b8af'";
			TreeFragment treeFragment;
			if (nodesList.Count > 0)
			{
				treeFragment =
					builder.RetrieveFragment(nodesList,
					depth);
			}
			else
			{
				treeFragment =
					builder.RetrieveFragment(depth);
			}

			StringBuilder sb = new StringBuilder();
			XmlWriter xmlWriter = XmlWriter.Create(sb);
			treeFragment.OldWriteXml(xmlWriter);
			xmlWriter.Close();
			string soy = sb.ToString();

			// An empty fragment means no tree, and null is returned instead of a root node.
			if (String.IsNullOrEmpty(soy))
			{
				return null;
			}
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(soy);
			XmlElement element = (XmlElement)xmlDoc.SelectSingleNode("node");
			TreeViewNodeClass node = new TreeViewNodeClass();
			// The root must carry expanded, guid, img and name attributes; a missing one throws.
			node.Expanded = bool.Parse(element.Attributes["expanded"].Value);
			node.Id = element.Attributes["guid"].Value;
			node.ImageUrl = element.Attributes["img"].Value;
			node.Text = Escaping.Escape(element.Attributes["name"].Value, EscapeMode);
			if (_selectedNode != Guid.Empty)
			{
				try
				{
					Guid compGuid = new Guid(node.Id);
					if (compGuid == _selectedNode)
					{
						node.Selected = true;
					}
				}
				catch
				{
				}
			}

			// if there any specific instance guids not to show, then ignore those
			if (this.DisableByInstanceGuid.Count > 0)
			{
				// Unlike the selection check, this parse is not guarded, so a non-guid id throws
				// here.
				if (this.DisableByInstanceGuid.Contains(new Guid(node.Id)))
				{
					node.Selectable = false;
				}
			}
			foreach (XmlElement item in element.ChildNodes)
			{
				AddNode(item, node);
			}
			// Class filtering runs after the whole tree is built, so every child node is in
			// _nodesList before the database is asked which to disable.
			if (this.DisableByClassGuid.Count > 0)
			{
				string[] nodeGuidStrs = new string[_nodesList.Count];
				string[] excludeClassStrs = new string[this.DisableByClassGuid.Count];

				int count = 0;

				foreach (Guid nodeGuid in _nodesList.Keys)
				{
					nodeGuidStrs[count] = nodeGuid.ToString();
					count++;
				}

				count = 0;

				foreach (Guid excludeClassGuid in this.DisableByClassGuid)
				{
					excludeClassStrs[count] = excludeClassGuid.ToString();
					count++;
				}

				// Guids go to the stored procedure as comma-joined strings; each returned guid
				// must be in _nodesList or the indexer throws.
				IList<Guid> disableThese =
					Brareza.NS.DataAccessLayer.DataAccessLayer<ItemHelperDal>.Instance.spFilterNonResourceItemGuidsByClassGuids(
						String.Join(",", nodeGuidStrs),
						String.Join(",", excludeClassStrs),
						true);

				foreach (Guid guid in disableThese)
				{
					_nodesList[ guid ].Selectable = false;
				}
			}

			// Any attribute bit shared with DisableByItemAttributes makes a node unselectable;
			// None turns the check off.
			if( DisableByItemAttributes != ItemAttributes.None )
			{
			    IList<DelayLoadIItem<IItem>> items = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<IItem>(
			                                                              _nodesList.Keys,
			                                                              true, ItemLoadFlags.Default, true, false );
						
				foreach( DelayLoadIItem<IItem> item in items )
				{
					if( (item.ItemAttributes & DisableByItemAttributes) != 0 )
					{
						_nodesList[ item.Guid ].Selectable = false;
					}
				}
			}

			return node;
		}


		/// <summary>
		/// <p>If conditions are met (see code below), uses the TreeViewNodeClass created by GetNode
		/// to create a recursive structure of TreeViewNodeClasses used to populate the TreeNodes property
		/// of a given TreeViewControl instance.</p>
		/// <p>This code is called recursively, with the child nodes created in this method passed
		/// as arguments on each iteration (see code below)</p>
		/// </summary>
		/// <param name="child">The child node as XmlElement; passed as a parameter;
		/// the NSTreeViewProvider class can take advantage of an explicit XmlDocument structure</param>
		/// <param name="node">A TreeViewNodeClass instance; vestigial childnodes (or the top-level childnode,
		/// in the initial iteration)</param>
		protected override void AddNode(XmlElement child, ITreeViewNode node)
		{
			TreeViewNodeClass childNode = new TreeViewNodeClass();
			// if expanded attribute exists, use that; else don't set it
			if (child.Attributes["expanded"] != null)
			{
				childNode.Expanded = bool.Parse(child.Attributes["expanded"].Value);
			}
			childNode.Id = child.Attributes["guid"].Value;
			childNode.ImageUrl = child.Attributes["img"].Value;
			childNode.Text = Escaping.Escape(child.Attributes["name"].Value, EscapeMode);
			if (_selectedNode != Guid.Empty)
			{
				try
				{
					Guid compGuid = new Guid(childNode.Id);
					if (compGuid == _selectedNode)
					{
						childNode.Selected = true;
					}
				}
				catch
				{
				}
			}
			node.ChildNodes.Add(childNode);
			// The indexer overwrites, so a guid seen twice keeps only the last node for filtering.
			_nodesList[(new Guid(childNode.Id))] = childNode;
			if (this.DisableByInstanceGuid.Count > 0)
			{
				if (this.DisableByInstanceGuid.Contains(new Guid(childNode.Id)))
				{
					childNode.Selectable = false;
				}
			}
			foreach (XmlElement item in child.ChildNodes)
			{
				AddNode(item, childNode);
			}
		}

		/// <summary>
		/// These class guids will have their node Selectable attribute
		/// Set in the GetNode method to false 
		/// </summary>
		public virtual ISet<Guid> DisableByClassGuid
		{
			get { return this.disableByClassGuid; }
			set
			{
				// Null is rejected so GetNode can read Count without a null check.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				this.disableByClassGuid = value;
			}
		}

		/// <summary>
		/// These Guids correspond to item instances
		/// to not show in this tree view.
		/// </summary>
		public virtual ISet<Guid> DisableByInstanceGuid
		{
			get { return this.disableByInstanceGuid; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				this.disableByInstanceGuid = value;
			}
		}

		/// <summary>
		/// Disable nodes from showing with certain item attributes
		/// </summary>
		public virtual ItemAttributes DisableByItemAttributes
		{
			get { return this.disableByItemAttributes; }
			set { this.disableByItemAttributes = value; }
		}
	}
}
