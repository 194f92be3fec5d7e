using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.Messaging;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// Raised when a product has been configured (installed) or unconfigured (uninstalled).
	/// </summary>
	[Serializable]
	[Guid("6A1E4C93-2D7B-4F58-B0C6-93E1D5A7F284")]
	public class ProductConfigurationMessage : NSMessage
	{
		public Guid ProductGuid { get; set; }

		public ProductConfigurationType ProductConfigurationType { get; set; }

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("productGuid", ProductGuid.ToString("B"));
			xmlBuilder.WriteElementString("productConfigurationType", ProductConfigurationType.ToString());
		}

		protected override void OnFromXml(XmlElement msgNode)
		{
			base.OnFromXml(msgNode);
			ProductGuid = new Guid(msgNode.SelectSingleNode("productGuid").InnerText);
			ProductConfigurationType = (ProductConfigurationType)Enum.Parse(typeof(ProductConfigurationType), msgNode.SelectSingleNode("productConfigurationType").InnerText);
		}
	}
}
