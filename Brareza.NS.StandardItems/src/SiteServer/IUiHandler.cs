/*
 * Declares how a site service supplies its UI, together with the status values it can show. It
 * covers status text and controls for one server or for a group of servers, a settings page URL,
 * grid data and context menu items.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.SiteServer
{
	public interface IUIProvider
	{
		String GetBasicStatisticsText(Guid server);
		/// <summary>
		/// Besides the status value, this call can pass back replacement status text through its
		/// ref argument.
		/// </summary>
		SiteServiceStatus GetBasicStatisticsStatus(Guid server, ref string overrideStatusText);
		String GetAggregateStatisticsText(IList<Guid> serversWithThisService, IList<Guid> allServers);
		Control GetAggregateStatisticsControl(IList<Guid> serversWithThisService, IList<Guid> allServers);
		Control GetBasicStatisticsControl(Guid server);
		Control GetExtendedStatisticsControl(Guid server);

		String GetSettingsPageUrl();

		GridData GetServerGridData(IList<Guid> servers);
		ContextMenu GetContextMenuItems(Guid server);
	}

	public enum SiteServiceStatus
	{
		OK,
		Warning,
		Error,
		NotInstalled
	}
}
