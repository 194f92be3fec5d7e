using System;
using System.Collections;
using System.Globalization;

using System.Data;
using System.Data.SqlClient;

using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Installation;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	[Obsolete("6.0 reporting will be removed at some future date.")]
    public class MetadataManager : IComparer
	{
	    /// <summary>
        /// Instantiates a new MetadataManager object.
		/// </summary>
#pragma warning disable 1591
        public MetadataManager()
			{
			}

		/// <summary>
		/// Escapes a name so it can be placed between square brackets in SQL.
		/// </summary>
		private static string EscapeIdentifier(string name)
		{
			// Only the closing bracket needs doubling inside [ ]; e.g. a]b becomes a]]b. Null
			// passes through unchanged.
			return name == null ? null : name.Replace("]", "]]");
		}

		/// <summary>
		/// Groups the rows of every table of the data set by object (ObjectKey): each group is an
		/// empty clone of its source table, so ImportRow keeps the column schema, holding every
		/// row of that object.
		/// </summary>
		private static void GroupRowsByObject(DataSet ds, Hashtable groups)
		{
			foreach (DataTable dt in ds.Tables)
			{
				foreach (DataRow row in dt.Rows)
				{
					string key = ObjectKey(row);
					if (!groups.ContainsKey(key))
					{
						groups.Add(key, dt.Clone());
					}
					((DataTable)groups[key]).ImportRow(row);
				}
			}
		}

		/// <summary>
		/// Builds the grouping key of a row from its server name, database id and object id: a
		/// linked-server object's key starts with its bracketed server name, a local one's with an
		/// empty server part, so each distinct triple has its own key.
		/// </summary>
		private static string ObjectKey(DataRow row)
		{
			string server = row["ServerName"] == DBNull.Value ? string.Empty : "[" + EscapeIdentifier(row["ServerName"].ToString()) + "]";
			return server + "." + Convert.ToString(row["DatabaseId"], CultureInfo.InvariantCulture) + "." + Convert.ToString(row["ObjectId"], CultureInfo.InvariantCulture);
		}

		#region MetaObject methods

		/// <summary>
		/// Creates a new MetaObject and loads it's columns from the database
		/// </summary>
		/// <param name="databaseName">
		/// Should be null for the Brareza database
		/// </param>
		public static MetaObject CreateMetaObject(string objectName, string databaseName, string displayName, string description, bool autoAddColumns, string linkedServer)
		{
			SqlCommand dbCommand=null;
			SqlParameter param=null;

			SqlDataAdapter dr = null;
			DataSet ds = null;

			object retval=null;
			int databaseId=0;
			int objectId=0;

			MetaObject metaobject=null;
			MetaObjectColumn column=null;

            BrarezaResourceManager rm;
		    
			try
			{
                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    // A null or empty database name means the configured catalog, so the length
                    // check below never sees null.
                    if (string.IsNullOrEmpty(databaseName))
                        databaseName = DbConfiguration.Catalog;
                    if (string.IsNullOrEmpty(displayName))
                        displayName = objectName;
                    if (description is null)
                        description = string.Empty;
                    //validate parameters
                    if (databaseName.Length > 128)
                    {
                        rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                        throw new BrireRenException(string.Format(rm.GetString("ExceedDB"), objectName));
                    }
                    if (displayName.Length > 255)
                    {
                        rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                        throw new BrireRenException(string.Format(rm.GetString("ExceedDisplayName"), objectName));
                    }
                    if (description.Length > 4000)
                    {
                        rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                        throw new BrireRenException(string.Format(rm.GetString("ExceedDescription"), objectName));
                    }


                    //attempt to retrieve the database id from the database belonging to the pssed in object
                    dbCommand = (SqlCommand)dbContext.CreateCommand();
                    // The database id is always looked up on the same server the object lives on,
                    // local master or the linked server's master.
                    if (string.IsNullOrEmpty(linkedServer))
                        dbCommand.CommandText = "SELECT dbid FROM master.dbo.sysdatabases WHERE name = @dbname";
                    else
                        dbCommand.CommandText = "SELECT dbid FROM [" + EscapeIdentifier(linkedServer) + "].master.dbo.sysdatabases WHERE name = @dbname";
                    param = new SqlParameter("@dbname", SqlDbType.NVarChar);
                    param.Value = databaseName;
                    dbCommand.Parameters.Add(param);
                    retval = dbCommand.ExecuteScalar();
                    // ExecuteScalar returns null when no row matches, which is reported as an
                    // unknown database rather than converted.
                    if (retval is null)
                    {
                        rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                        throw new BrireRenException(string.Format(rm.GetString("NoDB"), databaseName));
                    }
                    databaseId = Convert.ToInt32(retval);

                    //create the meta object
                    metaobject = new MetaObject(objectName);
                    // The ids are set on both the object and its column collection so columns
                    // added below carry the same database and object.
                    metaobject.mDatabaseId = databaseId;
                    metaobject.mColumns.mDatabaseId = databaseId;
                    metaobject.DatabaseName = databaseName;
                    metaobject.ServerName = linkedServer;
                    metaobject.DisplayName = displayName;
                    metaobject.Description = description;
                    metaobject.AutoAddColumns = autoAddColumns;

                    //release the command and param objects
                    dbCommand = null;
                    param = null;
                    retval = null;

                    //attempt to retrieve the id for the passed in name
                    dbCommand = (SqlCommand)dbContext.CreateCommand();
                    // The object id comes from the target database's sysobjects; if several
                    // objects share a name, ExecuteScalar takes the first row.
                    if (metaobject.LocalServer)
                        dbCommand.CommandText = "SELECT id FROM [" + EscapeIdentifier(databaseName) + "].dbo.sysobjects WHERE name = @name";
                    else
                        dbCommand.CommandText = "SELECT id FROM [" + EscapeIdentifier(linkedServer) + "].[" + EscapeIdentifier(databaseName) + "].dbo.sysobjects T1 WHERE name = @name";
                    param = new SqlParameter("@name", SqlDbType.NVarChar);
                    param.Value = objectName;
                    dbCommand.Parameters.Add(param);
                    retval = dbCommand.ExecuteScalar();
                    if (retval is null)
                    {
                        rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                        throw new BrireRenException(string.Format(rm.GetString("NoObject"), objectName, databaseName));
                    }
                    objectId = Convert.ToInt32(retval);
                    metaobject.mObjectId = objectId;
                    metaobject.mColumns.mObjectId = objectId;

                    //create the columns as required
                    if (metaobject.AutoAddColumns == true)
                    {
                        dbCommand = (SqlCommand)dbContext.CreateCommand();
                        if (metaobject.LocalServer)
                            dbCommand.CommandText = "SELECT name FROM [" + EscapeIdentifier(databaseName) + "].dbo.syscolumns WHERE id = @id";
                        else
                            dbCommand.CommandText = "SELECT name FROM [" + EscapeIdentifier(linkedServer) + "].[" + EscapeIdentifier(databaseName) + "].dbo.syscolumns T1 WHERE id = @id";
                        param = new SqlParameter("@id", SqlDbType.Int);
                        param.Value = objectId;
                        dbCommand.Parameters.Add(param);
                        dr = new SqlDataAdapter(dbCommand);
                        ds = new DataSet();
                        dr.Fill(ds);

                        if (ds != null)
                        {
                            // Every column starts with its own name as display name and no key
                            // type; key types must be assigned later.
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                column = metaobject.Columns.Add(row["name"].ToString());

                                column.mObjectId = objectId;
                                column.DisplayName = column.ColumnName;
                                column.mServerName = linkedServer;
                                column.KeyType = Guid.Empty;
                            }
                        }
                    }
                }

			}
			catch (Exception e)
			{
				//failed to retrieve the meta object metadata, throw an exception
                EventLog.ReportError("Failed to create meta object '" + objectName + "'. Exception: " + e.Message, "Metadata::InstallHandler::Configure");
                rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("FailedAddMetaObject"), e);
			}

			return(metaobject);
		}

		/// <summary>
		/// Creates a new MetaObject and loads it's columns from the database
		/// </summary>
		/// <returns>A new MetaObject, with columns loaded.</returns>
		public static MetaObject CreateMetaObject(string objectName, string databaseName, string displayName, string description, bool autoAddColumns)
		{
            try
            {
                return CreateMetaObject(objectName, databaseName, displayName, description, autoAddColumns, null);
            }
            catch (Exception e)
            {
                BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("FailedAddMetaObject"), e);
            }
		}

		/// <summary>
		/// Creates a new MetaObject and loads it's columns from the database
		/// </summary>
		/// <returns>A new MetaObject, with columns loaded.</returns>
		public static MetaObject CreateMetaObject(string objectName, string databaseName, string displayName, bool autoAddColumns)
		{
            string noDescription = "";
            try
            {
                return CreateMetaObject(objectName, databaseName, displayName, noDescription, autoAddColumns, (string)null);
            }
            catch (Exception e)
            {
                BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("FailedAddMetaObject"), e);
            }
		}
        /// <summary>
        /// Creates a new MetaObject and loads it's columns from the database
        /// </summary>
        /// <param name="linkedServer">Name of the linked server to look for the object on.</param>
        /// <returns>A new MetaObject, with columns loaded.</returns>
        public static MetaObject CreateMetaObject(string objectName, string databaseName, string displayName, bool autoAddColumns, string linkedServer)
        {
            string noDescription = "";
            try
            {
                return CreateMetaObject(objectName, databaseName, displayName, noDescription, autoAddColumns, linkedServer);
            }
            catch (Exception e)
            {
                BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("FailedAddMetaObject"), e);
            }
        }

		/// <summary>
		/// Creates a new MetaObject and loads it's columns from the database
		/// </summary>
		/// <returns>A new MetaObject, with columns loaded.</returns>
		public static MetaObject CreateMetaObject(string objectName, string databaseName, bool autoAddColumns)
		{
            string noDescription = "";
            string displayName = "";
            try
            {
                displayName = objectName;
                return CreateMetaObject(objectName, databaseName, displayName, noDescription, autoAddColumns, null);
            }
            catch (Exception e)
            {
                BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("FailedAddMetaObject"), e);
            }
		}

        /// <summary>
        /// Creates a new MetaObject and loads it's columns from the database
        /// </summary>
        /// <param name="linkedServer">Name of the linked server to look for the object on.</param>
        /// <returns>A new MetaObject, with columns loaded.</returns>
        public static MetaObject CreateMetaObject(string objectName, string databaseName, bool autoAddColumns, string linkedServer)
        {
            string noDescription = "";
            string displayName = "";
            try
            {
                displayName = objectName;
                return CreateMetaObject(objectName, databaseName, displayName, noDescription, autoAddColumns, linkedServer);
            }
            catch (Exception e)
            {
                BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("FailedAddMetaObject"), e);
            }
        }

		/// <summary>
		/// Creates a new MetaObject and loads it's columns from the database
		/// </summary>
		/// <returns>A new MetaObject, with columns loaded.</returns>
		public static MetaObject CreateMetaObject(string objectName, bool autoAddColumns)
		{
            string databaseName = "";
            string displayName = "";
            string noDescription = "";
            try
            {
                databaseName = DbConfiguration.Catalog;
                displayName = objectName;
                return CreateMetaObject(objectName, databaseName, displayName, noDescription, autoAddColumns, (string)null);
            }
            catch (Exception e)
            {
                BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("FailedAddMetaObject"), e);
            }
		}
        /// <summary>
        /// Creates a new MetaObject and loads it's columns from the database
        /// </summary>
        /// <param name="linkedServer">Name of the linked server to look for the object on.</param>
        /// <returns>A new MetaObject, with columns loaded.</returns>
        public static MetaObject CreateMetaObject(string objectName, bool autoAddColumns, string linkedServer)
        {
            string databaseName = "";
            string displayName = "";
            string noDescription = "";
            try
            {
                databaseName = DbConfiguration.Catalog;
                displayName = objectName;
                return CreateMetaObject(objectName, databaseName, displayName, noDescription, autoAddColumns, linkedServer);
            }
            catch (Exception e)
            {
                BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("FailedAddMetaObject"), e);
            }
        }
        /// <summary>
        /// Saves the changes made to a MetaObject
        /// </summary>
        /// <param name="metaobject">A meta object to save</param>
        public static void Save(MetaObject metaobject)
        {
            if (metaobject != null)
                metaobject.Save();
        }

		/// <summary>
		/// Checks for the existance of the passed in meta object
		/// </summary>
		/// <param name="metaobject">A meta object to check for existance</param>
		/// <returns>True/False</returns>
		public static bool Exists(MetaObject metaobject)
		{
			// No null guard here; a null argument throws NullReferenceException, unlike Save and
			// Delete.
			return metaobject.Exists();
		}

		/// <summary>
		/// Returns a MetaObject object that matches the passed in objectName and databaseName values or null if not found
		/// </summary>
		public static MetaObject Get(string objectName, string databaseName)
		{
            return Get(objectName, databaseName, null);

		}

        /// <summary>
        /// Returns a MetaObject object that matches the passed in objectName and databaseName values or null if not found
        /// </summary>
        public static MetaObject Get(string objectName, string databaseName, string serverName)
		{
            SqlCommand dbCommand = null;
            SqlParameter param = null;
            DataSet ds = null;
            SqlDataAdapter dr = null;


            GetErrors retval = GetErrors.Success;
            MetaObject metaobject = null;
		    BrarezaResourceManager rm = null;

            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                try
                {
                    rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                    dbCommand = (SqlCommand)dbContext.CreateCommand();
				
                    #region Trim squarebrackets
                    // One pair of surrounding brackets is stripped so "[dbo]" and "dbo" resolve
                    // alike; inner escaped brackets are left as they are.
                    if (objectName.StartsWith("[") && objectName.EndsWith("]"))
                        objectName = objectName.Substring(1, objectName.Length - 2);
                    if (databaseName.StartsWith("[") && databaseName.EndsWith("]"))
                        databaseName = databaseName.Substring(1, databaseName.Length - 2);
                    if (serverName is not null)
                    {
                        if (serverName.StartsWith("[") && serverName.EndsWith("]"))
                            serverName = serverName.Substring(1, serverName.Length - 2);

                    }
                    #endregion

                    // A blank object name returns null without querying; a blank database name
                    // falls back to the configured catalog.
                    if (objectName.Trim().Length == 0)
                        return (null);
                    if (databaseName.Trim().Length == 0)
                        databaseName = DbConfiguration.Catalog;


                    dbCommand.CommandText = "spMetaObjectGetByName";
                    dbCommand.CommandType = CommandType.StoredProcedure;

                    param = new SqlParameter("@objectname", SqlDbType.NVarChar);
                    param.Value = objectName;
                    dbCommand.Parameters.Add(param);

                    param = new SqlParameter("@databasename", SqlDbType.NVarChar);
                    param.Value = databaseName;
                    dbCommand.Parameters.Add(param);

                    param = new SqlParameter("@servername", SqlDbType.NVarChar);
                    param.Value = serverName;
                    dbCommand.Parameters.Add(param);

                    param = new SqlParameter("@retval", SqlDbType.Int);
                    param.Direction = ParameterDirection.ReturnValue;
                    dbCommand.Parameters.Add(param);

                    dr = new SqlDataAdapter(dbCommand);
                    ds = new DataSet();
                    dr.Fill(ds);

                    // The procedure's return code is read only after Fill, since output and return
                    // values are filled once the results are consumed.
                    retval = (GetErrors)param.Value;

                    // Any code other than the four error codes is treated as success.
                    switch (retval)
                    {
                        case GetErrors.Unknown:
                            throw new BrireRenException(rm.GetString("GetUnknown"));
                        case GetErrors.InvalidDatabase:
                            throw new BrireRenException(string.Format(rm.GetString("GetInvalidDatabase"), databaseName));
                        case GetErrors.InvalidObject:
                            throw new BrireRenException(string.Format(rm.GetString("GetInvalidObject"), objectName, databaseName));
                        case GetErrors.NotFound:
                            throw new BrireRenException(string.Format(rm.GetString("GetNotFound"), objectName));
                        default:
                            // A success code with no result rows still yields null, not an empty
                            // object.
                            metaobject = new MetaObject("");

                            if (ds.Tables[0] is null)
                                return (null);
                            else if (ds.Tables[0].Rows.Count > 0)
                                metaobject.FromDataTable(ds.Tables[0]);
                            else
                                return (null);
                            break;

                    }
                }
                catch (Exception e)
                {
                    throw new BrireRenException(rm.GetString("FailedGet"), e);
                }
            }
            return(metaobject);
		}

		/// <summary>
		/// Returns a MetaObject with the matching objectId and databaseId values, null if not found
		/// </summary>
		public static MetaObject Get(int objectId, int databaseId)
		{
		    return Get(objectId, databaseId, null);
		}

        /// <summary>
        /// Returns a MetaObject with the matching objectId and databaseId values, null if not found
        /// </summary>
        public static MetaObject Get(int objectId, int databaseId, string servername)
        {
            SqlCommand dbCommand = null;
            SqlParameter param = null;
            DataSet ds = null;
            SqlDataAdapter dr = null;

            MetaObject metaobject = null;
            GetErrors retval = GetErrors.Success;
		    BrarezaResourceManager rm = null;

            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                try
                {
                    rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                    dbCommand = (SqlCommand)dbContext.CreateCommand();

                    dbCommand.CommandText = "spMetaObjectGetById";
                    dbCommand.CommandType = CommandType.StoredProcedure;

                    param = new SqlParameter("@objectid", SqlDbType.Int);
                    param.Value = objectId;
                    dbCommand.Parameters.Add(param);

                    // databaseId is sent as SmallInt, so ids outside -32768..32767 fail when the
                    // command runs.
                    param = new SqlParameter("@databaseid", SqlDbType.SmallInt);
                    param.Value = databaseId;
                    dbCommand.Parameters.Add(param);

                    param = new SqlParameter("@servername", SqlDbType.NVarChar);
                    param.Value = servername;
                    dbCommand.Parameters.Add(param);

                    param = new SqlParameter("@retval", SqlDbType.Int);
                    param.Direction = ParameterDirection.ReturnValue;
                    dbCommand.Parameters.Add(param);

                    dr = new SqlDataAdapter(dbCommand);
                    ds = new DataSet();
                    dr.Fill(ds);

                    retval = (GetErrors)param.Value;

                    switch (retval)
                    {
                        case GetErrors.Unknown:
                            throw new BrireRenException(rm.GetString("GetUnknown"));
                        case GetErrors.InvalidDatabase:
                            throw new BrireRenException(string.Format(rm.GetString("GetInvalidDatabase"), databaseId.ToString()));
                        case GetErrors.InvalidObject:
                            throw new BrireRenException(string.Format(rm.GetString("GetInvalidObject"), objectId.ToString(), databaseId.ToString()));
                        case GetErrors.NotFound:
                            throw new BrireRenException(string.Format(rm.GetString("GetNotFound"), objectId.ToString()));
                        default:
                            metaobject = new MetaObject("");

                            if (ds.Tables[0] is null)
                                return (null);
                            else if (ds.Tables[0].Rows.Count > 0)
                                metaobject.FromDataTable(ds.Tables[0]);
                            else
                                return (null);
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw new BrireRenException(rm.GetString("FailedGet"), e);
                }

            }

            return (metaobject);
        }

		/// <summary>
		/// Returns a MetaObject with a matching objectName, looking in the Brareza
		/// </summary>
		public static MetaObject Get(string objectName)
		{
			return (MetadataManager.Get(objectName, DbConfiguration.Catalog));
		}

		/// <summary>
		/// Returns all of the tables and views in the database (including columns)
		/// </summary>
		public static MetaObject[] GetAll()
		{
			MetaObject[] retval=null;
			
			SqlCommand dbCommand=null;
			DataSet ds=null;
			DataSet staticSource=null;
			DataSet mappingsSource=null;
			SqlDataAdapter backupDataAdapter = null;
			string sql="";
			string sqlTemp="";
			bool first=true;
		    BrarezaResourceManager rm;

			MetaObject metaobject=null;
			Hashtable table = null;
			ArrayList metaObjectList=null;

			string subQuery = "";

            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {

                try
                {

                    //Get all the server names we have to retrieve tables from.
                    dbCommand = (SqlCommand)dbContext.CreateCommand();

                    staticSource = new DataSet();

                    // One row per distinct server in MetaObject, with a NULL row standing for the
                    // local server.
                    dbCommand.CommandText = "SELECT DISTINCT SysSrvName FROM MetaObject";
                    backupDataAdapter = new SqlDataAdapter(dbCommand);
                    backupDataAdapter.Fill(staticSource);

                    backupDataAdapter = null;
                    dbCommand = null;


                    dbCommand = (SqlCommand)dbContext.CreateCommand();

                    first = true;

                    #region create the command to retrieve all the distinct databases on all the servers
                    // Builds one UNION of sysdatabases lookups, one arm per server, limited to
                    // databases that MetaObject refers to on that server; text reaches SQL either
                    // bracket-escaped or with single quotes doubled.
                    foreach (DataRow row in staticSource.Tables[0].Rows)
                    {
                        if (first == false)
                        {
                            dbCommand.CommandText += " UNION ";
                        }
                        if (row["SysSrvName"] == DBNull.Value)
                            dbCommand.CommandText += "SELECT NULL AS ServerName, name, dbid FROM master.dbo.sysdatabases WHERE dbid IN (SELECT SysDbId FROM MetaObject WHERE SysSrvName IS NULL)";
                        else
                        {
                            // The server name is emitted as a quoted literal with ' doubled, e.g.
                            // O'Hare becomes 'O''Hare', and reused both as the ServerName column
                            // value and in the WHERE filter.
                            string temp = "'" + row["SysSrvName"].ToString().Replace("'", "''") + "'";
                            dbCommand.CommandText += "SELECT " + temp + " AS ServerName, name, dbid FROM [" + EscapeIdentifier(row["SysSrvName"].ToString()) + "].master.dbo.sysdatabases WHERE dbid IN (SELECT SysDbId FROM MetaObject WHERE SysSrvName = " + temp + ")";
                        }
                        first = false;
                    }
                    #endregion



                    staticSource = new DataSet();
                    // With no MetaObject rows the command text stays empty and is never executed,
                    // leaving staticSource with no tables.
                    if (!string.IsNullOrEmpty(dbCommand.CommandText))
                    {
                        backupDataAdapter = new SqlDataAdapter(dbCommand);
                        backupDataAdapter.Fill(staticSource);
                    }
                    backupDataAdapter = null;
                    dbCommand = null;

                    //Now that we have all the server/database combinations we can cycle through them, retrieving all the objects
                    //for each database and adding in the server name.

                    sqlTemp = "SELECT " +
                        "MetaObject.SysDbId AS DatabaseId, " +
                        "MetaObject.SysSrvName AS ServerName, " +
                        "T1.name AS DatabaseName, " +
                        "MetaObject.SysObjectId AS ObjectId, " +
                        "T2.name AS ObjectName, " +
                        "MetaObject.DisplayName AS ObjectDisplayName, " +
                        "MetaObject.Description AS ObjectDescription, " +
                        "MetaObject.Category AS ObjectCategory, " +
                        "MetaObjectColumn.SysColumnId AS ColumnId, " +
                        "MetaObjectColumn.DisplayName AS ColumnDisplayName, " +
                        "MetaObjectColumn.KeyType AS ColumnKeyType " +
                        "FROM MetaObject " +
                        "INNER JOIN {2}master.dbo.sysdatabases T1 ON MetaObject.SysDbId = T1.dbid " +
                        "LEFT OUTER JOIN MetaObjectColumn ON MetaObject.SysObjectId = MetaObjectColumn.SysObjectId " +
                        "INNER JOIN {2}{0}.dbo.sysobjects T2 ON MetaObject.SysObjectId = T2.id " +
                        "WHERE MetaObject.SysDbId = {1}";

                    sql = "";

                    first = true;

                    // Guards the empty case from line 609, where the DataSet has no tables to
                    // index.
                    if (staticSource.Tables.Count > 0)
                    {

                        #region create the command string for all the tables in a database on a server
                        foreach (DataRow row in staticSource.Tables[0].Rows)
                        {
                            // A separator is added only after something was appended; a solo run
                            // resets first so the next appended subquery starts without a leading
                            // " ; ".
                            if (first == false)
                                sql += " ; ";

                            if (row["ServerName"] == DBNull.Value)
                                subQuery = string.Format(sqlTemp, "[" + EscapeIdentifier(row["name"].ToString()) + "]", row["dbid"].ToString(), "");
                            else
                                subQuery = string.Format(sqlTemp, "[" + EscapeIdentifier(row["name"].ToString()) + "]", row["dbid"].ToString(), "[" + EscapeIdentifier(row["ServerName"].ToString()) + "].");

                            // The running batch plus the next subquery is capped below 4000
                            // characters; a subquery that would cross it runs alone as its own
                            // command while the batch already built keeps growing, so batched and
                            // solo results can arrive in either order.
                            if (subQuery.Length + sql.Length >= 4000)
                            {
                                //subQuery is too big to go inside current SQL statement.  It's probably big enough to be the entire SQL statement
                                //or at least close to the max size of one, so we will execute the current query, store in data set.
                                if (ds == null)
                                    ds = new DataSet();
                                mappingsSource = new DataSet();

                                dbCommand = (SqlCommand)dbContext.CreateCommand();
                                dbCommand.CommandText = subQuery;
                                backupDataAdapter = new SqlDataAdapter(dbCommand);
                                backupDataAdapter.Fill(mappingsSource);

                                foreach (DataTable table1 in mappingsSource.Tables)
                                {
                                    // Each result table is renamed to a fresh GUID before copying
                                    // because DataSet.Tables.Add rejects a second table with a
                                    // name already in the set, and every fill names its first
                                    // table "Table".
                                    table1.TableName = Guid.NewGuid().ToString("B");
                                    ds.Tables.Add(table1.Copy());

                                }
                                first = true;
                            }
                            else
                            {
                                sql += subQuery;
                                first = false;
                            }

                        }

                        #endregion
                    }

                    if (!string.IsNullOrEmpty(sql))
                    {
                        dbCommand = (SqlCommand)dbContext.CreateCommand();
                        if (ds == null)
                            ds = new DataSet();

                        dbCommand.CommandText = sql;
                        backupDataAdapter = new SqlDataAdapter(dbCommand);

                        mappingsSource = new DataSet();
                        backupDataAdapter.Fill(mappingsSource);
                        foreach (DataTable table1 in mappingsSource.Tables)
                        {
                            // These copies keep their fill names, which differ ("Table", "Table1",
                            // ...) within one fill; a solo table renamed to a GUID earlier never
                            // clashes with them.
                            ds.Tables.Add(table1.Copy());
                        }

                        backupDataAdapter = null;
                        dbCommand = null;

                        metaObjectList = new ArrayList();
                        table = new Hashtable();

                        //this is where we combine the various rows together into a set of meta objects
                        GroupRowsByObject(ds, table);

                        //now we cycle through the consolidated rows creating a workable meta object out of them
                        foreach (DictionaryEntry row in table)
                        {
                            metaobject = new MetaObject("");
                            metaobject.FromDataTable((DataTable)row.Value);
                            metaObjectList.Add(metaobject);
                        }
                    }

                    //transform list into an array
                    if (metaObjectList != null)
                        retval = (MetaObject[])metaObjectList.ToArray(typeof(MetaObject));
                    else
                        retval = null;
                }
                catch (Exception e)
                {
                    rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                    // The message key is empty, so the resource lookup text depends on what the
                    // resource manager returns for "".
                    throw new BrireRenException(rm.GetString(""), e);
                }
            }

            return(retval);

		}

        /// <summary>
        /// Returns all of the tables and views that have a DataTableName
        /// </summary>
        public static MetaObject[] GetDataClassObjects()
        {
            MetaObject[] retval = null;

            SqlCommand dbCommand = null;
            DataSet ds = null;
            DataSet table = null;
            SqlDataAdapter dr = null;
            string sql = "";

            MetaObject metaobject = null;
            Hashtable metaObjects = null;
            ArrayList metaObjectList = null;

            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                try
                {

                    // Every row is given a NULL ServerName, so only local objects are returned and
                    // all keys below have an empty server part.
                    sql = "SELECT " +
                          "MetaObject.SysDbId AS DatabaseId, " +
                          "T1.name AS DatabaseName, " +
                          "MetaObject.SysObjectId AS ObjectId, " +
                          "T2.name AS ObjectName, " +
                          "NULL AS ServerName, " +
                          "MetaObject.DisplayName AS ObjectDisplayName, " +
                          "MetaObject.Description AS ObjectDescription, " +
                          "MetaObject.Category AS ObjectCategory, " +
                          "MetaObjectColumn.SysColumnId AS ColumnId, " +
                          "MetaObjectColumn.DisplayName AS ColumnDisplayName, " +
                          "MetaObjectColumn.KeyType AS ColumnKeyType " +
                          "FROM MetaObject " +
                          "INNER JOIN master.dbo.sysdatabases T1 ON MetaObject.SysDbId = T1.dbid " +
                          "LEFT OUTER JOIN MetaObjectColumn ON MetaObject.SysObjectId = MetaObjectColumn.SysObjectId " +
                          "INNER JOIN sysobjects T2 ON MetaObject.SysObjectId = T2.id " +
                          "INNER JOIN DataClass T3 ON T2.name = T3.DataTableName";


                    table = new DataSet();
                    dbCommand = (SqlCommand)dbContext.CreateCommand();
                    dbCommand.CommandText = sql;
                    dr = new SqlDataAdapter(dbCommand);
                    ds = new DataSet();
                    dr.Fill(table);
                    foreach (DataTable t in table.Tables)
                    {
                        // Renamed to a GUID for the same reason as in GetAll: avoiding a duplicate
                        // table name on Add.
                        t.TableName = Guid.NewGuid().ToString("B");
                        ds.Tables.Add(t.Copy());

                    }

                    dr = null;
                    dbCommand = null;

                    metaObjectList = new ArrayList();
                    metaObjects = new Hashtable();

                    //this is where we combine the various rows together into a set of meta objects
                    GroupRowsByObject(ds, metaObjects);

                    //now we cycle through the consolidated rows creating a workable meta object out of them
                    foreach (DictionaryEntry row in metaObjects)
                    {
                        metaobject = new MetaObject("");
                        metaobject.FromDataTable((DataTable)row.Value);
                        metaObjectList.Add(metaobject);
                    }

                    //transform list into an array
                    if (metaObjectList != null)
                        retval = (MetaObject[])metaObjectList.ToArray(typeof(MetaObject));
                    else
                        retval = null;
                }
                catch (Exception e)
                {
                    BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                    throw new BrireRenException(rm.GetString(""), e);
                }
            }

            return (retval);

        }

		/// <summary>
		/// Returns all of the tables and views in the database (excluding columns)
		/// </summary>
		public static MetaObject[] GetTables(bool sort)
		{
			MetaObject[] retval=null;

			SqlCommand dbCommand=null;
			DataSet ds=null;
			DataSet staticSource=null;
			DataSet mappingsSource=null;
			SqlDataAdapter staticDataAdapter=null;
			SqlDataAdapter backupDataAdapter=null;
			string sql="";
			string sqlTemp="";
			bool first=true;

			MetaObject metaobject=null;
			Hashtable table = null;
			ArrayList metaObjectList=null;

			string subQuery = "";

            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {

                try
                {

                    //Get all the server names we have to retrieve tables from.
                    dbCommand = (SqlCommand)dbContext.CreateCommand();

                    staticSource = new DataSet();

                    dbCommand.CommandText = "SELECT DISTINCT SysSrvName FROM MetaObject";
                    staticDataAdapter = new SqlDataAdapter(dbCommand);
                    staticDataAdapter.Fill(staticSource);

                    staticDataAdapter = null;
                    dbCommand = null;


                    dbCommand = (SqlCommand)dbContext.CreateCommand();

                    first = true;

                    #region create the command to retrieve all the distinct databases on all the servers
                    foreach (DataRow row in staticSource.Tables[0].Rows)
                    {
                        if (first == false)
                        {
                            dbCommand.CommandText += " UNION ";
                        }
                        if (row["SysSrvName"] == DBNull.Value)
                            dbCommand.CommandText += "SELECT NULL AS ServerName, name, dbid FROM master.dbo.sysdatabases WHERE dbid IN (SELECT SysDbId FROM MetaObject WHERE SysSrvName IS NULL)";
                        else
                            dbCommand.CommandText += "SELECT '" + row["SysSrvName"].ToString().Replace("'", "''") + "' AS ServerName, name, dbid FROM [" + EscapeIdentifier(row["SysSrvName"].ToString()) + "].master.dbo.sysdatabases WHERE dbid IN (SELECT SysDbId FROM MetaObject WHERE SysSrvName = '" + row["SysSrvName"].ToString().Replace("'", "''") + "')";

                        first = false;
                    }
                    #endregion



                    staticSource = new DataSet();
                    if (!string.IsNullOrEmpty(dbCommand.CommandText))
                    {
                        staticDataAdapter = new SqlDataAdapter(dbCommand);
                        staticDataAdapter.Fill(staticSource);
                    }
                    staticDataAdapter = null;
                    dbCommand = null;

                    //Now that we have all the server/database combinations we can cycle through them, retrieving all the objects
                    //for each database and adding in the server name.

                    sqlTemp = "SELECT " +
                              "MetaObject.SysDbId AS DatabaseId, " +
                              "T1.name AS DatabaseName, " +
                              "MetaObject.SysObjectId AS ObjectId, " +
                              "T2.name AS ObjectName, " +
                              "MetaObject.SysSrvName AS ServerName, " +
                              "MetaObject.DisplayName AS ObjectDisplayName, " +
                              "MetaObject.Description AS ObjectDescription, " +
                              "MetaObject.Category AS ObjectCategory " +
                              "FROM MetaObject " +
                              "INNER JOIN {2}master.dbo.sysdatabases T1 ON MetaObject.SysDbId = T1.dbid " +
                              "INNER JOIN {2}{0}.dbo.sysobjects T2 ON MetaObject.SysObjectId = T2.id " +
                              "WHERE MetaObject.SysDbId = {1}";

                    sql = string.Empty;

                    first = true;

                    if (staticSource.Tables.Count > 0)
                    {

                        #region create the command string for all the tables in a database on a server
                        foreach (DataRow row in staticSource.Tables[0].Rows)
                        {
                            if (first == false)
                                sql += " ; ";

                            if (row["ServerName"] == DBNull.Value)
                                subQuery = string.Format(sqlTemp, "[" + EscapeIdentifier(row["name"].ToString()) + "]", row["dbid"].ToString(), "");
                            else
                                subQuery = string.Format(sqlTemp, "[" + EscapeIdentifier(row["name"].ToString()) + "]", row["dbid"].ToString(), "[" + EscapeIdentifier(row["ServerName"].ToString()) + "].");

                            // Same 4000-character batching rule as GetAll.
                            if (subQuery.Length + sql.Length >= 4000)
                            {
                                //subQuery is too big to go inside current SQL statement.  It's probably big enough to be the entire SQL statement
                                //or at least close to the max size of one, so we will execute the current query, store in data set.
                                if (ds == null)
                                    ds = new DataSet();
                                mappingsSource = new DataSet();

                                dbCommand = (SqlCommand)dbContext.CreateCommand();
                                dbCommand.CommandText = subQuery;
                                backupDataAdapter = new SqlDataAdapter(dbCommand);
                                backupDataAdapter.Fill(mappingsSource);

                                foreach (DataTable table1 in mappingsSource.Tables)
                                {
                                    table1.TableName = Guid.NewGuid().ToString("B");
                                    ds.Tables.Add(table1.Copy());

                                }
                                first = true;
                            }
                            else
                            {
                                sql += subQuery;
                                first = false;
                            }

                        }

                        #endregion
                    }

                    if (!string.IsNullOrEmpty(sql))
                    {
                        dbCommand = (SqlCommand)dbContext.CreateCommand();
                        if (ds == null)
                            ds = new DataSet();

                        dbCommand.CommandText = sql;
                        staticDataAdapter = new SqlDataAdapter(dbCommand);

                        mappingsSource = new DataSet();
                        staticDataAdapter.Fill(mappingsSource);
                        foreach (DataTable table1 in mappingsSource.Tables)
                        {
                            ds.Tables.Add(table1.Copy());
                        }

                        staticDataAdapter = null;
                        dbCommand = null;

                        metaObjectList = new ArrayList();
                        table = new Hashtable();

                        //this is where we combine the various rows together into a set of meta objects
                        GroupRowsByObject(ds, table);


                        //now we cycle through the consolidated rows creating a workable meta object out of them
                        foreach (DictionaryEntry row in table)
                        {
                            metaobject = new MetaObject("");
                            metaobject.FromDataTable((DataTable)row.Value);
                            metaObjectList.Add(metaobject);
                        }
                    }

                    // Sorting uses this class's Compare, an ordinal-by-culture comparison of
                    // ObjectName; without sort the order follows Hashtable enumeration and is
                    // unspecified.
                    if (sort && metaObjectList != null)
                    {
                        metaObjectList.Sort(new MetadataManager());
                    }

                    //transform list into an array
                    if (metaObjectList != null)
                        retval = (MetaObject[])metaObjectList.ToArray(typeof(MetaObject));
                    else
                        retval = null;
                }

                catch (Exception e)
                {
                    BrarezaResourceManager rm = new BrarezaResourceManager(typeof(MetaObjectResources));

                    throw new BrireRenException(rm.GetString(""), e);
                }

            }

            return (retval);
		}

		/// <summary>
		/// Returns all of the tables and views in the database (excluding columns)
		/// </summary>
		public static MetaObject[] GetTables()
		{
		    bool sort = false;
			return(MetadataManager.GetTables(sort));

		}

		/// <summary>
		/// Returns a collection of objects based on the passed in category/guid
		/// </summary>
		/// <param name="category">The category to get objects from</param>
		/// <returns>A list of meta objects</returns>
		public static MetaObject[] GetByCategory(Guid category)
		{
			try
			{
				MetaObject[] objs = null;
				MetaObject[] retval= null;
				ArrayList returnval = new ArrayList();

				// Filters in memory over the unsorted, column-free table list; GetTables returning
				// null yields an empty array here.
				objs = MetadataManager.GetTables();
				if (objs != null)
				{
					foreach (MetaObject item in objs)
					{
						if (item.Category == category)
						{
							returnval.Add(item);
						}
					}
				}

				retval = (MetaObject[])returnval.ToArray(typeof(MetaObject));
				return (retval);
			}
			catch (Exception e)
			{
				throw new BrireRenException("Failed to get objects by category", e);
			}

		}
		
		/// <summary>
		/// Deletes a MetaObject
		/// </summary>
		public static void Delete(MetaObject metaobject)
		{
			if (metaobject != null)
			{
				metaobject.Delete();
			}

		}
		
		/// <summary>
		/// Returns a MetaObject that was set up via Xml
		/// </summary>
		/// <param name="xml">XML data that should be parsed into a meta object</param>
		/// <returns>A new meta object</returns>
		public static MetaObject ObjectFromXml(string xml)
		{
			MetaObject returnval = new MetaObject("");
			returnval.FromXml(xml);
			return(returnval);
		}

		#endregion
		#region Key Type Methods
		/// <summary>
		/// Creates a new empty meta object key type
		/// </summary>
		/// <param name="name">The name of the key type to create</param>
		/// <returns>The newly created key type object</returns>
		public static MetaObjectKeyType CreateKeyTypeObject(string name)
		{
			MetaObjectKeyType returnval = null;
			try
			{
				returnval = new MetaObjectKeyType(name);
				return(returnval);
			}
			catch (Exception e)
			{
                EventLog.ReportException("Failed to create meta object key type '" + name + "'", e);
			    throw;
			  
			}

		}
		
		/// <summary>
		/// Get a list of meta object key types
		/// </summary>
		/// <returns>A MetaObjectKeyTypeList object containing all the keyt types</returns>
		public static MetaObjectKeyTypeList GetMetaObjectKeyTypes()
		{
			SqlCommand dbCommand=null;
			SqlDataAdapter dr=null;
			DataSet ds=null;

			MetaObjectKeyType keytype=null;
			MetaObjectKeyTypeList keytypes=null;

            BrarezaResourceManager rm = null;
			
			try
			{
			    using (DatabaseContext dbContext = DatabaseContext.GetContext())
			    {
			        dbCommand = (SqlCommand)dbContext.CreateCommand();

			        dbCommand.CommandText = "SELECT KeyType, Name, Description FROM MetaObjectKeyTypes";
			        dbCommand.CommandType = CommandType.Text;
			        dr = new SqlDataAdapter(dbCommand);
			        ds = new DataSet();
			        dr.Fill(ds);

			        keytypes = new MetaObjectKeyTypeList();

			        foreach (DataRow row in ds.Tables[0].Rows)
			        {
			            keytype = keytypes.Add(row["Name"].ToString());
			            // KeyType is parsed from its string form; a row whose value is not a GUID
			            // fails the whole list.
			            keytype.mId = new Guid(row["KeyType"].ToString());
			            keytype.Description = row["Description"].ToString();
			        }
			    }
			}
			catch (Exception e)
			{
				EventLog.ReportError("Failed to retrieve meta object key types. Exception: " + e.Message, "MetadataManager::CreateCategoryObject");
                rm = new BrarezaResourceManager(typeof(MetaObjectResources));
                throw new BrireRenException(rm.GetString("BadKeyTypeRetrieval"), e);
			}
			finally
			{
				dbCommand = null;
				dr = null;
				ds = null;
			}
			return(keytypes);

		}
		
		/// <summary>
		/// Saves a MetaObjectKeyType to the database.
		/// </summary>
		/// <param name="keytype">The keytype to save</param>
		public static void Save(MetaObjectKeyType keytype)
		{
			keytype.Save();

		}
		
		/// <summary>
		/// Deletes the passed in MetaObjectKeyType from the database
		/// </summary>
		/// <param name="metaobjectkeytype">The keytype to delete</param>
		public static void Delete(MetaObjectKeyType metaobjectkeytype)
		{
			if (!(metaobjectkeytype is null))
			{
				metaobjectkeytype.Delete();
			}
		}
		#endregion

		#region Column methods

		/// <summary>
		/// Saves a MetaObjectColumn
		/// </summary>
		/// <param name="column">The column to save</param>
		public static void Save(MetaObjectColumn column)
		{
			column.Save();

		}
		#endregion

		#region Category methods

		/// <summary>
		/// Deletes a category from the database
		/// </summary>
		/// <param name="category">The category to delete</param>
		public static void Delete(MetaObjectCategory category)
		{
			if(!(category is null))
			{
				category.Delete();
			}

		}
		
		/// <summary>
		/// Saves a MetaObjectCategory
		/// </summary>
		/// <param name="category">The category to save</param>
		public static void Save(MetaObjectCategory category)
		{
			category.Save();
		}
		
		/// <summary>
		/// Get a list of categories
		/// </summary>
		/// <returns>A list of MetaObjectCategory objects</returns>
		public static MetaObjectCategoryList GetMetaObjectCategories()
		{
			SqlCommand dbCommand=null;
			SqlDataAdapter dr=null;
			DataSet ds=null;
			MetaObjectCategory category=null;
			MetaObjectCategoryList categories=null;
            BrarezaResourceManager rm = null;

		    using (DatabaseContext dbContext = DatabaseContext.GetContext())
		    {
		        try
		        {

		            dbCommand = (SqlCommand)dbContext.CreateCommand();
		            // Names and descriptions come from StringCache for the current culture when
		            // present, otherwise from the category row itself.
		            dbCommand.CommandText = @"SELECT Category,  
						ISNULL((select String from StringCache where StringRef='item.name' 
						and Culture=@culture and BaseGuid=Category), Name) as 'Name', 
						ISNULL((select String from StringCache where StringRef='item.description' 
						and Culture=@culture and BaseGuid=Category), Description) as 'Description'
						FROM MetaObjectCategory";
		            SqlParameter cultureParam = new SqlParameter("@culture", SqlDbType.NVarChar);
		            // Only the exact culture name is matched, e.g. "de-DE" does not fall back to
		            // "de".
		            cultureParam.Value = System.Globalization.CultureInfo.CurrentCulture.Name;
		            dbCommand.Parameters.Add(cultureParam);
		            dbCommand.CommandType = CommandType.Text;
		            dr = new SqlDataAdapter(dbCommand);
		            ds = new DataSet();
		            dr.Fill(ds);

		            categories = new MetaObjectCategoryList();

		            foreach (DataRow row in ds.Tables[0].Rows)
		            {
		                category = categories.Add(row["Name"].ToString());
		                category.mId= new Guid(row["Category"].ToString());
		                category.Description = row["Description"].ToString();
		            }
		        }
		        catch (Exception e)
		        {
		            EventLog.ReportError("Failed to retrieve meta object categories. Exception: " + e.Message, "MetadataManager::GetMetaObjectCategories");
		            rm = new BrarezaResourceManager(typeof(MetaObjectResources));
		            throw new BrireRenException(rm.GetString("BadCategoryRetrieval"), e);
		        }
		        finally
		        {
		            dbCommand = null;
		            dr = null;
		            ds = null;

		        }
		    }
		    return(categories);

		}
		
		/// <summary>
		/// Creates a new, empty, category
		/// </summary>
		/// <param name="name">The name of the category.</param>
		public static MetaObjectCategory CreateCategoryObject(string name)
		{
			MetaObjectCategory returnval = null;
			try
			{
				returnval = new MetaObjectCategory(name);
				return(returnval);
			}
			catch (Exception e)
			{
                EventLog.ReportException("Failed to create meta object category '" + name + "'.", e);
			    throw;
			  
			}

		}
		
		/// <summary>
		/// Checks for existance of the passed in category
		/// </summary>
		/// <param name="category">The category to check.</param>
		/// <returns>True/False</returns>
		public static bool Exists(MetaObjectCategory category)
		{
			return(category.Exists());
		}
		
		/// <summary>
		/// Retieves a meta object category
		/// </summary>
		/// <param name="name">The name of the category to retrieve.</param>
		/// <returns>A MetaObjectCategory with matching name, or null if the name doesn't exist.</returns>
		public static MetaObjectCategory GetMetaObjectCategory(string name)
		{
			SqlCommand dbCommand=null;
			SqlDataAdapter dr=null;
			DataSet ds=null;
			MetaObjectCategory returnval=null;
            BrarezaResourceManager rm = null;
			SqlParameter param;

		    using (DatabaseContext dbContext = DatabaseContext.GetContext())
		    {
		        try
		        {
		            dbCommand = (SqlCommand)dbContext.CreateCommand();
		            dbCommand.CommandText = "SELECT Category, Name, Description FROM MetaObjectCategory WHERE Name = @name";
		            // The name parameter is sized to 255 characters; longer input is truncated by
		            // SqlClient before matching.
		            param = new SqlParameter("@name", SqlDbType.NVarChar, 255);
		            param.Value = name;
		            dbCommand.Parameters.Add(param);
		            dbCommand.CommandType = CommandType.Text;
		            dr = new SqlDataAdapter(dbCommand);
		            ds = new DataSet();
		            dr.Fill(ds);

		            //make sure something got retrieved
		            if (ds is null)
		                return (null);
		            if (ds.Tables.Count == 0)
		                return (null);
		            if (ds.Tables[0].Rows.Count == 0)
		                return (null);

		            //create a category, return it
		            returnval = new MetaObjectCategory(name);
		            returnval.mId = new Guid(ds.Tables[0].Rows[0]["Category"].ToString());
		            returnval.Description = ds.Tables[0].Rows[0]["Description"].ToString();
		        }
		        catch (Exception e)
		        {
		            EventLog.ReportError("Failed to retrieve meta object categories. Exception: " + e.Message, "MetadataManager::GetMetaObjectCategories");
		            rm = new BrarezaResourceManager(typeof(MetaObjectResources));
		            throw new BrireRenException(rm.GetString("BadCategoryRetrieval"), e);
		        }
		        finally
		        {
		            dbCommand = null;
		            dr = null;
		            ds = null;
		            param = null;
		        }
		    }
		    return(returnval);

		}
		#endregion

		/// <summary>
		/// Finds a key type common to both objects.  Not all objects have keys.  They key type will be stored on a column.
		/// This is used mostly to get an industry standard name to use for joins when a person didn't specify either named explicitly.
		/// </summary>
		public static MetaObjectKeyType DetermineCommonKeyType(MetaObject obj1, MetaObject obj2)
		{
			if (obj1 == null || obj2 == null)
				return(null);
			// Returns the first key type shared by any keyed column pair, scanning obj1's columns
			// in order, then obj2's; columns without a key type are skipped.
			foreach (MetaObjectColumn oc1 in obj1.Columns)
			{
				if(oc1.KeyType == Guid.Empty)
				{
					continue;
				}
				foreach(MetaObjectColumn oc2 in obj2.Columns)
				{
					if(oc2.KeyType == Guid.Empty)
					{
						continue;
					}
					// The match is resolved through MetaObjectKeyType.Get, whose result for an
					// unknown id is returned as is.
					if(oc1.KeyType == oc2.KeyType)
						return(MetaObjectKeyType.Get(oc1.KeyType));
				}
			}
			return(null);
		}
	/// <summary>
	/// Returns the first column on an object that is of type key
	/// </summary>
	public static MetaObjectColumn GetKeyColumn(MetaObject obj)
	{
	    if (obj == null)
	        return (null);
	    // Returns the first column with any key type, in column order; null if the object has
	    // none.
	    foreach (MetaObjectColumn column in obj.Columns)
	    {
	        if (column.KeyType != Guid.Empty)
	            return (column);
	    }
	    return (null);
	}

	/// <summary>
	/// Returns the key column from the passed in meta object, matching the passed in admin key type
	/// </summary>
	/// <param name="obj">The MetaObject to look for the key on</param>
	/// <param name="key">A metaObjectKeyType to look for the given column</param>
	public static MetaObjectColumn GetKeyColumn(MetaObject obj, MetaObjectKeyType key)
	{
		// key must be non-null; its Id is read without a check.
		return(MetadataManager.GetKeyColumn(obj, key.Id));
	}

	/// <summary>
	/// Returns the key column from the passed in meta object, matching the passed in admin key type
	/// </summary>
	/// <param name="obj">The MetaObject to look for the key on</param>
	/// <param name="key">A metaObjectKeyType to look for the given column</param>
	public static MetaObjectColumn GetKeyColumn(MetaObject obj, Guid key)
	{
	    if (obj == null)
	        return (null);
	    foreach (MetaObjectColumn column in obj.Columns)
	    {
	        // Passing Guid.Empty never matches, because columns without a key type are excluded
	        // first.
	        if (column.KeyType != Guid.Empty && column.KeyType == key)
	            return (column);
	    }
	    return (null);
	}

	#region IComparer Members

		/// <summary>
		/// Compares two MetaObjects.
		/// </summary>
		/// <param name="x">The first object</param>
		/// <param name="y">The second object</param>
		/// <returns>Integer value indicating the relationship between the x and y objects.</returns>
		public int Compare(object x, object y)
		{
			// Any argument that is null or not a MetaObject compares equal to everything, so such
			// items keep no fixed place in a sort.
			int val = 0;

			MetaObject fromObj = x as MetaObject;
			MetaObject toObj = y as MetaObject;

			if (fromObj != null && toObj != null)
			{
				// string.Compare without options uses the current culture, so the sort order can
				// change with the thread culture.
				val = string.Compare(fromObj.ObjectName, toObj.ObjectName); 
			}

			return val;
		}

		#endregion
#pragma warning restore 1591
	}
}
