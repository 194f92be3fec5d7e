/*
 * A row type that holds a parent Guid and a child Guid, in columns 0 and 1.
 * spCalendarSelectPeriodEventRelationships returns rows of this type.
 */
using System;

using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public class ParentChildGuidDataSetRow
    {
        [ ColumnNumber( 0 ) ]
        public Guid ParentItemGuid;
        [ ColumnNumber( 1 ) ]
        public Guid ChildItemGuid;
    }
}
