using System;
using System.Collections;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// What the console's request arguments tell about the browser showing an item.
	/// </summary>
	public static class ItemPresentationHelper
	{
		/// <summary>
		/// False only when the console marked the browser as down-level (argument BrowserSupportLevel).
		/// </summary>
		public static bool IsFullSupportBrowser(Hashtable args)
		{
			object level = args != null ? args["BrowserSupportLevel"] : null;
			return level == null || !string.Equals(level.ToString(), "DownLevel", StringComparison.OrdinalIgnoreCase);
		}
	}
}
