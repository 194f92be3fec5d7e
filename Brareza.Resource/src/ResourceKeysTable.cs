/*
 * Holds the ResourceKey rows (name/value pairs) of one resource as a DataTable and moves them
 * between the database and XML. Load binds the table to a resource guid and fills it. Save,
 * Import, Export and Delete all require that binding. Edits are tracked through the normal DataRow
 * states: Import and Delete change rows only in memory, and Save turns the pending Added, Modified
 * and Deleted rows into INSERT, UPDATE and DELETE statements before accepting the changes. Key
 * values are upper-cased on every write path, so "abc" is stored and exported as "ABC".
 */
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.Resource
{
    /// <summary>
    /// A collection of resource keys.
    /// </summary>
    [Serializable]
    [Guid("ddaa6a60-6455-40f0-8216-304f05e3fb29")]
    public class ResourceKeysTable : DataTable, IResourceDataTable
    {
        public ResourceKeysTable()
            : base("ResourceKeys")
        {
        }

        /// <summary>
        /// The resource the rows belong to, where Guid.Empty means unbound. Load sets it,
        /// CreateInstance copies it into clones, and every other public method checks it.
        /// </summary>
        private Guid m_resourceGuid = Guid.Empty;

        /// <summary>
        /// Loads the resourceKeysDataSet for a given resourceGuid.
        /// </summary>
        public void Load( Guid resourceGuid )
        {
            // Reloading a bound table drops the old rows first so keys of two resources never mix.
            // Clear removes rows outright, so Save never treats them as deletions.
            if( m_resourceGuid != Guid.Empty )
            {
                Clear();
                m_resourceGuid = Guid.Empty;
            }

            try
            {
                using( DatabaseContext dbContext = DatabaseContext.GetContext() )
                {
                    SqlCommand cmd = null;
                    // Bound before the query runs, so the error message in the catch block reports
                    // the guid that was requested.
                    m_resourceGuid = resourceGuid;
                    string sqlCommand = "select * from ResourceKey where ResourceGuid = @resourceGuid";

                    cmd = dbContext.CreateCommand( sqlCommand ) as SqlCommand;

                    cmd.Parameters.AddWithValue( "@resourceGuid", m_resourceGuid );
                    using( SqlDataAdapter resourceKeyAdapter = new SqlDataAdapter( cmd ) )
                    {
                        // The select * query supplies the KeyName and KeyValue columns the other
                        // methods read. Rows arrive in the Unchanged state, so a fresh load gives
                        // Save nothing to write.
                        resourceKeyAdapter.Fill( this );
                    }
                }
            }
            catch( Exception exception )
            {
                EventLog.ReportError( "An unexpected exception has occured (GUID: " + m_resourceGuid.ToString( "B" ) + ", ResourceKeysTable, Exception: " + exception.ToString() + ")",
                    "ResourceKeysTable::Load" );
                
                // On failure the table is left empty and unbound, so Save, Import, Export and
                // Delete then throw BrireRenResourceNotFoundException.
                m_resourceGuid = Guid.Empty;
                this.Clear();
            }
        }

        /// <summary>
        /// Saves the DataSet for a given resourceGuid
        /// </summary>
        public void Save()
        {
            if( m_resourceGuid == Guid.Empty )
                throw new BrireRenResourceNotFoundException();
    
            // GetChanges returns only Added, Modified and Deleted rows, or null when there are
            // none; in that case no database context is opened at all.
            DataTable changes = this.GetChanges();

            if( changes != null )
            {
                try
                {
                    using( DatabaseContext dbContext = DatabaseContext.GetContext( true ) )
                    {
                        // Rows are written one statement at a time in one transaction; the first
                        // failing row is logged and rethrown, and the rows already written are
                        // rolled back with it.
                        foreach( DataRow row in changes.Rows )
                        {
                            try
                            {
                                switch( row.RowState )
                                {
                                    case DataRowState.Added :
                                        {
                                            // ResourceGuid comes from the table binding, not from
                                            // the row, so an added row needs only KeyName and
                                            // KeyValue.
                                            string commandText = "INSERT INTO ResourceKey (ResourceGuid, KeyName, KeyValue) values (@resourceGuid, @keyName, @keyValue)";
                                            SqlCommand commandObj = dbContext.CreateCommand( commandText ) as SqlCommand;

                                            commandObj.Parameters.AddWithValue( "@resourceGuid", m_resourceGuid );
                                            commandObj.Parameters.AddWithValue( "@keyName", row[ "KeyName" ] );
                                            commandObj.Parameters.AddWithValue( "@keyValue", row[ "KeyValue" ].ToString().ToUpper() );
                                            commandObj.ExecuteNonQuery();
                                        }
                                        break;

                                    case DataRowState.Modified :
                                        {
                                            // The row is matched on ResourceGuid and the current
                                            // KeyName; only KeyValue is written.
                                            string commandText = "UPDATE ResourceKey SET KeyValue = @keyValue where ResourceGuid = @resourceGuid and KeyName = @keyName";
                                            SqlCommand commandObj = dbContext.CreateCommand( commandText ) as SqlCommand;

                                            commandObj.Parameters.AddWithValue( "@resourceGuid", m_resourceGuid );
                                            commandObj.Parameters.AddWithValue( "@keyName", row[ "KeyName" ] );
                                            commandObj.Parameters.AddWithValue( "@keyValue", row[ "KeyValue" ].ToString().ToUpper() );
                                            commandObj.ExecuteNonQuery();
                                        }
                                        break;

                                    case DataRowState.Deleted :
                                        {
                                            string commandText = "DELETE ResourceKey where ResourceGuid = @resourceGuid and KeyName = @keyName";
                                            SqlCommand commandObj = dbContext.CreateCommand( commandText ) as SqlCommand;

                                            commandObj.Parameters.AddWithValue( "@resourceGuid", m_resourceGuid );
                                            // A deleted row's current values cannot be read, so
                                            // the key name is taken from DataRowVersion.Original.
                                            commandObj.Parameters.AddWithValue( "@keyName", row[ "KeyName", DataRowVersion.Original ] );
                                            commandObj.ExecuteNonQuery();
                                        }
                                        break;
                                }
                            }
                            catch( Exception exception )
                            {
                                EventLog.ReportError( "An unexpected exception has occured (GUID: " + m_resourceGuid.ToString( "B" ) + ", DataClassTable: " + changes.TableName + ", Exception: " + exception.ToString() + ")",
                                    "ResourceItem::SaveResourceDataSet" );
                                throw;
                            }
                        }
                        dbContext.Commit();
                    }
                    // AcceptChanges turns Added and Modified rows into Unchanged and drops Deleted
                    // rows, so a second Save writes nothing. When any row throws, this line is
                    // never reached and the pending changes stay in place for another attempt.
                    this.AcceptChanges();
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Replaces the rows with one row per resourceKey child element of the given node, reading
        /// its name and value attributes. This is the shape Export writes inside its resourceKeys
        /// element. Rows.Clear removes existing rows without marking them deleted, so every
        /// imported row is Added and Save issues an INSERT for each. A resourceKey element missing
        /// either attribute throws NullReferenceException.
        /// </summary>
        public void Import( XmlNode dataclassNode )
        {
            if( m_resourceGuid == Guid.Empty )
                throw new BrireRenResourceNotFoundException();
            
            Rows.Clear();

            foreach( XmlNode node in dataclassNode.SelectNodes( "resourceKey" ) )
            {
                DataRow newRow = this.NewRow();
                newRow[ "KeyName" ] = node.Attributes[ "name" ].InnerText;
                newRow[ "KeyValue" ] = node.Attributes[ "value" ].InnerText.ToUpper();

                Rows.Add( newRow );
            }
        }

        /// <summary>
        /// Exports the resource keys for a given resourceGuid
        /// </summary>
        public void Export( XmlTextWriter xmlBuilder )
        {
            if( m_resourceGuid == Guid.Empty )
                throw new BrireRenResourceNotFoundException();

            xmlBuilder.WriteStartElement( "resourceKeys" );

            // Select() with no filter returns only current rows, so rows marked by Delete are left
            // out of the export.
            foreach( DataRow row in Select() )
            {
                xmlBuilder.WriteStartElement( "resourceKey" );
                xmlBuilder.WriteAttributeString( "name", row[ "KeyName" ].ToString() );
                xmlBuilder.WriteAttributeString( "value", row[ "KeyValue" ].ToString().ToUpper() );
                xmlBuilder.WriteEndElement();
            }

            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Marks every current row as deleted without touching the database; the DELETE statements
        /// run on the next Save. Rows that were only Added are dropped from the table instead.
        /// </summary>
        public void Delete()
        {
            if( m_resourceGuid == Guid.Empty )
                throw new BrireRenResourceNotFoundException();
            
            // Row.Delete on an Added row removes it from the collection, so the loop runs over a
            // snapshot of the current rows.
            foreach( DataRow row in this.Select() )
            {
                row.Delete();
            }
        }

        /// <summary>
        /// DataTable's Clone, and so Copy and GetChanges, create new tables through this method.
        /// Copies therefore stay ResourceKeysTable instances bound to the same resource guid.
        /// </summary>
        protected override DataTable CreateInstance()
        {
            ResourceKeysTable clonedDataTable = new ResourceKeysTable();
            clonedDataTable.m_resourceGuid = m_resourceGuid;
            return clonedDataTable;
        }
    }
}
