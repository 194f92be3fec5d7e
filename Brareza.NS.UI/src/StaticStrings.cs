/*
 * Fills the public string fields of a derived class with localized text for the current UI
 * culture. The constructor reads name/value rows from spStaticStringGet, keyed by TypeId and
 * culture, into a per-instance StringDictionary. It then copies each value by reflection into the
 * public string field of the same name, and fields without a row record their initial value
 * instead. Cacheable classes also add every row to the shared StaticStringCache.
 */
#pragma warning disable 1591

using System;
using System.Collections.Specialized;
using System.Data;
using System.Reflection;
using System.Threading;

using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Common;

namespace Brareza.NS.UI
{
	[Obsolete]
	[System.Runtime.InteropServices.GuidAttribute("848636C0-B58F-4475-8344-B7D4DC2E5193")]
	internal class StaticStrings
	{
		bool m_cacheAble;
		protected Guid		m_typeGuid	= Guid.Empty;
		StringDictionary	m_stringDict	= new StringDictionary();

		/// <summary>
		/// This runs in the base constructor, after derived field initializers, so the default
		/// strings are already set. Any database or reflection failure is logged and swallowed,
		/// leaving the strings applied so far.
		/// </summary>
		public StaticStrings()
		{
			try
			{
				if ( GetType().IsDefined( typeof( CacheableAttribute ), false ) )
				{
					m_cacheAble = true;
				}
				EventLog.ReportInfo( string.Format( "Loading from database - culture {0}", Thread.CurrentThread.CurrentUICulture.Name ) );
				LoadStringsFromDatabase();
			}
			catch (Exception e)
			{
				EventLog.ReportInfo ( string.Format("Failed to load localized strings for type {0}, reverting to default strings. Error {1}", GetType().FullName, e.Message));
			}
		}
		
		/// <summary>
		/// Returns a copy, so edits to it do not reach this instance; the locale argument is not
		/// consulted.
		/// </summary>
		public virtual StringDictionary GetStringDictionary (System.Globalization.CultureInfo locale)
		{
			StringDictionary sd = new StringDictionary();

			foreach ( System.Collections.DictionaryEntry entry in m_stringDict ) 
			{
				sd.Add( (string)entry.Key, (string)entry.Value ) ;
			}

			return sd;
		}

		private void LoadStringsFromDatabase()
		{
			//
			//  Ok, at this time all "static" members have not been loaded. Do a database lookup
			//
			using ( ContextManagement.DatabaseContext context = ContextManagement.DatabaseContext.GetContext() )
			{
				IDbCommand cmd = context.CreateCommand();
			
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "spStaticStringGet";
				// Reading TypeId here fills m_typeGuid before any row is read, which the cache key
				// built below relies on.
				context.AddParameter( cmd, "@TypeGuid", DbType.Guid ).Value = TypeId;
				context.AddParameter( cmd, "@Culture", DbType.String ).Value = Thread.CurrentThread.CurrentUICulture.Name;
					
				using( IDataReader reader = cmd.ExecuteReader() )
				{
					while ( reader.Read() )
					{
						string strFieldName = reader.GetString( 0 );
						string strFieldValue = reader.GetString( 1 );
						if ( m_cacheAble )
						{
							// The key joins the braced type guid, the culture name and the field
							// name with dots, for example {…}.en-US.Title.
							string cacheString = string.Format( "{0}.{1}.{2}", m_typeGuid.ToString("B"), Thread.CurrentThread.CurrentUICulture.Name, strFieldName );
							lock( StaticStringCache.StringCache.SyncRoot )
							{
								// A key that is already cached keeps its first value.
								if ( StaticStringCache.StringCache[ cacheString ] == null )
								{
									StaticStringCache.StringCache.Add( cacheString,  strFieldValue);
								}
							}
						}
						// We might actually get more than one localized result for the same string, in that case we'll use the first one
						if ( !m_stringDict.ContainsKey( strFieldName ) )
						{
							// StringDictionary compares keys without regard to case, so rows named
							// Title and title also count as duplicates.
							m_stringDict.Add( strFieldName, strFieldValue ) ;
						}
					}
				}
			}

			//
			// Finally, write the result back to the strings
			//
			Type theType = GetType();

			// GetMembers without flags lists only public members, so the private and protected
			// bookkeeping fields are never overwritten.
			foreach (MemberInfo member in theType.GetMembers())
			{
				if (member.MemberType == MemberTypes.Field) 
				{
					string val = m_stringDict[member.Name] ;
					FieldInfo theField = GetType().GetField (member.Name);
					if (theField.FieldType == typeof(string)) 
					{
						if ( val != null ) 
						{
							theField.SetValue (this, val);
						}
						else 
						{
							// A field without a database row puts its default into the dictionary,
							// so the indexer still answers for that field.
							m_stringDict [member.Name] = (string)(theField.GetValue (this));
						}
					}
				}
			}
		}

		public virtual string this[string stringRef]
		{
			get
			{
				// Returns null for an unknown name, and lookups ignore case.
				return m_stringDict[ stringRef ];
			}
		}

		private void LoadFromCache()
		{
			if ( !m_cacheAble )
			{
				return;
			}

			Type theType = GetType();

			foreach (MemberInfo member in theType.GetMembers())
			{
				if (member.MemberType == MemberTypes.Field) 
				{
					string cacheString = string.Format( "{0}.{1}.{2}", m_typeGuid.ToString("B"), Thread.CurrentThread.CurrentUICulture.Name, member.Name );
					string cacheStringValue = string.Empty;
					lock( StaticStringCache.StringCache.SyncRoot )
					{
						cacheStringValue = StaticStringCache.StringCache[ cacheString ];
					}
					if ( cacheStringValue != null )
					{
						FieldInfo theField = GetType().GetField (member.Name);
						theField.SetValue( this, cacheStringValue );
						m_stringDict [member.Name] = cacheStringValue;
					}
				}
			}
		}

		/// <summary>
		/// Computed lazily while m_typeGuid is Empty, so a derived class may assign it first. A
		/// GuidAttribute on the type supplies its GUID; otherwise the guid is parsed from what
		/// GetMd5 returns for the type's full name.
		/// </summary>
		public Guid TypeId
		{
			get
			{
				//
				// We calculate the type guid on the fly, this way
				// it might be set by the derived class before first usage.
				//
				if( Guid.Empty == m_typeGuid )
				{
					Type staticType = GetType();

					if ( true == staticType.IsDefined(typeof(System.Runtime.InteropServices.GuidAttribute), false) ) 
					{
						m_typeGuid = staticType.GUID;
					}
					else 
					{
						string theGuidAttribute = string.Format("The static strings class {0} does not have a Guid attribute. A guid will be derived from the name. ", staticType.FullName);
						EventLog.ReportVerbose( theGuidAttribute, "StaticStrings.GetTypeId" );

						string strFullType = staticType.FullName;
						string strMd5 = Common.Utils.GetMd5( strFullType );

						m_typeGuid = new Guid( strMd5 );
					}
				}

				return m_typeGuid;
			}
		}
	}
}
