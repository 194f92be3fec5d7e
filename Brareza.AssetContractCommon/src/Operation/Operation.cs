using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.Operation
{
	/// <summary>
	/// An operation definition: its handler nodes, its input and output parameters and whether runs are serialized.
	/// </summary>
	[Guid("ae08e454-9ad6-460c-ac2f-a8ec3aa8a72a")]
	public class Operation : ManagementItem
	{
		#region private fields
		private XmlNode m_handlerXML;
		private bool m_isSingleton;
		private string m_singletonName = string.Empty;
		private Dictionary<string, ParameterDetails> m_inParameters = new Dictionary<string, ParameterDetails>();
		private Dictionary<string, ParameterDetails> m_outParameters = new Dictionary<string, ParameterDetails>();
		#endregion

		/// <summary>
		/// The "handlers" node; each "handler" child has a type attribute (StaticFunction, Schedule, Security).
		/// </summary>
		public XmlNode HandlerXML
		{
			get { return m_handlerXML; }
			set { m_handlerXML = value; }
		}

		public bool IsSingleton
		{
			get { return m_isSingleton; }
			set { m_isSingleton = value; }
		}

		public string SingletonName
		{
			get { return m_singletonName; }
			set { m_singletonName = value; }
		}

		public Dictionary<string, ParameterDetails> inParameters
		{
			get { return m_inParameters; }
		}

		public Dictionary<string, ParameterDetails> outParameters
		{
			get { return m_outParameters; }
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			if (HandlerXML != null)
			{
				HandlerXML.WriteTo(xmlBuilder);
			}
			if (IsSingleton)
			{
				xmlBuilder.WriteStartElement("singleton");
				xmlBuilder.WriteAttributeString("name", SingletonName);
				xmlBuilder.WriteEndElement();
			}
			WriteParameters(xmlBuilder, "inParameters", inParameters);
			WriteParameters(xmlBuilder, "outParameters", outParameters);
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			HandlerXML = itemNode.SelectSingleNode("handlers");
			XmlNode singletonNode = itemNode.SelectSingleNode("singleton");
			IsSingleton = singletonNode != null;
			SingletonName = IsSingleton ? singletonNode.Attributes["name"].Value : string.Empty;
			ReadParameters(itemNode.SelectNodes("inParameters/parameter"), inParameters);
			ReadParameters(itemNode.SelectNodes("outParameters/parameter"), outParameters);
		}

		private static void WriteParameters(XmlTextWriter xmlBuilder, string elementName, Dictionary<string, ParameterDetails> parameters)
		{
			xmlBuilder.WriteStartElement(elementName);
			foreach (KeyValuePair<string, ParameterDetails> param in parameters)
			{
				xmlBuilder.WriteStartElement("parameter");
				xmlBuilder.WriteAttributeString("name", param.Key);
				xmlBuilder.WriteAttributeString("typeGuid", param.Value.ParamTypeGuid.ToString());
				xmlBuilder.WriteAttributeString("lblStringGuid", param.Value.LblStringGuid.ToString());
				xmlBuilder.WriteAttributeString("ctrlStringGuid", param.Value.CtrlStringGuid.ToString());
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
		}

		private static void ReadParameters(XmlNodeList nodes, Dictionary<string, ParameterDetails> parameters)
		{
			parameters.Clear();
			foreach (XmlNode node in nodes)
			{
				parameters.Add(node.Attributes["name"].Value, new ParameterDetails(
					new Guid(node.Attributes["typeGuid"].Value),
					new Guid(node.Attributes["lblStringGuid"].Value),
					new Guid(node.Attributes["ctrlStringGuid"].Value)));
			}
		}
	}
}
