/*
 * Holds the thresholds a client task must meet to count as complete. These are a required
 * completion figure with its unit type, plus minimum and maximum run times, each stored as a
 * number and a minutes-or-hours unit. The *Seconds properties convert between that stored pair and
 * seconds. Callers can therefore set times in seconds while the stored form stays in whole
 * minutes.
 */
using System;

namespace Brareza.TaskManagement.Common.ClientTask
{
    [Serializable]
    public class ClientTaskCompletionRequirements
    {
        public int CompleteRequired
        {
            get => m_completeRequired;
            set => m_completeRequired = value;
        }

        public CompletionNumberType CompleteRequiredType
        {
            get => m_completeRequiredType;
            set => m_completeRequiredType = value;
        }

        public int MinimumTime
        {
            get => m_minimumTime;
            set => m_minimumTime = value;
        }

        public CompletionTimeType MinimumTimeType
        {
            get => m_minimumTimeType;
            set => m_minimumTimeType = value;
        }

        public CompletionTimeType MaximumTimeType
        {
            get => m_maximumTimeType;
            set => m_maximumTimeType = value;
        }

        public int MaximumTime
        {
            get => m_maximumTime;
            set => m_maximumTime = value;
        }

        /// <summary>
        /// The getter multiplies by 3600 for Hours and by 60 for any other unit. The setter
        /// switches the unit to Minutes and uses integer division, so setting 150 seconds stores 2
        /// and reads back as 120.
        /// </summary>
        public int MinimumTimeSeconds
        {
            get
            {
                if (m_minimumTimeType == CompletionTimeType.Hours)
                {
                    return m_minimumTime*60*60;
                }
                else
                {
                    return m_minimumTime*60;
                }
            }
            set
            {
                m_minimumTimeType = CompletionTimeType.Minutes;
                m_minimumTime = value/60;
            }
        }

        public int MaximumTimeSeconds
        {
            get
            {
                if (m_maximumTimeType == CompletionTimeType.Hours)
                {
                    return m_maximumTime*60*60;
                }
                else
                {
                    return m_maximumTime*60;
                }
            }
            set
            {
                m_maximumTimeType = CompletionTimeType.Minutes;
                m_maximumTime = value/60;
            }
        }

        /// <summary>
        /// Defaults are a maximum of 90 minutes, a minimum of 1 with the enum's zero value as unit,
        /// and 95 required with CompletionNumberType's zero value.
        /// </summary>
        protected int m_maximumTime = 90;
        protected CompletionTimeType m_maximumTimeType = CompletionTimeType.Minutes;
        protected int m_minimumTime = 1;
        protected CompletionNumberType m_completeRequiredType;
        protected CompletionTimeType m_minimumTimeType;
        protected int m_completeRequired = 95;

        public ClientTaskCompletionRequirements()
        {
        }
    }
}
