/*
 * Supplies the aggregate view for one subnet, using the subnet guid given at construction for
 * every lookup. It lists the site servers in the subnet, lists the subnets it encompasses within
 * its site, and gives a page title provider keyed by the subnet. It shows subnet and site-server
 * grids and opens on the subnet grid.
 */
using Brareza.NS.Presentation;
using Brareza.WebControls;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.Resource;
using Brareza.NS.UI.DataProviders;
using System.Collections.Generic;
using System;

namespace Brareza.NS.UI.SiteServer.AggregateViews
{
    class SubnetAggregateView : IAggregateView
    {
        Guid _subnetGuid;

        public SubnetAggregateView(Guid subnetGuid)
        {
            _subnetGuid = subnetGuid;
        }

        #region IAggregateView Members

        public IList<Guid> GetSiteServers()
        {
            return UserData.GetSiteServerGuidsInSubnet( _subnetGuid, true );
        }

        public IList<Guid> GetSubnets()
        {
            // Returns Guid.Empty when the subnet takes part in no site.
            Guid siteGuid = Brareza.Resource.StandardResources.SiteSubnetRelationCache.GetSiteParticipationForSubnet( _subnetGuid );

			// See the comment in GetSubnets() in SiteAggregateView for an explanation of
			// what's going on here.
			if (siteGuid == Guid.Empty)
				siteGuid = Guid.NewGuid();

            // When the subnet has no site, the lookup gets a newly generated guid in place of
            // Guid.Empty.
            return UserData.GetEncompassedSubnetGuids( _subnetGuid, siteGuid, true );
        }

        public IPageTitleProvider GetPageTitleProvider()
        {
            return new NSPageTitleProvider( _subnetGuid );
        }

        public AggregateGridView GridViews
        {
            get
            {
                // Both grids are offered as combined flags.
                return AggregateGridView.Subnets | AggregateGridView.SiteServers;
            }
        }

        public virtual AggregateGridView DefaultGridView
        {
            get
            {
                return AggregateGridView.Subnets;
            }
        }

        /// <summary>
        /// Returns false for every view, listed or not.
        /// </summary>
        public bool IsDeleteActionUnassign( AggregateGridView view )
        {
            switch( view )
            {
                case AggregateGridView.Subnets:
                    return false;

                case AggregateGridView.SiteServers:
                    return false;
            }

            return false;
        }

        #endregion
    }
}
