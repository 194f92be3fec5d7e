/*
 * Narrows the site aggregate view to resource targets alone: the offered grids and the default are
 * that single grid, and the page title, description and menu are built for the site from its name.
 * Delete handling and the subnet and site-server lists come unchanged from the base view.
 */
using System;
using System.Text;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer.AggregateViews
{
	internal class SiteResourceTargetsAggregateView : SiteAggregateView
	{
		public SiteResourceTargetsAggregateView( Guid siteGuid ) : base (siteGuid)
		{
		}

		/// <summary>
		/// Same pattern as the subnets view, with resource-target strings and icon.
		/// </summary>
		public override IPageTitleProvider GetPageTitleProvider()
		{
			// SiteGuid must name an existing item, since site.Name is read below without a check.
			Brareza.NS.ItemManagement.Item site = Brareza.NS.ItemManagement.Item.GetItem<Brareza.NS.ItemManagement.Item>( SiteGuid );
			BrarezaResourceManager manager = UIProvider.GetResourceManager();
			string title = string.Format( manager.GetString( "SiteResourceTargetsTitle" ), site.Name );
			string description = string.Format( manager.GetString( "SiteResourceTargetsDescription" ), site.Name );
			return ReflectedProviders.CreateSimplePageTitleProvider( title, description, "/Brareza/images/icn20ResGroup.gif",
				new NSMenuProvider( this.SiteGuid ) );
		}

		public override AggregateGridView GridViews
		{
			get
			{
				// Restricted to the one grid, which is also the default.
				return AggregateGridView.ResourceTargets;
			}
		}

		public override AggregateGridView DefaultGridView
		{
			get
			{
				return AggregateGridView.ResourceTargets;
			}
		}
	}
}
