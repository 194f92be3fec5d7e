using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.Installation;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Backup
{
	/// <summary>
	/// The server's database, backed up and restored by SQL Server itself into the group's folder (a path
	/// the SQL Server reaches); SQL Server keeps the file, the backup's password does not cover it.
	/// </summary>
	internal class DatabaseBackupProvider : BackupProvider
	{
		private static readonly Guid DatabaseGuid = new Guid("f5d576ff-54fe-450d-a1d6-f0a96fea30df");

		public DatabaseBackupProvider()
			: base(new Guid("5a8ba5c0-fd59-45ca-a71d-1696c1357c10"), "Database")
		{
		}

		public override IList<KeyValuePair<Guid, string>> Content
		{
			get { return new[] { new KeyValuePair<Guid, string>(DatabaseGuid, DbConfiguration.Catalog) }; }
		}

		public override void Backup(Guid content, string folder, string password)
		{
			Execute("BACKUP DATABASE @database TO DISK = @file WITH INIT", FileOf(content, folder));
		}

		public override void Restore(Guid content, string folder, string password)
		{
			Execute("USE master\r\n" +
				"DECLARE @quoted nvarchar(260) = QUOTENAME(@database)\r\n" +
				"EXEC (N'ALTER DATABASE ' + @quoted + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE')\r\n" +
				"RESTORE DATABASE @database FROM DISK = @file WITH REPLACE\r\n" +
				"EXEC (N'ALTER DATABASE ' + @quoted + N' SET MULTI_USER')", FileOf(content, folder));
			// Pooled connections to the database ended with the restore.
			SqlConnection.ClearAllPools();
		}

		private static void Execute(string sql, string file)
		{
			SqlConnection connection = DbUtils.CreateConnection();
			try
			{
				using (var command = new SqlCommand(sql, connection))
				{
					command.CommandTimeout = 0;
					command.Parameters.Add("@database", SqlDbType.NVarChar, 128).Value = DbConfiguration.Catalog;
					command.Parameters.Add("@file", SqlDbType.NVarChar, 260).Value = file;
					command.ExecuteNonQuery();
				}
			}
			finally
			{
				DbUtils.CloseConnection(connection);
			}
		}
	}
}
