/*
 * Builds the context menu for one tree node by splitting its key into item and parent GUIDs,
 * merging them with the URL's parameters, the tree GUID and the browser level, then asking that
 * tree's builder for the item's menu.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Tree;

namespace Brareza.NS.UI.ContextMenus
{
	[ Guid( "EA1B487D-87C1-41bb-A284-554A718F70EC" ),
	 Obsolete( "This class will be made internal for the platform." ) ]
	public class TreeContextMenuFactory : MarshalByRefObject, IContextMenuFactory
	{
		public TreeContextMenuFactory()
		{}

		public virtual ContextMenu GetContextMenu( string strUrl, string strKey, string strData, Guid pageGuid, HttpStateArgs httpStateArgs )
		{
			Guid parentGuid;
			Guid itemGuid = ItemHelper.GetNodeGuid( strKey, out parentGuid );

			Hashtable urlParams = Brareza.Common.UIUtilities.ConstructUrlParamHashtable( strUrl );
			urlParams.Remove( "Url" );
			// strData must hold a GUID string, or the constructor throws before any builder is
			// reached.
			urlParams["TreeGuid"] = new Guid( strData );
			urlParams["ParentGuid"] = parentGuid;
			urlParams["ItemGuid"] = itemGuid;
			urlParams["BrowserSupportLevel"] = httpStateArgs.BrowserLevel;

			// The builder receives the whole parameter table, not only the tree GUID.
			TreeBuilder builder = TreeBuilder.GetBuilder( (Guid)urlParams["TreeGuid"], urlParams );
			return builder.GetNodeContextMenu( itemGuid );
		}
	}
}
