/*
 * Page-title provider that holds a title, description and icon URL as settable values, defaulting
 * to "Title" and "Description". It reports no context menu, an unmanaged hierarchy, and neither
 * the title nor the description as editable.
 */
using System;

namespace Brareza.WebControls.DataProviders {
    public class SimplePageTitleProvider : IPageTitleProvider {
        /// <summary>
        /// Stays null until IconUrl is set.
        /// </summary>
        private string iconUrl;

        #region IPageTitleProvider Members

        public string Title {
            get { return this.title; }
            set { this.title = value; }
        }

        public string Description {
            get { return this.description; }
            set { this.description = value; }
        }

        public string IconUrl {
            get { return this.iconUrl; }
            set { this.iconUrl = value; }
        }

        public IMenuProvider ContextMenuDataProvider {
            // The getter always returns null.
            get { return null; }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsHierarchyManaged {
            get { return false; }
        }

        public void UpdateTitle(string newTitle) {
            throw new Exception("The method or operation is not implemented.");
        }

        public void UpdateDescription(string newDescription) {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Always false, as is CanEditDescription.
        /// </summary>
        public bool CanEditTitle {
            get { return false; }
        }

        public bool CanEditDescription {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Defaults returned until the Title and Description setters replace them.
        /// </summary>
        private string title = "Title";
        private string description = "Description";

    }
}
