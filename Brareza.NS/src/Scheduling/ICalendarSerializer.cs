using System;

using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for ICalendarSerializer.
	/// </summary>
	public interface ICalendarSerializer : IItem
	{
		/// <summary>
		/// The item types this serializer handles.
		/// </summary>
		GuidCollection ItemTypeGuids
		{
			get;
		}

		/// <summary>
		/// Should be "Project" or "Report"
		/// </summary>
		String ImportedItemGroupDisplayName
		{
			get;
		}

		/// <summary>
		/// Should be "Projects" or "Reports"
		/// </summary>
		String ImportedItemGroupDisplayNamePlural
		{
			get;
		}

		/// <summary>
		/// Set to 0 or 1
		/// </summary>
		int Importance
		{
			get;
		}

		String ScheduledItemTypeName
		{
			get;
		}

		String HtmlColorCode
		{
			get;
		}

		// Called whenever an update occurs, after the fact, on one of our items
		void UpdateSingleItem( Brareza.NS.ItemManagement.Item sourceItem );
		/// <summary>
		/// Removes the calendar entries for one item. UpdateAll rebuilds them for every item.
		/// </summary>
		void DeleteSingleItem( Guid sourceItemGuid );
		void UpdateAll();

		/// <summary>
		/// failOnError chooses whether an error stops the rebuild.
		/// </summary>
		void UpdateAll( bool failOnError );
		
	}
}
