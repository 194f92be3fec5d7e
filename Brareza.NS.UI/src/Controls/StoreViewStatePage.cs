/*
 * Keeps a page's view state in LocalPageCache under one fixed key instead of the default hidden
 * form field. On a postback whose stored state is gone, it raises a cache timeout error.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Schema;
using System.Xml.Serialization;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using System.Runtime.InteropServices;

namespace Brareza.NS.UI.Controls
{
	#region class StoreViewStatePage

	/// <summary>
	/// StoreViewStatePage
	/// </summary>
	[Guid("6ac73693-c10f-420f-bcaf-f18c1ea53479")]
    public class StoreViewStatePage : BrarezaPage
	{
		[ NonSerialized ]
		private BrarezaResourceManager	m_resMgr = null;

		/// <summary>
        /// cacheEntry
        /// </summary>
        protected readonly string cacheEntry = "StoreViewStatePage";

		/// <summary></summary>
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			LocalPageCache[cacheEntry] = viewState;
		}

		/// <summary></summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// A first request has no stored state and gets null back. Only a postback without an
			// entry is treated as expired, with its message read from the resource manager.
			if (IsPostBack == true && LocalPageCache[cacheEntry] == null)
				throw new BrireRenCacheTimeOutException( BrireRenCacheTimeOutException.E_CACHE_TYPE.BRIREREN_CACHE_GENERAL, ResourceMgr.GetString("SessionTimeout") );

			return LocalPageCache[cacheEntry];
		}

		/// <summary></summary>
		private BrarezaResourceManager ResourceMgr
		{
			get
			{
				// The lock makes the lazy creation run once per page instance even when two
				// threads read the property.
				lock( this )
				{
					if (m_resMgr == null)
						m_resMgr = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();
				}

				return m_resMgr;
			}
		}
	}

	#endregion class StoreViewStatePage
}
