using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.DisplayTypes;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	/// <summary>
	/// Display type for a list of item guids; its version xml holds the guids comma separated.
	/// </summary>
	[Guid("610abfb8-6aae-4e4e-a48d-8439d66fc264")]
	public class GuidCollectionDisplayType : BasePropertyDisplayType, IAssetDisplayType
	{
		private bool m_multiSelect = true;

		private BrarezaResourceManager m_rm;

		public override string DisplayName
		{
			get
			{
				if (m_rm == null)
					m_rm = new BrarezaResourceManager(GetType());
				return m_rm.GetString("typename");
			}
		}

		public override Type FrameworkType
		{
			get { return typeof(GuidCollection); }
		}

		public override Type[] CanConvertFrom
		{
			get { return new Type[] { typeof(GuidCollection), typeof(Guid), typeof(string) }; }
		}

		public new virtual bool MultiSelect
		{
			get { return m_multiSelect; }
			set { m_multiSelect = value; }
		}

		/// <summary>
		/// A GuidCollection is kept, a Guid becomes a one-item list, a string is read as comma separated guids.
		/// </summary>
		public override object Convert(object from)
		{
			if (from is GuidCollection)
				return from;
			GuidCollection guids = new GuidCollection();
			if (from is Guid)
			{
				guids.Add((Guid)from);
			}
			else if (from is string)
			{
				foreach (string guid in ((string)from).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					guids.Add(new Guid(guid.Trim()));
			}
			return guids;
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			XmlNode multiSelectNode = itemNode.SelectSingleNode("multiSelect");
			if (multiSelectNode != null)
			{
				try
				{
					MultiSelect = bool.Parse(multiSelectNode.InnerText);
				}
				catch (FormatException ex)
				{
					EventLog.ReportError(ex.Message);
				}
			}
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("multiSelect", MultiSelect.ToString());
		}

		public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues)
		{
			xmlBuilder.WriteStartElement("parameterValue");
			xmlBuilder.WriteAttributeString("name", name);
			xmlBuilder.WriteAttributeString("value", string.Join(",", ToStrings((IEnumerable)Convert(inParamValues))));
			xmlBuilder.WriteEndElement();
		}

		public object GenerateInParameterValues(XmlNode itemNode)
		{
			return Convert(itemNode.Attributes["value"].Value);
		}

		private static string[] ToStrings(IEnumerable guids)
		{
			ArrayList strings = new ArrayList();
			foreach (object guid in guids)
				strings.Add(guid.ToString());
			return (string[])strings.ToArray(typeof(string));
		}
	}
}
