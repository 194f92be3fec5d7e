/*
 * Runs report SQL through a DatabaseContext and rewrites user-facing table and column names into
 * real, qualified ones. RunQuery wraps text in SET ROWCOUNT so at most 100 rows come back. The
 * filtered queries first copy the caller's query into a global temporary table with a Guid-based
 * name. They then call the spFilterReportByCollection stored procedure with that table name,
 * comma-joined included and excluded collection Guids and a field name, and its result fills the
 * DataSet. The two SubstituteMetadata overloads rewrite names from an XML table list or MetaObject
 * entries. Other members build XML from system catalog tables or forward to MetadataManager.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.Data.SqlClient;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Installation;
using Brareza.NS.StandardItems;
using Brareza.Common;

namespace Brareza.NS.StandardItems.Query
{
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class QueryBuilder
	{
		public QueryBuilder()
		{
		}

		/// <summary>
		/// Test out the results of a simple SQL Query...
		/// </summary>
		/// <param name="sQuery"></param>
        /// <param name="identity"></param>
		public static void TestQuery(string sQuery, Brareza.NS.ContextManagement.ContextIdentity identity)
		{
			// The DataSet is discarded, so the only effect is that any exception from RunQuery
			// reaches the caller.
			try
			{
				// Run SELECT statement.
                DataSet ds = QueryBuilder.RunQuery(sQuery, identity);
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Runs a simple SQL query...
		/// </summary>
		/// <param name="sQuery"></param>
        /// <param name="identity"></param>
		public static DataSet RunQuery(string sQuery, Brareza.NS.ContextManagement.ContextIdentity identity)
		{	
			DataSet ds = null;
			SqlDataAdapter da = null;

			// The context is opened for the given identity and disposed when the block ends, so
			// the fill must complete inside it.
			using (Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext(identity))
			{

				ds = new DataSet();

                //do not allow more than 100 rows
                sQuery = "SET ROWCOUNT 100\n" + sQuery + "\nSET ROWCOUNT 0";

                // get an adapter
                da = dbContext.CreateDataAdapter(sQuery) as SqlDataAdapter;
				
				// By now the text is prefixed with SET ROWCOUNT 100 and suffixed with SET ROWCOUNT
				// 0, so each statement returns at most 100 rows and the limit is cleared again on
				// the same connection.
				da.Fill(ds);

                //make sure the adapter is destroyed
                da = null;
			}

			// The DataSet holds its rows itself, so it stays readable after the context is
			// disposed.
			return ds;
        }

        /// <summary>
        /// Runs a query and calls RunQuery...
        /// </summary>
        /// <param name="oCommand"></param>
        /// <param name="identity"></param>
        public static DataSet RunQuery(SqlCommand oCommand, ContextIdentity identity)
        {
            // Only CommandText is forwarded; parameters, connection and command type on oCommand
            // are not used.
            return RunQuery(oCommand.CommandText, identity);
        }

        /// <summary>
        /// Unlike the instance overloads, this opens the default context and always caps the
        /// temporary table at 100 rows.
        /// </summary>
        public static DataSet RunFilteredQuery(SqlCommand oCommand, GuidCollection included, GuidCollection excluded, string sField)
        {
            DataSet ds = null;
            SqlDataAdapter da = null;
            string tableName = "";

            using (Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
            {
                ds = new DataSet();

                //create temp table schema based on query.
                oCommand.Connection = dbContext.Connection as SqlConnection;

                // A Guid without hyphens is 32 hex digits; with the ## prefix the name is 34
                // characters, unique per call, and names a global temporary table the stored
                // procedure can reach by name.
                tableName = Guid.NewGuid().ToString().Replace("-", "");
                tableName = "##" + tableName;

                // The caller's SQL becomes a derived table aliased A, and SELECT INTO copies up to
                // 100 of its rows into the new table. The name is concatenated into the format
                // string and holds only hex digits, so it adds no format placeholders.
                oCommand.CommandText = string.Format("set ROWCOUNT 100\nSELECT * INTO " + tableName + " FROM ( {0} ) AS A \nset ROWCOUNT 0", oCommand.CommandText);
                // Run only to create and fill the temporary table; the returned count is not used.
                int temp = oCommand.ExecuteNonQuery();

                //setup list of included collection guids
                string guids = string.Empty;
                // Each Guid is written in braces format "B" and joined by commas without spaces,
                // giving a string of the form {guid1},{guid2}; an empty collection gives an empty
                // string.
                foreach (Guid id in included)
                {
                    if (guids.Length != 0)
                        guids += ",";
                    guids += id.ToString("B");
                }

                //setup list of excluded collection guids
                string xguids = string.Empty;
                // Excluded Guids use the same format as the included list.
                foreach (Guid id in excluded)
                {
                    if (xguids.Length != 0)
                        xguids += ",";
                    xguids += id.ToString("B");
                }

                //run command
                oCommand = null;
                // Created from the same context, so it runs on the connection that created the
                // temporary table.
                oCommand = dbContext.CreateCommand("spFilterReportByCollection") as SqlCommand;
                // The procedure gets the table's name, not its rows; it reads the data from the
                // temporary table itself.
                oCommand.Parameters.AddWithValue("@ReportResultsTable", tableName);
                oCommand.Parameters.AddWithValue("@IncludedCollectionGuids", guids);
                oCommand.Parameters.AddWithValue("@ExcludedCollectionGuids", xguids);
                oCommand.Parameters.AddWithValue("@Field", sField);
                oCommand.CommandType = CommandType.StoredProcedure;

                // get an adapter
                da = dbContext.CreateDataAdapter(oCommand) as SqlDataAdapter;

                // The procedure's result set becomes the DataSet's table.
                da.Fill(ds);

                //make sure the adapter is destroyed
                da = null;
            }

            return ds;
        }

        /// <summary>
        /// This and RunFilteredReportQueryUnlimited differ only in the flag: true keeps the 100-row
        /// cap, false leaves limiting to QueryBase.SetMaxRowCount.
        /// </summary>
        public DataSet RunFilteredReportQuery(SqlCommand oCommand, GuidCollection included, GuidCollection excluded, string sField)
        {
            return RunFilteredReportQueryLimited(oCommand, included, excluded, sField, true);
        }
        public DataSet RunFilteredReportQueryUnlimited(SqlCommand oCommand, GuidCollection included, GuidCollection excluded, string sField)
        {
            return RunFilteredReportQueryLimited(oCommand, included, excluded, sField, false);
        }
        public DataSet RunFilteredReportQueryLimited(SqlCommand oCommand, GuidCollection included, GuidCollection excluded, string sField,bool Limited)
        {
            DataSet ds = null;
            // Always uses an administrative context, whatever the caller's identity, and disposes
            // it once the overload below has filled ds.
            using (Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext(ContextIdentity.Administrative))
            {
            // ds is still null here, so the inner overload creates the DataSet.
            RunFilteredReportQueryLimited(oCommand, included, excluded, sField, Limited, dbContext, ref ds);
            };
            return ds;
        }

        /// <summary>
        /// Works on a context the caller owns and does not dispose it. Because ds is passed by ref,
        /// callers can fill an existing DataSet; a new one is made only when ds is null.
        /// </summary>
        public DataSet RunFilteredReportQueryLimited(SqlCommand oCommand, GuidCollection included, GuidCollection excluded, string sField, bool Limited,DatabaseContext context, ref DataSet ds)
        {
            IDbDataAdapter da = null;
            string tableName = "";

                //create temp table schema based on query.
                oCommand.Connection = context.Connection as SqlConnection;

                Guid guid = Guid.NewGuid();
                if (ds == null)
                    ds = new DataSet();

                tableName = guid.ToString().Replace("-", "");
                tableName = "##" + tableName;

                //is this query limited
                if (Limited)
                    oCommand.CommandText = string.Format("set ROWCOUNT 100\nSELECT * INTO " + tableName + " FROM ( {0} ) AS A \nset ROWCOUNT 0", oCommand.CommandText);
                else
                {
                    // With no limit, the text has no ROWCOUNT wrapper, and row limiting is
                    // whatever QueryBase.SetMaxRowCount applies to the command.
                    oCommand.CommandText = string.Format("SELECT * INTO " + tableName + " FROM ( {0} ) AS A", oCommand.CommandText);
                    QueryBase.SetMaxRowCount(oCommand);
                }
                // Creates and fills the temporary table before the Guid lists are built and the
                // procedure runs against it.
                int temp = oCommand.ExecuteNonQuery();

                //setup list of included collection guids
                string guids = string.Empty;
                foreach (Guid id in included)
                {
                    if (guids.Length != 0)
                        guids += ",";
                    guids += id.ToString("B");
                }

                //setup list of excluded collection guids
                string xguids = string.Empty;
                foreach (Guid id in excluded)
                {
                    if (xguids.Length != 0)
                        xguids += ",";
                    xguids += id.ToString("B");
                }

                //run command
                oCommand = context.CreateCommand("spFilterReportByCollection") as SqlCommand;
                // Same parameters as RunFilteredQuery: table name, brace-format Guid lists and
                // field name.
                oCommand.Parameters.AddWithValue("@ReportResultsTable", tableName);
                oCommand.Parameters.AddWithValue("@IncludedCollectionGuids", guids);
                oCommand.Parameters.AddWithValue("@ExcludedCollectionGuids", xguids);
                oCommand.Parameters.AddWithValue("@Field", sField);
                oCommand.CommandType = CommandType.StoredProcedure;

                // get an adapter
                da = context.CreateDataAdapter(oCommand);

				// IDbDataAdapter.Fill adds the procedure's result to ds, which may already hold
				// tables from earlier calls.
				da.Fill(ds);
            // Called only after Fill, so it sees the rows just returned.
            QueryBase.CheckIfResultsAreTruncated(ds);
                //make sure the adapter is destroyed
                da = null;
            

            return ds;
        }

		/// <summary>
		/// Returns one row per resource type that has at least one data class in a folder of an
		/// installed item. The inner joins drop types without such data classes, and DataClassCount
		/// counts the matching rows. The name is localized for the current UI culture, with {0}
		/// replaced by a name such as en-US, and falls back to rt.Name when no localized string
		/// exists.
		/// </summary>
		public static DataSet GetResourceTypes()
		{
			DataSet ds = new DataSet();

			using (Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
			{
				//The second part of this select: count( cast( rtdc.ResourceTypeGuid as nvarchar(50) ) ) AS DataClassCount
				//makes sure that the only resource types returned are the resource types that have some
				//data classes associated with them
				SqlCommand cmd = dbContext.CreateCommand(string.Format("SELECT rt.Guid, isnull( dbo.fnLocalizeStringByGuid( 'item.name', rt.Guid, '{0}' ), rt.Name ) AS 'Name', count( cast( rtdc.ResourceTypeGuid as nvarchar(50) ) ) as DataClassCount FROM ( ( ( vResourceType rt INNER JOIN ResourceTypeDataClass rtdc on rt.Guid = rtdc.ResourceTypeGuid ) INNER JOIN DataClass dc on dc.Guid = rtdc.ResourceDataClassGuid ) INNER JOIN ItemFolder f on f.ItemGuid = dc.Guid ) INNER JOIN vInstalledItem i on i.Guid = f.ParentFolderGuid GROUP BY" + "\t" + "rt.Guid, rt.Name ORDER BY rt.Name ASC",
                    System.Globalization.CultureInfo.CurrentUICulture.Name)) as SqlCommand;
				// Fill runs the formatted command and adds its single result table to ds.
				SqlDataAdapter da = dbContext.CreateDataAdapter(cmd) as SqlDataAdapter;
                da.Fill(ds);
			}

			return ds;
		}


		/// <summary>
		/// Parses a SQL statement and replaces user supplied
		/// table and column names with the real Brareza names.
		/// </summary>
		/// <param name="sQuery">sQUery</param>
		/// <param name="oTables">tables</param>
		public static string SubstituteMetadata(string sQuery, System.Xml.XmlNode oTables)
		{
			// Each child of oTables describes one table: displayName is the name used in the
			// query, name is the real table, and database, server, alias and columns are optional
			// except columns. Values are read through FirstChild, so name and columns must be
			// present.
			string sReturn			= "";
			string sServer			= "";
			string sAlias			= "";
			string sDatabase		= "";
			string sTable			= "";
			string sColumn			= "";
			string sOwner			= "";
			System.Xml.XmlNode oTableTemp	= null;
			System.Xml.XmlNode oTableName	= null;
			System.Xml.XmlNode oDatabase	= null;
			System.Xml.XmlNode oServer		= null;
			System.Xml.XmlNode oAlias		= null;
			System.Xml.XmlNode oColumns		= null;
			System.Xml.XmlNode oColumnTemp	= null;
			System.Xml.XmlNode oColumnName	= null;


			try
			{
				// Replacements build up on sReturn, so each table's rewrite works on the output of
				// the tables before it.
				sReturn		= sQuery;

				if (oTables != null)
				{
					// Clear out user supplied Tables/Columns...
					foreach(System.Xml.XmlNode oTemp in oTables.ChildNodes)
					{
						oTableTemp	= oTemp.SelectSingleNode("displayName");
						oTableName  = oTemp.SelectSingleNode("name");
						oDatabase	= oTemp.SelectSingleNode("database");
						oServer		= oTemp.SelectSingleNode("server");
						oAlias		= oTemp.SelectSingleNode("alias");
						oColumns	= oTemp.SelectSingleNode("columns");

						sServer		= "";
						sDatabase	= "";
						sTable		= "";
						sOwner		= "";
						sAlias		= "";

						// dbo. is the owner unless the database is missing or empty, in which case
						// owner and server are cleared as well.
						sOwner		= "dbo.";

						if (oServer == null)
							sServer = string.Empty;
						else
						{
							if (string.IsNullOrEmpty(oServer.FirstChild.InnerText))
								sServer = string.Empty;
							else
								sServer = oServer.FirstChild.InnerText;
						}

						// Local server names are dropped, so no server prefix is written; ToLower
						// makes the match case-insensitive.
						if (sServer.ToLower() == "localhost" || sServer.ToLower() == "." ||  sServer.ToLower() == "127.0.0.1")
							sServer = string.Empty;

						// A server such as SQL2 becomes "[SQL2]." and goes in front of the
						// database.
						if (!string.IsNullOrEmpty(sServer))
							sServer = "[" + sServer + "].";


						if (oAlias == null)
							sAlias = string.Empty;
						else
						{
							if (string.IsNullOrEmpty(oAlias.FirstChild.InnerText))
								sAlias = string.Empty;
							else
								sAlias = oAlias.FirstChild.InnerText;
						}

						// Example: server S1, database Db1 and table T give [S1].[Db1].dbo.[T];
						// with no database the same entry gives just [T].
						if (oDatabase == null)
						{
							sDatabase = string.Empty;
							sServer = string.Empty;
							sOwner = string.Empty;
						}
						else
						{
							if (string.IsNullOrEmpty(oDatabase.FirstChild.InnerText))
							{
								sDatabase = string.Empty;
								sServer = string.Empty;
								sOwner = string.Empty;
							}
							else
								sDatabase = "[" + oDatabase.FirstChild.InnerText + "].";
						}


						sTable		= "[" + oTableName.FirstChild.InnerText + "]";

						foreach(System.Xml.XmlNode oColumnsTemp in oColumns.ChildNodes)
						{
							oColumnTemp = oColumnsTemp.SelectSingleNode("displayName");
							oColumnName = oColumnsTemp.SelectSingleNode("name");

							sColumn		= "[" + oColumnName.FirstChild.InnerText + "]";

							if (string.IsNullOrEmpty(sAlias))
							{
								// Both [Display].Col and [Display].[Col] become the qualified
								// column. For example, [My Table].[My Col] with name T, column C
								// and no database becomes [T].[C].
								sReturn = sReturn.Replace("[" + oTableTemp.FirstChild.Value + "]." + oColumnTemp.FirstChild.Value, sServer + sDatabase + sOwner + sTable + "." + sColumn);
								sReturn = sReturn.Replace("[" + oTableTemp.FirstChild.Value + "]" + "." + "[" + oColumnTemp.FirstChild.Value + "]", sServer + sDatabase + sOwner + sTable + "." + sColumn);
							}
							else
							{
								// With alias a, the same two patterns become a.[C], so the alias
								// set in the FROM clause qualifies the column.
								sReturn	= sReturn.Replace("[" + oTableTemp.FirstChild.Value + "]." + oColumnTemp.FirstChild.Value, sAlias + "." + sColumn);
								sReturn	= sReturn.Replace("[" + oTableTemp.FirstChild.Value + "]" + "." + "[" + oColumnTemp.FirstChild.Value + "]", sAlias + "." + sColumn);
							}
						}

						// Now, grab the "table.*" statements
						if (string.IsNullOrEmpty(sAlias))
							sReturn	= sReturn.Replace("[" + oTableTemp.FirstChild.Value + "]" + "." + "*", sServer + sDatabase + sOwner + sTable + "." + "*");
						else
							sReturn	= sReturn.Replace("[" + oTableTemp.FirstChild.Value + "]" + "." + "*", sAlias + "." + "*");


						// Now remove the "UserTableName" and replace it with the real Brareza one...
						if (string.IsNullOrEmpty(sAlias))
							sReturn	= sReturn.Replace("[" + oTableTemp.FirstChild.InnerText + "]", sServer + sDatabase + sOwner + sTable);
						else
						{
							// "[Display] a" is first parked under a placeholder so the next step,
							// which adds the alias to any bare [Display], doesn't give it twice.
							// The placeholder is then expanded to the same qualified name plus
							// alias, so both forms end as "[T] a".
							sReturn	= sReturn.Replace("[" + oTableTemp.FirstChild.InnerText + "] " + sAlias, "TempReplacementString_NeverUsed");
							sReturn	= sReturn.Replace("[" + oTableTemp.FirstChild.InnerText + "]", sServer + sDatabase + sOwner + sTable + " " + sAlias);
							sReturn	= sReturn.Replace("TempReplacementString_NeverUsed", sServer + sDatabase + sOwner + sTable + " " + sAlias);
						}
					}
				}
				else
					sReturn = sQuery;

				// Send back the new query...
				return sReturn;

			}
			catch(Exception)
			{
				// The exception propagates unchanged; the catch adds no handling.
				throw;
			}
		}


		/// <summary>
		/// Parses a SQL statement and replaces user supplied
		/// table and column names with the real Brareza names.
		/// </summary>
		/// <param name="sQuery">sQUery</param>
		/// <param name="oMetaObjects">tables</param>
		public static string SubstituteMetadata(string sQuery, System.Collections.ArrayList oMetaObjects)
		{
			// Does the same rewriting as the XML overload, driven by MetaObject entries.
			// LocalServer suppresses the server prefix, and a database equal to
			// DbConfiguration.Catalog is treated like no database. Only the bracketed
			// [Display].[Column] form is replaced for columns.
			string sReturn			= "";
			string sServer			= "";
			string sAlias			= "";
			string sDatabase		= "";
			string sTable			= "";
			string sColumn			= "";
			string sOwner			= "";


			try
			{
				sReturn		= sQuery;

				if (oMetaObjects != null)
				{
					// Clear out user supplied Tables/Columns...
					foreach(MetaObject objMeta in oMetaObjects)
					{
						sServer		= "";
						sDatabase	= "";
						sTable		= "";
						sOwner		= "";
						sAlias		= "";

						sOwner		= "dbo.";

						// When LocalServer is false, the server name is still dropped if it is
						// empty or a local alias.
						if (!objMeta.LocalServer)
						{
							if (string.IsNullOrEmpty(objMeta.ServerName))
								sServer = string.Empty;
							else
							{
								sServer = objMeta.ServerName;
							}
							if (sServer.ToLower() == "localhost" || sServer.ToLower() == "." ||  sServer.ToLower() == "127.0.0.1")
								sServer = string.Empty;

							if (!string.IsNullOrEmpty(sServer))
								sServer = "[" + sServer + "].";
						}
						else
							sServer = string.Empty;

						if (string.IsNullOrEmpty(objMeta.Alias))
							sAlias = string.Empty;
						else
						{
							sAlias = objMeta.Alias;
						}

						if (string.IsNullOrEmpty(objMeta.DatabaseName))
						{
							sDatabase = string.Empty;
							sServer = string.Empty;
							sOwner = string.Empty;
						}
                        else if (objMeta.DatabaseName == DbConfiguration.Catalog)
                        {
                            // An object in the current catalog is written as just [Object], with
                            // no server, database or owner.
                            sDatabase = string.Empty;
                            sServer = string.Empty;
                            sOwner = string.Empty;
                        }
						else
						{
							sDatabase = "[" + objMeta.DatabaseName + "].";
						}


						sTable		= "[" + objMeta.ObjectName + "]";

						foreach(MetaObjectColumn objMetaColumn in objMeta.Columns)
						{
							sColumn		= "[" + objMetaColumn.ColumnName + "]";

							// Unlike the XML overload, the unbracketed [Display].Column form is
							// left as it is.
							if (string.IsNullOrEmpty(sAlias))
								sReturn	= sReturn.Replace("[" + objMeta.DisplayName + "]" + "." + "[" + objMetaColumn.DisplayName + "]", sServer + sDatabase + sOwner + sTable + "." + sColumn);
							else
								sReturn	= sReturn.Replace("[" + objMeta.DisplayName + "]" + "." + "[" + objMetaColumn.DisplayName + "]", sAlias + "." + sColumn);
						}

						// Now, grab the "table.*" statements
						if (string.IsNullOrEmpty(sAlias))
							sReturn	= sReturn.Replace("[" + objMeta.DisplayName + "]" + "." + "*", sServer + sDatabase + sOwner + sTable + "." + "*");
						else
							sReturn	= sReturn.Replace("[" + objMeta.DisplayName + "]" + "." + "*", sAlias + "." + "*");


						// Now remove the "UserTableName" and replace it with the real Brareza one...
						if (string.IsNullOrEmpty(sAlias))
							sReturn	= sReturn.Replace("[" + objMeta.DisplayName + "]", sServer + sDatabase + sOwner + sTable);
						else
						{
							sReturn	= sReturn.Replace("[" + objMeta.DisplayName + "] " + sAlias, "TempReplacementString_NeverUsed");
							sReturn	= sReturn.Replace("[" + objMeta.DisplayName + "]", sServer + sDatabase + sOwner + sTable + " " + sAlias);
							sReturn	= sReturn.Replace("TempReplacementString_NeverUsed", sServer + sDatabase + sOwner + sTable + " " + sAlias);
						}
					}
				}
				else
					sReturn = sQuery;

				// Send back the new query...
				return sReturn;

			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Builds &lt;User_Tables&gt; with one &lt;Table&gt; per user table (sysobjects xtype 'U'),
		/// each name in CDATA, and returns the document's OuterXml; with no tables it returns an
		/// empty User_Tables element.
		/// </summary>
		public static string TableList
		{
			get
			{
				System.Xml.XmlDocument	oTables		= null;
				SqlDataAdapter				oAdapter	= null;
				DataSet					oTempObjects	= null;
				System.Xml.XmlNode		oTable		= null;
				System.Xml.XmlNode		oChild		= null;
				System.Xml.XmlCDataSection	oCData		= null;
				string					sReturn		= "";
				
				using (Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
				{
					try
					{
						oTempObjects		= new DataSet();
						oAdapter	= dbContext.CreateDataAdapter("SELECT name FROM sysobjects WHERE xtype = 'U'") as SqlDataAdapter;

						oAdapter.Fill(oTempObjects);

						// Create table list...
						oTables = new System.Xml.XmlDocument();

						// Create the master node...
						oChild	= oTables.CreateElement("User_Tables");
						foreach(DataRow oTableTemp in oTempObjects.Tables[0].Rows)
						{							
							oTable			= oTables.CreateElement("Table");
							oCData			= oTables.CreateCDataSection(oTableTemp[0].ToString());
							oTable.AppendChild(oCData);

							// Append child to master node...
							oChild.AppendChild(oTable);
						}

						// Append master node to document...
						oTables.AppendChild(oChild);

						// Cleanup...
						oTempObjects	= null;
						oAdapter	= null;

						// Send off a string..
						sReturn = oTables.OuterXml.ToString();
						return sReturn;
					}
					catch(Exception)
					{
						throw;
					}
				}
			}
		}

        /// <summary>
        /// Forwards to MetadataManager.GetAll, as TableColumnList_MetaData does.
        /// </summary>
        public MetaObject[] TableList_MetaData
		{
			get
			{
				MetaObject[] objReturn	= null;

				try
				{
                    // Load all tables...
                    objReturn = MetadataManager.GetAll();
					
					return objReturn;
				}
				catch(Exception)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Returns &lt;User_Tables&gt; with one Table per user table, holding a Name and a Columns
		/// list. Columns named _id are left out.
		/// </summary>
		public string TableColumnList
		{
			get
			{
				System.Xml.XmlDocument						oTables		= null;
				SqlDataAdapter				oAdapter	= null;
				DataSet						oTempObjects	= null;
				System.Xml.XmlNode							oTable		= null;
				System.Xml.XmlNode							oChild		= null;
				System.Xml.XmlNode							oChildChild = null;
				System.Xml.XmlCDataSection					oCData		= null;
				string						sTable		= "";

				using (Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
				{
					try
					{
						oTempObjects		= new DataSet();
						oAdapter	= dbContext.CreateDataAdapter("SELECT sysobjects.name, syscolumns.name from sysobjects LEFT OUTER JOIN syscolumns ON sysobjects.ID = syscolumns.ID WHERE sysobjects.xtype = 'U' AND syscolumns.name <> '_id' GROUP BY sysobjects.name, syscolumns.name") as SqlDataAdapter;
		
						oAdapter.Fill(oTempObjects);

						// Create table list...
						oTables = new System.Xml.XmlDocument();

						// Create the master node...
						oChild	= oTables.CreateElement("User_Tables");
						// A new Table element starts whenever the name differs from the previous
						// row's. Rows for one table end up under one Table element only while they
						// arrive one after another.
						foreach(DataRow oTableTemp in oTempObjects.Tables[0].Rows)
						{
							
							// Check if we are on a new table
							if (oTableTemp[0].ToString() != sTable)
							{
								//Create new table here
								oTable			= oTables.CreateElement("Table");

								//Add elemnet to hold table name
								oChildChild		= oTables.CreateElement("Name");
								oCData			= oTables.CreateCDataSection(oTableTemp[0].ToString());
								oChildChild.AppendChild(oCData);
								oTable.AppendChild(oChildChild);
								
								oChild.AppendChild(oTable);


								//create columns node
								oChildChild		= oTables.CreateElement("Columns");
								oTable.AppendChild(oChildChild);

								//save our table locally
								sTable = oTableTemp[0].ToString();
							}

							//Add node for columns
							oTable = oTables.CreateElement("Column");
							// oChildChild still points at the current table's Columns element, so
							// each column is added there; oTable is reused here for the Column
							// element.
							oCData = oTables.CreateCDataSection(oTableTemp[1].ToString());
							(oTable as System.Xml.XmlElement).AppendChild(oCData);
							oChildChild.AppendChild(oTable);
							
						}

						// Append master node to document...
						oTables.AppendChild(oChild);

						// Cleanup...
						oTempObjects	= null;
						oAdapter		= null;

						// Returns the serialized document, built from the rows just read.
						return oTables.OuterXml.ToString();

					}
					catch(Exception)
					{
						throw;
					}
				}
			}
		}


        public MetaObject[] TableColumnList_MetaData
		{
			get
			{
				MetaObject[] objReturn	= null;

				try
				{
                    // Load all tables...
                    objReturn = MetadataManager.GetAll();
					
					return objReturn;
				}
				catch(Exception)
				{
					throw;
				}
			}
		}

        /// <summary>
        /// Uses MetadataManager.GetTables instead of GetAll, unlike the two properties above.
        /// </summary>
        public MetaObject[] TableColumnListCategorized_MetaData
		{
			get
			{
				MetaObject[] objReturn	= null;
                
				try
				{
                    // Load all tables...
                    objReturn = MetadataManager.GetTables();
					
					return objReturn;
				}
				catch(Exception)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Static pass-through to MetadataManager.GetMetaObjectCategories.
		/// </summary>
		public static MetaObjectCategoryList TableCategories
		{
			get
			{
                return MetadataManager.GetMetaObjectCategories();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sTableName"></param>
		public string RequestTableInformation(string sTableName)
		{
			// Returns a Table element with a Name and Columns, and for each column its name, type
			// and length, ordered by colid. Columns named _id are skipped.
			using (Brareza.NS.ContextManagement.DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
			{
				try
				{
					SqlDataAdapter				oAdapter		= null;
					SqlCommand					oCommand		= null;
					string						sType			= "";
					DataSet						oTempObjects	= null;
					System.Xml.XmlDocument						oMetadataProperties	= null;
					System.Xml.XmlNode							oTable		= null;
					System.Xml.XmlNode							oChild		= null;
					System.Xml.XmlNode							oChildChild = null;
					System.Xml.XmlNode							oColumn		= null;
					System.Xml.XmlNode							oName		= null;
					System.Xml.XmlNode							oType		= null;
					System.Xml.XmlNode							oLength		= null;
					System.Xml.XmlCDataSection					oCData		= null;

					oTempObjects		= new DataSet();
					oCommand	= dbContext.CreateCommand("SELECT syscolumns.name, systypes.name, syscolumns.length FROM syscolumns, systypes WHERE id IN (SELECT id FROM sysobjects WHERE name = @TableName) AND syscolumns.xtype = systypes.xtype AND systypes.name <> 'sysname' AND syscolumns.name <> '_id' ORDER BY syscolumns.colid") as SqlCommand;
					// The table name is passed as a parameter; null becomes an empty string, which
					// matches no object, so no Column elements are added.
					oCommand.Parameters.AddWithValue("@TableName", sTableName ?? string.Empty);
					oAdapter	= dbContext.CreateDataAdapter(oCommand) as SqlDataAdapter;

					oAdapter.Fill(oTempObjects);

					// Create table list...
					oMetadataProperties = new System.Xml.XmlDocument();

					// Create the table
					oTable		= oMetadataProperties.CreateElement("Table");
					oCData		= oMetadataProperties.CreateCDataSection(sTableName);
					oChildChild	= oMetadataProperties.CreateElement("Name");
					oChildChild.AppendChild(oCData);
					oTable.AppendChild(oChildChild);

					// Create the master node...
					oChild	= oMetadataProperties.CreateElement("Columns");
					oTable.AppendChild(oChild);
					foreach(DataRow oColumnTemp in oTempObjects.Tables[0].Rows)
					{							
						oColumn		= oMetadataProperties.CreateElement("Column");
						oName		= oMetadataProperties.CreateElement("name");
						oCData		= oMetadataProperties.CreateCDataSection(oColumnTemp[0].ToString());
						oName.AppendChild(oCData);
						oColumn.AppendChild(oName);

						oType		= oMetadataProperties.CreateElement("type");
						oCData		= oMetadataProperties.CreateCDataSection(oColumnTemp[1].ToString());
						oType.AppendChild(oCData);
						oColumn.AppendChild(oType);

						oLength		= oMetadataProperties.CreateElement("length");
						// The type text is lowercased so the switch below matches regardless of
						// case.
						sType		= oType.InnerText.ToLower();

						switch(sType)
						{
							case "nvarchar":
								// syscolumns.length counts bytes, and nvarchar and nchar store two
								// bytes per character, so halving gives characters: 100 becomes
								// 50. Other types keep the byte length.
								oCData	= oMetadataProperties.CreateCDataSection(Convert.ToString(Convert.ToInt32(oColumnTemp[2].ToString()) / 2));
								break;
							case "nchar":
								oCData	= oMetadataProperties.CreateCDataSection(Convert.ToString(Convert.ToInt32(oColumnTemp[2].ToString()) / 2));
								break;
							default:
								oCData	= oMetadataProperties.CreateCDataSection(oColumnTemp[2].ToString());
								break;
						}
						oLength.AppendChild(oCData);
						oColumn.AppendChild(oLength);

						// Append child to master node...
						oChild.AppendChild(oColumn);
					}
					// Append master node to document...
					oMetadataProperties.AppendChild(oTable);

					// The Table element is the document root, so OuterXml starts with <Table>.
					return oMetadataProperties.OuterXml;
				}
				catch(Exception)
				{
					throw;
				}
			}
		}

        /// <summary>
        /// This and the overloads below only forward their arguments to the matching
        /// MetadataManager.Get overload and return its result.
        /// </summary>
        public MetaObject RequestTableInformation_Metadata(string sTableName)
		{
			MetaObject	objMetaObject	= null;

			try
			{
                objMetaObject = MetadataManager.Get(sTableName);

				return objMetaObject;
			}
			catch(Exception)
			{
				throw;
			}
		}
        public MetaObject RequestTableInformation_Metadata(string sTableName, string sDatabaseName)
        {
            MetaObject objMetaObject = null;

            try
            {
                // The cast on null picks the string server-name overload of Get, meaning no server
                // is given.
                objMetaObject = MetadataManager.Get(sTableName, sDatabaseName, (string)null);

                return objMetaObject;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public MetaObject RequestTableInformation_Metadata(string sTableName, string sDatabaseName, string sServerName)
        {
            MetaObject objMetaObject = null;

            try
            {
                objMetaObject = MetadataManager.Get(sTableName, sDatabaseName, sServerName);

                return objMetaObject;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Looks the object up by numeric object and database ids instead of names.
        /// </summary>
        public MetaObject RequestTableInformation_Metadata(int objectId, int databaseId)
        {
            MetaObject objMetaObject = null;

            try
            {
                objMetaObject = MetadataManager.Get(objectId, databaseId);

                return objMetaObject;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
