/*
 * Abstract data access contract with three queries. Each takes a resource type guid and returns a
 * list of MandatoryDataClassRow, pairing a data class guid with its name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.Common;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    /// <summary>
    /// All members are abstract, so a concrete subclass must supply all three before it can be
    /// instantiated.
    /// </summary>
    public abstract class ResourceDetailsEditCtrlDAL : DataAccessLayer<ResourceDetailsEditCtrlDAL>
    {
        public abstract List<MandatoryDataClassRow> spCMDB_GetDataClassItemReference(Guid ResourceTypeGuid);

        public abstract List<MandatoryDataClassRow> spCMDB_GetDataClassForeignKeys(Guid ResourceTypeGuid);

        public abstract List<MandatoryDataClassRow> spCMDB_GetResourceTypeDataClassWithNotNullColumns(Guid ResourceTypeGuid);
    }
}
