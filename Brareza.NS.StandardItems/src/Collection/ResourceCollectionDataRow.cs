/*
 * Reads and writes the two update dates of one Collection row, keyed by the collection Guid. The
 * fields use Brareza.Common.Utils.SqlDataTimeMinValue to mean "not set", and HasBeenUpdated tests
 * LastUpdated against it. The constructor either starts both fields at that value or loads them
 * through Fetch. UpdateOrInsert writes them back with one statement that updates the row or
 * creates it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;

using Brareza.NS.Logging;
using Brareza.Common;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Represents a row in the Collection table 
	/// </summary>
	[Serializable]
	public class ResourceCollectionDataRow
	{
		public DateTime LastUpdated;
		public DateTime LastUpdateEventDate;

		/// <summary>
		/// UpdateOrInsert uses this to choose between sending LastUpdated and sending NULL.
		/// </summary>
		public bool HasBeenUpdated
		{
			get
			{
				return this.LastUpdated != Brareza.Common.Utils.SqlDataTimeMinValue;
			}
		}	

		#region contructors	
		public ResourceCollectionDataRow( Guid collectionGuid )
            : this(collectionGuid, false)
        {
		}

        /// <summary>
        /// Loads a new or existing datarow
        /// </summary>
        public ResourceCollectionDataRow(Guid collectionGuid, bool isNew)
        {
            // A new row does not touch the database, and HasBeenUpdated starts out false.
            if (isNew)
            {
                LastUpdated = Brareza.Common.Utils.SqlDataTimeMinValue;
                LastUpdateEventDate = Brareza.Common.Utils.SqlDataTimeMinValue;
            }
            else
            {
                // Fetch opens its own nested context inside this one, and the commit runs only
                // after Fetch returns without throwing.
                using (DatabaseContext context = DatabaseContext.GetContext(true))
                {
                    // Fetch wraps the SqlExceptions from its query, so one caught here comes from
                    // elsewhere in this block, such as Commit.
                    try
                    {
                        this.Fetch(collectionGuid);
                        context.Commit();
                    }
                    catch (SqlException ex)
                    {
                        throw new BrireRenException("Failed to Fetch Collection data row.", ex);
                    }
                }
            }
            
        }
        #endregion

		private void Fetch(Guid collectionGuid)
		{
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				// Read a row from the database table
				System.Data.DataTable theTable = new System.Data.DataTable();

				SqlDataAdapter dataAdapter = null;
				SqlCommand updateCommand;

                try
                {
                    updateCommand = (SqlCommand)dbContext.CreateCommand();

                    updateCommand.CommandText = "SELECT * FROM Collection WHERE Guid = @collectionGuid";
                    updateCommand.Parameters.AddWithValue("@collectionGuid", collectionGuid);

                    dataAdapter = new SqlDataAdapter(updateCommand);
                    dataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    // Only a SqlException from building the query or from Fill gets the Guid in
                    // its message. The row-count check below throws for zero rows and also for two
                    // or more.
                    dataAdapter.Fill(theTable);         
                }
                catch (SqlException ex)
                {
                    throw new BrireRenException("Failed to fetch Collection datarow from database. Collection guid = " + collectionGuid.ToString(), ex);
                }

				// See if any rows came back.
				if( theTable.Rows.Count != 1 )
					throw new BrireRenException("Failed to fetch Collection datarow from database. No rows returned." );

				// Time column
				object obj = theTable.Rows[0]["LastUpdated"];
				// NULL becomes the not-set value. For example, a row with NULL LastUpdated loads
				// with HasBeenUpdated false, and saving it unchanged writes NULL back. A
				// non-DateTime value fails the cast with InvalidCastException.
				if (obj is DBNull)
					LastUpdated = Brareza.Common.Utils.SqlDataTimeMinValue;
				else
					LastUpdated = (DateTime)obj;

				obj = theTable.Rows[0]["LastUpdateEventDate"];
				if (obj is DBNull)
					LastUpdateEventDate = Brareza.Common.Utils.SqlDataTimeMinValue;
				else
					LastUpdateEventDate = (DateTime)obj;


			}
		}


		/// <summary>
		/// Updates column values for a given collection guid or inserts a new row if not present
		/// </summary>
		public void UpdateOrInsert(Guid collectionGuid)
		{		

			// Insert writes both dates from this object, so a first save of a new collection
			// records them.
			String updateString = 
				"if exists (select * from Collection where Guid=@collectionGuid) \n" +
				"\t\tupdate Collection\n" + 
				"\t\tSET  LastUpdated=@lastUpdated, LastUpdateEventDate=@lastUpdateEventDate, " + 
				"ModifiedDate=GETDATE(), " +
				"LegacySolutionGroupGuid=@legacySolutionGroupGuid \n" +
				"\t\tWHERE Guid=@collectionGuid \n" +	
				" else \n" +
				"\t\tinsert into Collection ( Guid, LegacySolutionGroupGuid, LastUpdated, LastUpdateEventDate, CreatedDate, ModifiedDate ) " +
				"\t\tvalues ( @collectionGuid, @legacySolutionGroupGuid, " + 
				"@lastUpdated, @lastUpdateEventDate, GETDATE(), GETDATE()); \n";	
				

			// The if exists, update, else insert batch goes as one command. ModifiedDate comes
			// from the server's GETDATE(), and only the insert branch sets CreatedDate.
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand updateCommand = (SqlCommand)dbContext.CreateCommand(updateString);

                updateCommand.Parameters.AddWithValue("@collectionGuid", collectionGuid);				
                updateCommand.Parameters.AddWithValue("@legacySolutionGroupGuid", Guid.Empty);
            			
				if (HasBeenUpdated)
					updateCommand.Parameters.AddWithValue("@lastUpdated", (SqlDateTime)this.LastUpdated);
				else
                    updateCommand.Parameters.AddWithValue("@lastUpdated", SqlDateTime.Null);

				// DateTime.MinValue goes as NULL because SqlDateTime cannot hold it. Any other
				// value is cast, and the cast throws SqlTypeException for dates outside the
				// SqlDateTime range. That happens before the try below, so it is not wrapped.
				if (LastUpdateEventDate != DateTime.MinValue)
					updateCommand.Parameters.AddWithValue("@lastUpdateEventDate", (SqlDateTime)LastUpdateEventDate);
				else
					updateCommand.Parameters.AddWithValue("@lastUpdateEventDate", SqlDateTime.Null);

				try
				{
					updateCommand.ExecuteNonQuery();
				}
				catch	( SqlException ex )
				{
					throw new BrireRenException("Database update failed for Collection Row. Guid=" + collectionGuid.ToString(), ex);
				}
			}
		}



	}
}
