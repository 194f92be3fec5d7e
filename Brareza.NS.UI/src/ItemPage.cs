using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI
{
	[Guid("3f963b12-8ab3-41d6-b260-d503493e3b6e")] 
	public class ItemPage : BrarezaPage
	{

		protected const string sItemGuid = "ItemGuid";
		private const string sGuid = "Guid";
		
		/// <summary>
		/// Cached page item; null means it has not yet been loaded or no item was named.
		/// </summary>
		protected IItem m_Item = null;
		private bool _userCanReadPageItem;
		private bool _gotUserCanReadPageItem;
		
		/// <summary>
		/// Returns a reference to the item that is the main subject of this page.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IItem PageItem
		{
			get
			{
				// A null result is not cached, so with no item named every read repeats the
				// query-string lookup.
				if (m_Item == null)
				{
					m_Item = getParamItem();
				}
				return m_Item;
			}
			set
			{
				m_Item = value;
			}
		}


		/// <summary>
		/// Returns a bool value indicating if the user can read the page item.
		/// </summary>
		public bool UserCanReadPageItem
		{
			get
			{
				// The check runs only once per page instance; later reads return the stored answer
				// even if PageItem is changed.
				if (!_gotUserCanReadPageItem)
				{

					try
					{
						// The load is done only to see whether it throws;
						// BrireRenUnauthorizedAccessException means the user may not read the item.
						IItem item = PageItem;
						_userCanReadPageItem = true;
					}
					catch (BrireRenUnauthorizedAccessException)
					{
						_userCanReadPageItem = false;
					}
					
					_gotUserCanReadPageItem = true;
				}
				
				return _userCanReadPageItem;
			}
		}

		/// <summary>
		/// Returns the ItemGuid Url QueryString parameter.
		/// </summary>
		/// <returns></returns>
        public Guid GetItemGuid()
        {
            return GetParamGuid(sItemGuid);
        }

		/// <summary>
		/// Returns an item identified on the query string parameter.,  If no item is specified in the parameter
		/// then null is returned.
		/// 
		/// The ParameterName is sItemGuid.
		/// The Parameter is Guid
		/// </summary>
		/// <returns></returns>
		public IItem getParamItem()
		{
			return getParamItem(sItemGuid);
		}

		/// <summary>
		/// Returns an item identified on the query string parameter.,  If no item is specified in the parameter
		/// then null is returned.
		/// 
		/// The ParameterName is sItemGuid.
		/// The Parameter is Guid
		/// </summary>
		/// <returns></returns>
		public IItem getParamItem(ItemLoadFlags loadFlag)
		{
			return getParamItem(sItemGuid, loadFlag);
		}

		/// <summary>
		/// Returns an item identified on the query string parameter.,  If no item is specified in the parameter
		/// then null is returned.
		/// 
		/// The ParameterName is sParam
		/// The Parameter is Guid
		/// </summary>
		/// <returns></returns>
		public IItem getParamItem(string sParam)
		{
			Guid itemGuid = GetParamGuid(sParam);
			// A missing parameter is represented by Guid.Empty and yields null without a load.
			if (itemGuid==Guid.Empty)
			{
                return null;
			}
			return Item.GetItem(itemGuid);
		}

		/// <summary>
		/// Returns an item identified on the query string parameter.,  If no item is specified in the parameter
		/// then null is returned.
		/// 
		/// The ParameterName is sParam
		/// The Parameter is Guid
		/// </summary>
		/// <returns></returns>
		public IItem getParamItem(string sParam, ItemLoadFlags loadFlag)
		{
			Guid itemGuid = GetParamGuid(sParam);
			if (itemGuid==Guid.Empty)
			{
                return null;
            }
			return Item.GetItem(itemGuid, loadFlag);
		}


		/// <summary>
		/// Returns the item identified by the given guid.
		/// Makes sure that the item returned is of type general item.  If not in type GeneralItem thne an exception is thrown
		/// </summary>
		/// <returns></returns>
		public Item getGeneralItem (Guid itemGuid)
		{
			// Anything that is not an Item, including a null result, ends in the errItemManager
			// exception.
			Item generalItem=  Item.GetItem(itemGuid)  as Item;
			if (generalItem == null)
			{
				throw new BrireRenException( ResMgr.GetString("errItemManager"));
			}
			return generalItem;
		}
		
		/// <summary>
		/// Returns the item identified by the given guid.
		/// Makes sure that the item returned is of type general item.  If not in type GeneralItem thne an exception is thrown
		/// </summary>
		/// <returns></returns>
		public Item getGeneralItem (Guid itemGuid, ItemLoadFlags loadFlag)
		{
			Item generalItem= Item.GetItem(itemGuid, loadFlag)  as Item;
			if (generalItem == null)
			{
				throw new BrireRenException( ResMgr.GetString("errItemManager"));
			}
			return generalItem;
		}


	}
}
