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

        private static SWDTrigger Trigger(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return new SWDTrigger(doc.DocumentElement);
        }

        [Fact]
        public void TriggerLastRunKeepsTheDayIntervalAndTheWeekdayOfTheMonth()
        {
            // Every second day from Monday 1 January 2024: the 1st, 3rd, 5th...
            Assert.Equal(new DateTime(2024, 1, 3, 10, 0, 0), Trigger("<Trigger Type=\"1\"><BeginDate>2024-01-01 10:00:00</BeginDate><DaysInterval>2</DaysInterval></Trigger>")
                .GetLastExecutionTime(new DateTime(2024, 1, 4, 12, 0, 0)));
            // The second Tuesday: 9 January in a past month, 13 February in the current one.
            string secondTuesday = "<Trigger Type=\"3\"><BeginDate>2024-01-01 10:00:00</BeginDate><Week>2</Week><DaysOfWeek>4</DaysOfWeek><MonthsOfYear>{0}</MonthsOfYear></Trigger>";
            Assert.Equal(new DateTime(2024, 1, 9, 10, 0, 0), Trigger(string.Format(secondTuesday, 1)).GetLastExecutionTime(new DateTime(2024, 2, 20)));
            Assert.Equal(new DateTime(2024, 2, 13, 10, 0, 0), Trigger(string.Format(secondTuesday, 2)).GetLastExecutionTime(new DateTime(2024, 2, 20)));
        }

        [Fact]
        public void TriggerLastRunSkipsMonthsWithoutTheDayAndRecurringTriggersThatNeverRan()
        {
            // The 31st of January to March, evaluated in March: February has no 31st.
            Assert.Equal(new DateTime(2024, 1, 31, 10, 0, 0), Trigger("<Trigger Type=\"3\"><BeginDate>2024-01-01 10:00:00</BeginDate><Week>0</Week><DaysOfMonth>1073741824</DaysOfMonth><MonthsOfYear>7</MonthsOfYear></Trigger>")
                .GetLastExecutionTime(new DateTime(2024, 3, 5)));
            // Saturdays, repeated every 10 minutes for an hour, evaluated before the first Saturday.
            Assert.Equal(DateTime.MaxValue, Trigger("<Trigger Type=\"2\" Duration=\"60\" Interval=\"10\"><BeginDate>2024-01-01 10:00:00</BeginDate><WeeksInterval>1</WeeksInterval><DaysOfWeek>64</DaysOfWeek></Trigger>")
                .GetLastExecutionTime(new DateTime(2024, 1, 3)));
        }

        [Fact]
        public void TriggerWithoutItsIntervalRunsEveryDayOrWeekAndFindsTheRunOfTheCurrentWeek()
        {
            // Wednesdays from Monday 1 January 2024, evaluated on Friday the 12th: the 10th.
            Assert.Equal(new DateTime(2024, 1, 10, 10, 0, 0), Trigger("<Trigger Type=\"2\"><BeginDate>2024-01-01 10:00:00</BeginDate><DaysOfWeek>8</DaysOfWeek></Trigger>")
                .GetLastExecutionTime(new DateTime(2024, 1, 12)));
            // Daily at 10:00, evaluated at 08:00 on the 17th: the 16th.
            Assert.Equal(new DateTime(2024, 1, 16, 10, 0, 0), Trigger("<Trigger Type=\"1\"><BeginDate>2024-01-01 10:00:00</BeginDate></Trigger>")
                .GetLastExecutionTime(new DateTime(2024, 1, 17, 8, 0, 0)));
        }

        [Fact]
        public async System.Threading.Tasks.Task TriggerLastRunEndsForARecurringTriggerWithoutInterval()
        {
            SWDTrigger trigger = Trigger("<Trigger Type=\"1\" Duration=\"60\"><BeginDate>2024-01-01 10:00:00</BeginDate><DaysInterval>1</DaysInterval></Trigger>");
            System.Threading.Tasks.Task<DateTime> run = System.Threading.Tasks.Task.Run(() => trigger.GetLastExecutionTime(new DateTime(2024, 1, 17, 10, 30, 0)));
            Assert.Same(run, await System.Threading.Tasks.Task.WhenAny(run, System.Threading.Tasks.Task.Delay(10000)));
            Assert.Equal(new DateTime(2024, 1, 17, 10, 0, 0), await run);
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
