using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using System.Xml;
using System.Collections;

namespace Brareza.AssetContractCommon.Operation
{
	/// <summary>
	/// This class describes a group of UI elements used in the specification of an Operation.
	/// </summary>
	[Guid("f1b03882-fe27-4bc2-980d-1b5b864a46a3")]
	internal class OperationUIItems : ManagementItem
	{
		#region private fields
		private Hashtable m_paramControlGuids = new Hashtable();
		#endregion
		
		public Hashtable ParamControlGuids
		{
			get
			{
				return m_paramControlGuids;
			}
			set
			{
				m_paramControlGuids = value;
			}
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder )
		{
			base.OnToXml (xmlBuilder);

			// Write the list of parameter to edit control guids.
			foreach(string name in ParamControlGuids.Keys)
			{
				xmlBuilder.WriteStartElement("parameter");
				xmlBuilder.WriteAttributeString("name",name);
				xmlBuilder.WriteAttributeString("controlClassGuid", ParamControlGuids[name].ToString() );
				xmlBuilder.WriteEndElement();
			}
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml (itemNode);
			
			// Read the keys
			XmlNodeList nodeList = itemNode.SelectNodes("parameter");
			// Clearing first means the XML fully replaces the current map; a duplicate name makes
			// Hashtable.Add throw.
			ParamControlGuids.Clear();
			foreach(XmlNode node in nodeList)
			{
				// A parameter missing either attribute throws, and so does a controlClassGuid that
				// is not a valid guid.
				ParamControlGuids.Add(node.Attributes["name"].Value, new Guid(node.Attributes["controlClassGuid"].Value));
			}
		}
	}
}
