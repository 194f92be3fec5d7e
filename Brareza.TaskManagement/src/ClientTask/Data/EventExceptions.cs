/*
 * Defines two exceptions for failed status-event inserts. One carries a single
 * BrarezaServerStatusEvent and the other a list of them, so a catch block can see which events
 * were not stored. Each sets its own fixed message and wraps the underlying failure as the inner
 * exception.
 */
using System;
using System.Collections.Generic;
using Brareza.TaskManagement.Common.ClientTask.Events;

namespace Brareza.TaskManagement.ClientTask.Data
{
	/// <summary>
	/// Marked obsolete, so any use produces a compiler warning; the list-based
	/// EventsInsertException covers batches.
	/// </summary>
	[Obsolete( "Obsoleted in 8.0. Will be removed in a future release. Please use the class 'EventsInsertException' instead." )]
	public class EventInsertException : Exception
	{
		#region Local Members

		protected BrarezaServerStatusEvent m_event;

		#endregion // Local Members

		#region Constructors

		public EventInsertException(BrarezaServerStatusEvent evt, Exception inner)
			: base("Error inserting status event.", inner)
		{
			m_event = evt;
		}

		#endregion

		#region Public Properties

		public BrarezaServerStatusEvent Event
		{
			get
			{
				return m_event;
			}
		}

		#endregion
	}

	public class EventsInsertException : Exception
	{
		#region Local Members

		protected List<BrarezaServerStatusEvent> m_events;

		#endregion // Local Members

		#region Constructors

		public EventsInsertException(List<BrarezaServerStatusEvent> events, Exception inner)
			: base("Error inserting status events.", inner)
		{
			// The list reference is stored, not copied, so later changes by the caller show
			// through Events.
			m_events = events;
		}

		#endregion

		#region Public Properties

		public List<BrarezaServerStatusEvent> Events
		{
			get
			{
				return m_events;
			}
		}

		#endregion
	}
}
