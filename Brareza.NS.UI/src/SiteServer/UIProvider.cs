using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Reflection = System.Reflection;

namespace Brareza.NS.UI.SiteServer
{
    /// <summary>
    /// Contains default implementation for site server UI provider.
    /// </summary>
    public class UIProvider : Brareza.NS.StandardItems.SiteServer.IUIProvider
    {
        /// <summary>
        /// Controller for the current service.
        /// </summary>
        private SiteServiceController _controller;

        /// <summary>
        /// Initializes a new UI provider with no service controller.
        /// </summary>
        [Obsolete("Use UIProvider(SiteServiceController).")]
        public UIProvider()
        {
            // Without a controller the provider keeps working but reports default status and
            // passes a null controller to its controls.
            EventLog.ReportError("Obsolete UIProvider constructor was used. Site server UI may not work correctly. Provider: " + GetType().Name);
        }

        /// <summary>
        /// Initializes a new UI provider with a service controller.
        /// </summary>
        /// <param name="controller">Service controller to use for the new provider.</param>
        public UIProvider(SiteServiceController controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            _controller = controller;
        }

        /// <summary>
        /// Gets the service controller for the current provider.
        /// </summary>
        public SiteServiceController SiteServiceController
        {
            get { return _controller; }
        }


        /// <summary>
        /// Gets the basic statistics text for the specified server.
        /// </summary>
        /// <param name="server">Server Guid.</param>
        /// <returns></returns>
        public virtual string GetBasicStatisticsText(Guid server)
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the basic statistics status for the specified server.
        /// Derived providers can also override the status text.
        /// The caller should display the overridden text if one is supplied.
        /// </summary>
        /// <param name="server">Server Guid.</param>
        /// <param name="overrideStatusText">Receives the new status text if required.</param>
        /// <returns>
        /// The status of the service on the server: NotInstalled while no active service is found, otherwise OK.
        /// </returns>
        public virtual SiteServiceStatus GetBasicStatisticsStatus(Guid server, ref string overrideStatusText)
        {
            // With no controller the status defaults to OK rather than NotInstalled.
            if (SiteServiceController == null)
               return SiteServiceStatus.OK;

            Guid serviceGuid = SiteServiceRelationCache.GetSiteServiceByComputerByType(server, SiteServiceController);

            // The single service guid is wrapped in a list because the active check works on sets
            // of services.
            IList<Guid> serviceList = Brareza.Common.Delegates.Converters.OneToList(serviceGuid);
            Brareza.Common.Collections.Generic.ISet<Guid> services = SiteServiceController.CheckSiteServicesActive(serviceList);

            // An empty result means the service is not active on this server yet, which is
            // reported as NotInstalled.
            bool statisticsAvailable = services.Count != 0;

            if (!statisticsAvailable)
                return SiteServiceStatus.NotInstalled;

            return SiteServiceStatus.OK;
        }

        /// <summary>
        /// Gets string form of the aggregate statistics (the text <b>beside</b> the link/tooltip which displays the graphs, not just the
        /// aggregate graphs text itself).
        /// </summary>
        /// <param name="serversWithThisService">Servers with this service.</param>
        /// <param name="allServers">All servers set for the site server.</param>
        /// <returns></returns>
        public virtual string GetAggregateStatisticsText(IList<Guid> serversWithThisService, IList<Guid> allServers)
        {
            if (serversWithThisService == null)
                throw new ArgumentNullException("serversWithThisService");
            if (allServers == null)
                throw new ArgumentNullException("allServers");

            int count = serversWithThisService.Count;

            // Exactly one server uses the singular text; zero and more use the plural text with
            // the count.
            if (count == 1)
                return GetResourceManager().GetString("ServersSingular");

            return String.Format(GetResourceManager().GetString("ServersPlural"), count);
        }

        /// <summary>
        /// Gets the aggregate statistics content controls for the for the site service from all
        /// given servers. This shows ALL the information about the service condensed into graphs, etc.
        /// This control is shown in the pop-up window when the user clicks on a service on the
        /// site view page.
        /// </summary>
        /// <param name="serversWithThisService">Servers with this service.</param>
        /// <param name="allServers">All servers set for the site server.</param>
        /// <returns></returns>
        public virtual Control GetAggregateStatisticsControl(IList<Guid> serversWithThisService, IList<Guid> allServers)
        {
            if (serversWithThisService == null)
                throw new ArgumentNullException("serversWithThisService");
            if (allServers == null)
                throw new ArgumentNullException("allServers");

            // With no servers a short notice is shown instead of the graphs control.
            if (serversWithThisService.Count == 0)
            {
                string unexpected = GetResourceManager().GetString("NoServersWithService", Common.EscapeFor.None);
                return new LiteralControl("<div style=\"padding:1em\">" + unexpected + "</div>");
            }

            DefaultAggregateStatisticsControl control = new DefaultAggregateStatisticsControl();
            control.ServersWithService = serversWithThisService;
            control.SiteServiceController = SiteServiceController;
            control.AllServers = allServers;
            control.ShowTitle = true;

            return control;
        }

        /// <summary>
        /// Gets the basic statistics content controls for this service on this server.
        /// This shows a summary of the state of the service on this server, rather than
        /// a lot of information and graphs. This control is usually shown in the popup
        /// 'tooltip'.
        /// </summary>
        /// <param name="server">Server for which to get the control.</param>
        /// <returns></returns>
        public virtual Control GetBasicStatisticsControl(Guid server)
        {
            DefaultBasicStatisticsControl control = new DefaultBasicStatisticsControl();
            control.Server = server;
            control.SiteServiceController = SiteServiceController;

            return control;
        }

        /// <summary>
        /// Gets the extended statistics control for this service on this server.
        /// This shows even more information about the state of the service on the
        /// server than in the <see cref="GetBasicStatisticsControl"/> 'tooltip'. This is shown
        /// in a pop-up window when the user clicks on a service for a server.
        /// </summary>
        /// <param name="server">Server GUID.</param>
        /// <returns></returns>
        public virtual Control GetExtendedStatisticsControl(Guid server)
        {
            // Defaults to the same control as the basic view until a derived provider overrides
            // it.
            return GetBasicStatisticsControl(server);
        }

        /// <summary>
        /// Gets the settings page URL.
        /// This provider can supply a URL which sets the settings page. In this case,
        /// the 'settings' link/button (which might be at the top of the site server
        /// site view page) would be visible and link to the supplied settings page.
        /// If null is returned, the 'settings' button is disabled and does not link anywhere,
        /// as no settings page is available.
        /// </summary>
        /// <returns></returns>
        public virtual string GetSettingsPageUrl()
        {
            return null;
        }

        /// <summary>
        /// Gets the servers grid data. This is the information used to create the grids
        /// both on the top level view of the site server, and the server/site view of the site server.
        /// See the help for the <see cref="GridData"/> class for information.
        /// </summary>
        /// <param name="servers">Servers for which to create data.</param>
        /// <returns>Grid data for the servers.</returns>
        public virtual GridData GetServerGridData(IList<Guid> servers)
        {
            if (servers == null)
                throw new ArgumentNullException("servers");

            return NS.StandardItems.SiteServer.UserData.GetSiteServersGridData(servers, Guid.Empty);
        }

        /// <summary>
        /// Gets the context menu items for the specified server's site view.
        /// If items are returned, these items are added to the site view's context menu (the context menu
        /// which is shown when the user right clicks on a machine item in the site server UI however).
        /// This allows a provider to customize the site view context menu items per-server.
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        public virtual ContextMenu GetContextMenuItems(Guid server)
        {
            return null;
        }

        /// <summary>
        /// Gets the resource manager for the site server.
        /// </summary>
        /// <returns></returns>
        internal static BrarezaResourceManager GetResourceManager()
        {
            // The resources come from the type named "Localized" in the namespace of the class
            // that declares this method.
            return new BrarezaResourceManager(Type.GetType(Reflection.MethodBase.GetCurrentMethod().ReflectedType.Namespace + ".Localized"));
        }
    }
}
