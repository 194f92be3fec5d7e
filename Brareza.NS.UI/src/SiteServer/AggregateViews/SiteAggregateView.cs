/*
 * Supplies the site-scoped parts of an aggregate view: one site's site servers and subnets, a page
 * title provider for that site, and the grid views offered. Subclasses can override the title
 * provider and the grid view flags to narrow the view.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Targeting;
using Brareza.WebControls;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems;
using Brareza.Common.Collections.Generic;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.UI.DataProviders;

namespace Brareza.NS.UI.SiteServer.AggregateViews
{
	internal class SiteAggregateView : IAggregateView
	{
		private Guid _siteGuid;

		public SiteAggregateView( Guid siteGuid )
		{
			_siteGuid = siteGuid;
		}

		protected Guid SiteGuid
		{
			get
			{
				return _siteGuid;
			}
		}

		#region IAggregateView Members

		public IList<Guid> GetSiteServers()
		{
			return UserData.GetSiteServerGuidsInSite( _siteGuid );
		}

		public IList<Guid> GetSubnets()
		{
			return UserData.GetSubnetGuidsAssignedToSite( _siteGuid, true );
		}

		public virtual IPageTitleProvider GetPageTitleProvider()
		{
			return new NSPageTitleProvider( this._siteGuid );
		}

		public virtual AggregateGridView GridViews
		{
			get
			{
				// The flags combine, so three grids are offered, and the default Subnets is one of
				// them.
				return AggregateGridView.Subnets |
					AggregateGridView.ResourceTargets |
					AggregateGridView.SiteServers;
			}
		}

		public virtual AggregateGridView DefaultGridView
		{
			get
			{
				return AggregateGridView.Subnets;
			}
		}

		public bool IsDeleteActionUnassign(AggregateGridView view)
		{
			// Every case, including the default, returns true, so a delete in any of these grids
			// counts as an unassign.
			switch ( view )
			{
				case AggregateGridView.Subnets: return true;
				case AggregateGridView.Sites | AggregateGridView.Subnets: return true;
				case AggregateGridView.ResourceTargets: return true;
				case AggregateGridView.SiteServers: return true;
				default: return true;
			}
		}

		#endregion
	}
}
