/*
 * Row shape holding one Guid taken from column 0 of a result set.
 */
using System;

using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer
{
    public class ScopeCollectionsScopeSet
    {
        [ColumnNumberAttribute(0)]
        public Guid Guid;
    }
}
