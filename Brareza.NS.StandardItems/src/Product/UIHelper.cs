using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.StandardItems.Product
{
	// Installs the console UI a product descriptor declares. Each element is the row of the table of its kind: matched on its guid attribute (or, for mappings without one, on all its attributes), its attributes filling the columns of the same name. Unconfiguring deletes the rows the elements name.
	public static class UIHelper
	{
		public static void ConfigureConsoles(XmlNodeList nodes) { Configure("Console", Guid.Empty, nodes); }
		public static void UnconfigureConsoles(XmlNodeList nodes) { Unconfigure("Console", nodes); }
		public static void ConfigureConsoleTabMapping(XmlNodeList nodes) { Configure("ConsoleTab", Guid.Empty, nodes); }
		public static void UnconfigureConsoleTabMapping(XmlNodeList nodes) { Unconfigure("ConsoleTab", nodes); }
		public static void ConfigureTabTreeMapping(XmlNodeList nodes) { Configure("TabTree", Guid.Empty, nodes); }
		public static void UnconfigureTabTreeMapping(XmlNodeList nodes) { Unconfigure("TabTree", nodes); }
		public static void ConfigureConsoleToolbarButtonMapping(XmlNodeList nodes) { Configure("ConsoleToolbarButton", Guid.Empty, nodes); }
		public static void UnconfigureConsoleToolbarButtonMapping(XmlNodeList nodes) { Unconfigure("ConsoleToolbarButton", nodes); }
		public static void ConfigureResourceTools(Guid productGuid, XmlNodeList nodes) { Configure("ResourceTool", productGuid, nodes); }
		public static void ConfigureTreeOverrides(XmlNodeList nodes) { Configure("TreeOverride", Guid.Empty, nodes); }
		public static void ConfigureTabs(XmlNodeList nodes) { Configure("Tab", Guid.Empty, nodes); }
		public static void UnconfigureTabs(XmlNodeList nodes) { Unconfigure("Tab", nodes); }
		public static void ConfigureManagementTabs(Guid productGuid, XmlNodeList nodes) { Configure("ManagementTab", productGuid, nodes); }
		public static void UnconfigureManagementTabs(XmlNodeList nodes) { Unconfigure("ManagementTab", nodes); }
		public static void ConfigureResourceTabs(XmlNodeList nodes) { Configure("ResourceTab", Guid.Empty, nodes); }
		public static void UnconfigureResourceTabs(XmlNodeList nodes) { Unconfigure("ResourceTab", nodes); }
		public static void ConfigureComputerResourceTabs(XmlNodeList nodes) { Configure("ComputerResourceTab", Guid.Empty, nodes); }
		public static void UnconfigureComputerResourceTabs(XmlNodeList nodes) { Unconfigure("ComputerResourceTab", nodes); }
		public static void ConfigureTreeNodes(Guid productGuid, XmlNodeList nodes) { Configure("TreeNode", productGuid, nodes); }
		public static void ConfigureDashboards(Guid productGuid, XmlNodeList nodes) { Configure("Dashboard", productGuid, nodes); }
		public static void ConfigureToolbarButtons(XmlNodeList nodes) { Configure("ToolbarButton", Guid.Empty, nodes); }
		public static void UnconfigureToolbarButtons(XmlNodeList nodes) { Unconfigure("ToolbarButton", nodes); }
		public static void ConfigureRMDescriptionProcs(Guid productGuid, XmlNodeList nodes) { Configure("RMDescriptionProc", productGuid, nodes); }
		public static void UnconfigureRMDescriptionProcs(Guid productGuid, XmlNodeList nodes) { Unconfigure("RMDescriptionProc", nodes); }
		public static void ConfigureRMDescriptionIgnoreFields(Guid productGuid, XmlNodeList nodes) { Configure("RMDescriptionIgnoreField", productGuid, nodes); }
		public static void UnconfigureRMDescriptionIgnoreFields(Guid productGuid, XmlNodeList nodes) { Unconfigure("RMDescriptionIgnoreField", nodes); }
		public static void ConfigureRMResourceTypeTasks(Guid productGuid, XmlNodeList nodes) { Configure("RMResourceTypeTask", productGuid, nodes); }
		public static void UnconfigureRMResourceTypeTasks(Guid productGuid, XmlNodeList nodes) { Unconfigure("RMResourceTypeTask", nodes); }
		public static void ConfigureRMResourceTypeSummaryMenus(Guid productGuid, XmlNodeList nodes) { Configure("RMResourceTypeSummaryMenu", productGuid, nodes); }
		public static void UnconfigureRMResourceTypeSummaryMenus(Guid productGuid, XmlNodeList nodes) { Unconfigure("RMResourceTypeSummaryMenu", nodes); }
		public static void ConfigureRMResourceTypeAssociations(Guid productGuid, XmlNodeList nodes) { Configure("RMResourceTypeAssociation", productGuid, nodes); }
		public static void UnconfigureRMResourceTypeAssociations(Guid productGuid, XmlNodeList nodes) { Unconfigure("RMResourceTypeAssociation", nodes); }
		public static void ConfigureRMResourceTypeViewMenus(Guid productGuid, XmlNodeList nodes) { Configure("RMResourceTypeViewMenu", productGuid, nodes); }
		public static void UnconfigureRMResourceTypeViewMenus(Guid productGuid, XmlNodeList nodes) { Unconfigure("RMResourceTypeViewMenu", nodes); }
		public static void ConfigureRMResourceTypeHomeMenus(Guid productGuid, XmlNodeList nodes) { Configure("RMResourceTypeHomeMenu", productGuid, nodes); }
		public static void UnconfigureRMResourceTypeHomeMenus(Guid productGuid, XmlNodeList nodes) { Unconfigure("RMResourceTypeHomeMenu", nodes); }
		public static void ConfigureRMResourceTypeWebParts(Guid productGuid, XmlNodeList nodes) { Configure("RMResourceTypeWebPart", productGuid, nodes); }
		public static void UnconfigureRMResourceTypeWebParts(Guid productGuid, XmlNodeList nodes) { Unconfigure("RMResourceTypeWebPart", nodes); }

		// Adds or updates the row of each element; a table with a ProductGuid column records the product too.
		internal static void Configure(string table, Guid productGuid, XmlNodeList nodes)
		{
			if (nodes == null || nodes.Count == 0)
				return;
			using (AdminDatabaseContext context = AdminDatabaseContext.GetContext(true))
			{
				SqlDataAdapter adapter = new SqlDataAdapter((SqlCommand)context.CreateCommand("select * from " + Table(table)));
				DataTable rows = new DataTable();
				rows.Locale = CultureInfo.InvariantCulture;
				adapter.Fill(rows);
				using (new SqlCommandBuilder(adapter))
				{
					foreach (XmlNode node in nodes)
					{
						if (node.NodeType != XmlNodeType.Element)
							continue;
						string filter = RowFilter(node);
						DataRow[] found = filter.Length == 0 ? new DataRow[0] : rows.Select(filter);
						DataRow row = found.Length > 0 ? found[0] : rows.NewRow();
						foreach (XmlAttribute attribute in node.Attributes)
							if (rows.Columns.Contains(attribute.Name))
								row[attribute.Name] = attribute.Value;
						if (productGuid != Guid.Empty && rows.Columns.Contains("ProductGuid"))
							row["ProductGuid"] = productGuid;
						if (rows.Columns.Contains("ModifiedDate"))
							row["ModifiedDate"] = DateTime.Now;
						if (found.Length == 0)
						{
							if (rows.Columns.Contains("CreatedDate"))
								row["CreatedDate"] = DateTime.Now;
							rows.Rows.Add(row);
						}
					}
					adapter.Update(rows);
				}
				context.Commit();
			}
		}

		internal static void Unconfigure(string table, XmlNodeList nodes)
		{
			if (nodes == null)
				return;
			foreach (XmlNode node in nodes)
			{
				if (node.NodeType != XmlNodeType.Element)
					continue;
				var where = new StringBuilder();
				var parameters = new System.Collections.Generic.List<object>();
				foreach (XmlAttribute attribute in node.Attributes)
				{
					if (node.Attributes["guid"] != null && attribute.Name != "guid")
						continue;
					string name = "@p" + parameters.Count / 2;
					where.Append(where.Length == 0 ? " where " : " and ").Append(Column(attribute.Name)).Append(" = ").Append(name);
					parameters.Add(name);
					parameters.Add(attribute.Value);
				}
				if (where.Length > 0)
					DatabaseAbilities.ExecuteNonQuery("delete from " + Table(table) + where, parameters.ToArray());
			}
		}

		// Deletes every row the product configured in the table.
		internal static void Unconfigure(string table, Guid productGuid)
		{
			DatabaseAbilities.ExecuteNonQuery("delete from " + Table(table) + " where [ProductGuid] = @productGuid", "@productGuid", productGuid);
		}

		// The DataTable filter that finds an element's row: its guid, or all its attributes when it has none.
		private static string RowFilter(XmlNode node)
		{
			var filter = new StringBuilder();
			foreach (XmlAttribute attribute in node.Attributes)
			{
				if (node.Attributes["guid"] != null && attribute.Name != "guid")
					continue;
				if (filter.Length > 0)
					filter.Append(" and ");
				filter.Append(Column(attribute.Name)).Append(" = '").Append(attribute.Value.Replace("'", "''")).Append('\'');
			}
			return filter.ToString();
		}

		private static string Table(string name)
		{
			return "[dbo]." + Column(name);
		}

		private static string Column(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}
	}
}
