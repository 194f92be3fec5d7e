using System;
using System.Xml;
using Brareza.NS.Configuration;
using Brareza.NS.Messaging;
using Brareza.NS.Scheduling;
using Xunit;
using Sched = Brareza.Common.Scheduling;

namespace Brareza.Tests
{
    public class SchedulingMessagingTests
    {
        [Fact]
        public void CalendarScheduleGivesTheNextDailyRun()
        {
            var common = new Sched.Schedule { StartDate = new DateTime(2020, 1, 1) };
            common.AddTrigger(new Sched.TriggerDaily { RunTime = TimeSpan.FromHours(2) });
            CalendarSchedule schedule = CalendarSchedule.FromCommonScheduleObject(common);

            ScheduledItemOccurrence next = schedule.GetNextOccurrenceForSchedule(new DateTime(2020, 1, 5, 3, 0, 0));

            Assert.Equal(new DateTime(2020, 1, 6, 2, 0, 0), next.StartTime);
        }

        private class NoteMessage : NSMessage
        {
            public string Note;

            protected override void OnToXml(XmlTextWriter xmlBuilder)
            {
                xmlBuilder.WriteElementString("note", Note);
            }

            protected override void OnFromXml(XmlElement msgNode)
            {
                Note = msgNode.SelectSingleNode("note").InnerText;
            }
        }

        [Fact]
        public void MessageXmlRoundTripKeepsPriorityAndState()
        {
            var message = new NoteMessage { Note = "a<b", Priority = NSMessagePriority.High };
            var copy = new NoteMessage { Xml = message.Xml };

            Assert.Equal(NSMessagePriority.High, copy.Priority);
            Assert.Equal("a<b", copy.Note);
        }

        [Fact]
        public void IdentityChangedMessageKeepsItsIdentityTypeThroughXml()
        {
            var message = new AppIdentityChangedMessage(AppIdentityChangedMessage.IdentityType.kDatabaseIdentity);
            var copy = new AppIdentityChangedMessage { Xml = message.Xml };

            Assert.Equal(AppIdentityChangedMessage.IdentityType.kDatabaseIdentity, copy.ChangedIdentityType);
        }
    }
}
