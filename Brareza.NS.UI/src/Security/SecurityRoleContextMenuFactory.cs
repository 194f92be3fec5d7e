/*
 * Builds the context menu for a node in a security role tree. It splits the node key into an item
 * GUID and a tree GUID, turns the URL's parameters into builder arguments, and asks a
 * RoleTreeBuilder for that item's menu.
 */
using System;
using System.Collections;

using Brareza.NS.Tree;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;

namespace Brareza.NS.UI.Security
{
	[System.Runtime.InteropServices.Guid("75c14a04-c8d0-4932-bf57-c53d71e91650")]
	public class SecurityRoleContextMenuFactory :
		MarshalByRefObject, IContextMenuFactory
	{
		public SecurityRoleContextMenuFactory()
		{
		}

		#region IContextMenuFactory Members

		public virtual ContextMenu GetContextMenu(string strUrl, string strKey, string strData, Guid pageGuid, HttpStateArgs httpStateArgs)
		{
			Hashtable arguments;
			Guid itemGuid;
			Guid treeGuid;

			itemGuid = ItemHelper.GetNodeGuid(strKey, out treeGuid);
			arguments = Brareza.Common.UIUtilities.ConstructUrlParamHashtable(strUrl);
			arguments.Remove("Url");
			// TreeGuid and ParentGuid both receive the tree GUID taken from the key, overriding
			// any value from the URL.
			arguments["TreeGuid"] = arguments["ParentGuid"] = treeGuid;
			arguments["ItemGuid"] = itemGuid;
			arguments["BrowserSupportLevel"] = httpStateArgs.BrowserLevel;

			RoleTreeBuilder roleTreeBuilder;
			roleTreeBuilder = new RoleTreeBuilder(treeGuid, arguments);
			return roleTreeBuilder.GetNodeContextMenu(itemGuid);
		}
		#endregion
	}
}
