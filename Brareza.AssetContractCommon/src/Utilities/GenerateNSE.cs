using System;
using System.Xml;
using System.Data;


using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.Resource;

using Brareza.AssetContractCommon.ResourceTypeDefinition;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Logging;
using System.Collections;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// Builds NSE XML messages for resources, their data classes and resource associations.
	/// </summary>
	public class GenerateNSE
	{
		#region member variables
		/// <summary>
		/// The following hashtable keeps track of resource GUIDs and their corresponding "references".
		/// The key value pairs are: <resourceItemGuid, ref>
		/// </summary>
		private Hashtable m_resourceGuidToRef = new Hashtable();

		/// <summary>
		/// The following hashtable keeps track of "references" and their corresponding resource guids.
		/// The key value pairs are: <ref, resourceItemGuid>
		/// </summary>
		private Hashtable m_refToResourceGuid = new Hashtable();

		/// <summary>
		/// The m_DataClassesData property holds the tables to be included in NSE XML.
		/// </summary>
		private Hashtable m_dataClassesData = new Hashtable();

		/// <summary>
		/// The m_dataClassesUpdateMode hashtable will hold the information telling if the resource
		/// update mode should be set to partial instead of replace.
		/// <dataclassGuid, partialMode (true|false)>
		/// </summary>
		private Hashtable m_dataClassesUpdateMode = new Hashtable();

		/// <summary>
		/// The m_resourceDisplayNames hashtable will hold the information telling the resource display
		/// name for each resource Guid.
		/// Key Value = (Resource GUID, Diaplay Name)
		/// </summary>
		private Hashtable m_resourceDisplayNames = new Hashtable();

		/// <summary>
		/// The m_forwardAssociationSets property holds all of the sepearte set of Guids which are going to be associated in Forward direction
		/// </summary>
		private System.Collections.ArrayList m_forwardAssociationSets = new System.Collections.ArrayList();
		
		/// <summary>
		/// The m_reverseAssociationSets property holds all of the sepearte set of Guids which are going to be associated in Reverse direction
		/// </summary>
		private System.Collections.ArrayList m_reverseAssociationSets = new System.Collections.ArrayList();
		
		//for refercing different elements - currently starting from 1 (this variable is increased in AddResource function)
		private int refCount;

		/// <summary>
		/// These two lists are never read or written in this class.
		/// </summary>
		private ArrayList m_NewResourceIds = new ArrayList();
	
		private ArrayList m_ExistingResourceIds = new ArrayList();
	
		private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

		private Hashtable  m_ColumnNameToShorNameMap;
		#endregion

		#region constructor
		public GenerateNSE()
		{
		}
		#endregion

		#region public properties
		public Hashtable  RefToResourceGuid
		{
			get { return m_refToResourceGuid; }
		}
		#endregion

		#region public methods
		/// <summary>
		/// This function sets a backwards reference to a resource. A reference is simply an int on which we refer to.
		/// This is used in the GeneratenSEXML function
		/// </summary>
		/// <param name="resourceGuid"></param>
		public void AddNewResource(Guid resourceGuid)
		{
			if(m_resourceGuidToRef.Contains(resourceGuid))
			{
				throw new ArgumentException("Specified resourceId has already been added.");
			}

			refCount++;

			m_resourceGuidToRef.Add(resourceGuid, refCount);
			m_refToResourceGuid.Add(refCount, (Guid)resourceGuid );
		}

		/// <summary>
		/// This function adds a DataClass Data Set. All the data in the data set are going to be sent to NSE via XML
		/// </summary>
		/// <param name="dataClassGuid"></param>
		/// <param name="dataTable"></param>
		public void AddDataClass(Guid dataClassGuid, DataTable dataTable)
		{
			// Hashtable.Add throws if the same data class is added twice. The table is expected to
			// be a ResourceDataTable, because any other type is skipped silently when the XML is
			// written.
			m_dataClassesData.Add(dataClassGuid, dataTable);
		}

		public void AddForwardResourceAssociation(Guid associationTypeGuid, GuidCollection childResourceGuidCollection, Guid resourceGuid)
		{
			ForwardResourceAssociationHolder resourceAssociationHolderObject = new ForwardResourceAssociationHolder();

			resourceAssociationHolderObject.ChildResourceAssociationGuids = childResourceGuidCollection;
			resourceAssociationHolderObject.ResourceAssociationTypeGuid = associationTypeGuid;
			resourceAssociationHolderObject.ParentAssociationGuid = resourceGuid;
			m_forwardAssociationSets.Add(resourceAssociationHolderObject);
		}

		public void AddReverseResourceAssociation(Guid associationTypeGuid, GuidCollection  parentResourceGuidCollection, Guid resourceGuid)
		{
			ReverseResourceAssociationHolder resourceAssociationHolderObject = new ReverseResourceAssociationHolder();

			resourceAssociationHolderObject.ParentResourceAssociationGuids = parentResourceGuidCollection;
			resourceAssociationHolderObject.ResourceAssociationTypeGuid = associationTypeGuid;
			resourceAssociationHolderObject.ChildResourceAssociationGuid = resourceGuid;
			m_reverseAssociationSets.Add(resourceAssociationHolderObject);
		}

		/// <summary>
		/// This method does all the work of creating the NSE XML. It will create a full interpretable XML so that we simply send it to our DataLoader queue.
		/// </summary>
		public void GenerateNSEXML(XmlTextWriter xmlBuilder, Guid ResourceGuid)
		{
			// The column map is rebuilt on every call, and it throws if any added data class GUID
			// is not a ResourceDataClass.
			CreateColumnMapping( m_dataClassesData.Keys );

			xmlBuilder.WriteStartElement("message");
			//destination GUID
			xmlBuilder.WriteStartElement("to");
			xmlBuilder.WriteString(GeneralConstants.constDataLoaderDestinationItemGuid.ToString());
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("body");

			xmlBuilder.WriteStartElement("inventory");

			GenerateResourceSection(xmlBuilder, ResourceGuid);
			GenerateDataClassSection(xmlBuilder, ResourceGuid);

			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteEndElement();	// end message

			xmlBuilder.Flush();
		}

		/// <summary>
		/// Writes every resource and every data class except the audit class. Associations are not
		/// written here; GenerateResourceAssociations has to be called on its own.
		/// </summary>
		public void GenerateNSEXML(XmlTextWriter xmlBuilder)
		{
			CreateColumnMapping( m_dataClassesData.Keys );

			xmlBuilder.WriteStartElement("message");
			//destination GUID
			xmlBuilder.WriteStartElement("to");
			xmlBuilder.WriteString(GeneralConstants.constDataLoaderDestinationItemGuid.ToString());
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("body");

			xmlBuilder.WriteStartElement("inventory");

			GenerateResourceSection(xmlBuilder);
			GenerateDataClassSection(xmlBuilder);

			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteEndElement();	// end message

			xmlBuilder.Flush();
		}

		public void GenerateResourceSection(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("resources");
			// The order comes from the Hashtable, not the order in which resources were added.
			foreach(Guid resourceItemGuid in m_resourceGuidToRef.Keys)
			{
				xmlBuilder.WriteStartElement("resource");

				xmlBuilder.WriteAttributeString("ref", m_resourceGuidToRef[resourceItemGuid].ToString() );
				xmlBuilder.WriteAttributeString("guid", resourceItemGuid.ToString());
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
		}

		public void GenerateResourceSection(XmlTextWriter xmlBuilder, Guid ResourceItemGuid)
		{
			if(m_resourceGuidToRef[ResourceItemGuid] != null)
			{
				xmlBuilder.WriteStartElement("resources");
				xmlBuilder.WriteStartElement("resource");

				xmlBuilder.WriteAttributeString("ref", m_resourceGuidToRef[ResourceItemGuid].ToString() );
				xmlBuilder.WriteAttributeString("guid", ResourceItemGuid.ToString());
				xmlBuilder.WriteEndElement();
				xmlBuilder.WriteEndElement();
			}
		}

		/// <summary>
		/// This method generates the XML for the section handling the resource associations.
		/// </summary>
		/// <param name="xmlBuilder"></param>
		public void GenerateResourceAssociations(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("resourceAssociations");
			foreach(ForwardResourceAssociationHolder fwdAssociationObject in m_forwardAssociationSets)
			{
				if(fwdAssociationObject.ChildResourceAssociationGuids.Count == 0)
				{
					xmlBuilder.WriteStartElement("resourceAssociation");
					xmlBuilder.WriteAttributeString("typeGuid", fwdAssociationObject.ResourceAssociationTypeGuid.ToString() );
					xmlBuilder.WriteAttributeString("parentResourceGuid", fwdAssociationObject.ParentAssociationGuid.ToString());
					xmlBuilder.WriteAttributeString("operationType", "Delete");
					xmlBuilder.WriteEndElement();
				}
				else
				{
					xmlBuilder.WriteStartElement("resourceAssociation");
					xmlBuilder.WriteAttributeString("typeGuid", fwdAssociationObject.ResourceAssociationTypeGuid.ToString() );
					xmlBuilder.WriteAttributeString("parentResourceGuid", fwdAssociationObject.ParentAssociationGuid.ToString());
					xmlBuilder.WriteAttributeString("operationType", "Replace");
					foreach(Guid childGuid in fwdAssociationObject.ChildResourceAssociationGuids)
					{
						xmlBuilder.WriteStartElement("childResource");
						xmlBuilder.WriteAttributeString("guid", childGuid.ToString());
						xmlBuilder.WriteEndElement();
					}
					xmlBuilder.WriteEndElement();
				}
			}

			foreach(ReverseResourceAssociationHolder rvsAssociationObject in m_reverseAssociationSets)
			{
				if(rvsAssociationObject.ParentResourceAssociationGuids.Count == 0)
				{
					//This scenario is not being used for the scope of this project right now, however this funtionality can
					//aid us in removing children if there are no more parents left
					ResourceItem ritem = (Item.GetItem(rvsAssociationObject.ChildResourceAssociationGuid)) as ResourceItem;
					// This path loads the child item. It throws if the child is not a ResourceItem
					// or has no associations of this type.
					IResourceAssociations resourceAssociationReference = ritem.Data.ChildResourceAssociations[rvsAssociationObject.ResourceAssociationTypeGuid] as IResourceAssociations;
					foreach(Guid parentGuid in resourceAssociationReference.Resources)
					{
						xmlBuilder.WriteStartElement("resourceAssociation");
						xmlBuilder.WriteAttributeString("typeGuid", rvsAssociationObject.ResourceAssociationTypeGuid.ToString() );
						xmlBuilder.WriteAttributeString("parentResourceGuid", parentGuid.ToString());
						xmlBuilder.WriteAttributeString("operationType", "Delete");
						xmlBuilder.WriteStartElement("childResource");
						xmlBuilder.WriteAttributeString("guid", rvsAssociationObject.ChildResourceAssociationGuid.ToString());
						xmlBuilder.WriteEndElement();
						xmlBuilder.WriteEndElement();
					}
				}
				else
				{
					foreach(Guid  parentGuid	in rvsAssociationObject.ParentResourceAssociationGuids)
					{
						xmlBuilder.WriteStartElement("resourceAssociation");
						xmlBuilder.WriteAttributeString("typeGuid", rvsAssociationObject.ResourceAssociationTypeGuid.ToString() );
						xmlBuilder.WriteAttributeString("parentResourceGuid", parentGuid.ToString());
						xmlBuilder.WriteAttributeString("operationType", "Replace");
						xmlBuilder.WriteStartElement("childResource");
						xmlBuilder.WriteAttributeString("guid", rvsAssociationObject.ChildResourceAssociationGuid.ToString());
						xmlBuilder.WriteEndElement();
						xmlBuilder.WriteEndElement();
					}
				}
			}
			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// This method takes care of doing the actual work for the Dataclas stuff
		/// </summary>
		/// <param name="xmlBuilder"></param>
		public void GenerateDataClassSection(XmlTextWriter xmlBuilder)
		{
			//dataclass data
			foreach(object classGuid in m_dataClassesData.Keys)
			{
				// The audit inventory class is skipped here, although the single-resource overload
				// does write it.
				if((Guid) classGuid != GeneralConstants.constIDAuditInvClassGuid)
				{
					foreach(object newResourceId in m_resourceGuidToRef.Keys)
					{
						xmlBuilder.WriteStartElement("dataClass");
						xmlBuilder.WriteAttributeString("guid", classGuid.ToString());
						//data
						xmlBuilder.WriteStartElement("data");
						GenerateDataClassSectionHelper(xmlBuilder, classGuid, m_resourceGuidToRef[newResourceId].ToString());

						xmlBuilder.WriteEndElement();
						xmlBuilder.WriteEndElement();
					}
				}
			}
		}

		public void GenerateDataClassSection(XmlTextWriter xmlBuilder, Guid ResourceItemGuid)
		{
			if(m_resourceGuidToRef[ResourceItemGuid] != null)
			{
				foreach(Object classGuid in this.m_dataClassesData.Keys)
				{
						xmlBuilder.WriteStartElement("dataClass");
						xmlBuilder.WriteAttributeString("guid", classGuid.ToString());
						//data
						xmlBuilder.WriteStartElement("data");
						GenerateDataClassSectionHelper(xmlBuilder, classGuid, m_resourceGuidToRef[ResourceItemGuid].ToString());

						xmlBuilder.WriteEndElement();
						xmlBuilder.WriteEndElement();
				}
			}
		}

		#endregion

		#region private methods
		/// <summary>
		/// This ia an internal helper method which creates the xml for the dataClass section
		/// One has to create a row for every data class value
		/// </summary>
		/// <param name="xmlBuilder"></param>
		/// <param name="dataClassGuid"></param>
		private void GenerateDataClassSectionHelper(XmlTextWriter xmlBuilder, Object dataClassGuid, string resourceRef)
		{
			// Writes one resource element holding one row. Only row 0 is used, and the first two
			// columns are skipped; for example, columns 0 and 1 are dropped and columns 2 onward
			// become attributes.
			bool firstPass = false;

			ResourceDataTable dataTable = (m_dataClassesData[dataClassGuid]) as ResourceDataTable;

			// dataTable is the datatable associated with this dataclass
			if(dataTable!=null)
			{
				//check to see if this table needs to be partial updated or replaced	
				xmlBuilder.WriteStartElement("resource");

				// Only the audit inventory class is merged with partialUpdate="true". All other
				// classes replace the existing data.
				if(dataClassGuid.Equals(GeneralConstants.constIDAuditInvClassGuid))
				{
					xmlBuilder.WriteAttributeString("partialUpdate", "true");
				}
				else
				{
					xmlBuilder.WriteAttributeString("partialUpdate", "false");
				}

				xmlBuilder.WriteAttributeString("resourceRef", resourceRef );

				// A table with two or fewer columns writes no row element.
				// A table with no rows throws on Rows[0].
				if(dataTable.Columns.Count > 2)
				{
					for(int i = 2 ; i < dataTable.Columns.Count ; i++)
					{
						Type dataType = dataTable.Columns[i].DataType;
						Object data = dataTable.Rows[0][i];
						String colName = dataTable.Columns[i].ColumnName;
						if(!firstPass)
						{
							xmlBuilder.WriteStartElement("row");
						}
						firstPass = true;

						// A DBNull cell writes no attribute, so the column is left out instead of
						// being cleared.
						if(data != System.DBNull.Value)
						{
							if(dataType == typeof(System.DateTime))
							{
								// The "s" format writes sortable ISO time such as
								// 2020-01-31T14:05:00, not the DateFormat constant.
								xmlBuilder.WriteAttributeString(GetShortNameForColumn(colName, (Guid)dataClassGuid) , ((DateTime)data).ToString("s"));
							}
							else if(dataType == typeof(bool)) 
							{
								// A boolean is written as 1 or 0.
								int boolValue = Convert.ToInt32(Boolean.Parse(data.ToString()));
								xmlBuilder.WriteAttributeString(GetShortNameForColumn(colName, (Guid)dataClassGuid) ,boolValue.ToString());
							}
							else
							{
								xmlBuilder.WriteAttributeString(GetShortNameForColumn(colName, (Guid)dataClassGuid), data.ToString());
							}
						}
						
					}
					xmlBuilder.WriteEndElement();	// end row
				}
				xmlBuilder.WriteEndElement();	// end resource
			}
		}

		private void CreateColumnMapping( ICollection dataClassGuids )
		{
			m_ColumnNameToShorNameMap = new Hashtable();

			foreach(Guid dataClassGuid in dataClassGuids)
			{
				ResourceDataClass rdc = (Item.GetItem(dataClassGuid)) as ResourceDataClass;
				//if we can't find the data class, throw exception
				if(rdc == null)
				{
					throw new ArgumentException( String.Format("DataClass with specified Guid ({0}) does not exist. ", dataClassGuid));
				}

				foreach(DataClassAttribute dca in rdc.Attributes)
				{
					// The key is the data class GUID string followed directly by the column name,
					// with no separator. A duplicate attribute column name in one class throws.
					m_ColumnNameToShorNameMap.Add( dataClassGuid.ToString() + dca.columnName, dca.shortName);
				}
			}
		}
		#endregion

		#region private properties
		/// <summary>
		/// Throws if a table column has no attribute in its data class, which stops the whole
		/// message.
		/// </summary>
		private string GetShortNameForColumn( string columnName, Guid dataClassGuid )
		{
			string key = dataClassGuid.ToString() + columnName;

			//if we don't have the column mapped, throw an exception
			if( !m_ColumnNameToShorNameMap.Contains(key) )
			{
				throw new ArgumentException( String.Format(@"No mapping for column '{0}', in dataClass {1}.", columnName, dataClassGuid) );
			}

			return m_ColumnNameToShorNameMap[key] as String;
		}
		#endregion
	}
}
