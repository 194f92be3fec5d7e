using System;
using System.Collections;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// The context menu of the item whose guid is the key, built from the request URL's parameters.
	/// </summary>
	public class ItemContextMenuFactory : MarshalByRefObject, IContextMenuFactory
	{
		public virtual ContextMenu GetContextMenu(string strUrl, string strKey, string strData, Guid pageGuid, HttpStateArgs httpStateArgs)
		{
			Guid itemGuid = new Guid(strKey);
			IItemPresentation item;
			if (!Item.TryGetItem(itemGuid, out item))
				return null;

			Hashtable args = Brareza.Common.UIUtilities.ConstructUrlParamHashtable(strUrl);
			args["ItemGuid"] = itemGuid;
			args["PageGuid"] = pageGuid;
			if (httpStateArgs != null)
				args["BrowserSupportLevel"] = httpStateArgs.BrowserLevel;
			return item.GetCurrentContextMenu(args);
		}
	}
}
