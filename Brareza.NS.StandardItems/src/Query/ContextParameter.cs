using System;
using System.Xml;

namespace Brareza.NS.StandardItems.Query
{
	// Parameter whose value comes from the context the report runs in.
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class ContextParameter : Parameter
	{
		private EnumParameterType m_variable = EnumParameterType.ComputerName;

		public ContextParameter(string name, EnumParameterType type, string defaultValue)
			: base(name, defaultValue)
		{
			m_variable = type;
		}

		public ContextParameter()
		{
		}

		public EnumParameterType Variable
		{
			get { return m_variable; }
		}

		public override string Value
		{
			get { return Environment.MachineName; }
			set { }
		}

		public override bool IsFilled
		{
			get { return true; }
		}

		public override string ParameterType
		{
			get { return "context"; }
		}

		public override string ParameterTypeDescription
		{
			get { return "Context"; }
		}

		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("parameter");
			xw.WriteAttributeString("type", "context");
			xw.WriteAttributeString("variable", m_variable.ToString());
			base.ToXmlContent(xw);
			xw.WriteEndElement();
		}

		public override void FromXml(XmlNode xml)
		{
			m_variable = (EnumParameterType)Enum.Parse(typeof(EnumParameterType), xml.Attributes["variable"].Value, false);
			base.FromXml(xml);
		}

		public enum EnumParameterType
		{
			ComputerName = 0
		}
	}
}
