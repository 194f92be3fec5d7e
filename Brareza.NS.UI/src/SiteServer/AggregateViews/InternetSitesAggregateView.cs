using Brareza.WebControls;
using Brareza.NS.UI.DataProviders;
namespace Brareza.NS.UI.SiteServer.AggregateViews
{
	/// <summary>
	/// This class eventually defines the node titles, and which node types are deleteable under the Master Site.
	/// (It is a subclass of Enterprise because we also delete Enterprise class nodes here, so many of the features
	/// of an Enterprise aggregate view apply.)
	/// </summary>
	class InternetSitesAggregateView : EnterpriseAggregateView
	{
        #region methods

        ///<summary>
        ///Returns a <see cref="Brareza.WebControls.IPageTitleProvider"/> that should be used to populate the title region of
        ///the webpage.
        ///</summary>
        ///<returns><see cref="Brareza.WebControls.IPageTitleProvider"/></returns>
        public override IPageTitleProvider GetPageTitleProvider()
        {
            // Resource strings come from the shared UI resource manager, not from a per-page one.
            Utilities.BrarezaResourceManager oResMgr = UIProvider.GetResourceManager();
            // The last argument is passed as null.
            return ReflectedProviders.CreateSimplePageTitleProvider(
                oResMgr.GetString("InternetSitesNode"), 
                oResMgr.GetString("InternetSitesNodeDescription"), 
                "/Brareza/images/internetSites_20.png", null);
        }

        #endregion

        ///<summary>
        ///These are the grid views that are to be displayed.
        ///</summary>
        ///<value><see cref="AggregateGridView"/></value>
        public override AggregateGridView GridViews
        {
            // Only the internet sites grid is offered, replacing the enterprise view's set.
            get { return AggregateGridView.InternetSites; }
        }

        ///<summary>
        ///The default grid view that will be displayed.
        ///</summary>
        ///<value><see cref="AggregateGridView"/></value>
        public override AggregateGridView DefaultGridView
        {
            // Must be one of the views named in GridViews; here it is the only one.
            get { return AggregateGridView.InternetSites; }
        }
	}
}
