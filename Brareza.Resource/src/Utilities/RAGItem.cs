/*
 * Adds an interface control Guid and a navigation URL to the base Item and writes them as XML
 * elements after the base item's own data. Loading runs the base loader first, then sets each
 * field only when its element is present, so absent elements leave the current values in place.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using System.Xml;
using Brareza.Common;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;


namespace Brareza.Resource.Utilities
{
	/// <summary>
	/// Represents a Report Action Group item.
	/// </summary>
	[Serializable]
	[Guid("7042F4CE-9FC4-4ee8-8E0D-BB240B4F9456")]
	public class RAGItem : Item
	{
		/// <summary>
		/// Both fields keep their defaults, Guid.Empty and an empty string, until set or loaded
		/// from XML.
		/// </summary>
		private Guid m_interfaceCtrlGuid = Guid.Empty;
		public Guid InterfaceCtrlGuid
		{
			get{ return m_interfaceCtrlGuid; }
			set{ m_interfaceCtrlGuid = value; }
		}

		private string m_navigateURL = String.Empty;
		public string NavigateURL
		{
			get{ return m_navigateURL; }
			set{ m_navigateURL = value; }
		}

		#region Serialization

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			// serialize my model
			base.OnToXml(xmlBuilder);

			// and my data
			xmlBuilder.WriteStartElement("interfaceControlGuid");
			xmlBuilder.WriteString(this.InterfaceCtrlGuid.ToString());
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("navigateURL");
			xmlBuilder.WriteString(this.NavigateURL.ToString());
			xmlBuilder.WriteEndElement();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			// load my model
			base.OnFromXml(itemNode);

			XmlNode interfaceControlGuidNode = itemNode.SelectSingleNode("interfaceControlGuid");
			// Text that is not a valid Guid makes the Guid constructor throw FormatException, and
			// nothing here catches it.
			if (interfaceControlGuidNode != null)
				InterfaceCtrlGuid = new Guid(interfaceControlGuidNode.InnerText);
			
			XmlNode navigateURLNode = itemNode.SelectSingleNode("navigateURL");
			if (navigateURLNode != null)
				NavigateURL = navigateURLNode.InnerText;
		}

		#endregion
	}
}
