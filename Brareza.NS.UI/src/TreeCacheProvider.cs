/*
 * Caches tree XML per combination of tree, query string, branch mode, group memberships, culture
 * and browser level, keyed by a hash of those values. GetCachedTreeXml builds a TreeCacheDetails,
 * derives its key, and returns stored XML or computes it through BrireRenConsole, storing it when
 * configuration enables tree caching. Entries live in one Hashtable on a lazily created singleton;
 * each entry's start stamp lets only the most recently started calculation write its result,
 * inline or from an asynchronous delegate. StringRefReader separately resolves string references,
 * falling back to the reference itself.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Web;

using Brareza.NS.ContextManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.Presentation;

namespace Brareza.NS.UI
{
	[Obsolete("This class is being made internal to the platform.")]
	public class TreeCacheProvider
	{
		/// <summary>
		/// Holds one tree's XML and two timestamps; every accessor locks the entry so request
		/// threads and asynchronous callbacks read and write whole values. An XML of String.Empty
		/// means not yet calculated.
		/// </summary>
		private class TreeCacheEntry
		{
			private string m_treeXml;
			private DateTime m_treeCachedTime;
			/// <summary>
			/// Start time of the latest calculation claimed for this entry; a finishing calculation
			/// writes only if its own start still equals this value.
			/// </summary>
			private DateTime m_treeCachedStarted;

			public TreeCacheEntry( string treeXml )
			{
				m_treeXml = treeXml;
				// TimeCached is set at construction, so a placeholder ages from creation and
				// HandleExpiry can remove it after KeepTreeCacheMinutes even if it was never
				// filled.
				m_treeCachedTime = DateTime.Now;
				m_treeCachedStarted = DateTime.Now;
			}

			public DateTime TimeStarted
			{
				get
				{
					DateTime datetime;

					lock( this )
					{
						datetime = m_treeCachedStarted;
					}

					return datetime;
				}
				set
				{
					lock( this )
					{
						m_treeCachedStarted = value;
					}
				}
			}

			public DateTime TimeCached
			{
				get
				{
					DateTime datetime;

					lock( this )
					{
						datetime = m_treeCachedTime;
					}

					return datetime;
				}
				set
				{
					lock( this )
					{
						m_treeCachedTime = value;
					}
				}
			}

			public string Xml
			{
				get
				{
					string strXml;

					lock( this )
					{
						strXml = m_treeXml;
					}

					return strXml;
				}
				set
				{
					lock( this )
					{
						m_treeXml = value;
					}
				}
			}
		}

		/// <summary>
		/// Captures every input the tree output depends on; Key reduces them to one hashed string.
		/// </summary>
		private class TreeCacheDetails
		{
			private Guid m_treeGuid;
			private string m_url;
			private NameValueCollection m_queryString;
			private bool m_branchesOnly;
			private System.Globalization.CultureInfo m_culture;
			private string[] m_userMemberships;
			private HttpBrowserCapabilities m_browser;

			public TreeCacheDetails( Guid treeGuid, string url, NameValueCollection queryString, bool branchesOnly, System.Globalization.CultureInfo culture, string[] userMemberships, HttpBrowserCapabilities browser )
			{
				m_treeGuid = treeGuid;
				m_url = url;
				m_branchesOnly = branchesOnly;
				m_culture = culture;
				m_userMemberships = userMemberships;
				m_browser = browser;
				// The query string is copied so the TabGuid setter changes only this object's
				// collection, not the caller's.
				m_queryString = new NameValueCollection( queryString );
			}

			public TreeCacheDetails( TreeCacheDetails details )
			{
				m_treeGuid = details.m_treeGuid;
				m_url = details.m_url;
				m_branchesOnly = details.m_branchesOnly;
				m_culture = details.m_culture;
				m_userMemberships = details.m_userMemberships;
				m_browser = details.m_browser;
				// The copy shares the memberships array and browser object but gets its own query
				// string, so each copy can carry a different TabGuid.
				m_queryString = new NameValueCollection( details.m_queryString );
			}

			/// <summary>
			/// Example: query {b=2, A=1}, branchesOnly false, groups {Y, x}, culture en-US builds
			/// "[guid][a:1][b:2][false][x,y,][en-us][level]" before hashing. Sorting and
			/// lowercasing make differently ordered or cased inputs share one entry.
			/// </summary>
			public string Key
			{
				get
				{
					StringBuilder str = new StringBuilder( "" );
					str.Append( "[" );
					str.Append( m_treeGuid.ToString().ToLower() );
					str.Append( "][" );

					//keys must be sorted so we don't store the same tree
					//multiple times if the user changes their query string
					ArrayList queryKeys = new ArrayList( m_queryString.Keys );
					queryKeys.Sort();

					foreach ( string key in queryKeys )
					{
						//ignore the content frame as it has no impact on the tree
						if ( key.ToLower() != "contentframe" )
						{
							// The contentframe check above is case-insensitive; for a repeated
							// query key the indexer yields its values joined by commas.
							str.AppendFormat( "{0}:{1}][", key.ToLower(), m_queryString[key].ToString().ToLower() );
						}
					}

					str.Append( m_branchesOnly.ToString().ToLower() );
					str.Append( "][" );

					//handle user memberships
					ArrayList groups = new ArrayList( m_userMemberships );
					groups.Sort();

					foreach ( string trustee in groups )
					{
						str.Append( trustee.ToLower() );
						str.Append( "," );
					}

					str.Append( "][" );
					str.Append( m_culture.ToString().ToLower() );
					str.Append( "][" );
					// Only the browser's support level enters the key, so browsers at the same
					// level share cached trees.
					str.Append( BrowserSupport.GetLevel( m_browser ).ToString().ToLower() );
					str.Append( "]" );

					return Brareza.NS.Utilities.BasicCrypto.HashToBase64String( str.ToString() );
				}
			}

			public Guid Guid
			{
				get
				{
					return m_treeGuid;
				}
				set
				{
					m_treeGuid = value;
				}
			}

			public string Url
			{
				get
				{
					return m_url;
				}
			}

			public NameValueCollection Arguments
			{
				get
				{
					return m_queryString;
				}
			}

			public bool BranchesOnly
			{
				get
				{
					return m_branchesOnly;
				}
			}

			public HttpBrowserCapabilities Browser
			{
				get
				{
					return m_browser;
				}
			}

			/// <summary>
			/// Stores the value in braced "B" form, replacing an existing TabGuid entry or adding
			/// one.
			/// </summary>
			public Guid TabGuid
			{
				set
				{
					string tabGuid = value.ToString( "B" );
					if ( m_queryString[ "TabGuid" ] != null )
					{
						m_queryString[ "TabGuid" ] = tabGuid;
					}
					else
					{
						m_queryString.Add( "TabGuid", tabGuid );
					}
				}
			}
		}

		/// <summary>
		/// The single instance returned by CachedTree; all cache state is read through it.
		/// </summary>
		private static TreeCacheProvider m_cacheProvider;

		/// <summary>
		/// Maps hashed keys to TreeCacheEntry objects; GetTreeCacheEntry and ExpireTreeCacheEntry
		/// lock its SyncRoot.
		/// </summary>
		protected Hashtable m_cachedTreeData;
		/// <summary>
		/// Maps a tree Guid to the tab Guid that PreCacheKnownTrees places in the query string when
		/// precalculating that tree.
		/// </summary>
		protected Hashtable m_knownTrees;
		/// <summary>
		/// Starts at MinValue so the first HandleExpiry call always sweeps.
		/// </summary>
		protected System.DateTime m_expiryLastRun = System.DateTime.MinValue;

		/// <summary>
		/// Checks for null, then locks the type and checks again, so threads arriving together
		/// create only one instance.
		/// </summary>
		public static TreeCacheProvider CachedTree
		{
			get
			{
				if( TreeCacheProvider.m_cacheProvider == null )
				{
					lock( typeof( TreeCacheProvider ) )
					{
						if( TreeCacheProvider.m_cacheProvider == null )
						{
							TreeCacheProvider.m_cacheProvider = new TreeCacheProvider();
						}
					}
				}

				return m_cacheProvider;
			}
		}

		private TreeCacheProvider()
		{
			m_cachedTreeData = new Hashtable();

			m_knownTrees = new Hashtable();
			m_knownTrees.Add( new Guid( "8913a0c3-6408-41fd-9367-e179b8eaf8e3" ), new Guid( "f2f5cd2c-deae-43e3-8a34-6e0b86ad9a9a" ) );
			m_knownTrees.Add( new Guid( "a57fb0e9-0676-4e00-929a-6bb37dc1f888" ), new Guid( "98d86867-c1a3-4874-8b06-14314b611636" ) );
			m_knownTrees.Add( new Guid( "0136c3e7-1502-4c08-8d80-3f5c1787eb75" ), new Guid( "a715d055-53f8-4481-8af8-e8505dd64b5e" ) );
			m_knownTrees.Add( new Guid( "e7d59624-359c-44c5-be2a-995ee4903800" ), new Guid( "95fb00ce-06d1-4830-9bed-98458cfcdf77" ) );
		}

		/// <summary>
		/// Fills culture from CurrentUICulture and memberships from SecurityTrusteeManager, then
		/// forwards to the full overload on the singleton.
		/// </summary>
		public void GetCachedTreeXml( Guid treeGuid, string url, NameValueCollection queryString, HttpBrowserCapabilities browser, ref TreeViewCtrlProxy treeViewCtrl, bool branchesOnly )
		{
			CachedTree.GetCachedTreeXml( treeGuid, url, queryString, browser, ref treeViewCtrl, branchesOnly, System.Globalization.CultureInfo.CurrentUICulture, Brareza.NS.Security.SecurityTrusteeManager.GetCurrentUserMemberships() );
		}

		public void ExpireCachedTreeXml( Guid treeGuid, string url, NameValueCollection queryString, HttpBrowserCapabilities browser, bool branchesOnly )
		{
			CachedTree.ExpireCachedTreeXml( treeGuid, url, queryString, browser, branchesOnly, System.Globalization.CultureInfo.CurrentUICulture, Brareza.NS.Security.SecurityTrusteeManager.GetCurrentUserMemberships() );
		}

		/// <summary>
		/// The key's culture comes from CultureContext.GetEffectiveCulture. The result reaches the
		/// caller only through treeViewCtrl.Xml.
		/// </summary>
		public void GetCachedTreeXml( Guid treeGuid, string url, NameValueCollection queryString, HttpBrowserCapabilities browser, ref TreeViewCtrlProxy treeViewCtrl, bool branchesOnly, System.Globalization.CultureInfo culture, string[] userMemberships )
		{
			string key = String.Empty;
			string xml = String.Empty;

			HandleExpiry();

		    System.Globalization.CultureInfo resolvedCulture = new System.Globalization.CultureInfo( Brareza.NS.ContextManagement.CultureContext.GetEffectiveCulture() );
			TreeCacheDetails details = new TreeCacheDetails( treeGuid, url, queryString, branchesOnly, resolvedCulture, userMemberships, browser );
			key = details.Key;

			TreeCacheEntry entry = null;

			DateTime started = DateTime.Now;

			if( Brareza.NS.Configuration.Core.KeepTreeCache  )
			{
				entry = CachedTree.GetTreeCacheEntry( key );
				// Only an empty entry is stamped, claiming the calculation for this request; a
				// later request on the still-empty entry restamps it, so the earlier request's
				// result is not stored.
				if(entry.Xml == string.Empty)
				{
					entry.TimeStarted = started;
				}
			}

			if ( ( entry == null ) || ( entry.Xml == string.Empty ) )
			{
				// Runs synchronously; results[1] is String.Empty if calculation failed, and
				// storing that leaves the entry looking uncalculated for the next request.
				object[] results = CalculateTreeXml( details, started );
				xml = results[1].ToString();

				//to save future calculatons
				if ( Brareza.NS.Configuration.Core.KeepTreeCache && entry.TimeStarted == started )
				{
					entry.Xml = xml;
					entry.TimeCached = DateTime.Now;
				}
			}
			else
			{
				xml = entry.Xml;
			}

			treeViewCtrl.Xml = xml;
		}

		/// <summary>
		/// Rebuilds the same key that GetCachedTreeXml would for these arguments; an absent key is
		/// ignored.
		/// </summary>
		public void ExpireCachedTreeXml( Guid treeGuid, string url, NameValueCollection queryString, HttpBrowserCapabilities browser, bool branchesOnly, System.Globalization.CultureInfo culture, string[] userMemberships )
		{
			string key = String.Empty;

			System.Globalization.CultureInfo resolvedCulture = new System.Globalization.CultureInfo( Brareza.NS.ContextManagement.CultureContext.GetEffectiveCulture() );
			TreeCacheDetails details = new TreeCacheDetails( treeGuid, url, queryString, branchesOnly, resolvedCulture, userMemberships, browser );
			key = details.Key;

			ExpireTreeCacheEntry( key );
		}

		public void ExpireAllCachedTreeXml()
		{
			EventLog.ReportVerbose( "Attempting to expire entire tree cache.");

			// Keys are copied first because expiring removes from the table being enumerated,
			// which would otherwise throw.
			ArrayList keys = new ArrayList( CachedTree.m_cachedTreeData.Keys );
			foreach ( string key in keys )
			{
				ExpireTreeCacheEntry( key );
			}
		}

		/// <summary>
		/// Result layout: [0] key, [1] XML, [2] the start stamp passed in.
		/// </summary>
		private delegate object[] CalculateTreeXmlDelegate( TreeCacheDetails treeDetails, DateTime started );

		/// <summary>
		/// Stamps the entry and starts the calculation asynchronously, returning at once;
		/// CalculateTreeXmlDone stores the result. Does nothing when tree caching is off.
		/// </summary>
		private void CacheTree( TreeCacheDetails treeDetails )
		{
			DateTime started = DateTime.Now;
			string key = treeDetails.Key;
			TreeCacheEntry entry = null;
			
			if( Brareza.NS.Configuration.Core.KeepTreeCache  )
			{
				entry = CachedTree.GetTreeCacheEntry( key );
				entry.TimeStarted = started;

				//calculate the tree on a seperate thread
				CalculateTreeXmlDelegate function = new CalculateTreeXmlDelegate( CalculateTreeXml );
				System.AsyncCallback callback = new AsyncCallback( CalculateTreeXmlDone );
				function.BeginInvoke( treeDetails, started, callback, null );
			}
		}

		/// <summary>
		/// Static so it can run on a worker thread; any exception is logged and the XML slot keeps
		/// String.Empty.
		/// </summary>
		private static object[] CalculateTreeXml( TreeCacheDetails treeDetails, DateTime started )
		{
			string key = treeDetails.Key;

			BrireRenConsole console = new BrireRenConsole();
			TreeViewCtrlProxy treeViewCtrl = new TreeViewCtrlProxy();

			object[] results = new object[]{ key, String.Empty, started };

			try
			{
				console.GetTreeXml( treeDetails.Guid, treeDetails.Url, treeDetails.Arguments, treeDetails.Browser, ref treeViewCtrl, treeDetails.BranchesOnly, null );
				results[1] = treeViewCtrl.Xml;
			}
			catch( Exception ex )
			{
				EventLog.ReportException( String.Format( "Failed to retrieve the tree XML. Tree: {0}", treeDetails.Guid), ex );
			}

			return results;
		}

		/// <summary>
		/// EndInvoke needs the delegate that started the call, recovered from the AsyncResult.
		/// Example: calculation A started at 10:00, B restamped at 10:01; A finishes, sees 10:01
		/// not 10:00, and discards its XML.
		/// </summary>
		private static void CalculateTreeXmlDone( IAsyncResult result )
		{
			System.Runtime.Remoting.Messaging.AsyncResult asyncResult = (System.Runtime.Remoting.Messaging.AsyncResult)result;
			CalculateTreeXmlDelegate function = (CalculateTreeXmlDelegate)asyncResult.AsyncDelegate;

			object[] results = function.EndInvoke( result );
			string key = results[ 0 ].ToString();
			string xml = results[ 1 ].ToString();
			DateTime started = (DateTime)results[ 2 ];

			if( Brareza.NS.Configuration.Core.KeepTreeCache )
			{
				TreeCacheEntry entry = CachedTree.GetTreeCacheEntry( key );

				//only cache the XML if the calculation in response is from the most recent start date
				if( entry.TimeStarted == started ){
					entry.Xml = xml;
					entry.TimeCached = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// For each known tree other than the current one, copies the details, swaps in that tree's
		/// Guid and its mapped tab Guid, and queues an asynchronous calculation.
		/// </summary>
		private void PreCacheKnownTrees( TreeCacheDetails treeDetails )
		{
			foreach ( DictionaryEntry entry in CachedTree.m_knownTrees )
			{
				if ( (Guid)entry.Key != treeDetails.Guid )
				{
					TreeCacheDetails newDetails = new TreeCacheDetails( treeDetails );
					newDetails.Guid = (Guid)entry.Key;
					newDetails.TabGuid = (Guid)entry.Value;
					CacheTree( newDetails );
				}
			}
		}

		/// <summary>
		/// Get-or-create under the table lock, so it never returns null; a new placeholder holds
		/// String.Empty and counts as uncalculated.
		/// </summary>
		private TreeCacheEntry GetTreeCacheEntry( string key )
		{
			TreeCacheEntry entry = null;

			lock ( CachedTree.m_cachedTreeData.SyncRoot  )
			{
				if ( CachedTree.m_cachedTreeData.ContainsKey( key ) )
				{
					entry = (TreeCacheEntry)m_cachedTreeData[key];
				}
				else
				{
					entry = new TreeCacheEntry( String.Empty );
					m_cachedTreeData.Add( key, entry );
				}
			}

			return entry;
		}

		private void ExpireTreeCacheEntry( string key )
		{
			lock ( CachedTree.m_cachedTreeData.SyncRoot  )
			{
				if ( CachedTree.m_cachedTreeData.ContainsKey( key ) )
				{
					CachedTree.m_cachedTreeData.Remove( key );
				}
			}
		}

		/// <summary>
		/// Sweeps at most once per ten minutes; entries whose TimeCached is older than
		/// KeepTreeCacheMinutes are removed. With 30 minutes configured, an entry cached 45 minutes
		/// ago goes and one cached 20 minutes ago stays.
		/// </summary>
		private void HandleExpiry()
		{
			if ( ( DateTime.Now - CachedTree.m_expiryLastRun ).TotalMinutes > 10 )
			{
				//expire cached trees that have lived too long
				ArrayList keys = new ArrayList( CachedTree.m_cachedTreeData.Keys );
				foreach ( string key in keys )
				{
					// The Hashtable indexer returns null for a key removed since the snapshot,
					// which the check skips.
					TreeCacheEntry entry = (TreeCacheEntry)CachedTree.m_cachedTreeData[key];
					if ( entry == null )
					{
						continue;
					}

					TimeSpan cacheLength = DateTime.Now - entry.TimeCached;
					if ( cacheLength > TimeSpan.FromMinutes( Brareza.NS.Configuration.Core.KeepTreeCacheMinutes ) )
					{
						ExpireTreeCacheEntry( key );
					}
				}

				// Stamped after the sweep, so the ten-minute interval counts from its end.
				m_expiryLastRun = DateTime.Now;
			}
		}
	}

	[Obsolete("This class is being made internal to the platform.")]
	public class StringRefReader
	{
		/// <summary>
		/// Guid passed with every StringManager lookup.
		/// </summary>
		private Guid bGuid;

		public StringRefReader( Guid baseGuid )
		{
			bGuid = baseGuid;
		}

		/// <summary>
		/// Returns the looked-up string, or StringRef itself when the lookup yields null or throws
		/// BrireRenResourceNotFoundException; other exceptions propagate.
		/// </summary>
		public string GetStringFromStringRef( string StringRef )
		{
			string sFetchedString = String.Empty;
			try
			{
				sFetchedString =  Brareza.NS.Utilities.StringManager.GetString( bGuid, StringRef);
				if( sFetchedString == null )
					return StringRef;
				else
					return sFetchedString;
			}
			catch( BrireRenResourceNotFoundException )
			{
				// If StringRef was not found we want to behave 
				// the same way as if StringRef is null or empty
				return StringRef;
			}
		}
	}
}
