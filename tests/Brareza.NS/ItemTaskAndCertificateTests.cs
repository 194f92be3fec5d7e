using System;
using System.Security.Cryptography.X509Certificates;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Security.Cryptography;
using Microsoft.Win32;
using Xunit;

namespace Brareza.Tests
{
    public class ItemTaskAndCertificateTests
    {
        // Paused task managers queue the start; unpaused, the in-process host loads the task item from
        // the database, which no server answers here.
        [Fact]
        public void PausedStartIsQueuedAndAStartReachesTheDatabase()
        {
            Core.PauseNSTaskManagers = true;
            try
            {
                Assert.Equal(Guid.Empty, ItemTaskManager.Start(Guid.NewGuid()));
            }
            finally
            {
                Core.PauseNSTaskManagers = false;
            }

            Registry.SetValue(DbConfiguration.RegistryKey, DbConfiguration.DsnValueName, "Server=127.0.0.1,1;Database=Brareza;Connect Timeout=1");
            Assert.Throws<DatabaseNotReadyException>(() => ItemTaskManager.Start(Guid.NewGuid()));
        }

        [Fact]
        public void NoCertificateIsIssuedWithoutAConfiguredCa()
        {
            var ex = Assert.Throws<InvalidOperationException>(() => CertificateManager.IssueCertificate(Guid.NewGuid(), Guid.Empty, Guid.Empty,
                new X500DistinguishedName("CN=site"), "Site Certificates", CertificateUsageFlags.ClientAuthentication, null, "Agent"));
            Assert.Contains("Agent CA certificate is not configured", ex.Message);
        }
    }
}
