/*
 * Defines the aggregate view of a site's servers: it titles the page with the site's name and uses
 * the SiteServers grid view.
 */
using System;

namespace Brareza.NS.UI.SiteServer.AggregateViews
{
    internal class SiteServersAggregateView : SiteAggregateView
    {
        public SiteServersAggregateView( Guid siteGuid ) : base( siteGuid )
        {
        }

		public override Brareza.WebControls.IPageTitleProvider GetPageTitleProvider ()
		{
			// Get the site using Item.GetItem(...)
			ItemManagement.Item site = (ItemManagement.Item)( ItemManagement.Item.GetItem( this.SiteGuid ) );

			Utilities.BrarezaResourceManager strings = UIProvider.GetResourceManager();

			// Both localized strings are format patterns; the site name fills their first
			// placeholder.
			string title = string.Format( strings.GetString( "SiteSiteServersTitle" ), site.Name );
			string description = string.Format( strings.GetString( "SiteSiteServersDescription" ), site.Name );

			return UI.DataProviders.ReflectedProviders.CreateSimplePageTitleProvider( title, description, "/Brareza/images/icn20SiteService.gif", new DataProviders.NSMenuProvider( SiteGuid ) );
		}

        public override AggregateGridView GridViews
        {
            get
            {
                // GridViews and DefaultGridView return the same value, so the view opens on
                // SiteServers, the same value listed as its grid views.
                return AggregateGridView.SiteServers;
            }
        }

        public override AggregateGridView DefaultGridView
        {
            get
            {
                return AggregateGridView.SiteServers;
            }
        }
    }
}
