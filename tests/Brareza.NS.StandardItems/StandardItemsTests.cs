using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Brareza.Common;
using Brareza.NS.Discovery;
using Brareza.NS.Exceptions;
using Brareza.NS.Configuration;
using Brareza.NS.Installation;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.NSMessaging.Subscribers;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Microsoft.Win32;
using Xunit;

namespace Brareza.Tests
{
    public class StandardItemsTests
    {
        [Fact]
        public void ReportActionConfigurationRoundTripsAndReadsTheLegacyLayout()
        {
            Guid report = Guid.NewGuid();
            var action = new NPReportMsgSubscriber { ReportGuid = report, SendEmail = true, EmailAddress = "ops@example.test", EmailSubject = "Nightly" };
            string xml = action.ConfigurationXml;
            Assert.Contains("<substituteParameters>false</substituteParameters>", xml);

            var copy = new NPReportMsgSubscriber { ConfigurationXml = xml };
            Assert.Equal(report, copy.ReportGuid);
            Assert.True(copy.SendEmail);
            Assert.Equal("ops@example.test", copy.EmailAddress);
            Assert.Equal("Nightly", copy.EmailSubject);

            var legacy = new NPReportMsgSubscriber { ConfigurationXml = "<action><Report>" + report + "</Report><EmailEnabled>false</EmailEnabled><EmailAddress> a@b.test </EmailAddress><EmailSubject>Old</EmailSubject></action>" };
            Assert.Equal(report, legacy.ReportGuid);
            Assert.False(legacy.SendEmail);
            Assert.Equal("a@b.test", legacy.EmailAddress);
            Assert.Equal("Old", legacy.EmailSubject);
        }

        private class SendingEmailAction : NPEmailMsgSubscriber
        {
            public void Send() { OnNPMessage(new Brareza.NS.StandardItems.Policies.NotificationPolicy(), new Brareza.NS.StandardItems.NSMessaging.NPMessage { ResultsData = new DataSet() }); }
        }

        // An email action with a Cc address sends the message to it as well.
        [Fact]
        public void EmailActionSendsToTheCcAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Core.Settings["SMTPServer"] = "127.0.0.1";
            Core.Settings["SMTPPort"] = ((IPEndPoint)listener.LocalEndpoint).Port;
            var commands = new System.Collections.Generic.List<string>();
            Task server = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 test");
                    bool data = false;
                    for (string line; (line = reader.ReadLine()) != null && line != "QUIT";)
                    {
                        if (data && line != ".") continue;
                        commands.Add(line);
                        data = line == "DATA";
                        writer.WriteLine(data ? "354 go" : "250 ok");
                    }
                    writer.WriteLine("221 bye");
                }
            });
            new SendingEmailAction { ToAddress = "to@example.test", FromAddress = "from@example.test", CcAddress = "cc@example.test", SubjectLine = "s", MessageBody = "b" }.Send();
            server.Wait(10000);
            listener.Stop();
            Assert.Contains(commands, c => c.StartsWith("RCPT TO:") && c.Contains("cc@example.test"));
        }

        [Fact]
        public void LogArchiveTakesOnlyOldFilesOfTheRegisteredLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), "logarchive-" + Guid.NewGuid().ToString("N"));
            string logName = "Test-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(dir);
            string old = Path.Combine(dir, "nslog.log"), fresh = Path.Combine(dir, "nslog2.log"), other = Path.Combine(dir, "other.txt");
            foreach (string file in new[] { old, fresh, other })
                File.WriteAllText(file, string.Empty);
            File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-3));
            File.SetLastWriteTimeUtc(other, DateTime.UtcNow.AddDays(-3));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Brareza\eXpress\Event Logging\" + logName))
            {
                key.SetValue("FilePath", dir);
                key.SetValue("FileName", "nslog.log");
            }
            try
            {
                var item = new NSLogArchiveScheduledItem { ArchiveIfOlderThanDuration = 2, ArchiveIfOlderThanTimeUnit = TimeUnit.Day };
                try { item.ArchiveNow(false); }
                catch (Exception) { /* loading the archived log into the database fails without SQL Server */ }

                Assert.False(File.Exists(old));
                Assert.True(File.Exists(fresh));
                Assert.True(File.Exists(other));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Brareza\eXpress\Event Logging\" + logName);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ProcessMonitorReadsThisProcessAndMarksAMissingOne()
        {
            MethodInfo log = typeof(NSProcessMonScheduledItem).GetMethod("LogProcessStatistics", BindingFlags.NonPublic | BindingFlags.Instance);
            var row = new DataClassRow();
            string self = Process.GetCurrentProcess().ProcessName;
            log.Invoke(new NSProcessMonScheduledItem(), new object[] { row, self });
            log.Invoke(new NSProcessMonScheduledItem(), new object[] { row, "no-such-process-" + Guid.NewGuid().ToString("N") });

            Assert.True(long.Parse(row.GetValue(self + "_PrivateMemorySize")) > 0);
            Assert.True(int.Parse(row.GetValue(self + "_HandleCount")) >= 0);
            Assert.Equal(6, row.Count);
        }

        [Fact]
        public void TargetFilterTypeCodeRecreatesTheSameKindOfFilter()
        {
            foreach (TargetFilter filter in new TargetFilter[] { new ResourceTargetFilter(ResourceTargetOperation.Union, Guid.NewGuid()),
                new ScopeCollectionTargetFilter(ResourceTargetOperation.Union), new ResourceCollectionTargetFilter(ResourceTargetOperation.Union) })
                Assert.IsType(filter.GetType(), TargetFilter.Create(filter.Type, Guid.NewGuid()));
        }

        // Culling the agent push list reads the listed computers' push data through its generated
        // data-access layer; without a server it ends in the database's own fault.
        [Fact]
        public void DiscoveredMachineCullReadsPushDataFromTheDatabase()
        {
            Registry.SetValue(DbConfiguration.RegistryKey, DbConfiguration.DsnValueName, "Server=127.0.0.1,1;Database=Brareza;Connect Timeout=1");
            var machine = new EnteredMachineData { MachineGuid = Guid.NewGuid() };
            var item = new DiscoveredMachinePushItem { BrarezaAgentMachineList = new Hashtable { { machine.MachineGuid.ToString("B").ToUpper(), machine } } };

            var ex = Assert.Throws<DatabaseNotReadyException>(() => item.CullBrarezaAgentMachineList());
            Assert.IsType<SqlException>(ex.InnerException);
        }

        // A chart view saved with a non-integer rotation loads again.
        [Fact]
        public void ChartViewReloadsANonIntegerRotation()
        {
            var sw = new StringWriter();
            using (var xw = new System.Xml.XmlTextWriter(sw))
                new ChartView { RotationX = 12.5f }.ToXml(xw);
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(sw.ToString());
            Assert.Equal(12.5f, new ChartView(doc.DocumentElement).RotationX);
        }

        // A dummy report's query hands its rows to the dataset it is run into.
        [Fact]
        public void DummyQueryFillsTheDataSetItRunsInto()
        {
            var table = new DataTable("Result");
            table.Columns.Add("Name");
            table.Rows.Add("pc1");
            var ds = new DataSet();
            new DummyQuery(table).RunQuery(ds);
            Assert.Equal("pc1", ds.Tables["Result"].Rows[0]["Name"]);
        }

        // A parameter that refers to another shows that one's current value on every read.
        [Fact]
        public void ParameterValueFollowsTheParameterItRefersTo()
        {
            var level = new TextParameter("level", "", "1");
            var title = new TextParameter("title", "", "Level %level%");
            title.UpdateParameterDependencies(level);
            Assert.Equal("Level 1", title.Value);
            level.Value = "2";
            Assert.Equal("Level 2", title.Value);
        }

        // Reading the agent install parameters twice with a forced 32-bit install gives the same
        // extra-parameter argument and leaves the stored extra parameters as they were.
        [Fact]
        public void AgentInstallParametersAddThePlatformSwitchOncePerRead()
        {
            Brareza.NS.Security.Cryptography.SymmetricKeyManager.GetKey("NS.AgentSettings", Brareza.NS.Security.Cryptography.SymmetricKeyTemplate.Default).Dispose();
            var parameters = new Brareza.NS.StandardItems.AgentSettings.CoreAgentInstallParameters { ExtraParameters = "-silent", Force32bitInstall = true };
            ArrayList first = parameters.ParameterArray;
            ArrayList second = parameters.ParameterArray;

            Assert.Equal("-silent /platform=x86 ", first[first.IndexOf("-e") + 1]);
            Assert.Equal(first[first.IndexOf("-e") + 1], second[second.IndexOf("-e") + 1]);
            Assert.Equal("-silent", parameters.ExtraParameters);
        }

        private class LoadedItemAction : Brareza.NS.StandardItems.ItemActions.GenericItemAction
        {
            public LoadedItemAction(string xml) { var doc = new System.Xml.XmlDocument(); doc.LoadXml(xml); OnFromXml(doc.DocumentElement); }
            public bool Check(Guid item) { return CheckPermissions(new GuidCollection { item }); }
        }

        // Permissions listed with the Pascal-case element names are required like camel-case
        // ones, so checking an item goes to the database instead of granting it outright.
        [Fact]
        public void ItemActionKeepsPascalCasePermissions()
        {
            Registry.SetValue(DbConfiguration.RegistryKey, DbConfiguration.DsnValueName, "Server=127.0.0.1,1;Database=Brareza;Connect Timeout=1");
            var action = new LoadedItemAction("<item><RequiredPermissions><Permission guid=\"" + Guid.NewGuid().ToString("B") + "\"/></RequiredPermissions></item>");

            Assert.Throws<DatabaseNotReadyException>(() => action.Check(Guid.NewGuid()));
        }

        // A collection filter whose membership lookup fails passes the failure on instead of
        // resolving the target to no resources.
        [Fact]
        public void CollectionFilterPassesOnAFailedMembershipLookup()
        {
            Registry.SetValue(DbConfiguration.RegistryKey, DbConfiguration.DsnValueName, "Server=127.0.0.1,1;Database=Brareza;Connect Timeout=1");
            var filter = new ResourceCollectionTargetFilter(ResourceTargetOperation.Union, Guid.NewGuid(), Guid.NewGuid());
            Assert.Throws<DatabaseNotReadyException>(() => filter.Evaluate());
        }

        // A validation parameter is read back under the attribute name it is written with.
        [Fact]
        public void ValidationQueryReadsTheSettingNameItWrites()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<query name='q'><parameters><parameter name='@id' coreSettingName='MaxAge' dbType='Int32'/></parameters><command>select 1</command></query>");
            Assert.Equal("MaxAge", ValidationQuery.FromXml(doc.DocumentElement).Parameters[0].CoreSettingName);
        }

        private class StoppableTask : Brareza.NS.StandardItems.Tasks.BaseItemTask
        {
            public bool Stopped;
            protected override void OnStop() { Stopped = true; }
        }

        // Stopping a task runs its own stop hook.
        [Fact]
        public void StoppingATaskRunsItsStopHook()
        {
            var task = new StoppableTask();
            task.Stop();
            Assert.True(task.Stopped);
        }

        private class XmlQueryBuilder : QueryBuilderBase
        {
            public XmlQueryBuilder(System.Xml.XmlNode datasource) : base(datasource) { }
        }

        // A query builder made from a query template's XML reads that template.
        [Fact]
        public void QueryBuilderReadsItsTemplateFromXml()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(new QueryTemplate { SourceString = "select 1" }.ToXml());
            Assert.Equal("select 1", new XmlQueryBuilder(doc.DocumentElement).Datasource.SourceString);
        }

        private class SnapshotReport : Report
        {
            public SnapshotReport(DataSet results) { Queries.Add(new DummyQuery(new DataTable("R"))); m_dataTableIndex = 1; m_lastSet = results; }
            public string Save() { return (string)typeof(Report).GetMethod("CreateSavedXml", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, null); }
            public void Load(string xml) { typeof(Report).GetMethod("LoadFromSavedXml", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { xml }); }
        }

        // A snapshot taken with the second result table selected shows that table again when loaded.
        [Fact]
        public void SnapshotOfTheSecondResultTableLoadsBack()
        {
            var results = new DataSet();
            results.Tables.Add(new DataTable("Summary"));
            results.Tables.Add(new DataTable("Detail"));
            results.Tables[1].Columns.Add("Name");
            results.Tables[1].Rows.Add("pc1");
            var loaded = new SnapshotReport(null);
            loaded.Load(new SnapshotReport(results).Save());
            Assert.Equal("pc1", loaded.LastResults.Rows[0]["Name"]);
        }
    }
}
