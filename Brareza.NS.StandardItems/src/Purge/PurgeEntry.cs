/*
 * Holds the settings of one purge rule: query, text references, enabled flag, row count, age as
 * duration plus unit, and two condition flag sets. GetTime turns the duration and unit into a
 * cutoff by subtracting them from a given time. Both constructors funnel into
 * InitializePurgeEntry. It keeps EnabledPurgeConditions within Conditions and forces Count to -1
 * when Count is not among the conditions. The property setters store values as given, so those
 * rules hold only for values set at construction.
 */
using System;
using Brareza.Common;

namespace Brareza.NS.StandardItems.Purge
{
	[Serializable]
	public class PurgeEntry
	{
		/// <summary>
		/// -1 is also what InitializePurgeEntry stores when the Count condition is absent.
		/// </summary>
		private int m_count = -1;
        private int m_duration = 0;
        private bool m_enabled = false;
        private string m_query = string.Empty;
        private string m_textRef = string.Empty;
        private string m_textRefLabel1 = string.Empty;
        private string m_textRefLabel2 = string.Empty;
        private string m_textRefLabel3 = string.Empty;
        private TimeUnit m_unit = TimeUnit.Second;
        private DateTime m_time = DateTime.Now;
        private PurgeConditions m_conditions;
        private PurgeConditions m_enabledPurgeConditions;

		/// <summary>
		/// Setting this after construction does not re-check EnabledPurgeConditions against it.
		/// </summary>
		public PurgeConditions Conditions
		{
			get
			{
				return m_conditions;
			}
			set
			{
				m_conditions = value;
			}
		}

        /// <summary>
        /// Gets/sets the value of the allowed enabled purge conditions. This value must be the same or less than 
        /// the value of Conditions. ie. If Conditions = PurgeConditions.Date | PurgeConditions.Count, the Enabled
        /// Conditions can be:
        /// PurgeConditions.None, PurgeConditions.Date, PurgeConditions.Count or
        /// PurgeConditions.Date | PurgeConditions.Count
        /// </summary>
        public PurgeConditions EnabledPurgeConditions
        {
            get
            {
                return m_enabledPurgeConditions;
            }
            // Stores the value as given; only the constructors narrow it to a subset of
            // Conditions.
            set
            {
                m_enabledPurgeConditions = value;
            }
        }

        public int Count
        {
            get
            {
                return m_count;
            }
            set
            {
                m_count = value;
            }
        }

        public int Duration
        {
            get
            {
                return m_duration;
            }
            set
            {
                m_duration = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
            }
        }

		/// <summary>
		/// Uses this entry's Duration and Units; e.g. Duration 3 with Units Day turns noon on the
		/// 10th into noon on the 7th.
		/// </summary>
		public DateTime GetTime(DateTime time)
		{
			return GetTime(time, Duration, Units);
		}

        /// <summary>
        /// Subtracts duration in the given unit, and a unit outside the listed cases returns time
        /// unchanged. A negative duration moves the time forward. Months and years use calendar
        /// arithmetic, so one month back from 31 March lands on the last day of February.
        /// </summary>
        public static DateTime GetTime(DateTime time, int duration, TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.Second:
                    time = time.AddSeconds(-(double)duration);
                    break;

                case TimeUnit.Minute:
                    time = time.AddMinutes(-(double)duration);
                    break;

                case TimeUnit.Hour:
                    time = time.AddHours(-(double)duration);
                    break;

                case TimeUnit.Day:
                    time = time.AddDays(-(double)duration);
                    break;

                case TimeUnit.Week:
                    // Weeks are converted to days, e.g. 2 weeks subtracts 14 days.
                    int weekInDays = 7 * duration;
                    time = time.AddDays(-(double)weekInDays);
                    break;

                case TimeUnit.Month:
                    time = time.AddMonths(-duration);
                    break;

                case TimeUnit.Year:
                    time = time.AddYears(-duration);
                    break;
            }
            return time;
        }

        //constructor
        public PurgeEntry(string query, string textRef, string textRefLabel1, string textRefLabel2, string textRefLabel3,  bool enabled, int count, int duration, TimeUnit unit, PurgeConditions conditions)
        {
            // Passing conditions twice makes every configured condition enabled.
            InitializePurgeEntry(query, textRef, textRefLabel1, textRefLabel2, textRefLabel3, enabled, count, duration, unit, conditions, conditions);
        }

        public PurgeEntry(string query, string textRef, string textRefLabel1, string textRefLabel2, string textRefLabel3, bool enabled, int count, int duration, TimeUnit unit, PurgeConditions conditions, PurgeConditions enabledPurgeConditions)
        {
            InitializePurgeEntry(query, textRef, textRefLabel1, textRefLabel2, textRefLabel3, enabled, count, duration, unit, conditions, enabledPurgeConditions);    
        }

        private void InitializePurgeEntry(string query, string textRef, string textRefLabel1, string textRefLabel2, string textRefLabel3, bool enabled, int count, int duration, TimeUnit unit, PurgeConditions conditions, PurgeConditions enabledPurgeConditions)
        {
            // With non-negative flag values, the OR exceeds Conditions exactly when the enabled
            // set holds a flag that Conditions lacks. E.g. a bit 1 and 2 configuration with
            // enabled bit 4 gives 7, which is greater than 3.
            int coditionsMask = (int)conditions | (int)enabledPurgeConditions;

            if (coditionsMask > (int)conditions)
            {
                // An out-of-range enabled set is replaced whole rather than trimmed. An enabled
                // entry gets all of Conditions, a disabled one gets None.
                if (enabled)
                {
                    enabledPurgeConditions = conditions;
                }
                else
                {
                    enabledPurgeConditions = PurgeConditions.None;
                }
            }

            m_query = query;
            m_textRef = textRef;
            m_textRefLabel1 = textRefLabel1;
            m_textRefLabel2 = textRefLabel2;
            m_textRefLabel3 = textRefLabel3;
            this.Enabled = enabled;
            this.Count = count;
            this.Duration = duration;
            this.Units = unit;
            this.Conditions = conditions;
            this.EnabledPurgeConditions = enabledPurgeConditions;
            // Without the Count flag the passed count is discarded, so Count reads -1.
            if ((conditions & PurgeConditions.Count) != PurgeConditions.Count)
            {
                this.Count = -1;
            }
        }

        //properties
        public string Query
        {
            get
            {
                return m_query;
            }
        }

        public string TextRef
        {
            get
            {
                return m_textRef;
            }
        }

        public string TextRefLabel1
        {
            get
            {
                return m_textRefLabel1;
            }
        }

        public string TextRefLabel2
        {
            get
            {
                return m_textRefLabel2;
            }
        }

        public string TextRefLabel3
        {
            get
            {
                return m_textRefLabel3;
            }
        }

        public TimeUnit Units
        {
            get
            {
                return m_unit;
            }
            set
            {
                m_unit = value;
            }
        }
	}
}
