/*
 * Gives page code six cache objects: local, global and report, each scoped either to the page or
 * to the session. When the hosting page is a PageCachePage, each property returns that page's
 * cache; otherwise the control creates its own on first use. Page-scoped caches are built from the
 * page GUID and the session ID, and session-scoped caches from the session ID alone. The page GUID
 * comes from a PageGuidCtrl created on first access; SaveViewState registers it, and a handler
 * hooked in OnInit calls KeepPageSessionAliveCtrl.ManualRender during the page's PreRender.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Brareza.NS.UI.Controls
{
	public class PageCacheControl :  System.Web.UI.WebControls.WebControl
	{
		private PageGuidCtrl m_pageGuidCtrl;
		private LocalCacheImp m_localPageCacheImp;
		private LocalCacheImp m_localSessionCacheImp;
		private GlobalCacheImp m_globalPageCacheImp;
		private GlobalCacheImp m_globalSessionCacheImp;
		private ReportCacheImp m_reportPageCacheImp;
		private ReportCacheImp m_reportSessionCacheImp;
	
		public Guid PageGuid
		{
			get{return PageGuidControl.PageGuid;}
		}

		protected PageGuidCtrl PageGuidControl
		{
			get
			{
				if (m_pageGuidCtrl == null)
					m_pageGuidCtrl = new PageGuidCtrl(Page);
				return m_pageGuidCtrl;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// Hooked here so the keep-alive render runs during the page's own PreRender.
			this.Page.PreRender += new EventHandler(PageCacheControl_PreRender);

			// The getter always creates the instance, so this check forces creation here;
			// SaveViewState uses the field directly and would hit a null reference without it.
			if (PageGuidControl == null)
				throw new Exception();

			base.OnInit (e);
		}

		private void PageCacheControl_PreRender(object sender, EventArgs e)
		{
			KeepPageSessionAliveCtrl.ManualRender((System.Web.UI.Page)sender);
		}
	
		protected override object SaveViewState()
		{
			m_pageGuidCtrl.ManualRegisterPageGuid();
			return base.SaveViewState ();
		}

		#region LocalPageCache()
		public virtual LocalCacheImp LocalPageCache
		{
			get
			{
				// A PageCachePage supplies the cache itself, so page and control share one
				// instance; each property below follows this pattern.
				PageCachePage cachePage = this.Page as PageCachePage;
				if (cachePage != null)
				{
					return cachePage.LocalPageCache;
				}
				else
				{
					// Double-checked creation under a lock on this, so concurrent first calls end
					// up with a single instance.
					if (m_localPageCacheImp == null)
					{
						lock(this)
						{
							if (m_localPageCacheImp == null)
							{
								// Page-scoped: keyed by both the page GUID and the session ID.
								// Page.Session throws HttpException when session state is not
								// available.
								m_localPageCacheImp = new LocalCacheImp(this.PageGuid,  this.Page.Session.SessionID);
							}
						}
					}
					return m_localPageCacheImp;
				}
			}
		}
		#endregion
	
		#region LocalSessionCache()
		public virtual LocalCacheImp LocalSessionCache
		{
			get
			{
				PageCachePage cachePage = this.Page as PageCachePage;
				if (cachePage != null)
				{
					return cachePage.LocalSessionCache;
				}
				else
				{
					if (m_localSessionCacheImp == null)
					{
						lock(this)
						{
							if (m_localSessionCacheImp == null)
							{
								// Session-scoped: only the session ID is passed, so the cache is
								// not tied to this page's GUID.
								m_localSessionCacheImp = new LocalCacheImp( this.Page.Session.SessionID);
							}
						}
					}
					return m_localSessionCacheImp;
				}
			}
		}
		#endregion
	
		#region GlobalPageCache()
		public virtual GlobalCacheImp GlobalPageCache
		{
			get
			{
				PageCachePage cachePage = this.Page as PageCachePage;
				if (cachePage != null)
				{
					return cachePage.GlobalPageCache;
				}
				else
				{
					if (m_globalPageCacheImp == null)
					{
						lock(this)
						{
							if (m_globalPageCacheImp == null)
							{
								// Global cache scoped to the page, built from the page GUID and
								// the session ID.
								m_globalPageCacheImp = new GlobalCacheImp(this.PageGuid,  this.Page.Session.SessionID);
							}
						}
					}
					return m_globalPageCacheImp;
				}
			}
		}
		#endregion
	
		#region GlobalSessionCache()
		public virtual GlobalCacheImp GlobalSessionCache
		{
			get
			{
				PageCachePage cachePage = this.Page as PageCachePage;
				if (cachePage != null)
				{
					return cachePage.GlobalSessionCache;
				}
				else
				{
					if (m_globalSessionCacheImp == null)
					{
						lock(this)
						{
							if (m_globalSessionCacheImp == null)
							{
								m_globalSessionCacheImp = new GlobalCacheImp( this.Page.Session.SessionID);
							}
						}
					}
					return m_globalSessionCacheImp;
				}
			}
		}
		#endregion
	
		#region ReportPageCache()
		public virtual ReportCacheImp ReportPageCache
		{
			get
			{
				PageCachePage cachePage = this.Page as PageCachePage;
				if (cachePage != null)
				{
					return cachePage.ReportPageCache;
				}
				else
				{
					if (m_reportPageCacheImp == null)
					{
						lock(this)
						{
							if (m_reportPageCacheImp == null)
							{
								// Report cache scoped to the page; ReportSessionCache below uses
								// the session ID alone.
								m_reportPageCacheImp = new ReportCacheImp(this.PageGuid,  this.Page.Session.SessionID);
							}
						}
					}
					return m_reportPageCacheImp;
				}
			}
		}
		#endregion
	
		#region ReportSessionCache()
		public virtual ReportCacheImp ReportSessionCache
		{
			get
			{
				PageCachePage cachePage = this.Page as PageCachePage;
				if (cachePage != null)
				{
					return cachePage.ReportSessionCache;
				}
				else
				{
					if (m_reportSessionCacheImp == null)
					{
						lock(this)
						{
							if (m_reportSessionCacheImp == null)
							{
								m_reportSessionCacheImp = new ReportCacheImp(this.Page.Session.SessionID);
							}
						}
					}
					return m_reportSessionCacheImp;
				}
			}
		}
		#endregion
	
	}
}
