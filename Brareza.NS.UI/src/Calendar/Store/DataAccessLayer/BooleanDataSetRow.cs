/*
 * A row type with one bool field, read from result column 0 as its ColumnNumber attribute marks.
 */
using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public class BooleanDataSetRow
    {
        [ ColumnNumber( 0 ) ]
        public bool Value;
    }
}
