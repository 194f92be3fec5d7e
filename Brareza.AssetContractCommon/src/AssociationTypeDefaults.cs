/*
 * Holds one association type's guid and a list of default guids, and converts them to and from
 * XML. ToXml writes an element named by the caller with a "guid" attribute and a nested "defaults"
 * element that holds one "default" element per guid. FromXml reads that same shape back, so the
 * element and attribute names in the two methods must stay matched.
 */
namespace Brareza.AssetContractCommon
{
	using System;
	using System.Xml;
	using System.Resources;
	using System.Xml.XPath;

	using Brareza.NS;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.Presentation;

	using Brareza.Common;

	/// <summary>
	/// Summary description for AssociationTypeDefaults.
	/// </summary>
	public class AssociationTypeDefaults
	{
		#region Member Variables & Constructors

		public Guid AssociationTypeGuid;
		public GuidCollection Defaults = new GuidCollection();

		#endregion Member Variables & Constructors

		#region ToXml & FromXml overridables

		/// <summary>
		/// Serializes the object
		/// </summary>
		public void ToXml(XmlTextWriter xmlBuilder, string nodeName)
		{
			// assoc
			xmlBuilder.WriteStartElement(nodeName);
			xmlBuilder.WriteAttributeString("guid", AssociationTypeGuid.ToString());

			// defaults
			xmlBuilder.WriteStartElement("defaults");
			foreach (Guid curGuid in Defaults)
			{
				xmlBuilder.WriteStartElement("default");
				xmlBuilder.WriteString(curGuid.ToString());
				xmlBuilder.WriteEndElement();
			}
			
			xmlBuilder.WriteEndElement();

			// The first end element closes "defaults" and this one closes the caller-named
			// element; an empty Defaults still writes an empty "defaults" element.
			xmlBuilder.WriteEndElement();
	
		}

		/// <summary>
		/// Deserialize
		/// </summary>
		public void FromXml(XmlNode node)
		{
			// clear what we have
			Defaults.Clear();

			// get guids of initial assocs
			if (node.Attributes["guid"] == null)
				return;
			// Reached only when the guid attribute exists; a node without it leaves Defaults
			// emptied and AssociationTypeGuid unchanged. Text that is not a valid guid makes the
			// Guid constructor throw, here or for a default below.
			AssociationTypeGuid = new Guid(
				node.Attributes["guid"].Value);

			XmlNodeList defaults = node.SelectNodes("defaults/default");
			foreach (XmlNode defaultNode in defaults)
			{				
				Defaults.Add(new Guid(defaultNode.InnerText));
			}
		}

		#endregion ToXml & FromXml overridables
	}
}
