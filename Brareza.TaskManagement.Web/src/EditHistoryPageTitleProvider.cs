/*
 * Supplies a read-only page title for an item's version history. The title is a localized prefix
 * followed by the item's name, and the description is a fixed localized string. Setting ItemGuid,
 * which the constructor does, loads the item, so Title and IsHierarchyManaged reflect that item.
 * Title and description editing are reported as disabled, and the context menu comes from
 * BlankMenuProvider, which gives no entries.
 */
using System;

using System.Collections.Generic;

using System.Text;

using Brareza.WebControls;

using Brareza.TaskManagement;

using Brareza.NS.ItemManagement;



namespace Brareza.TaskManagement.Web

{

    [System.Runtime.InteropServices.Guid("89ff5c34-4ad0-44f5-94a8-0a49f0983d58")]

    public class EditHistoryPageTitleProvider : IPageTitleProvider

    {

        /// <summary>
        /// The setter loads the item by GUID and replaces the placeholder instance. The getter
        /// reads the GUID back from the loaded item.
        /// </summary>
        public Guid ItemGuid

        {

            get { return _item.Guid; }

            set { _item = (Item)Item.GetItem(value); }

        }



        /// <summary>
        /// Placeholder until the constructor assigns ItemGuid.
        /// </summary>
        private Item _item = new Item();



        public EditHistoryPageTitleProvider(Guid itemGuid)

        {

            ItemGuid = itemGuid;

        }



        #region IPageTitleProvider Members



        /// <summary>
        /// Reported as false, matching UpdateDescription and UpdateTitle, which both throw.
        /// </summary>
        public bool CanEditDescription

        {

            get { return false; }

        }



        public bool CanEditTitle

        {

            get { return false; }

        }



        public IMenuProvider ContextMenuDataProvider

        {

            // A new empty provider is created on each access.
            get { return new BlankMenuProvider(); }

        }



        public string Description

        {

            get { return Resources.GetString("versionHistoryDescription"); }

        }



        public string IconUrl

        {

            get { return "/Brareza/console/images/spacer.gif"; }

        }



        public bool IsHierarchyManaged

        {

            get { return ItemHelper.IsHierarchyManaged(this.ItemGuid); }

        }



        public string Title

        {

            // The localized prefix and the item name are joined by a single space.
            get { return Resources.GetString("versionHistoryTitle") + " " + _item.Name; }

        }



        public void UpdateDescription(string newDescription)

        {

            throw new Exception("The method or operation is not implemented.");

        }



        public void UpdateTitle(string newTitle)

        {

            throw new Exception("The method or operation is not implemented.");

        }



        #endregion

    }



    /// <summary>
    /// Each of the three GetMenu overloads returns a new, empty collection whatever IDs are passed.
    /// </summary>
    public class BlankMenuProvider : IMenuProvider

    {

        public Brareza.WebControls.MenuItemControlCollection GetMenu(List<string> ids)

        {

            return new MenuItemControlCollection();

        }



        public Brareza.WebControls.MenuItemControlCollection GetMenu(string id)

        {

            return new MenuItemControlCollection();

        }



        public Brareza.WebControls.MenuItemControlCollection GetMenu()

        {

            return new MenuItemControlCollection();

        }

    }

}
