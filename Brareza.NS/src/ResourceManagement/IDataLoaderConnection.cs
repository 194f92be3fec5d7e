using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// Transactions are started and ended through this connection, and inserters are opened from
	/// it.
	/// </summary>
	public interface IDataLoaderConnection : IDisposable
	{
		void Open();
		void Close();

		void ExecuteSQLNoResults( string query );
		/// <summary>
		/// rowsAffected reports how many rows the statement changed.
		/// </summary>
		void ExecuteSQLNoResults( string query, out int rowsAffected );

		/// <summary>
		/// Commit or roll back on this same connection before closing it.
		/// </summary>
		void BeginTransaction( IsolationLevel isolationLevel );
		void CommitTransaction();
		void RollbackTransaction();

        void OpenInserter(string dataTableName, out IDataLoaderInserter inserter, bool isEventTable);
    }

    //Allows us to fix API without breaking BC
    public interface IDataLoaderConnection2 : IDataLoaderConnection
    {
        //Estimated row count allows us to make full use of the batch commit target size and eliminates the need for AutoCommit in many cases
        void OpenInserter2(string dataTableName, out IDataLoaderInserter2 inserter, bool isEventTable, int estimatedRowCount);
        /// <summary>
        /// Unlike OpenInserter2, this returns the inserter directly instead of through an out
        /// parameter.
        /// </summary>
        IDataLoaderInserter2 CreateInserter( string dataTableName, bool isEventTable, int estimatedRowCount );
    }

    /// <summary>
    /// Set the columns for a row, then call AddRow. CommitBatch writes the rows gathered so far,
    /// and Close ends the inserter.
    /// </summary>
    public interface IDataLoaderInserter : IDisposable
    {
        void Close( );

        void CommitBatch( );

        void SetColumn( string name, string value );

        /// <summary>
        /// Set the NextRow marmer
        /// </summary>
        void AddRow( );
    }

    public interface IDataLoaderInserter2 : IDataLoaderInserter
    {
        /// <summary>
        /// Typed overloads of SetColumn so callers need not format values as strings.
        /// </summary>
        void SetColumn( string name, Guid value );

        void SetColumn( string name, bool value );

        void SetColumn( string name, int value );
        
        void SetColumn(string name, DateTime value);
        
        /// <summary>
        /// Sets several columns at once, each keyed by column name.
        /// </summary>
        void SetColumns(IDictionary<string, string> columns);
    }
}
