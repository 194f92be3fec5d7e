/*
 * A row type with eight fields describing a scheduled item, numbered 0 to 7 by ColumnNumber. The
 * fields match, in order and type, the parameters of StoreDal.spCalendarInsertUpdateScheduledItem.
 * Both scheduled-item select methods in StoreDal return rows of this type.
 */
using System;

using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public class ScheduledItemDataSetRow
    {
        [ ColumnNumber( 0 ) ]
        public Guid SourceItemGuid;
        [ ColumnNumber( 1 ) ]
        public string SourceItemName;
        [ ColumnNumber( 2 ) ]
        public string ScheduleXml;
        [ ColumnNumber( 3 ) ]
        public Guid SourceItemTypeGuid;
        [ ColumnNumber( 4 ) ]
        public Guid ImporterTypeGuid;
        [ ColumnNumber( 5 ) ]
        public bool IsPeriodItem;
        [ ColumnNumber( 6 ) ]
        public int ScheduleTimeContext;
        [ ColumnNumber( 7 ) ]
        public Guid SharedScheduleGuid;
    }
}
