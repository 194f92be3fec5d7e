/*
 * Computer selector provider that offers the computers holding or able to hold site services. It
 * gathers the potential computers of every installed service controller, plus all site server
 * GUIDs found in user data, into one set so duplicates collapse. It then filters that set by
 * scoping and returns the GUIDs that remain.
 */
using System;
using System.Collections.Generic;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;

using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection.Scoping;

using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer
{
	public class SiteServerComputerSelectorProvider : ComputerSelectorProvider
	{
		public override ICollection<Guid> OnGetComputers()
		{
			Set<Guid> serverGuids = new Set<Guid>();

			SiteServiceController[] controllers = SiteServicesManager.GetInstalledServices();
			foreach (SiteServiceController ssc in controllers)
				serverGuids.AddRange(ssc.GetPotentialSiteServiceComputers());

			// try to find site server guids in SiteServicesUserData
			serverGuids.AddRange(UserData.GetAllSiteServerGuids());

			// filter by scoping
			List<Guid> newGuids = new List<Guid>();
			IResourceList resources = ScopeHelper.FilterResources(serverGuids);
			// A null or empty filter result yields an empty list instead of null.
			if (null != resources && resources.Count > 0)
				newGuids.AddRange(resources.Keys);
			return newGuids;
		}

	}
}
