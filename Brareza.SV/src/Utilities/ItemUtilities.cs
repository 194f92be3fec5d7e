using System;
using System.Xml;

using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.SoftwareDelivery;

namespace Brareza.SV.Utilities
{
	/// <summary>
	/// This is a helper class that provides some utility functions not
	/// native to the Client Management Suite 6.0.
	/// </summary>
	public class ItemUtilities
	{
		/// <summary>
		/// This is a private constructor. This ensures that this class
		/// can never be instantiated. ie this is a class with all Static functions
		/// </summary>
		private ItemUtilities(){}

		#region connector stuff

		/// <summary>
		/// This function tickles all machines in the collection specified if
		/// there are any. It does the requisite checks to see if the members
		/// are of type Resource Collection etc.
		/// </summary>
		public static void TickleCollections( ItemReferenceCollection collMachines )
		{
			foreach ( ItemReference collRef in collMachines )
			{
				// Only references whose hint matches the collection hint, compared
				// case-insensitively, are tickled. Any other reference in the set is skipped
				// without an error.
				if ( collRef.Hint.ToLower() == AdvertisementItem.CollectionReferenceHint.ToLower() )
					ClientConnector.TickleCollection( collRef.ChildItemGuid );
			}
		}

		/// <summary>
		/// This function Wakes the Machines in the collection specified if
		/// they have WOL support. It does all the requisite checks to make
		/// sure they are of type Resource Collection etc.
		/// </summary>
		public static void WOLCollections( ItemReferenceCollection collMachines )
		{
			foreach ( ItemReference collRef in collMachines )
			{
				// Same hint filter as TickleCollections, so only collection references are passed
				// to the wake-on-LAN call.
				if ( collRef.Hint.ToLower() == AdvertisementItem.CollectionReferenceHint.ToLower() )
					ClientConnector.WOLCollection( collRef.ChildItemGuid );
			}
		}
		#endregion

		/// <summary>
		/// This function parses the trigger XML of the item in question
		/// and decides if there are any triggers which are of ASAP type.
		/// </summary>
		public static bool IsTaskASAP( AdvertisementItem ad )
		{
			XmlDocument doc = new XmlDocument();
			// Malformed schedule XML is not caught here. An XmlException goes straight to the
			// caller.
			doc.LoadXml( ad.ClientScheduleXml );

			// See if there are any tasks of type "ASAP"
			XmlNodeList nodeList = doc.SelectNodes("//Trigger[@Type=-1]");

			// A single trigger with Type -1 is enough to treat the whole schedule as ASAP, even
			// when other triggers are present.
			if ( nodeList.Count == 0 )
				return false;

			return true;
		}

		/// <summary>
		/// This function returns a GuidCollection of all the machines that
		/// are in the collection pointed at by the Guid specified.
		/// It throws an exception if the Guid is of some other type from
		/// Collection 
		/// </summary>
		/// <param name="CollectionGuid">The Collection whose memebers need to be returned</param>
		/// <returns>A GuidCollection objectl containing the members</returns>
		public static GuidCollection GetCollectionMembers( Guid CollectionGuid )
		{
			IItem item = Item.GetItem( CollectionGuid );

			// Throws rather than returning an empty set, so an empty result always means a real
			// collection with no members.
			if ( item == null )
				throw new BrireRenException( string.Format("Item with guid \"{0}\" does not exist.", CollectionGuid));

			GuidCollection colGuids = new GuidCollection();

			if ( item is ResourceCollection )
			{
				ResourceCollection rCol = item as ResourceCollection;
				
				// Members are copied into a new GuidCollection, so callers never hold the
				// collection's own member list.
				foreach ( Guid resourceGuid in rCol.Members )
				{
					colGuids.Add( resourceGuid );
				}
			}
			else
				throw new BrireRenException( string.Format( "Item with guid \"{0}\" is not a collection.", CollectionGuid ) );

			return colGuids;
		}

		/// <summary>
		/// This function edits the SWD trigger to the correct target time
		/// based on the input parameters specified. When editing the trigger
		/// it also has to make sure certain cases are also adhered to, ie if 
		/// you subtract or add schedule, add the scheduled and set it to ASAP
		/// if scheduled time is in the past etc.
		/// </summary>
		public static string EditItemSchedule( string strScheduleXml, int intYearsToAdd,
			int intMonthsToAdd, double dblDaysToAdd, double dblHoursToAdd, 
			double dblMinutesToAdd, double dblSecondsToAdd, DateActionToBePerformed dtAction )
		{
			XmlDocument doc = new XmlDocument();

			XmlNodeList nodeList = null;

			try
			{
				try
				{
					doc = new XmlDocument();
					doc.LoadXml(strScheduleXml);

					nodeList = doc.SelectNodes("//Trigger");
				}
				catch(XmlException)
				{
					// Unparseable XML is handled like XML with no triggers, and the caller gets an
					// empty string in both cases.
					nodeList = null;
				}

				if((nodeList == null) || (nodeList.Count == 0))
					return string.Empty;

				foreach(XmlElement element in nodeList)
				{
					// ASAP triggers (Type -1) keep no meaningful BeginDate, so they are left
					// exactly as they are.
					if (element.GetAttribute("Type") == "-1")
						continue;

					XmlNode node = element.SelectSingleNode("BeginDate");
					
					// Throws if BeginDate is missing. The outer catch logs it and the result
					// becomes an empty string.
					DateTime dtTarget = DateTime.Parse(node.InnerText);

					if(dtAction == DateActionToBePerformed.Subtract)
					{
						intYearsToAdd = -intYearsToAdd;
						intMonthsToAdd = -intMonthsToAdd;
						dblDaysToAdd = -dblDaysToAdd;
						dblHoursToAdd = -dblHoursToAdd;
						dblMinutesToAdd = -dblMinutesToAdd;
						dblSecondsToAdd = -dblSecondsToAdd;
						dtAction = DateActionToBePerformed.Add;
					}

					// Parts are applied from largest to smallest. Jan 31 plus one month plus one
					// day gives Feb 28 (non-leap year) and then Mar 1, so the order changes the
					// result.
					if(intYearsToAdd != 0)
						dtTarget = dtTarget.AddYears(intYearsToAdd);

					if(intMonthsToAdd != 0)
						dtTarget = dtTarget.AddMonths(intMonthsToAdd);

					if(dblDaysToAdd != 0)
						dtTarget = dtTarget.AddDays(dblDaysToAdd);

					if(dblHoursToAdd != 0)
						dtTarget = dtTarget.AddHours(dblHoursToAdd);

					if(dblMinutesToAdd != 0)
						dtTarget = dtTarget.AddMinutes(dblMinutesToAdd);

					if(dblSecondsToAdd != 0)
						dtTarget = dtTarget.AddSeconds(dblSecondsToAdd);

					// A one-time trigger (Type 0) shifted into the past would never fire, so it is
					// moved to one minute from now.
					if (element.GetAttribute("Type") == "0" && (DateTime.Compare(dtTarget, DateTime.Now) < 0))
					{
						DateTime dtTemp =DateTime.Now;
						dtTarget=dtTemp.AddMinutes(1);

					}

					// Written as yyyy-MM-dd HH:mm:ss, e.g. 2009-03-05 07:04:09. Milliseconds are
					// dropped.
					string target = dtTarget.Year + "-" + DoubleDigits(dtTarget.Month) + "-" + DoubleDigits(dtTarget.Day) + " "
						+ DoubleDigits(dtTarget.Hour) + ":" + DoubleDigits(dtTarget.Minute) + ":" + DoubleDigits(dtTarget.Second);

					node.InnerText = target;
				}

				return doc.DocumentElement.OuterXml;
			}
			catch (Exception ex)
			{
				// Every failure is logged, and the caller only sees an empty string.
				EventLog.ReportError("Failed in editing item schedule: " + ex.Message, "Software Delivery");
				return string.Empty;
			}
		}

		/// <summary>
		/// This function class makes sure that a string specified has two digits if
		/// it has less than two.
		/// </summary>
		private static string DoubleDigits( int parmNumber )
		{
			// Pads single-digit values only, so 7 becomes "07" and 12 stays "12". Negative values
			// are not padded.
			string parsedString = "" + parmNumber;

			if ( parsedString.Length == 1 )
				return "0" + parsedString;

			return parsedString;
		}
	

		/// <summary>
		/// An enum that denotes whether we need to be adding or subtracting
		/// the schedule. This is used in the EditItemSchedule function
		/// </summary>
		public enum DateActionToBePerformed : int 
		{
			/// <summary>
			/// Add
			/// </summary>
			Add = 0, 

			/// <summary>
			/// Subtract
			/// </summary>
			Subtract
		}
	}
}
