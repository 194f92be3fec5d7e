/*
 * Abstract base for a cache bound to one session and one page GUID; subclasses supply the token
 * storage through SetToken and GetToken. The constructor reads a timeout and a per-session item
 * limit from Core.Settings. SubCacheKey joins the session ID and GUID into one key.
 * InitialiseCacheToken stores a token whose name comes from the URL-parameter properties.
 * IsCacheTokenValid later looks that token up, using the name found in the request query string
 * when there is one.
 */
using System;
using System.Web;

using Brareza.NS.Configuration;

namespace Brareza.NS.UI.Controls
{
	public abstract class BaseCacheImpWithOutIndexer : ICacheImp
	{	
        #region Constructor 
		protected BaseCacheImpWithOutIndexer(Guid pageGuid, string strSessionID)
		{
			m_pageGuid = pageGuid;
			m_strSessionID = strSessionID;

			// A missing or empty setting leaves the field at its default of 0; a non-numeric value
			// makes Convert.ToInt32 throw, so construction fails.
			string szTimeout = Core.Settings["NSWebServerCacheTimeOut"] as string;
			if( szTimeout != null && szTimeout.Length > 0)
				m_nSessionTimeout = Convert.ToInt32(szTimeout);

			string szLimit= Core.Settings["NSWebServerCacheSessionItemLimit"] as string;
			if( szLimit != null && szLimit.Length > 0)
				m_nSessionItemLimit = Convert.ToInt32(szLimit);
		}
        #endregion Constructor

        #region Abstract Methods and properties

        public abstract void ThrowCacheTimeOutException();
        protected abstract void SetToken(string strKey, object data);
        protected abstract object GetToken(string strKey);
	
        #endregion

        #region Protected members
        protected Guid     m_pageGuid;
		protected string      m_strSessionID;
		protected int		  m_nSessionTimeout;
		protected int		  m_nSessionItemLimit;
        #endregion

        #region ICacheImp Members
        public string SubCacheKey
		{
			// Session "abc" gives "abc:" followed by the GUID in its default hyphenated form, so
			// each session and page pair gets its own key.
			get{ return m_strSessionID + ":" + m_pageGuid.ToString();}
		}
        
        #region ISessionIndex Members

		public Guid CacheGuid
		{
			get{return m_pageGuid;}
		}

		#endregion
        #endregion

        #region Virtual properties
        /// <summary>
        /// A subclass created with this GUID is treated as session-wide, which changes the URL key
        /// suffix to "_Session".
        /// </summary>
        public static readonly Guid SessionGuid = new Guid("{80D68761-C606-4ca9-90AF-96D56277D7D3}");

        #endregion

        #region cache related methods

        /// <summary>
        /// This property returns a string to format the param with the cache token
        /// for directing url. The output string will have a format of 
        /// CacheTokenKey=CacheTokenValue
        /// </summary>
        public string UrlParamFormat
        {
            get
            {
                return string.Format(
                    "{0}={1}", UrlParamCacheTokenKey, UrlParamCacheTokenValue);
            }
        }

        public string UrlParamCacheTokenKey
        {
            get
            {
                // For a subclass named X, the key is "X_Session" when its GUID equals SessionGuid,
                // otherwise "X_Page".
                string strIDParamName = (SessionGuid == CacheGuid)?
                    "_Session" : "_Page";
                return this.GetType().Name + strIDParamName;
            }
        }

        public string UrlParamCacheTokenValue
        {
            get
            {
                return CacheGuid+"_CacheKeyToken";
            }
        }

        /// <summary>
        /// The function to initialize the cache for this guid id
        /// </summary>
        public void InitialiseCacheToken()
        {
            // IsCacheTokenValid only checks for a non-null result, so the stored value true serves
            // as a presence marker.
            SetToken(UrlParamCacheTokenValue, true);
        }

        public bool IsCacheTokenValid(System.Web.UI.Page Page)
        {

            // With no page, the query string is skipped and the instance's own token name is used.
            string strCacheTokenValue = 
                (Page != null)?
                Page.Request.QueryString[UrlParamCacheTokenKey] : null;

            // When the parameter is missing or empty, the check falls back to confirming this
            // instance's own token.
            if (strCacheTokenValue == null || strCacheTokenValue.Length == 0)
                strCacheTokenValue = UrlParamCacheTokenValue;

            return (null != GetToken(strCacheTokenValue));
        }

        #endregion

    }
}
