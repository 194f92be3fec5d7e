/*
 * Three web base classes, a composite control, a page and a user control, each give page and
 * session cache wrappers keyed by a page instance GUID and the ASP.NET session ID. PageInstanceId
 * returns a GUID set explicitly when it is not empty and otherwise falls back to the page GUID
 * from the control or page infrastructure. Setting it clears the cached local page cache so the
 * next read rebuilds it under the new key. Each cache is created on first read with a check, lock
 * and second check. The page and user control copy PageGuid into PageInstanceId in OnLoad. The
 * page also enables anti-XSRF and referrer checks and redirects when privilege or OnValidate
 * fails.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.Logging;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.UI
{
	#region SoftwareCompositeControlBase class definition

    public class SoftwareCompositeControlBase : CompositeControl, ISoftwareWebCache
    {
        /// <summary>
        /// Guid.Empty means no override is set, so PageInstanceId falls back to
        /// PageGuidControl.PageGuid.
        /// </summary>
        private Guid _mPageInstanceGuid = Guid.Empty;

        /// <summary>
        /// Created on first use from the control's Page, so it must not be read before Page is
        /// assigned.
        /// </summary>
        private PageGuidCtrl _mPageGuidCtrl;

        /// <summary>
        /// These fields are volatile because the cache getters read them outside the lock, and a
        /// thread skipping the lock must see a fully built instance.
        /// </summary>
        private volatile LocalCacheImp _mLocalPageCacheImp;

        private volatile LocalCacheImp _mLocalSessionCacheImp;

        private volatile GlobalCacheImp _mGlobalPageCacheImp;

        private volatile GlobalCacheImp _mGlobalSessionCacheImp;

        private volatile ReportCacheImp _mReportPageCacheImp;

        private volatile ReportCacheImp _mReportSessionCacheImp;

        /// <summary>
        /// Setting the ID resets only the local page cache. Global and report page caches already
        /// built keep the GUID they were created with.
        /// </summary>
        public Guid PageInstanceId
        {
            get
            {
                if (_mPageInstanceGuid != Guid.Empty) return _mPageInstanceGuid;
                return PageGuidControl.PageGuid;
            }
            set
            {
                try
                {
                    _mPageInstanceGuid = value;
                    _mLocalPageCacheImp = null;
                }
                catch (Exception)
                {
                }
            }
        }


        protected PageGuidCtrl PageGuidControl
        {
            get
            {
                if (_mPageGuidCtrl == null)
                {
                    _mPageGuidCtrl = new PageGuidCtrl(Page);
                }
                return _mPageGuidCtrl;
            }
        }

        /// <summary>
        /// Reading PageGuidControl here builds the PageGuidCtrl during Init, bound to the current
        /// Page, before any cache getter needs the page GUID.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
           
            Page.PreRender += new EventHandler(PageCacheControl_PreRender);
            if (PageGuidControl == null)
            {
                throw new Exception();
            }
   
            base.OnInit(e);
        }

        /// <summary>
        /// Runs on each PreRender of the hosting page and renders the keep-alive control onto the
        /// page that raised the event.
        /// </summary>
        private void PageCacheControl_PreRender(object sender, EventArgs e)
        {
            KeepPageSessionAliveCtrl.ManualRender((Page)sender);
        }



        /// <summary>
        /// The page GUID is registered each time view state is saved, before the base state is
        /// built.
        /// </summary>
        protected override object SaveViewState()
        {
            PageGuidControl.ManualRegisterPageGuid();
            return base.SaveViewState();
        }

	    #region ISoftwareWebCache Members

	    /// <summary>
	    /// Keyed by page instance and session, so it needs Page.Session to be available when first
	    /// read.
	    /// </summary>
	    public LocalCacheImp LocalPageCache
	    {
		    get
		    {
				if (_mLocalPageCacheImp == null)
				{
					lock (this)
					{
						if (_mLocalPageCacheImp == null)
						{
                            _mLocalPageCacheImp = new LocalCacheImp(PageInstanceId, Page.Session.SessionID);
						}
					}
				}
				return _mLocalPageCacheImp;
		    }
	    }

	    /// <summary>
	    /// Built from the session ID alone, with no page GUID.
	    /// </summary>
	    public virtual LocalCacheImp LocalSessionCache
        {
            get
            {
                if (_mLocalSessionCacheImp == null)
                {
                    lock (this)
                    {
                        if (_mLocalSessionCacheImp == null)
                        {
                            _mLocalSessionCacheImp = new LocalCacheImp(Page.Session.SessionID);
                        }
                    }
                }
                return _mLocalSessionCacheImp;
            }
        }

        /// <summary>
        /// Same lazy pattern as LocalPageCache, keyed by page instance and session.
        /// </summary>
        public virtual GlobalCacheImp GlobalPageCache
        {
            get
            {
                if (_mGlobalPageCacheImp == null)
                {
                    lock (this)
                    {
                        if (_mGlobalPageCacheImp == null)
                        {
                            _mGlobalPageCacheImp = new GlobalCacheImp(
                                PageInstanceId, 
                                Page.Session.SessionID);
                        }
                    }
                }
                return _mGlobalPageCacheImp;
            }
        }

        public virtual GlobalCacheImp GlobalSessionCache
        {
            get
            {
                if (_mGlobalSessionCacheImp == null)
                {
                    lock (this)
                    {
                        if (_mGlobalSessionCacheImp == null)
                        {
                            _mGlobalSessionCacheImp = new GlobalCacheImp(Page.Session.SessionID);
                        }
                    }
                }
                return _mGlobalSessionCacheImp;
            }
        }

        /// <summary>
        /// Its key is taken once on first read, so a later change to PageInstanceId does not affect
        /// it.
        /// </summary>
        public virtual ReportCacheImp ReportPageCache
        {
            get
            {
                if (_mReportPageCacheImp == null)
                {
                    lock (this)
                    {
                        if (_mReportPageCacheImp == null)
                        {
                            _mReportPageCacheImp = new ReportCacheImp(
                                PageInstanceId,
                                Page.Session.SessionID);
                        }
                    }
                }
                return _mReportPageCacheImp;
            }
        }

        public virtual ReportCacheImp ReportSessionCache
        {
            get
            {
                if (_mReportSessionCacheImp == null)
                {
                    lock (this)
                    {
                        if (_mReportSessionCacheImp == null)
                        {
                            _mReportSessionCacheImp = new ReportCacheImp(
                                Page.Session.SessionID);
                        }
                    }
                }
                return _mReportSessionCacheImp;
            }
        }

	    #endregion
    #endregion
	}

	#region SoftwarePageBase class definition

	/// <summary>
	/// Only LocalPageCache is overridden here; the other cache members and PageGuid come from
	/// BrarezaPage.
	/// </summary>
	public class SoftwarePageBase : BrarezaPage, ISoftwareWebCache
	{
        private Guid _pageInstanceGuid = Guid.Empty;

        private LocalCacheImp _localPageCache;

        public Guid PageInstanceId
        {
            get
            {
                if (_pageInstanceGuid != Guid.Empty) return _pageInstanceGuid;
                return base.PageGuid;
            }
            set
            {
                try
                {
                    _pageInstanceGuid = value;
                    _localPageCache = null;
                }
                catch (Exception)
                {
                }
            }
        }

		#region LocalCacheImp Members

		/// <summary>
		/// Rebuilt on the first read after PageInstanceId is assigned, since the setter nulls this
		/// field.
		/// </summary>
		public override LocalCacheImp LocalPageCache
		{
			get
			{
				if (_localPageCache == null)
				{
					lock (this)
					{
						if (_localPageCache == null)
						{
                            _localPageCache = new LocalCacheImp(PageInstanceId, Session.SessionID);
						}
					}
				}
				return _localPageCache;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// The assignment also clears any local page cache built before Load, so reads from Load
		/// onward use the page GUID key.
		/// </summary>
		protected override void OnLoad(EventArgs e)
        {
            PageInstanceId = base.PageGuid;
            base.OnLoad(e);
        }


		/// <summary>
		/// Both check flags are set before base.OnPreInit runs. ValidateParams runs after it, so a
		/// rejected request is redirected before Init and Load.
		/// </summary>
		protected override void OnPreInit(EventArgs e)
		{
			CheckAntiXsrfToken = true;
			CheckReferrer = true;
			base.OnPreInit(e);
			ValidateParams();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Response.Redirect with true ends the response, so OnValidate is not reached for a caller
		/// without privilege. The single-argument overload used next also ends the response.
		/// </summary>
		private void ValidateParams()
        {
            if (!Helpers.IsPrivilege)
            {
                EventLog.ReportWarning("Requested page could not be viewed: " + HttpContext.Current.Request.Url.AbsoluteUri);
                Response.Redirect(@"\Brareza\NS\access_denied.aspx", true);
            }
            if (!OnValidate())
            {
                EventLog.ReportWarning("Requested page could not be viewed because of the absence of one or more parameters. " + HttpContext.Current.Request.Url.AbsoluteUri);
                Response.Redirect("/brareza/softwaremanagement/errorpage.aspx");
            }
        }

		/// <summary>
		/// You can implement this method in a derived class to perform any initialization you need to do after your page's
		/// client-side data values have been loaded.  The "this" object will be fully initialized at this point, including
		/// all controls.
		/// 
		/// Return false to indicate that the page failed validation.
		/// </summary>
		protected virtual bool OnValidate()
		{
		    // By default every page passes; derived pages override this to reject requests with
		    // missing parameters.
		    return true;
		}

		#endregion
	}

	#endregion

	#region SoftwareUserControlBase class definition

	/// <summary>
	/// Mirrors SoftwarePageBase for user controls: it overrides only LocalPageCache and takes
	/// PageGuid from PageCacheUserControl.
	/// </summary>
	public class SoftwareUserControlBase : PageCacheUserControl, ISoftwareWebCache
	{
        private Guid _pageInstanceGuid = Guid.Empty;

        public Guid PageInstanceId
        {
            get
            {
                if (_pageInstanceGuid != Guid.Empty) return _pageInstanceGuid;
                return base.PageGuid;
            }
            set
            {
                try
                {
                    _pageInstanceGuid = value;
                    _localPageCacheImp = null;
                }
                catch (Exception)
                {
                }
            }
        }
		#region LocalCacheImp Members

		private LocalCacheImp _localPageCacheImp;

		/// <summary>
		/// Uses the control's Session; like the other getters it builds one instance under
		/// lock(this).
		/// </summary>
		public override LocalCacheImp LocalPageCache
		{
			get
			{
				if (_localPageCacheImp == null)
				{
					lock (this)
					{
						if (_localPageCacheImp == null)
						{
						    _localPageCacheImp = new LocalCacheImp(PageInstanceId, Session.SessionID);
						}
					}
				}
				return _localPageCacheImp;
			}
		}

        #endregion

		#region Events
		/// <summary>
		/// Set before base.OnLoad, so handlers running during base Load already see the page GUID
		/// key.
		/// </summary>
		protected override void OnLoad(EventArgs e)
        {
            PageInstanceId = base.PageGuid;
            base.OnLoad(e);
        }
		#endregion

	}

	#endregion
}
