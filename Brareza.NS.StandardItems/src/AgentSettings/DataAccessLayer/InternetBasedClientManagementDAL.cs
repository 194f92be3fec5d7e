using Brareza.Common;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;
using System;
using System.Collections.Generic;

namespace Brareza.NS.StandardItems.AgentSettings.DataAccessLayer
{
    /// <summary>
    /// A data access class for simple operations related to IBCM.
    /// </summary>
    public abstract class InternetBasedClientManagementDAL : DataAccessLayer<InternetBasedClientManagementDAL>
    {
        /// <summary>Obtain a list of Site Servers that are NOT IBCM enabled and are members of a list of site servers passed in.</summary>
        /// <param name="SiteServerGuids">A <see cref="IList" /> object to populate with the Guids of site servers without Internet Share IBCM Points.</param>
        /// <returns>A list of Ids that are NOT IBCM enabled.</returns> 
        [CallingConventionByDelimitedList(1000)]
        public abstract List<string> spIBCMFindAllNonInternetManagedSiteServers(IList<Guid> SiteServerGuids);

        /// <summary>
        /// Get All Internet Sites and SiteServers for IBCM settings deployment.
        /// </summary>
        /// <returns>List of Sites and Site Servers identified.</returns>
        public abstract List<IBCMSitesSiteServersRow> spIBCMGetAllInternetManagedSites();

        /// <summary>
        /// Has the same value as the 1000 given to CallingConventionByDelimitedList on
        /// spIBCMFindAllNonInternetManagedSiteServers. Nothing shown links the two, so changing one
        /// leaves the other unchanged.
        /// </summary>
        public const int batchSize = 1000;

        /// <summary>
        /// spIBCMGetAllInternetManagedSites Class IBCMSitesSiteServersRow
        /// </summary>
        public class IBCMSitesSiteServersRow
        {
            /// <summary>
            /// Id Resource Id
            /// </summary>
            [ColumnNumber(0)]
            public Guid Id;

            /// <summary>
            /// Hint hint for file transfer source
            /// </summary>
            [ColumnNumber(1)]
            public string Hint;
        }

        /// <summary>
        /// Get the List of Enabled IBCM Policies
        /// </summary>
        /// <returns>A <see cref="GuidCollection"/> of the enabled IBCM policy guids.</returns>
        public abstract GuidCollection spIBCMGetAllEnabledIBCMPolicyGuids();
    }
}
