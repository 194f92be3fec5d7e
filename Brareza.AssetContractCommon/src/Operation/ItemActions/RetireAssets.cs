/*
 * Retires a selection of assets through the shared asset-state routine and checks that the caller
 * may write to them. CommitChanges takes the selected asset Guids and four removal flags from the
 * caller. It forwards them, with the retired fixed-asset state Guid, to
 * AssetStateItemActionsCommon.CommitChangesInternal, and returns that routine's result and status
 * messages unchanged. CheckSecurity runs the permission check on the same asset set on its own.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.WebControls;

using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.Parameters;

using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.NS.Utilities;

using Brareza.NS.UI.DataProviders;
using Brareza.Common;
using Brareza.NS.Security;

using Brareza.AssetContractCommon.Utilities;
using System.Collections.Generic;

namespace Brareza.AssetContractCommon.Operation.ItemActions
{
    #region RetireAssets ItemAction

    /// <summary>
    /// This ItemAction processes a selection of assets and changes their Status to Fixed asset state Retired
    /// </summary>

    [Guid("A017928A-D09E-4ee2-9C27-CD9896A2EB28")]
    public class RetireAssets
    {

        /// <summary>
        /// The caller supplies only the removal flags. Every other parameter of the shared routine
        /// is given DateTime.MinValue, double.NaN, string.Empty or false.
        /// AssetConstants.constFixedAssetStateGuidRetired is passed in the state position. The
        /// argument order has to match CommitChangesInternal's signature exactly, because several
        /// adjacent parameters share a type.
        /// </summary>
        public static bool CommitChanges(GuidCollection Assets,
            bool RemoveAttachedAsset, bool RemoveOwner,
              bool RemoveCostCenter, bool RemoveLocation,
            out List<StatusMsg> Msgs)
        {
            return AssetStateItemActionsCommon.CommitChangesInternal(
                    Assets,
                    DateTime.MinValue,
                    double.NaN,
                    string.Empty,
                    string.Empty,
                    false,
                    DateTime.MinValue,
                    DateTime.MinValue,
                    DateTime.MinValue,
                    string.Empty,
                    string.Empty,
                    DateTime.MinValue,
                    string.Empty,
                    RemoveAttachedAsset,
                    RemoveOwner,
                    RemoveCostCenter,
                    RemoveLocation,
                    AssetConstants.constFixedAssetStateGuidRetired,
                    out Msgs
                );

        }

        /// <summary>
        /// One static instance serves all calls. Keys are looked up in the resources tied to the
        /// RetireAssets type, including the Unauthorisedmsg text used by CheckSecurity.
        /// </summary>
        protected static RetireAssetsStrs resMgr = new RetireAssetsStrs();

        [Guid("3c72fb89-4364-4f4a-8da7-1da17c829807")]
        protected class RetireAssetsStrs : BrarezaResourceManager
        {
            public string DSRESULTCOUNTMSG4
            {
                get { return GetString("dsresultcountmsg4"); }
            }

            public string DSERRORLINEMSG2
            {
                get { return GetString("dserrorlinemsg2"); }
            }

            public string DSERRORINFOMSG1
            {
                get { return GetString("dserrorinfomsg1"); }
            }

            public string DSHEADINGSINGLE1
            {
                get { return GetString("dsheadingsingle1"); }
            }

            public string DSRESULTCOUNTMSG3
            {
                get { return GetString("dsresultcountmsg3"); }
            }

            public RetireAssetsStrs() : base(typeof (RetireAssets))
            {
            }
        }

        /// <summary>
        /// The removal flags are accepted but play no part in the check. Only Write permission on
        /// the asset Guids for the given roles is tested. Failure throws PermissionViolation, and
        /// success returns true, so the method never returns false.
        /// </summary>
        public static bool CheckSecurity(GuidCollection Assets,
            bool RemoveAttachedAsset, bool RemoveOwner,
            bool RemoveCostCenter, bool RemoveLocation,
            IList<string> UserRoles)
        {
            if (!SecurityHelper.CheckPermission(Assets, SecurityPermissionConstant.Write, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }
            return true;
        }

    }
    #endregion
}
