using System;
using Brareza.NS.Messaging;
using System.Xml;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.NSMessaging
{
	/// <summary>
	/// Notifies the Server of a schema change for an inventory data table.
	/// </summary>
	[Guid("264FECEC-CC4D-41A1-8B07-6F332533F6CF")]
	public class InventorySchemaChangedMessage : NSMessage
	{
		/// <summary>
		/// Fields start as empty strings so an unset message still writes empty elements instead of
		/// passing null to the writer.
		/// </summary>
		private string m_dataTableName		= string.Empty;
		private string m_tableGuid			= string.Empty;

		public InventorySchemaChangedMessage()
		{
			// Every instance is created with high priority; callers can still change it
			// afterwards.
			Priority = NSMessagePriority.High;
		}

		/// <summary>
		/// The name of the DataTable.
		/// </summary>
		public string DataTableName
		{
		get
			{
				return m_dataTableName;
			}
		set
			{
				m_dataTableName = value;
			}
		}

		/// <summary>
		/// The table guid.
		/// </summary>
		public string TableGuid
		{
		get
			{
				return m_tableGuid;
			}
		set
			{
				m_tableGuid = value;
			}
		}

		//======================================================================================
		/// <summary>
		/// This is called when needing to convert from XML to the internal format.
		/// </summary>
		/// <param name="xmlElement">The XML element representing the data.</param>
		protected override void OnFromXml(System.Xml.XmlElement xmlElement)
		{
			base.OnFromXml(xmlElement);
			// SelectSingleNode returns null when the element is absent, so a missing tableGuid or
			// dataTableName element throws NullReferenceException here rather than leaving the
			// field empty.
			m_tableGuid			= xmlElement.SelectSingleNode("tableGuid").InnerText;
			m_dataTableName		= xmlElement.SelectSingleNode("dataTableName").InnerText;
		}


		//======================================================================================
		/// <summary>
		/// This is called when needing to convert to XML format
		/// </summary>
		/// <param name="xmlBuilder">The XML writer.</param>
		protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);
			// Element names and order must match what OnFromXml reads; renaming either side breaks
			// round-tripping.
			xmlBuilder.WriteElementString("tableGuid",			m_tableGuid);
			xmlBuilder.WriteElementString("dataTableName",		m_dataTableName);		
		}

	}
}
