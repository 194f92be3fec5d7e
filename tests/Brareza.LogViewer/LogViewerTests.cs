using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using Brareza.Diagnostics.Logging;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Feeds;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.UI.Forms;
using Brareza.LogViewer.Utility;
using Xunit;

namespace Brareza.Tests
{
    public class LogViewerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "LogViewerTest" + Guid.NewGuid().ToString("N"));
        private readonly LogConfig _savedConfig = EventLog.Configuration;

        public LogViewerTests()
        {
            Directory.CreateDirectory(_folder);
            EventLog.Configuration = new LogConfig(_folder);
        }

        public void Dispose()
        {
            EventLog.Configuration = _savedConfig;
            Directory.Delete(_folder, true);
        }

        private static List<LogData> Read(ILogFileStream stream, string fileName)
        {
            var result = new List<LogData>();
            using (var reader = new LogFileEventReader(stream))
                while (reader.Load())
                    result.Add(reader.Spawn(fileName));
            return result;
        }

        private List<LogData> ReadLog()
        {
            string path = Path.Combine(_folder, "a.log");
            using (var stream = new LogFileStream(path, 0))
                return Read(stream, path);
        }

        [Fact]
        public void ReadsTheEntriesTheEventLogWrites()
        {
            EventLog.ReportError("disk <full> & more", "Tests.Source");
            EventLog.ReportInfo("second", "Tests.Other");

            List<LogData> entries = ReadLog();

            Assert.Equal(2, entries.Count);
            Assert.Equal("disk <full> & more", entries[0].Description);
            Assert.Equal("Tests.Source", entries[0].Source);
            Assert.Equal((byte) PriorityFilter.Errors, entries[0].Priority);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, entries[0].ThreadId);
            Assert.Equal(Environment.MachineName, entries[0].HostName);
            Assert.Equal(DateTime.UtcNow.Date, entries[0].Date.ToUniversalTime().Date);
            Assert.Equal((byte) PriorityFilter.Informational, entries[1].Priority);
            Assert.NotEqual(entries[0].DataHash, entries[1].DataHash);
        }

        [Fact]
        public void TheViewKeepsOnlyEntriesPassingSeverityAndFilters()
        {
            EventLog.ReportError("kept", "Tests.A");
            EventLog.ReportWarning("other source", "Tests.B");
            EventLog.ReportInfo("wrong severity", "Tests.A");
            EventLog.ReportError("excluded text", "Tests.A");

            using (var view = new LogDataStoreTransform(new MemoryStore(1000)))
            {
                view.PriorityFilter = PriorityFilter.Errors | PriorityFilter.Warnings;
                view.Filters = new LogFilterPair("$SRC=Tests.A", "excluded");
                view.Insert(ReadLog());

                for (int i = 0; i < 100 && !(view.Completed && view.Count == 1); i++)
                    Thread.Sleep(50);
                Assert.Equal(4, view.InnerStore.Count);
                Assert.Equal(1, view.Count);
                Assert.Equal("kept", view.Retrieve(0).Description);
            }
        }

        [Fact]
        public void AFeedReceivesNewEntriesOnlyWithThePassword()
        {
            int port;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();

            EventLog.ReportInfo("before the feed", "Tests.Feed");
            using (var source = new LogFeedSource { Address = IPAddress.Loopback, Port = port, Password = "secret", Encrypted = true, ScanPeriod = 100 })
            using (var feed = new LogFeed("127.0.0.1", port, "secret"))
            {
                source.AddWatch(_folder);
                source.Start();

                Assert.Throws<SecurityException>(() => new LogFeed("127.0.0.1", port, "wrong").Connect());

                var received = new List<LogData>();
                var arrived = new ManualResetEvent(false);
                feed.NewData += (sender, data, host, seed) =>
                {
                    using (var stream = new LogMemoryStream(data, seed))
                        received.AddRange(Read(stream, host));
                    arrived.Set();
                };
                feed.Run();
                Assert.True(feed.Encrypted && feed.PasswordProtected);
                for (int i = 0; i < 50 && source.ClientCount == 0; i++)
                    Thread.Sleep(20);

                EventLog.ReportWarning("sent over the feed", "Tests.Feed");

                Assert.True(arrived.WaitOne(10000));
                Assert.Single(received);
                Assert.Equal("sent over the feed", received[0].Description);
                Assert.Equal("127.0.0.1", received[0].FileName);
            }
        }

        [Fact]
        public void AVerbosityLevelIsWrittenAndReadBack()
        {
            string root = @"HKEY_CURRENT_USER\SOFTWARE\Brareza\Tests\" + Guid.NewGuid().ToString("N");
            using (var level = new VerboseLevelControl { RegistryRoot = root, Setting = "Tests.Level" })
            {
                level.Value = 2;
                level.Write();
            }
            using (var level = new VerboseLevelControl { RegistryRoot = root, Setting = "Tests.Level" })
                Assert.Equal(2, level.Value);
            Assert.Equal(2, RegistryOps.GetInt(root + @"\Tests.Level"));
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(root.Substring(@"HKEY_CURRENT_USER\".Length));
        }

        [Fact]
        public void AVerbosityLevelIsStoredAsTheDWordTheServerReads()
        {
            string root = @"HKEY_CURRENT_USER\SOFTWARE\Brareza\Tests\" + Guid.NewGuid().ToString("N");
            using (var level = new VerboseLevelControl { RegistryRoot = root, Setting = "Tests.Level" })
            {
                level.Value = 3;
                level.Write();
            }
            // 005's LogHelper takes only values that convert to int.
            Assert.Equal(3, Microsoft.Win32.Registry.GetValue(root, "Tests.Level", null));
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(root.Substring(@"HKEY_CURRENT_USER\".Length));
        }

        [Fact]
        public void ADottedDateKeepsItsYear()
        {
            byte[] data = Encoding.UTF8.GetBytes("<event date=\"06.15.2019 12:00:00.0000000\" severity=\"4\">\n<![CDATA[dotted]]>\n</event>\n");
            using (var stream = new LogMemoryStream(data, 0))
            using (var reader = new LogFileEventReader(stream))
            {
                Assert.True(reader.Load());
                Assert.Equal(new DateTime(2019, 6, 15, 12, 0, 0), reader.Spawn("dotted.log").Date);
            }
        }

        [Fact]
        public void JoinLargePutsDelimitersOnlyBetweenItems()
        {
            Assert.Equal("a,,b", ArrayOps.JoinLarge(new[] { "a", "", "b" }, ",", false));
            Assert.Equal("a,b", ArrayOps.JoinLarge(new[] { "a", "", "b" }, ",", true));
        }

        [Fact]
        public void AMessageQuotingEntriesIsReadAsOneEntry()
        {
            string quoted = "<event date=\"Mar 05 14:07:08 +00:00\" severity=\"4\">first</event> <event date=\"Mar 05 14:07:08 +00:00\" severity=\"4\">second</event>";
            EventLog.ReportError("copied: " + quoted, "Tests.Quote");
            EventLog.ReportInfo("after", "Tests.Quote");

            var read = new List<string>();
            using (var file = File.OpenRead(Path.Combine(_folder, "a.log")))
            using (var locator = new LogEventLocator(file, DateTime.UtcNow.Year))
                while (locator.ReadEvent())
                    read.Add(locator.Data.Description);
            Assert.Equal(new[] { "copied: " + quoted, "after" }, read);
        }

        [Fact]
        public void ExportedEntriesAreZippedPerSourceFile()
        {
            EventLog.ReportError("exported <entry> & more", "Tests.Export");
            List<LogData> entries = ReadLog();
            string zip = Path.Combine(_folder, "export.zip");

            Assert.Equal(1, MainForm.Export(entries, zip));

            var members = new List<string>();
            List<LogData> back = null;
            ZipOps.Unzip(zip, (name, stream) =>
            {
                members.Add(name);
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                using (var log = new LogMemoryStream(copy.ToArray(), 0))
                    back = Read(log, name);
            });
            Assert.Single(members);
            Assert.EndsWith("a.log", members[0]);
            Assert.Equal("exported <entry> & more", back[0].Description);
            Assert.Equal(entries[0].Date, back[0].Date);
            Assert.Equal(entries[0].Source, back[0].Source);
        }

        [Fact]
        public void ADamagedEntryIsLeftUnreadAndBadNumbersReadAsZero()
        {
            string text = "<event date=\"Mar 05 14:07:09 +00:00\" severity=\"x\" pid=\"abc\" thread=\"7\">\n<![CDATA[whole]]>\n</event>\n"
                + "<event date=\"Mar 05 14:07:10 +00:00\" severity=\"1\"><![CDATA[cut off";
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (var stream = new LogMemoryStream(data, 0))
            using (var reader = new LogFileEventReader(stream))
            {
                Assert.True(reader.Load());
                LogData whole = reader.Spawn("damaged.log");
                Assert.Equal("whole", whole.Description);
                Assert.Equal(0, whole.Priority);
                Assert.Equal(0, whole.ProcessId);
                Assert.Equal(7, whole.ThreadId);

                long before = stream.Position;
                Assert.False(reader.Load());
                Assert.Equal(before, stream.Position);
            }
        }

        [Fact]
        public void TheColorizationBoxOpensAndItsRulesReachTheView()
        {
            var set = new SettingsAccessHelper(SettingsAccessHelper.EmptyXml().DocumentElement);
            set.ValueNode("/dialogs/ColorizeBox/values", true).InnerXml =
                "<value active='True' col='4' f='False' fore='0000' b='True' back='FEECED'>w3wp</value>";

            // As Options > Colorization settings... opens it, with the main form's extra path.
            using (var box = new ColorizeBox("/dialogs/MainForm/highLines"))
            {
                box.Show();
                box.LoadSettings(set, ELoadSaveMode.All);
                box.SaveSettings(set, ELoadSaveMode.All);
            }

            var view = new ColorizeList(10);
            view.LoadSettings(set, "/dialogs/MainForm/highLines");
            Assert.Equal("w3wp", Assert.Single(view).Text);
            Assert.True(view.IsColorized);
        }
    }
}
