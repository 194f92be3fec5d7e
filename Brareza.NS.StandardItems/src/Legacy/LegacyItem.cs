/*
 * Keeps an item's payload as an opaque XML string and carries it through the base item's XML round
 * trip inside a legacyXml element. Setting Name or Description marks the item dirty, and OnLoad
 * and OnSave clear that flag after the base work runs, so the flag reflects only edits made since
 * the last load or save. Reading the older item format directly is refused with an exception.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Configuration;

namespace Brareza.NS.StandardItems.Legacy
{
	/// <summary>
	/// This class is for converting 5_5 items into 6_0 items.
	/// </summary>
	[Guid("AF6D8E75-433C-4995-B6E2-F9BD83162B20")]
    [System.Obsolete("This is for 5_5 items which are no longer supported.")]
    public class LegacyItem : Item, ILegacyItem, ILegacyItemConversion
	{
		#region IItem methods
		// Name and Description now begin writable for legacy items.
		// This allows us to change name/description without modifying the raw xml.
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
				m_dirty = true;
			}
		}
		public override string Description
		{
			get
			{
				return base.Description;
			}
			set
			{
				base.Description = value;
				m_dirty = true;
			}
		}
		#endregion

		#region ILegacyItemMethods
		public string Version
		{
			get
			{
				return m_itemVersion;
			}
		}
		public string LegacyXml
		{
			get
			{
				return m_itemXml;
			}
		}
		#region Item overrides
		protected override void OnLoad()
		{
			base.OnLoad();

			// Cleared after the base load, so a freshly loaded item starts clean even if loading
			// went through the Name or Description setters.
			m_dirty = false;
		}
		protected override void OnSave(bool existingItem)
		{
			base.OnSave(existingItem);

			m_dirty = false;
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteStartElement("legacyXml");
			// Written unescaped, so m_itemXml must already be well-formed XML or the surrounding
			// document breaks; an empty string yields an empty legacyXml element.
			xmlBuilder.WriteRaw(m_itemXml);
			xmlBuilder.WriteEndElement();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			XmlNode	node;

			node = itemNode.SelectSingleNode("legacyXml");
			// InnerXml takes only the children, matching what OnToXml wrote; when the element is
			// absent the previously held value is kept.
			if(node != null)m_itemXml = node.InnerXml;
		}
		[System.Obsolete("5_5 item xml is not supported.  This function has been changed to throw an exception.")]
		protected override void OnFromLegacyXml(XmlNode itemNode)
		{
			throw new System.NotSupportedException("5_5 item xml is not supported.");
		}
		#endregion
		protected string m_itemXml = string.Empty;
		protected string m_itemVersion = string.Empty;
		/// <summary>
		/// Set by the Name and Description setters and reset by OnLoad and OnSave.
		/// </summary>
		protected bool m_dirty = false;
		#endregion
	}
}
