using System;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Common.UI;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.ViewControls;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Collection.Scoping;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.SiteServer;
using Resource = Brareza.NS.ResourceManagement.Resource;

namespace Brareza.NS.UI.ContextMenus
{			
	/// <summary>
	/// This class gets the context menu for items related to FolderView.  
	/// </summary>
    [Obsolete("This class will be made internal for the platform.")]
    [Guid("6D166AE2-0E80-4D05-8E7A-13E0365CD063")]
    public class IVLContextMenuFactory : MarshalByRefObject , IContextMenuFactory
	{		
		private IContextMenuFactory m_innerContextMenuFactory = null;

		/// <summary>Constructor </summary>
		public IVLContextMenuFactory()
		{
			SetInnerContextMenuFactory(new global::Brareza.NS.ItemManagement.ItemContextMenuFactory());
		}

		/// <summary>Overloaded constructor</summary>
		/// <param name="contextMenuFactory">
		/// Allows the user to specify the IContextMenuFactory to use 
		/// when calling GetContextMenu()
		/// </param>
		public IVLContextMenuFactory(IContextMenuFactory contextMenuFactory)
		{
			SetInnerContextMenuFactory(contextMenuFactory);
		}


		/// <summary>
		/// Retrieves the context menu factory that this instance of the IVLContextMenuFactory is using.
		/// </summary>
		/// <returns>IContextMenuFactory</returns>
		public virtual IContextMenuFactory GetInnerContextMenuFactory()
		{
			return m_innerContextMenuFactory;
		}

		/// <summary>
		/// Allows a derived class to provide a custom implementation for getting the context menu factory
		/// </summary>
		/// <param name="contextMenuFactory"></param>
		protected virtual void SetInnerContextMenuFactory(IContextMenuFactory contextMenuFactory)
		{
			m_innerContextMenuFactory = contextMenuFactory;
		}


		/// <summary>
		///  Gets the context menu for items that are based on res views, that is item guid based, group and combo	
		///  </summary>        
		///  <param name="strUrl">the url of that the context menu shows upon</param>
		///  <param name="strKey">the item key assoctiated with the item the context menu will load</param>
		///  <param name="strData">the conatiner type of the item guid</param>
		///  <param name="pageGuid">the page guid for accessing the cached data</param>
		///  <param name="httpStateArgs">http context information for accessing session data</param>
		///  <returns>the context menu in ContextMenu format</returns>
		public virtual ContextMenu GetContextMenu(string strUrl, string strKey, string strData,Guid pageGuid,HttpStateArgs httpStateArgs)
		{												
            // Without container data there is no cached grid to map row indexes through, so no
            // menu is returned.
            if (strData == null)
                return null;

            GridViewCtrl.ServiceData serviceData = null;

            try 
            {
                // The report cache is tried first and any failure there is swallowed so the global
                // cache can be tried next.
                ReportCacheImp reportCacheImp = new ReportCacheImp(pageGuid, httpStateArgs.strSessionID);
                serviceData = (GridViewCtrl.ServiceData)reportCacheImp[strData];
            }
            catch (Exception)
            {   }

            if (serviceData == null)
            { 
               Brareza.NS.UI.Controls.GlobalCacheImp globalCacheImp = new GlobalCacheImp(pageGuid, httpStateArgs.strSessionID);
               serviceData = (GridViewCtrl.ServiceData)globalCacheImp[strData];
            }

            if (serviceData == null)
                return null;

            // strKey holds grid view row indexes separated by commas; each is mapped to a data set
            // row before the item guid is read.
            string[] items = strKey.Split(new char[] { ',' });
            ContextMenu contextMenu = null;
			// A single row uses the inner factory's per-item menu; several rows get a shared
			// item-actions menu built from all selected guids.
			if(items.Length == 1)
			{
                int index = serviceData.ViewToDataSet(Convert.ToInt32(strKey));
                Guid itemGuid = serviceData.GetItemGuidFromSelectedRow(index);
                
				//context menu guid
				contextMenu = m_innerContextMenuFactory.GetContextMenu(strUrl,itemGuid.ToString(),string.Empty,pageGuid,httpStateArgs);
			}
			else
			{
				GuidCollection selections = new GuidCollection();

				foreach(string item in items)
				{
					int index = serviceData.ViewToDataSet(Convert.ToInt32(item));
					selections.Add(serviceData.GetItemGuidFromSelectedRow(index));
				}
                
				contextMenu = new ContextMenu(Item.ItemActionsContextMenuGuid, "ItemActionsContextMenuGuid", true);
				Item.BuildContextMenuForItemActions(selections, contextMenu);
			}			

			return contextMenu;
		}
		
	}
}
