/*
 * Presentation folder whose base URL is always the generic item list view page. OnGetBaseUrl also
 * writes this folder's GUID as a string into args under "ItemGuid", so the identifier travels in
 * the caller's argument table rather than in the returned URL.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.Security;
using Brareza.NS.Logging;

using Brareza.AssetContractCommon.FolderDefinitions;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.FolderDefinitions
{
    [Serializable]
		[Guid("5C204698-ABC4-49BB-A136-E3752527ABBE")]
		public class AssetContractPresentationFolder : PresentationFolder
    {
        #region PresentationFolder implementation
        protected override string OnGetBaseUrl(Hashtable args)
        {
            string url = "/Brareza/NS/ItemListView.aspx";
            args["ItemGuid"] = this.Guid.ToString();
            return url;
        }
        #endregion
    }
}
