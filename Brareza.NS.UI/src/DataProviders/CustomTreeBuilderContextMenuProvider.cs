using System;
using System.Collections.Generic;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Tree;
using Brareza.NS.Logging;
using Brareza.WebControls;


namespace Brareza.NS.UI.DataProviders
{
    public class CustomTreeBuilderContextMenuProvider : IMenuProvider
    {
        protected Guid m_treeGuid;

        public CustomTreeBuilderContextMenuProvider(Guid treeGuid)
        {
            this.m_treeGuid = treeGuid;
        }

        /// <summary>
        /// Returns the list of menu items.
        /// </summary>
        /// <param name="ids">List of IDs.</param>
        /// <returns>Menu item.</returns>
        /// Added for interface conformity purposes: this method not should called.
        public virtual MenuItemControlCollection GetMenu(List<string> ids)
        {
            return new MenuItemControlCollection();
        }

        /// <summary>
        /// Returns the list of menu items.
        /// </summary>
        /// <param name="id">The id of the item.</param>
        /// <returns>Menu item.</returns>
        public virtual MenuItemControlCollection GetMenu(string id)
        {
            // A null or empty id falls back to the parameterless overload, which logs a warning
            // and returns an empty menu.
            if (string.IsNullOrEmpty(id))
            {
                return GetMenu();
            }

            Guid g = System.Guid.Empty;
            if (!ProviderHelpers.TryParseGuid(id, out g))
            {
                // this shouldn't happen, the ids are guaranteed to be Guids
                throw new ArgumentException("A guid ID as expected", "id");
            }

            // The builder is loaded on every call with an empty parameter table, and a missing
            // builder is an error rather than an empty menu.
            TreeBuilder builder = TreeBuilder.GetBuilder( m_treeGuid, new System.Collections.Hashtable());
            if ( builder == null )
            {
                throw new System.ApplicationException("Tree builder could not be loaded. Guid: " + m_treeGuid.ToString());
            }

            ContextMenu menu = builder.GetNodeContextMenu(g);
            // A builder that has no menu for this node logs a warning and returns an empty menu
            // instead of throwing.
            if ( menu == null )
            {
                EventLog.ReportWarning("Context menu returned from tree-builder was null.", "CustomTreeBuilderContextMenuProvider");
                return NSMenuProvider.GetEmptyMenu();
            }

            MenuItemControlCollection converted = NSMenuProvider.ConvertMenu(menu);

            // Finally return it
            return converted;
        }

        public virtual MenuItemControlCollection GetMenu()
        {
            // This should never happen, the selectors only request the menus of items that are selected
            EventLog.ReportWarning("CustomTreeBuilderContextMenuProvider.GetMenu was called without passing an ID.", "CustomTreeBuilderContextMenuProvider");
            return NSMenuProvider.GetEmptyMenu(); //return nothing
        }
    }
}
