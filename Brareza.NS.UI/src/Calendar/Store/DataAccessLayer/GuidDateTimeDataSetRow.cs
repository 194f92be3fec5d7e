/*
 * A row type that pairs a Guid in column 0 with a DateTime in column 1.
 * spCalendarSelectScheduledItemsByLastUpdateTime returns rows of this type.
 */
using System;

using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public class GuidDateTimeDataSetRow
    {
        [ ColumnNumber( 0 ) ]
        public Guid Guid;
        [ ColumnNumber( 1 ) ]
        public DateTime DateTime;
    }
}
