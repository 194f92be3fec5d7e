using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.AgentManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;

using System.Reflection;

using Brareza.Common.Collections;
using Brareza.NS.DataAccessLayer;
using Brareza.Resource.Constants;
using Brareza.Resource.DataAccessLayer;

namespace Brareza.Resource.StandardResources
{
	/// <summary>
	/// Represents a computer running a fixed OS on the network.
	/// </summary>
	[Guid("539626D8-A35A-47eb-8B4A-64D3DA110D01")]
	[Serializable]
	public class ComputerResource : FixedAssetResource
	{
		public const string ComputerTreeNodeImage = "/Brareza/Images/icn20Comp-Desktop.gif";

		#region Construction
		/// <summary>
		/// Constructor for the ComputerResource class.
		/// </summary>
		public ComputerResource()
		{
			ResourceTypeGuid = Brareza.NS.ResourceManagement.ResourceType.ComputerTypeGuid;
		}
		#endregion

		public bool HasBasicInventory
		{
			get
			{
				// Any failure, including a database error, is reported as no basic inventory.
				try
				{
					using (Brareza.NS.ContextManagement.DatabaseContext dc = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
					{
						SqlCommand dg = dc.CreateCommand("SELECT COUNT(*) FROM [Inv_BrireRen_AC_Identification] WHERE ([_ResourceGuid] = @Guid)") as SqlCommand;
						dg.Parameters.AddWithValue("@Guid", Guid);
						return (int)dg.ExecuteScalar() > 0;
					}
				}
				catch { }
				return false;
			}
		}


		/// <summary>
		/// Gets the resource URL.
		/// </summary>
		/// <param name="args">The args.</param>
		protected override string OnGetBaseUrl(Hashtable args)
		{
			// The default computer resource explorer does page dispatching beneath /Brareza/Resource/Explorer
			// directory to enable us to compare as we have different handlers for Win32, UNIX ... etc.
			string explorerPath			= "/Brareza/Resource/";
			string lateBoundPath		= "Explorer/ComputerResource.aspx";
			return						explorerPath + lateBoundPath;
		}

		/// <summary>
		/// Gets the cached resource icon key.
		/// </summary>
		protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			return ComputerTreeNodeImage;
		}

		/// <summary>
		/// Gets the a list of Tab guids the specify generic UI configuration for tabs visible to this item.
		/// </summary>
		/// <param name="args">Any custom state arguments the item can use internally.</param>
		/// <returns>A GuidCollection containing the tab guids.</returns>
		public override GuidCollection GetResourceTabs(Hashtable args)
		{
			GuidCollection tabGuids = new GuidCollection();
			bool hideDefaultEventsAndInventory;
			DataTable dataTable;
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				using (SqlCommand cmdTabGuids = (SqlCommand)dbContext.CreateCommand())
				{
					// Shown only when the client browser reports a support level other than
					// Full.
					hideDefaultEventsAndInventory = args.Contains("BrowserSupportLevel") && ((BrowserSupportLevel)args["BrowserSupportLevel"] != BrowserSupportLevel.Full);

					// Computers with a System Type get the tabs set up for that type; all others
					// get the Win32 tab set, in ordinal order.
					cmdTabGuids.CommandText = @"
						IF EXISTS ( SELECT [Guid] FROM vComputer WHERE [Guid] = @ResourceGuid AND [System Type] IS NOT NULL AND [System Type] <> '' )
						BEGIN
							SELECT t.[Guid], t.[Url] FROM Tab t
							INNER JOIN ComputerResourceTab crt ON crt.[TabGuid] = t.[Guid]
							INNER JOIN vComputer vc ON vc.[System Type] = crt.[System Type]
							WHERE vc.[Guid] = @ResourceGuid
							ORDER BY crt.[Ordinal] ASC
						END
						ELSE
						BEGIN
							SELECT t.[Guid], t.[Url] FROM Tab t
							INNER JOIN ComputerResourceTab crt ON crt.[TabGuid] = t.[Guid]
							WHERE crt.[System Type] = 'Win32'
							ORDER BY crt.[Ordinal] ASC
						END";
					cmdTabGuids.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = Guid;
					SqlDataAdapter adapter = new SqlDataAdapter(cmdTabGuids);
					dataTable = new DataTable();
					adapter.Fill(dataTable);

					dataTable = this.RemoveDefaultInventoryAndEventTabsIfEmpty(hideDefaultEventsAndInventory, dataTable);

					foreach (DataRow row in dataTable.Rows)
					{
						tabGuids.Add((Guid)row["Guid"]);
					}
				}
			}

			// Filter out the agent tab. We only need it for
			// the popup property page from the resource tree.
			// This lives in the base class.
			Guid agentTab = new Guid("A29DD4FB-F5D7-4105-8781-1E404475648C");

			// Base tabs are added after the computer tabs and skipped if already present, so the
			// computer tab order comes first.
			foreach (Guid tabGuid in base.GetResourceTabs(args)) {
				if (tabGuid == agentTab) {
					continue;
				}
				else if (!tabGuids.Contains(tabGuid)) {
					tabGuids.Add(tabGuid);
				}
			}

			return tabGuids;
		}

		protected override void ResolveDuplicateItems( DuplicateItemArgs args)
		{
			base.ResolveDuplicateItems(args);

			// Managed computers have been added, they need to be
			// checked against the black list of not allowed hosts.
			if (base.Managed == 1) {
				if (args != null && args.Duplicates != null && args.Duplicates.Count > 0) {
					foreach (Guid duplicate in args.Duplicates) {
						EventLog.ReportInfo(
							String.Format("Add duplicate computer resource to the blacklisted hosts list (Resource: {0}, Duplicate: {1}).",
											this.Guid.ToString("B"), duplicate.ToString("B")), 
											MethodBase.GetCurrentMethod().ReflectedType.Name);
						PolicyRequest.AddToHostBlacklist(duplicate);
					}
				}
			}
		}

		public static bool IsComputerResource(Guid resourceGuid)
		{
			bool isComputerResource = false;
			// Any positive count from the stored procedure counts as true.
			if (ComputerResourceDal.Instance.spIsComputerResource1(resourceGuid) > 0)
			{
				isComputerResource = true;
			}
			return isComputerResource;
		}

		/// <summary>
		/// The resources among those given that are managed computers.
		/// </summary>
		public static IEnumerable<Guid> GetManagedComputerResources(IEnumerable<Guid> resourceGuids)
		{
			List<Guid> managed = new List<Guid>();
			foreach (Guid resourceGuid in resourceGuids)
			{
				if (IsManagedComputerResource(resourceGuid))
					managed.Add(resourceGuid);
			}
			return managed;
		}

		public static bool IsManagedComputerResource(Guid resourceGuid)
		{
			bool isManagedComputerResource = false;
			if (ComputerResourceDal.Instance.spIsManagedComputerResource1(resourceGuid) > 0)
			{
				isManagedComputerResource = true;
			}
			return isManagedComputerResource;
		}
	}

}
