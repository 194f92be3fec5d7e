using System;
using System.Web;
using System.Web.UI;
using Brareza.NS.Exceptions;
using Brareza.NS.ContextManagement;
using System.Resources;
using System.ComponentModel;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using System.Runtime.InteropServices;

namespace Brareza.NS.UI
{
	#region class BrarezaPage
	/// <summary>
	/// BasePage provides a foundation that: 
	/// 1. Provides DatabaseContext as the basis for database access. 
	/// 2. Sets NoCache header fields
	/// 3. Determines the browser type by the User attribute in the Request object
	/// </summary>
	[Guid("17d66d3d-46dd-4ab4-a1ca-f1dc370e63eb")]
	public class BrarezaPage : PageCachePage
	{
		private DatabaseContext m_context = null;
		private ResourceManager m_resMgrz;
		private string m_styleSheet = null;

		/// <summary>
		/// use the resource manager for the specified object
		/// </summary>
		[ System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden ) ]
		[ System.ComponentModel.Browsable( false ) ]
		public ResourceManager ResMgr
		{
			get 
			{
				// Resources are looked up against the base type, since the runtime type of an
				// ASP.NET page is usually generated from it.
				if (m_resMgrz == null)
					m_resMgrz = new BrarezaResourceManager(this.GetType().BaseType);
				return m_resMgrz;
			}
			set 
			{
				m_resMgrz = value;
			}
		}

		/// <summary>
		/// StyleSheet
		/// </summary>
		protected string StyleSheet
		{
			get { return m_styleSheet; }
		}

		/// <summary>
		/// NoCache
		/// </summary>
		protected void NoCache()
		{
			// Server caching, header values and explicit expiry are all set so neither the server,
			// proxies nor browsers reuse the response.
			Response.Cache.SetNoServerCaching();
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			Response.Cache.SetExpires(DateTime.Now);
			Response.Expires = 0;
			Response.ExpiresAbsolute = DateTime.Now;

			Response.AddHeader("Pragma", "no-cache");
			Response.AddHeader("Cache-control", "private");
			Response.CacheControl = "no-cache";	
		}

		#region GetParam Methods

		/// <summary>
		/// GetParamString
		/// </summary>
		/// <param name="strParamName"></param>
		/// <returns></returns>
		public string GetParamString(string strParamName)
		{
			// Request.Params searches query string, form, cookies and server variables, so any of
			// them can supply the value.
			string strParam = Request.Params[strParamName];
			if (strParam == null)
			{
				throw new BrireRenException( BrarezaPageResMgr.GetString( "errParamNotFound" ) );
			}

			return strParam;
		}

		/// <summary>
		/// GetParamInt
		/// </summary>
		/// <param name="strParamName"></param>
		/// <returns></returns>
		public int GetParamInt(string strParamName)
		{
			int iParam = 0;
			string strParam = GetParamString(strParamName);
			try
			{
				// Only FormatException is translated; an out-of-range number surfaces as
				// OverflowException from Convert.ToInt32.
				iParam = Convert.ToInt32(strParam);
			}
			catch(FormatException)
			{
				throw new BrireRenException( BrarezaPageResMgr.GetString( "errParamInt" ) );
			}
			
			return iParam;
		}

		/// <summary>
		/// GetParamGuid
		/// </summary>
		/// <param name="strParamName"></param>
		/// <returns></returns>
		public Guid GetParamGuid(string strParamName)
		{
			try
			{
				// A missing parameter throws from GetParamString before the Guid constructor runs.
				return new Guid(GetParamString(strParamName));
			}
			catch(FormatException)
			{
				throw new BrireRenException( BrarezaPageResMgr.GetString( "errParamGuid" ) );
			}
		}
		
		#endregion GetParam Methods

		/// <summary>
		/// Dispose
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			// The context exists only when OnInit ran outside design mode, hence the null check.
			if ( m_context != null )
			{
				m_context.Dispose();
				m_context = null;
			}
		}
		
		/// <summary>
		/// Set by a page whose postbacks must carry the anti-XSRF token.
		/// </summary>
		protected bool CheckAntiXsrfToken { get; set; }

		/// <summary>
		/// Set by a page whose postbacks must come from a page of this host.
		/// </summary>
		protected bool CheckReferrer { get; set; }

		protected override void OnPreInit( System.EventArgs e )
		{
			if ( IsPostBack )
			{
				if ( CheckReferrer && ( Request.UrlReferrer == null || !string.Equals( Request.UrlReferrer.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase ) ) )
					throw new HttpException( 403, "The request does not come from a page of this server." );
				if ( CheckAntiXsrfToken )
					Brareza.TaskManagement.CsrfToken.Demand();
			}
			base.OnPreInit( e );
		}

		/// <summary>
		/// OnInit
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit( System.EventArgs e )
		{
			// In the designer there is no real request, so no context, cache headers or stylesheet
			// are set up.
			if ( Site != null && Site.DesignMode )
			{
				// VS designer is instantiating us. 
				// We could do stuff here to init the config
				// database connections for in-VS preview.
				base.OnInit( e );
				return;
			}

			//open database context - hides threads, connection pools
			m_context = DatabaseContext.GetContext();

			//flush all from cache
			NoCache();

			//get the browser type for this page
			m_styleSheet = BrowserSupport.GetStyleSheet(Request);
			
			base.OnInit( e );
		}

		private BrarezaResourceManager BrarezaPageResMgr
		{
			get
			{
				// Creation is guarded by a lock on the page so the manager is created once.
				lock ( this )
				{
					if ( m_brarezaPageResMgr == null )
					{
						m_brarezaPageResMgr = new BrarezaResourceManager( typeof( BrarezaPage ) );
					}
				}
				return m_brarezaPageResMgr;
			}
		}
		[ NonSerialized ]
		private BrarezaResourceManager m_brarezaPageResMgr = null;
	}

	#endregion class BrarezaPage
}
