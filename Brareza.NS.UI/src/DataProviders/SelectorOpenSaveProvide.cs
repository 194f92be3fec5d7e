/*
 * Lists every item of class T for an open/save dialog and converts one item to and from a small
 * XML form: an items root with a name attribute, and item children holding text and value
 * attributes. GetExistingObjects returns name/GUID pairs, OpenObject writes the XML for one item,
 * and SaveObject reads it back, using the root's value attribute to decide whether to create or
 * update.
 */
using System.Collections.Generic;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.StandardItems;
using System.Xml;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.NS.Configuration;
using System;

namespace Brareza.NS.UI.DataProviders
{
	public class SelectorOpenSaveProvide<T> : IOpenSaveProvider where T : BaseOpenSaveItem
	{
		#region IOpenSaveProvider Members

		public IList<IOpenSaveItem> GetExistingObjects()
		{
			IList<DelayLoadIItem<T>> result = DelayLoadItemHelper.GetDelayLoadItemsByClass<T>();
			IList<IOpenSaveItem> resultList = new List<IOpenSaveItem>();
			foreach(DelayLoadIItem<T> din in result)
			{
				resultList.Add(new OpenSaveItemClass(din.Name, din.Guid.ToString()));
			}
			return resultList;
		}

		public XmlDocument OpenObject(string id)
		{
			XmlDocument doc = new XmlDocument();
			// An empty id or a missing item gives a document with no root element.
			if(string.IsNullOrEmpty(id))
			{
				return doc;
			}
			BaseOpenSaveItem item = NS.ItemManagement.Item.GetItem<BaseOpenSaveItem>(new Guid(id));
			if(item == null)
			{
				return doc;
			}
			// The name is escaped because it is spliced into markup; the item attributes below are
			// set through the DOM and need no escaping.
			doc.LoadXml(string.Format("<items name=\"{0}\"></items>", Escaping.Escape(item.Name, EscapeFor.XmlAttribute)));
			foreach(KeyValuePair<string, string> kvp in item.Items)
			{
				XmlElement element = doc.CreateElement("item");
				XmlAttribute textAttr = doc.CreateAttribute("text");
				XmlAttribute valueAttr = doc.CreateAttribute("value");
				textAttr.Value = kvp.Value;
				valueAttr.Value = kvp.Key;
				element.Attributes.Append(textAttr);
				element.Attributes.Append(valueAttr);
				doc.DocumentElement.AppendChild(element);
			}
			return doc;
		}

		public string SaveObject(XmlDocument dataDocument)
		{
			if(dataDocument == null)
			{
				throw new ArgumentNullException("dataDocument");
			}
			if(dataDocument.DocumentElement.Name != "items")
			{
				throw new InvalidOperationException("The specified dataDocument is not compatible with this data provider");
			}
			XmlAttribute valAttr = dataDocument.DocumentElement.Attributes["value"];
			BaseOpenSaveItem item = null;
			bool newItem = false;
			// A root value of "new" (any case) creates an item, and any other value is parsed as a
			// GUID and loaded; with no attribute, or if loading returns null, a new item is
			// created. OpenObject writes no root value attribute, so its output saved unchanged
			// makes a new item.
			if(valAttr != null)
			{
				if(valAttr.Value.ToLower() == "new")
				{
					item = (NS.ItemManagement.Item.CreateInstance(typeof(T).GUID) as BaseOpenSaveItem);
					newItem = true;
				}
				else
				{
					Guid itemGuid = new Guid(valAttr.Value);
					item = (BaseOpenSaveItem) NS.ItemManagement.Item.GetItem<T>(itemGuid, ItemLoadFlags.Default);
					newItem = false;
				}
				
			}
			if(item == null)
			{
				item = (NS.ItemManagement.Item.CreateInstance(typeof(T).GUID) as BaseOpenSaveItem);
				newItem = true;
			}
			XmlAttribute nameAttr = dataDocument.DocumentElement.Attributes["name"];
			if(nameAttr != null && item != null)
			{
				item.Name = nameAttr.Value;
			}
			// The item's pairs are replaced, not merged, and a missing text or value attribute
			// becomes an empty string.
			item.Items.Clear();
			XmlNodeList itemList = dataDocument.DocumentElement.SelectNodes("item");
			foreach (XmlNode n in itemList)
			{
				XmlAttribute textAttr = n.Attributes["text"];
				XmlAttribute valueAttr = n.Attributes["value"];
				item.Items.Add(new KeyValuePair<string, string>(valueAttr == null ? string.Empty : valueAttr.Value, textAttr == null ? string.Empty : textAttr.Value));
			}
			if(newItem)
			{
				item.Create(Core.ProductGuid);
			}
			else
			{
				item.Save();
			}
			return item.Guid.ToString();
		}

		#endregion
	}
}
