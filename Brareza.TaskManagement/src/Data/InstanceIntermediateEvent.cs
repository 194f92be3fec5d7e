/*
 * Holds one intermediate event of an instance: the time it happened, a type string and a text
 * string, all readable and writable.
 */
using System;

namespace Brareza.TaskManagement.Data
{
	public class InstanceIntermediateEvent
	{
		#region Member Variables
		protected DateTime	m_eventTime;
		protected string		m_eventText;
		protected string		m_eventType;
		#endregion

		#region Public Properties
		public string EventType
		{
			get { return m_eventType; }
			set { m_eventType = value; }
		}

		public string EventText
		{
			get { return m_eventText; }
			set { m_eventText = value; }
		}

		public DateTime EventTime
		{
			get { return m_eventTime; }
			set { m_eventTime = value; }
		}
		#endregion

		#region Constructors
		public InstanceIntermediateEvent()
		{
		}

		/// <summary>
		/// Fills all three fields at once. The parameterless constructor leaves the time at
		/// DateTime.MinValue and both strings null.
		/// </summary>
		public InstanceIntermediateEvent(DateTime eventTime, string eventType, string eventText)
		{
			m_eventTime = eventTime;
			m_eventType = eventType;
			m_eventText = eventText;
		}
		#endregion	
	}
}
