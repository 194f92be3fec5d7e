using System;
using System.Collections.Generic;
using System.Resources;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer.AggregateViews
{
	#region EnterpriseAggregateView

	/// <summary>
	/// Aggregate view of the whole enterprise: sites, subnets and site servers.
	/// </summary>
	class EnterpriseAggregateView : IAggregateView
	{
		/// <summary>
		/// This method returns a list of all the registered Site Servers.
		/// </summary>
		/// <returns>A list of all Site Servers.</returns>
		public IList<Guid> GetSiteServers()
		{
			// Every registered site server is listed; the enterprise view is not narrowed to a
			// site.
			return UserData.GetAllSiteServerGuids();
		}

		/// <summary>
		/// This method returns a list of all the registered Subnets.
		/// </summary>
		/// <returns>A list of all Subnets.</returns>
		public IList<Guid> GetSubnets()
		{
			return (UserData.GetAllSubnetGuids( true ));
		}

		/// <summary>
		/// This property returns the page title provider.
		/// </summary>
		public virtual IPageTitleProvider GetPageTitleProvider()
		{
			// This is virtual so each narrower view only swaps the title, description and icon.
			return
				ReflectedProviders.CreateSimplePageTitleProvider(
					UIProvider.GetResourceManager().GetString( "EnterpriseNode" ),
					UIProvider.GetResourceManager().GetString( "EnterpriseDescription" ),
					"/Brareza/images/icn20Enterprise.gif", null );
		}

		/// <summary>
		/// Tells the UI which grid views are available.
		/// </summary>
		public virtual AggregateGridView GridViews
		{
			get
			{
				// These are flags, so the enterprise node offers all three grids together.
				return AggregateGridView.Sites | AggregateGridView.Subnets | AggregateGridView.SiteServers;
			}
		}

		/// <summary>
		/// Gets the default grid view for the UI.
		/// </summary>
		public virtual AggregateGridView DefaultGridView
		{
			get
			{
				return AggregateGridView.Sites;
			}
		}

		/// <summary>
		/// Gets whether the item should be unassigned or deleted.
		/// </summary>
		/// <returns>true if delete should unassign item.</returns>
		public bool IsDeleteActionUnassign( AggregateGridView view )
		{
			// Only the three single grid kinds delete outright. Any other value, including a
			// combination of flags, makes delete an unassign.
			switch( view )
			{
				case AggregateGridView.Sites:
				case AggregateGridView.Subnets:
				case AggregateGridView.SiteServers:
					return false;
				default:
					return true;
			}
		}
	}
	#endregion

	#region SitesAggregateView
	/// <summary>
	/// This view shows only the Sites grid. It inherits the item lists and the delete rule from the
	/// enterprise view.
	/// </summary>
	class SitesAggregateView : EnterpriseAggregateView
	{
		/// <summary>
		/// This property returns the page title provider.
		/// </summary>
		public override IPageTitleProvider GetPageTitleProvider()
		{
			return
				ReflectedProviders.CreateSimplePageTitleProvider(
					UIProvider.GetResourceManager().GetString( "SitesNode" ),
					UIProvider.GetResourceManager().GetString( "SitesDescription" ),
					"/Brareza/images/icn20Site.gif", null );
		}
		/// <summary>
		/// Tells the UI which grid views are available.
		/// </summary>
		public override AggregateGridView GridViews
		{
			get
			{
				return AggregateGridView.Sites;
			}
		}
		/// <summary>
		/// Gets the default grid view for the UI.
		/// </summary>
		public override AggregateGridView DefaultGridView
		{
			get
			{
				return AggregateGridView.Sites;
			}
		}
	}
	#endregion

	#region ServersAggregateView
	/// <summary>
	/// This view shows only the SiteServers grid. The lists and delete rule are inherited
	/// unchanged.
	/// </summary>
	class ServersAggregateView : EnterpriseAggregateView
	{
		/// <summary>
		/// This property returns the page title provider.
		/// </summary>
		public override IPageTitleProvider GetPageTitleProvider()
		{
			return
				ReflectedProviders.CreateSimplePageTitleProvider(
					UIProvider.GetResourceManager().GetString( "SiteServersNode" ),
					UIProvider.GetResourceManager().GetString( "SiteServersDescription" ),
					"/Brareza/Images/icn20Comp-Desktop.gif", null );
		}
		/// <summary>
		/// Tells the UI which grid views are available.
		/// </summary>
		public override AggregateGridView GridViews
		{
			get
			{
				return AggregateGridView.SiteServers;
			}
		}
		/// <summary>
		/// Gets the default grid view for the UI.
		/// </summary>
		public override AggregateGridView DefaultGridView
		{
			get
			{
				return AggregateGridView.SiteServers;
			}
		}
	}
	#endregion
}
