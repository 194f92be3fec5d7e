/*
 * Narrows the site aggregate view to its subnets grid only, with a title and description built
 * from the site's name.
 */
using System;
using System.Text;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer.AggregateViews
{
	internal class SiteSubnetsAggregateView : SiteAggregateView
	{
		public SiteSubnetsAggregateView( Guid siteGuid ) : base (siteGuid)
		{
		}

		public override IPageTitleProvider GetPageTitleProvider()
		{
			Brareza.NS.ItemManagement.Item site = Brareza.NS.ItemManagement.Item.GetItem<Brareza.NS.ItemManagement.Item>( SiteGuid );
			BrarezaResourceManager manager = UIProvider.GetResourceManager();
			// Each resource string is used as a format string, with the site name as argument
			// zero.
			string title = string.Format( manager.GetString( "SiteSubnetsTitle" ), site.Name );
			string description = string.Format( manager.GetString( "SiteSubnetsDescription" ), site.Name );
			// Unlike the base class, this builds the title provider from explicit strings and a
			// subnet icon, with a menu provider for the same site.
			return ReflectedProviders.CreateSimplePageTitleProvider( title, description, "/Brareza/images/icn20Subnet.gif",
				new NSMenuProvider( this.SiteGuid ) );
		}

		public override AggregateGridView GridViews
		{
			get
			{
				return AggregateGridView.Subnets;
			}
		}

		public override AggregateGridView DefaultGridView
		{
			get
			{
				return AggregateGridView.Subnets;
			}
		}
	}
}
