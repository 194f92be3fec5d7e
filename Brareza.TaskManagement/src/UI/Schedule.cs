/*
 * Computes the next run time of a schedule trigger described in XML. The constructor parses one
 * trigger element into a type, a frequency, an optional duration and repetition, and sorted lists
 * of weekdays, month days, week numbers and months. BuildDate moves a start date forward. Daily
 * and single-weekday Weekly triggers are stepped directly; the other types pass through month,
 * week, weekday and month-day helpers in that order. When nothing fits in the current period, each
 * helper jumps to the next period and calls BuildDate again. Weeks are fixed blocks of the month
 * (days 1–7 are week 1, up to day 29 onward as week 5), and weekdays run from 0 for Sunday to 6
 * for Saturday.
 */
#region Using List
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Xml;
#endregion

namespace Brareza.TaskManagement.UI
{
    [Obsolete("This class shouldn't be used.  Use the Brareza.Common.Scheduling classes instead.")]
	public class Schedule
	{
		/// <summary>
		/// Sentinels mark values not given: Uninitialized for the type, TimeSpan.MinValue for
		/// duration and repetition, and -1 for the integers.
		/// </summary>
		protected ScheduleType m_triggerType = ScheduleType.Uninitialized;
		protected TimeSpan     m_duration    = TimeSpan.MinValue;
		protected TimeSpan     m_repetition  = TimeSpan.MinValue;
		protected int          m_interval    = -1;
		protected int          m_disabled    = -1;
		protected string       m_description = string.Empty;
		protected DateTime     m_beginDate   = DateTime.MinValue;
		protected int          m_daysInterval  = -1;
		protected int	       m_weeksInterval  = -1;
		/// <summary>
		/// Filled from comma-separated attributes and sorted ascending; SortDaysOfWeek later
		/// reorders m_daysOfWeek in place.
		/// </summary>
		protected ArrayList    m_daysOfWeek = new ArrayList();
		protected ArrayList    m_daysOfMonth = new ArrayList();
		protected ArrayList    m_monthsOfYear = new ArrayList();
		protected ArrayList    m_weeks = new ArrayList();

		public Schedule(XmlElement xmlTrigger, DateTime beginDate)
		{
			m_beginDate = beginDate;
			ParseTrigger(xmlTrigger);
		}

		protected void ParseTrigger(XmlElement xmlTrigger)
		{
			XmlNode nodeTrigger = (XmlNode)xmlTrigger;

			// The type attribute is required, and an unrecognised name becomes Uninitialized.
			m_triggerType = (ScheduleType)GetTypeFromString(nodeTrigger.Attributes["type"].InnerText);

			if( nodeTrigger.Attributes["duration"] != null )
			{
				m_duration = TimeSpan.Parse(nodeTrigger.Attributes["duration"].InnerText);
			}

			if( nodeTrigger.Attributes["repetition"] != null )
			{
				m_repetition = TimeSpan.Parse(nodeTrigger.Attributes["repetition"].InnerText);
			}

			if( nodeTrigger.Attributes["frequency"] != null )
			{
				m_interval = Int32.Parse(nodeTrigger.Attributes["frequency"].InnerText);
			}
			// The frequency feeds both the day and the week interval; without it both stay -1.
			if( m_interval != -1 )
			{
				m_daysInterval = m_interval;
			}
			if (m_interval != -1)
			{
				m_weeksInterval = m_interval;
			}

			if (m_triggerType == ScheduleType.Weekly || m_triggerType == ScheduleType.MonthlyByWeek || m_triggerType == ScheduleType.YearlyByWeek)
			{
				//start with the days of week

				if (xmlTrigger.Attributes["weekdays"] !=null)
				{
					string[] regexDaysOfWeek = xmlTrigger.Attributes["weekdays"].Value.Split(',');
					for (int i=0;i<=regexDaysOfWeek.Length-1;i++)
					{
						m_daysOfWeek.Add(Convert.ToInt32(regexDaysOfWeek[i]));
					}
					m_daysOfWeek.Sort();
				}
			}

			//get days of month
			if (m_triggerType == ScheduleType.MonthlyByDate || m_triggerType == ScheduleType.YearlyByDate)
			{
				// Unlike weekdays, the dates, weeks and months attributes are required for the
				// types that use them.
				string[] regexDaysOfMonth = xmlTrigger.Attributes["dates"].Value.Split(',');
				for (int i=0;i<=regexDaysOfMonth.Length-1;i++)
				{
					m_daysOfMonth.Add(Convert.ToInt32(regexDaysOfMonth[i]));
				}
				m_daysOfMonth.Sort();
			}

			//Get weeks
			if (m_triggerType == ScheduleType.MonthlyByWeek || m_triggerType == ScheduleType.YearlyByWeek)
			{
				string[] regexWeeks = xmlTrigger.Attributes["weeks"].Value.Split(',');
				for (int i=0;i<=regexWeeks.Length-1;i++)
				{
					m_weeks.Add(Convert.ToInt32(regexWeeks[i]));
				}
				m_weeks.Sort();
			}

			//get months
			if (m_triggerType == ScheduleType.YearlyByDate || m_triggerType == ScheduleType.YearlyByWeek)
			{
				string[] regexMonths = xmlTrigger.Attributes["months"].Value.Split(',');
				for (int i=0;i<=regexMonths.Length-1;i++)
				{
					m_monthsOfYear.Add(Convert.ToInt32(regexMonths[i]));
				}
				m_monthsOfYear.Sort();
			}
		}

		/// <summary>
		/// Returns the next date and also writes every step back into rangeStart, so the helpers
		/// and the recursive calls share the moving date. Types with no branch here, such as Once,
		/// return rangeStart unchanged.
		/// </summary>
		private DateTime BuildDate(ref DateTime rangeStart)
		{
			if (m_triggerType == ScheduleType.Daily)
			{
				if (rangeStart >= DateTime.Now)
				{
					return rangeStart;
				}
				else
				{
					// Only the hours, minutes and seconds of the repetition are added, and only
					// once; e.g. 01:30:00 moves the date 90 minutes. The result is returned even
					// if it is still before now.
					if (m_repetition > TimeSpan.MinValue)
					{
						rangeStart = rangeStart.AddHours(m_repetition.Hours);
						rangeStart = rangeStart.AddMinutes(m_repetition.Minutes);
						rangeStart = rangeStart.AddSeconds(m_repetition.Seconds);
						return rangeStart;
					}
					// Steps by the interval in days until reaching now; e.g. start Jan 1 00:00,
					// interval 3 and now Jan 8 12:00 visit Jan 4 and Jan 7, then return Jan 10.
					// With an interval of 0 or less the loop doesn't run.
					DateTime next = rangeStart.AddDays(m_interval);
					while (m_interval > 0 && next < DateTime.Now)
					{
						next = next.AddDays(m_interval);
					}
					return next;
				}
			}
			// A past start moves ahead by the week interval and continues to the weekday search
			// below; a future start is returned as is.
			if (m_triggerType == ScheduleType.Weekly && m_daysOfWeek.Count == 1)
			{
				if (rangeStart <= DateTime.Now)
				{
					rangeStart =rangeStart.AddDays(m_interval * 7);
				}
				else
				{
					return rangeStart;
				}
			}
			//start with the months
			if (m_triggerType == ScheduleType.YearlyByWeek || m_triggerType == ScheduleType.YearlyByDate)
			{
				GetNextMonth(ref rangeStart);
			}
			//get Weeks
			if (m_triggerType == ScheduleType.MonthlyByWeek || m_triggerType == ScheduleType.YearlyByWeek)
			{
				GetNextWeek(ref rangeStart);
			}

			//get DaysOfWeek
			if (m_triggerType == ScheduleType.Weekly || m_triggerType == ScheduleType.MonthlyByWeek || m_triggerType == ScheduleType.YearlyByWeek)
			{
				GetNextDayOfWeek(ref rangeStart);
			}

			//get DaysOfMonth
			if (m_triggerType == ScheduleType.MonthlyByDate || m_triggerType == ScheduleType.YearlyByDate)
			{
				GetNextDayOfMonth(ref rangeStart);
			}
			return rangeStart;
		}


		/// <summary>
		/// Picks the first listed month at or after the current one, or else wraps to the first
		/// listed month of next year. E.g. months {3,9} from October add 12-10+3 = 5 months and
		/// land on March 1. An offset of zero leaves the date untouched, including its day.
		/// </summary>
		private void GetNextMonth(ref DateTime rangeStart)
		{
			//if there are no months present in the current year, get the first one from the next year.
			int monthsAdded = -1;

			foreach (int month in m_monthsOfYear)
			{
				if (month >= rangeStart.Month)
				{
					monthsAdded =  month - rangeStart.Month;
					break;
				}
			}
			if (monthsAdded == -1)
			{
				monthsAdded  = 12-rangeStart.Month+(int)m_monthsOfYear[0];
			}
			if (monthsAdded > 0)
			{
				AdvanceMonth(ref rangeStart, monthsAdded);
			}
		}


		/// <summary>
		/// Looks for the first listed week at or after the current block. If none is left, it moves
		/// to the next block and reruns BuildDate. Otherwise it advances that many blocks; e.g.
		/// from day 10 (week 2), week 4 takes two moves and lands on day 22.
		/// </summary>
		private void GetNextWeek(ref DateTime rangeStart)
		{
			//if there are no weeks present in the current month, get the first one from the next month.
			int weeksAdded = -1;
			foreach (int week in m_weeks)
			{
				if (week >= GetCurrentWeek(rangeStart))
				{
					weeksAdded = week-GetCurrentWeek(rangeStart);
					break;
				}
			}
			if (weeksAdded == -1)
			{
				AdvanceWeek(ref rangeStart);
				BuildDate(ref rangeStart);
			}
			if (weeksAdded > 0)
			{
				for (int i=1;i<=weeksAdded;i++)
				{
					AdvanceWeek(ref rangeStart);
				}
			}
		}


		/// <summary>
		/// Measures weekdays as offsets from the first day of the block. A listed day must lie
		/// inside the block and not before today's offset, and today itself counts only while
		/// rangeStart is not before now. With no match the date moves to the next block and
		/// BuildDate runs again.
		/// </summary>
		private void GetNextDayOfWeek(ref DateTime rangeStart)
		{
			int daysAdded = -1;
			//we have a list of days that are needed on a certain month/week combination.
			SortDaysOfWeek(rangeStart);
			//Find the first day that is equal to or later than the current day.
			//If it isn't in the calendar set that day to be equal to the current day.
			foreach (int day in m_daysOfWeek)
			{
				if (GetFirstOccurrenceOfDayInWeek(day, rangeStart.Month, rangeStart.Year, GetCurrentWeek(rangeStart)) >= GetNumberDayOfWeek(rangeStart) && GetFirstOccurrenceOfDayInWeek(day, rangeStart.Month, rangeStart.Year, GetCurrentWeek(rangeStart)) < GetNumDaysInWeek(rangeStart))
				{
					if (day != GetDayOfWeek(rangeStart) || !(rangeStart.AddDays(day-GetDayOfWeek(rangeStart)) < DateTime.Now))
					{
						daysAdded = GetFirstOccurrenceOfDayInWeek(day, rangeStart.Month, rangeStart.Year, GetCurrentWeek(rangeStart)) - GetNumberDayOfWeek(rangeStart);
						break;
					}
				}
			}
			if (daysAdded == -1)
			{
				AdvanceWeek(ref rangeStart);
				BuildDate(ref rangeStart);
			}
			else
			{
				for (int i=1;i<=daysAdded;i++)
				{
					AdvanceDay(ref rangeStart);
				}
			}
		}


		/// <summary>
		/// Picks the first listed day at or after today that exists in this month; today counts
		/// only while rangeStart is not before now. E.g. days {5,20} from March 10 step 10 days to
		/// March 20. Day 31 in April finds nothing, so the date moves to May 1 and BuildDate runs
		/// again.
		/// </summary>
		private void GetNextDayOfMonth(ref DateTime rangeStart)
		{
			int daysAdded = -1;
			foreach (int day in m_daysOfMonth)
			{
				if (day >= rangeStart.Day && day <=GetNumDaysInMonth(rangeStart.Year, rangeStart.Month))
				{
					if (day != rangeStart.Day || !(rangeStart.AddDays(day-rangeStart.Day) < DateTime.Now) || day > GetNumDaysInMonth(rangeStart.Year, rangeStart.Month))
					{
						if (day == rangeStart.Day)
						{
							daysAdded = 0;
						}
						else
						{
							daysAdded = day - rangeStart.Day;
						}
						break;
					}
				}
			}
			if (daysAdded == -1)
			{
				AdvanceMonth(ref rangeStart, 1);
				BuildDate(ref rangeStart);
			}
			else
			{
				if (daysAdded > 0)
				{
					for (int i=1;i<=daysAdded;i++)
					{
						AdvanceDay(ref rangeStart);
					}
				}
			}
		}


		/// <summary>
		/// Lands on the first of the target month: e.g. January 31 plus one month is February 28 or
		/// 29, then back Day-1 days to February 1.
		/// </summary>
		private void AdvanceMonth (ref DateTime currentDate, int monthCount)
		{
			currentDate = currentDate.AddMonths(monthCount);
			currentDate = currentDate.AddDays(Int32.Parse("-" + Convert.ToString(currentDate.Day-1)));
		}


		/// <summary>
		/// Moves to the first day of the next block: days 1–7 go to 8, 8–14 to 15, 15–21 to 22, and
		/// 22–28 to 29 when the month is longer than the current day. Any other day goes to the
		/// first of next month. E.g. February 25 in a 28-day month adds 4 days and reaches March 1.
		/// </summary>
		private void AdvanceWeek(ref DateTime currentDate)
		{
			if (currentDate.Day >= 1 && currentDate.Day<=7)
			{
				currentDate = currentDate.AddDays(8-currentDate.Day);
			}
			else
			{
				if (currentDate.Day >= 8 && currentDate.Day<=14)
				{
					currentDate = currentDate.AddDays(15-currentDate.Day);
				}
				else
				{
					if (currentDate.Day >= 15 && currentDate.Day <=21)
					{
						currentDate = currentDate.AddDays(22-currentDate.Day);
					}
					else
					{
						if (currentDate.Day >= 22 && currentDate.Day <=28)
						{
							if (GetNumDaysInMonth(currentDate.Year, currentDate.Month)-currentDate.Day > 0)
							{
								currentDate = currentDate.AddDays(29-currentDate.Day);
							}
							else
							{
								AdvanceMonth(ref currentDate,1);
							}
						}
						else
						{
							AdvanceMonth(ref currentDate,1);
						}
					}
				}
			}
		}


		private void AdvanceDay(ref DateTime currentDate)
		{
			currentDate = currentDate.AddDays(1);
		}

		/// <summary>
		/// Orders the weekdays by their offset in the current block. A weekday that is absent from
		/// a short week 5 has offset -1 and sorts first. The list is replaced in place, so the new
		/// order carries into later calls.
		/// </summary>
		private void SortDaysOfWeek(DateTime rangeStart)
		{
			//for the selected month week combination order the days
			int currentWeek = GetCurrentWeek(rangeStart);
			DataTable dt = new DataTable();
			dt.Columns.Add(new DataColumn("dayOfWeek", typeof(int)));
			dt.Columns.Add(new DataColumn("occurrence", typeof(int)));
			foreach (int i in m_daysOfWeek)
			{
				DataRow dr = dt.NewRow();
				dr["dayOfWeek"] = i;
				dr["occurrence"] = GetFirstOccurrenceOfDayInWeek(i, rangeStart.Month, rangeStart.Year, currentWeek);
				dt.Rows.Add(dr);
			}
			DataView dv = dt.DefaultView;
			dv.Sort = "occurrence asc";
			dt = dv.ToTable();
			m_daysOfWeek.Clear();

			foreach(DataRow dr in dt.Rows)
			{
				m_daysOfWeek.Add(dr["dayOfWeek"]);
			}
		}

		private int GetDayOfWeek(DateTime rangeStart)
		{
			switch(rangeStart.DayOfWeek)
			{
				case DayOfWeek.Sunday:
				{
					return 0;
				}
				case DayOfWeek.Monday:
				{
					return 1;
				}
				case DayOfWeek.Tuesday:
				{
					return 2;
				}
				case DayOfWeek.Wednesday:
				{
					return 3;
				}
				case DayOfWeek.Thursday:
				{
					return 4;
				}
				case DayOfWeek.Friday:
				{
					return 5;
				}
				case DayOfWeek.Saturday:
				{
					return 6;
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns the weekday's offset from the first day of block weekNum, or -1 if the block
		/// doesn't contain it; e.g. in a block starting on Wednesday, Friday (5) gets offset 2.
		/// </summary>
		private int GetFirstOccurrenceOfDayInWeek ( int dayOfWeek, int month, int year, int weekNum)
		{
			DateTime dayDate;
			int iDateStart = 0;
			string sDateStart = string.Empty;
			int iFirstOccurrence = -1;

			switch( weekNum )
			{
				case 1:
				{
					iDateStart = 1;
					break;
				}					
				case 2:
				{
					iDateStart = 8;
					break;
				}
				case 3:
				{
					iDateStart = 15;
					break;
				}
				case 4:
				{
					iDateStart = 22;
					break;
				}
				case 5:
				{
					iDateStart = 29;
					break;
				}
			}
			// The string is month/day/year, which the invariant culture reads month first. A
			// weekNum outside 1–5 leaves the day at 0, and the parse throws.
			sDateStart = String.Format("{0}/{1}/{2}", month.ToString(), iDateStart.ToString(), year.ToString());
			dayDate = Convert.ToDateTime(sDateStart, CultureInfo.InvariantCulture);

			for (int i=0;i<=GetNumDaysInWeek(dayDate)-1;i++)
			{
				if (dayOfWeek == GetDayOfWeek(dayDate))
				{
					iFirstOccurrence = i;
				}
				dayDate = dayDate.AddDays(1);
			}
			return iFirstOccurrence;
		}


		/// <summary>
		/// Rotates the weekday numbers to start at the block's first day and returns rangeStart's
		/// index; e.g. a block starting on Wednesday gives [3,4,5,6,0,1,2], so a Monday returns 5.
		/// </summary>
		private int GetNumberDayOfWeek(DateTime rangeStart)
		{
			int weekNum = GetCurrentWeek(rangeStart);
			int dayNum = GetDayOfWeek(rangeStart);
			DateTime weekStart;
			int firstOccurrence = 0;
			if (weekNum == 1)
			{
				weekStart = new DateTime(rangeStart.Year, rangeStart.Month, 1);
			} 
			else
			{
				if (weekNum == 2)
				{
					weekStart = new DateTime(rangeStart.Year, rangeStart.Month, 8);
				}
				else
				{
					if (weekNum == 3)
					{
						weekStart = new DateTime(rangeStart.Year, rangeStart.Month, 15);
					}
					else
					{
						if (weekNum == 4)
						{
							weekStart = new DateTime(rangeStart.Year, rangeStart.Month, 22);
						}
						else
						{
							weekStart = new DateTime(rangeStart.Year, rangeStart.Month, 29);
						}
					}
				}
			}
			firstOccurrence = GetDayOfWeek(weekStart);
			int i = 0;
			int returnValue = 0;
			int[] dayArray = new int[7];
			for (int j=firstOccurrence;j<=6;j++)
			{
				dayArray[i] = j;
				i++;
			}
			for (int j=0;j<firstOccurrence;j++)
			{
				dayArray[i] = j;
				i++;
			}
			for (int j=0;j<=dayArray.Length-1;j++)
			{
				if (dayArray[j] == dayNum)
				{
					returnValue = j;
				}
			}
			return returnValue;
		}


		/// <summary>
		/// Blocks 1–4 have 7 days; block 5 holds what remains after day 28, e.g. 3 days in a 31-day
		/// month.
		/// </summary>
		private int GetNumDaysInWeek(DateTime rangeStart)
		{
			int weekNum = GetCurrentWeek(rangeStart);
			if (weekNum <= 4)
			{
				return 7;
			}

			if (GetNumWeeksInMonth(rangeStart.Year, rangeStart.Month) == 4)
			{
				return 7;
			}
			else
			{
				return GetNumDaysInMonth(rangeStart.Year, rangeStart.Month) - 28;
			}
		}


		private int GetNumDaysInMonth(int year, int month)
		{
			return DateTime.DaysInMonth(year, month);
		}


		private int GetNumWeeksInMonth(int year, int month)
		{
			if (GetNumDaysInMonth(year, month) >= 29)
			{
				return 5;
			}
			else
			{
				return 4;
			}
		}

		private int GetCurrentWeek(DateTime rangeStart)
		{
			if (rangeStart.Day <= 7)
			{
				return 1;
			}
			else
			{
				if (rangeStart.Day <= 14)
				{
					return 2;
				}
				else
				{
					if (rangeStart.Day <= 21)
					{
						return 3;
					}
					else
					{
						if (rangeStart.Day <= 28)
						{
							return 4;
						}
						else
						{
							return 5;
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches the exact, case-sensitive type name; anything else becomes Uninitialized.
		/// </summary>
		private int GetTypeFromString(string scheduleType)
		{
			switch (scheduleType)
			{
				case "Uninitialized":
				{
					return (int)ScheduleType.Uninitialized;
				}
				case "Once":
				{
					return (int)ScheduleType.Once;
				}
				case "Daily":
				{
					return (int)ScheduleType.Daily;
				}
				case "Weekly":
				{
					return (int)ScheduleType.Weekly;
				}
				case "MonthlyByDate":
				{
					return (int)ScheduleType.MonthlyByDate;
				}
				case "MonthlyByWeek":
				{
					return (int)ScheduleType.MonthlyByWeek;
				}
				case "YearlyByDate":
				{
					return (int)ScheduleType.YearlyByDate;
				}
				case "YearlyByWeek":
				{
					return (int)ScheduleType.YearlyByWeek;
				}
			}
			return (int)ScheduleType.Uninitialized;
		}

		public string Description
		{
			get
			{
				return m_description;
			}
		}

		public DateTime NextOccurrence
		{
			get
			{
				// The stored begin date goes by ref, so each read moves m_beginDate and the next
				// read starts from there.
				return BuildDate(ref m_beginDate);
			}
		}

		/// <summary>
		/// Builds one Schedule per trigger whose type attribute exists and isn't '-1', all from the
		/// same start attribute, and collects each NextOccurrence in document order. The start
		/// attribute is parsed with the current culture.
		/// </summary>
		public static DateTimeCollection GetSchedules(string strScheduleXml)
		{
			DateTimeCollection dateTimes = new DateTimeCollection();
			XmlDocument schedule = new XmlDocument();
			schedule.LoadXml(strScheduleXml);
			XmlNodeList triggers = schedule.SelectNodes("schedule/trigger[@type!='-1']");
			DateTime beginDate = Convert.ToDateTime(schedule.SelectSingleNode("schedule").Attributes["start"].Value);
			foreach (XmlElement trigger in triggers)
			{
				Schedule schedule1 = new Schedule(trigger, beginDate);
				dateTimes.Add(schedule1.NextOccurrence);
			}
			return dateTimes;
		}

	}

}
