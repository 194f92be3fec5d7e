/*
 * Supplies the time window in which calendar occurrences are created. The window runs from now to
 * a configured number of days ahead, with 92 days as the fallback. Tests can swap in a fixed
 * window through the static override members. Because those fields are static, every instance sees
 * an override until EndOverrideForTesting clears the flag.
 */
using System;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;

namespace Brareza.NS.UI.Calendar.Store
{
	/// <summary>
	/// Summary description for OccurrenceGenerationSettings.
	/// </summary>
	public class OccurrenceGenerationSettings
	{
		public virtual DateTime GetOccurrenceCreationStartTime() 
		{
			if (_usingOverriddenValues)
				return _overriddenStartTime;
			return DateTime.Now; 
		}

		public virtual DateTime GetOccurrenceCreationEndTime() 
		{
			if (_usingOverriddenValues) return _overriddenEndTime;

			string configKey = "CalendarOccurrenceGenerationNumDays";
			// The default is assigned before the read, so if the conversion throws, the error is
			// logged and the window still ends 92 days from now.
			int numDays = CalendarOccurrenceGenerationNumDays_DefaultOnNoConfigValue;
			try
			{
				numDays = Convert.ToInt32(Core.Settings[configKey]);
			}
			catch (Exception e) 
			{
				EventLog.ReportError( string.Format("Unable to read the {0} setting from core settings config file. Reason: {1}, {2}. Setting calendar occurrence generation period to {3} days.", configKey, e.ToString(), e.Message, numDays) );
			}
			return DateTime.Now.AddDays(numDays); 
		}



		// -------------- test helper  methods ----------------
		internal static void OverrideForTesting(DateTime startTime, DateTime endTime)
		{
			// Only an inverted window is rejected; a start equal to the end is accepted.
			if( startTime > endTime ) throw new ArgumentException("Start time cannot be after end time.");

			_usingOverriddenValues = true;
			_overriddenStartTime = startTime;
			_overriddenEndTime = endTime;
		}

		internal static void EndOverrideForTesting()
		{
			_usingOverriddenValues = false;
		}

		private static bool _usingOverriddenValues = false;
		private static DateTime _overriddenStartTime = DateTime.Now;
		private static DateTime _overriddenEndTime = DateTime.Now;
		public const int CalendarOccurrenceGenerationNumDays_DefaultOnNoConfigValue = 92;
	}
}
