using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using System.Collections;
using System.Resources;
using System.Security.Principal;

using Brareza.Common;
using Brareza.Common.UI;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;

using Item = Brareza.NS.ItemManagement.Item;
using DataGridItem = System.Web.UI.WebControls.DataGridItem;

using Brareza.Common.UI;
using Brareza.NS.Exceptions;
using Brareza.NS.UI;
using Brareza.AssetContractCommon.Utilities;

namespace Brareza.AssetContractCommon.Operation.ItemActions
{
    /// <summary>
    /// This class provides the actions for the user menu to dispose of assets.
    /// </summary>
    [Guid("4a0c95b0-fdd3-4be6-bc87-5114bbc0e39d")]
    public class DisposeOfAssets
    {
        static private BrarezaResourceManager resMgr = new BrarezaResourceManager(typeof(DisposeOfAssets));

        #region Public Methods

        /// <summary>
        /// This function is invoked by the Dispose of Assets page to apply
        /// the Dispose of Assets action when the user commits the action.
        /// </summary>
        /// <param name="Assets">List of guids of the Assets</param>
        /// <param name="DisposalDate">Disposal Date.</param>
        /// <param name="CashFromDisposal">Cash received from sale of assets.</param>
        /// <param name="DisposalReason">Reason for disposal.</param>
        /// <param name="RemoveAttachedAsset">Whether to remove the attach asset.</param>
        /// <param name="RemoveOwner">Whether to remove the related owners.</param>
        /// <param name="RemoveCostCenter">Whether to remove the related cost centers.</param>
        /// <param name="RemoveLocation">Whether to remove the related locations.</param>
        /// <param name="Msgs">Returns the status message list</param>
        /// <returns>True if all asset state changes ran successfully.</returns>
        public static bool CommitChanges(
            GuidCollection Assets,
            DateTime DisposalDate,
            Double CashFromDisposal,
            string DisposalReason,
            bool RemoveAttachedAsset,
            bool RemoveOwner,
            bool RemoveCostCenter,
            bool RemoveLocation,
            out List<StatusMsg> Msgs)
        {
            // Disposal supplies only its own fields; the unused ones go as null, false or
            // DateTime.MinValue, and the target state is always Disposed.
            return AssetStateItemActionsCommon.CommitChangesInternal(
                Assets,
                DisposalDate,
                CashFromDisposal,
                DisposalReason,
                null,
                false,
                DateTime.MinValue,
                DateTime.MinValue,
                DateTime.MinValue,
                null,
                null,
                DateTime.MinValue,
                null,
                RemoveAttachedAsset,
                RemoveOwner,
                RemoveCostCenter,
                RemoveLocation,
                AssetConstants.constFixedAssetStateGuidDisposed,
                out Msgs);
        }
        /// <summary>
        /// This function is invoked by the Transactional Page
        /// Used to ensure that executing user has the write permission on all assets specified
        /// </summary>
        /// <param name="Assets">Assets to be checked</param>
        /// <param name="DisposalDate">The disposal date.</param>
        /// <param name="CashFromDisposal">The cash from disposal.</param>
        /// <param name="DisposalReason">The disposal reason.</param>
        /// <param name="RemoveAttachedAsset">if set to <c>true</c> remove attached asset.</param>
        /// <param name="RemoveOwner">if set to <c>true</c> remove owner.</param>
        /// <param name="RemoveCostCenter">if set to <c>true</c> remove cost center.</param>
        /// <param name="RemoveLocation">if set to <c>true</c> remove location.</param>
        /// <param name="UserRoles">User roles</param>
        /// <returns>True if checks pass</returns>
        public static bool CheckSecurity(
            GuidCollection Assets,
            DateTime DisposalDate,
            Double CashFromDisposal,
            string DisposalReason,
            bool RemoveAttachedAsset,
            bool RemoveOwner,
            bool RemoveCostCenter,
            bool RemoveLocation,
            IList<string> UserRoles)
        {
            // One missing Write permission on any asset rejects the whole request with an
            // exception instead of returning false, so the method never returns false.
            if (!SecurityHelper.CheckPermission(Assets, SecurityPermissionConstant.Write, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }
            return true;
        }
        #endregion
    }
}
