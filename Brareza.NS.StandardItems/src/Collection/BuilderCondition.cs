using System;
using System.Collections.Specialized;
using System.Xml;
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.StandardItems.Collection
{
	// A condition the query builder wrote: <condition negated="..."> holding the comparison as text.
	[Serializable]
	public class BuilderCondition : ICondition
	{
		private string m_condition = string.Empty;
		private bool m_negated;

		public BuilderCondition(XmlNode node)
		{
			FromXml(node);
		}

		public StringCollection Tables
		{
			get { return new StringCollection(); }
		}

		public void FromXml(XmlNode node)
		{
			XmlAttribute negated = node.Attributes == null ? null : node.Attributes["negated"];
			m_negated = negated != null && bool.Parse(negated.Value);
			m_condition = node.InnerText;
		}

		public string ToSql(NameValueCollection tableAliases)
		{
			return m_negated ? "not (" + m_condition + ")" : m_condition;
		}

		public void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("condition");
			xw.WriteAttributeString("negated", m_negated ? "True" : "False");
			xw.WriteCData(m_condition);
			xw.WriteEndElement();
		}

		public override string ToString()
		{
			return "Builder Condition";
		}
	}
}
