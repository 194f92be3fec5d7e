/*
 * A web control that renders a package server's counts of available, pending and invalid packages
 * as a two-column table under a heading. OnLoad fetches the counts and an installed flag for the
 * Server GUID, so Server must be set before load. At render time a not-installed message is shown
 * instead when the flag is false. Labels come from a resource manager obtained while rendering.
 */
using System;
using Brareza.NS.Utilities;
using WC = System.Web.UI.WebControls;
using System.Resources;
using System.Web.UI;

namespace Brareza.NS.UI.SiteServer.PackageServer
{
	[ToolboxData("<{0}:PsBasicStatisticsControl runat=server></{0}:PsBasicStatisticsControl>")]
	internal sealed class PsBasicStatisticsControl : WC.WebControl
	{
		public PsBasicStatisticsControl() : base(HtmlTextWriterTag.Div)
		{
		}

		private BrarezaResourceManager _rm;

		private int _availablePackages;
		private int _pendingPackages;
		private int _invalidPackages;

		private Guid _siteServer;
		public Guid Server
		{
			get { return _siteServer; }
			set { _siteServer = value; }
		}

		private bool _installed;
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// The return value decides whether the counts are shown at all; when it is false, the
			// out counts are not displayed.
			_installed =
				PsUI.GetPackageServerStatistics(
					Server, out _availablePackages, out _pendingPackages, out _invalidPackages);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// RenderStatistic reads _rm, so it must be assigned here before any row is written.
			_rm = PsUI.GetResourceManager();

			if (!_installed)
			{
				writer.WriteEncodedText(_rm.GetString("PSNotInstalled"));
				return;
			}

			writer.RenderBeginTag(HtmlTextWriterTag.H4);
			writer.WriteEncodedText(_rm.GetString("BasicStatisticsTitle"));
			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			RenderStatistic(writer, "AvailablePackages", _availablePackages);
			RenderStatistic(writer, "PendingPackages", _pendingPackages);
			RenderStatistic(writer, "InvalidPackages", _invalidPackages);

			writer.RenderEndTag();
		}

		/// <summary>
		/// Writes one table row: the localized label for titleKey and the value's text, both
		/// HTML-encoded.
		/// </summary>
		private void RenderStatistic(HtmlTextWriter writer, string titleKey, object value)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.WriteEncodedText(_rm.GetString(titleKey));
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.WriteEncodedText(value.ToString());
			writer.RenderEndTag();
			writer.RenderEndTag();
		}
	}
}
