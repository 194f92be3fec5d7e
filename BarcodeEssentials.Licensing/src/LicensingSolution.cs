/*
 * Licensing solution item with a fixed tree icon and landing page, plus a static accessor that
 * fetches the product item by its GUID.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Product;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;

namespace BarcodeEssentials.Licensing
{
    [Serializable]
    [Guid("5a74ab1d-ccc8-4a02-8c65-d9c395edffea")]
    public class LicensingSolution : Solution, IItemPresentation
    {
        public static LicensingSolution Solution
        {
            get
            {
                // Looked up on every read, not cached; the cast throws if the item found is
                // another type.
                return (LicensingSolution)Item.GetItem(Constants.Guids.Product);
            }
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/images/icn20Tasks.gif";
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {   
            return "/Brareza/Licensing/Default.aspx";
        }
    }
}
