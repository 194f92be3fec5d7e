/*
 * Composite control that lists the site services relevant to one computer, whose GUID is kept in
 * view state. CreateChildControls loads those service controllers and builds one expandable status
 * section per service. Each section holds the service name, its basic statistics text and control,
 * a status mapped by ConvertStatus, and an escaped link to the service's settings page. If no
 * service applies, a single localized message is shown instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.UI.DataProviders;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Logging;
using Brareza.Common; // for Escaping

namespace Brareza.NS.UI.SiteServer
{
  /// <summary>
  /// Diplays all the Site Services assigned or potentially assigned to <see cref="Server"/>.
  /// </summary>
  [ToolboxData("<{0}:ServicesStatisticsListControl runat=server></{0}:ServicesStatisticsListControl>")]
  public sealed class ServicesStatisticsListControl : CompositeControl
  {

    IList<SiteServiceController> _services;
    private List<ExpandableStatusControl> _serviceSections;
    
    /// <summary>
    /// GUID of the Server to display statistics for; this method typically works with Site Servers
    /// but can theoretically display statistics for other computers if it happens to be the server for potential or assigned Site Services.
    /// </summary>
    public Guid Server
    {
      get
      {
        // With nothing stored yet in view state, Server reads as Guid.Empty.
        object obj = ViewState["Server"];
        if (obj == null)
          return Guid.Empty;
        return (Guid)obj;
      }
      set
      {
        ViewState["Server"] = value;
      }
    }
    
    protected override void CreateChildControls()
    {
      // Server is wrapped in a one-item list because the lookup takes a collection of computers.
      Brareza.Common.Collections.Generic.ISet<Guid> services = SiteServicesManager.GetRelevantSiteServiceControllersForComputers(Brareza.Common.Delegates.Converters.OneToList(Server));

      // Get only the relevant site services
      _services = Item.GetItems<SiteServiceController>(services, ItemLoadFlags.Default);

      // Initialize the display based on the number of services
      _serviceSections = new List<ExpandableStatusControl>();
      // For example, two services start expanded, while three or more start collapsed.
      bool expanded = _services.Count < 3; // when less than three, show expanded by default
      BrarezaResourceManager resMgr = UIProvider.GetResourceManager();

      if (_services.Count == 0)
      {
        string noneText = resMgr.GetString("NoApplicableServices");
        LiteralControl noServices = new LiteralControl("<div style=\"padding:5px\">" + noneText + "</div>");
        Controls.Add(noServices);
      }
      else
      {
        foreach (SiteServiceController ssc in _services)
        {
          string headerText = ssc.Name;
          string basicStatsText = ssc.UI.GetBasicStatisticsText(Server);
          Control basicStatsControl = ssc.UI.GetBasicStatisticsControl(Server);
          string statsCaption = null;
          // statsCaption is filled through ref and replaces the section's status text only when it
          // comes back non-empty.
          SiteServiceStatus status = ssc.UI.GetBasicStatisticsStatus(Server, ref statsCaption);
          // Padding can be applied only to a WebControl; other control types are added unstyled.
          if (basicStatsControl is WebControl)
            ((WebControl)basicStatsControl).Style.Add(HtmlTextWriterStyle.Padding, "5px");

          string url = ssc.UI.GetSettingsPageUrl();
          string label = string.Format(((System.Resources.ResourceManager)resMgr).GetString("ChangeServiceSettings"), headerText);
          // Both the label and the URL are HTML-attribute escaped before being joined into the raw
          // markup string.
          string linkText = Escaping.Escape(label, EscapeFor.HtmlAttribute);
          Control settingsLink = new LiteralControl("<div style=\"margin:5px; padding:0\">\r\n" +
                                                "                                    <a href=\"" + Escaping.Escape(url, EscapeFor.HtmlAttribute) + "\">" + linkText + "</a>\r\n" +
                                                "                                  </div>");

          ExpandableStatusControl serviceSectionCtl = new ExpandableStatusControl();

          // the section ID is generated from the service's GUID
          serviceSectionCtl.ID = "section" + ssc.Guid.ToString("N");
          serviceSectionCtl.Status = ConvertStatus(status);
          if (!string.IsNullOrEmpty(statsCaption))
            serviceSectionCtl.StatusText = statsCaption;
          serviceSectionCtl.HeaderText = headerText;
          serviceSectionCtl.HeaderControls.Add(new LiteralControl(basicStatsText));
          serviceSectionCtl.Expanded = expanded;
          serviceSectionCtl.Controls.Add(basicStatsControl);
          serviceSectionCtl.Controls.Add(settingsLink);
          serviceSectionCtl.Style.Add(HtmlTextWriterStyle.Padding, "5px");
          serviceSectionCtl.Style.Add(HtmlTextWriterStyle.PaddingBottom, "10px");
          this.Controls.Add(serviceSectionCtl);
        }
      }
    }

    /// <summary>
    /// Error maps to Critical. Any status not listed is logged as an error and shown as Warning.
    /// </summary>
    private static ExpandableStatus ConvertStatus(SiteServiceStatus status)
    {
      switch (status)
      {
        case SiteServiceStatus.OK: return ExpandableStatus.Ok;
        case SiteServiceStatus.Warning: return ExpandableStatus.Warning;
        case SiteServiceStatus.Error: return ExpandableStatus.Critical;
        case SiteServiceStatus.NotInstalled: return ExpandableStatus.NotInstalled;
        default:
          EventLog.ReportError("Unknown site service status: " + status.ToString());
          return ExpandableStatus.Warning;
      }
    }
  }
}
