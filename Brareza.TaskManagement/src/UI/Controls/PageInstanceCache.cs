#region Using directives

using System;
using System.Collections.Generic;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;


#endregion

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// PageInstanceCache is control to cache serverside data in the page INSTANCE.  This is useful for information
	/// that needs to be viewstated but also may be too sensitive to be in the clear.  The cached values will
	/// be available on page postbacks, but will not be saved for future pages or user sessions.
	/// </summary>
	public class PageInstanceCache : WebControl
	{
		protected Dictionary<string,object> m_pageInstanceCache = null;

		/// <summary>
		/// Index operator to retrieve a cached value
		/// </summary>
		public object this[string val]
		{
			get
			{
				if( Cache.ContainsKey(val) )
                    return Cache[val];
                else
                    return null;
			}
			set
			{
				Cache[val] = value;
			}
		}

		protected bool IsCallback
		{
			get
			{
				bool isCallback = false;
				// determine if this post back is a callback
				// workaround CA bug where page callback is not set.
				
				if( Context != null && Context.Request != null )
				{
					foreach( string key in Context.Request.Params.AllKeys )
					{
						// A request key starting with "Cart_" and containing "_Callback" after its
						// first character is treated as a callback as well as Page.IsCallback.
						if( key != null && key.StartsWith( "Cart_" ) && key.IndexOf( "_Callback" ) > 0 )
						{
							isCallback = true;
							break;
						}
					}
				
				}

				if( Page.IsCallback )
				{
					isCallback = true;
				}

				return isCallback;
			}
		}

		public Dictionary<string,object> Cache
		{
			get
			{
				// Resolved once per control instance and then reused for the rest of the request.
				if( null == m_pageInstanceCache )
				{
					// Must be added to the control tree before this can be used
					if( null == Page )
					{
						throw new Exception( "Cannot use PageInstanceCache control until it has been added to the control tree" );
					}

					// Pages that implement IPageInstanceCachePage keep the dictionary themselves
					// under this control's ClientID; others fall back to Session under the same
					// key, which is shared by every open page of that session with the same
					// ClientID.
					if( Page is IPageInstanceCachePage )
					{ 
						if( ! ((IPageInstanceCachePage)Page).PageInstanceCache.ContainsKey( ClientID ) )
						{
							((IPageInstanceCachePage)Page).PageInstanceCache[ ClientID ] = new Dictionary<string,object>();
						}

						m_pageInstanceCache = (Dictionary<string,object>)((IPageInstanceCachePage)Page).PageInstanceCache[ ClientID ];
					}
					else
					{
						// We are using session instead of instance
						if( ! Page.IsPostBack && ! IsCallback )
						{
							HttpContext.Current.Session[ ClientID ] = new Dictionary<string,object>();
						}
						else if( null == HttpContext.Current.Session[ ClientID ] )
						{
							// if we somehow are missing what we think should be there
							HttpContext.Current.Session[ ClientID ] = new Dictionary<string,object>();
						}

						m_pageInstanceCache = (Dictionary<string,object>)HttpContext.Current.Session[ ClientID ];
					}
				}

				return m_pageInstanceCache;
			}
		}

		/// <summary>
		/// Renders nothing, so no cached value reaches the markup.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Drops the whole dictionary and resets m_pageInstanceCache, so a later Cache read on this
		/// same instance starts a new dictionary.
		/// </summary>
		public void Clear()
		{
			// Must be added to the control tree before this can be used
			if( null == Page )
			{
				throw new Exception( "Cannot use PageInstanceCache control until it has been added to the control tree" );
			}

			if( Page is IPageInstanceCachePage )
			{
				((IPageInstanceCachePage)Page).PageInstanceCache.Remove( ClientID );
			}
			else
			{
				// We are using session instead of instance so remove the value only from Session
				HttpContext.Current.Session[ ClientID ] = null;
			}

			m_pageInstanceCache = null;
		}
	}
}
