using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Xml;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Microsoft.Win32;
using Xunit;

namespace Brareza.Tests
{
    public class ReflectionProxyTests
    {
        // The product's DSN (Mono's registry) names a port on this machine that no server answers:
        // the SQL import reaches the server's database context and ends in its own error.
        [Fact]
        public void SqlImportEndsInDatabaseNotReadyWithoutServer()
        {
            Registry.SetValue(DbConfiguration.RegistryKey, DbConfiguration.DsnValueName, "Server=127.0.0.1,1;Database=Brareza;Connect Timeout=1");

            var ex = Assert.Throws<DatabaseNotReadyException>(() => new global::ReflectionProxy.ReflectionProxy().InstallSqlClassNodes("install.xml", true));
            Assert.IsType<SqlException>(ex.InnerException);
        }

        // The core settings go into a backup group of the repository under a password, a later backup
        // of the KMS keys into the same group keeps them listed there, the group is listed only for
        // that password, and a restore writes the file back.
        [Fact]
        public void CoreSettingsBackupIsRestoredThroughTheProxy()
        {
            var coreSettingsProvider = new Guid("6dcdfd52-fbd5-4348-a938-99d86cfc3001");
            var kmsProvider = new Guid("eca2d955-f979-4d80-aafa-eedeea76c612");
            string folder = Path.Combine(Path.GetTempPath(), "brareza-backup-" + Guid.NewGuid().ToString("N"));
            string settings = Path.Combine(folder, "CoreSettings.config");
            string repository = Path.Combine(folder, "repository");
            string previous = Core.SettingsCollection.FileLocation;
            Directory.CreateDirectory(folder);
            File.WriteAllText(settings, "<customSettings><customSetting key=\"Kept\" value=\"1\" /></customSettings>");
            Core.SettingsCollection.FileLocation = settings;
            try
            {
                var proxy = new global::ReflectionProxy.ReflectionProxy();
                Guid group = Guid.NewGuid();
                Assert.Equal("Completed", WaitFor(proxy, proxy.PeformNSDataBackup(repository, "secret", group, new List<Guid> { coreSettingsProvider }, new List<Guid>())));
                Assert.Equal("Completed", WaitFor(proxy, proxy.PeformNSDataBackup(repository, "secret", group, new List<Guid> { kmsProvider }, new List<Guid>())));
                File.WriteAllText(settings, "<customSettings />");

                var groups = new XmlDocument();
                groups.LoadXml(proxy.GetNSDataToRestore(repository, "secret"));
                Assert.Equal(group.ToString(), groups.SelectSingleNode("backupGroups/backupGroup/@groupId").Value);
                Assert.Equal(2, groups.SelectNodes("backupGroups/backupGroup/providers/provider").Count);
                Assert.Empty(new XmlDocument { InnerXml = proxy.GetNSDataToRestore(repository, "other") }.SelectNodes("backupGroups/backupGroup"));

                Assert.Equal("Completed", WaitFor(proxy, proxy.PeformNSDataRecovery(repository, "secret", new List<Guid> { coreSettingsProvider }, new List<Guid>())));
                Assert.Contains("Kept", File.ReadAllText(settings));
            }
            finally
            {
                Core.SettingsCollection.FileLocation = previous;
                Core.Settings.Reload();
                Directory.Delete(folder, true);
            }
        }

        private static string WaitFor(global::ReflectionProxy.ReflectionProxy proxy, Guid task)
        {
            var progress = new XmlDocument();
            for (int i = 0; i < 100; i++)
            {
                progress.LoadXml(proxy.PollProgress(task));
                if (progress.SelectSingleNode("progress/done").InnerText == "True")
                    break;
                Thread.Sleep(100);
            }
            return progress.SelectSingleNode("progress/status").InnerText;
        }
    }
}
