/*
 * Returns a ContextMenu for the given URL, key, data, page Guid and HttpStateArgs.
 */
using System;

namespace Brareza.NS.ItemManagement
{
	public interface IContextMenuFactory
	{
		/// <exclude />
		ContextMenu GetContextMenu(string strUrl, string strKey, string strData, Guid pageGuid, HttpStateArgs httpStateArgs);
	}
}
