/*
 * Renders a div holding one localized, HTML-encoded sentence about a site service on the server
 * given by Server: not installed, installation pending, or installed. Each message is formatted
 * with the controller's Name. SiteServiceController must be set before rendering; otherwise an
 * error is logged and the div stays empty.
 */
using System;
using System.Resources;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Utilities;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Delegates;

namespace Brareza.NS.UI.SiteServer
{
	[ToolboxData("<{0}:DefaultBasicStatisticsControl runat=server></{0}:DefaultBasicStatisticsControl>")]
	public sealed class DefaultBasicStatisticsControl : WebControl
	{
		public DefaultBasicStatisticsControl()
			: base(HtmlTextWriterTag.Div)
		{ }

		/// <summary>
		/// Fetched again on each render rather than in the constructor.
		/// </summary>
		private BrarezaResourceManager _rm;

        private SiteServiceController _siteServiceController;
        public SiteServiceController SiteServiceController
        {
            get { return _siteServiceController; }
            set { _siteServiceController = value; }
        }

		private Guid _siteServer;
		public Guid Server
		{
			set { _siteServer = value; }
			get { return _siteServer; }
		}

        protected override void RenderContents(HtmlTextWriter writer)
		{
            if (SiteServiceController == null)
            {
                EventLog.ReportError("SiteServiceController was not set in Brareza.NS.UI.SiteServer.DefaultBasicStatisticsControl.");
                return;
            }
			_rm = (BrarezaResourceManager) UIProvider.GetResourceManager();
            string serviceName = SiteServiceController.Name;

			// An empty guid means the cache found no service of this controller's type on the
			// server; Server is Guid.Empty when never set.
			Guid serviceGuid = GetServiceGuid();
			if (serviceGuid == Guid.Empty)
			{
				string content = string.Format(_rm.GetString("DefaultBasicStatsServiceNotInstalled"), serviceName);
				writer.WriteEncodedText(content);
				return;
			}
			else if (!IsServiceActive(serviceGuid))
			{
				string content = string.Format(_rm.GetString("DefaultBasicStatsInstallationPending"), serviceName);
            	writer.WriteEncodedText(content);
				return;
			}

			{
				string content = string.Format(_rm.GetString("DefaultBasicStatsInstalled"), serviceName);
            	writer.WriteEncodedText(content);
			}
		}

		private Guid GetServiceGuid()
		{
            // Render already checks the controller, so this throw only guards other callers.
            if (SiteServiceController == null)
			{
                throw new InvalidOperationException("SiteServiceController not set.");
			}

            return SiteServiceRelationCache.GetSiteServiceByComputerByType(Server, SiteServiceController);
		}

		private bool IsServiceActive(Guid serviceGuid)
		{
            if(SiteServiceController == null)
			{
                throw new InvalidOperationException("SiteServiceController not set.");
			}

            // The single guid is wrapped in a one-element list; the service is active when the
            // controller returns at least one entry for it.
            return SiteServiceController.CheckSiteServicesActive(serviceGuid.OneToList()).Count > 0;
		}
	}
}
