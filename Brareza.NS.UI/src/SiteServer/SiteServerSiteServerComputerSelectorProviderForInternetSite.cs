using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.UI.DataProviders;

namespace Brareza.NS.UI.SiteServer
{
    /// <summary>
    /// Computer selector provider fixed to internet-site mode, returning the base result as a set.
    /// </summary>
    public class SiteServerSiteServerComputerSelectorProviderForInternetSite : SiteServerComputerSelectorProvider
    {
		#region ForInternetSite property
		/// <summary>
		/// Flag to indicate if there's an internet site associated with the computer selector.
		/// </summary>
		protected override bool ForInternetSite
		{
			get { return true; }
		}
		#endregion

        /// <summary>
        /// Calls the base provider override to get computers and returns them as a set.
        /// </summary>
        /// <returns>ICollection of type Guid (ManagedItemId).</returns>
        public override System.Collections.Generic.ICollection<System.Guid> OnGetComputers()
        {
            var computers = base.OnGetComputers();
            // Wrapping in a Set drops duplicate computer ids returned by the base provider.
            return new Set<Guid>(computers);
        }
    }
}
