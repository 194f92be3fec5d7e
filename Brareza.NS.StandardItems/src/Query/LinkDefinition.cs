using System;
using System.Collections;
using System.Xml;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// One link of a query template: which selector it is, the xml its dialog saved, and the
	/// values the builder reads back (field names as strings, conditions and sort orders as arrays).
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class LinkDefinition
	{
		private LinkType mKnownLinkType = LinkType.None;
		private string mDialogData = string.Empty;
		private ArrayList mInternalStorage = new ArrayList();

		public LinkType KnownLinkType { get { return mKnownLinkType; } set { mKnownLinkType = value; } }
		public string DialogData { get { return mDialogData; } set { mDialogData = value; } }
		public ArrayList InternalStorage { get { return mInternalStorage; } }

		public void FromXml(XmlNode node)
		{
			mKnownLinkType = (LinkType)Enum.Parse(typeof(LinkType), MetaObject.Attribute(node, "type", "None"), true);
			XmlNode dialogData = node.SelectSingleNode("dialogData");
			mDialogData = dialogData == null ? string.Empty : dialogData.InnerText;
			mInternalStorage.Clear();
			foreach (XmlNode item in node.SelectNodes("internalStorage/item"))
			{
				XmlNodeList values = item.SelectNodes("value");
				if (values.Count == 0)
				{
					mInternalStorage.Add(item.InnerText);
					continue;
				}
				object[] array = new object[values.Count];
				for (int i = 0; i < array.Length; i++)
					array[i] = values[i].InnerText;
				mInternalStorage.Add(array);
			}
		}

		public XmlNode ToXml(XmlDocument doc)
		{
			XmlElement link = doc.CreateElement("link");
			link.SetAttribute("type", mKnownLinkType.ToString());
			XmlElement dialogData = doc.CreateElement("dialogData");
			dialogData.AppendChild(doc.CreateCDataSection(mDialogData ?? string.Empty));
			link.AppendChild(dialogData);
			XmlElement storage = doc.CreateElement("internalStorage");
			foreach (object entry in mInternalStorage)
			{
				XmlElement item = doc.CreateElement("item");
				object[] array = entry as object[];
				if (array == null)
					item.InnerText = Convert.ToString(entry);
				else
					foreach (object value in array)
						item.AppendChild(doc.CreateElement("value")).InnerText = Convert.ToString(value);
				storage.AppendChild(item);
			}
			link.AppendChild(storage);
			return link;
		}
	}
}
