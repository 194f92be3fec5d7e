using System.Collections.Generic;
using System.Xml;

namespace Brareza.DotNetLib.Configuration
{
	public class HostedObjectConfigCollection : List<HostedObjectConfig>
	{
		public void ToXml(XmlTextWriter wr)
		{
			using (new Xml.ElementWriter(wr, "hostedObjects"))
			{
				foreach (HostedObjectConfig config in this)
				{
					config.ToXml(wr);
				}
			}
		}

		public void FromXml(XmlNode node)
		{
			Clear();
			if (node == null)
			{
				return;
			}

			XmlNodeList hostedObjects = node.SelectNodes("hostedObjects/hostedObject");
			foreach (XmlNode hostedObject in hostedObjects)
			{
				Add(HostedObjectConfig.Create(hostedObject));
			}
		}
	}
}
