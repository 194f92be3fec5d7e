using System;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems.Query;

using ComponentArt.Web.UI;
using System.Data.SqlClient;


using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web ;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This is an interface for all those who will consume common cache implementation
	/// </summary>
	public interface ICacheImp
	{
		#region Implementation of Cache
        System.Guid CacheGuid {get;}   // need impliment in its subclass...
        /// <summary>
        /// Raised by implementers when the cached data has expired.
        /// </summary>
        void ThrowCacheTimeOutException();

        /// <summary>
        /// These three describe how the cache token is written into URL parameters.
        /// </summary>
        string UrlParamFormat   { get; }
        string UrlParamCacheTokenKey    { get; }
        string UrlParamCacheTokenValue  { get; }
            

        void InitialiseCacheToken () ;
        bool IsCacheTokenValid (System.Web.UI.Page Page) ;
		#endregion
	}
}
