using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Tree.DataAccessLayer;
using Brareza.NS.Tree.Filters;
using Brareza.NS.Utilities;

namespace Brareza.NS.Tree
{
	// A tree of items: its roots are the items RootQuery selects, and each node's children are
	// the items of its folder.
	[System.Runtime.InteropServices.Guid("125872AA-3800-42ee-A776-60FA517F8249")]
	public class QueryItemTreeBuilder : TreeBuilder
	{
		public string RootQuery { get; set; }

		public bool ExcludeResources { get; set; }

		public bool ExcludeHidden { get; set; }

		public bool ExcludeWithoutPresentation { get; set; }

		public bool DisableContextMenus { get; set; }

		public override IList<Guid> RetrieveRootNodes()
		{
			if ( string.IsNullOrEmpty( RootQuery ) )
				return new List<Guid>();
			return DatabaseAbilities.ExecuteGuidList( RootQuery, 16 );
		}

		protected override TreeFragment OnRetrieveFragment( IList<Guid> nodes, int levels )
		{
			TreeFragment fragment = new TreeFragment();
			List<QueryItemTreeRow> rows = new List<QueryItemTreeRow>();
			foreach ( QueryItemTreeRow row in TreeDAL.Instance.spGetTree3( nodes, levels, ExcludeResources ) )
			{
				bool hidden = ( row.Attributes & (int)ItemAttributes.Hidden ) != 0;
				if ( ( ExcludeHidden && hidden ) || ( ExcludeWithoutPresentation && string.IsNullOrEmpty( row.ImageUrl ) ) )
					continue;
				rows.Add( row );
			}
			Brareza.Common.Collections.Generic.ISet<TreeNodeId> kept = new Set<TreeNodeId>();
			foreach ( QueryItemTreeRow row in rows )
				kept.Add( new TreeNodeId( row.ItemGuid, TreeId ) );
			foreach ( ITreeFilter filter in Filters )
				kept = filter.Filter( kept, fragment );
			// Rows come parents first (by depth), so a child finds its parent already added.
			rows.Sort( ( a, b ) => a.Depth.CompareTo( b.Depth ) );
			foreach ( QueryItemTreeRow row in rows )
			{
				TreeNodeId id = new TreeNodeId( row.ItemGuid, TreeId );
				if ( !kept.Contains( id ) || fragment.NodeLookup.ContainsKey( id ) )
					continue;
				TreeNode parent;
				fragment.NodeLookup.TryGetValue( new TreeNodeId( row.ParentFolderGuid, TreeId ), out parent );
				if ( parent == null && row.ItemGuid != row.RootItemGuid )
					continue;
				fragment.AddNode( parent, id, Item.GetName( row.ItemGuid ), row.ImageUrl, row.IsFolder );
			}
			return fragment;
		}

		public override string GetNodeUrl( string node, Hashtable args )
		{
			Item item = Item.GetItem<Item>( new Guid( node ) );
			return item == null ? string.Empty : item.GetUrl( args );
		}

		public override ContextMenu GetNodeContextMenu2( Guid node, Hashtable args )
		{
			if ( DisableContextMenus )
				return null;
			Item item = Item.GetItem<Item>( node );
			return item == null ? null : item.GetCurrentContextMenu( args );
		}

		protected override void OnToXml( XmlTextWriter writer )
		{
			base.OnToXml( writer );
			writer.WriteStartElement( "queryTree" );
			writer.WriteElementString( "rootQuery", RootQuery ?? string.Empty );
			writer.WriteElementString( "disableContextMenus", DisableContextMenus.ToString() );
			writer.WriteEndElement();
		}

		protected override void OnFromXml( XmlNode itemNode )
		{
			base.OnFromXml( itemNode );
			RootQuery = XmlUtils.GetXmlNodeText( itemNode, "//queryTree/rootQuery", string.Empty );
			DisableContextMenus = XmlUtils.GetXmlNodeText( itemNode, "//queryTree/disableContextMenus", "False" ) == bool.TrueString;
		}
	}
}
