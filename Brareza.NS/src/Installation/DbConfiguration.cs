using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.Configuration;
using Microsoft.Win32;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// The product database setting: the DSN ("Server=h;Database=d") stored under the Notification Server registry key.
	/// </summary>
	public static class DbConfiguration
	{
		public const string RegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brareza\eXpress\Notification Server";
		public const string DsnValueName = "DBDsn";

		/// <summary>
		/// The SQL login password; null means integrated security.
		/// </summary>
		public static string Password { get; internal set; }

		public static string UserName { get; internal set; }

		public static string Server { get { return DsnPart("SERVER"); } }

		public static string Catalog { get { return DsnPart("DATABASE"); } }

		/// <summary>
		/// The connect timeout in seconds the DSN names ("Connect Timeout=n"), else SqlClient's default.
		/// </summary>
		public static int ConnectTimeout
		{
			get
			{
				int timeout;
				return int.TryParse(DsnPart("CONNECT TIMEOUT"), out timeout) ? timeout : 15;
			}
		}

		/// <summary>
		/// Deletes every item the product installed; an item that fails to delete is logged and the others still go.
		/// </summary>
		public static void UninstallItemsForProduct(Guid productGuid, string productName)
		{
			var items = Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteContainer(
				"select [Guid] from [Item] where [ProductGuid] = @product and [Guid] <> @product",
				new System.Collections.Generic.List<Guid>(), (reader, list) => list.Add(reader.GetGuid(0)), "@product", productGuid);
			foreach (Guid itemGuid in items)
			{
				try
				{
					Brareza.NS.ItemManagement.Item.DeleteItem(itemGuid);
				}
				catch (Exception ex)
				{
					Brareza.NS.Logging.EventLog.ReportWarning("Uninstalling product '" + productName + "' could not delete item " + itemGuid.ToString("B"), ex);
				}
			}
		}

		/// <summary>
		/// Points the server at the database <paramref name="dbname"/> on <paramref name="server"/>: connects as the
		/// account given (a Windows account "DOMAIN\user", or none, with integrated security, another name as a SQL
		/// login), creates the database when it is missing and <paramref name="createDatabase"/> is set, then keeps
		/// the account for the server's connections and stores the DSN with the timeout (seconds).
		/// </summary>
		internal static void SetupDatabase(string user, string password, string server, string dbname, int timeout, bool createDatabase)
		{
			bool integrated = IsIntegrated(user);
			using (var connection = new SqlConnection(ConnectionStringOf(server, "master", timeout, user, integrated ? null : password)))
			using (var command = new SqlCommand(
				"IF DB_ID(@name) IS NULL\r\n" +
				"	IF @create = 0 RAISERROR(N'The database %s does not exist.', 16, 1, @name)\r\n" +
				"	ELSE BEGIN DECLARE @sql nvarchar(300) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC (@sql) END", connection))
			{
				connection.Open();
				command.CommandTimeout = timeout;
				command.Parameters.Add("@name", SqlDbType.NVarChar, 128).Value = dbname;
				command.Parameters.Add("@create", SqlDbType.Bit).Value = createDatabase;
				command.ExecuteNonQuery();
			}
			UserName = integrated ? null : user;
			Password = integrated ? null : password;
			Registry.SetValue(RegistryKey, DsnValueName, "Server=" + server + ";Database=" + dbname + ";Connect Timeout=" + timeout);
			AppIdentityChangedMessage.RaiseIdentityChangeNotification(AppIdentityChangedMessage.IdentityType.kDatabaseIdentity, user, password);
		}

		/// <summary>
		/// Gives the reporting account read access to the database <paramref name="dbname"/> on <paramref name="server"/>:
		/// the installing account connects with integrated security and adds the account's login (a Windows login, or a
		/// SQL login with the password) when there is none, its database user, and puts that user in db_datareader.
		/// </summary>
		internal static void ConfigureReportingDatabase(string user, string password, string server, string dbname)
		{
			using (var connection = new SqlConnection(ConnectionStringOf(server, dbname, ConnectTimeout, null, null)))
			using (var command = new SqlCommand(
				"IF SUSER_SID(@user) IS NULL\r\n" +
				"	IF @windows = 1 EXEC sp_grantlogin @user ELSE EXEC sp_addlogin @user, @password\r\n" +
				"DECLARE @member sysname = (SELECT name FROM sys.database_principals WHERE sid = SUSER_SID(@user))\r\n" +
				"IF @member IS NULL\r\n" +
				"BEGIN\r\n" +
				"	EXEC sp_grantdbaccess @user\r\n" +
				"	SET @member = @user\r\n" +
				"END\r\n" +
				"EXEC sp_addrolemember N'db_datareader', @member", connection))
			{
				connection.Open();
				command.Parameters.Add("@user", SqlDbType.NVarChar, 128).Value = user;
				command.Parameters.Add("@password", SqlDbType.NVarChar, 128).Value = (object)password ?? DBNull.Value;
				command.Parameters.Add("@windows", SqlDbType.Bit).Value = IsIntegrated(user);
				command.ExecuteNonQuery();
			}
		}

		private static bool IsIntegrated(string user)
		{
			return string.IsNullOrEmpty(user) || user.IndexOf('\\') >= 0;
		}

		/// <summary>
		/// The connection string for the catalog on the server; a null password means integrated security.
		/// </summary>
		private static string ConnectionStringOf(string server, string catalog, int timeout, string user, string password)
		{
			var builder = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = catalog, ConnectTimeout = timeout };
			if (password == null)
				builder.IntegratedSecurity = true;
			else
			{
				builder.UserID = user ?? string.Empty;
				builder.Password = password;
			}
			return builder.ConnectionString;
		}

		public static string ConnectionString
		{
			get { return ConnectionStringOf(Server, Catalog, ConnectTimeout, UserName, Password); }
		}

		/// <summary>
		/// One value of the DSN; keys match case-insensitively, a later duplicate wins, a missing one gives "".
		/// </summary>
		private static string DsnPart(string key)
		{
			string dsn = Registry.GetValue(RegistryKey, DsnValueName, null) as string ?? string.Empty;
			string result = string.Empty;
			foreach (string parameter in dsn.Split(';'))
			{
				string[] pair = parameter.Split('=');
				if (pair.Length > 1 && string.Equals(pair[0].Trim(), key, StringComparison.OrdinalIgnoreCase))
					result = pair[1].Trim();
			}
			return result;
		}
	}
}
