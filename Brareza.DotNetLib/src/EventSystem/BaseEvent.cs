/*
 * Base for serializable events. Each instance stamps EventTime with local time when it is built.
 * When LogHelper.TaskExecution is above 2, it also records the creating process name, process id
 * and managed thread id in CreationDetails, which otherwise stays null.
 */
using System;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.EventSystem
{
    [Serializable()]
    public abstract class BaseEvent
    {
		protected DateTime m_EventTime = DateTime.Now;
		public DateTime EventTime
		{
			get
			{ 
				return m_EventTime; 
			}
		}

		private readonly string _creationDetails;
		internal string CreationDetails
		{
			get
			{
				return _creationDetails;
			}
		}

        public BaseEvent()
        {
            if (LogHelper.TaskExecution > 2)
            {
                string detailString = "process=" + SellarixPerformance.ProcessName + ", pid=" + SellarixPerformance.ProcessId + ", tid=" + System.Threading.Thread.CurrentThread.ManagedThreadId;
                _creationDetails = detailString;
            }
        }
    }
}
