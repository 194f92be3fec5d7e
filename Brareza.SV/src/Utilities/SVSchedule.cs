/*
 * Parses schedule XML into a collection of triggers and answers questions across all of them: the
 * latest past run up to a given date, the earliest begin date, and whether any trigger runs as
 * soon as possible. Triggers are only read after construction.
 */
using System;
using System.Xml;

namespace Brareza.SV.Utilities
{
	public class SVSchedule
	{
        #region public properties

        public SWDTriggerCollection Triggers
        {
            get
            {
                return m_collTriggers;
            }
        }
        
        #endregion

        #region protected members

        protected SWDTriggerCollection m_collTriggers = new SWDTriggerCollection();
        
        #endregion

        public SVSchedule(string ScheduleXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced by the schedule XML are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(ScheduleXML);
            
            // Every Trigger element at any depth becomes one trigger, in document order. XML with
            // no Trigger elements leaves the collection empty.
            XmlNodeList trigers = xmlDoc.SelectNodes("//Trigger");
            
            foreach(XmlNode node in trigers)
            {
                SWDTrigger trigger = new SWDTrigger(node);
                m_collTriggers.Add(trigger);
            }
       }

        public DateTime GetLastExecutionTime(DateTime dateExtent)
        {
            // The latest of the triggers' last run times wins, so runs at 09:00 and 14:00 give
            // 14:00. With no triggers, DateTime.MinValue is returned.
            DateTime lastExecutionTime = DateTime.MinValue;
            foreach(SWDTrigger trigger in m_collTriggers)
            {
                DateTime triggerLastExecTime = trigger.GetLastExecutionTime(dateExtent);
                if(triggerLastExecTime > lastExecutionTime)
                {
                    lastExecutionTime = triggerLastExecTime;
                }
            }
            return lastExecutionTime;
        }

        public DateTime GetFirstExecutionTime()
        {
            // ASAP triggers are skipped. If every trigger is ASAP, or there are none,
            // DateTime.MaxValue is returned.
            DateTime firstExecutionTime = DateTime.MaxValue;
            foreach(SWDTrigger trigger in m_collTriggers)
            {
                if( trigger.Type != SWDScheduleTypes.ASAP )
                {
                    DateTime triggerFirstExecTime = trigger.BeginDate;
                    if(triggerFirstExecTime < firstExecutionTime)
                    {
                        firstExecutionTime = triggerFirstExecTime;
                    }
                }
            }
            return firstExecutionTime;
        }

        public bool IsScheduleRunASAP()
        {
            foreach(SWDTrigger trigger in m_collTriggers)
            {
                if(trigger.Type == SWDScheduleTypes.ASAP)
                {
                    return true;
                }
            }
            return false;
        }

        public DateTime ReturnSQLMinDate()
        {
            // 1 January 1753 is the earliest date the SQL Server datetime type stores. This
            // returns noon on that day, not midnight.
            return new DateTime(1753, 1, 1, 12, 0, 0);
        }
    }
}
