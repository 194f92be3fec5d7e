using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// The item's hierarchy editable properties; their editable states are kept in the item XML as
	/// &lt;hierarchyEditableProperties&gt;&lt;property name=".." editable=".."/&gt;&lt;/hierarchyEditableProperties&gt;.
	/// </summary>
	public partial class Item
	{
		public const string NameOfItemActiveEnabledHep = "ItemActiveEnabled";

		private readonly Dictionary<string, bool> _hepStates = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The properties the item's class marks [HierarchyEditable] (editable unless set otherwise); derived items add
		/// their own to the collection the base returns.
		/// </summary>
		public virtual HierarchyEditablePropertyCollection HierarchyEditableProperties
		{
			get
			{
				var properties = new HierarchyEditablePropertyCollection(_hepStates);
				foreach (System.Reflection.MemberInfo member in GetType().GetMembers(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
				{
					var attribute = (HierarchyEditableAttribute)Attribute.GetCustomAttribute(member, typeof(HierarchyEditableAttribute), true);
					if (attribute != null && properties[attribute.Name] == null)
						properties.Add(new HierarchyEditableProperty(GetType().GUID, attribute.Name, attribute.Name, true));
				}
				return properties;
			}
		}

		/// <summary>
		/// Saves the item with its current hierarchy editable states.
		/// </summary>
		public void SaveHEP()
		{
			Save();
		}

		private void WriteHierarchyEditableStates(XmlTextWriter writer)
		{
			if (_hepStates.Count == 0)
				return;
			writer.WriteStartElement("hierarchyEditableProperties");
			foreach (KeyValuePair<string, bool> state in _hepStates)
			{
				writer.WriteStartElement("property");
				writer.WriteAttributeString("name", state.Key);
				writer.WriteAttributeString("editable", state.Value ? "true" : "false");
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private void ReadHierarchyEditableStates(XmlElement element)
		{
			_hepStates.Clear();
			foreach (XmlElement property in element.SelectNodes("hierarchyEditableProperties/property"))
				_hepStates[property.GetAttribute("name")] = property.GetAttribute("editable") == "true";
		}
	}
}
