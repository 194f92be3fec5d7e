/*
 * A row type for spCalendarGetOccurrenceTimeExtents, holding the earliest and latest occurrence
 * times from columns 0 and 1. Each field also carries a ColumnNull attribute whose argument is the
 * text DateTime.MinValue.
 */
using System;

using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public class OccurrenceDataExtentsDataSetRow
    {
        [ ColumnNumber( 0 ), ColumnNull( "DateTime.MinValue" ) ]
        public DateTime EarliestOccurrence;
        [ ColumnNumber( 1 ), ColumnNull( "DateTime.MinValue" ) ]
        public DateTime LatestOccurrence;
    }
}
