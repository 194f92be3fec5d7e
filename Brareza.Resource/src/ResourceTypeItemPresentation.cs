using System;
using System.Xml;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.Resource
{
	public class ResourceTypeItemPresentation 
	{
		GuidCollection m_dataClassesHiddenForEdit = new GuidCollection();
		
		public GuidCollection DataClassesHiddenForEdit
		{
			get
			{ 
				return m_dataClassesHiddenForEdit;
			}
			set
			{
				m_dataClassesHiddenForEdit = value;
			}
		}

		//Serialize ourselves into the exported data.
		//for instance. The DataClasses hidden edit.
		public void OnToXml(XmlTextWriter xmlBuilder)
		{
			  // Nothing is written when the collection is null or empty, so an export with no
			  // hidden classes carries no resourceTypePresentation element at all.
			  if (m_dataClassesHiddenForEdit != null && m_dataClassesHiddenForEdit.Count > 0 )
			  {
				// write out the hidden data classes for each
				xmlBuilder.WriteStartElement("resourceTypePresentation");
				foreach ( Guid id in m_dataClassesHiddenForEdit )
				{
					xmlBuilder.WriteStartElement("hideDataClassForEdit");
					xmlBuilder.WriteAttributeString("dataClassGuid", id.ToString());
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			  }
		}

		// Gets xml data applicable to ourselves.
		public void OnFromXml(XmlNode itemNode)
		{
			// get any resource type presentation items
			this.m_dataClassesHiddenForEdit = new GuidCollection();

			// The list is replaced before reading, so an item whose XML has no hidden classes ends
			// up with an empty collection rather than keeping old entries.
			foreach (XmlNode node in itemNode.SelectNodes("resourceTypePresentation/hideDataClassForEdit") )
			{
				// A bad or missing dataClassGuid on one node is logged as a warning and skipped;
				// the rest of the list still loads.
				try
				{
					// add the hidden data classes
					Guid dataClassGuid = XmlUtils.GetXmlNodeGuid(node, "@dataClassGuid");
					m_dataClassesHiddenForEdit.Add(dataClassGuid);
				}
				catch(Exception err)
				{
					EventLog.ReportWarning("Error trying to get a hiddenDataClassForEdit from Resource Type Item Xml. Exception: " + err.Message + ")","ResourceTypeItem::OnImport");
				}
			}

		}
		
	}

}
