/*
 * Adds a leading Open entry to the context menu of site server items. GetContextMenuForItem takes
 * the inherited menu and inserts the entry first. GetScript builds that entry's script from the
 * item's typical path in the site server tree. The script reports the path to the parent frame,
 * then navigates to the URL of the path's last node.
 */
using System;
using System.Collections;
using System.Resources;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Tree;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.Common;

namespace Brareza.NS.UI.SiteServer
{
	public class SiteServerContextMenuProvider : NSMenuProvider
	{
		public override ContextMenu GetContextMenuForItem(IItemPresentation item, Hashtable args)
		{
			BrarezaResourceManager rm = UIProvider.GetResourceManager();

			ContextMenu menu = base.GetContextMenuForItem(item, args);

			menu.Items.Insert(0, new ContextMenuItem(
				new Guid("9e12cfb5-95de-47c6-9266-e632cb0a4e35"), 
				((ResourceManager)rm).GetString("Open"),
				GetScript(item), 
				ContextMenuItemTarget.PublicWebsite, 
				true));

			return menu;
		}

		private string GetScript(IItemPresentation item)
		{
			SiteServerTreeBuilder builder = Item.GetItem<SiteServerTreeBuilder>(SiteServerTreeBuilder.TreeGuid);

			System.Collections.Generic.IList<Guid> breadCrumb = builder.GetTypicalPathForItem(item.Guid);
			// The last path entry is the node whose URL is opened; that URL is then extended with
			// the whole path.
			Guid selectedNode = breadCrumb[breadCrumb.Count - 1];
			string url = ((TreeBuilder)builder).GetNodeUrl(selectedNode);
			url = SiteServerTreeBuilder.AppendUrlInformation(url, breadCrumb);

			// Doubled braces come out of string.Format as literal braces. The try block lets
			// navigation go ahead when the parent frame has no breadCrumbClicked.
			string func = "try {{ parent.breadCrumbClicked(\"{0}\"); }} catch (e) {{ }} window.location=\"{1}\";";
			string breadCrumbEncoded = Escaping.Escape(
				Escaping.EncodeList(breadCrumb), 
				EscapeFor.JavaScriptStringWithSingleQuotes);
			string urlEscaped = Escaping.Escape(url, EscapeFor.JavaScriptStringWithSingleQuotes);

			return string.Format(func, breadCrumbEncoded, urlEscaped);
		}
	}
}
