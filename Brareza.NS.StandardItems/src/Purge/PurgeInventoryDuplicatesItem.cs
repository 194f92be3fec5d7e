using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Text;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.ItemActions;

namespace Brareza.NS.StandardItems.Purge
{
	/// <summary>
	/// This class is used for executing inventory item deletion
	/// </summary>
	[Serializable]
	[Guid("228DB99B-840F-41e2-B979-D779487E793A")]
	public class PurgeInventoryDuplicatesItem : ItemManagement.Item, ItemManagement.IItemScheduling
	{
		/// <summary>
		/// Purges duplicate rows from the inventory data class tables.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			EventLog.ReportInfo("Purging of duplicate inventory data rows beginning.");
			this.PurgeInventoryDuplicates();
			EventLog.ReportInfo("Purging of duplicate inventory data rows now complete.");
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public PurgeInventoryDuplicatesItem()
		{
			// empty for initialization
		}

		/// <summary>
		/// Duplicate is determined by: [_ResourceGuid] + [Any_Key_Attributes...]	
		/// 
		/// Some inventory data classes have (multiple) key attributes defined. 
		/// First get a full list of all such classes.
		/// 
		/// Group the data by the attributes defined as key, put the rows to keep into a temp table.
		/// Using the key criteria build a delete based on each classes' inv data table name (Class.DataTableName).
		/// </summary>
		private void PurgeInventoryDuplicates()
		{
			try
			{
				// Returns one row per ordinary data class (ClassType 0) that has at least one
				// attribute with a non-zero KeyIndex. Classes without key attributes are never
				// purged.
				string inventoryClassesWithKeyAttributes = @"

					select dca.InvClassId, dc.[Name], dc.Guid, dc.DataTableName from DataClass dc
					join
					(
						select distinct InvClassId from DataClassAttribute
						where KeyIndex is not null
						and KeyIndex <> 0
					) dca on dc.[id]=dca.InvClassId
					where dc.ClassType = 0

				";

				// Lists the key column names for one class. The rows come back in no guaranteed
				// order, which is harmless because the columns are only used in GROUP BY and
				// equality joins.
				string keyAttributesForClassBREAK = @"

					select dca.InvClassId, dca.AttrName from DataClassAttribute dca 
					where 
						dca.KeyIndex is not null 
						and dca.KeyIndex <> 0
						and dca.InvClassId = @InvClassId

				";					

				// Recreates the temp table for each class so that row ids left over from the
				// previous class cannot drive deletes against the wrong table.
				string prepDupedRowIdTable = @"

					if (object_id('tempdb..#DupeRows') is not null)
						drop table #DupeRows

					create table #DupeRows (rowid int not null, primary key (rowid))

				";				

				// Keeps the highest _id in each group of [_ResourceGuid] plus key columns that has
				// more than one row. {1} is a comma-prefixed column list, for example
				// ",[Name],[Version]", so it can follow [_ResourceGuid] directly.
				string spot1 =  @"

					insert into #DupeRows
					select a.rowid from (
					select max([_id]) as rowid, count(1) as DupeCount from [{0}] 
					group by [_ResourceGuid] {1}
					) a where a.DupeCount > 1

				";

				// Joins every row to the kept row of its group through the same key columns ({1}
				// holds "and b.[x]=c.[x]" clauses) and deletes everything except the kept _id. Key
				// columns holding NULL never compare equal, so such rows are left in place.
				string spot2 =  @"

					delete b from [{0}] b
					join (
						select * from #DupeRows d join [{0}] a on d.rowid=a.[_id]
					) c on b.[_ResourceGuid]=c.[_ResourceGuid] 
					{1}
					where b.[_id] <> c.[_id]

					select @@ROWCOUNT

				";

				string cleanupDupedRowIdTable = @"

					if (object_id('tempdb..#DupeRows') is not null)
						drop table #DupeRows

				";			

				// The temp table lives only for this connection, so every command below must go
				// through this same context.
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					DataTable results = new DataTable();
					SqlCommand getInventoryClassesWithKeyAttributesCommand = ((SqlCommand)context.CreateCommand());
					getInventoryClassesWithKeyAttributesCommand.CommandText = inventoryClassesWithKeyAttributes;					
					SqlDataAdapter da = (SqlDataAdapter)context.CreateDataAdapter(getInventoryClassesWithKeyAttributesCommand);
					da.Fill(results);
					string reportToLog = string.Format("{0} inventory classes present that implement key attributes.", results.Rows.Count);

					Logging.EventLog.ReportVerbose(reportToLog);

					foreach(DataRow inventoryClass in results.Rows)	
					{
						// Step 1.: Create temp table with rows that need deleting.

						int invClassId = int.Parse(inventoryClass[0].ToString());
						string invClassName = inventoryClass[1].ToString();
						Guid invClassGuid  = new Guid(inventoryClass[2].ToString());
						// Doubling "]" keeps a table name containing a bracket from closing the
						// [..] quoting early. The same is done for the column names.
						string invClassTableName = inventoryClass[3].ToString().Replace("]", "]]");
						StringBuilder keyColumns = new StringBuilder("");
						StringBuilder dynamicDeleteSQL = new StringBuilder("");
						StringBuilder dynamicDeleteSQLJoin = new StringBuilder("");

						EventLog.ReportVerbose(string.Format("***** Checking class '{0}' for duplicate inventory rows ***** \n\r({1})", invClassName, invClassGuid.ToString())); 

						SqlCommand getInvKeyAttributesForClassCommand = ((SqlCommand)context.CreateCommand(keyAttributesForClassBREAK));
						getInvKeyAttributesForClassCommand.Parameters.AddWithValue("@InvClassId", invClassId);

						using(SqlDataReader getInvKeyAttributesForClass = (SqlDataReader)getInvKeyAttributesForClassCommand.ExecuteReader())
						{
							while(getInvKeyAttributesForClass.Read())	
							{
								string keyColumnName = getInvKeyAttributesForClass.GetString(1).Replace("]", "]]");
								keyColumns.AppendFormat(@"[{0}]", keyColumnName);
								dynamicDeleteSQL.AppendFormat(@",[{0}]", keyColumnName);
								dynamicDeleteSQLJoin.AppendFormat(@"and b.[{0}]=c.[{0}] ", keyColumnName);
							}
								
						}

						// create/cleanup the temp tables for rows to dupe
						context.CreateCommand(prepDupedRowIdTable).ExecuteNonQuery();

						// setting the key aggregations in the sql statement
						SqlCommand findAllExtraResourceDupesCommand = (SqlCommand)context.CreateCommand();
						// With zero key columns the GROUP BY falls back to _ResourceGuid alone.
						// The class query only returns classes with key attributes, so normally at
						// least one column is present.
						findAllExtraResourceDupesCommand.CommandText = string.Format(spot1, invClassTableName, dynamicDeleteSQL.ToString());
						findAllExtraResourceDupesCommand.ExecuteNonQuery();

						// Step 2. Drop erroneous rows from the data class table

						int findAllExtraResourceDupesCommandCount = int.Parse(context.CreateCommand("select count(1) from #DupeRows").ExecuteScalar().ToString());
						EventLog.ReportVerbose(string.Format("{0} resources have duplicate rows for the class '{1}' based on the key attributes {2}.", findAllExtraResourceDupesCommandCount, invClassName, keyColumns.ToString()));				

						// delete from class table
						if (findAllExtraResourceDupesCommandCount > 0)
						{
							// A failure on one class is logged as a warning, and the loop
							// continues with the next class.
							try
							{
								SqlCommand deleteCachedInventoryDataForClass = (SqlCommand)context.CreateCommand();
								deleteCachedInventoryDataForClass.CommandText = string.Format(spot2, invClassTableName, dynamicDeleteSQLJoin.ToString());
								int purgedRows = int.Parse(deleteCachedInventoryDataForClass.ExecuteScalar().ToString());
								EventLog.ReportVerbose(string.Format("{0} rows purged, that were duplicates for the class '{1}', from the table '{2}'.", purgedRows, invClassName, invClassTableName));			
							}
							catch(Exception)
							{
								EventLog.ReportWarning(string.Format("Failed to purge duplicate inventory items for dataclass {0}", invClassName));
							}
						}

					}
					
					// Only reached if no exception escaped the loop; otherwise the temp table
					// remains until the connection closes.
					context.CreateCommand(cleanupDupedRowIdTable).ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				EventLog.ReportException("Unexpected failure while purging duplicate rows from inventory class data tables.", ex);
			}
		}
		
	}
}
