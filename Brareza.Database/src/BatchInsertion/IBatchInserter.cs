using System.Collections.Generic;


namespace Brareza.Database.BatchInsertion
{
	/// <summary>
	/// Provides different options for what to do if a table already exists.
	/// </summary>
	public enum TableCreationOptions
	{
		/// <summary>
		/// Creates nothing, so an insert fails on the server if the table does not exist.
		/// </summary>
		UseExistingOnly,		// Assumes table exists and nothing more.
		/// <summary>
		/// Any rows from an earlier load are lost, because the table is dropped and created again.
		/// </summary>
		DropIfExists,
		/// <summary>
		/// Keeps the existing rows and adds the new values to them, so the same value can appear
		/// more than once.
		/// </summary>
		AppendIfExists,
		ErrorIfExists			// Throws exception if table already exists.
	}


	/// <summary>
	/// Provides a simple-to-use interface for inserting large quantities of data
	/// into tables without being concerned with the nature of the data being inserted.
	/// </summary>
	public interface IBatchInserter
	{
		/// <summary>
		/// Inserts the values from the given enumerable container into the specified
		/// table name and column name.
		/// </summary>
		/// <remarks>
		/// This method assumes that the table name has already been created.  It is up to the server to reject
		/// new tables of this type if the SQL is malformed.
		/// </remarks>
		/// <typeparam name="T"></typeparam>
		/// <param name="name"></param>
		/// <param name="columnName"></param>
		/// <param name="values"></param>
		void SimpleBulkTableInsert<T>( string name, string columnName, IEnumerable<T> values );

		/// <summary>
		/// Inserts the values from the given enumerable container into the specified
		/// temporary table name and column name.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="name"></param>
		/// <param name="columnName"></param>
		/// <param name="values"></param>
		/// <param name="create"></param>
		void SimpleBulkTempTableInsert<T>( string name, string columnName, IEnumerable<T> values, TableCreationOptions create );

		/// <summary>
		/// Drops the specified temporary table name in the database.
		/// </summary>
		/// <param name="name"></param>
		void DropTempTable( string name );
	}

}
