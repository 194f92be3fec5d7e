using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Text.RegularExpressions;

using Brareza.NS.StandardItems;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.Resource;

using Brareza.NS.Exceptions;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// This class contains helper methods for building history tables and SQL functions for creating
	/// THE history of those tables...
	/// </summary>
	public class ReportHistoryHelper
	{
		/// <summary>
		/// This exception is thrown when a history table cannot be created
		/// </summary>
		public class HistoryTableCreationException: BrireRenException
		{
			private string myMessage;
			/// <summary>
			/// The base message is empty; the override builds the text as message plus the data
			/// class guid in brackets.
			/// </summary>
			public HistoryTableCreationException(string message, Guid dataClassGuid, Exception ex) : base("", ex) 
			{
				this.myMessage = string.Format("{0} [{1}]", message, dataClassGuid.ToString());
			}

			public override string Message
			{
				get
				{
					return myMessage;
				}
			}
		}// HistoryTableCreationException()



		///////////////////////////
		// Section: SQL Functions
		///////////////////////////

		public static void CreateTableHistorySqlFunctions(GuidCollection dataClassGuids)
		{
			// One open connection serves all data classes; the first failure stops the loop and
			// later classes are left unchanged.
			using (DatabaseContext ctx = DatabaseContext.GetContext())
			{
				foreach (Guid dataClassGuid in dataClassGuids)
				{
					try
					{
						// drop if it exists
						string command = "if exists(SELECT 1 FROM sysobjects WHERE name = '{0}') drop function {0}";
						// Dropping first lets the function be recreated when the data class
						// columns have changed.
						ctx.CreateCommand(string.Format(command, GetHistoryFunctionName(dataClassGuid))).ExecuteNonQuery();

						// create
						string createCommand = GetTableHistorySqlFunctionString(dataClassGuid);
						ctx.CreateCommand(createCommand).ExecuteNonQuery();
					}
					catch (Exception ex)
					{
						// Both GetHistoryFunctionName and this wrapper run for any exception,
						// including an unknown data class.
						throw new HistoryTableCreationException("Failed to create history table." + ex.Message, dataClassGuid, ex);
					}
				}
			}
		}//CreateTableHistorySqlFunctions

		/// <summary>
		/// Returns the string which creates a table valued function snaptshot of the table at given point in time
		/// </summary>
		/// <param name="dataClassGuid"></param>
		/// <returns></returns>
		public static string GetTableHistorySqlFunctionString(Guid dataClassGuid)
		{
			string createFunctionString;

			ResourceDataClass item = (ResourceDataClass)Brareza.NS.ItemManagement.Item.GetItem(dataClassGuid);
			if (item == null)
			{
				throw new HistoryTableCreationException("Unable to load ResourceDataClass Item.", dataClassGuid, null);
			}

			string tableName = item.DataTableName;
			string historyTableName = item.HistoryTableName;

			string delimiter = ", ";
			System.Text.StringBuilder columnList = new System.Text.StringBuilder();
			System.Text.StringBuilder columnDeclarationList = new System.Text.StringBuilder();

			// These two columns lead every row so the history and live selects line up by
			// position.
			columnList.Append("[_id], [_ResourceGuid]");
			columnDeclarationList.Append("[_id] bigint, [_ResourceGuid] uniqueidentifier");

			foreach (Brareza.NS.ResourceManagement.DataClassAttribute attr in item.Attributes)
			{
				string columnName = attr.columnName;
				string columnType = attr.sqlType;

				// Column order follows item.Attributes and must match the live table's column
				// order, because the live part uses select *.
				columnList.AppendFormat("{0}[{1}]", delimiter, columnName);
				columnDeclarationList.AppendFormat("{0}[{1}] {2}", delimiter, columnName, columnType);
				delimiter = ", ";
			}
			createFunctionString = GetTableHistorySqlFunctionString(tableName, historyTableName, dataClassGuid, columnList.ToString(), columnDeclarationList.ToString());

			return createFunctionString;
		}

		/// <summary>
		/// returns the sql method for creating a the table SQL function
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="columnList"></param>
		/// <param name="columnDeclarationList"></param>
		/// <returns></returns>
		private static string GetTableHistorySqlFunctionString(string tableName, string historyTableName, Guid dataClassGuid, string columnList, string columnDeclarationList)
		{
			// The name is built from the live table name, which is what ReplaceTablesWithFunctions
			// searches for and swaps out.
			string functionName = GetHistoryFunctionName(tableName);

			// The function takes each resource from live data when that data predates the view
			// date, otherwise from its newest snapshot before that date; resources with neither
			// are left out.
			string createFunctionString =
				string.Format(@"

				create function {5} (@viewDate datetime)
				returns @result table ({4})
				as
				begin

					--
					-- autogenerated function which returns a table which is a snapshot of what {0} looked
					-- like at a given point in time
					--

					declare @dataClassGuid uniqueidentifier
					declare @snapshotList table(SnapshotId bigint)
					declare @useLiveList table(_ResourceGuid uniqueidentifier)

					set @dataClassGuid = '{2}'

					-- get the list of resources which the live data is older than the requested date.
					insert into @useLiveList
					select distinct ResourceGuid as _ResourceGuid from ResourceUpdateSummary
					where 
						(
						(DataLastChangedDate is not null and DataLastChangedDate < @viewDate)
							or
						(DataLastChangedDate is null and ModifiedDate < @viewDate)
						)
						and InventoryClassGuid = @dataClassGuid

					-- get the list of the newest snapshot per resource that is older than the requested date
					insert into @snapshotList
					select max ( SnapshotId) as MaxSnapshotId from dbo.{1}
					where CreatedDate < @viewDate
					and _ResourceGuid not in (select * from @useLiveList)
					and _ResourceGuid in (select Guid from vResource)
					group by _ResourceGuid


					-- combines the history and the inventory tables
					insert into @result
						select {3} from {1} where SnapshotId in (select SnapshotId from @snapshotList)
						union all
						select * from {0} 
						where _ResourceGuid in 
						(
							select * from @useLiveList
						)
					     
					return
				end
			", tableName, historyTableName, dataClassGuid, columnList, columnDeclarationList, functionName);

			return createFunctionString;
		}



		///////////////////////////
		// Section: SQL Functions
		///////////////////////////

		public static string GetHistoryFunctionName(string tableName)
		{
			return string.Format("fnAsset_SnapShot_{0}", tableName);
		}

		public static string GetHistoryFunctionName(Guid dataClassGuid)
		{
			ResourceDataClass item = (ResourceDataClass)Brareza.NS.ItemManagement.Item.GetItem(dataClassGuid);
			return GetHistoryFunctionName(item.DataTableName);
		}

        /// <summary>
        /// This method creates a command object that can create a snapshot table a the given snapshot time
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="snapShotTime"></param>
        /// <returns></returns>
        private static SqlCommand CreateAssociationSnapshotTableCommand( DatabaseContext dbContext, DateTime snapShotTime)
        {
            SqlCommand cmd;
            string sqlString = @"
				create table {0} (ResourceAssociationTypeGuid uniqueidentifier, ParentResourceGuid uniqueidentifier, ChildResourceGuid uniqueidentifier, CreatedDate datetime)
				insert into {0} exec spResourceAssociationHistory @snapShotTime
				";
            sqlString = string.Format(sqlString, GetAssociationHistoryTableName());
            cmd = (SqlCommand)dbContext.CreateCommand(sqlString);
            cmd.Parameters.AddWithValue("@snapShotTime", snapShotTime);
            return cmd;
        }

        /// <summary>
        /// This method replaces query string which uses the 'ResourceAssociation' table with the association history table
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static string ReplaceAssociationTable(string query)
        {
            return Regex.Replace(query, @"\bResourceAssociation\b", GetAssociationHistoryTableName());
        }
        
        private static string GetAssociationHistoryTableName()
        {
            return "#associationSnapshot";
        }



		///////////////////////////
		// Section: HistoryQuery
		///////////////////////////



		/// <summary>
		/// This class is used to generated history queries which when run in the context of an inventory report will
		/// produce the inventory tables as they were at a given point in time
		/// </summary>
		public class HistoryQuery
		{
			private const string DateParam = "@AtDate";
			/// <summary>
			/// MaxValue by default gives the present state, as all live data and snapshots are
			/// older.
			/// </summary>
			DateTime m_AtTime = DateTime.MaxValue;
			private Brareza.NS.StandardItems.Query.SqlQueryBase m_originalQuery;

			public HistoryQuery(Brareza.NS.StandardItems.Query.SqlQueryBase query)
			{
				this.m_originalQuery = query;
			}

			public DateTime AtTime
			{
				get{return this.m_AtTime;}
				set{this.m_AtTime = value;}
			}

			public void RunQuery(DataSet ds)
			{
				string historyQuery;
				Brareza.Common.GuidCollection dataClassGuids;
				// Replacement runs first so the association check sees the final query text.
				this.ReplaceTablesWithFunctions(this.m_originalQuery.ResolvedQueryString, out historyQuery, out dataClassGuids);

				using (DatabaseContext ctx = DatabaseContext.GetContext())
				{
					// does the query reference the association table, if so we need to write it
					if (historyQuery.IndexOf("ResourceAssociation")>-1 )
					{
						// The snapshot table is a temp table bound to this connection, so the
						// query must run on the same context.
						ReportHistoryHelper.CreateAssociationSnapshotTableCommand( ctx, this.m_AtTime).ExecuteNonQuery();
						historyQuery = ReportHistoryHelper.ReplaceAssociationTable( historyQuery );
					}

					// Functions are recreated on every run so they match the current data class
					// columns.
					ReportHistoryHelper.CreateTableHistorySqlFunctions(dataClassGuids);
					
					SqlDataAdapter da = (SqlDataAdapter)ctx.CreateDataAdapter(historyQuery);
					// Every replaced table calls its function with this one date parameter.
					da.SelectCommand.Parameters.AddWithValue(DateParam, this.m_AtTime);

					this.m_originalQuery.Parameters.AddParametersToCommand(da.SelectCommand);
					da.Fill(ds);
				}
			}

			/// <summary>
			/// replaces the tables with the sql functions which return the contents of that table
			/// at the requested time
			/// </summary>
			/// <param name="query"></param>
			/// <returns></returns>
			private void ReplaceTablesWithFunctions(string query, out string historyQuery, out GuidCollection replacedTables)
			{
				replacedTables = new GuidCollection();
				// figure out what the sql functions which can provide these tables will be called

				historyQuery = query;
				// Each table name found in the query text as a whole word is replaced.
				Hashtable dataClassTables = GetInventoryTables();

				foreach( DictionaryEntry de in dataClassTables)
				{
					Guid dataClassGuid = (Guid)de.Key;
					string tableName = (string)de.Value;

					string functionName = string.Format("{0}({1})", GetHistoryFunctionName(tableName), DateParam);
					string tablePattern = @"\b" + Regex.Escape(tableName) + @"\b";
					if ( Regex.IsMatch(historyQuery, tablePattern) )
					{
						// Whole word replace: a short table name that is part of a longer one
						// leaves that longer name alone.
						historyQuery= Regex.Replace(historyQuery, tablePattern, functionName);
						replacedTables.Add(dataClassGuid);
					}
				}
			}

			/// <summary>
			/// returns a hashtable containing which tables are inventory tables.  The hashtable has guids as keys and
			/// names as values
			/// </summary>
			/// <returns></returns>
			private System.Collections.Hashtable GetInventoryTables()
			{

				System.Collections.Hashtable inventoryTablesHashTable = new System.Collections.Hashtable();
				string sqlString = "select Guid, DataTableName from DataClass";
				DataSet ds = new DataSet();
				using (DatabaseContext ctx = DatabaseContext.GetContext())
				{
					SqlCommand cmd = (SqlCommand)ctx.CreateCommand(sqlString);
					using (SqlDataReader rdr = cmd.ExecuteReader())
					{
						while (rdr.Read())
						{
							// Add throws if the DataClass table holds the same guid twice.
							inventoryTablesHashTable.Add(rdr.GetGuid(0), rdr.GetString(1));
						}
					}
				}
				return inventoryTablesHashTable;
			}
		}// HistoryQuery()
    }
}
