using System;
using System.Collections;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement
{
    /// <summary>
    /// Represents the software management solution.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.GuidAttribute("28ecedfd-782e-467c-ad22-25aaf966459e")]
    public class SoftwareManagementSolution : NS.StandardItems.Product.Solution
    {
        /// <summary>
        /// The image for the solution tree node.
        /// </summary>
        protected override string OnGetTreeNodeImage(NS.ItemManagement.TreeNodeImage treeNodeImage)
        {
            // The same image path is returned whatever treeNodeImage state is asked for.
            return "/Brareza/images/icn20Tasks.gif";
        }

        /// <summary>
        /// Gets the base url for the solution.
        /// </summary>
        protected override string OnGetBaseUrl(Hashtable args)
        {
            return ("/Brareza/SoftwareManagement/Default.aspx");
        }

        /// <summary>
        /// Returns the singleton for this product.
        /// </summary>
        public static SoftwareManagementSolution Solution
        {
            get
            {
                // Looks the product up by its fixed guid on every call, and casts the result to
                // this type, so an item of another type there throws InvalidCastException.
                return (SoftwareManagementSolution)NS.ItemManagement.Item.GetItem(Guids.Product);
            }
        }
    }
}
