/*
 * Builds a breadcrumb drop-down menu that lists the children of an item's node in a navigation
 * tree. The string-id GetMenu parses the id as a GUID and looks for the item's node in the tree
 * named by the request's TreeGuid value. If that finds nothing, it searches the tree
 * ItemTreeBuilder reports for the item. It then turns up to 25 children into entries that navigate
 * to each child node's URL. Any further children are replaced by a single "..." entry linking to
 * the item's generic page. The parameterless GetMenu uses the GUID given to the constructor, and
 * the list overload always gives an empty menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Brareza.NS;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Tree;
using Brareza.NS.UI.SiteServer;

namespace Brareza.NS.UI.DataProviders
{
    public class NSBreadCrumbMenuProvider:  IMenuProvider 
    {
        private Guid itemGuid = Guid.Empty;

        public NSBreadCrumbMenuProvider() { }

        public NSBreadCrumbMenuProvider(Guid guid)
        {
            this.itemGuid = guid;
        }
        public virtual MenuItemControlCollection GetMenu()
        {
            // Without a constructor GUID there is nothing to show, so null is returned rather than
            // an empty menu.
            if (itemGuid != Guid.Empty)
                return GetMenu(itemGuid.ToString());
            return null;
        }

        public virtual MenuItemControlCollection GetMenu(List<string> ids)
        {
            // The ids are ignored; this overload always returns an empty collection.
            return new MenuItemControlCollection();
        }

        public virtual MenuItemControlCollection GetMenu(string id)
        {
            Guid itemGuid;
            // A malformed id is treated as a caller error and throws, unlike an item missing from
            // every tree, which yields an empty menu.
            if (!ProviderHelpers.TryParseGuid(id, out itemGuid))
                throw new ArgumentException("The ID is not in the correct format for this data provider. A GUID was expected.", "id");

            MenuItemControlCollection menu = new MenuItemControlCollection();			

            // Check and see if a specific tree guid is defined, looking up the first instance
            // containing itemGuid if there was no tree specified.
            Guid treeGuid = Guid.Empty;
            // Outside a web request, or when TreeGuid is missing or malformed, treeGuid stays
            // Guid.Empty for the first lookup.
            HttpContext context = HttpContext.Current;
            if (context != null && context.Request != null)
            {
                string treeGuidString = context.Request["TreeGuid"];
                Guid parsedTreeGuid;
                if (!string.IsNullOrEmpty(treeGuidString) && ProviderHelpers.TryParseGuid(treeGuidString, out parsedTreeGuid))
                    treeGuid = parsedTreeGuid;
            }
    
            TreeNode entry = GetTreeNodeFromTree(treeGuid, itemGuid);

            // If no specific tree guid was given through the URL and there was also no tree node extracted from 
            // the tree specified, then lookup the tree.
            if (entry == null)
            {
                // This fallback runs whenever the first lookup found no node, including when a
                // tree was named but did not contain the item.
                treeGuid = ItemTreeBuilder.GetTreeGuidForItem(itemGuid);
                entry = GetTreeNodeFromTree(treeGuid, itemGuid);
            }

            // If there was still no tree node (meaning the item is not in any tree), then just return the empty
            // menu item control collection.
            if (entry == null)
            {
                return menu;
            }

            IList<TreeNode> children = entry.GetDefaultSortedChildren();
            // iter counts from 1: children 1 to 25 each get an entry, and on reaching a 26th child
            // one "..." entry is added and the loop stops, so a node with 30 children gives 26
            // entries.
            int iter = 1;
            foreach (TreeNode entryChild in children)
            {
                if (iter <= 25)
                {
                    MenuItemControl mic = new MenuItemControl();

                    // The click handler below navigates to this same URL, so Value and the handler
                    // always point to the same place.
                    mic.Value = GetTreeNodeUrl(entryChild);
                    mic.LeftIconUrl = entryChild.Image;
                    mic.Text = entryChild.Name;
                    mic.ClientSideOnClick = "window.navigate('" + mic.Value + "');";

                    menu.Add(mic);
                }
                else
                {
                    MenuItemControl mic = new MenuItemControl();

                    // The overflow entry points at the item's generic page rather than at any
                    // remaining child.
                    mic.Value = ProviderHelpers.GenerateGenericItemUrl(itemGuid);
                    mic.Text = "...";
                    mic.ClientSideOnClick = "window.navigate('" + mic.Value + "');";

                    menu.Add(mic);
                    break;
                }
                ++iter;
            }

            return menu;
        }


        /// <summary>
        /// Retrieves a fragment at the item from the tree's builder, passing 1 as the second
        /// argument, and takes its first root node as the item's node. A missing builder, fragment
        /// or root node all give null, which callers read as "not in this tree".
        /// </summary>
        private TreeNode GetTreeNodeFromTree(Guid treeGuid, Guid itemGuid)
        {
            Hashtable parameters = new Hashtable();
            // Build the tree guids
            TreeBuilder builder = TreeBuilder.GetBuilder(treeGuid, parameters);
            if (builder == null)
            {
                return null;
            }
			
            TreeFragment fragment = builder.RetrieveFragment(itemGuid, 1);
            if (fragment == null)
            {
                return null;
            }

            IEnumerator<TreeNode> e = fragment.RootNodes.GetEnumerator();
            if (!e.MoveNext())
            {
                return null;
            }

            return e.Current;
        }

        /// <summary>
        /// Looks up the builder registered for the node's tree id in its owning fragment and asks
        /// it for the URL of the node's entity id. A node without a fragment or builder is rejected
        /// as an argument error.
        /// </summary>
        private string GetTreeNodeUrl( TreeNode treeNode )
        {
            if (treeNode == null)
            {
                throw new ArgumentNullException("treeNode");
            }
            TreeFragment fragment = treeNode.Owner;
            if (fragment == null)
            {
                throw new ArgumentException("Tree Node is not part of a Tree Fragment.", "treeNode");
            }
            TreeBuilder builder = fragment.BuilderLookup[treeNode.Id.TreeId];
            if (builder == null)
            {
                throw new ArgumentException("Tree Node does not have an associated Tree Builder.", "treeNode");
            }

            return builder.GetNodeUrl(treeNode.Id.EntityId);
        }
    }
}
