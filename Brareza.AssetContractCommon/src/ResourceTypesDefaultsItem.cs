/*
 * Stores two default collections for each resource type guid, one for data class columns and one
 * for association types, and writes them to and reads them from the item's XML. The get and set
 * methods share one Hashtable and create an empty entry for an unknown guid on first use, so even
 * a read adds an entry that OnToXml later writes. GetAllDefaults merges the entries of a type and
 * its base types, as the data layer lists them, into one NameValueCollection. In that merge, a key
 * claimed by an earlier type is never extended by a later one.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Brareza.NS;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Common.UI;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Common;
using Brareza.NS.Security;
using Brareza.NS.Exceptions;
  

namespace Brareza.AssetContractCommon
{
	/// <summary>
	///This item stores indivdiual default values for each applicable column. This allows us to know what default values are stored for each defaultable column.
	/// Summary description for ResourceTypesDefaultsItem.
	/// </summary>
    [Guid("F1AA0384-ADC0-4802-AB9F-264B3A1A1CE1")]
    [Serializable()]
	public class ResourceTypesDefaultsItem : ManagementItem, IItemPresentation, Brareza.Resource.IDefaultValues
	{ 
		/// <summary>
		/// Holds information about defaults for various resource types.
		/// </summary>
		private Hashtable m_ResourceTypeDefaults = new Hashtable();

		/// <summary>
		/// Holder for one resource type's two default collections; both start empty and can be
		/// replaced wholesale by the set methods.
		/// </summary>
		public class ResourceTypeDefaults
		{
			public DataClassDefaultsCollection DataClassDefaultsCollection = new DataClassDefaultsCollection();
			public AssociationTypeDefaultsCollection AssociationTypeDefaultsCollection = new AssociationTypeDefaultsCollection();

		}

		#region IDefaultValues Members

		/// <summary>
		/// Returns the collection held in the table itself, so a caller's changes to it are what
		/// OnToXml later serializes.
		/// </summary>
		public DataClassDefaultsCollection getDataClassDefaults( System.Guid resourceTypeGuid )
		{
			if( !m_ResourceTypeDefaults.Contains( resourceTypeGuid ) )
			{
				ResourceTypeDefaults resourceTypeDefaults = new ResourceTypeDefaults();
				m_ResourceTypeDefaults.Add( resourceTypeGuid, resourceTypeDefaults );
			}
			return ( (ResourceTypeDefaults) m_ResourceTypeDefaults[ resourceTypeGuid ] ).DataClassDefaultsCollection;
		}

		/// <summary>
		/// The entry is created first if absent, so the cast below never meets a missing key; the
		/// whole collection is then replaced.
		/// </summary>
		public void setDataClassDefaults( System.Guid resourceTypeGuid, DataClassDefaultsCollection dataClassDefaultsCollection )
		{
			if( !m_ResourceTypeDefaults.Contains( resourceTypeGuid ) )
			{
				ResourceTypeDefaults resourceTypeDefaults = new ResourceTypeDefaults();
				m_ResourceTypeDefaults.Add( resourceTypeGuid, resourceTypeDefaults );
			}
			( (ResourceTypeDefaults) m_ResourceTypeDefaults[ resourceTypeGuid ] ).DataClassDefaultsCollection = dataClassDefaultsCollection;
		}

		public AssociationTypeDefaultsCollection getAssociationTypeDefaults( System.Guid resourceTypeGuid )
		{
			if( !m_ResourceTypeDefaults.Contains( resourceTypeGuid ) )
			{
				ResourceTypeDefaults resourceTypeDefaults = new ResourceTypeDefaults();
				m_ResourceTypeDefaults.Add( resourceTypeGuid, resourceTypeDefaults );
			}
			return ( (ResourceTypeDefaults) m_ResourceTypeDefaults[ resourceTypeGuid ] ).AssociationTypeDefaultsCollection;
		}
		
		public void setAssociationTypeDefaults( System.Guid resourceTypeGuid, AssociationTypeDefaultsCollection associationTypeDefaultsCollection )
		{
			if( !m_ResourceTypeDefaults.Contains( resourceTypeGuid ) )
			{
				ResourceTypeDefaults resourceTypeDefaults = new ResourceTypeDefaults();
				m_ResourceTypeDefaults.Add( resourceTypeGuid, resourceTypeDefaults );
			}
			( (ResourceTypeDefaults) m_ResourceTypeDefaults[ resourceTypeGuid ] ).AssociationTypeDefaultsCollection = associationTypeDefaultsCollection;
		}

		/// <summary>
		/// Appends the default values to the url needed to use the discover data task.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="resourceTypeGuid"></param>
		/// <returns></returns>
		public string appendDefaultsToDataEntryUrl( string url, Guid resourceTypeGuid )
		{
            // The separator is always '&', so the url passed in must already carry a query string;
            // the appended value is the same constant whatever resourceTypeGuid is.
            url = url + "&defaultsItem="+AssetContractCommonConstants.ResourceTypesDefaultsItemTaskGuid.ToString();
			return url;
		}

		#endregion

		/// <summary>
		/// Gets all defaults for the current resource type (including their parents.)
		/// </summary>
		/// <param name="resourceTypeGuid"></param>
		/// <returns></returns>
		public NameValueCollection GetAllDefaults( Guid resourceTypeGuid )
		{
			NameValueCollection allDefaults = new NameValueCollection();
            // The order of this list decides precedence: the first listed type to supply a key
            // keeps it.
            System.Collections.Generic.List<Guid> resourceTypeGuids = Brareza.NS.DataAccessLayer.DataAccessLayer<AssetContractCommon.DataAccessLayer.CommonDAL>.Instance.spCMDB_GetBaseResourceTypeGuidsForType(resourceTypeGuid); 
            

			//first batch the different types of defaults.
			foreach( Guid currentResourceTypeGuid in resourceTypeGuids )
			{
				// Listed types with no stored entry are skipped, and no entry is created for them
				// here.
				if( m_ResourceTypeDefaults.Contains( currentResourceTypeGuid ) )
				{
					ResourceTypeDefaults resourceTypeDefaults = (ResourceTypeDefaults)m_ResourceTypeDefaults[ currentResourceTypeGuid ];
					//dataclass defaults.
					Guid previousGuid = System.Guid.Empty;
					// Holds the keys this type added first; it is rebuilt for each type, so a
					// later type cannot append to a key an earlier type already owns.
					Hashtable keysAddedForType = new Hashtable();
					foreach( DataClassDefaults dataClassDefaults in resourceTypeDefaults.DataClassDefaultsCollection )
					{
						Guid dataClassGuid = dataClassDefaults.DataClassGuid;
						foreach( string columnName in dataClassDefaults.Defaults.Keys )
						{
							// Null or empty column values are not defaults and never claim a key.
							if( !string.IsNullOrEmpty( dataClassDefaults.Defaults[ columnName ] ) )
							{
								string key = string.Format( "{0}.{1}", dataClassGuid, columnName );
								string val = dataClassDefaults.Defaults[ columnName ];
								// A repeated key is appended, with NameValueCollection joining the
								// values by commas, only if its data class is the one last freshly
								// added and this same type first added the key. Example: type A
								// adds D.Name; type B then adds D.Title, so previousGuid becomes
								// D. B's D.Name matches that guid but is not in keysAddedForType,
								// so it is dropped and A's value stays.
								if( ( allDefaults[ key ] != null ) && ( dataClassGuid == previousGuid ) && keysAddedForType.Contains( key ) )
								{
									allDefaults.Add( key, val );
								}
								else if( allDefaults[ key ] == null )
								{
									// First occurrence of the key claims it for this type and
									// remembers the data class for later repeats.
									allDefaults.Add( key, val );
									keysAddedForType[ key ] = true;
									previousGuid = dataClassGuid;	
								}
							}
						}
					}
					//association type defaults
					Guid previousDefaultGuid = System.Guid.Empty;
					foreach( AssociationTypeDefaults associationTypeDefaults in resourceTypeDefaults.AssociationTypeDefaultsCollection )
					{
						Guid associationTypeGuid = associationTypeDefaults.AssociationTypeGuid;
						foreach( Guid val in associationTypeDefaults.Defaults )
						{
							if( val != System.Guid.Empty )
							{
								// An association key is appended only when its association type is
								// the one this type last added fresh; previousDefaultGuid starts
								// empty for each type, so a key set by an earlier type is never
								// extended.
								if( ( allDefaults[ associationTypeGuid.ToString() ] != null ) && ( associationTypeGuid == previousDefaultGuid ) )
								{
									allDefaults.Add( associationTypeGuid.ToString(), val.ToString() );
								}
								else if( allDefaults[ associationTypeGuid.ToString() ] == null )
								{
									allDefaults.Add( associationTypeGuid.ToString(), val.ToString() );
									previousDefaultGuid = associationTypeGuid;
								}
							}
						}
					}
				}
			}
			// A key holds comma-joined values if several were appended; the collection is empty
			// when no listed type has stored defaults.
			return allDefaults;
		}

		#region overridables
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			// The base item XML is written first. Then comes one resourceTypeDefaults element for
			// each stored type, holding its association defaults before its data class defaults.
			base.OnToXml (xmlBuilder);
			foreach( object key in m_ResourceTypeDefaults.Keys )
			{
				Guid resourceGuid = ( Guid )key;
				xmlBuilder.WriteStartElement( "resourceTypeDefaults" );
				xmlBuilder.WriteAttributeString( "guid", resourceGuid.ToString() );
				ResourceTypeDefaults resourceTypeDefaults = ( ResourceTypeDefaults ) m_ResourceTypeDefaults[ key ];
				resourceTypeDefaults.AssociationTypeDefaultsCollection.ToXml( xmlBuilder );
				resourceTypeDefaults.DataClassDefaultsCollection.ToXml( xmlBuilder );
				xmlBuilder.WriteEndElement();
			}
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml (itemNode);
			// Clearing first makes the XML the only source of the table and drops entries that
			// earlier reads created.
			m_ResourceTypeDefaults.Clear();
			XmlNodeList resourceTypeDefaultsNodes = itemNode.SelectNodes( "resourceTypeDefaults" );
			foreach( XmlNode resourceTypeDefaultsNode in resourceTypeDefaultsNodes )
			{
				// Elements without a guid attribute are ignored; a malformed guid makes the Guid
				// constructor throw a FormatException.
				if( resourceTypeDefaultsNode.Attributes[ "guid" ] != null )
				{
					Guid resourceGuid = new Guid( resourceTypeDefaultsNode.Attributes[ "guid" ].Value );
					// When a guid repeats, only its first element is kept.
					if( !m_ResourceTypeDefaults.Contains( resourceGuid ) )
					{
						ResourceTypeDefaults resourceTypeDefaults = new ResourceTypeDefaults();
						// Both collections are read back from the same element that OnToXml wrote
						// them into.
						resourceTypeDefaults.AssociationTypeDefaultsCollection.FromXml( resourceTypeDefaultsNode );
						resourceTypeDefaults.DataClassDefaultsCollection.FromXml( resourceTypeDefaultsNode );
						m_ResourceTypeDefaults.Add( resourceGuid, resourceTypeDefaults );
					}
				}
			}
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			return "/Brareza/AssetContractCommon/ResourceTypesDefaultsPage.aspx" ;
		}

		#region IItemPresentation Members

		string IItemPresentation.GetTreeNodeImage(TreeNodeImage image)
		{
			// The same image is returned for every TreeNodeImage value.
			return AssetContractCommonConstants.ImageURL + "cmdb_settings16.png" ;
		}

		#endregion
		#endregion

	}
}
