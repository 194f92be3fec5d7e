/*
 * Extends a scheduled occurrence's start and end times with an identifier and a status, both set
 * only through the internal constructors and exposed read-only; the constructor without a status
 * argument starts the occurrence at NotStarted.
 */
#pragma warning disable 1591
using System;
using Brareza.NS.Scheduling;

namespace Brareza.NS.UI.Calendar.Store
{
	public class StoreScheduledItemOccurrence : ScheduledItemOccurrence
	{
		private Guid _occurrenceGuid;
		private ScheduledItemStatus _status;

		public Guid Guid
		{
			get { return _occurrenceGuid; }
		}

		public ScheduledItemStatus Status
		{
			get { return _status; }
		}

		internal StoreScheduledItemOccurrence(Guid occurrenceGuid, DateTime startTime, DateTime? endTime)
			: base(startTime, endTime)
		{
			_occurrenceGuid = occurrenceGuid;
			_status = ScheduledItemStatus.NotStarted;
		}

		internal StoreScheduledItemOccurrence(Guid occurrenceGuid, DateTime startTime, DateTime? endTime,
			ScheduledItemStatus status)
			: base(startTime, endTime)
		{
			_occurrenceGuid = occurrenceGuid;
			_status = status;
		}
	}
}
