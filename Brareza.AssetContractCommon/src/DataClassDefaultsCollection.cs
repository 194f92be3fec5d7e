using System;
using System.Collections;
using System.Xml;

namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// The data class defaults of one resource type, by data class guid.
	/// </summary>
	public class DataClassDefaultsCollection : DictionaryBase
	{
		public DataClassDefaults this[Guid dataClassGuid]
		{
			get { return (DataClassDefaults)Dictionary[dataClassGuid]; }
		}

		public void Add(DataClassDefaults dataClassDefaults)
		{
			Dictionary[dataClassDefaults.DataClassGuid] = dataClassDefaults;
		}

		public bool Contains(Guid dataClassGuid)
		{
			return Dictionary.Contains(dataClassGuid);
		}

		public new IEnumerator GetEnumerator()
		{
			return Dictionary.Values.GetEnumerator();
		}

		public void ToXml(XmlTextWriter xmlBuilder)
		{
			foreach (DataClassDefaults dataClassDefaults in Dictionary.Values)
				dataClassDefaults.ToXml(xmlBuilder, "dataClass");
		}

		public void FromXml(XmlNode parentNode)
		{
			Dictionary.Clear();
			foreach (XmlNode node in parentNode.SelectNodes("dataClass"))
			{
				DataClassDefaults dataClassDefaults = new DataClassDefaults();
				dataClassDefaults.FromXml(node);
				Add(dataClassDefaults);
			}
		}
	}
}
