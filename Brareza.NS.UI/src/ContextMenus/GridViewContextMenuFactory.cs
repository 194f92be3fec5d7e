/*
 * Builds the right-click menu for grid view rows. The grid's service data is found by the strData
 * key, first in the per-page session cache and then in the global cache. strKey holds either one
 * row index or a comma-separated list. A single row gets the grid's own entries, followed by that
 * row's item menu when the row maps to an item. Several rows get the shared item-actions menu,
 * built for the item guids of every listed row.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.ViewControls;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.Common;

namespace Brareza.NS.UI.ContextMenus
{
	/// <summary>
	/// Summary description for ContextMenuFactory.
	/// </summary>
	[Guid("206A5140-D662-4CA7-80CB-8308161DA00D")]
	[Obsolete("6.0 reporting will be removed at some future point.")]
	public class GridViewContextMenuFactory : MarshalByRefObject, IContextMenuFactory
	{
		public static readonly Guid GridViewContextMenuGuid = new Guid("{B0EE4BD7-6D61-4d2a-AD88-7561638730CD}");

		#region IContextMenuFactory Members

		public virtual ContextMenu GetContextMenu(string strUrl, string strKey, string strData, Guid pageGuid, HttpStateArgs httpStateArgs)
		{
			ContextMenu retContextMenu = null;
			if (strData == null)
				return retContextMenu;
			
			GridViewCtrl.ServiceData gridServiceData = null;

			// Any failure reading the session cache is swallowed so that the global cache can
			// still be tried.
			try
			{
				ReportCacheImp sessionCache = new ReportCacheImp(pageGuid, httpStateArgs.strSessionID);
				
				gridServiceData = (GridViewCtrl.ServiceData) sessionCache[strData];
			}
			catch (Exception)
			{
			}

			if (gridServiceData == null)
			{
				GlobalCacheImp globalCache = new GlobalCacheImp(pageGuid, httpStateArgs.strSessionID);
				gridServiceData = (GridViewCtrl.ServiceData) globalCache[strData];
			}

			if (gridServiceData == null)
				return null; // Fail

			// For example, "3" splits into one entry and takes the single-item branch, while "3,7"
			// splits into two and takes the multi-item branch. Each entry is a view index that
			// ViewToDataSet turns into a data set row.
			string[] strKeySplit = strKey.Split(',');

			// Single Item Menu
			if (1 == strKeySplit.Length)
			{
				int itemKey = Convert.ToInt32(strKey);
				int dataSetKey = gridServiceData.ViewToDataSet(itemKey);
				
				string[] strItems;
				string[] strActions;
				string[] strTargets;
				string[] strRoleItemActions;
				// The four out arrays are read in parallel by index below, with strItems setting
				// how many entries are made.
				gridServiceData.GetContextMenu(new Uri(strUrl, true), dataSetKey, out strItems, out strActions, out strTargets, out strRoleItemActions);

				retContextMenu = new ContextMenu(GridViewContextMenuGuid, "GridView", true);
				for ( int x = 0; x < strItems.Length ; x++ )
				{
					// Each target string must name a ContextMenuItemTarget member, or Enum.Parse
					// throws.
					retContextMenu.Items.Add(
						new ContextMenuItem(Guid.NewGuid(),
						strItems[x],
						strActions[x],
						(ContextMenuItemTarget)Enum.Parse(typeof(ContextMenuItemTarget), strTargets[x]),
						true,
						strRoleItemActions[x]));
				}
			
				// add item-specific actions/reports
				Guid itemGuid = gridServiceData.GetItemGuidFromSelectedRow(dataSetKey);
				if (Guid.Empty != itemGuid)
				{
					ItemContextMenuFactory itemContextMenuFactory = new ItemContextMenuFactory();
					ContextMenu itemContextMenu = itemContextMenuFactory.GetContextMenu(strUrl, itemGuid.ToString(), string.Empty, pageGuid, httpStateArgs);
					if (null != itemContextMenu && 0 < itemContextMenu.Items.Count)
					{
						// The separator is told whether grid entries already precede the item
						// entries that follow it.
						retContextMenu.Items.Add(ContextMenuItem.CreateSeparator(0 < retContextMenu.Items.Count));
						retContextMenu.Items.Add(itemContextMenu.Items);

						// This return and the one at the end hand back the same menu; when the
						// item has no entries, the grid entries stand alone.
						return retContextMenu;
					}
				}
			}
			// Multi Item Menu
			else
			{
				GuidCollection collGuidItems = new GuidCollection();
				
				foreach (string item in strKeySplit)
				{
					int dataSetKey = gridServiceData.ViewToDataSet(Convert.ToInt32(item));
					collGuidItems.Add(gridServiceData.GetItemGuidFromSelectedRow(dataSetKey));
				}

				retContextMenu = new ContextMenu(Brareza.NS.ItemManagement.Item.ItemActionsContextMenuGuid, "ItemActionsContextMenuGuid", true);
				Brareza.NS.ItemManagement.Item.BuildContextMenuForItemActions(collGuidItems, retContextMenu);
			}


			return retContextMenu;
		}

		#endregion
	}
}
