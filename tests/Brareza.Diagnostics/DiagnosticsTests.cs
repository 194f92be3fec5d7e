using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Brareza.Diagnostics.AutoUpdate;
using Brareza.Diagnostics.IO;
using Brareza.Diagnostics.Logging;
using Brareza.Diagnostics.Support;
using Brareza.Diagnostics.Utility;
using Microsoft.Win32;
using Xunit;

namespace Brareza.Tests
{
    public class DiagnosticsTests
    {
        private class SmallLogConfig : LogConfig
        {
            public SmallLogConfig(string folder) : base(folder)
            {
                m_maxSize = 100;
            }
        }

        private static XmlElement ReadEvent(string path)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(File.ReadAllText(path));
            return document.DocumentElement;
        }

        [Fact]
        public void EventLogWritesAnEntryThatReadsBack()
        {
            LogConfig saved = EventLog.Configuration;
            string folder = Path.Combine(Path.GetTempPath(), "EventLogTest" + Guid.NewGuid().ToString("N"));
            try
            {
                EventLog.Configuration = new LogConfig(folder);
                EventLog.ReportError("disk <full> & more", "Tests.Source");

                XmlElement entry = ReadEvent(Path.Combine(folder, "a.log"));
                Assert.Equal("event", entry.Name);
                Assert.Equal("1", entry.GetAttribute("severity"));
                Assert.Equal("Tests.Source", entry.GetAttribute("source"));
                Assert.Equal(Thread.CurrentThread.ManagedThreadId.ToString(), entry.GetAttribute("thread"));
                Assert.Equal("disk <full> & more", entry.InnerText);
            }
            finally
            {
                EventLog.Configuration = saved;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EventLogDropsMaskedSeveritiesAndRotatesAnOversizedFile()
        {
            LogConfig saved = EventLog.Configuration;
            string folder = Path.Combine(Path.GetTempPath(), "EventLogTest" + Guid.NewGuid().ToString("N"));
            try
            {
                EventLog.Configuration = new SmallLogConfig(folder);
                EventLog.ReportVerbose("not written", "Tests");
                Assert.False(File.Exists(Path.Combine(folder, "a.log")));

                EventLog.ReportWarning("first", "Tests");
                EventLog.ReportInfo("second", "Tests");

                Assert.Equal("first", ReadEvent(Path.Combine(folder, "a1.log")).InnerText);
                Assert.Equal("second", ReadEvent(Path.Combine(folder, "a.log")).InnerText);
            }
            finally
            {
                EventLog.Configuration = saved;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CsvWriteThenRead()
        {
            StringWriter text = new StringWriter();
            using (CsvWriter writer = new CsvWriter(text, false))
            {
                writer.WriteRow("plain", "a,b", "say \"hi\"", "", " padded");
                writer.WriteRow("two\r\nlines", 42);
            }

            using (CsvReader reader = new CsvReader(new StringReader(text.ToString())))
            {
                Assert.Equal(new[] { "plain", "a,b", "say \"hi\"", "", " padded" }, reader.ReadRow());
                Assert.Equal(new[] { "two\r\nlines", "42" }, reader.ReadRow());
                Assert.Null(reader.ReadRow());
            }
        }

        [Fact]
        public void CsvReadKeepsEmptyFieldsAndRows()
        {
            using (CsvReader reader = new CsvReader(new StringReader("a,,b\r\nc,\r\nd,")))
            {
                Assert.Equal(new[] { "a", "", "b" }, reader.ReadRow());
                Assert.Equal(new[] { "c", "" }, reader.ReadRow());
                Assert.Equal(new[] { "d", "" }, reader.ReadRow());
                Assert.Null(reader.ReadRow());
            }
        }

        [Fact]
        public void AutoUpdateRejectsAnUpdateWhoseSignatureDoesNotVerify()
        {
            int port = 18000 + new Random().Next(2000);
            string prefix = "http://127.0.0.1:" + port + "/";
            byte[] content = new byte[1024];

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                listener.BeginGetContext(result =>
                {
                    HttpListenerContext context = listener.EndGetContext(result);
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                    context.Response.Close();
                }, null);

                string productName = "Test" + Guid.NewGuid().ToString("N");
                UpdateDescriptor descriptor = new UpdateDescriptor(productName, new Version(1, 0), null,
                    prefix + "update.exe", Convert.ToBase64String(new byte[256]), string.Empty, string.Empty);

                string folder = Path.Combine(Path.GetTempPath(), "ADUpdate", productName + " (1.0)");
                try
                {
                    Assert.Null(new UpdateService().RetrieveUpdate(descriptor, null));
                    Assert.False(File.Exists(Path.Combine(folder, "update.exe")));
                }
                finally
                {
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void RegistrySettingReadsBackWhatSetSettingWrote()
        {
            string folder = Path.Combine(Path.GetTempPath(), "CoreSettingsTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Config"));
            File.WriteAllText(Path.Combine(folder, "Config", "CoreSettings.config"), "<coreSettings><customSettings>"
                + "<customSetting key=\"TestsSetting\" type=\"registry\" regKey=\"Notification Server\" regValue=\"TestsSetting\"/>"
                + "</customSettings></coreSettings>");
            const string server = @"HKEY_LOCAL_MACHINE\Software\Brareza\eXpress\Notification Server";
            object savedPath = Registry.GetValue(server, "InstallPath", null);
            Registry.SetValue(server, "InstallPath", folder);
            try
            {
                Assert.NotNull(ConfigurationSupport.GetCoreSettingsData(false));
                ConfigurationSupport.SetSetting("TestsSetting", "on");
                Assert.Equal("on", ConfigurationSupport.GetSetting("TestsSetting"));
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(server.Substring(@"HKEY_LOCAL_MACHINE\".Length), true))
                {
                    key.DeleteValue("TestsSetting", false);
                    if (savedPath != null)
                        key.SetValue("InstallPath", savedPath);
                    else
                        key.DeleteValue("InstallPath", false);
                }
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ProcedureTextPassesTheInputOutputValueAndEndsBeforeATrailingReturnValue()
        {
            SqlCommand command = new SqlCommand("Proc");
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Add("@a", SqlDbType.Int).Value = 5;
            command.Parameters["@a"].Direction = ParameterDirection.InputOutput;
            command.Parameters.Add("@rv", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

            string nl = Environment.NewLine;
            Assert.Equal("DECLARE @a__auto AS int;" + nl + "SET @a__auto=5;" + nl + "DECLARE @rv AS int;" + nl
                + "EXECUTE @rv=Proc @a=@a__auto OUTPUT", SqlServerSupport.GetCommandText(command));
        }

        [Fact]
        public void ColorOfZeroOfNoItemsIsTheZeroPercentColor()
        {
            Assert.Equal(ColorOps.PctColor(0), ColorOps.PctColor(0, 0));
            Assert.Equal(ColorOps.PctLightColor(0), ColorOps.PctLightColor(0, 0));
        }
    }
}
