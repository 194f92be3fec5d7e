/*
 * Collects items passed to Add into one list and serves it from each GetMenu overload, and no id
 * ever filters the result.
 */
using System.Collections.Generic;
namespace Brareza.WebControls.DataProviders {

    /// <summary>
    /// Returns the same collection for every id, so callers share and can alter it.
    /// </summary>
    public class SimpleMenuProvider : IMenuProvider {
        private MenuItemControlCollection items = new MenuItemControlCollection();
        public void Add(MenuItemControl item) {
            items.Add(item);
        }

        #region IMenuProvider Members

        public MenuItemControlCollection GetMenu() {
            return items;
            
        }

        public MenuItemControlCollection GetMenu(string id) {
            return items;
        }

        public MenuItemControlCollection GetMenu(List<string> ids) {
            string selectedId;
            // An empty list gets a fresh empty collection rather than the shared one, so later Add
            // calls never show up in it; a null list throws.
            if (ids.Count > 0) {
                selectedId = ids[0];
                return this.GetMenu(selectedId);
            }
            else {
                return new MenuItemControlCollection();
            }
        }

        #endregion
    }
}
