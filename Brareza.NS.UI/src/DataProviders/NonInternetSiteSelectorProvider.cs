/*
 * Builds the grid rows for a site picker from the non-Internet sites that also belong to the
 * current group's scope collection, as seen through the caller's membership list. GetGridData is
 * the only data path. It returns a table with a Guid column and a name column, and the rows follow
 * the order of the site list.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Resources;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.UI;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer;
using Brareza.NS.Tree;
using Brareza.NS.UI.DataProviders.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Resource.AccountManagement;
using Brareza.Resource.StandardResources;
using DataAccessLayer = Brareza.NS.DataAccessLayer;
using ThreadDataContext = Brareza.NS.ContextManagement.ThreadDatabaseContext<Brareza.NS.ContextManagement.AdminDatabaseContext>;

namespace Brareza.NS.UI.DataProviders
{
	public class NonInternetSiteSelectorProvider : ResourceSelectorProviderBase
	{
		public override DataTable GetGridData(Guid currentGroup)
		{
			using (Brareza.Profiling.CodeProfiling.CodeProfiler cp = Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling("NonInternetSiteSelectorProvider", "GetGridData"))
			{
				if (cp != null)
				{
					Brareza.Profiling.CodeProfiling.CodeProfiler.Attach(cp, "currentGroup", currentGroup);
				}

				// The table is created empty even when no site qualifies, so callers always get
				// the two columns.
				DataTable siteTable = new DataTable("siteTable");
				siteTable.Columns.Add("ItemGuid", typeof(Guid));
				siteTable.Columns.Add("Site", typeof(string));

				// Add items to the datatable
				string strMembershipList = SecurityTrusteeManager.GetMembershipList(true);
				// Set of site Guids in the group's scope for the caller. Below it is only used for
				// membership tests, so its order does not matter.
				Set<Guid> members = Brareza.NS.DataAccessLayer.DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetTrusteeScopeCollectionMembersByResourceTypeGuidAsSet( currentGroup, strMembershipList, SiteResource.SiteResourceTypeGuid );
				IList<SiteResource> sites = Brareza.NS.StandardItems.SiteServer.UserData.GetNonInternetSites();
				// BeginLoadData and EndLoadData bracket the inserts so DataTable notifications,
				// index upkeep and constraint checks are held back until loading ends.
				siteTable.BeginLoadData();
				foreach (SiteResource siteServer in sites)
				{
					// Sites missing from the scoped set are skipped. If the set is empty, the
					// table comes back with its columns but no rows.
					if ( members.Contains( siteServer.Guid ) )
					{
						DataRow row = siteTable.NewRow();
						// Values are set by position, matching the ItemGuid then Site column order
						// added above.
						row[0] = siteServer.Guid;
						row[1] = siteServer.Name;
						siteTable.Rows.Add(row);
					}
				}
				siteTable.EndLoadData();

				return siteTable;
			}
		}

		public NonInternetSiteSelectorProvider()
		{
		}
	}
}
