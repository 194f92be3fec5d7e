using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;

namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// Helpers shared by the asset and contract parts: installed products, item loading with full access, sql text.
	/// </summary>
	public static class GeneralUtilities
	{
		public static bool IsProductInstalled(Guid productGuid)
		{
			foreach (Guid installed in ProductManager.InstalledProducts)
			{
				if (installed == productGuid)
					return true;
			}
			return false;
		}

		public static bool IsAssetProductInstalled()
		{
			return IsProductInstalled(AssetConstants.AssetProductGuid);
		}

		public static bool IsContractProductInstalled()
		{
			return IsProductInstalled(ContractConstants.ContractProductGuid);
		}

		public static bool IsAssetSolutionInstalled()
		{
			return IsAssetProductInstalled();
		}

		public static bool IsContractSolutionInstalled()
		{
			return IsContractProductInstalled();
		}

		/// <summary>
		/// Loads an item writable, ignoring its class attributes and the caller's security.
		/// </summary>
		public static IItem GetItemWithMaxAccess(Guid itemGuid)
		{
			return Item.GetItem(itemGuid, ItemLoadFlags.WriteableIgnoreAll);
		}

		public static ItemCollection GetItemsWithMaxAccess(IEnumerable<Guid> itemGuids)
		{
			return Item.GetItems(itemGuids, ItemLoadFlags.WriteableIgnoreAll);
		}

		/// <summary>
		/// Formats each value with format ({0} is the value) and joins the results with separator.
		/// </summary>
		public static string CreateExpression(string format, string separator, IEnumerable values)
		{
			StringBuilder expression = new StringBuilder();
			foreach (object value in values)
			{
				if (expression.Length > 0)
					expression.Append(separator);
				expression.AppendFormat(format, value);
			}
			return expression.ToString();
		}

		/// <summary>
		/// Runs the text of each node as one sql statement.
		/// </summary>
		public static void ExecuteSqlNodes(XmlNodeList sqlNodes)
		{
			foreach (XmlNode sqlNode in sqlNodes)
			{
				string sql = sqlNode.InnerText;
				if (sql.Trim().Length > 0)
					DatabaseAbilities.ExecuteNonQuery(CommandType.Text, sql);
			}
		}
	}
}
