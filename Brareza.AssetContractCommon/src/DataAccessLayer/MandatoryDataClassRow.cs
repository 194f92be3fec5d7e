/*
 * Row shape whose two public fields are bound by position through ColumnNumber attributes: column
 * 0 to a Guid and column 1 to a name string.
 */
using System;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;
using Brareza.Database.DataAccessLayer;
using Brareza.Common;
using Brareza.NS.Security;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    public class MandatoryDataClassRow
    {
        [ColumnNumber(0)]
        public Guid dataclassguid;
        [ColumnNumber(1)]
        public String Name;
    }
}
