/*
 * A row type for one occurrence of a scheduled item. Columns 0 to 4 hold its own Guid, the
 * SourceItemGuid, the start and end times and an int Status.
 * spCalendarSelectOccurrencesForScheduledItem returns rows of this type.
 */
using System;

using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public class ScheduledItemOccurrenceDataSetRow
    {
        [ ColumnNumber( 0 ) ]
        public Guid Guid;
        [ ColumnNumber( 1 ) ]
        public Guid SourceItemGuid;
        [ ColumnNumber( 2 ) ]
        public DateTime StartTime;
        [ ColumnNumber( 3 ) ]
        public DateTime EndTime;
        [ ColumnNumber( 4 ) ]
        public int Status;
    }
}
