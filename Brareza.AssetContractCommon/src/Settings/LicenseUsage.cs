using System;
using System.Runtime.InteropServices;
using System.Collections;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Settings;

namespace Brareza.AssetContractCommon.Settings
{
    /// <summary>
    /// This object extends ManagementItem.  A custom URL is defined for GetUrl function
    /// </summary>
    [Serializable]
    [Guid("21d0d098-fccc-4602-8d51-868881c4b5c9")]
    public class LicenseUsage : ManagementItem, IItemPresentation
    {
        #region Overridden ItemManagement.Item Members

        /// <summary>
        /// Specialize this function 
        /// </summary>
        /// <param name="args">Hashtable of parameters.</param>
        /// <returns>URL to the license usage page</returns>
        public override string GetUrl(Hashtable args)
        {
            // The licence usage page is reused with isConfig=1, and the solution is taken from
            // ProductGuid.
            string url = GeneralConstants.constUrlLicenseExceededPage;
            return url + "?SolutionGuid=" + this.ProductGuid + "&ItemGuid=" + this.Guid.ToString() + "&isConfig=1"; ;
        }
        #endregion

        #region IItemPresentation Members

        /// <summary>
        /// Gets the tree node image.
        /// </summary>
        /// <param name="image">The tree node image.</param>
        /// <returns></returns>
        string IItemPresentation.GetTreeNodeImage(TreeNodeImage image)
        {
            // The same icon is used for every tree node state.
            return AssetContractCommon.AssetContractCommonConstants.ImageURL + "cmdb_settings16.png";
        }
        #endregion
    }
}
