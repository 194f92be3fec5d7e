/*
 * A row type holding a single Guid from column 0. StoreDal returns it for resource, resource
 * target and search queries.
 */
using System;

using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public class GuidDataSetRow
    {
        [ ColumnNumber( 0 ) ]
        public Guid Guid;
    }
}
