using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer
{
	/// <summary>
	/// This is a server control that creates a list of <see cref="ExpandableSectionControl"/>'s,
	/// where each <see cref="ExpandableSectionControl"/> contains the output of displaying a
	/// site service's <see cref="Brareza.NS.StandardItems.SiteServer.SiteServiceModel.GetAggregateStatisticsControl"/>
	/// and <see cref="Brareza.NS.StandardItems.SiteServer.SiteServiceModel.GetAggregateStatisticsText"/>
	/// </summary>
	[ToolboxData("<{0}:AggregateServicesStatisticsListControl runat=server></{0}:AggregateServicesStatisticsListControl>")]
	public sealed class AggregateServicesStatisticsListControl : CompositeControl
	{
		/// <summary>
		/// Site servers whose services the control will display statistics for.
		/// </summary>
		public IList<Guid> SiteServers
		{
			get
			{
				// A missing or differently typed ViewState entry gives a new empty list each time,
				// so adding to the returned list is not kept unless it is assigned back.
				IList<Guid> result = ViewState["SiteServers"] as IList<Guid>;
				return result == null ? new List<Guid>() : result;
			}
			set
			{
				ViewState["SiteServers"] = value;
			}
		}
		protected override void CreateChildControls()
		{
			IList<Guid> siteServerGuids = this.SiteServers;
			this._services = SiteServicesManager.GetInstalledServices();
			_serviceSections = new List<ExpandableSectionControl>();
			
			// Do not show status of every site service by default if there are too many site services.
			bool expanded = _services.Length < 3;
			foreach( SiteServiceController service in this._services )
			{
				// Narrows the requested servers to those running this service; the full list is
				// still passed so the service can report against both.
				IList<Guid> siteServersWithService = Brareza.NS.StandardItems.SiteServer.UserData.GetSiteServersWithSiteService(service, siteServerGuids);
				string serviceHeaderTitle = service.Name;
				string statisticsHeaderStatus = service.UI.GetAggregateStatisticsText(siteServersWithService, siteServerGuids);
				
				Control serviceStatistics = service.UI.GetAggregateStatisticsControl(siteServersWithService, siteServerGuids);
				
				// Add padding to statistics display for each service statistics control
				WebControl wc = serviceStatistics as WebControl;
				// Only WebControl results get padding; any other Control returned is added
				// unstyled.
				if( wc != null )
					wc.Style.Add(HtmlTextWriterStyle.Padding, "5px");

				ExpandableSectionControl serviceSection = new ExpandableSectionControl();
				// The ID is derived from the service Guid in "N" format (32 hex digits, no
				// dashes), so each section's ID stays the same across postbacks and remains unique
				// among the sections.
				serviceSection.ID = "section" + service.Guid.ToString("N");
				serviceSection.HeaderText = serviceHeaderTitle;
				serviceSection.HeaderControls.Add(new LiteralControl(statisticsHeaderStatus));
				serviceSection.Expanded = expanded;
				serviceSection.Controls.Add(serviceStatistics);

				// Add padding to each statistics section header control.
				serviceSection.Style.Add(HtmlTextWriterStyle.Padding, "5px");
				serviceSection.Style.Add(HtmlTextWriterStyle.PaddingBottom, "10px");
				Controls.Add(serviceSection);
			}
		}

		private SiteServiceController[] _services;
		private List<ExpandableSectionControl> _serviceSections;
	}
}
