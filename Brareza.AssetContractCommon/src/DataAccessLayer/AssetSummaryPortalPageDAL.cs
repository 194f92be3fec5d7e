/*
 * Declares stored-procedure calls for asset summary web parts and portal items, on a generic data
 * access base, and the row type returned by the detailed portal-item query.
 */
using System;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    public abstract class AssetSummaryPortalPageDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<AssetSummaryPortalPageDAL>
    {
        public abstract GuidCollection spCMDB_GetAssetSummaryWebPartByResourceTypeGuid(System.Guid resourcetypeguid);

        public abstract GuidCollection spCMDB_GetAssetSummaryPortalItemByResourceTypeGuid(System.Guid resourcetypeguid);

        /// <summary>
        /// Returns full rows as SummaryPortalItemInfo instead of guids only.
        /// </summary>
        public abstract List<SummaryPortalItemInfo> spCMDB_GetAssetSummaryPortalItemByResourceTypeGuidEx(System.Guid resourcetypeguid);

        public abstract GuidCollection spCMDB_GetAssetSummaryWebPart();
    }

    /// <summary>
    /// Each field is filled from the result column with the ordinal given in its attribute, so the
    /// procedure's column order must match 0 through 4.
    /// </summary>
    public class SummaryPortalItemInfo
    {
        [ColumnNumber(0)]
        public Guid PortalItemGuid;

        [ColumnNumber(1)]
        public Guid ResourceTypeGuid;

        [ColumnNumber(2)]
        public Guid MenuItemGuid;

        [ColumnNumber(3)]
        public String MenuItemName;

        [ColumnNumber(4)]
        public Int32 Depth;

    }
}
