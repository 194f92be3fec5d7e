using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	public class GlobalCacheImp : BaseCacheImpNormal
	{
		public GlobalCacheImp(string strSessionID) : base(BaseCacheImpWithOutIndexer.SessionGuid, strSessionID)
		{
		}

		public GlobalCacheImp(Guid pageGuid, string strSessionID) : base(pageGuid, strSessionID)
		{
		}

		public class GlobalCacheDataSponsor : ISponsor 
		{
			public GlobalCacheDataSponsor( string SubCacheKey, TimeSpan leaseTimeSpan )
			{
				this.m_SubCacheKey = SubCacheKey;
				this.m_leaseTimeSpan = leaseTimeSpan;
			}
			#region ISponsor implementation

			public TimeSpan Renewal( ILease lease )
			{
				// Sponsor is responsible for renewing time.
				// Lease may be renewed all at once, or can be renewed every time Renewal event is raised.

				if( ServerCache.GetInterface.Contains( this.m_SubCacheKey ) == true )
				{
                    Logging.EventLog.ReportVerbose(
						String.Format( "Sponsorship renewal request for SubCacheKey:[ {0} ] " +
						"(Current number of sponsors : {2}) . It is in GlobalCache, therefore extending renewal time by {1} minutes "+
						"and allowing request", this.m_SubCacheKey, this.m_leaseTimeSpan.TotalMinutes.ToString(), GlobalCacheImp.m_sponsors.Count ) );

					// Each renewal grants the full span again, so the remote object lives as long
					// as its sub-cache does.
					return this.m_leaseTimeSpan;
				}
				else
				{
                    Logging.EventLog.ReportVerbose(
						String.Format( "Sponsorship renewal request for SubCacheKey:[ {0} ] " +
						"(Current number of sponsors : {1}) . It is no longer in the GlobalCache, therefore ending sponsorship "+
						"and denying request", this.m_SubCacheKey, GlobalCacheImp.m_sponsors.Count ) );

					// The sponsor drops itself from the lease and the table once the sub-cache is
					// gone, and the zero renewal lets the lease expire.
					lease.Unregister( this );
					GlobalCacheImp.RemoveSponsor( this.m_SubCacheKey );

					return System.TimeSpan.FromMinutes( 0 );
				}
			}

			#endregion

			// member variables
			private string m_SubCacheKey = string.Empty;
			private System.TimeSpan m_leaseTimeSpan;
		}

		// this table contains Instances of GlobalCacheDataSponsor -- each entry is specific to a particular cachekeys. This will allow one
		// Sponsor to handle a share-ownership on each cachekey
		static Hashtable m_sponsors = Hashtable.Synchronized( new Hashtable() );

		public static void RemoveSponsor( string SubCacheKey )
		{
			lock( typeof( GlobalCacheImp ) )
			{
				GlobalCacheImp.m_sponsors.Remove( SubCacheKey );
			}
		}

		public override void ThrowCacheTimeOutException()
		{
			throw new BrireRenCacheTimeOutException( BrireRenCacheTimeOutException.E_CACHE_TYPE.Global, @"Cache Timed Out");
		}

		public int RefreshData()
		{
			// Touch failures are ignored; the session timeout is returned either way.
			try
			{
				// touch data to refresh session timer
				ServerCache.GetInterface.RetrieveData(SubCacheKey, string.Empty);

				// Make sure that when the session is released, the subCache is as well.
				string refID = m_strSessionID + ":" + SessionGuid.ToString();
				ServerCache.GetInterface.RetrieveData(refID, string.Empty);
			}
			catch 
			{
			}
			
			return m_nSessionTimeout;
		}

		public void Add( string strDataKey, object data )
		{
		    // Goes through the indexer, so existing keys are overwritten and sponsoring applies.
		    this[strDataKey] = data;
		}

		public bool Remove( string strDataKey )
		{
			return ServerCache.GetInterface.Remove( SubCacheKey, strDataKey );
		}
        
		public bool Contains( string strDataKey )
		{
			return ServerCache.GetInterface.Contains( SubCacheKey, strDataKey );
		}

		public override object this[string strDataKey]
		{
			get
			{
				// Any failure reads as null, so a missing key and an unreachable cache look the
				// same.
				try
				{
					return ServerCache.GetInterface.RetrieveData(	SubCacheKey, strDataKey);
				}
				catch 
				{
					// return empty
					return null;
				}
			}
			set
			{
				try
				{
					// check to see if we are using the sesssion cache or the page cache
					System.TimeSpan timeSpan = System.TimeSpan.FromMinutes(m_nSessionTimeout);
					// Session data is capped by the session item limit; page data uses the cache's
					// default limit.
					if (SessionGuid != m_pageGuid)
					{
						// if the cache is being used for storing page data, we use the
						// default item limit for the cache
						ServerCache.GetInterface.Add(SubCacheKey,strDataKey, value, timeSpan);
					}
					else
					{
						// else if we are storing session data, the size of the cache
						// is determined by the cache settings table
						ServerCache.GetInterface.Add(SubCacheKey,strDataKey, value, timeSpan, m_nSessionItemLimit);
					}

					// The lease span is the session timeout plus one minute, so the sponsor
					// outlives the cached entry; a 20-minute timeout gives 21-minute renewals.
					CreateSponsorIfNeeded(value, SubCacheKey,  timeSpan + System.TimeSpan.FromMinutes( 1 ) );
				}
				catch(SocketException)
				{
					EventLog.ReportWarning("GlobalCacheImp unable to contact hosted global cache. Is the service running?");

					throw;
				}
			}
		}

		protected object CreateSponsorIfNeeded( object obj, string SubCacheKey, System.TimeSpan leaseTimeSpan )
		{
			MarshalByRefObject mObj = obj as MarshalByRefObject;

			if( mObj != null )
			{
				ILease lease = null;

				try
				{
					// Returns null when the object asks for an unlimited lifetime; any failure is
					// ignored too, and the value is then cached without a sponsor.
					lease = (ILease)mObj.InitializeLifetimeService();
				}
				catch(Exception)
				{
				}

				if( lease != null )
				{
					// Same lock as RemoveSponsor, making the check, insert and register one step
					// against a concurrent removal.
					lock( typeof( GlobalCacheImp ) )
					{
						// One sponsor per SubCacheKey is shared by every object stored under that
						// key, so the span from the first registration is the one kept.
						if( GlobalCacheImp.m_sponsors.ContainsKey( SubCacheKey ) == false )
						{
							GlobalCacheDataSponsor cds  = new GlobalCacheDataSponsor( SubCacheKey, leaseTimeSpan );

							// SubCacheKey changes, every GlobalCache session gets a new Guid.
							GlobalCacheImp.m_sponsors[ SubCacheKey ] = cds;
						}

						lease.Register( (GlobalCacheDataSponsor)GlobalCacheImp.m_sponsors[ SubCacheKey ] );
					}
				}
			}

			return obj;
		}

		public static byte[] Serialize( object data )
		{
			try
			{
				// Null passes through as null instead of being serialized.
				if( data != null )
				{
					MemoryStream memstream = new MemoryStream();
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize( memstream, data );
					return memstream.ToArray();
				}
				else
				{
					return null;
				}
			}
			catch( Exception e )
			{
				throw new BrireRenException( @"Formatter error", e );
			}
		}

		public static object Deserialize( byte[] buffer )
		{
			try
			{
				if( buffer != null )
				{
					MemoryStream memstream = new MemoryStream( buffer );
					BinaryFormatter formatter = new BinaryFormatter();
					return formatter.Deserialize( memstream );
				}
				else
				{
					return null;
				}
			}
			catch( Exception e )
			{
				throw new BrireRenException( @"Formatter error", e );
			}
		}
	}
}
