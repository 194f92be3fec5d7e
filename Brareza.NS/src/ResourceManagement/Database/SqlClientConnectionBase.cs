using System;
using System.Data;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.ResourceManagement.Database
{
	// Data loader connection on the product database. Open takes an admin database context for
	// the thread, so the inserters (which use the thread's context) run on the same connection
	// and in the transaction BeginTransaction starts.
	public abstract class SqlClientConnectionBase : IDataLoaderConnection2
	{
		private readonly string _mode;
		private AdminDatabaseContext _context;
		private AdminDatabaseContext _transaction;

		protected SqlClientConnectionBase(string mode)
			: this(mode, false)
		{
		}

		protected SqlClientConnectionBase(string mode, bool ignoreMissingColumns)
		{
			_mode = mode;
			IgnoreMissingColumns = ignoreMissingColumns;
		}

		// Table columns the rows do not set are left to their defaults instead of failing the row.
		protected internal bool IgnoreMissingColumns { get; private set; }

		public void Open()
		{
			if (_context == null)
				_context = AdminDatabaseContext.GetContext();
		}

		// Rolls back a transaction still open and releases the context.
		public void Close()
		{
			if (_transaction != null)
			{
				EventLog.ReportWarning("Data loader connection (" + _mode + ") closed with an open transaction; it is rolled back.");
				RollbackTransaction();
			}
			if (_context != null)
			{
				_context.Dispose();
				_context = null;
			}
		}

		public void ExecuteSQLNoResults(string query)
		{
			int rowsAffected;
			ExecuteSQLNoResults(query, out rowsAffected);
		}

		public void ExecuteSQLNoResults(string query, out int rowsAffected)
		{
			AdminDatabaseContext context = _transaction ?? _context;
			if (context == null)
				throw new InvalidOperationException("The data loader connection (" + _mode + ") is not open.");
			using (IDbCommand command = context.CreateCommand(query))
			{
				rowsAffected = command.ExecuteNonQuery();
			}
		}

		public void BeginTransaction(IsolationLevel isolationLevel)
		{
			if (_transaction != null)
				throw new InvalidOperationException("The data loader connection (" + _mode + ") already has a transaction.");
			Open();
			_transaction = AdminDatabaseContext.GetContext(true, isolationLevel);
		}

		public void CommitTransaction()
		{
			if (_transaction == null)
				throw new InvalidOperationException("The data loader connection (" + _mode + ") has no transaction.");
			try
			{
				_transaction.Commit();
			}
			finally
			{
				_transaction.Dispose();
				_transaction = null;
			}
		}

		public void RollbackTransaction()
		{
			if (_transaction == null)
				return;
			try
			{
				_transaction.Rollback();
			}
			finally
			{
				_transaction.Dispose();
				_transaction = null;
			}
		}

		public void OpenInserter(string dataTableName, out IDataLoaderInserter inserter, bool isEventTable)
		{
			inserter = CreateInserter(dataTableName, isEventTable, 0);
		}

		public void OpenInserter2(string dataTableName, out IDataLoaderInserter2 inserter, bool isEventTable, int estimatedRowCount)
		{
			inserter = CreateInserter(dataTableName, isEventTable, estimatedRowCount);
		}

		public abstract IDataLoaderInserter2 CreateInserter(string dataTableName, bool isEventTable, int estimatedRowCount);

		public void Dispose()
		{
			Close();
		}
	}
}
