using System;
using System.Collections;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.CustomConsole
{
	/// <summary>
	/// A console item that opens a url.
	/// </summary>
	[Serializable]
	public class UrlItem : Item
	{
		private string m_url = string.Empty;
		private string m_imageUrl = string.Empty;

		public string Url
		{
			get { return m_url; }
			set { m_url = value; }
		}

		public string ImageUrl
		{
			get { return m_imageUrl; }
			set { m_imageUrl = value; }
		}

		/// <summary>
		/// The installed item actions that apply to this item.
		/// </summary>
		public ItemActionCollection ItemActions
		{
			get
			{
				ItemActionCollection actions = new ItemActionCollection();
				GuidCollection itemGuids = new GuidCollection(Guid);
				foreach (IItem item in ItemHelper.GetItemsByInterface(typeof(IItemAction).GUID))
				{
					IItemAction action = item as IItemAction;
					if (action != null && action.DoesItemActionApply(itemGuids))
						actions.Add(action);
				}
				return actions;
			}
		}

		public override string GetUrl(Hashtable args)
		{
			return AppendArgsToUrl(m_url, args);
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage image)
		{
			return m_imageUrl;
		}

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			writer.WriteElementString("url", m_url);
			writer.WriteElementString("imageUrl", m_imageUrl);
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			XmlNode node = itemNode.SelectSingleNode("url");
			if (node != null)
				m_url = node.InnerText;
			node = itemNode.SelectSingleNode("imageUrl");
			if (node != null)
				m_imageUrl = node.InnerText;
		}
	}
}
