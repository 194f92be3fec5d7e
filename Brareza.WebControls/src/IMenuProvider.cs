using System.Collections.Generic;
using System.Web.UI;

namespace Brareza.WebControls
{
    /// <summary>
    /// Defines the functionality of a menu provider
    /// </summary>
    public interface IMenuProvider : IProvider
    {
        /// <summary>
        /// Retrieves the top level of the menu
        /// </summary>
        MenuItemControlCollection GetMenu();
        /// <summary>
        /// Retrieves a submenu under the item identified by the ID requested
        /// </summary>
        MenuItemControlCollection GetMenu(string id);
        /// <summary>
        /// Retrives a sub menu bases on a tree of Node IDs
        /// </summary>
        MenuItemControlCollection GetMenu(List<string> ids);
    }
}
