/*
 * Supplies title details for the token view page. Title and Description are plain settable
 * properties, and the Update methods simply assign them. The icon has a default image path, and
 * both edit flags start as true. Each read of the menu provider builds a new NSMenuProvider, and
 * Script returns a client snippet that refreshes one tree node when window.tvTop exists.
 */
using System;
using ComponentArt.Web.UI;
using Brareza.NS.UI;
using Brareza.WebControls;
using Brareza.NS.UI.DataProviders;

namespace Brareza.TaskManagement.Web
{
    public class TokenViewPageTitleProvider : IPageTitleProvider, IScriptProvider
    {
        #region IPageTitleProvider Members

        public string Title { get; set; }

        public string Description { get; set; }

        public string IconUrl
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public IMenuProvider ContextMenuDataProvider
        {
            get { return new NSMenuProvider(); }
            // Any attempt to assign a menu provider throws, so the getter's fresh NSMenuProvider
            // is the only one ever used.
            set { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsHierarchyManaged
        {
            // Always reports that the page is hierarchy managed.
            get { return true; }
        }

        public void UpdateTitle(string newTitle)
        {
            Title = newTitle;
        }

        public void UpdateDescription(string newDescription)
        {
            Description = newDescription;
        }

        #endregion

        #region Properties

        public bool CanEditTitle
        {
            get { return _canEditTitle; }
            set { _canEditTitle = value; }
        }

        public bool CanEditDescription
        {
            get { return _canEditDescription; }
            set { _canEditDescription = value; }
        }

        public string Script
        {
            get { return @"if(window.tvTop) tvTop.RefreshNode(""4ad53575-c600-4e3a-8bc1-66f5f383cdd3"", true, true);"; }
        }

        #endregion

        #region Private members
        string _icon = "/Brareza/images/icn20Task.gif";

        bool _canEditTitle = true;
        bool _canEditDescription = true;

        #endregion
    }

}
