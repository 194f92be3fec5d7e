// Stand-in for Microsoft.Web.Administration.ServerManager: every instance works on one in-memory
// web server (sites, application pools, configuration) that lives as long as the process.
using System;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        private static readonly SiteCollection HostSites = new SiteCollection();
        private static readonly ApplicationPoolCollection HostPools = new ApplicationPoolCollection();
        private static readonly Configuration HostConfiguration = new Configuration();

        public SiteCollection Sites
        {
            get { return HostSites; }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return HostPools; }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return HostConfiguration;
        }

        /// <summary>
        /// Changes take effect on the in-memory server at once, so there is nothing left to write.
        /// </summary>
        public void CommitChanges()
        {
        }

        public void Dispose()
        {
        }
    }
}
