using System;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems.AgentManagement;
using Brareza.NS.StandardItems.Product;
using Xunit;

namespace Brareza.Tests
{
    public class AgentInstallationManagerTests
    {
        private class LoadedCoreSolutionInstallation : CoreSolutionInstallation
        {
            public LoadedCoreSolutionInstallation() { m_strInstallation = "<productInstallation/>"; }
        }

        [Fact]
        public void CoreSolutionInstallRunsUpToItsDatabase()
        {
            Assert.Throws<DatabaseNotReadyException>(() => new LoadedCoreSolutionInstallation().InstallProduct());
        }

        [Fact]
        public void WindowsManagerRefusesMissingInputAndWrapsAFailedDiscovery()
        {
            var manager = new WindowsCoreAgentInstallationManager();
            Assert.Throws<ArgumentException>(() => manager.DiscoverResource(""));
            Assert.Throws<ArgumentNullException>(() => manager.PushResources(null, "<settings/>"));

            var failure = Assert.Throws<BrireRenException>(() => manager.DiscoverResource("no-such-host.invalid"));
            Assert.NotNull(failure.InnerException);
        }
    }
}
