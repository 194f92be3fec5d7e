/*
 * A breadcrumb provider that forwards every member to an inner provider chosen at construction. If
 * the current request has a non-empty sspath query value, a site server breadcrumb provider is
 * used. Otherwise an NSBreadCrumbProviderImpl is built from the constructor's item GUID, page, or
 * nothing. The obsolete page-and-GUID constructor does not use its page.
 */
using System;
using System.Collections.Generic;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.SiteServer;
using Brareza.NS.Security;

namespace Brareza.NS.UI.DataProviders
{
    public class NSBreadCrumbProvider : IBreadCrumbProvider
    {  
        /// <summary>
        /// Each constructor assigns this, either in DetermineProvider or right after it returns
        /// false, and every member reads it.
        /// </summary>
        protected IBreadCrumbProvider m_provider;

        #region Constructors

        public NSBreadCrumbProvider(Guid itemGuid)
        {
            if (!DetermineProvider())
                m_provider = new NSBreadCrumbProviderImpl(itemGuid);
        }

        [Obsolete("Use NSBreadCrumbProvider(Guid) or NSBreadCrumbProvider(Page) instead.")]
        public NSBreadCrumbProvider(System.Web.UI.Page page, Guid itemGuid)
        {
            if (!DetermineProvider())
                m_provider = new NSBreadCrumbProviderImpl(itemGuid);
        }

        public NSBreadCrumbProvider(System.Web.UI.Page page)
        {
            if (!DetermineProvider())
                m_provider = new NSBreadCrumbProviderImpl(page);
        }

        public NSBreadCrumbProvider()
        {
            if (!DetermineProvider())
                m_provider = new NSBreadCrumbProviderImpl();
        }

        #endregion

        /// <summary>
        /// Any failure while reading the query string, such as having no current HTTP context, is
        /// swallowed and selects the default implementation.
        /// </summary>
        private bool DetermineProvider()
        {
            try
            {
                string sspath = System.Web.HttpContext.Current.Request.QueryString["sspath"];

                if (!string.IsNullOrEmpty(sspath))
                {
                    m_provider = new SiteServer.SiteServerBreadCrumbProvider();
                    return true;
                }
                else
                    return false;
            }
            catch { return false; }
        }

        public virtual IMenuProvider ContextMenuDataProvider
        {
            get { return m_provider.ContextMenuDataProvider; }
        }

        /// <summary>
        /// Both GetBreadCrumbs overloads pass straight through, so their results depend entirely on
        /// which provider was chosen.
        /// </summary>
        public virtual IList<IBreadCrumbNode> GetBreadCrumbs(int maxEntryCount)
        {
            return m_provider.GetBreadCrumbs(maxEntryCount);
        }

        public virtual IList<IBreadCrumbNode> GetBreadCrumbs(string sectionEntryId, int maxEntryCount)
        {
            return m_provider.GetBreadCrumbs(sectionEntryId, maxEntryCount);
        }

        public virtual BreadCrumbControlColors BackgroundColor
        {
            get { return m_provider.BackgroundColor; }
        }
    }
}
