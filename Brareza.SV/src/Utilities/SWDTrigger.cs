using System;
using System.Data.SqlClient;
using System.Xml;
using Brareza.SV.Utilities.Database;

namespace Brareza.SV.Utilities
{
	/// <summary>
	/// Schedule Trigger class
	/// </summary>
	public class SWDTrigger
	{
		// Common members
		public SWDScheduleTypes Type = SWDScheduleTypes.ASAP;
		public DateTime BeginDate = DateTime.MinValue;
		public DateTime EndDate = DateTime.MinValue;
		
		// Daily members
		protected int m_nDaysInterval			= 0;
		public int DaysInterval
		{
			get
			{
				if (Type != SWDScheduleTypes.Daily)
					throw new Exception("DaysInterval property is valid only with Daily schedules");
				return m_nDaysInterval;
			}
			set
			{
				if (Type != SWDScheduleTypes.Daily)
					throw new Exception("DaysInterval property is valid only with Daily schedules");
				m_nDaysInterval = value;
			}
		}


		// Weekly members
		protected int m_nWeeksInterval			= 0;
		public int WeeksInterval
		{
			get
			{
				if (Type != SWDScheduleTypes.Weekly)
					throw new Exception("WeeksInterval property is valid only with Weekly schedules");
				return m_nWeeksInterval;
			}
			set
			{
				if (Type != SWDScheduleTypes.Weekly)
					throw new Exception("WeeksInterval property is valid only with Weekly schedules");
				m_nWeeksInterval = value;
			}
		}
		
		protected DaysOfWeek m_daysOfWeek		= DaysOfWeek.None;
		public DaysOfWeek DaysOfWeek
		{
			get
			{
				if (Type != SWDScheduleTypes.Weekly && Type != SWDScheduleTypes.Monthly)
					throw new Exception("DaysOfWeek property is valid only with Weekly or Monthly schedules");
				return m_daysOfWeek;
			}
			set
			{
				if (Type != SWDScheduleTypes.Weekly && Type != SWDScheduleTypes.Monthly)
					throw new Exception("DaysOfWeek property is valid only with Weekly or Monthly schedules");
				m_daysOfWeek = value;
			}
		}
	

		// Monthly members
		protected WeeksOfMonth m_weekOfMonth			= WeeksOfMonth.None;
		public WeeksOfMonth WeekOfMonth
		{
			get
			{
				if (Type != SWDScheduleTypes.Monthly)
					throw new Exception("WeekOfMonth property is valid only with Monthly schedules");
				return m_weekOfMonth;
			}
			set
			{
				if (Type != SWDScheduleTypes.Monthly)
					throw new Exception("WeekOfMonth property is valid only with Monthly schedules");
				m_weekOfMonth = value;
			}
		}
	

		protected MonthsOfYear m_monthsOfYear		= MonthsOfYear.None;
		public MonthsOfYear MonthsOfYear
		{
			get
			{
				if (Type != SWDScheduleTypes.Monthly)
					throw new Exception("MonthsOfYear property is valid only with Monthly schedules");
				return m_monthsOfYear;
			}
			set
			{
				if (Type != SWDScheduleTypes.Monthly)
					throw new Exception("MonthsOfYear property is valid only with Monthly schedules");
				m_monthsOfYear = value;
			}
		}


		protected int m_nDayOfMonth			= 0;
		public int DayOfMonth
		{
			get
			{
				if (Type != SWDScheduleTypes.Monthly)
					throw new Exception("DayOfMonth property is valid only with Monthly schedules");
				// The stored value is a bit mask with one bit per day. A mask of 16 (2^4) reads
				// back as day 5.
				return (int) (Math.Log(m_nDayOfMonth, 2)) + 1;
			}
			set
			{
				if (Type != SWDScheduleTypes.Monthly)
					throw new Exception("DayOfMonth property is valid only with Monthly schedules");
				// Day 5 is stored as 2^(5-1) = 16. A value of 0 or less stores 0 after the cast.
				m_nDayOfMonth = (int) Math.Pow(2, value - 1);
			}
		}
	

		protected MonthlyScheduleTypes m_monthlyScheduleType = MonthlyScheduleTypes.None ;
		
		
		// Recurring members
		public bool Recurring				= false;
			
		protected int m_nDuration			= 0;
		public int RecurDuration
		{
			get
			{
				if (!Recurring)
					throw new Exception("RecurDuration property is valid only with Recurring schedules");
				return m_nDuration;
			}
			set
			{
				if (!Recurring)
					throw new Exception("RecurDuration property is valid only with Recurring schedules");
				m_nDuration = value;
			}
		}


		protected int m_nInterval			= 0;
		public int RecurInterval
		{
			get
			{
				if (!Recurring)
					throw new Exception("RecurDuration property is valid only with Recurring schedules");
				return m_nInterval;
			}
			set
			{
				if (!Recurring)
					throw new Exception("RecurDuration property is valid only with Recurring schedules");
				m_nInterval = value;
			}
		}
			

		protected bool m_bKillAtEnd			= false;
		public bool KillAtEnd
		{
			get
			{
				if (!Recurring)
					throw new Exception("RecurDuration property is valid only with Recurring schedules");
				return m_bKillAtEnd;
			}
			set
			{
				if (!Recurring)
					throw new Exception("RecurDuration property is valid only with Recurring schedules");
				m_bKillAtEnd = value;
			}
		}
	

		/// <summary>
		/// Trigger Constructor
		/// Reads the trigger information from an XML node
		/// </summary>
		/// <param name="nodeTrigger"></param>
		public SWDTrigger(XmlNode nodeTrigger)
		{			
			Type = (SWDScheduleTypes)GetXmlNodeInt	(nodeTrigger, "@Type",		(int)Type);
			BeginDate = GetXmlNodeDate				(nodeTrigger, "BeginDate",	BeginDate);
			EndDate = GetXmlNodeDate				(nodeTrigger, "EndDate",	EndDate);

			// A missing or unparseable EndDate means the trigger never ends, which lets the
			// upper-bound checks treat it as open-ended.
			if (EndDate == DateTime.MinValue)
				EndDate = DateTime.MaxValue;
					
			// All type-specific fields are reset first, so only the fields that belong to this
			// Type carry parsed values.
			m_nDaysInterval = 0;					
			m_nWeeksInterval = 0;
			m_daysOfWeek = DaysOfWeek.None;
			m_weekOfMonth = WeeksOfMonth.None;
			m_monthsOfYear = MonthsOfYear.None;
			m_nDayOfMonth = 0;

			switch (Type)
			{
				case SWDScheduleTypes.Daily:
					m_nDaysInterval = GetXmlNodeInt(nodeTrigger, "DaysInterval", 1);
					break;
				case SWDScheduleTypes.Weekly:
					m_nWeeksInterval	= GetXmlNodeInt	(nodeTrigger, "WeeksInterval", 1);
					m_daysOfWeek		= (DaysOfWeek)GetXmlNodeInt(nodeTrigger, "DaysOfWeek", (int)m_daysOfWeek);
					break;
				case SWDScheduleTypes.Monthly:
					// Zero in Week selects the day-of-month form, and anything else selects the
					// weekday form.
					m_weekOfMonth	= (WeeksOfMonth)GetXmlNodeInt(nodeTrigger, "Week", (int)m_daysOfWeek);					
									
					if ((int)m_weekOfMonth == 0)
					{
						m_monthlyScheduleType = MonthlyScheduleTypes.MonthDayBasis;
						m_nDayOfMonth = GetXmlNodeInt(nodeTrigger, "DaysOfMonth", m_nDayOfMonth);
					}
					else
					{
						m_monthlyScheduleType = MonthlyScheduleTypes.WeekDayBasis;
						m_daysOfWeek		= (DaysOfWeek)GetXmlNodeInt(nodeTrigger, "DaysOfWeek", (int)m_daysOfWeek);
					}
					m_monthsOfYear		= (MonthsOfYear)GetXmlNodeInt(nodeTrigger, "MonthsOfYear", (int)m_monthsOfYear);
					break;
			}
			
			m_nDuration			= GetXmlNodeInt (nodeTrigger, "@Duration",	m_nDuration);
			// A Duration of zero or missing means the trigger does not recur, and Interval and
			// KillAtEnd are not read.
			if (m_nDuration == 0)
			{
				Recurring			= false;
				return;
			}
			
			Recurring			= true;
			m_nInterval			= GetXmlNodeInt (nodeTrigger, "@Interval",	m_nInterval);
			// Any non-zero value is read as true.
			if (GetXmlNodeInt	(nodeTrigger, "@KillAtEnd", m_bKillAtEnd?1:0) == 0)
				m_bKillAtEnd	= false;
			else
				m_bKillAtEnd	= true;
				
		}

		
		/// <summary>
		/// GetXmlNodeInt()
		/// Helper function to get an integer value from the XmlNode specified.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="strXPath"></param>
		/// <param name="nDefault"></param>
		/// <returns></returns>
		protected static int GetXmlNodeInt(XmlNode node, string strXPath, int nDefault)
		{
			XmlNode	childNode = node;

			// A null path reads the node's own text.
			if (strXPath != null)
				childNode = node.SelectSingleNode(strXPath);

			// A missing node, empty text or non-numeric text all fall back to nDefault through the
			// catch, never by throwing.
			try
			{
				return int.Parse(childNode.InnerText);
			}
			catch (Exception)
			{
				return nDefault;
			}
		}

		/// <summary>
		/// GetXmlNodeDate()
		/// Helper function to get a date value from the XmlNode specified.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="strXPath"></param>
		/// <param name="Default"></param>
		/// <returns></returns>
		protected static DateTime GetXmlNodeDate(XmlNode node, string strXPath, DateTime Default)
		{
			XmlNode	childNode = node;

			if (strXPath != null)
				childNode = node.SelectSingleNode(strXPath);

			try
			{
				return DateTime.Parse(childNode.InnerText);
			}
			catch (Exception)
			{
				return Default;
			}
		}
		
		/// <summary>
		/// ConvertSystemToSWD(DayOfWeek dayOfWeek)
		/// Converts .Net-specific representation of weekday into SWD equivalent
		/// </summary>
		/// <param name="dayOfWeek"></param>
		/// <returns></returns>
		protected static DaysOfWeek ConvertSystemToSWD(DayOfWeek dayOfWeek)
		{
			switch (dayOfWeek)
			{
				case DayOfWeek.Sunday:		return DaysOfWeek.Sunday;
				case DayOfWeek.Monday:		return DaysOfWeek.Monday;
				case DayOfWeek.Tuesday:		return DaysOfWeek.Tuesday;
				case DayOfWeek.Wednesday:	return DaysOfWeek.Wednesday;
				case DayOfWeek.Thursday:	return DaysOfWeek.Thursday;
				case DayOfWeek.Friday:		return DaysOfWeek.Friday;
				case DayOfWeek.Saturday:	return DaysOfWeek.Saturday;
				default:					return DaysOfWeek.None;
			}												
		}

		/// <summary>
		/// ConvertSystemToSWD(int monthOfYear)
		/// Converts .Net-specific representation of month of year into SWD equivalent
		/// </summary>
		/// <param name="monthOfYear"></param>
		/// <returns></returns>
		protected static MonthsOfYear ConvertSystemToSWD(int monthOfYear)
		{
			switch (monthOfYear)
			{
				case 1:		return MonthsOfYear.January;
				case 2:		return MonthsOfYear.February;
				case 3:		return MonthsOfYear.March;
				case 4:		return MonthsOfYear.April;
				case 5:		return MonthsOfYear.May;
				case 6:		return MonthsOfYear.June;
				case 7:		return MonthsOfYear.July;
				case 8:		return MonthsOfYear.August;
				case 9:		return MonthsOfYear.September;
				case 10:	return MonthsOfYear.October;
				case 11:	return MonthsOfYear.November;
				case 12:	return MonthsOfYear.December;
				default:	return MonthsOfYear.None;
			}												
		}

		/// <summary>
		/// ConvertSWDToSystem(MonthsOfYear monthOfYear)
		/// Converts SWD-specific representation of month of year into .Net/System equivalent
		/// </summary>
		/// <param name="monthOfYear"></param>
		/// <returns></returns>
		protected static int ConvertSWDToSystem(MonthsOfYear monthOfYear)
		{
			switch (monthOfYear)
			{
				case MonthsOfYear.January:		return 1;
				case MonthsOfYear.February:		return 2;
				case MonthsOfYear.March:		return 3;
				case MonthsOfYear.April:		return 4;
				case MonthsOfYear.May:			return 5;
				case MonthsOfYear.June:			return 6;
				case MonthsOfYear.July:			return 7;
				case MonthsOfYear.August:		return 8;
				case MonthsOfYear.September:	return 9;
				case MonthsOfYear.October:		return 10;
				case MonthsOfYear.November:		return 11;
				case MonthsOfYear.December:		return 12;
				default:						return 0;
			}												
		}

		private static int BitIndex(int nValue)
		{
			int nIndex = 0;
			while (nValue > 1)
			{
				nValue >>= 1;
				nIndex++;
			}
			return nIndex;
		}

		/// <summary>
		/// GetLastExecutionTime(DateTime dateExtent)
		/// Returns the latest possible datetime that this trigger could have fired at, unless there weren't any.
		/// If there were no evaluations since, the value returned is MaxValue.
		/// </summary>
		/// <param name="dateExtent"></param>
		/// <returns></returns>
		public DateTime GetLastExecutionTime(DateTime dateExtent)
		{
			// Before the trigger starts, BeginDate comes back instead of MaxValue.
			if (dateExtent < BeginDate)
				return BeginDate;

			// Evaluation is capped at EndDate, so no firing after the end can be returned.
			if (dateExtent > EndDate)
				dateExtent = EndDate;

			DateTime ret = DateTime.MaxValue;			// This is an impossible value

			int			nDistance;
			int			nWeeks;
			DateTime	dateCurrent;
			DaysOfWeek	dayOfWeek;
			DaysOfWeek	firstDayOfWeek;
			MonthsOfYear monthOfYear;
			int			nDayOfMonth;
			DateTime	dateTest;
			int			nIndex;
			
			switch (this.Type)
			{			
				case SWDScheduleTypes.ASAP:
				case SWDScheduleTypes.AtStartup:
				case SWDScheduleTypes.AtLogon:
					ret = BeginDate;
					break;
				case SWDScheduleTypes.Once:
					if (BeginDate < dateExtent)
						ret = BeginDate;
					else
						ret = dateExtent;
					break;
				case SWDScheduleTypes.Daily:
					// Fires at BeginDate's time of day every DaysInterval days from BeginDate. On a
					// firing day whose time is still ahead, it steps back one interval, e.g. 10:00
					// start, extent 08:00, interval 2 gives 10:00 two days earlier.
					ret = new DateTime(dateExtent.Year, dateExtent.Month, dateExtent.Day, BeginDate.Hour, BeginDate.Minute, BeginDate.Second, BeginDate.Millisecond);
					if (DaysInterval > 1)
						ret = ret.AddDays(-((ret.Date - BeginDate.Date).Days % DaysInterval));
					if (ret > dateExtent)
						ret=ret.AddDays(-DaysInterval);
					break;
				case SWDScheduleTypes.Weekly:
					nDistance				= (dateExtent - BeginDate).Days;
					// Whole interval periods since the start. Scanning begins one period before
					// the last one and takes the first seven days of both periods, so a run in
					// the last period that is still ahead of the extent falls back to the one before.
					nWeeks					= nDistance / (7 * WeeksInterval);

					dateCurrent				= BeginDate;
					if (nWeeks > 0)
						dateCurrent = BeginDate.AddDays((nWeeks - 1)  * 7 * WeeksInterval);

					for (nDistance = 0; nDistance < 7 * WeeksInterval + 7; nDistance ++)
					{
						dateTest = dateCurrent.AddDays(nDistance);
						dayOfWeek = ConvertSystemToSWD(dateTest.DayOfWeek);
						// Keeps the last matching day of the scanned weeks that is strictly
						// before the extent.
						if (nDistance % (7 * WeeksInterval) < 7 && (int)dayOfWeek == ((int)this.DaysOfWeek & (int)dayOfWeek) && dateTest < dateExtent)
							ret = dateTest;				
					}
					break;
				case SWDScheduleTypes.Monthly:

					// Check for months that could have an impact
					for (monthOfYear = MonthsOfYear.January; (int)monthOfYear <= 2048; monthOfYear = (MonthsOfYear)((int)monthOfYear * 2))
					{
						// Months are single bits from January (1) to December (2048), and only the
						// months in the trigger's mask are checked.
						if ((int)monthOfYear == ((int)this.MonthsOfYear & (int)monthOfYear))
						{
							// Month in the past relatively to this evaluation
							if ((int)monthOfYear < (int)(ConvertSystemToSWD(dateExtent.Month)))
							{
								if (m_monthlyScheduleType == MonthlyScheduleTypes.MonthDayBasis)
								{
									if (this.DayOfMonth <= DateTime.DaysInMonth(dateExtent.Year, ConvertSWDToSystem(monthOfYear)))
										ret = new DateTime(dateExtent.Year, ConvertSWDToSystem(monthOfYear), this.DayOfMonth, BeginDate.Hour, BeginDate.Minute, BeginDate.Second, BeginDate.Millisecond);
								}
								else if (m_monthlyScheduleType == MonthlyScheduleTypes.WeekDayBasis)
								{
									// Week n begins on day (n-1)*7+1. The offset from the month's
									// first weekday to the weekday in the mask is added.
									nDayOfMonth = ((int)this.WeekOfMonth - 1) * 7 + 1;
									nDayOfMonth += (BitIndex((int)this.DaysOfWeek) - (int)new DateTime(dateExtent.Year, ConvertSWDToSystem(monthOfYear), 1).DayOfWeek + 7) % 7;
									ret = new DateTime(dateExtent.Year, ConvertSWDToSystem(monthOfYear), nDayOfMonth, BeginDate.Hour, BeginDate.Minute, BeginDate.Second, BeginDate.Millisecond);
								}
							
							}
							else if (monthOfYear == ConvertSystemToSWD(dateExtent.Month))	// Current month is in extent
							{
								if (m_monthlyScheduleType == MonthlyScheduleTypes.MonthDayBasis)
								{
									if (this.DayOfMonth <= DateTime.DaysInMonth(dateExtent.Year, ConvertSWDToSystem(monthOfYear)))
									{
										dateCurrent = new DateTime(dateExtent.Year, ConvertSWDToSystem(monthOfYear), this.DayOfMonth, BeginDate.Hour, BeginDate.Minute, BeginDate.Second, BeginDate.Millisecond);
										if (dateCurrent < dateExtent)
											ret = dateCurrent;
									}
								}
								else if (m_monthlyScheduleType == MonthlyScheduleTypes.WeekDayBasis)
								{
									dateTest = new DateTime(dateExtent.Year, ConvertSWDToSystem(monthOfYear), 1, BeginDate.Hour, BeginDate.Minute, BeginDate.Second, BeginDate.Millisecond);
									firstDayOfWeek = ConvertSystemToSWD(dateTest.DayOfWeek);

									switch (this.WeekOfMonth)
									{
										case WeeksOfMonth.First:
											// Check days of the first week of the month
											for (dayOfWeek = firstDayOfWeek; (int)dayOfWeek <= 64; dayOfWeek = (DaysOfWeek)((int) dayOfWeek * 2))
											{
												if ((int)dayOfWeek == ((int)this.DaysOfWeek & (int)dayOfWeek))
												{
													// The difference between the two bit positions is used
													// as the day offset from the first of the month.
													dateCurrent = dateTest.AddDays(BitIndex((int)dayOfWeek) - BitIndex((int)firstDayOfWeek));
													if (dateCurrent < dateExtent)
														ret = dateCurrent;													
												}
											}
											break;
										case WeeksOfMonth.Second:
										case WeeksOfMonth.Third:
										case WeeksOfMonth.Fourth:
										case WeeksOfMonth.Last:
											// Check days of above week of the month
											for (dayOfWeek = DaysOfWeek.Sunday; (int)dayOfWeek <= 64; dayOfWeek = (DaysOfWeek)((int) dayOfWeek * 2))
											{
												if ((int)dayOfWeek == ((int)this.DaysOfWeek & (int)dayOfWeek))
												{
                                                    dateCurrent = dateTest.AddDays(7*((int)this.WeekOfMonth - 1) + (BitIndex((int)dayOfWeek) - BitIndex((int)firstDayOfWeek) + 7) % 7);
													if (dateCurrent < dateExtent)
														ret = dateCurrent;
												}
											}
											break;
									}
								}
							}
						}
					}
					break;
			}

			// Repeat the execution interval recurrently for duration (if duration is specified)
			DateTime	nextRecurrentDate;

			if (this.Recurring && ret != DateTime.MaxValue)
			{
				// Duration and Interval are in minutes. Past the end of the recurrence window, the
				// window's end is taken as the last run. Otherwise it moves forward one interval
				// at a time while the result stays before the extent.
				nextRecurrentDate = ret.AddMinutes(this.RecurDuration);
				if (nextRecurrentDate < dateExtent)
					ret = nextRecurrentDate;
				else
				{
					// The next duration may have been missed
					for (nIndex = this.RecurInterval; this.RecurInterval > 0 && nIndex < this.RecurDuration; nIndex += this.RecurInterval)
					{
						nextRecurrentDate = ret.AddMinutes(this.RecurInterval);
						if (nextRecurrentDate < dateExtent)
							ret = nextRecurrentDate;
					}
				}
			}
			
			return ret;
		}
	}
	
	/// <summary>
	/// Typed wrapper that only lets SWDTrigger items into the list.
	/// </summary>
	public class SWDTriggerCollection : System.Collections.CollectionBase
	{
        public SWDTriggerCollection()
		{
		}

		public int Add(SWDTrigger Item)
		{
			return List.Add(Item);
		}

		public bool Contains(SWDTrigger Value)
		{
			return List.Contains(Value);
		}

		public int IndexOf(SWDTrigger Value)
		{
			return List.IndexOf(Value);
		}

		public void Insert(int Index, SWDTrigger Value)
		{
			List.Insert(Index, Value);
		}
 
		public void Remove(SWDTrigger Value)
		{
			List.Remove(Value);
		}	
	
		/// <summary>
		/// Gets or sets SWDTrigger at the specified index.
		/// </summary>
		public SWDTrigger this[int Index]
		{
			get
			{
				return (SWDTrigger) List[Index];
			}
			set
			{
				List[Index] = value;
			}
		}
	}

}
