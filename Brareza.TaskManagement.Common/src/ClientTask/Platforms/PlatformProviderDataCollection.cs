/*
 * Groups provider records by platform type: the dictionary maps each PlatformType to a list of
 * records, each holding a provider Guid, an item Guid and the platform names it supports. The list
 * allows one record per provider Guid, checked on Add, and offers lookup, removal and index search
 * by that Guid, each done by a linear scan. The list also carries its own PlatformType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Brareza.TaskManagement.Common.ClientTask.Platforms
{
	/// <summary>
	/// Summary description for PlatformProviderDataCollection.
	/// </summary>
	//	 Dictionary, with the platform type as key
	//	holding:  ProviderAndSupportedPlatformsCollection, with a collection of providers
	public class PlatformProviderDataCollection : Dictionary< PlatformType, ProviderAndSupportedPlatformsCollection >
	{
		public PlatformProviderDataCollection()
		{
		}
	}
	/// <summary>
	/// A default record has empty provider and item Guids and an empty, non-null name list.
	/// </summary>
	public class ProviderAndSupportedPlatforms
	{
		protected Guid			 m_providerGuid;
        protected Guid           m_itemGuid;
		protected StringCollection m_platformNames;
		
		public Guid ProviderGuid
		{
			get { return m_providerGuid; }
			set { m_providerGuid = value; }
		}

        public Guid ItemGuid
        {
            get { return m_itemGuid; }
            set { m_itemGuid = value; }
        }

		/// <summary>
		/// Set to NULL if the platformNames don't apply
		/// </summary>
		public StringCollection PlatformNames
		{
			get { return m_platformNames; }
			set { m_platformNames = value; }
		}
		
		public ProviderAndSupportedPlatforms()
		{
			m_providerGuid = System.Guid.Empty;
            m_itemGuid = Guid.Empty;
			m_platformNames = new StringCollection();
		}
		
		public ProviderAndSupportedPlatforms( Guid providerGuid, Guid itemGuid, StringCollection platformNames ) 
		{
			m_providerGuid = providerGuid;
			m_platformNames = platformNames;
		    m_itemGuid = itemGuid;
		}
	}
	
	public class ProviderAndSupportedPlatformsCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Defaults to Any and is set apart from the dictionary key the list is stored under.
		/// </summary>
		protected PlatformType m_platformType = PlatformType.Any;

		public PlatformType PlatformType 
		{
			get { return m_platformType; }
			set { m_platformType = value; }
		}

		public ProviderAndSupportedPlatformsCollection()
		{
		}

		public ProviderAndSupportedPlatforms this[ int nIndex ] 
		{
			get 
			{
				// Read-only; an index outside 0..Count-1 throws ArgumentOutOfRangeException from
				// the inner list.
				return (  ProviderAndSupportedPlatforms ) InnerList[nIndex ];
			}
		}

		public void Add( ProviderAndSupportedPlatforms prov )
		{
			// Every entry is scanned first, so a second record with the same provider Guid throws
			// before anything is added; the message shows the Guid in braced form.
			foreach( ProviderAndSupportedPlatforms provInInner in InnerList )
			{
				if ( provInInner.ProviderGuid == prov.ProviderGuid )
				{
					throw new System.Exception( "Cannot add more than one provider with the Guid "
						+ prov.ProviderGuid.ToString( "B" ) );
				}
			}
			InnerList.Add( prov );
		}
		
		public void Remove( Guid providerGuid )
		{
			foreach( ProviderAndSupportedPlatforms prov in InnerList )
			{
				if ( prov.ProviderGuid == providerGuid )
				{
					InnerList.Remove( prov );
					// Leaving at once matters: removing from InnerList inside its own foreach
					// would make the next step throw InvalidOperationException. Only the first
					// match is removed, and an unknown Guid changes nothing.
					break;
				}
			}
		}
		
		public bool Contains( Guid providerGuid )
		{
			foreach( ProviderAndSupportedPlatforms prov in InnerList )
			{
				if ( prov.ProviderGuid == providerGuid )
				{
					return true;
				}
			}
			return false;
		}
		
		public int IndexOf( Guid providerGuid )
		{
			for( int i = 0; i < this.InnerList.Count; i++ )
			{
				if ( ( ( ProviderAndSupportedPlatforms )InnerList[i] ).ProviderGuid == providerGuid )
				{
					return i;
				}
			}
			return -1;
		}
	}
}
