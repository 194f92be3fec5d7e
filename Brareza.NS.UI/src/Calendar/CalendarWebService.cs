using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Services;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.UI.Calendar.Store;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Calendar
{
	/// <summary>
	/// Provides calendar data.
	/// </summary>
	[Guid("103F0CA3-5FE6-4e64-A646-446B69F5D04B")]
	[WebService( Namespace="http://xmlservices.example/XmlWebServices", Description="Calendar Web Service")]
	public class CalendarWebService : WebService
	{
		private BrarezaResourceManager m_resMgr = null;

		/* 
		 * Required by the ASP.NET Web Services Designer, but not presently in use. If this is
		 * ever implemented, it should be moved to it's own file.
		 */
		private IContainer components = null;

		#region Constructors

		/// <summary>
		/// Instantiates a new <see cref="CalendarWebService"/>.
		/// </summary>
		public CalendarWebService()
		{
			InitializeComponent();
		}

		#endregion

		#region Web Services

		/// <summary>
		/// Internal support method for handling dependencies, not yet in use.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Releases the components used by this service.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns a collection containing <see cref="ScheduledItem"/> objects.
		/// </summary>
		/// <param name="filterBy">A string containing an integer that corresponds to a <see cref="CalendarFilterByType"/>.</param>
		/// <param name="filterByText">A string containing the string to filter by. The exact use of this will depend on the <see param="filterBy"/> value.</param>
		/// <param name="itemTypeGuidsString">A comma-seperated list of item guids.</param>
		/// <param name="frequencyThresholdMinutes">An integer containing the minimum number of minutes defining what will be considered a distinct instance of a frequent schedule.</param>
		/// <param name="startTime">The <see cref="DateTime"/> at which to begin looking for scheduled items.</param>
		/// <param name="endTime">The <see cref="DateTime"/> at which to stop looking for scheduled items.</param>
		/// <param name="parentItemGuid">The <see cref="Guid"/> for the <see cref="Brareza.NS.ItemManagement.IItem"/> that is to be treated as the parent of the items.  Passing <see cref="Guid.Empty"/> prevents the filter.</param>
		[WebMethod( EnableSession=false )]
		public ScheduledItemResultSet GetCalendarScheduledItemsByDateRange(
			string filterBy,
			string filterByText,
			string itemTypeGuidsString,
			int frequencyThresholdMinutes,
			DateTime startTime,
			DateTime endTime,
			Guid parentItemGuid )
		{
			ScheduledItemResultSet rs;

			// Every failure in this block, including the argument checks below, is logged and
			// turned into a SOAP fault, so callers never see a bare ArgumentException.
			try
			{
				if (filterBy == null)
					throw new ArgumentNullException("filterBy");
				if (filterByText == null)
					throw new ArgumentNullException("filterByText");
				if (itemTypeGuidsString == null)
					throw new ArgumentNullException("itemTypeGuidsString");

				CalendarStore store = CalendarStore.GetInstance();

				GuidCollection itemGuids = StringToGuidCollection(itemTypeGuidsString);

				CalendarFilterByType filterByType;
				try
				{
					// A non-numeric filterBy fails here and is rethrown as ArgumentException. A
					// number outside the enum still casts without error and is passed on as is.
					filterByType = (CalendarFilterByType)Convert.ToInt32(filterBy);
				}
				catch (Exception ex)
				{
					throw new ArgumentException("filterBy", ex);
				}


				rs = store.GetScheduledItemsByDateRange(
					filterByType, 
					filterByText, 
					itemGuids,
					new TimeSpan(0, frequencyThresholdMinutes, 0),
					startTime,
					endTime,
					parentItemGuid);

			}
			catch (Exception ex)
			{
				EventLog.ReportError("Error: " + ex.ToString() +" "+ ex.StackTrace);

				BrireRenSoapException.Throw(
					"GeneralFailure", 
					ex.Message, 
					Context.Request.Url.AbsoluteUri, 
					ex );

				// This line is not reached when the Throw call raises the fault. It only satisfies
				// the compiler's need for a return on this path.
				return null;
			}

			return rs;
		}

		/// <summary>
		/// Parses a comma-separated list into GUIDs, keeping order and duplicates. An empty string
		/// is not a valid GUID, so it throws rather than returning an empty collection.
		/// </summary>
		private GuidCollection StringToGuidCollection(string str)
		{
			if (str == null)
				throw new ArgumentNullException("str");

			List<String> strArray = new List<String>();
			if (str.Contains(","))
			{
				// Split does not trim, so a space after a comma reaches the Guid constructor.
				// Empty entries from ",," or a trailing comma fail the parse.
				strArray.AddRange(str.Split(','));
			}
			else
			{
				strArray.Add(str);
			}

			GuidCollection guidCollection = new GuidCollection();
			foreach (string str2 in strArray)
			{
				Guid guid;
				try
				{
					guid = new Guid(str2);
				}
				catch (Exception exception)
				{
					// One bad entry rejects the whole list. No partial collection is returned.
					throw new ArgumentException(
						String.Format( "{0} is not a valid Guid string.", str2),
						exception );
				}
				guidCollection.Add(guid);
			}

			return guidCollection;
		}

		#endregion

		#region Private methods

		private BrarezaResourceManager ResMgr
		{
			get
			{
				// The lock makes the lazy creation of the resource manager happen once, even if
				// several threads use the same instance.
				lock( this )
				{
					if( m_resMgr == null )
						m_resMgr = new BrarezaResourceManager( System.Reflection.MethodBase.GetCurrentMethod().ReflectedType );
				}

				return m_resMgr;
			}
		}

		#endregion
	}
}
