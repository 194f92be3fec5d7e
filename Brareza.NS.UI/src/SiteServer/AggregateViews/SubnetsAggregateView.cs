/*
 * Configures the subnets aggregate view. The page title and description come from the localized
 * strings SubnetsNode and SubnetsDescription, with a fixed subnet icon path and null as the last
 * argument. Both GridViews and DefaultGridView return AggregateGridView.Subnets.
 */
using Brareza.WebControls;
using Brareza.NS.UI.DataProviders;
namespace Brareza.NS.UI.SiteServer.AggregateViews
{
    internal class SubnetsAggregateView : EnterpriseAggregateView
    {
        public override IPageTitleProvider GetPageTitleProvider()
        {
            // The resource manager is fetched again on every call, so the title text follows
            // whatever UIProvider returns at that time.
            Utilities.BrarezaResourceManager localStrings = UIProvider.GetResourceManager();
            return ReflectedProviders.CreateSimplePageTitleProvider(
                localStrings.GetString( "SubnetsNode" ),
                localStrings.GetString( "SubnetsDescription" ),
                "/Brareza/images/icn20Subnet.gif",
                null
            );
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
