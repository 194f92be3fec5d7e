/*
 * Keeps the metadata repository in step with inventory tables named in schema-changed messages.
 * For each such message the handler looks up the table's parent folder name and whether the table
 * exists. Then, under a lock shared by every instance, it makes sure a matching category exists.
 * It then either saves a metadata object for the table under that category or deletes the stored
 * description of a table that no longer exists. Failed removals are logged as warnings, and any
 * other failure is logged as an error and the message is dropped.
 */
namespace Brareza.NS.StandardItems.NSMessaging.Subscribers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Runtime.InteropServices;
    using Brareza.NS;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.DataAccessLayer;
    using Brareza.NS.Installation;
    using Brareza.NS.ItemManagement.DataAccessLayer;
    using Brareza.NS.Logging;
    using Brareza.NS.Messaging;
    using Brareza.NS.StandardItems.Query;
    using Brareza.NS.Utilities;


    [Guid(  "B1949CA9-A808-4387-AB84-9D1CF82AEAAE")]
    public class UpdateMetaDataMsgSubscriber : NSMessageSubscriber
    {
        public UpdateMetaDataMsgSubscriber()
        {
        }

        /// <summary>
        /// Only InventorySchemaChangedMessage instances get more than the base handling. A
        /// TableGuid string that is not a Guid makes the constructor throw, and the outer catch
        /// logs it.
        /// </summary>
        public override void OnNSMessage(INSMessage message)
        {
            bool isOPath;
            bool isTable;

            try
            {
                isOPath = false;
                isTable = false;
                base.OnNSMessage(message);

                if (message is InventorySchemaChangedMessage)
                {
                    // Retrieve the name of the object that changed...
                    string dtName = ((InventorySchemaChangedMessage)message).DataTableName;
                    string tableGuidStr = ((InventorySchemaChangedMessage)message).TableGuid;

                    // Figure out the parent folder
                    Guid liGuid = Guid.Empty;
                    // liGuid and isTable are filled in by reference; when no parent folder row is
                    // found liGuid stays empty and the returned path is null.
                    string folderPath = ParentFolderName(new Guid(tableGuidStr), dtName, ref liGuid, ref isTable);

                    // A null path, or the name "name" or "item.name" in any letter case, skips all
                    // category work, so a saved table gets no category.
                    if (folderPath == null || folderPath.ToLower() == "name" || folderPath.ToLower() == "item.name")
                        isOPath = true;

                    //make sure to lock here
                    lock (SyncObject)
                    {
                        // Because the Exists check and Save run inside the static lock, two
                        // messages handled at once in this process cannot both save the same
                        // category.
                        MetaObjectCategory metaObjCategory = null;

                        if (!isOPath)
                        {
                            // Make sure the folder exists...we can't rely on the timing of folder and table add info in the NS, so
                            // it's possible for a MetaObjectCategory to be left out of sync.
                            //we need to add subfolder right away
                            metaObjCategory = MetadataManager.CreateCategoryObject(folderPath);

                            // When the folder was found, its Guid becomes the category Id.
                            if (liGuid.CompareTo(Guid.Empty) != 0)
                                metaObjCategory.Id = liGuid;

                            // If the category already exists, the stored one is loaded by path and
                            // replaces the new object, so its Id is what the table gets below.
                            if (!MetadataManager.Exists(metaObjCategory))
                                MetadataManager.Save(metaObjCategory);
                            else
                                metaObjCategory = MetadataManager.GetMetaObjectCategory(folderPath);
                        }

                        // An existing table is described and saved; a missing one has its stored
                        // description deleted.
                        if (isTable)
                        {
                            MetaObject metaObj = MetadataManager.CreateMetaObject(dtName, true);

                            if (!isOPath)
                            {
                                metaObj.Category = metaObjCategory.Id;
                            }

                            if (metaObj.Columns.Contains("_id"))
                                metaObj.Columns.Remove("_id");

                            if (metaObj.Columns.Contains("CEAgentId"))
                                metaObj.Columns.Remove("CEAgentId");

                            // Walk through the matadata repository and find well-known keytypes and set key name.
                            MetaObjectKeyTypeList keyTypes = MetadataManager.GetMetaObjectKeyTypes();

                            // _ResourceGuid is shown as ResourceGuid and is tagged with the
                            // ResourceGuid key type only when the repository defines that type.
                            if (metaObj.Columns.Contains("_ResourceGuid"))
                            {
                                metaObj.Columns["_ResourceGuid"].DisplayName = "ResourceGuid";
                                if (keyTypes.Contains("ResourceGuid"))
                                {
                                    metaObj.Columns["_ResourceGuid"].KeyType = keyTypes["ResourceGuid"].Id;
                                }
                            }

                            MetadataManager.Save(metaObj);
                        }
                        else
                        {
                            try
                            {
                                using (DatabaseContext dbcontext = DatabaseContext.GetContext())
                                {
                                    SqlCommand command = dbcontext.CreateCommand() as SqlCommand;
                                    // Column rows are deleted first, found through a join to their
                                    // MetaObject row on SysDbId and SysObjectId; deleting
                                    // MetaObject first would leave that join empty. Both
                                    // statements match only the configured catalog's database and
                                    // the table's DisplayName.
                                    command.CommandText =
                                        "DELETE MetaObjectColumn FROM MetaObjectColumn moc INNER JOIN MetaObject mo " +
                                        "ON mo.SysDbId = moc.SysDbId AND mo.SysObjectId = moc.SysObjectId " +
                                        "WHERE mo.SysDbId IN (SELECT dbid FROM master.dbo.sysdatabases " +
                                        "WHERE name = @databaseName) AND mo.DisplayName = @tableName " +
                                        "DELETE FROM MetaObject WHERE SysDbId IN (SELECT dbid FROM master.dbo.sysdatabases " +
                                        "WHERE name = @databaseName) AND DisplayName = @tableName";
                                    command.CommandType = CommandType.Text;

                                    command.Parameters.Add("@databaseName", SqlDbType.NVarChar).Value = DbConfiguration.Catalog;
                                    command.Parameters.Add("@tableName", SqlDbType.NVarChar).Value = dtName;

                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (Exception)
                            {
                                // A failed removal is only logged, and the message is still
                                // treated as handled.
                                EventLog.ReportWarning("The attempt to remove metaobject '" + dtName + "' was unsuccessful");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportError(string.Format("Unable to process the NS message (Exception: {0})", ex.ToString()), "UpdateMetaDataMsgSubscriber::OnNSMessage");
            }
        }

        /// <summary>
        /// Returns the parent folder's item.name string, or null when the item has no parent folder
        /// row. The folder Guid and the table's existence come back through the ref arguments. If
        /// the existence check throws, the error is logged and null is returned with tableExists
        /// false, so the caller takes the removal path.
        /// </summary>
        private string ParentFolderName(Guid childGuid, string tableName, ref Guid parentFolderGuid, ref bool tableExists)
        {
            tableExists = false;
            string parentFolderPath = null;

            using (DatabaseContext dbc = DatabaseContext.GetContext())
            {
                ParentFolderGuidRow ir = DataAccessLayer<ItemDataAccessLayer>.Instance.spItemGetParentFolder(childGuid);
                if (ir != null)
                {
                    parentFolderGuid = ir.ParentFolderGuid;
                    parentFolderPath = StringManager.GetString(parentFolderGuid, "item.name");
                }

                //make sure that the table name exists
                try
                {
                    tableExists = DbUtils.TableExists(tableName);
                }
                catch (Exception ex)
                {
                    EventLog.ReportError(string.Format("Failed to determine the name of the parent folder. Exception: {0}", ex.ToString()), "UpdateMetaDataMsgSubscriber::ParentFolderName");
                    return null;
                }

                return parentFolderPath;
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every subscriber instance.
        /// </summary>
        private static object SyncObject = new object();
    }
}
