using System;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for IRecurringTrigger.
	/// </summary>
	public interface IRecurringTrigger
	{
		TriggerInnerRepetitionInfo InnerRepetitionInfo {get;}

		/// <summary>
		/// Compares the trigger's repetition against frequencyThreshold.
		/// </summary>
		bool IsAtRepetitionThreshold(TimeSpan frequencyThreshold);
	}
}
