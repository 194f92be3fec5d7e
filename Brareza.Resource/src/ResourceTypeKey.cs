/*
 * Defines three resource-related items. ResourceTypeKey turns the values of chosen columns in a
 * DataRow into a lookup of matching resource guids. Its data class and column names come from XML
 * through OnFromXml and OnToXml, and the resource types it applies to come from ItemReference rows
 * in OnLoad or from an import. FindResources then builds one parameterized equality per column
 * against either the item views or the data class's own table. DataClassForeignKey links a data
 * class to a key item with an ItemReference row carrying the 'dataclassforeignkey' hint, and
 * GetForeignKeyItemsForDataClass reads those rows back into a table keyed by column name.
 * DataClassItemForeignKey adds foreign class settings and presentation data and round-trips them
 * through XML.
 */
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.Resource.Exceptions;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.Resource
{
	[Serializable]
	[Guid( "9A028505-4DAD-4b47-80D7-EF7E6BD17302" )]
	public class ResourceTypeKey : Item, IResourceTypeKey
	{
        #region Local Variables

        /// <summary>
        /// Guid.Empty means no data class, and FindResources refuses to run then. The value
        /// ItemTableDataClassProxyGuid routes lookups and KeyColumns to the item table instead of a
        /// data class table.
        /// </summary>
        private Guid m_DataClassGuid = Guid.Empty;
		private StringCollection m_ColumnNames = null;
		/// <summary>
		/// Guids of the resource types this key applies to, filled by OnLoad from the database or
		/// by OnPreImport from XML, and exposed through ResourceTypes.
		/// </summary>
		private GuidCollection m_resourceTypeGuids = null;

        #endregion

        #region Constructors
     
        public ResourceTypeKey()
        {
        }

        #endregion

        #region Properties

        public Guid DataClassGuid
        {
            get
            {
                return m_DataClassGuid;
            }
            set
            {
                m_DataClassGuid = value;
            }
        }

        /// <summary>
        /// Has no setter; the collection is replaced only by OnFromXml, though callers can still
        /// change its contents.
        /// </summary>
        public StringCollection ColumnNames
        {
            get
            {
                return m_ColumnNames;
            }
        }

        #endregion

        #region Class Overrides

        /// <summary>
        /// Called after the item is loaded. 
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();

			// A fresh collection on every load, so guids from an earlier load or import are
			// discarded.
			m_resourceTypeGuids = new GuidCollection();
			using( DatabaseContext databaseContext = DatabaseContext.GetContext() )
			{
				// Reads references that carry the 'resourcetypekey' hint and have this item as
				// child. OnSave writes the same hint, so a saved key reloads the types it was
				// saved with.
				string cmdText = "SELECT ParentItemGuid FROM ItemReference WHERE ChildItemGuid = @childItemGuid AND Hint = 'resourcetypekey'";

				SqlCommand command = (SqlCommand) databaseContext.CreateCommand( cmdText );
				command.CommandText = cmdText;
				command.Parameters.AddWithValue( "@childItemGuid", this.Guid );
				using( SqlDataReader reader = command.ExecuteReader() )
				{
					while( reader.Read() )
						m_resourceTypeGuids.Add( reader.GetGuid( 0 ) );
				}
			}

        }

        /// <summary>
        /// Populates the ResourceTypes collection with references to the ResourceKey
        /// Called after the item is saved.
        /// </summary>
        /// <param name="bExistingItem"></param>
        protected override void OnSave( bool bExistingItem )
        {
            base.OnSave( bExistingItem );

            // Update item references. References are ResourceTypeRef objects.
            // The parent is the ResourceTypeGuid in the reference, and the child
            // is the resourceTypeKey item.
            if( ResourceTypes != null )
            {
                // References from an earlier save are cleared first, so types no longer listed are
                // not restored by OnLoad.
                using( DatabaseContext databaseContext = DatabaseContext.GetContext() )
                {
                    SqlCommand command = (SqlCommand) databaseContext.CreateCommand( "DELETE FROM ItemReference WHERE ChildItemGuid = @childItemGuid AND Hint = 'resourcetypekey'" );
                    command.Parameters.AddWithValue( "@childItemGuid", this.Guid );
                    command.ExecuteNonQuery();
                }

                // Each listed resource type is loaded writable with security ignored, given a
                // reference back to this key, and saved. A guid that no longer loads is skipped
                // rather than failing the save.
                foreach( Guid resourceTypeGuid in ResourceTypes )
                {
                    ResourceTypeItem resourceType = Item.GetItem<ResourceTypeItem>( resourceTypeGuid, ItemLoadFlags.Writeable | ItemLoadFlags.IgnoreSecurity );
                    if( resourceType == null )
                        continue;
                    resourceType.References.Add( new ItemReference( Guid, "resourcetypekey", ItemReferenceType.RelatedChild ) );
                    resourceType.Save();
                }
            }
        }

        /// <summary>
        /// Loads the resourceTypes collection, and calls its lower function to set its local data.
        /// Calls the base class after work is done.
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnPreImport( XmlNode itemNode )
		{
            base.OnPreImport( itemNode );

            // Paths are relative to the item node. Each element's text must parse as a Guid, or
            // the Guid constructor throws FormatException. The collection is replaced even when
            // nothing matches, leaving it empty rather than null.
            XmlNodeList resourceTypesNodes = itemNode.SelectNodes( "resourceTypes/resourceTypeGuid" );
            m_resourceTypeGuids = new GuidCollection();
            foreach( XmlNode resourceTypeNode in resourceTypesNodes )
                m_resourceTypeGuids.Add( new Guid( resourceTypeNode.InnerText ) );
		}

        /// <summary>
        /// Saves the ResourceTypes collection info and then calls the base class.
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnExport( XmlTextWriter xmlBuilder )
		{
            base.OnExport( xmlBuilder );

            // When no types were loaded or imported, nothing is written, and a later import then
            // yields an empty collection. Guid.ToString writes the hyphenated form that
            // OnPreImport parses back.
            if( m_resourceTypeGuids != null )
            {
                xmlBuilder.WriteStartElement( "resourceTypes" );

                foreach( Guid resourceTypeGuid in m_resourceTypeGuids )
                {
                    xmlBuilder.WriteStartElement( "resourceTypeGuid" );
                    xmlBuilder.WriteString( resourceTypeGuid.ToString() );
                    xmlBuilder.WriteEndElement();
                }

                xmlBuilder.WriteEndElement();
            }
        }

        /// <summary>
        /// Imports the local column items for dataClass and columnNames after calling the base class.
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnFromXml( XmlNode itemNode )
        {
            base.OnFromXml( itemNode );

            XmlNode resourceKeyNode = itemNode.SelectSingleNode( "resourceTypeKey" );
            // Without a resourceTypeKey element, the data class and column names keep their
            // current values.
            if( resourceKeyNode == null )
                return;

            XmlNode xmlNode = resourceKeyNode.SelectSingleNode( "dataClassGuid" );
            if( xmlNode != null )
                m_DataClassGuid = new Guid( xmlNode.InnerText );
            
            XmlNodeList columnNodes = resourceKeyNode.SelectNodes( "columns/columnName" );
	        // Replaced even when there are no columnName elements, so from here on ColumnNames is
	        // empty rather than null.
	        m_ColumnNames = new StringCollection();
            foreach( XmlNode columnNode in columnNodes )
                m_ColumnNames.Add( columnNode.InnerText );
        }

        /// <summary>
        /// After calling the base class, this function saves the dataClassGuid under resourceTypeKey node, as well as the columnName.
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToXml( XmlTextWriter xmlBuilder )
        {
            base.OnToXml( xmlBuilder );

            // The resourceTypeKey element is always written, even with no data class and no
            // columns, so OnFromXml finds it and resets ColumnNames on the next read.
            xmlBuilder.WriteStartElement( "resourceTypeKey" );

            if( m_DataClassGuid != Guid.Empty )
            {
                xmlBuilder.WriteStartElement( "dataClassGuid" );
                xmlBuilder.WriteString( m_DataClassGuid.ToString() );
                xmlBuilder.WriteEndElement();
            }
	
	        if( m_ColumnNames != null )
	        {
		        xmlBuilder.WriteStartElement( "columns" );
		
		        foreach( string columnName in m_ColumnNames )
		        {
			        xmlBuilder.WriteStartElement( "columnName" );
			        xmlBuilder.WriteString( columnName );
			        xmlBuilder.WriteEndElement();
		        }
		
		        xmlBuilder.WriteEndElement();
	        }
	
	        xmlBuilder.WriteEndElement();
        }

        #endregion

        #region IResourceTypeKey implementation

        /// <summary>
        /// Marker data class guid. When DataClassGuid equals it, FindResources queries the item
        /// views and KeyColumns reads the Item table.
        /// </summary>
        public static readonly Guid ItemTableDataClassProxyGuid = new Guid("{5499E241-9071-42f7-97EB-8C9EA6A947E1}");

        /// <summary>
        /// Returns empty for no match and throws BrireRenDuplicatedKeyValueException when more than one
        /// resource matches.
        /// </summary>
        public virtual Guid FindResource( DataRow row, Guid resourceType, bool matchDerivedTypes )
        {
            // Collapses the lookup to one answer. With 0 matches the result is Guid.Empty, with 1
            // it is that guid, and with 2 or more the duplicated-value exception is thrown.
            GuidCollection foundResources = FindResources( row, resourceType, matchDerivedTypes );
            
            if( foundResources == null || foundResources.Count == 0 )
                return Guid.Empty;
            if( foundResources.Count == 1 )
                return foundResources[ 0 ];
            
            // more than one resource was found. This is a big problem.
            throw new BrireRenDuplicatedKeyValueException();
        }

        public virtual GuidCollection FindResources( DataRow row, Guid resourceType, bool matchDerivedTypes )
        {
            // Checked first, so a row missing a key column fails with a message naming that column
            // before any database work or the other checks.
            CheckForRequiredColumns( row );

            if( ResourceTypes == null )
                throw new BrireRenException( "Unable to perform key lookup. No ResourceTypes heave been specified." );

            if( DataClassGuid == Guid.Empty )
                throw new BrireRenException( "Unable to perform key lookup. A DataClassGuid has not been specified." );

            if( ColumnNames == null )
                throw new BrireRenException( "Unable to perform key lookup. No ColumnNames have been specified." );
        
            GuidCollection foundResources = new GuidCollection();

		    using( DatabaseContext databaseManager = DatabaseContext.GetContext() )
		    {
			    SqlCommand command = (SqlCommand) databaseManager.CreateCommand();
                // Builds one equality per key column against the alias t, using numbered
                // parameters. For ColumnNames [A, B] the clause is "AND t.[A] = @param0 AND t.[B]
                // = @param1 ", with the values taken from the same columns of the row.
                int paramIndex = 0;

                string columnsClause = "";

                foreach( string columnName in m_ColumnNames )
                {
                    string paramNumber = "@param" + paramIndex;
                    columnsClause += String.Format( "AND t.[{0}] = {1} ", columnName, paramNumber );
                    command.Parameters.AddWithValue( paramNumber, row[ columnName ] );
                    paramIndex++;
                }

                string cmdText = null;

                // determine the sql command
                if( m_DataClassGuid == ItemTableDataClassProxyGuid )
                {
                    // this an item dataclass type query, so query the item table
                    if( matchDerivedTypes )
                    {
                        // The derived-type queries match resources of resourceType or of a type
                        // derived from it.
                        cmdText = string.Format( @"
							SELECT DISTINCT vResourceHierarchy.Guid
							FROM vResourceHierarchy 
							JOIN vItem t ON t.Guid = vResourceHierarchy.Guid
							WHERE vResourceHierarchy.BaseResourceTypeGuid = @resourceType
							{0}", columnsClause );
                    }
                    else
                    {
                        // Exact-type variant: only resources whose own ResourceTypeGuid on
                        // vResourceItem equals resourceType match.
                        cmdText = string.Format( @"
							SELECT DISTINCT vResourceItem.Guid 
							FROM vResourceItem
							WHERE vResourceItem.ResourceTypeGuid = @resourceType
							{0}", columnsClause );
                    }
                }
                else
                {
                    // this a real dataclass type query. find the correct query type.
                    ResourceDataClass dataClass = Item.GetItem( m_DataClassGuid ) as ResourceDataClass;
                    // The data class must load as a ResourceDataClass. Its DataTableName names the
                    // table joined on _ResourceGuid to the resource views below.
                    if( dataClass == null )
                        throw new InvalidDataClassGuidException();


                    if( resourceType != Guid.Empty )
                    {
                        if( matchDerivedTypes )
                        {
                            // DISTINCT keeps each resource guid once even when the join yields
                            // several rows for it, so the count FindResource checks is a count of
                            // resources.
                            cmdText = string.Format( @"
								SELECT DISTINCT vResourceHierarchy.Guid 
								FROM vResourceHierarchy
								JOIN [{0}] t ON t._ResourceGuid = vResourceHierarchy.Guid 
								WHERE vResourceHierarchy.BaseResourceTypeGuid = @resourceType   
								{1}", dataClass.DataTableName, columnsClause );
                        }
                        else
                        {
                            cmdText = string.Format( @"
								SELECT DISTINCT vResourceItem.Guid 
								FROM vResourceItem
								JOIN [{0}] t ON t._ResourceGuid = vResourceItem.Guid 
								WHERE vResourceItem.ResourceTypeGuid  = @resourceType 
								{1}", dataClass.DataTableName, columnsClause );
                        }
                    }
                }
			
			    command.CommandText = cmdText;
                // Every query filters on @resourceType.
                command.Parameters.AddWithValue( "@resourceType", resourceType );

			    using( SqlDataReader keyReader = command.ExecuteReader() )
			    {
				    while( keyReader.Read() )
				    {
					    // Column 0 of each result row is the resource guid. An empty result gives
					    // an empty collection, not null.
					    foundResources.Add( keyReader.GetGuid( 0 ) );
				    }
			    }
		    }

            return foundResources;
        }

        // this is a horrible newplated implementation of the procedural version
        // of key lookups. There is much to be desired here.
        public virtual void FindResources( DataRowCollection rows, Guid resourceType, bool matchDerivedTypes )
        {
            // Runs one FindResources query per row, so a collection of n rows costs n database
            // round trips.
            foreach( DataRow row in rows )
            {
                GuidCollection resources = FindResources( row, resourceType, matchDerivedTypes );
                // Writes the guid into the row's first column only on a single match. Rows with no
                // match or several keep their value, and no duplicate exception is raised here,
                // unlike in FindResource.
                if( resources != null && resources.Count == 1 )
                    row[ 0 ] = resources[ 0 ];
            }
        }

        /// <summary>
        /// Null until OnLoad or OnPreImport has run; FindResources and OnSave both check for null.
        /// </summary>
        public virtual GuidCollection ResourceTypes
        {
            get
            {
                return m_resourceTypeGuids;
            }
        }

        public virtual DataColumnCollection KeyColumns
        {
            get
            {
                // get the base type or create a derived 'Type' like class that works with the IItem 
                // interface
                using( DatabaseContext databaseManager = DatabaseContext.GetContext() )
                {
                    // "top 0" returns no rows, only the result schema, so the filled table's
                    // columns carry the database types of the key columns. For ColumnNames [A, B]
                    // the clause starts as ", [A], [B]" and TrimStart removes the leading comma.
                    SqlCommand command = (SqlCommand) databaseManager.CreateCommand();

                    string columnsClause = "";
                    foreach( string columnName in m_ColumnNames )
                        columnsClause += ", [" + columnName + "]";
                    columnsClause = columnsClause.TrimStart( new[] { ',' } );

                    string dataTable;

                    // The proxy data class reads the Item table itself, not the views
                    // FindResources uses.
                    if( m_DataClassGuid == ItemTableDataClassProxyGuid )
                        dataTable = "Item";
                    else
                    {
                        ResourceDataClass dataClass = Item.GetItem( m_DataClassGuid ) as ResourceDataClass;
                        if( dataClass == null )
                            throw new InvalidDataClassGuidException();
                        dataTable = dataClass.DataTableName;
                    }

                    string cmdText = string.Format( @"SELECT top 0 {0} FROM [{1}] ", columnsClause, dataTable );
                    command.CommandText = cmdText;
				
                    SqlDataAdapter keyAdapter = (SqlDataAdapter) databaseManager.CreateDataAdapter( command );
                    DataTable keyTable = new DataTable();
                    keyAdapter.Fill( keyTable );

                    return keyTable.Columns;

                }

            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Only checks that every key column exists in the row's table; the values read are
        /// discarded. The DataRow indexer throws for an unknown column name, and that error is
        /// replaced by one naming the column.
        /// </summary>
        private void CheckForRequiredColumns( DataRow row )
        {

            foreach( string columnName in m_ColumnNames )
            {
                object tempValue;
                try
                {
                    tempValue = row[ columnName ];
                }
                catch( Exception )
                {
                    throw new BrireRenException( string.Format( "The given row does not contain the column '{0}'. This column is required to perform the key lookup.", columnName ) );
                }
            }
        }

        #endregion
    }

    [System.Runtime.InteropServices.Guid( "10B320EE-C57C-4858-A1FE-6FF35FADB039" )]
    public abstract class DataClassForeignKey : Item, IItemPresentation
    {
	    #region Local Variables

	    /// <summary>
	    /// Protected so DataClassItemForeignKey can read and write them directly in its XML code. A
	    /// Guid.Empty data class means OnSave writes no reference.
	    /// </summary>
	    protected string m_columnName = null;
	    protected Guid m_dataClassGuid = Guid.Empty;

	    #endregion

	    #region Public Members

	    public Guid DataClass
	    {
		    set
		    {
			    m_dataClassGuid = value;
		    }
		    get
		    {
			    return m_dataClassGuid;
		    }
	    }

	    public string ColumnName
	    {
		    set
		    {
			    m_columnName = value;
		    }
		    get
		    {
			    return m_columnName;
		    }
	    }

	    #endregion

	    #region

	    protected DataClassForeignKey()
	    {
	    }

	    #endregion

	    #region Class Overrides

	    protected override void OnSave( bool bExistingItem )
	    {
		    base.OnSave ( bExistingItem );

		    // just add a reference if it does not already exist

		    if( m_dataClassGuid == Guid.Empty )
			    return;

		    // Inserts the reference only when no row with the same parent, child and hint exists,
		    // so saving the item again does not duplicate it. The data class is the parent and
		    // this item the child, which is the direction GetForeignKeyItemsForDataClass queries.
		    string sqlCmd = @"
				INSERT INTO ItemReference ([ParentItemGuid], [ChildItemGuid], [Hint], [ReferenceType], [CreatedDate], [ModifiedDate])
				SELECT @parentItemGuid, @childItemGuid, 'dataclassforeignkey', 1, getDate(), getDate()
				WHERE NOT EXISTS(SELECT 1 FROM ItemReference WHERE ParentItemGuid = @parentItemGuid AND ChildItemGuid = @childItemGuid AND Hint = 'dataclassforeignkey')";

		    using( Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext() )
		    {
			    SqlCommand cmd = (SqlCommand) dbContext.CreateCommand( sqlCmd );
			    cmd.Parameters.AddWithValue( "@parentItemGuid", m_dataClassGuid );
			    cmd.Parameters.AddWithValue( "@childItemGuid", this.Guid );
			    cmd.ExecuteNonQuery();
		    }
	    }

	    #endregion

	    #region static methods

	    /// <summary>
	    /// Returns null, not an empty table, when the data class has no foreign key references. The
	    /// result maps each key item's ColumnName to the item. Hashtable.Add throws
	    /// ArgumentException when two keys share a column name, and ArgumentNullException when a
	    /// ColumnName is null.
	    /// </summary>
	    public static Hashtable GetForeignKeyItemsForDataClass( Guid dataClassGuid )
	    {
		    string sqlCommand = "select ChildItemGuid from ItemReference where ParentItemGuid = @DataClassGuid AND Hint='dataclassforeignkey'";
		
		    GuidCollection guidCollection = new GuidCollection();			

		    using( Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext() )
		    {
			    // get all dataClassForeignKey items
			    SqlCommand command = (SqlCommand) dbContext.CreateCommand( sqlCommand );

			    command.Parameters.AddWithValue( "@DataClassGuid", dataClassGuid );
			    using( System.Data.SqlClient.SqlDataReader guidReader = command.ExecuteReader() )
			    {
				    while( guidReader.Read() )
				    {
					    guidCollection.Add( guidReader.GetGuid( 0 ) );
				    }
			    }
		    }

		    // if we don't have any results, bail
		    if( guidCollection.Count == 0 )
			    return null;

		    Hashtable returnTable = new Hashtable();

		    ItemCollection itemCollection = Brareza.NS.ItemManagement.Item.GetItems( guidCollection );

		    foreach( Brareza.NS.ItemManagement.Item currItem in itemCollection )
		    {
			    DataClassForeignKey currentKeyItem = currItem as DataClassForeignKey;

			    // Every item referenced under the 'dataclassforeignkey' hint must be a
			    // DataClassForeignKey; any other type aborts the whole lookup.
			    if( null == currentKeyItem )
				    throw new Brareza.Resource.Exceptions.InvalidDataClassForeignKeyTypeGuidException();

			    string columnName = currentKeyItem.ColumnName;

			    returnTable.Add( columnName, currentKeyItem );
		    }

		    return returnTable;
	    }

	    #endregion
    }

    [Serializable]
    [System.Runtime.InteropServices.Guid( "1679FD6E-3373-4cf8-9055-794C9A56A001" )]
    public class DataClassItemForeignKey : DataClassForeignKey
    {
	    #region Local Variables
	    private Guid m_classGuid = Guid.Empty;
	    /// <summary>
	    /// Stays true unless it is set or read from an includeDerivedClasses attribute.
	    /// </summary>
	    private bool m_bIncludeDerivedClasses = true;
	    /// <summary>
	    /// Presentation settings written and read alongside the key in OnToXml and OnFromXml, and
	    /// used for the tree node image.
	    /// </summary>
	    private ItemPresentationData m_presentationData = new ItemPresentationData();
	    #endregion

	    #region Public members

	    public Guid ClassGuid
	    {
		    set
		    {
			    m_classGuid = value;
		    }
		    get
		    {
			    return m_classGuid;
		    }
	    }

	    public bool includeDerivedClasses
	    {
		    set
		    {
			    m_bIncludeDerivedClasses = value;
		    }
		    get
		    {
			    return m_bIncludeDerivedClasses;
		    }
	    }

	    #endregion

	    #region Class Overrides

	    /// <summary>
	    /// Writes the presentation data, then a ForeignKey element holding ForeignObject and
	    /// KeyObject. The classGuid and includeDerivedClasses attributes are written together, and
	    /// only when a class guid is set. The key object's attributes are always written.
	    /// </summary>
	    protected override void OnToXml( XmlTextWriter xmlBuilder )
	    {
		    base.OnToXml (xmlBuilder);

		    m_presentationData.OnToXml( xmlBuilder );

		    xmlBuilder.WriteStartElement( "ForeignKey" );

		    xmlBuilder.WriteStartElement( "ForeignObject" );

		    if( m_classGuid != Guid.Empty )
		    {
			    xmlBuilder.WriteAttributeString( "classGuid", m_classGuid.ToString() );
			    xmlBuilder.WriteAttributeString( "includeDerivedClasses", m_bIncludeDerivedClasses.ToString() );
		    }

		    xmlBuilder.WriteEndElement();

		    xmlBuilder.WriteStartElement( "KeyObject" );

		    xmlBuilder.WriteAttributeString( "dataClassGuid", m_dataClassGuid.ToString() );
		    xmlBuilder.WriteAttributeString( "columnName", m_columnName );

		    xmlBuilder.WriteEndElement();

		    xmlBuilder.WriteEndElement();
	    }

	    protected override void OnFromXml( XmlNode itemNode )
	    {
		    base.OnFromXml (itemNode);

		    XmlNode tempNode = itemNode.SelectSingleNode( "ForeignKey" );
		    if( tempNode == null )
			    return;

		    // The sub-elements are looked up again from the item node by full path, and an absent
		    // element or attribute leaves the matching field as it was. bool.Parse accepts the
		    // "True" and "False" text that OnToXml writes.
		    tempNode = itemNode.SelectSingleNode( "ForeignKey/ForeignObject" );

		    XmlNode tempAtt;

		    if( tempNode != null )
		    {
			    tempAtt = tempNode.Attributes.GetNamedItem( "classGuid" );
			    if( tempAtt != null )
				    m_classGuid = new Guid( tempAtt.Value );

			    tempAtt = tempNode.Attributes.GetNamedItem( "includeDerivedClasses" );
			    if( tempAtt != null )
				    m_bIncludeDerivedClasses = bool.Parse( tempAtt.Value );
		    }

		    tempNode = itemNode.SelectSingleNode( "ForeignKey/KeyObject" );
		    if( tempNode != null )
		    {
			    tempAtt = tempNode.Attributes.GetNamedItem( "dataClassGuid" );
			    if( tempAtt != null )
				    m_dataClassGuid = new Guid( tempAtt.Value );

                tempAtt = tempNode.Attributes.GetNamedItem( "columnName" );
			    if( tempAtt != null )
				    m_columnName = tempAtt.Value;
		    }

		    // Presentation data is read from the same item node that OnToXml wrote it into.
		    m_presentationData.OnFromXml( itemNode );
	    }

        protected override string OnGetBaseUrl( System.Collections.Hashtable args )
		{
			string url = @"Summary/DataClassItemForeignKeySummary.aspx";

			// Yields "/Brareza/Resource/Summary/DataClassItemForeignKeySummary.aspx".
			return "/Brareza/Resource/" + url;
		}

		protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			// Delegates to the presentation data, passing this icon path along with the requested
			// image kind.
			return m_presentationData.GetTreeNodeImage( treeNodeImage, "/Brareza/Icons/attribute_gen.ico" );
		}

	    #endregion
    }
}
