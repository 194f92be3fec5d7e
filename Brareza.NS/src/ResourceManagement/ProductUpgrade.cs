/*
 * Holds static upgrade steps that run against the admin database to migrate schema records, item
 * data, ownership and server identity from one version to the next. Each method opens its own
 * admin database context, reports progress to the event log and, on any failure, logs the error
 * and rethrows it wrapped in a BrireRenException with the original as the inner exception. The
 * methods share no fields and none calls another, so the order they run in is set entirely by the
 * caller. Several of them also read or write the registry, configuration settings and items, not
 * just SQL.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.NS.ResourceManagement
{
    /// <summary>
    /// This object contains methods that are intended to be run when updating one version of NS to another.
    /// </summary>
    /// <seealso cref="Brareza.NS.Installation.ProductUpgradeController"/>
    [Guid("fd83564d-2ce8-4654-8038-b3ae1e9d7c09")]
    public class ProductUpgrade
    {
        /// <summary>
        /// Create/update the upgrade helper stored procedures
        /// </summary>
        public static void CreateUpgradeHelpers()
        {
            // The config file is read inside the try so a missing or malformed file rolls back the
            // context and surfaces as an BrireRenException.
            XmlDocument xmlDoc = new XmlDocument();
            // This is the only call here that passes true to GetContext. It is also the only
            // method that calls Commit and Rollback explicitly, so the helper objects are kept
            // only when the whole import succeeds.
            using( Brareza.NS.ContextManagement.AdminDatabaseContext dbContext = Brareza.Database.DatabaseContext<Brareza.NS.ContextManagement.AdminDatabaseContext>.GetContext( true ) )
            {
                try
                {
                    // The context's command timeout is set to the configured upgrade timeout
                    // before any helper SQL runs, so the import runs under that limit rather than
                    // the context's default.
                    dbContext.CommandTimeout = Brareza.NS.Configuration.Core.DbUpgradeTimeout;

                    Brareza.NS.Logging.EventLog.ReportVerbose( "Attempting to create upgrade helper objects." );

                    string filename = System.IO.Path.Combine( Brareza.NS.Installation.InstallationHelper.ConfigPath, "CoreDatabaseUpgrade.config" );
                    xmlDoc.Load( filename );

                    // Only sql elements directly under a database root element are selected. A
                    // file with a different root gives an empty node list rather than an error at
                    // this point.
                    XmlNodeList sqlNodes = xmlDoc.SelectNodes( "database/sql" );

                    Brareza.NS.ItemManagement.ItemHelper.ImportSqlNodes( sqlNodes );
                    // Commit is reached only when the import returns without throwing. Any
                    // exception skips it and goes to the rollback in the catch.
                    dbContext.Commit();
                }
                catch( Exception ex )
                {
                    string message = string.Format( "Failed to create upgrade helper objects. [{0}]", ex.Message );
                    // The rollback runs before the error is logged and wrapped, so a partial
                    // import is undone before the failure is reported.
                    dbContext.Rollback();
                    Brareza.NS.Logging.EventLog.ReportError( message );
                    throw new Brareza.NS.Exceptions.BrireRenException( message, ex );
                }
            }
        }

        /// <summary>
        /// Sets the schema version on the database.  This method lets whatever exceptions occur
        /// </summary>
        public static void SetDbSchemaVersion( string version, string build )
        {
            string sql = "";
            try
            {
                // Each call inserts a new DBSchema row rather than updating an existing one, and
                // the row is stamped with the database server's time via GetDate(). Repeated calls
                // therefore leave one row per version set.
                sql = "insert into DBSchema (Version, Build, [Last Updated]) values (@Version, @Build, GetDate())";
                using( Brareza.NS.ContextManagement.AdminDatabaseContext dbContext = Brareza.Database.DatabaseContext<Brareza.NS.ContextManagement.AdminDatabaseContext>.GetContext() )
                {
                    SqlCommand cmd = ( SqlCommand )dbContext.CreateCommand( sql );
                    cmd.Parameters.AddWithValue( "@Version", version );
                    cmd.Parameters.AddWithValue( "@Build", build );
                    cmd.ExecuteNonQuery();
                }
                // The info message is logged only after the context has been disposed, so a
                // failure while executing or disposing goes to the catch and is never reported as
                // a success.
                Brareza.NS.Logging.EventLog.ReportInfo( string.Format( "Set database schema to version {0}, build {1}.", version, build ) );
            }
            catch( Exception ex )
            {
                // Any failure is logged as an error and rethrown wrapped, whether it comes from
                // creating the command, binding the parameters or executing the insert.
                string message = string.Format( "Failed to set the database schema version. [{0}]", ex.Message );
                Brareza.NS.Logging.EventLog.ReportError( message );
                throw new Brareza.NS.Exceptions.BrireRenException( message, ex );
            }
        }

        /// <summary>
        /// Ensures this server has an owner notification server source item. It looks up the item
        /// referenced by the OwnerNSGuid server setting, then creates and registers one if none is
        /// found, or renames an existing one to the host name. Finally it publishes the guid to
        /// configuration and fills the registry SiteCode when that value is missing.
        /// </summary>
        public static void CreateOwnerItem()
        {
            try
            {
                Guid oldOwnerNSGuid = Guid.Empty;
                string nsItemName = string.Empty;
                string siteCode = string.Empty;

                // The setting is joined to Item, so a setting that points at a deleted item
                // returns no row and is handled the same as a missing setting.
                string sql = "select i.Guid, i.Name from [ServerSettingGuids] ssg join Item i on ssg.[Value] = i.Guid where ssg.[Name]='OwnerNSGuid'";
                using( Brareza.NS.ContextManagement.AdminDatabaseContext adminDb = Brareza.Database.DatabaseContext<Brareza.NS.ContextManagement.AdminDatabaseContext>.GetContext() )
                {
                    SqlCommand cmd = ( SqlCommand ) adminDb.CreateCommand( sql );

                    using( SqlDataReader dr = cmd.ExecuteReader() )
                    {
                        // Only the first row is read. If several rows match, the rest are ignored.
                        if( dr.Read() )
                        {
                            oldOwnerNSGuid = dr.GetGuid( 0 );
                            nsItemName = dr.GetString( 1 );
                        }
                    }
                }
                // Guid.Empty here means no owner item was found, which selects the create branch.
                if( oldOwnerNSGuid == Guid.Empty )
                {
                    string registrySiteCode = "";
                    // The key is opened read-only here. A missing key or SiteCode value leaves
                    // registrySiteCode empty, which makes the host name the item name below.
                    using( Microsoft.Win32.RegistryKey settingsKey =
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Brareza\eXpress\Notification Server" ) )
                    {
                        if( settingsKey != null )
                        {
                            object siteObj = settingsKey.GetValue( @"SiteCode" );
                            if( siteObj != null )
                            {
                                registrySiteCode = siteObj.ToString();
                            }
                        }
                    }
                    // The item is created with the guid from Server.OwnerNSGuid. The guid stored
                    // afterwards is read back from ownerItem.Guid after Create.
                    Guid guid = Server.OwnerNSGuid;

                    Brareza.NS.ItemManagement.IItem ownerItem =
                        Brareza.NS.ItemManagement.Item.CreateInstance( typeof( Brareza.NS.ItemManagement.NotificationServerSource ).GUID, guid );
                    // Example: a registry SiteCode of "ABC" gives the item the name "ABC", while
                    // an absent or empty value gives it the host name.
                    ownerItem.Name = !String.IsNullOrEmpty( registrySiteCode ) ? registrySiteCode : Server.HostName;
                    ownerItem.Description = @"The owner notification server source item for " + ownerItem.Name;
                    ownerItem.Create( Brareza.NS.Configuration.Core.ProductGuid );
                    oldOwnerNSGuid = ownerItem.Guid;
                    siteCode = ownerItem.Name;

                    // The stored procedure receives the new item's guid as @Value and the fixed
                    // name "OwnerNSGuid" as @Name.
                    string storedProc = "spSetServerSettingGuids";
                    using( Brareza.NS.ContextManagement.AdminDatabaseContext adminDb = Brareza.Database.DatabaseContext<Brareza.NS.ContextManagement.AdminDatabaseContext>.GetContext() )
                    {
                        SqlCommand cmd = ( SqlCommand ) adminDb.CreateCommand( storedProc );
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        cmd.Parameters.Add( "@Value", System.Data.SqlDbType.UniqueIdentifier ).Value = oldOwnerNSGuid;
                        cmd.Parameters.Add( "@Name", System.Data.SqlDbType.NVarChar ).Value = "OwnerNSGuid";
                        cmd.ExecuteNonQuery();

                        // The same command is reused for the text update. CommandType is switched
                        // back and the procedure's parameters are cleared before the new ones are
                        // added.
                        cmd.CommandType = System.Data.CommandType.Text;
                        // Both parameters hold the same guid, so the new item is recorded as its
                        // own owner.
                        cmd.CommandText = "update Item set OwnerNSGuid=@OwnerNSGuid where Guid=@Guid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add( "@Guid", System.Data.SqlDbType.UniqueIdentifier ).Value = ownerItem.Guid;
                        cmd.Parameters.Add( "@OwnerNSGuid", System.Data.SqlDbType.UniqueIdentifier ).Value = oldOwnerNSGuid;
                        cmd.ExecuteNonQuery();
                    }
                }
                else if( nsItemName != Server.HostName )
                {
                    // Reached only when an owner item exists but its name differs from
                    // Server.HostName. The item is loaded writeable so it can be renamed and
                    // saved.
                    Brareza.NS.ItemManagement.NotificationServerSource oldOwnerItem =
                        Brareza.NS.ItemManagement.Item.GetItem<Brareza.NS.ItemManagement.NotificationServerSource>( oldOwnerNSGuid,
                            Brareza.NS.ItemManagement.ItemLoadFlags.WriteableIgnoreAll );

                    // A failed load is only logged, not thrown, so the method carries on and still
                    // publishes the existing guid below.
                    if( oldOwnerItem != null )
                    {
                        oldOwnerItem.Name = Server.HostName;
                        oldOwnerItem.Description = @"The owner notification server source item for " + oldOwnerItem.Name;
                        oldOwnerItem.Save();
                        siteCode = oldOwnerItem.Name;
                    }
                    else
                    {
                        Brareza.NS.Logging.EventLog.ReportError( String.Format( "Cannot load NS owner item '{0}'. Name of the old NS owner item will not be updated.", oldOwnerNSGuid ) );
                    }
                }

                // This runs on every path that gets this far. It stores the guid in the braced
                // form produced by the "b" format.
                Brareza.NS.Configuration.Core.Settings["OwnerNSGuid"] = oldOwnerNSGuid.ToString( "b" );

                // The key is reopened writable (second argument true) to fill SiteCode. An
                // existing non-empty value is never overwritten, and siteCode is still empty here
                // when the existing owner item already carried the host name.
                using( Microsoft.Win32.RegistryKey settingsKey =
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Brareza\eXpress\Notification Server", true ) )
                {
                    if( settingsKey != null )
                    {
                        object siteObj = settingsKey.GetValue( @"SiteCode" );
                        if( siteObj == null || string.IsNullOrEmpty( siteObj.ToString() ) )
                        {
                            settingsKey.SetValue( @"SiteCode", siteCode );
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                // Registry failures, such as being denied the writable open, also land here and
                // are wrapped the same way as database errors.
                string message = string.Format( "Failed on create an owner item for this NS. [{0}]", ex.Message );
                Brareza.NS.Logging.EventLog.ReportException( message, ex );
                throw new Brareza.NS.Exceptions.BrireRenException( message, ex );
            }
        }

        /// <summary>
        /// Reassigns every stored procedure, user table and view owned by a database user other
        /// than the given owner to that owner. The information_schema user is skipped.
        /// </summary>
        public static void ChangeDatabaseObjectOwnership( string owner )
        {
            string sql = "";
            string userName = "";
            string inClause = "";
            ArrayList userNames = new ArrayList();
            ArrayList objectNames = new ArrayList();
            try
            {
                using( Brareza.NS.ContextManagement.AdminDatabaseContext adminDb = Brareza.Database.DatabaseContext<Brareza.NS.ContextManagement.AdminDatabaseContext>.GetContext() )
                {
                    Brareza.NS.Logging.EventLog.ReportVerbose( string.Format( "Attempting to change all database objects to be owned by '{0}'", owner ) );
                    // sp_helpuser lists the database users, and only its UserName column is used.
                    using( SqlCommand selectUsersCmd = ( SqlCommand ) adminDb.CreateCommand( "EXEC sp_helpuser" ) )
                    {
                        using( SqlDataReader dr = selectUsersCmd.ExecuteReader() )
                        {
                            int userNameOrdinal = dr.GetOrdinal( "UserName" );
                            int atUserIndex = 1;
                            while( dr.Read() )
                            {
                                userName = dr.GetString( userNameOrdinal ).Trim();
                                // The comparison uses the trimmed name and ToLower on both sides,
                                // so a listed "DBO " is treated as the same user as an owner of
                                // "dbo" and is skipped.
                                if( userName.ToLower() != owner.ToLower() && userName.ToLower() != "information_schema" )
                                {
                                    userNames.Add( userName );
                                    // Each kept user appends one numbered parameter with a leading
                                    // comma. After two users, inClause is ", @User1, @User2".
                                    inClause = string.Format( "{0}, @User{1}", inClause, atUserIndex );
                                    atUserIndex++;
                                }
                            }
                        }
                    }

                    if( userNames.Count > 0 )
                    {
                        // The '' before {0} is an empty SQL string literal that absorbs the
                        // leading comma, so two users give IN ('', @User1, @User2). The types P, U
                        // and V select stored procedures, user tables and views.
                        sql =
                            @"
							SELECT so.[name] as 'DBObjectName', su.[name] as 'UserName', so.type as 'Type'
							FROM sysobjects so, sysusers su WHERE so.uid = su.uid
							AND su.[name] IN (''{0})
							AND (type='P' or type='U' or type='V')
						";

                        using( SqlCommand getDBObjectsCmd = ( SqlCommand ) adminDb.CreateCommand() )
                        {
                            getDBObjectsCmd.CommandText = string.Format( sql, inClause );

                            // Numbering starts at 1 and follows the same list order used to build
                            // inClause, so @UserN binds to the Nth name collected above.
                            int atUserIndex = 1;
                            foreach( string name in userNames )
                            {
                                string atUserName = string.Format( "@User{0}", atUserIndex );
                                getDBObjectsCmd.Parameters.AddWithValue( atUserName, name );
                                atUserIndex++;
                            }

                            using( SqlDataReader dr = getDBObjectsCmd.ExecuteReader() )
                            {
                                while( dr.Read() )
                                {
                                    // Builds two-part names as [owner].[object] from the UserName
                                    // and DBObjectName columns, the form passed as @DBObject
                                    // below.
                                    objectNames.Add( string.Format( "[{0}].[{1}]", dr.GetString( 1 ), dr.GetString( 0 ) ) );
                                }
                            }

                            Brareza.NS.Logging.EventLog.ReportVerbose( string.Format( "Found {0} objects in database not owned by '{1}'.", objectNames.Count, owner ) );
                        }

                        // All names are collected and the reader disposed before any ownership
                        // change runs, so no change command executes while the select is still
                        // open.
                        if( objectNames.Count > 0 )
                        {
                            sql = "EXEC sp_changeobjectowner @DBObject, @NewOwner";

                            foreach( string objectName in objectNames )
                            {
                                // Each object has its own try, so a tolerated failure on one
                                // object does not stop the rest of the list.
                                try
                                {
                                    using( SqlCommand changeOwnerCmd = ( SqlCommand ) adminDb.CreateCommand( sql ) )
                                    {
                                        changeOwnerCmd.Parameters.AddWithValue( "@DBObject", objectName );
                                        changeOwnerCmd.Parameters.AddWithValue( "@NewOwner", owner );
                                        changeOwnerCmd.ExecuteNonQuery();
                                        Brareza.NS.Logging.EventLog.ReportInfo( string.Format( "Changing owner for object {0} to '{1}'.", objectName, owner ) );
                                    }
                                }
                                catch( SqlException ex )
                                {
                                    // Only SqlException number 15505 is tolerated and logged as a
                                    // warning. Any other error is rethrown to the outer catch and
                                    // ends the loop, and objects changed before it stay changed.
                                    if( ex.Number != 15505 )
                                    {
                                        throw;
                                    }
                                    Brareza.NS.Logging.EventLog.ReportWarning( string.Format( "Changing owner for object {0} to '{1}' failed due to existing item in the database with that owner.  This is usually a sign that the database has been manually altered and just needs the old item which is not owned by '{1}' to be removed.", objectName, owner ) );
                                }
                            }
                        }
                    }
                    else
                    {
                        Brareza.NS.Logging.EventLog.ReportVerbose( string.Format( "No valid users besides '{0}' found.", owner ) );
                    }
                }
            }
            catch( Exception ex )
            {
                string message = string.Format( "Failed to change all database objects to owner '{0}'. [{1}]", owner, ex.Message );
                Brareza.NS.Logging.EventLog.ReportError( message );
                throw new Brareza.NS.Exceptions.BrireRenException( message, ex );
            }
        }

        /// <summary>
        /// Moves origin and source notification server details out of each item's State XML. The
        /// details are passed to spItemNSSourceInsUpd, and the originNS and sourceNS elements are
        /// removed before the State is written back.
        /// </summary>
        public static void UpgradeItemState()
        {
            // The table check lets this run against a database without an Item table. In that case
            // no select runs, the reader yields no rows and the loop does nothing.
            const string selectStateXml =
                @"if (exists (select 1 from INFORMATION_SCHEMA.[TABLES] where TABLE_NAME='Item'))
						BEGIN
                            SELECT [Guid] FROM [Item] WHERE [State] IS NOT NULL
                        END";
            
            using( Brareza.NS.ContextManagement.AdminDatabaseContext dbContext = Brareza.Database.DatabaseContext<Brareza.NS.ContextManagement.AdminDatabaseContext>.GetContext() )
            {
                dbContext.CommandTimeout = Brareza.NS.Configuration.Core.DbUpgradeTimeout;

                Brareza.NS.Logging.EventLog.ReportVerbose( "Attempting to split out Item Schema." );
                
                try
                {
                    Brareza.NS.Logging.EventLog.ReportVerbose( "Get all items with States to be updated." );

                    IDbCommand selectStateXmlCommand = dbContext.CreateCommand( selectStateXml );
                    IDataReader itemsWithStateReader = selectStateXmlCommand.ExecuteReader();

                    Brareza.Common.GuidCollection itemGuids = new Brareza.Common.GuidCollection();
                    while( itemsWithStateReader.Read() )
                    {
                        Guid itemGuid = itemsWithStateReader.GetGuid( 0 );
                        itemGuids.Add( itemGuid );
                    }

                    // All guids are read and the reader closed before any per-item command is
                    // issued on the same context.
                    itemsWithStateReader.Close();

                    Brareza.NS.Logging.EventLog.ReportVerbose( "Updating all each Item State XML." );

                    IDataParameter itemGuidParameter = null;

                    string selectStateSql = "SELECT [State] FROM [Item] WHERE [Guid] = @Guid";
                    // One select command and its single parameter are built once and reused for
                    // every guid by changing only the parameter's value.
                    IDbCommand selectStateCommand = dbContext.CreateCommand( selectStateSql );
                    itemGuidParameter = dbContext.AddParameter( selectStateCommand, "@Guid", DbType.Guid );

                    foreach( Guid itemGuid in itemGuids )
                    {
                        itemGuidParameter.Value = itemGuid;

                        // "as string" turns a DBNull State into null, so that item is skipped with
                        // a verbose message instead of failing the whole run.
                        string stateXml = selectStateCommand.ExecuteScalar() as string;
                        if( stateXml == null )
                        {
                            Brareza.NS.Logging.EventLog.ReportVerbose( string.Format( "Failed to upgrade Item State Xml for Item with Guid: {0}.", itemGuid.ToString() ) );
                            continue;
                        }

                        XmlDocument stateXmlDoc = new XmlDocument();
                        stateXmlDoc.LoadXml( stateXml );
                        // The root must be an item element. Otherwise itemNode is null, the next
                        // line throws, and the whole upgrade stops through the catch below.
                        XmlNode itemNode = stateXmlDoc.SelectSingleNode( "/item" );

                        XmlNode originNSNode = itemNode.SelectSingleNode( "originNS" );
                        Guid originNSGuid = Guid.Empty;
                        string originNSName = string.Empty;
                        string originNSUrl = string.Empty;
                        if( originNSNode != null )
                        {
                            // Guid.Empty is the fallback passed to the helper, and only a
                            // non-empty result replaces originNSGuid.
                            Guid parsedOriginNSGuid = Brareza.NS.Utilities.XmlUtils.GetXmlNodeGuid( originNSNode, "@guid", Guid.Empty );
                            if( parsedOriginNSGuid != Guid.Empty )
                            {
                                originNSGuid = parsedOriginNSGuid;
                            }

                            originNSName = Brareza.NS.Utilities.XmlUtils.GetXmlNodeText( originNSNode, "@name", string.Empty );
                            originNSUrl = Brareza.NS.Utilities.XmlUtils.GetXmlNodeText( originNSNode, "@url", string.Empty );
                        }

                        XmlNode sourceNSNode = itemNode.SelectSingleNode( "sourceNS" );
                        Guid sourceNSGuid = Guid.Empty;
                        string sourceNSName = string.Empty;
                        string sourceNSUrl = string.Empty;
                        if( sourceNSNode != null )
                        {
                            Guid parsedSourceNSGuid = Brareza.NS.Utilities.XmlUtils.GetXmlNodeGuid( sourceNSNode, "@guid", Guid.Empty );
                            if( parsedSourceNSGuid != Guid.Empty )
                            {
                                sourceNSGuid = parsedSourceNSGuid;
                            }

                            sourceNSName = Brareza.NS.Utilities.XmlUtils.GetXmlNodeText( sourceNSNode, "@name", string.Empty );
                            sourceNSUrl = Brareza.NS.Utilities.XmlUtils.GetXmlNodeText( sourceNSNode, "@url", string.Empty );
                        }

                        // A missing source guid takes all three origin values. For example,
                        // originNS with guid G, name "A" and url "U" and no sourceNS gives a
                        // source of G, "A", "U".
                        if( sourceNSGuid == Guid.Empty && originNSGuid != Guid.Empty )
                        {
                            sourceNSGuid = originNSGuid;
                            sourceNSName = originNSName;
                            sourceNSUrl = originNSUrl;
                        }

                        // Only items with an origin guid are passed to spItemNSSourceInsUpd. Both
                        // elements are removed below either way, so source details on an item
                        // without an origin are not carried into that call.
                        if( originNSGuid != Guid.Empty )
                        {
                            Brareza.NS.DataAccessLayer.DataAccessLayer<Brareza.NS.ItemManagement.DataAccessLayer.ItemDataAccessLayer>.Instance.spItemNSSourceInsUpd(
                                itemGuid,
                                originNSGuid, originNSName, originNSUrl,
                                sourceNSGuid, sourceNSName, sourceNSUrl );
                        }

                        if( originNSNode != null )
                        {
                            itemNode.RemoveChild( originNSNode );
                        }

                        if( sourceNSNode != null )
                        {
                            itemNode.RemoveChild( sourceNSNode );
                        }

                        // The State written back is the item element's OuterXml, so an XML
                        // declaration or anything outside the root element is dropped.
                        string updatedStateXml = itemNode.OuterXml;

                        string updateStateSql = "UPDATE Item SET [State]=@State WHERE Guid=@Guid";

                        // A new update command is created for each item, unlike the select command
                        // above, which is reused.
                        IDbCommand updateStateCommand = dbContext.CreateCommand( updateStateSql );

                        dbContext.AddParameter( updateStateCommand, "Guid", DbType.Guid ).Value = itemGuid;

                        // State is bound explicitly as NText, while Guid goes through the
                        // context's AddParameter helper.
                        SqlParameter stateParam = new SqlParameter( "State", System.Data.SqlDbType.NText );
                        stateParam.Value = updatedStateXml;
                        updateStateCommand.Parameters.Add( stateParam );

                        updateStateCommand.ExecuteNonQuery();
                    }
                }
                catch( Exception ex )
                {
                    // Any failure, including malformed XML in a single item, stops the loop. This
                    // method calls neither Commit nor Rollback, so what happens to the earlier
                    // updates is left to the context.
                    string errorMessage = "Failed to split out Item State to separate table attributes, as appropriate.";
                    Brareza.NS.Logging.EventLog.ReportException( errorMessage, ex );
                    throw new Brareza.NS.Exceptions.BrireRenException( errorMessage, ex );
                }
            }
        }
    }
}
