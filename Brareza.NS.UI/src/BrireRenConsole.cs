/*
 * Reads a console's configuration from the database and hands tree work to a TreeBuilder chosen by
 * tree GUID. The configuration covers consoles, their tabs and toolbar buttons, the trees on a
 * tab, and published resources. GetTabs narrows a console to its tabs and GetTrees narrows a tab
 * to its trees. GetTreeXml, GetNodeXml, GetNodeUrl and GetNodeContextMenu then each act on one
 * tree, building the builder from a hashtable that must hold a boxed Guid under "TreeGuid". Every
 * database call opens and disposes its own context, so the only field kept between calls is the
 * lazily created resource manager. ItemCallback passes a menu action on to the item itself.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

using Brareza.NS.Utilities;
using Brareza.NS.Tree;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.NS.Presentation;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.NS;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.UI
{
	/// <summary>
	/// The fixed GUID gives the class a stable COM identity, and deriving from MarshalByRefObject
	/// lets callers in another application domain use it by reference.
	/// </summary>
	[System.Runtime.InteropServices.Guid("95f53c5a-6cd1-4b30-9f64-81f9b35abcdd")]
	public class BrireRenConsole : MarshalByRefObject 
	{
		public BrireRenConsole()
		{
		}
		
		#region "Accessors"
		/// <summary>
		/// NonSerialized keeps the manager out of any serialized copy of this object, so ResMgr
		/// creates it again on first access.
		/// </summary>
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		private BrarezaResourceManager ResMgr
		{
			get
			{
				// Locking before the null check means concurrent first readers create only one
				// manager; it is keyed by the type that declares this property.
				lock (this)
				{
					if (this.m_resMgr == null)
					{
						this.m_resMgr = new BrarezaResourceManager(System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType);
					}
				}

				return this.m_resMgr;
			}
		}

		#endregion

		#region "Public"
		/// <summary>
		/// Retrieve a list of consoles available.
		/// </summary>
		/// <returns>DataTable</returns>
		public DataTable GetConsoles()
		{
			// Fills a fresh table from the parameterless spGetConsoleMappings procedure; its
			// columns are whatever the procedure returns.
			DataTable dataTable = new DataTable();

			using (DatabaseContext databaseContext = DatabaseContext.GetContext())
			{
				using (IDbCommand cmd = databaseContext.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "spGetConsoleMappings";

					SqlDataAdapter sda = new SqlDataAdapter();
					// The command from the context must really be a SqlCommand, or this cast
					// throws InvalidCastException.
					sda.SelectCommand = (SqlCommand) cmd;
					sda.Fill(dataTable);
				}
			}

			return dataTable;
		}

		/// <summary>
		/// returns the first item in a tab that should be selected (if any)
		/// Empty guid is returned if no first item
		/// </summary>
		public static Guid GetDefaultItemGuid(Guid tabGuid)
		{
			// A tab with no row and a tab whose DefaultItemGuid is NULL both end with Guid.Empty
			// at the bottom.
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand cmd;
				cmd = (SqlCommand)context.CreateCommand();
				using (cmd)
				{
					cmd.CommandText = "SELECT [DefaultItemGuid] FROM Tab WHERE Guid=@Guid";
					cmd.Parameters.Add(
						"@Guid", SqlDbType.UniqueIdentifier).Value = tabGuid;

					// SecurityMonitor rewrites the query around the DefaultItemGuid column, and
					// the trustees parameter is then added so the command carries it alongside
					// @Guid.
					cmd.CommandText = SecurityMonitor.GetSecurityEnhancedSqlQuery(
						cmd.CommandText, "DefaultItemGuid", null);
					SecurityMonitor.AddTrusteesParameter(cmd, null);
					using (IDataReader reader = cmd.ExecuteReader())
					{
						// Read() is false when no tab matches, and the IsDBNull check keeps
						// GetGuid from throwing on a NULL column.
						if (reader.Read() && !reader.IsDBNull(reader.GetOrdinal("DefaultItemGuid")))
							return reader.GetGuid(reader.GetOrdinal("DefaultItemGuid"));
					}
				}
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Get the toolbar information (in a datatable) for a specific console.
		/// If the retrieved table contains no rows - then use default buttons from the toolbar
		/// to create the list of buttons.
		/// </summary>
		/// <param name="consoleGuid"></param>
		/// <returns>returns ToolbarButton.Guid, ToolbarButton.Url, ToolbarButton.ImgUrl and ToolbarButton.Tooltip</returns>
		public DataTable GetConsoleToolbar(Guid consoleGuid)
		{
			SqlDataAdapter sda = new SqlDataAdapter();
			SqlCommand cmd;
			DataTable dataTable = new DataTable();

			using (DatabaseContext databaseContext = DatabaseContext.GetContext())
			{
				using (cmd = (SqlCommand) databaseContext.CreateCommand())
				{
					// Try to query up toolbar buttons that are bound to the console
					cmd.CommandText = @"select t.Guid, t.Url, t.ImgUrl, IsNull(a.String, t.TooltipRef) as tooltip
						from ToolbarButton t inner join ConsoleToolbarButton ct 
							on t.Guid = ct.ToolbarButtonGuid
						left join StringCache a
							on t.Guid = a.BaseGuid and t.TooltipRef = a.StringRef and a.Culture = @Culture
						where (ct.ConsoleGuid = @ConsoleGuid)
						order by ct.Ordinal";
					cmd.Parameters.Add("@ConsoleGuid", SqlDbType.UniqueIdentifier).Value = consoleGuid;
					// Tooltips are localized by joining StringCache on the current UI culture
					// name, such as "en-US"; where no string exists for that culture, IsNull falls
					// back to the raw TooltipRef.
					cmd.Parameters.Add("@Culture", SqlDbType.NVarChar).Value = CultureInfo.CurrentUICulture.Name;
					sda.SelectCommand = cmd;
					sda.Fill(dataTable);

					// If there are not entries in the ConsoleToolbarButton table, use the defaults
					if (dataTable.Rows.Count == 0)
					{
						// The same command is reused, so @Culture stays bound; three fixed buttons
						// are given Ordinal 1 to 3 so they come back in that order.
						cmd.CommandText = @"select t.Guid, t.Url, t.ImgUrl, IsNull(a.String, t.TooltipRef) as tooltip
								from 
								(
									select *, Ordinal = 1 from ToolbarButton where (Guid = 'C36FEA94-93A9-4252-8BC3-CF7C8108E970')
									union 
									select *, Ordinal = 2  from ToolbarButton where (Guid = '3FE1C975-387D-4B0E-B098-CA0FE9D17B3E')
									union
									select *, Ordinal = 3  from ToolbarButton where (Guid = 'CB513F51-D50B-4B8D-94AA-B61DBD501DF1')
								) t 
								left join StringCache a
									on t.Guid = a.BaseGuid and t.TooltipRef = a.StringRef and a.Culture = @Culture
								order by t.Ordinal ASC";
						sda.SelectCommand = cmd;
						// This fill only runs after the first one returned zero rows, so the table
						// holds either the console's own buttons or the defaults, never both.
						sda.Fill(dataTable);
					}
				}
			}

			return dataTable;
		}

		/// <summary>
		/// The unboxing cast throws if args has no "TreeGuid" entry or if that entry is not a Guid;
		/// the builder's menu is returned as a string.
		/// </summary>
		public string GetNodeContextMenu(Guid nodeGuid, Hashtable args)
		{
			TreeBuilder treeBuilder;
			treeBuilder = TreeBuilder.GetBuilder((Guid)args["TreeGuid"], args);

			return treeBuilder.GetNodeContextMenu(nodeGuid).ToString();
		}

		/// <summary>
		/// The three GUIDs are parsed leniently, and only for the history entry, while the builder
		/// below still needs args["TreeGuid"] to be a boxed Guid and strNode to be a GUID string.
		/// </summary>
		public string GetNodeUrl(string strNode, Hashtable args)
		{
			Guid consoleGuid;
			Guid tabGuid;
			Guid treeGuid;

			try
			{
				// A missing entry converts to an empty string, which new Guid rejects, so the
				// catch sets Guid.Empty; a malformed string ends the same way.
				consoleGuid = new Guid(Convert.ToString(args["ConsoleGuid"]));
			}
			catch
			{
				consoleGuid = Guid.Empty;
			}
			try
			{
				tabGuid = new Guid(Convert.ToString(args["TabGuid"]));
			}
			catch
			{
				tabGuid = Guid.Empty;
			}
			try
			{
				treeGuid = new Guid(Convert.ToString(args["TreeGuid"]));
			}
			catch
			{
				treeGuid = Guid.Empty;
			}

			// A failure to save history is logged as a warning and does not stop the URL lookup.
			try
			{
				NavigationHistory.AddEntry(consoleGuid, tabGuid, treeGuid, strNode, "(ignore session)");
			}
			catch (Exception e)
			{
				Brareza.NS.Logging.EventLog.ReportWarning("Error saving navigation history entry: " + e.ToString(), "Console");
			}

			TreeBuilder treeBuilder;

			treeBuilder = TreeBuilder.GetBuilder((Guid)args["TreeGuid"], args);
			// new Guid throws FormatException if strNode is not a GUID string.
			return treeBuilder.GetNodeUrl(new Guid(strNode));
		}

		public string GetNodeXml(Guid treeGuid,
			string nodeId,
			string url,
			NameValueCollection queryString)
		{
			Hashtable queryStringHashtable = new Hashtable();

			// NameValueCollection keeps a null key for query entries such as "?abc" that have no
			// '='; they are skipped because a Hashtable key cannot be null.
			foreach (string key in queryString.Keys)
			{
				if (key != null) queryStringHashtable[key] = queryString[key];
			}


			// This is set after the copy, so it replaces any TreeGuid string from the query string
			// with a real Guid, which the cast below needs.
			queryStringHashtable["TreeGuid"] = treeGuid;

			TreeBuilder treeBuilder;

			treeBuilder = TreeBuilder.GetBuilder((Guid)queryStringHashtable["TreeGuid"], queryStringHashtable);

			TreeFragment treeFragment;
			treeFragment = treeBuilder.RetrieveFragment(new Guid(nodeId), 0);

			StringBuilder sb = new StringBuilder();

			// Disposing the writer flushes it into sb before the string is read.
			using (XmlWriter writer = XmlWriter.Create(sb))
			{
				treeFragment.OldWriteXml(writer);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Gets all published resources
		/// </summary>
		public DataTable GetResources()
		{
			// Returns the Guid and Name of every row in vResourceItem, sorted by name; an empty
			// view gives an empty table rather than null.
			DataTable dtItems = null;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				using (SqlCommand cmd = (SqlCommand)context.CreateCommand())
				{
					cmd.CommandText = "select Guid, Name from vResourceItem order by Name asc";
					SqlDataAdapter da = new SqlDataAdapter();
					da.SelectCommand = cmd;
					dtItems = new DataTable();
					da.Fill(dtItems);
				}
			}

			return dtItems;
		}

		public DataTable GetTabs(Guid consoleGuid, HttpBrowserCapabilities browser)
		{
			SqlDataAdapter sda = new SqlDataAdapter();
			SqlCommand cmd;
			DataTable dataTable = new DataTable();

			// Any level other than Full counts as down-level, which limits the tabs to those flagged
			// SupportsDownLevelBrowser.
			bool reduceForDownlevel =  (BrowserSupport.GetLevel(browser) != BrowserSupportLevel.Full) ? true : false;

			using (DatabaseContext databaseContext = DatabaseContext.GetContext())
			{
				using (cmd = (SqlCommand) databaseContext.CreateCommand())
				{
					// Query the tabs that are bound to the console
					cmd.CommandText = string.Format(@"select t.Guid, t.Url, t.NameRef 
						from Tab t inner join ConsoleTab ct 
							on t.Guid=ct.TabGuid 
						where ct.ConsoleGuid = @ConsoleGuid 
						{0}
						order by ct.Ordinal", reduceForDownlevel ? "and t.SupportsDownLevelBrowser = 1" : "");

					cmd.Parameters.Add("@ConsoleGuid", SqlDbType.UniqueIdentifier).Value = consoleGuid;
					sda.SelectCommand = cmd;
					sda.Fill(dataTable);
				}
			}
			// The rows then pass through SecurityUtilities, so the result can hold fewer tabs than
			// the query found.
			return SecurityUtilities.GetSecurityFilteredTabs(dataTable);
		}

		public DataTable GetTrees(Guid tabGuid)
		{
			SqlDataAdapter sda = new SqlDataAdapter();
			SqlCommand cmd=null;
			DataTable treeGuidList = new DataTable();

			using (DatabaseContext databaseContext = DatabaseContext.GetContext())
			{
				using (cmd = (SqlCommand) databaseContext.CreateCommand())
				{
					// Only trees present in vNonResourceItem are returned, in their
					// ManagementTabTree Ordinal order, as a single Guid column.
					cmd.CommandText = "select t.Guid from vNonResourceItem t, ManagementTabTree mtt where mtt.TabGuid=@TabGuid and t.Guid=mtt.TreeGuid order by mtt.Ordinal";
					cmd.Parameters.Add("@TabGuid", SqlDbType.UniqueIdentifier).Value = tabGuid;
					sda = (SqlDataAdapter) databaseContext.CreateDataAdapter(cmd);
					sda.Fill(treeGuidList);
				}
			}

			return treeGuidList;
		}

		/// <summary>
		/// Builds the whole tree as XML into the control proxy and then restores a selection. The
		/// previous selection is read before Xml is replaced, and selection is set only once the
		/// new Xml is in place. The catches show that setting SelectedNode can throw
		/// ArgumentException, in which case the root is selected.
		/// </summary>
		public void GetTreeXml(
			Guid treeGuid, 
			string url,
			NameValueCollection queryString,
			HttpBrowserCapabilities browser,
			ref TreeViewCtrlProxy treeViewCtrl,
			bool branchesOnly,
			string encodedRoles)
		{
			Profile treeProviderProfile;
			string oldSelectedNode;
			StringBuilder stringBuilder;
			XmlTextWriter writer;
			TextWriter swriter;

			Hashtable queryStringHashtable = new Hashtable();

			// Create hashtable from NameValueCollection Object
			queryStringHashtable = new Hashtable();
			foreach (string key in queryString.Keys)
			{
				if (key != null) queryStringHashtable[key] = queryString[key];
			}

			queryStringHashtable["TreeGuid"] = treeGuid;
			// The builder learns the browser level only through this hashtable entry.
			queryStringHashtable["BrowserSupportLevel"] = BrowserSupport.GetLevel(browser);

			// Profile getting the Tree provider.
			treeProviderProfile = Profile.CreateProfile("BrireRenConsole.GetTreeProvider");
			// Each Profile times one stage between Start and Stop: first getting the builder, then
			// building the XML and restoring the selection.
			treeProviderProfile.ReportIf("Get Tree Provider", 100);
			treeProviderProfile.Start();
			TreeBuilder treeBuilder;
			treeBuilder = TreeBuilder.GetBuilder(treeGuid, queryStringHashtable);
			treeProviderProfile.Stop();

			// Profile the Tree.
			treeProviderProfile = Profile.CreateProfile("TreeProvider.BuildTree");
			treeProviderProfile.ReportIf("Build Tree", 100);
			treeProviderProfile.Start();

			// See if we have roles we have to override with
			oldSelectedNode = Guid.Empty.ToString().ToLower();
			if (treeViewCtrl.SelectedXPath.Length > 0)
			{
				oldSelectedNode = treeViewCtrl.SelectedNode;
			}

			// The roles arrive as URL-encoded XML whose root element has role children; for
			// example, decoding to <roles><role>A</role><role>B</role></roles> sets Roles to {"A",
			// "B"}.
			if (encodedRoles != null && encodedRoles.Length > 0)
			{
				if (SecurityContextManager.GetEffectivePrivileges().Contains(SecurityPrivilegeConstant.ViewSecurity))
				{	// The user has the ViewSecurity privilege so its ok to build this tree using this list of roles
					XmlDocument rolesDocument;
					XmlNodeList roleNodes;
					string[] roles;
					int i;
				
					rolesDocument = new XmlDocument();
					// With no XmlResolver, external references in the supplied XML are not
					// resolved while it loads.
					rolesDocument.XmlResolver = null;
					rolesDocument.LoadXml(HttpUtility.UrlDecode(encodedRoles));
					roleNodes = rolesDocument.DocumentElement.SelectNodes("role");
					roles = new string[roleNodes.Count];
					for (i = 0; i < roleNodes.Count; i++)
					{
						roles[i] = roleNodes[i].InnerText;
					}
					treeBuilder.Roles = roles;
				}
				else
				{	// The user does not have the required privilege so we'll just log it and igore the roles
					// Without ViewSecurity the encoded roles are dropped, and the tree is built
					// with the builder's own roles.
					EventLog.ReportWarning("Tree being built for a specific set of roles by a user without the 'View Secuirty' privilege. List of roles ignored.");
				}
			}

			stringBuilder = new StringBuilder();
			swriter = new StringWriter(stringBuilder);
			writer = new XmlTextWriter(swriter);

			writer.Formatting = Formatting.Indented;
			// The fragment is wrapped in a tree element that carries the tree GUID.
			writer.WriteStartElement("tree");
			writer.WriteAttributeString("guid", treeGuid.ToString());

			TreeFragment treeFragment;
			treeFragment = treeBuilder.RetrieveFragment(int.MaxValue);
			treeFragment.OldWriteXml(writer);

			writer.WriteEndElement();
			// Flush pushes buffered output into stringBuilder before it is read.
			writer.Flush();

			treeViewCtrl.Xml = stringBuilder.ToString();

			// Select the specified tree node, if possible. Otherwise select the root node.
			if (queryString["ItemGuid"] != null)
			{
				try
				{
					// An ItemGuid in the query string takes priority over the previous selection;
					// it is trimmed and lower-cased first.
					treeViewCtrl.SelectedNode = Convert.ToString(queryString["ItemGuid"]).Trim().ToLower();
				}
				catch (ArgumentException)
				{
					treeViewCtrl.SelectRoot();
				}
			}
			else
			{
				if (oldSelectedNode != Guid.Empty.ToString().ToLower())
				{
					// Locate the xpath to the old selected node and set the selected node to it
					try
					{
						treeViewCtrl.SelectedNode = oldSelectedNode;
					}
					catch (ArgumentException)
					{
						treeViewCtrl.SelectRoot();
					}
				}
				else
				{
					treeViewCtrl.SelectRoot();
				}
			}
			treeProviderProfile.Stop();
		}

		/// <summary>
		/// Loads the item as writeable and returns whatever GUID its OnMenuCallback gives for arg.
		/// A missing item raises ArgumentException, and an item that does not implement
		/// IItemMenuCallback raises InvalidOperationException. Every exception, these included, is
		/// logged and rethrown with a bare throw, which keeps the original stack trace.
		/// </summary>
		public Guid ItemCallback(Guid itemGuid, string arg)
		{
			try
			{
				IItem item = Item.GetItem(itemGuid, ItemLoadFlags.Writeable);
				if (item == null)
					throw new ArgumentException(string.Format("Could not get Item '{0}'", itemGuid.ToString("B")), "itemGuid");

				IItemMenuCallback callback = item as IItemMenuCallback;
				if (callback == null)
					throw new InvalidOperationException(string.Format("Item with GUID '{0}' of type '{1}' does not implement " +
						"IItemMenuCallback", itemGuid.ToString("B"), item.GetType().FullName));

				// The named profiling scope closes when the using block disposes it, which also
				// happens on return.
				using (CodeProfiler.StartProfilingNamedSubOperation("Item", "OnMenuCallback"))
				{
					return callback.OnMenuCallback(arg);
				}
			}
			catch (Exception exc)
			{
				EventLog.ReportException("Item Callback", exc);
				throw;
			}
		}
		#endregion
	}

}
