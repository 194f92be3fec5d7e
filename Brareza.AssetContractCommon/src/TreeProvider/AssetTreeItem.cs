using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.ItemActions;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.Resource.Exceptions;
using Brareza.Common;
using Brareza.CustomConsole;

namespace Brareza.AssetContractCommon.TreeProvider
{
    /// <summary>
    /// AssetTreeItem defines the custom item type for ItemManagement.<br/>
    /// </summary>
    [Guid("AC188273-96A3-4b34-936D-3663DC5C683E")]
    public class AssetTreeItem : UrlItem
    {
        #region Protected Members

        /// <summary>
        /// Contract Tree Item Strings
        /// </summary>
        protected AssetTreeItemStrings resMgr = new AssetTreeItemStrings();

        /// <summary>
        /// Contract Tree Item Strings
        /// </summary>
        [Guid("b012cb00-d29c-45bb-8b99-8aa7a44c4c72")]
        protected class AssetTreeItemStrings : Brareza.NS.Utilities.BrarezaResourceManager
        {
            public AssetTreeItemStrings() : base(typeof(AssetTreeItem)) { }
            /// <summary>CREATE_NEW_RESOURCE_ITEM_ACTION_NAME</summary>
            public string CREATE_NEW_RESOURCE_ITEM_ACTION_NAME
            {
                get { return GetString("pageStringLocalization1.ls.create_new_resource_item_action_name"); }
            }
            /// <summary>Delete</summary>
            public string DELSTRING
            {
                get { return GetString("DeleteStr"); }
            }
        }
        #endregion

        #region Context menu
        /// <summary>
        /// override the base definition so we can supplement base context menu
        /// items with some asset specific context menu items
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override Brareza.NS.ItemManagement.ContextMenu GetCurrentContextMenu(System.Collections.Hashtable args)
        {
            // The menu returned is built on the resource type's menu, not the base menu; the base
            // menu only supplies the open, open-in-new-window and favourite entries copied back in
            // below.
            ContextMenu parentContextMenu;
            
            // Call the base to get an initial set of context menu items
            ContextMenu newContextMenu = base.GetCurrentContextMenu(args);

            //Get the resource type item to get more context menu items
            IItemPresentation resourceTypeItem = NS.ItemManagement.Item.GetItem<IItemPresentation>(ResourceTypeGuid);
            // A tree item whose resource type cannot be loaded has no menu at all; the else branch
            // throws rather than fall back to the base menu.
            if (resourceTypeItem != null)
            {
                //Get the context menu stuff off of the resource type
                parentContextMenu = resourceTypeItem.GetCurrentContextMenu(args);

                //Remove the stuff we don't want from the resource type
                parentContextMenu.Items.Remove(NS.ItemManagement.Item.ItemOpenContextMenuGuid);
                // These entries are removed so that the asset versions from this item's own menu,
                // which point at this item rather than the resource type, can take their place.
                parentContextMenu.Items.Remove(NS.ItemManagement.Item.ItemOpenInNewWindowContextMenuGuid);
                parentContextMenu.Items.Remove(AssetContractCommonConstants.AddFavoriteItemAction);
                parentContextMenu.Items.Remove(NS.ItemManagement.Item.ItemRenameContextMenuGuid);
                parentContextMenu.Items.Remove(NS.ItemManagement.Item.ItemCloneContextMenuGuid);
                parentContextMenu.Items.Remove(NS.ItemManagement.Item.ItemMoveContextMenuGuid);
                parentContextMenu.Items.Remove(NS.ItemManagement.Item.ItemDeleteContextMenuGuid);

                //Go through the new stuff the user added and see if there is anything
                //of importance that should go into the proper context menu
                //Add the valid items back into the parent context menu
                for (int i = 0; i < newContextMenu.Items.Count; i++)
                {
                    if (newContextMenu.Items[i].Guid == NS.ItemManagement.Item.ItemOpenContextMenuGuid)
                    {
                        // Open is put at position 0 and open-in-new-window at 1, so they lead the
                        // menu whichever order the base menu listed them in.
                        parentContextMenu.Items.Insert(0, newContextMenu.Items[i]);
                    }
                    if (newContextMenu.Items[i].Guid == NS.ItemManagement.Item.ItemOpenInNewWindowContextMenuGuid)
                    {
                        parentContextMenu.Items.Insert(1, newContextMenu.Items[i]);
                    }
                    if (newContextMenu.Items[i].Guid == AssetContractCommonConstants.AddFavoriteItemAction)
                    {
                        // Favourite goes to the end, after the entries kept from the resource
                        // type.
                        parentContextMenu.Items.Add(newContextMenu.Items[i]);
                    }
                }

                //add the delete action
                bool HasDeletePerm = (ItemAttributes == ItemAttributes.System) ? false : SecurityCache.Demand(this.Guid, SecurityPermissionConstant.Delete);
                    // Delete is always added but is enabled only when the item is not a system
                    // item and the caller holds Delete on this item, so system items show it
                    // greyed out.
                    parentContextMenu.Items.Add(new ContextMenuItem(NS.ItemManagement.Item.ItemDeleteContextMenuGuid, resMgr.DELSTRING,
                        string.Format("/Brareza/NS/Admin/Menu%20Items/DeleteItem.aspx?TargetGuid={0}{1}",
                        Brareza.Common.UIUtilities.EscapeForUrl(this.Guid.ToString("D")),
                        args.Contains("ParentGuid") ? "&ParentGuid=" + Brareza.Common.UIUtilities.EscapeForUrl(Convert.ToString(args["ParentGuid"])) : string.Empty),
                        ContextMenuItemTarget.ModalDialog, HasDeletePerm));

                //add the "create new resource item action"
                ItemActionCollection newItemActions = new ItemActionCollection();
                // The collection created on the line above is replaced at once; only this item's
                // own actions are searched.
                newItemActions = this.ItemActions;
                ItemActionCreateResource itemActionCreate = null;
                foreach (IItemAction itemAction in newItemActions)
                {
                    if (itemAction is ItemActionCreateResource)
                    {
                        itemActionCreate = (ItemActionCreateResource)itemAction;
                        // Only the first create-resource action is used.
                        break;
                    }
                }

                if (itemActionCreate != null)
                {
                    //make the menu link
                    itemActionCreate.Name = string.Format(resMgr.CREATE_NEW_RESOURCE_ITEM_ACTION_NAME, resourceTypeItem.Name);
                    itemActionCreate.ActionImageUrl = this.ImageUrl;

                    GuidCollection itemGuids = new GuidCollection();
                    itemGuids.Add(this.Guid);

                    ContextMenuItem menuItem = Item.CreateContextMenuItemForItemAction(itemActionCreate, itemGuids, Guid.Empty);
                    // Positions 2 and 3 place the separator and create entry straight after open
                    // and open-in-new-window; this assumes both were inserted, or the inserts land
                    // earlier in the list.
                    parentContextMenu.Items.Insert(2, ContextMenuItem.CreateSeparator(true));
                    parentContextMenu.Items.Insert(3, menuItem);
                }
            }
            else
            {
                throw new InvalidResourceTypeGuidException();
            }
            return parentContextMenu;
        }
        #endregion

        #region Public Overriden Members
        /// <summary>
        /// Gets the URL for this item.
        /// </summary>
        /// <param name="args">Hashtable of URL parameters.</param>
        /// <returns></returns>
        public override string GetUrl(System.Collections.Hashtable args)
        {
            //Verify that the resource type guid is pointing to a real resource
            //type item before proceeding
            Guid retguid = Guid.Empty;
            // The lookup confirms the resource type row still exists; if it does not, the caller
            // gets the navigation console list instead of this item's URL.
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                string cmdText = "select Guid from vResourceType where Guid = @Guid";
                System.Data.SqlClient.SqlCommand cmd = (System.Data.SqlClient.SqlCommand)context.CreateCommand(cmdText);
                cmd.Parameters.AddWithValue("@Guid", ResourceTypeGuid);

                object retObj = cmd.ExecuteScalar();
                if (retObj != null)
                    retguid = (Guid)retObj;
            }
            // ExecuteScalar returns null for no row, leaving retguid empty, so an empty
            // ResourceTypeGuid also passes this test and returns Url unchanged.
            if (retguid == ResourceTypeGuid)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(this.Url);
                // The query string is joined with & or started with ? depending on whether Url
                // already has one; both parameters carry the same resource type Guid.
                if (Url.Contains("?") && ResourceTypeGuid != Guid.Empty)
                {
                    builder.Append("&itemguid=");
                    builder.Append(ResourceTypeGuid);
                    builder.Append("&resourcetypeguid=");
                    builder.Append(ResourceTypeGuid);
                }
                else if (!Url.Contains("?") && ResourceTypeGuid != Guid.Empty)
                {
                    builder.Append("?");
                    builder.Append("itemguid=");
                    builder.Append(ResourceTypeGuid);
                    builder.Append("&resourcetypeguid=");
                    builder.Append(ResourceTypeGuid);
                }

                return builder.ToString();
            }
            // Redirect to Navigation Console
            Guid CurrentConsoleGuid = new Guid("FC32A7AD-EB80-409c-81C6-587BA3EC8012");
            Guid TreeAssetsGuid = new Guid("0136C3E7-1502-4c08-8D80-3F5C1787EB75");
            Guid TabAllResourcesGuid = new Guid("98d86867-c1a3-4874-8b06-14314b611636");

            string url = string.Format(@"/Brareza/NS/ItemListView.aspx?ConsoleGuid={0}&TabGuid={1}&TreeGuid={2}&ItemGuid={3}",
                                              CurrentConsoleGuid,
                                              TabAllResourcesGuid,
                                              TreeAssetsGuid,
                                              this.ResourceTypeGuid);

            return url;

        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the Resource Type Guid of the underlying ISO Registry item.
        /// </summary>
        public Guid ResourceTypeGuid
        {
            get { return m_resourceTypeGuid; }
            set { m_resourceTypeGuid = value; }
        }
        #endregion

        #region Protected Overridden Members

        /// <summary>
        /// On from xml.
        /// </summary>
		/// <param name="itemNode"></param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            //add resource Type Guid to the results 
            base.OnFromXml(itemNode);

            //save the extra tree node information
            XmlNode resourceTypeGuidNode = itemNode.SelectSingleNode("resourceTypeGuid");
            // The resourceTypeGuid element must be present and hold a valid Guid; a missing node
            // or bad text throws while loading.
            m_resourceTypeGuid = new Guid(resourceTypeGuidNode.InnerText);

            Brareza.Resource.ResourceTypeItem resType = NS.ItemManagement.Item.GetItem(m_resourceTypeGuid) as Brareza.Resource.ResourceTypeItem;
            if (resType == null)
            {
                // Loading fails for an item whose Guid does not name a resource type item, so a
                // stored item always points at one.
                throw new InvalidResourceTypeGuidException();
            }
        }

        /// <summary>
        /// On to xml.
        /// </summary>
		/// <param name="xmlBuilder"></param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            // The element name written here must match the one read in OnFromXml.
            base.OnToXml(xmlBuilder);

            //write out the Resource Type's Guid
            xmlBuilder.WriteElementString("resourceTypeGuid", ResourceTypeGuid.ToString());
        }
        #endregion
        #region Private Members

        private Guid m_resourceTypeGuid;

        #endregion
    }
}
