using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.SiteServer
{
	/// <summary>
	/// Names a static method (selectorType, selectorMethod in the item xml) that picks, among
	/// candidate computers, those on which a site service is recreated.
	/// </summary>
	[Serializable]
	[Guid("9D3A6E58-1F2C-4B7E-8A05-C4E2B9D7F163")]
	public class SiteServicesToRecreateSelectorItem : Item
	{
		private string m_selectorType = string.Empty;
		private string m_selectorMethod = string.Empty;

		public SiteServicesToRecreateSelectorDelegate Selector
		{
			get
			{
				Type type = Type.GetType(m_selectorType, true);
				return (SiteServicesToRecreateSelectorDelegate)Delegate.CreateDelegate(typeof(SiteServicesToRecreateSelectorDelegate), type, m_selectorMethod);
			}
		}

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			writer.WriteElementString("selectorType", m_selectorType);
			writer.WriteElementString("selectorMethod", m_selectorMethod);
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			m_selectorType = XmlUtils.GetXmlNodeText(itemNode, "selectorType", string.Empty);
			m_selectorMethod = XmlUtils.GetXmlNodeText(itemNode, "selectorMethod", string.Empty);
		}
	}
}
