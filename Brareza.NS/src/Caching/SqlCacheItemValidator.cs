/*
 * Tracks whether cached objects are still current by storing MD5 hashes of serialized keys and
 * data in SQL Server, with every row scoped by the cache Guid given to Init. Init must be called
 * first; each public operation checks m_initialized and throws if it is unset. Add records a key
 * hash with a data hash, and IsValid rehashes the data and compares it to the stored hash.
 * Invalidate and InvalidateItemsUsingSecondaryKey bulk-load hashes into a temp table on one
 * connection and then run a procedure while that table exists. AddSecondaryKey links a name and a
 * hashed value to an item's key hash, and every failure is logged and rethrown.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Data;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.Caching
{
	/// <summary>
	/// The false argument makes uses of this class produce compiler warnings rather than errors.
	/// </summary>
	[ Obsolete( "This will be removed or made internal to the platform.", false ) ]
	public class SqlCacheItemValidator : ICacheItemValidation
	{
		/// <summary>
		/// Default procedure for Add; the constructor copies it into m_spAddStoredProcName.
		/// </summary>
		private const string constDefaultAddCacheValidationProcName = "spAddObjectCacheItemValidation";

		/// <summary>
		/// Set only by Init and checked at the start of every public operation, so nothing reaches
		/// the database before Init has run.
		/// </summary>
		private bool		m_initialized		= false;
		private Guid		m_cacheGuid			= Guid.Empty;
		private string		m_spAddStoredProcName;
		private string		m_spInvalidateProcName;

		private const string	constDefaultInvalidateCacheProcName	= "spInvalidateObjectCacheItem";
		private const string	constDefaultGetItemValidationProcName			= "spGetObjectCacheItemValidation";
		private const string	constDefaultInvalidateAllProcName		= "spInvalidateAllObjectCacheItems";
		/// <summary>
		/// This name and the secondary-key invalidate name below are used directly by their
		/// methods, while the other four defaults are copied into fields by the constructor.
		/// </summary>
		private const string	constDefaultAddSecondaryKeyProcName		= "spAddObjectCacheItemSecondaryKey";

		private const string	constDefaultInvalidateUsingSecondaryKeyProcName	= "spInvalidateObjectCacheItemUsingSecondaryKey";

		private string		m_spGetProcName;
		private string		m_spInvalidateAllProcName;

		public SqlCacheItemValidator()
		{
			m_spAddStoredProcName		= constDefaultAddCacheValidationProcName;
			m_spInvalidateProcName		= constDefaultInvalidateCacheProcName;
			m_spGetProcName				= constDefaultGetItemValidationProcName;
			m_spInvalidateAllProcName	= constDefaultInvalidateAllProcName;
		}


		//
		// Initializes a cache
		//
		public virtual void Init( Guid cacheGuid )
		{
			// No database call happens here, and calling Init again switches later calls to
			// another cache id.
			m_cacheGuid			= cacheGuid;
			m_initialized		= true;
		}
		

		//
		// Returns true if the item in data is the same as that stored in the
		// cache. Otherwise, result is false
		// 
		public virtual bool IsValid( string key, object data )
		{
			// Stays false when no row comes back, the stored hash is DBNull, or the hashes differ.
			bool retVal = false;
			try
			{
				if(!m_initialized)
				{
					throw new Exception("SqlCacheItemValidator not initialized");
				}

				// Both values go through GetMD5Hash, so the data and the key must be serializable;
				// if they are not, the exception is logged and rethrown below.
				string dataHash = GetMD5Hash(data);
				string keyHash  = GetMD5Hash(key);

                using (DatabaseContext dc = DatabaseContext.GetContext(true))
                {
                    IDbCommand getCommand = dc.CreateCommand();
                    getCommand.CommandType = CommandType.StoredProcedure;
                    getCommand.CommandText = m_spGetProcName;
                    dc.AddParameter(getCommand, "@cacheId", DbType.Guid).Value = m_cacheGuid;
                    dc.AddParameter(getCommand, "@itemKeyHash", DbType.String).Value = keyHash;
                    using (IDataReader reader = getCommand.ExecuteReader())
                    {
                        // Only the first column of the first row is read.
                        if (reader.Read() && reader.IsDBNull(0) == false)
                        {
                            string savedHash = reader.GetString(0);
                            // Ordinal string comparison; it matches because Add stored a hash made
                            // by the same GetMD5Hash, so equal serialized data gives identical
                            // 32-character text.
                            if (savedHash == dataHash)
                                retVal = true;
                        }
                    }
                    // The context is committed even though this call only reads.
                    dc.Commit();
                }
			}
			catch( Exception ex )
			{
				EventLog.ReportException( string.Format("IsValid failed for cache item {0}.",key), ex );
				// The bare throw keeps the original stack trace after logging.
				throw;
			}

			return retVal;
		}

		//
		// Removes the items of all data stored in the cache item
		//
		public virtual void InvalidateAll()
		{
			try
			{
				if(!m_initialized)
				{
					throw new Exception("SqlCacheItemValidator not initialized");
				}
		
                using (DatabaseContext dc = DatabaseContext.GetContext(true))
                {
                    IDbCommand invalidateAllCommand = dc.CreateCommand();
                    invalidateAllCommand.CommandType = CommandType.StoredProcedure;
                    invalidateAllCommand.CommandText = m_spInvalidateAllProcName;
                    dc.AddParameter(invalidateAllCommand, "@cacheId", DbType.Guid).Value = m_cacheGuid;
                    invalidateAllCommand.ExecuteNonQuery();
                    dc.Commit();
                }
			}
			catch( Exception ex )
			{
				EventLog.ReportException( "InvalidateAll failed", ex );
				throw;
			}
		}

		/// <summary>
		/// Removes an item from the cache using its key
		/// </summary>
		/// <param name="key">Unique key of an item in the item cache.</param>
		public virtual void Invalidate( string key )
		{
			try
			{
				if(!m_initialized)
				{
					throw new Exception("SqlCacheItemValidator not initialized");
				}

				// The single key is wrapped so it takes the same bulk path; a failure inside is
				// logged twice, once by the collection overload and once here with the key.
				StringCollection keys = new StringCollection();
				keys.Add(key);
	
				Invalidate(keys);
			}
			catch( Exception ex )
			{
				EventLog.ReportException( string.Format("Invalidate failed for cache item {0}.",key), ex );
				throw;
			}
		}
		
		/// <summary>
		/// Removes items from the cache using its keys.
		/// </summary>
		/// <param name="keys">Unique keys of items in the item cache.</param>
		public virtual void Invalidate( StringCollection keys )
		{
			try
			{
				if(!m_initialized)
				{
					throw new Exception("SqlCacheItemValidator not initialized");
				}

                // The temp table exists only in this connection's session, so the create, the
                // inserts, the EXEC and the drop all go through conn.
                using (ResourceManagement.Database.BatchSqlClientConnection conn = new ResourceManagement.Database.BatchSqlClientConnection())
                {
                    ResourceManagement.IDataLoaderInserter inserter = null;

                    conn.Open();
                    // The char(32) column fits exactly the 32 hex characters that GetMD5Hash
                    // returns.
                    conn.ExecuteSQLNoResults(@"
						CREATE TABLE #ItemsToInvalidate ( ItemKeyHash char(32) )
						CREATE INDEX #idxItemsToInvalidate ON #ItemsToInvalidate(ItemKeyHash) ");

                    conn.OpenInserter("#ItemsToInvalidate", out inserter, false);

                    string keyHash;
                    // An empty collection leaves the table empty, but the procedure still runs.
                    foreach (string key in keys)
                    {
                        keyHash = GetMD5Hash(key);
                        inserter.SetColumn("ItemKeyHash", keyHash);
                        inserter.AddRow();
                    }
                    // The batch is flushed and the inserter closed before the EXEC, so the rows
                    // are already in the table when the procedure runs.
                    inserter.CommitBatch();
                    inserter.Close();
                    inserter = null;

                    // The cache Guid is passed as a quoted string literal, and the procedure name
                    // comes from m_spInvalidateProcName.
                    conn.ExecuteSQLNoResults(string.Format("EXEC {0} '{1}'", m_spInvalidateProcName, m_cacheGuid.ToString()));

                    conn.ExecuteSQLNoResults("DROP TABLE #ItemsToInvalidate ");

                    // Reached only if every step above succeeded; an exception skips the commit
                    // and goes to the handler.
                    conn.CommitTransaction();
                }
			}
			catch( Exception ex )
			{
				EventLog.ReportException( "Invalidate failed.", ex );
				throw;
			}
		}

		/// <summary>
		/// Wraps one name and value pair in a one-element list; the initialization check happens in
		/// the list overload.
		/// </summary>
		public virtual void InvalidateItemsUsingSecondaryKey( string secKeyName, string secKeyValue )
		{
			CacheItemSecondaryKey	secKey = new CacheItemSecondaryKey();
			secKey.KeyName		= secKeyName;
			secKey.KeyValue		= secKeyValue;

			System.Collections.ArrayList secKeys = new System.Collections.ArrayList();
			secKeys.Add( secKey );

			InvalidateItemsUsingSecondaryKey( secKeys );
		}

		/// <summary>
		/// Removes items from the cache using a secondary key value.
		/// </summary>
		/// <param name="secondaryKeys">Secondary key values. Multiple items which were added to the cache with these secondary key values will be invalidated.</param>
		public virtual void InvalidateItemsUsingSecondaryKey( System.Collections.ArrayList secondaryKeys )
		{
			try
			{
				if(!m_initialized)
				{
					throw new Exception("SqlCacheItemValidator not initialized");
				}

                using (ResourceManagement.Database.BatchSqlClientConnection conn = new ResourceManagement.Database.BatchSqlClientConnection())
                {
                    ResourceManagement.IDataLoaderInserter inserter = null;

                    conn.Open();
                    // Names are stored as given in varchar(40) and only the values are hashed,
                    // which matches how AddSecondaryKey stores them.
                    conn.ExecuteSQLNoResults(@"
						CREATE TABLE #SecItemKeysToDelete ( SecKeyName varchar(40), SecKeyValueHash char(32) )
						CREATE INDEX #idxSecItemKeysToDelete ON #SecItemKeysToDelete(SecKeyName,SecKeyValueHash) ");
                    conn.OpenInserter("#SecItemKeysToDelete", out inserter, false);

                    string secKeyValueHash;
                    // Each element is cast to CacheItemSecondaryKey, so an element of any other
                    // type throws and is logged and rethrown.
                    foreach (CacheItemSecondaryKey secKey in secondaryKeys)
                    {
                        secKeyValueHash = GetMD5Hash(secKey.KeyValue);
                        inserter.SetColumn("SecKeyName", secKey.KeyName);
                        inserter.SetColumn("SecKeyValueHash", secKeyValueHash);
                        inserter.AddRow();
                    }
                    inserter.CommitBatch();
                    inserter.Close();
                    inserter = null;

                    conn.ExecuteSQLNoResults(string.Format("EXEC {0} '{1}'", constDefaultInvalidateUsingSecondaryKeyProcName, m_cacheGuid.ToString()));

                    conn.ExecuteSQLNoResults("DROP TABLE #SecItemKeysToDelete ");

                    conn.CommitTransaction();
                }
			}
			catch( Exception ex )
			{
				EventLog.ReportException( "InvalidateItemsUsingSecondaryKey failed.", ex );
				throw;
			}
		}

		public virtual void AddSecondaryKey( string key, string secKeyName, string secKeyValue )
		{
			try
			{
				if(!m_initialized)
				{
					throw new Exception("SqlCacheItemValidator not initialized");
				}
				// The value is hashed and the name is sent unchanged, while the item key is hashed
				// the same way as in Add so both rows share the key hash.
				string secKeyValueHash	= GetMD5Hash(secKeyValue);
				string keyHash	= GetMD5Hash(key);

                using (DatabaseContext dc = DatabaseContext.GetContext(true))
                {
                    IDbCommand insertCommand = dc.CreateCommand();
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.CommandText = constDefaultAddSecondaryKeyProcName;
                    dc.AddParameter(insertCommand, "@cacheId", DbType.Guid).Value = m_cacheGuid;
                    dc.AddParameter(insertCommand, "@secKeyName", DbType.String).Value = secKeyName;
                    dc.AddParameter(insertCommand, "@secKeyValueHash", DbType.String).Value = secKeyValueHash;
                    dc.AddParameter(insertCommand, "@itemKeyHash", DbType.String).Value = keyHash;
                    insertCommand.ExecuteNonQuery();
                    dc.Commit();
                }
			}
			catch( Exception ex )
			{
				EventLog.ReportException( string.Format("Add failed for secondary key for cache item {0}.",key), ex );
				throw;
			}
		}

		public virtual void Add( string key, object data )
		{
			try
			{
				if(!m_initialized)
				{
					throw new Exception("SqlCacheItemValidator not initialized");
				}
				// These are the hashes IsValid later compares against, and calling Add again for a
				// key is left to the procedure to handle.
				string dataHash = GetMD5Hash(data);
				string keyHash	= GetMD5Hash(key);

                using (DatabaseContext dc = DatabaseContext.GetContext(true))
                {
                    IDbCommand insertCommand = dc.CreateCommand();
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.CommandText = m_spAddStoredProcName;
                    dc.AddParameter(insertCommand, "@cacheId", DbType.Guid).Value = m_cacheGuid;
                    dc.AddParameter(insertCommand, "@itemKeyHash", DbType.String).Value = keyHash;
                    dc.AddParameter(insertCommand, "@dataHash", DbType.String).Value = dataHash;
                    insertCommand.ExecuteNonQuery();
                    dc.Commit();
                }
			}
			catch( Exception ex )
			{
				EventLog.ReportException( string.Format("Add failed for cache item {0}.",key), ex );
				throw;
			}
		}

		// using the method described on this msdn site: http://support.microsoft.com/default.aspx?scid=kb;en-us;307020
		protected string GetMD5Hash( object data )
		{
			// A string is hashed through its serialized bytes rather than its raw characters, so
			// these hashes only match other hashes made by this method.
			byte[] bytes;
			using ( MemoryStream ms = new MemoryStream() )
			{
				// serialize the object to get binary data
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize( ms, data );
				bytes = ms.ToArray();
			}
		 
			// create the md5 hash
			using ( System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider() )
			{
				byte[] hashBytes = md5.ComputeHash(bytes);
				System.Text.StringBuilder hash = new System.Text.StringBuilder();
				// Each of the 16 hash bytes becomes two uppercase hex digits, for example 10
				// becomes "0A" and 255 becomes "FF", which gives 32 characters in all.
				for (int i = 0; i < hashBytes.Length; i++)
					hash.Append( hashBytes[i].ToString("X2") ); // "X2" is how md5.exe formats it

				return hash.ToString();
			}
		}
	}
}
