using System;

using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Base Class for the implementation of a Browser Session Cache for the UI modules 
	/// in the Brareza system.
	/// 
	/// To create a cache have child class inherit from this class and instantiate an instance of this
	/// in the page OnInit method somewhere.
	/// 
	/// </summary>
	public abstract class BaseCacheImpReports : BaseCacheImpWithOutIndexer
	{
		/// <summary>
		/// Wraps arbitrary token data so it can be stored in the report cache; a size of zero makes
		/// it count as empty for size accounting.
		/// </summary>
		public class DummyReportObject : Brareza.NS.Utilities.ReportCache.IReportObject
		{
			private Brareza.NS.Utilities.ReportCache.ReportObjectData m_reportObjectData = new Brareza.NS.Utilities.ReportCache.ReportObjectData ();
			public object m_data;

			public DummyReportObject ( object data )
			{
				m_data = data;
			}
			
			public Brareza.NS.Utilities.ReportCache.ReportObjectData ReportObjectData
			{
				get { return m_reportObjectData; }
			}

			public long Size
			{
				get { return 0; }
			}
 		}

		public abstract Brareza.NS.Utilities.ReportCache.IReportObject this[ string strDataKey ] 
		{
			get;
			set;
		}

		#region Constructors / Destructors


		/// <summary>
		/// Constructor
		/// 
		/// </summary>
		/// <param name="strSessionID">The Session ID to create the cache with.</param>	
		protected BaseCacheImpReports ( Guid pageGuid , string strSessionID ) : base (pageGuid, strSessionID)
		{
		}
		#endregion		

		#region protected functions for internal use
		/// <summary>
		/// Tokens share the report cache with report objects, so each one is wrapped first.
		/// </summary>
		protected override void SetToken ( string strKey, object data )
		{
			this[strKey] = new DummyReportObject ( data );
		}

		protected override object GetToken ( string strKey )
		{
			// The cast assumes the entry was stored through SetToken; an entry of another report
			// object type makes this throw.
			DummyReportObject obj = (DummyReportObject)this[strKey];
			if ( obj == null )
			{
				return null;
			}
			return obj.m_data;
		}

		#endregion

	}


	/// <summary>
	/// This is the Session cache for the Notification Server UI system.
	/// 
	/// Use this cache to store and retrieve data from the cache for a specific session.
	/// The time outs are defined in My Profile for the current authenticated 
	/// user	/// and how long jobs may stay idle befroe the results are deleted.
	/// 
	/// 
	/// </summary>
	///
	public class ReportCacheImp : BaseCacheImpReports
	{
		#region Constructors / Destructors

		/// <summary>
		/// Constructor
		/// Initializes and object of the UI session cache for storing data questions for a particular session
		/// </summary>
		/// <param name="strSessionID">The Session ID to create the cache with.</param>		
		public ReportCacheImp( string strSessionID ) : base ( SessionGuid, strSessionID )
		{
			//This is created for the current session
		}

		/// <summary>
		/// Forces a specific page to create the cache with the given guid
		/// </summary>
		/// <param name="pageGuid">Page guid to use for the cache</param>
		/// <param name="strSessionID">The Session ID to create the cache with.</param>
		public ReportCacheImp ( Guid pageGuid , string strSessionID ) : base (pageGuid, strSessionID)
		{
		}
		#endregion		


		/// <summary>
		/// Raises the report-specific timeout error so callers can tell a report cache expiry from
		/// other cache expiries.
		/// </summary>
		public override void ThrowCacheTimeOutException ()
		{
			throw new BrireRenCacheTimeOutException ( Exceptions.BrireRenCacheTimeOutException.E_CACHE_TYPE.E_REPORT_CACHE_TIMEOUT, "Cache Timed Out");
		}



		public int RefreshData ()
		{
			try
			{
				// Reading the sub-cache with an empty key renews its expiry without fetching any
				// report.
				Brareza.NS.Utilities.ReportCache.Instance.RetrieveData ( SubCacheKey, string.Empty );
				// need to refresh the sessionid cache, which indicates that the session
				// is still being actively used.
				string strKey = m_strSessionID + ":" + SessionGuid.ToString ();
				Brareza.NS.Utilities.ReportCache.Instance.RetrieveData ( strKey, string.Empty );
			}
			catch (Exception  )
			{
			}
			// Returns the session timeout in minutes so the caller can tell how long the cache now
			// stays alive.
			return m_nSessionTimeout;
		}


		
		#region other for support

		public void Add ( string strDataKey, Brareza.NS.Utilities.ReportCache.IReportObject data )
		{
			this[strDataKey] = data;
		}


		public bool Remove ( string strDataKey )
		{
			return Brareza.NS.Utilities.ReportCache.Instance.Remove ( SubCacheKey, strDataKey ); 
		}


		public bool Contains ( string strDataKey )
		{
			return Brareza.NS.Utilities.ReportCache.Instance.Contains ( SubCacheKey, strDataKey );

		}

		#endregion

		#region Indexer

		/// <summary>
		/// Operator to retrieve and store data into the session cache
		/// </summary>
		public override Brareza.NS.Utilities.ReportCache.IReportObject this[ string strDataKey]
		{
			get
			{
				try
				{
					return (Brareza.NS.Utilities.ReportCache.IReportObject)Brareza.NS.Utilities.ReportCache.Instance.RetrieveData ( SubCacheKey, strDataKey );

				}
				catch (Exception )
				{
					return null;
				}
			}

			set
			{
				// The cache expiry is the session timeout in minutes, so with a 20 minute timeout
				// an item expires 20 minutes after it is stored.
				TimeSpan MaxCacheTimeout = TimeSpan.FromMinutes(m_nSessionTimeout);
				// Only the session-wide cache applies the per-session item limit; a cache created
				// for a specific page guid stores items without a limit.
				if ( m_pageGuid != SessionGuid )
				{
					Brareza.NS.Utilities.ReportCache.Instance.Add ( SubCacheKey , strDataKey, value, MaxCacheTimeout);
				}
				else 
				{
					Brareza.NS.Utilities.ReportCache.Instance.Add ( SubCacheKey , strDataKey, value, MaxCacheTimeout , m_nSessionItemLimit );
				}
			}
		}

		#endregion

		public void AdjustReportObjectCache ()
		{
			( Brareza.NS.Utilities.ReportCache.Instance ).AdjustReportObjectCache ( SubCacheKey );
		}

	}

}
