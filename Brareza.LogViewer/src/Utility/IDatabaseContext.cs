/*
 * Internal disposable context that creates SQL Server commands, text by default, and processes
 * exceptions.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Brareza.LogViewer.Utility{
	interface IDatabaseContext : IDisposable{
		SqlCommand CreateCommand(string sql, CommandType type = CommandType.Text);
		void ProcessException(Exception ex);
	}
}
