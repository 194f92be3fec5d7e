/*
 * Declares the stored-procedure calls for the asset contract utilities as abstract members on a
 * DataAccessLayer base. It also declares row classes whose fields are filled from result columns
 * by position through ColumnNumberAttribute.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Brareza.Database.DataAccessLayer;

namespace Brareza.AssetContractCommon.Utilities.DataAccessLayer
{
    #region DAL class

    /// <summary>
    /// AssetContract's Data Access Layer.
    /// 
    /// It provides access to a variety of stored procedures used by against
    /// the Brareza database.
    /// </summary>
    public abstract class UtilitiesDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<UtilitiesDAL>
    {
        public abstract Brareza.Common.GuidCollection spCMDB_GetInheritedResTypesByBaseType(System.Guid BaseResourceTypeGuid);

        /// <summary>
        /// There are two overloads, one of which takes a culture name. Both return rows of resource
        /// type name and GUID.
        /// </summary>
        public abstract TypedRecordset<CiResTypeRow> spp_CMDB_GetCiTypes(string culture);
        public abstract TypedRecordset<CiResTypeRow> spp_CMDB_GetCiTypes();


        /// <summary>
        /// The next tag counter comes back through an out parameter rather than a return value.
        /// </summary>
        public abstract void spGetAssetTagCounter(out System.Int32 NextCounter);

        public abstract TypedRecordset<DCModifiedTimeRow> spCMDB_GetDataClassModifiedTimes(System.Guid ResourceGuid);

        public abstract System.Collections.Generic.List<System.Guid> spCMDB_GetResTypeDataClassBelongsTo(System.Guid DataClassGuid);

        public abstract void spCMDB_DeleteItemReferencesForItem(System.Guid ItemGuid);

        public abstract System.Collections.Generic.List<System.Guid> spCMDB_GetItemReferenceParentGuids( System.Guid ChildItemGuid );

    }

    #endregion

    public class CiResTypeRow
    {
        #region fields
        /// <summary>
        /// Column numbers must match the procedure's result order, with the name in column 0 and
        /// the GUID in column 1.
        /// </summary>
        [Brareza.Database.DataAccessLayer.Attributes.ColumnNumberAttribute(0)]
        public string ResourceTypeName;
        [Brareza.Database.DataAccessLayer.Attributes.ColumnNumberAttribute(1)]
        public Guid ResourceTypeGuid;
        #endregion
    }
    public class DCModifiedTimeRow
    {
        #region fields
        [Brareza.Database.DataAccessLayer.Attributes.ColumnNumberAttribute(0)]
        public Guid InventoryClassGuid;
        [Brareza.Database.DataAccessLayer.Attributes.ColumnNumberAttribute(1)]
        public DateTime ModifiedDate;
        /// <summary>
        /// This field is nullable so a row with no last-changed date still maps, unlike
        /// ModifiedDate.
        /// </summary>
        [Brareza.Database.DataAccessLayer.Attributes.ColumnNumberAttribute(2)]
        public DateTime? DataLastChangedDate;
        #endregion
    }

}
