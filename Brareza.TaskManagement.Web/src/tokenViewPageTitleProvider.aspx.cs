using System;
using System.Runtime.InteropServices;
using ComponentArt.Web.UI;
using Brareza.NS.UI;
using Brareza.WebControls;
using Brareza.Diagnostics.Utility;


namespace Brareza.TaskManagement.Web
{
    /// <summary>
    /// This class is not the one TokenView uses; the page creates TokenViewPageTitleProvider
    /// instead.
    /// </summary>
    [GuidAttribute("1a4f5ea7-6e71-4ea7-b1fe-69c7cb7c9c33")]
    public class tokenViewPageTitleProvider : IPageTitleProvider
    {
        #region Constructor

        public tokenViewPageTitleProvider()
        {
        }

        #endregion Constructor

        #region IPageTitleProviderMembers

        /// <summary>
        /// Gets whether or not the page item's description can be edited.
        /// </summary>
        public bool CanEditDescription
        {
            // The title and description are fixed resource strings, so editing is switched off for
            // both.
            get { return false; }
        }

        /// <summary>
        /// Gets whether or not the page item's name can be edited.
        /// </summary>
        public bool CanEditTitle
        {
            get { return false; }
        }

        public IMenuProvider ContextMenuDataProvider
        {
            // A new empty menu provider is returned on every read.
            get { return new BlankMenuProvider(); }
        }

        /// <summary>
        /// Gets the description of the page.
        /// </summary>
        public string Description
        {
            get { return Resources.GetString("tokenDescription"); }
        }

        /// <summary>
        /// Gets the url to the icon to display next to the page title.
        /// </summary>
        public string IconUrl
        {
            // Points at a spacer image, so no visible icon appears next to the title.
            get { return "/Brareza/console/images/spacer.gif"; }
        }

        /// <summary>
        /// Gets whether or not this page is hierachy managed.
        /// </summary>
        public bool IsHierarchyManaged
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the name of the page to use for a place in the browse tree.
        /// </summary>
        public string Title
        {
            get { return Resources.GetString("tokenViewTitle"); }
        }

        /// <summary>
        /// Updates the description.
        /// </summary>
        /// <param name="newDescription"></param>
        public void UpdateDescription(string newDescription)
        {

            // Not reachable from the UI while CanEditDescription returns false.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Updates the name.
        /// </summary>
        /// <param name="newTitle"></param>
        public void UpdateTitle(string newTitle)
        {

            // Not reachable from the UI while CanEditTitle returns false.
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
