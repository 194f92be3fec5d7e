using System;
using System.Collections;
using System.Xml;

namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// The association defaults of one resource type, by association type guid.
	/// </summary>
	public class AssociationTypeDefaultsCollection : DictionaryBase
	{
		public AssociationTypeDefaults this[Guid associationTypeGuid]
		{
			get { return (AssociationTypeDefaults)Dictionary[associationTypeGuid]; }
		}

		public void Add(AssociationTypeDefaults associationTypeDefaults)
		{
			Dictionary[associationTypeDefaults.AssociationTypeGuid] = associationTypeDefaults;
		}

		public bool Contains(Guid associationTypeGuid)
		{
			return Dictionary.Contains(associationTypeGuid);
		}

		public new IEnumerator GetEnumerator()
		{
			return Dictionary.Values.GetEnumerator();
		}

		public void ToXml(XmlTextWriter xmlBuilder)
		{
			foreach (AssociationTypeDefaults associationTypeDefaults in Dictionary.Values)
				associationTypeDefaults.ToXml(xmlBuilder, "associationType");
		}

		public void FromXml(XmlNode parentNode)
		{
			Dictionary.Clear();
			foreach (XmlNode node in parentNode.SelectNodes("associationType"))
			{
				AssociationTypeDefaults associationTypeDefaults = new AssociationTypeDefaults();
				associationTypeDefaults.FromXml(node);
				Add(associationTypeDefaults);
			}
		}
	}
}
