using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.NS.Licensing;
using Brareza.SV;
using Brareza.SV.Constants;
using Brareza.SV.Converters;
using Brareza.SV.Engine;
using Brareza.SV.Tasks;
using Brareza.SV.Utilities;
using Xunit;

namespace Brareza.Tests
{
    public class SVTests
    {
        [Fact]
        public void ScheduleReadsItsTriggersAndTheirLastAndFirstRuns()
        {
            SVSchedule schedule = new SVSchedule(
                "<Schedule>" +
                "<Trigger Type=\"1\" Duration=\"0\"><BeginDate>2024-01-01 10:00:00</BeginDate><DaysInterval>1</DaysInterval></Trigger>" +
                "<Trigger Type=\"-1\"><BeginDate>2024-01-02 00:00:00</BeginDate></Trigger>" +
                "</Schedule>");

            Assert.Equal(2, schedule.Triggers.Count);
            SWDTrigger daily = schedule.Triggers[0];
            Assert.Equal(SWDScheduleTypes.Daily, daily.Type);
            Assert.Equal(1, daily.DaysInterval);
            Assert.Equal(DateTime.MaxValue, daily.EndDate);
            Assert.False(daily.Recurring);
            Assert.Throws<Exception>(() => daily.WeeksInterval);
            Assert.True(schedule.IsScheduleRunASAP());
            Assert.Equal(new DateTime(2024, 1, 1, 10, 0, 0), schedule.GetFirstExecutionTime());
            // Before 10:00 on the 17th, the daily trigger last fired on the 16th.
            Assert.Equal(new DateTime(2024, 1, 16, 10, 0, 0), schedule.GetLastExecutionTime(new DateTime(2024, 1, 17, 8, 0, 0)));
        }

        [Fact]
        public void LayerReadsTheLayerAndPeerNamesAndGuidsFromTheArchive()
        {
            Guid layerGuid = Guid.NewGuid();
            Guid peerGuid = Guid.NewGuid();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vsa");
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                WriteEntry(zip, "files/readme.txt", "data");
                WriteEntry(zip, "peer.layer", "Office peer\r\n" + peerGuid + "\r\n1\r\n");
                WriteEntry(zip, "main.LAYER", " Office \r\n" + layerGuid.ToString("B") + "\r\n0\r\n");
            }
            try
            {
                Layer layer = new Layer(path);

                Assert.Equal("Office", layer.Name);
                Assert.Equal(layerGuid, layer.GUID);
                Assert.Equal("0", layer.TYPE);
                Assert.Equal("Office peer", layer.PeerName);
                Assert.Equal(peerGuid, layer.PeerGUID);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static void WriteEntry(ZipArchive zip, string name, string text)
        {
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                writer.Write(text);
        }

        public class Arguments
        {
            [CommandLineArgument(Required = true)]
            public string Name;

            [CommandLineArgument(typeof(GuidCollectionConverter))]
            public GuidCollection Items { get; set; }

            [CommandLineArgument]
            public int Count = 7;
        }

        [Fact]
        public void CommandLineParserFillsMarkedMembersAndReportsMissingRequiredOnes()
        {
            Guid first = Guid.NewGuid();
            Guid second = Guid.NewGuid();
            NameValueCollection commandLine = new NameValueCollection();
            commandLine["Name"] = "pkg";
            commandLine["Items"] = first.ToString("B") + ";not a guid," + second;
            Arguments arguments = new Arguments();
            CommandLineParser parser = new CommandLineParser(commandLine);

            parser.LoadObjectFromCommandLine(arguments);

            Assert.False(parser.IsAnyRequiredArgumentMissing());
            Assert.Equal("pkg", arguments.Name);
            Assert.Equal(2, arguments.Items.Count);
            Assert.True(arguments.Items.Contains(first) && arguments.Items.Contains(second));
            Assert.Equal(7, arguments.Count);

            CommandLineParser empty = new CommandLineParser(new NameValueCollection());
            empty.LoadObjectFromCommandLine(new Arguments());
            Assert.True(empty.IsAnyRequiredArgumentMissing());
        }

        private class ReadableTask : SVTask
        {
            public void Read(string xml)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                OnFromXml(doc.DocumentElement);
            }
        }

        [Fact]
        public void TaskXmlRoundTripKeepsItsPackageGuid()
        {
            SVTask task = new SVTask { PackageGuid = Guid.NewGuid(), Tickle = true };
            StringBuilder xml = new StringBuilder();
            using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(xml)))
                task.ToXml(writer);

            ReadableTask read = new ReadableTask();
            read.Read(xml.ToString());

            Assert.Equal(task.PackageGuid, read.PackageGuid);
            Assert.True(read.Tickle);
            Assert.Equal(SVSettings.None, read.Settings);
        }

        [Fact]
        public void TaskGivesNoConfigurationToAnAgentWithoutALicence()
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml("<request />");
            StringBuilder xml = new StringBuilder();
            using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(xml)))
            {
                writer.WriteStartElement("config");
                new SVTask().OnBuildClientConfigXml2(Guid.NewGuid(), request.DocumentElement, writer);
                writer.WriteEndElement();
            }
            Assert.Equal("<config />", xml.ToString());

            // The solution's policy names the SV licence, and with no licence installed it grants none.
            LicensingPolicyManager.Policy policy = new LicensingPolicyManager.Policy(new SVSolutionLicensingPolicy(Guids.Product));
            Assert.Equal(new Guid("{75F0EC90-9C9F-418b-AC8A-04D43A3A2333}"), policy.LicenseGuid);
            Assert.False(policy.RequestLicense(Guid.NewGuid()));
        }
    }
}
