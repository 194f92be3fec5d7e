/*
 * Scheduling types: a day-of-week flag set with one bit per day, and a daily trigger that stores
 * its repeat interval in days.
 */
using System;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.SessionState;
using System.Xml.Serialization;
using System.Security.Cryptography;
 
namespace Brareza.Diagnostics.Support.TaskScheduler
{
	[Flags]
	public enum DaysOfTheWeek : short
	{
		/// <summary>
		/// Days combine by OR, so Monday|Friday is 0x0022.
		/// </summary>
		Sunday		= 0x0001,
		Monday		= 0x0002,
		Tuesday	= 0x0004,
		Wednesday	= 0x0008,
		Thursday	= 0x0010,
		Friday		= 0x0020,
		Saturday	= 0x0040
	}
 
	internal struct Daily
	{
		public ushort DaysInterval;
	}
}
