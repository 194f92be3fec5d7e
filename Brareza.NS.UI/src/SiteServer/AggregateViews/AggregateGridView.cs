using System;
using System.Collections.Generic;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer.AggregateViews
{
    /// <summary>
    /// Each value is a distinct bit so views combine, e.g. Sites | Subnets = 3.
    /// </summary>
    [Flags]
    internal enum AggregateGridView
    {
        Sites = 1,
        Subnets = 2,
        ResourceTargets = 4,
        SiteServers = 8,
    }

    /// <summary>
    /// Allows a UI control access to relevant information about the aggregate view.
    /// </summary>
    internal interface IAggregateView
    {
        IList<Guid> GetSiteServers();
        IList<Guid> GetSubnets();
        IPageTitleProvider GetPageTitleProvider();
        /// <summary>
        /// May hold several flags, so test members with bitwise AND.
        /// </summary>
        AggregateGridView GridViews { get;  }
        AggregateGridView DefaultGridView { get; }
        bool IsDeleteActionUnassign( AggregateGridView view );
    }
}
