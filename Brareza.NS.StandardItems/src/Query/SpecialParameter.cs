using System.Xml;
using Brareza.NS;
using Brareza.NS.Exceptions;
namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// A parameter whose value is supplied when the report runs, such as the guid of the
	/// report itself (MyGuid) or of the item the report is shown for (Self).
	/// </summary>
	[System.Obsolete("6.0 reporting will be removed at some future date.")]
	[System.Serializable()]
	public class SpecialParameter : ConstParameter
	{
		public enum Type
		{
			MyGuid,
			Self
		}

		private Type m_specialType = Type.MyGuid;

		public SpecialParameter(string name, Type specialType) : base(name, string.Empty)
		{
			m_specialType = specialType;
		}

		public SpecialParameter()
		{
		}

		public Type SpecialType
		{
			get { return m_specialType; }
			set { m_specialType = value; }
		}

		public override string ParameterType
		{
			get
			{
				return "special";
			}
		}

		public override string ParameterTypeDescription
		{
			get
			{
				return "Special";
			}
		}

		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("parameter");
			xw.WriteAttributeString("type", "special");
			xw.WriteAttributeString("specialType", m_specialType.ToString());
			base.ToXmlContent(xw);
			xw.WriteEndElement();
		}

		public override void FromXml(XmlNode xml)
		{
			base.FromXml(xml);
			XmlAttribute specialType = xml.Attributes["specialType"];
			if (specialType != null)
				m_specialType = (Type)System.Enum.Parse(typeof(Type), specialType.Value, true);
		}
	}
}
