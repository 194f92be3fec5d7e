/*
 * Extends the generic item action URL. When exactly one item is targeted, it appends "ItemGuid="
 * plus that Guid to the base URL, unless IndexOf finds that text at index one or later.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.ItemActions;

namespace Brareza.AssetContractCommon.ItemActions
{
    #region GenericItemActionEx

    [Serializable]
    [Guid("EE09F49F-F502-4c65-A3AC-ACFB1AED12F8")]
    public class GenericItemActionEx : GenericItemAction
    {
        public override string GetItemActionUrl(GuidCollection ItemGuids)
        {
            string sArg = string.Empty;
            string url = string.Empty;

            url = base.GetItemActionUrl(ItemGuids);

            // With zero or several items the base URL is returned unchanged.
            if (ItemGuids.Count == 1)
            {                
                
                sArg = @"ItemGuid=" + ItemGuids[0].ToString();

                if (url.IndexOf(sArg) < 1)                    
                {
                    url += sArg;
                }                

            }  

            return url;
                        
        }

    }

    #endregion
}
