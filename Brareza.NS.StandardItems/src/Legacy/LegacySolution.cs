using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Product;

namespace Brareza.NS.StandardItems.Legacy
{
	/// <summary>
  /// Integration legacy 5.5 solutions.
	/// </summary>
	[Guid("1CFF3E32-30CE-4e3d-AF86-96B183D9EC3F")]
  [Obsolete("5_5 solutions are no longer supported.")]
	public class LegacySolution : Solution, IItemPresentation, ILegacyItem
	{
        /// <summary>
		/// Override which page is used to show this item.
		/// </summary>
		protected override string OnGetBaseUrl( System.Collections.Hashtable args )
		{
			// Legacy solutions always open this fixed admin page, whatever arguments are passed,
			// instead of the page the base Solution class would use.
			return "/Brareza/NS/Admin/Legacy/LegacySolution.aspx";
		} // OnGetBaseUrl
	} // class LegacySolution
} // namespace Brareza.NS.StandardItems.Legacy
