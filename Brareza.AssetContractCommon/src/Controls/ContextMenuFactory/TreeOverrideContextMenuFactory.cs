/*
 * Builds the context menu for a tree item whose GUID arrives as the string key. The menu is first
 * filled with the item's own actions. Entries whose GUIDs match the resource and item move menus
 * or the resource move action are then stripped out.
 */
using System;
using System.Collections;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Controls.ContextMenuFactory
{
	[Guid("fa6eac4c-794a-48a1-9349-38f4d0289830")]
	public class TreeOverrideContextMenuFactory : MarshalByRefObject, IContextMenuFactory
	{
		public virtual ContextMenu GetContextMenu( string strUrl, string strKey, string strData, Guid pageGuid, HttpStateArgs httpStateArgs )
		{
			// strKey must be GUID text; otherwise the Guid constructor throws a FormatException.
			Guid guid = new Guid( strKey );

			ContextMenu contextMenu = new ContextMenu( Guid.NewGuid(), "", true );
			Item tvItem = Item.GetItem( guid ) as Item;

			tvItem.GetContextMenuForItemActions( contextMenu );
			if ( contextMenu != null )
			{
				RemoveBadResourceMenuItems( contextMenu );
			}
			return contextMenu;
		}

		public static void RemoveBadResourceMenuItems( ContextMenu ctxMenu )
		{
			// These are the menus we do NOT want to show up.
			Guid[] badMenus = new Guid[]
            {
				ResourceItem.MoveContextMenuGuid,
				Item.ItemMoveContextMenuGuid,
				ResourceItem.MoveItemActionGuid,
            };
            // ArrayList.Contains compares the boxed Guids with Equals, so matching is by value.
            ArrayList bad = new ArrayList(badMenus);

			// Remove them
			for ( int i = 0; i < ctxMenu.Items.Count; i++ )
			{
                IContextMenuBase iContextMenu = ctxMenu.Items[i];
                if( bad.Contains(iContextMenu.Guid) )
				{
					ctxMenu.Items.Remove( iContextMenu );
					// Removing shifts the next entry down into index i, so i is stepped back to
					// recheck it; with [Move, MoveAction, X], removing at 0 makes i = -1, and the
					// loop increment brings it back to 0 to test MoveAction.
					i--;
				}
			}
		}
	}
}
