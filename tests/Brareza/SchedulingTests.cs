using System;
using Brareza.Common.Scheduling;
using Xunit;

namespace Brareza.Tests
{
    public class SchedulingTests
    {
        private const string PolicyXml =
            "<schedule tz=\"Server\" start=\"2026-01-05 00:00:00\" end=\"2026-12-31 00:00:00\">" +
            "<trigger type=\"MonthlyByWeek\" exact=\"true\" at=\"22:00:00\" duration=\"04:00:00\" weeks=\"2,5\" weekdays=\"2,5\" />" +
            "<trigger type=\"Weekly\" exact=\"false\" at=\"09:00:00\" frequency=\"2\" weekdays=\"1,3\" />" +
            "<trigger type=\"Logon\" exact=\"false\" />" +
            "<modifier type=\"Network\" /><modifier type=\"Logon\" requireUser=\"false\" /></schedule>";

        // The schedule controls store the flat form and read it back; the task scheduler form must carry the same schedule.
        [Fact]
        public void FlatXmlReadsBackAndSurvivesTheTaskSchedulerForm()
        {
            Schedule schedule = new Schedule();
            schedule.FromXml(PolicyXml);
            Assert.Equal(PolicyXml, schedule.ToXml(Schedule.XmlFormat.Flat));

            string old = Schedule.ConvertScheduleXml(PolicyXml, Schedule.XmlFormat.AeXNS);
            Assert.Contains("<Trigger Type=\"4\" Duration=\"240\"", old);
            Assert.Contains("<Week>18</Week><DaysOfWeek>36</DaysOfWeek><MonthsOfYear>4095</MonthsOfYear>", old);
            Assert.Contains("<WeeksInterval>2</WeeksInterval>", old);
            string back = Schedule.ConvertScheduleXml(old, Schedule.XmlFormat.Flat);
            Assert.Equal(PolicyXml.Replace("tz=\"Server\"", "tz=\"Local\""), back);
        }
    }
}
