/*
 * Supplies the site server console's package server views: status text, a status level, statistic
 * controls, a settings link and a per-server grid. Text and status both read counts through
 * GetPackageServerStatistics, which takes the first row of the package summary for one server. The
 * grid reads the same summary for many servers, and all text comes from PsStrings resources
 * through one lazily created manager per instance.
 */
using System.Web.UI;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems.SiteServer.PackageServer;
using Brareza.NS.Utilities;
using System;
using Brareza.NS.UI.SiteServer;
using Brareza.NS.StandardItems.SiteServer.PackageServer.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.Common.Delegates;
using System.Data;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.SiteServer.PackageServer
{
	internal class PsUI : UIProvider
	{
		BrarezaResourceManager _rm;

		public PsUI(PsController packageServiceController) : base(packageServiceController)
		{
		}

		public override string GetBasicStatisticsText(Guid server)
		{
			int availablePackages, pendingPackages, invalidPackages;
			bool statsOk = GetPackageServerStatistics(server, out availablePackages, out pendingPackages, out invalidPackages);

			if (!statsOk)
			{
				return string.Empty;
			}

			// Each count picks its own resource; for example 3 available, 1 pending and 0 invalid
			// give the plural text for 3, the singular text and the plural text for 0, joined by
			// commas.
			return string.Format("{0}, {1}, {2}"
				, GetSingularOrPlural("AvailablePackagesSectionText", availablePackages)
				, GetSingularOrPlural("PendingPackagesSectionText", pendingPackages)
				, GetSingularOrPlural("InvalidPackagesSectionText", invalidPackages));

		}

		public override SiteServiceStatus GetBasicStatisticsStatus(Guid server, ref string overrideStatusText)
		{
			SiteServiceStatus baseStatus = base.GetBasicStatisticsStatus(server, ref overrideStatusText);
			// A service not yet active keeps its status; the package counts are only checked
			// for active services.
			if (baseStatus == SiteServiceStatus.NotInstalled)
			{
				return baseStatus;
			}

			// Apart from NotInstalled, both a failed statistics read and any invalid package give
			// Warning; for example counts 5, 2, 0 give OK, while 5, 2, 1 give Warning.
			int availablePackages, pendingPackages, invalidPackages;
			bool statsOk = GetPackageServerStatistics(server, out availablePackages, out pendingPackages, out invalidPackages);
			// if the stats are ok, and there aren't any invalid packages then the status is ok
			if (statsOk && invalidPackages == 0)
			{
				return SiteServiceStatus.OK;
			}
			// otherwise there's a problem
			else
			{
				return SiteServiceStatus.Warning;
			}
		}

		///<summary>Sets and returns the three arguments with the current package server statistics.
		///Returns false if it failed.</summary>
		internal static bool GetPackageServerStatistics(Guid serverGuid, out int availablePackages, out int pendingPackages, out int invalidPackages)
		{
			// Starting at -1 means a false return from an empty summary leaves every count at -1.
			availablePackages = -1;
			pendingPackages = -1;
			invalidPackages = -1;

			try
			{
				// The summary call takes a list, so the one server is wrapped and only the first
				// row is read.
				List<Guid> serverGuidAsList = Converters.OneToList(serverGuid);

				List<PackageStatisticsRow> psSummary = PackageCodebaseDAL.Instance.spGetPackageSummary(serverGuidAsList);

				// if there's no summary for this server, return false;
				if (psSummary.Count == 0)
				{
					return false;
				}

				availablePackages = psSummary[0].Ready;
				pendingPackages = psSummary[0].NotReady;
				invalidPackages = psSummary[0].Invalid;

				return true;
			}
			catch (Exception ex)
			{
				// Exceptions are logged and turned into false, so callers see the same failure as
				// for a missing summary.
				EventLog.ReportException("Failed to get package server statistics.", ex);
				return false;
			}
		}

		private string GetSingularOrPlural(string prefix, int number)
		{
			// Only exactly 1 uses the singular resource, which is not formatted; 0 and every other
			// number use the plural resource with the number as placeholder {0}.
			if (number == 1)
			{
				return ResMgr.GetString(prefix + "Singular");
			}
			else
			{
				string pluralResource = ResMgr.GetString(prefix + "Plural");
				return string.Format(pluralResource, number);
			}
		}

	    public override Control GetAggregateStatisticsControl(IList<Guid> serversWithThisService, IList<Guid> allServers)
	    {
			if (serversWithThisService == null)
			{
				throw new ArgumentNullException("serversWithThisService");
			}
			if (allServers == null)
			{
				throw new ArgumentNullException("allServers");
			}

			// With no server running the service, the base class control is used; otherwise the
			// package server control gets both lists and the controller.
			if (serversWithThisService.Count == 0)
			{
				return base.GetAggregateStatisticsControl(serversWithThisService, allServers);
			}

	        return new PsAggregateStatisticsControl() {ServersWithService = serversWithThisService, AllServers = allServers, 
				                                            SiteServiceController = SiteServiceController};
	    }

		public override Control GetBasicStatisticsControl(Guid server)
		{
			return new PsBasicStatisticsControl(){Server = server};
		}

		public override string GetSettingsPageUrl()
		{
			return "/Brareza/NS/Admin/Configuration/SiteServer/cfgPackageServerSettings.aspx?sspath=d321cb4e-5f46-4180-b4e5-bc302cc1638c%7c7793f6b2-ac88-49fe-9b43-549b261f59f8%7c666d4df7-dbee-431f-b077-eb6cbcc18910%7cfe3340e5-e6ea-4d7d-83b5-af5627f02922";
		}

		public override GridData GetServerGridData(IList<Guid> servers)
		{
			string colName;
			if (servers == null)
			{
				throw new ArgumentNullException("servers");
			}

			#region Grid Data
			DataTable table = new DataTable("PackageServers");
			DataView view = new DataView(table);
			table.Columns.Add("Guid", typeof(Guid));
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Domain", typeof(string));
			table.Columns.Add("Available", typeof(int));
			table.Columns.Add("Pending", typeof(int));
			table.Columns.Add("Invalid", typeof(int));
			table.Columns.Add("Constrained", typeof(bool));


			List<PackageStatisticsRow> data = PackageCodebaseDAL.Instance.spGetPackageSummary(servers);
			foreach (PackageStatisticsRow row in data)
			{
				DataRow newRow = table.NewRow();
				// Rows are filled by position, so these indexes must follow the column order
				// above.
				newRow[0] = row.PackageServerId;
				newRow[1] = row.Name;
				newRow[2] = row.Domain;
				newRow[3] = row.Ready;
				newRow[4] = row.NotReady;
				newRow[5] = row.Invalid;
				// Constrained is true only when IsPrimary is known and false; a null IsPrimary
				// counts as not constrained.
				newRow[6] = (row.IsPrimary.HasValue && !row.IsPrimary.Value);

				table.Rows.Add(newRow);
			}
			
			// Accepting changes marks the new rows as unchanged before the table is handed to
			// GridData.
			table.AcceptChanges();

			var gridData = new GridData(table);

			gridData.ShowBoolsAsCheckboxes = true;
			gridData.DataKeyField = "Guid";

			// The Guid column identifies rows as the key field but is hidden from view.
			gridData.SetColumnVisible("Guid", false);

			foreach (DataColumn col in table.Columns)
			{
				// Headers come from resources named "col" plus the column name, such as
				// colAvailable.
				colName = ResMgr.GetString("col" + col.ColumnName);
				gridData.SetLocalizedColumnName(col.ColumnName, colName);
			}

			
			#endregion
			return gridData;
		}

		internal static BrarezaResourceManager GetResourceManager()
		{
			// Each call builds a new manager; ResMgr keeps one per instance.
			return new BrarezaResourceManager(typeof(PsStrings));
		}

		private BrarezaResourceManager ResMgr
		{
			get
			{
				if (_rm == null)
				{
					_rm = GetResourceManager();
				}
				return _rm;
			}
		}
	}
}
