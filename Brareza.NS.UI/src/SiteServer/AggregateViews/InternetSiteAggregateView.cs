using System;
using System.Collections.Generic;
using Brareza.WebControls;

using Brareza.NS;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.UI.SiteServer.AggregateViews;

namespace Brareza.NS.UI.SiteServer.AggregateViews
{
    /// <summary>
    /// Aggregate view that will be used when entering an Internet Site.
    /// </summary>
    class InternetSiteAggregateView : IAggregateView
    {
        private readonly Guid _internetsiteGuid;
        /// <summary>
        /// Get the guid of the internetsite that the user drilled into.
        /// </summary>
        protected Guid InternetSiteGuid
        {
            get { return _internetsiteGuid; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="siteGuid"></param>
        public InternetSiteAggregateView(Guid siteGuid)
        {
            _internetsiteGuid = siteGuid;
        }
        #region IAggregateView Members

        ///<summary>
        ///This method returns the guids of the site servers that belong to this aggregate view.
        ///</summary>
        ///<returns>
        ///<c>IList&lt;Guid&gt;</c>
        ///</returns>
        public IList<Guid> GetSiteServers()
        {
            // The site servers are those that the shared helper reports for the site guid given to
            // the constructor.
            return StandardItems.SiteServer.UserData.GetSiteServerGuidsInSite(_internetsiteGuid);
        }

        ///<summary>
        ///This method returns the guids of the subnets that belong to this aggregate view.
        ///</summary>
        ///<returns>
        ///<c>IList&lt;Guid&gt;</c>
        ///</returns>
        public IList<Guid> GetSubnets()
        {
            // This view has no subnets and returns null rather than an empty collection.
            return null;
        }

        ///<summary>
        ///Returns a <see cref="Brareza.WebControls.IPageTitleProvider"/> that should be used to populate the title region of
        ///the webpage.
        ///</summary>
        ///<returns><see cref="Brareza.WebControls.IPageTitleProvider"/></returns>
        public virtual IPageTitleProvider GetPageTitleProvider()
        {
            // The title comes from the site itself, through its guid.
            return new NSPageTitleProvider(_internetsiteGuid);
        }

        ///<summary>
        ///These are the grid views that are to be displayed.
        ///</summary>
        ///<value><see cref="AggregateGridView"/></value>
        public virtual AggregateGridView GridViews
        {
            // A flags combination: this view shows both the resource target grid and the site
            // server grid.
            get { return AggregateGridView.ResourceTargets | AggregateGridView.SiteServers; }
        }

        ///<summary>
        ///The default grid view that will be displayed.
        ///</summary>
        ///<value><see cref="AggregateGridView"/></value>
        public virtual AggregateGridView DefaultGridView
        {
            get { return AggregateGridView.ResourceTargets; }
        }

        ///<summary>
        ///This returns true if delete should perform an "unassign" instead, otherwise false.
        ///</summary>
        ///<param name="view"><c>AggregateGridView</c></param>
        ///<returns>
        ///<c>bool</c>
        ///</returns>
        public bool IsDeleteActionUnassign(AggregateGridView view)
        {
            // NOTE: keep the stange syntax to improve readability of the following
            AggregateGridView nodeType = view;
            // Every case returns true, so delete always means unassign in this view, whatever grid
            // is shown.
            switch (nodeType)
            {
                case AggregateGridView.ResourceTargets:
                case AggregateGridView.SiteServers:
                    return true;
                default:
                    return true;
            }    
        }
        #endregion
    }
}
