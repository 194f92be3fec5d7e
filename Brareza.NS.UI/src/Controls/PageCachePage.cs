using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.ComponentModel;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Univ = Brareza.NS;
using Brareza.NS.Configuration;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// represent a cache for the page's duration.
	/// </summary>
	public class PageCachePage : Page
	{
		#region Properties

		/// <summary>
		/// Gets the page's GUID.  The page GUID is added into the ViewState of the page on OnInit.  See also: PageGuidCtrl.PageGuid
		/// This guid serves as the identifier portion of the key for the PageGuidCtrl items cached in the session.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		public Guid PageGuid
		{
			// Reading this creates the PageGuidCtrl on first access.
			get{ return PageGuidControl.PageGuid; } 
		}

		/// <summary>
		/// Gets the page guid control.
		/// </summary>
		protected PageGuidCtrl PageGuidControl
		{
			get
			{
				if ( m_pageGuidCtrl == null )
				{
					m_pageGuidCtrl = new PageGuidCtrl( this.Page );
				}
				return m_pageGuidCtrl;
			}
		}

		/// <summary>
		/// Gets the local page cache.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		public virtual LocalCacheImp LocalPageCache
		{
			get
			{			
				if ( m_localPageCacheImp == null )
				{
					// This is double-checked locking on the page instance, so the cache is created
					// once even if two threads read it at the same moment.
					lock ( this )
					{
						if ( m_localPageCacheImp == null )
						{
							// Page caches are keyed by page guid and session id. Session caches
							// use only the session id and are shared by every page in the session.
							// Both need session state to be available.
							m_localPageCacheImp = new LocalCacheImp( PageGuid, Session.SessionID );
						}
					}
				}
				return m_localPageCacheImp;
			}
		}

		/// <summary>
		/// Gets the option-specified session cache.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		public virtual LocalCacheImp LocalSessionCache
		{
			get
			{
				if ( m_localSessionCacheImp == null )
				{
					lock ( this )
					{
						if ( m_localSessionCacheImp == null )
						{
							m_localSessionCacheImp = new LocalCacheImp( Session.SessionID );
						}
					}
				}
				return m_localSessionCacheImp;
			}
		}

		/// <summary>
		/// Gets the global page cache.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		public virtual GlobalCacheImp GlobalPageCache
		{
			get
			{			
				if ( m_globalPageCacheImp == null )
				{
					lock ( this )
					{
						if ( m_globalPageCacheImp == null )
						{
							m_globalPageCacheImp = new GlobalCacheImp( PageGuid, Session.SessionID );
						}
					}
				}
				return m_globalPageCacheImp;
			}
		}

		/// <summary>
		/// Gets the option-specified session cache.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		public virtual GlobalCacheImp GlobalSessionCache
		{
			get
			{			
				if ( m_globalSessionCacheImp == null )
				{
					lock ( this )
					{
						if ( m_globalSessionCacheImp == null )
						{
							m_globalSessionCacheImp = new GlobalCacheImp( Session.SessionID );
						}
					}
				}
				return m_globalSessionCacheImp;
			}
		}

		/// <summary>
		/// Gets the page report cache.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		public virtual ReportCacheImp ReportPageCache
		{
			get
			{			
				if ( m_reportPageCacheImp == null )
				{
					lock ( this )
					{
						if ( m_reportPageCacheImp == null )
						{
							m_reportPageCacheImp = new ReportCacheImp( PageGuid, Session.SessionID );
						}
					}
				}
				return m_reportPageCacheImp;
			}
		}

		/// <summary>
		/// Gets the session report cache.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		public virtual ReportCacheImp ReportSessionCache
		{
			get
			{			
				if ( m_reportSessionCacheImp == null )
				{
					lock ( this )
					{
						if ( m_reportSessionCacheImp == null )
						{
							m_reportSessionCacheImp = new ReportCacheImp( Session.SessionID );
						}
					}
				}
				return m_reportSessionCacheImp;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Raises the <see cref="M:System.Web.UI.Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnInit( EventArgs e )
		{
			// In the designer no page guid control is created and the base init runs alone.
			if ( ( this.Site != null ) && this.Site.DesignMode )
			{
				// manual override for IDE render
				base.OnInit( e );
				return;
			}

			// Reading the property creates m_pageGuidCtrl during init, which SaveViewState later
			// relies on.
			if ( PageGuidControl == null )
			{
				throw new Exception();
			}

			base.OnInit( e );
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Controls the Render method of the Page class. 
		/// </summary>
		/// <param name="writer">The <see cref="System.Web.UI.HtmlTextWriter"/> object that receives the page content.</param>
		protected override void Render( HtmlTextWriter writer )
		{
			// adjust caches before rendering
			// process dependencies here, before potentially expensive data rendering can take place
			if ( ReportPageCache != null )
			{
				ReportPageCache.AdjustReportObjectCache();
			}
			else if ( ReportSessionCache != null )
			{
				ReportSessionCache.AdjustReportObjectCache();
			}

			// render page
			if ( ( this.Site != null ) && this.Site.DesignMode )
			{
				// manual override for IDE render
				base.Render( writer );
				return;
			}

			// issue the startup script to keep track of page/session life.
			KeepPageSessionAliveCtrl.ManualRender( this );
			base.Render( writer );

		}

		/// <summary>
		/// Saves any state that was modified after the Page::TrackViewState method was invoked.
		/// </summary>
		/// <returns>
		/// An object that represents the control state for the page. If there is no control state for the current control, this method returns a null reference.
		/// </returns>
		protected override object SaveViewState()
		{
			// See PageGuidCtrl constructor for explanation
			m_pageGuidCtrl.ManualRegisterPageGuid();
			return base.SaveViewState();
		}

		#endregion

		#region Private Data

		// local cache
		private PageGuidCtrl m_pageGuidCtrl = null;
		private LocalCacheImp m_localPageCacheImp = null;
		private LocalCacheImp m_localSessionCacheImp = null;

		// global cache
		private GlobalCacheImp m_globalPageCacheImp = null;
		private GlobalCacheImp m_globalSessionCacheImp = null;

		// report cache
		private ReportCacheImp m_reportPageCacheImp = null;
		private ReportCacheImp m_reportSessionCacheImp = null;

		#endregion
	}
}
