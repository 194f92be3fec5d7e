/*
 * Gives a user control six cache objects, covering local, global and report caches each in page
 * and session scope. When the hosting page is a PageCachePage, every property hands back that
 * page's cache, so the control and page share state. Otherwise each property creates its own cache
 * on first read under a double-checked lock. Page-scoped caches are built from PageGuid and the
 * session id, and session-scoped caches from the session id alone. Init hooks the Page's PreRender
 * to render KeepPageSessionAliveCtrl, and each view state save re-registers the page guid.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Brareza.NS.UI.Controls
{
	public class PageCacheUserControl : UserControl
	{			
        /// <summary>
        /// Created on first read of PageGuidControl and tied to the hosting Page; it supplies the
        /// guid used by the page-scoped caches.
        /// </summary>
        private PageGuidCtrl m_pageGuidCtrl;

        /// <summary>
        /// These fields are used only when the hosting page is not a PageCachePage; otherwise they
        /// stay null.
        /// </summary>
        private LocalCacheImp m_localPageCacheImp;
        private LocalCacheImp m_localSessionCacheImp;
        private GlobalCacheImp m_globalPageCacheImp;
        private GlobalCacheImp m_globalSessionCacheImp;
        private ReportCacheImp m_reportPageCacheImp;
        private ReportCacheImp m_reportSessionCacheImp;

        /// <summary>
        /// Reading this creates PageGuidCtrl if needed, so the first read of a page-scoped cache
        /// also creates it.
        /// </summary>
        public Guid PageGuid
        {
            get
            {
                return PageGuidControl.PageGuid;
            }
        }

        protected PageGuidCtrl PageGuidControl
        {
            get
            {
                if (m_pageGuidCtrl == null)
                {
                    m_pageGuidCtrl = new PageGuidCtrl(this.Page);
                }
                return m_pageGuidCtrl;
            }
        }

        protected override void OnInit(System.EventArgs e)
        {
            // The handler is attached to the Page's PreRender rather than the control's, so sender
            // is the Page and the cast in PageCacheControl_PreRender relies on that.
            this.Page.PreRender += new EventHandler(PageCacheControl_PreRender);
            // Reading PageGuidControl here makes the getter create PageGuidCtrl during Init,
            // before view state is saved or any cache is requested.
            if (this.PageGuidControl == null) { throw new Exception(); }
            base.OnInit(e);
        }

        private void PageCacheControl_PreRender(object sender, EventArgs e)
        {
            //Render the KeepPageSessionAliveCtrl (logout confirm script)
            KeepPageSessionAliveCtrl.ManualRender((Page)sender);
        }

        /// <summary>
        /// Overrides the save of the view state.
        /// </summary>
        /// <remarks>
        /// This is a hack that forces the PageGuidCtrl to output itself
        /// during a partial postback.  The PageGuidCtrl is now being
        /// pushed to the head element, so up-level partial postbacks do
        /// not output the control because the head element is not being 
        /// replaced.
        /// </remarks>
        protected override object SaveViewState()
        {
            PageGuidControl.ManualRegisterPageGuid();
            return base.SaveViewState();
        }

		public virtual LocalCacheImp LocalPageCache
		{
			get
			{
                // The type test runs on every read instead of being stored, so a PageCachePage
                // host always serves its own cache.
                PageCachePage page = this.Page as PageCachePage;
                
                if (page == null)
                {
                    if (m_localPageCacheImp == null)
                    {
                        // Double-checked lock on this control: the inner null test stops two
                        // threads that both saw null from each building a cache.
                        lock(this)
                        {
                            if (m_localPageCacheImp == null)
                            {
                                // Reading Page.Session needs session state on the page; the cache
                                // is built from both the page guid and the session id.
                                m_localPageCacheImp = new LocalCacheImp(PageGuid, Page.Session.SessionID);
                            }
                        }
                    }

                    return m_localPageCacheImp;
                }
                else
                {
                    return page.LocalPageCache;
                }
			}
		}

		public virtual LocalCacheImp LocalSessionCache
		{
			get
			{
                PageCachePage page = Page as PageCachePage;
				
                if (page == null)
                {
                    if (m_localSessionCacheImp == null)
                    {
                        lock(this)
                        {
                            if (m_localSessionCacheImp == null)
                            {
                                // Built from the session id alone, so unlike LocalPageCache it
                                // does not touch PageGuid or create PageGuidCtrl.
                                m_localSessionCacheImp = new LocalCacheImp(Page.Session.SessionID);
                            }
                        }
                    }

                    return m_localSessionCacheImp;
                }
                else
                {
                    return page.LocalSessionCache;
                }
			}
		}

		/// <summary>
		/// Same delegate-or-create pattern as LocalPageCache, for the global cache type.
		/// </summary>
		public virtual GlobalCacheImp GlobalPageCache
		{
			get
			{
                PageCachePage page = Page as PageCachePage;
                if (page == null)
                {
                    if (m_globalPageCacheImp == null)
                    {
                        lock(this)
                        {
                            if (m_globalPageCacheImp == null)
                            {
                                m_globalPageCacheImp = new GlobalCacheImp(PageGuid, Page.Session.SessionID);
                            }
                        }
                    }

                    return m_globalPageCacheImp;
                }
                else
                {
                    return page.GlobalPageCache;
                }
			}
		}

		/// <summary>
		/// Same pattern as LocalSessionCache: session id only, no page guid.
		/// </summary>
		public virtual GlobalCacheImp GlobalSessionCache
		{
            get
			{
                PageCachePage page = Page as PageCachePage;
				
                if (page == null)
                {
                    if (m_globalSessionCacheImp == null)
                    {
                        lock(this)
                        {
                            if (m_globalSessionCacheImp == null)
                            {
                                m_globalSessionCacheImp = new GlobalCacheImp(Page.Session.SessionID);
                            }
                        }
                    }

                    return m_globalSessionCacheImp;
                }
                else
                {
                    return page.GlobalSessionCache;
                }
			}
		}

		/// <summary>
		/// Same delegate-or-create pattern, for the report cache type in page scope.
		/// </summary>
		public virtual ReportCacheImp ReportPageCache
		{
			get
			{
                PageCachePage page = Page as PageCachePage;
				
                if (page == null)
                {
                    if (m_reportPageCacheImp == null)
                    {
                        lock(this)
                        {
                            if (m_reportPageCacheImp == null)
                            {
                                m_reportPageCacheImp = new ReportCacheImp(PageGuid, Page.Session.SessionID);
                            }
                        }
                    }

                    return m_reportPageCacheImp;
                }
                else
                {
                    return page.ReportPageCache;
                }
			}
		}

		/// <summary>
		/// Report cache in session scope, built from the session id alone.
		/// </summary>
		public virtual ReportCacheImp ReportSessionCache
		{
			get
			{
                PageCachePage page = Page as PageCachePage;
				
                if (page == null)
                {
                    if (m_reportSessionCacheImp == null)
                    {
                        lock(this)
                        {
                            if (m_reportSessionCacheImp == null)
                            {
                                m_reportSessionCacheImp = new ReportCacheImp(Page.Session.SessionID);
                            }
                        }
                    }

                    return m_reportSessionCacheImp;
                }
                else
                {
                    return page.ReportSessionCache;
                }
			}
		}        
	}
}
