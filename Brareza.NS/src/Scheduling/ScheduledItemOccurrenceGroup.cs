using System;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// The runs one trigger of a schedule gives in a period.
	/// </summary>
	[Serializable]
	public class ScheduledItemOccurrenceGroup
	{
		public ScheduledItemOccurrenceGroup(Trigger trigger, ScheduledItemOccurrence[] occurrences)
		{
			Trigger = trigger;
			Occurrences = occurrences;
		}

		public Trigger Trigger { get; private set; }

		public ScheduledItemOccurrence[] Occurrences { get; private set; }
	}
}
