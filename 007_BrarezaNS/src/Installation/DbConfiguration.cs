using System;
using System.Data.SqlClient;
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

		public static string ConnectionString
		{
			get
			{
				var builder = new SqlConnectionStringBuilder
				{
					DataSource = Server,
					InitialCatalog = Catalog,
					ConnectTimeout = ConnectTimeout
				};
				if (Password == null)
					builder.IntegratedSecurity = true;
				else
				{
					builder.UserID = UserName ?? string.Empty;
					builder.Password = Password;
				}
				return builder.ConnectionString;
			}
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
