using System;
using System.Data;
using System.Reflection;
using System.Xml;
using System.Resources;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.Installation
{
    /// <summary>
    /// Writes Guid map entries to the Guid map tables.
    /// </summary>
    [Guid("53d33a45-b40d-40ac-8809-fe9e7e754946")]
    public static class GuidMappingDBWriter
    {
        #region ~tor
        #endregion

        #region Methods
        /// <summary>
        /// Read the Guid map file and use values to update the Inventory or Event Guid map tables
        /// </summary>
        /// <param name="tableName">Name of the Guid Map table to be updated</param>
        /// <param name="mapItemsNodesList">Guid map item nodes from the source file</param>
        /// <returns>Number of successfully written map entries</returns>
        public static int Update(string tableName, XmlNodeList mapItemsNodesList)
        {
            int iRecordsAffected = 0;

            try
            {
                // The table name is put into the SQL text, not passed as a parameter, so only word
                // characters, dots and square brackets are allowed. A null name gets past this
                // check and is then formatted as empty.
                if (tableName != null && !System.Text.RegularExpressions.Regex.IsMatch(tableName, @"^[\w\.\[\]]*$"))
                    throw new ArgumentException("Invalid table name", "tableName");

                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    SqlCommand sqlCommand = (SqlCommand)dbContext.CreateCommand();
                    sqlCommand.CommandType = CommandType.Text;

                    sqlCommand.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier);
                    sqlCommand.Parameters.Add("@Name", SqlDbType.NVarChar);
                    sqlCommand.Parameters.Add("@Manufacturer", SqlDbType.NVarChar);
                    sqlCommand.Parameters.Add("@Platform", SqlDbType.NVarChar);

                    foreach (XmlNode mapItem in mapItemsNodesList)
                    {
                        // Each entry is inserted only when neither its Guid nor its Name,
                        // Manufacturer and Platform triple is already in the table, so running the
                        // same file twice adds no duplicates.
                        sqlCommand.CommandText = String.Format(
                            "IF NOT EXISTS (SELECT 1 From {0} WHERE Guid=@Guid OR " +
                            " ( Name=@Name AND Manufacturer=@Manufacturer AND Platform=@Platform ) ) " +
                            "INSERT INTO {0} ( Guid, Name, Manufacturer, Platform ) VALUES ( @Guid, @Name, @Manufacturer, @Platform )",
                            tableName
                            );

                        // A missing attribute throws a NullReferenceException, and a malformed
                        // guid throws a FormatException. Either one stops the loop and goes to the
                        // catch below.
                        sqlCommand.Parameters["@Guid"].Value = new Guid(mapItem.Attributes["guid"].Value);
                        sqlCommand.Parameters["@Name"].Value = mapItem.Attributes["name"].Value;
                        sqlCommand.Parameters["@Manufacturer"].Value = mapItem.Attributes["manufacturer"].Value;
                        sqlCommand.Parameters["@Platform"].Value = mapItem.Attributes["platform"].Value;


                        // A row is counted whenever ExecuteNonQuery does not return -1. With IF
                        // NOT EXISTS, a skipped insert can still be counted, depending on the
                        // NOCOUNT setting.
                        iRecordsAffected += ((sqlCommand.ExecuteNonQuery() == -1) ? 0 : 1);
                    }
                }

            }

            catch (Exception ex)
            {
                string szErrMessage = String.Format("Unable to update the Guid mapping database table : {0}", tableName);

                // The error is logged before it is rethrown. An BrireRenException passes through
                // unchanged, and any other exception is wrapped so callers see a single type.
                EventLog.ReportError(szErrMessage, MethodBase.GetCurrentMethod().ReflectedType.ToString());

                if (ex is BrireRenException)
                    throw;

                throw new BrireRenException(szErrMessage, ex);
            }
            return iRecordsAffected;
        }

        /// <summary>
        /// Updates the specified GUID Map Table using the SqlQueryForGuidMapping resource query.
        /// </summary>
        /// <param name="tableToUpdate">An enum describing the Guid Table map Data type.</param>
        public static void UpdateTable( eTable tableToUpdate)
        {
            try
            {
                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    string tableToUpdateString = tableToUpdate.ToString();
                    SqlCommand sqlCommand = (SqlCommand)dbContext.CreateCommand();
                    sqlCommand.CommandType = CommandType.Text;

                    MethodBase currentMethod = MethodBase.GetCurrentMethod();
                    BrarezaResourceManager resourceManager = new BrarezaResourceManager(currentMethod.ReflectedType);
                    // The resource query gets the enum name as {0} and the name with "GuidMap"
                    // appended as {1}. For example, InventoryClass becomes InventoryClass and
                    // InventoryClassGuidMap.
                    sqlCommand.CommandText = String.Format( resourceManager.GetString( "SqlQueryForGuidMapping" ) , tableToUpdateString, tableToUpdateString + "GuidMap");

                    sqlCommand.ExecuteNonQuery();
                }
            }

            catch (BrireRenException)
            {
                throw;
            }

            catch (Exception ex)
            {
                // This message mentions Event data even when the inventory table is the one being
                // updated.
                throw new BrireRenException("Unable to retrieve Event data to the BrireRen database.", ex);
            }
        }

        /// <summary>
        /// Enum for the two different Guid Map tables. which are the inventory and Event classes Guid Maps.
        /// </summary>
        public enum eTable
        {
            /// <summary>
            /// Inventory Guid Map
            /// </summary>
            InventoryClass,
            /// <summary>
            /// Event Guid Map
            /// </summary>
            EventClass
        }
        #endregion
    }
}
