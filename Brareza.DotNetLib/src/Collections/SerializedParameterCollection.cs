using System.Collections.Generic;
using System.Xml;
using Brareza.DotNetLib.Xml;

namespace Brareza.DotNetLib.Collections
{
	/// <summary>
	/// Task parameters by name in their stored form; written as
	/// &lt;nodeName&gt;&lt;param name="" type=""&gt;value&lt;/param&gt;…&lt;/nodeName&gt;.
	/// </summary>
	public class SerializedParameterCollection : Dictionary<string, ParamInfo>
	{
		public SerializedParameterCollection Clone()
		{
			SerializedParameterCollection copy = new SerializedParameterCollection();
			foreach (KeyValuePair<string, ParamInfo> item in this)
			{
				copy.Add(item.Key, item.Value);
			}
			return copy;
		}

		public ParameterValueCollection ToParameterValueCollection()
		{
			ParameterValueCollection result = new ParameterValueCollection(Count);
			foreach (KeyValuePair<string, ParamInfo> item in this)
			{
				result.Add(item.Key, item.Value.ToValue());
			}
			return result;
		}

		public void ToXml(XmlWriter wr, string nodeName)
		{
			using (new ElementWriter(wr, nodeName))
			{
				foreach (KeyValuePair<string, ParamInfo> item in this)
				{
					using (new ElementWriter(wr, "param"))
					{
						wr.WriteAttributeString("name", item.Key);
						wr.WriteAttributeString("type", item.Value.ParamType);
						wr.WriteString(item.Value.ParamValue ?? string.Empty);
					}
				}
			}
		}

		public void ToXmlWriter(XmlWriter wr, string nodeName)
		{
			ToXml(wr, nodeName);
		}

		/// <summary>
		/// Adds the params of the next nodeName element; the reader is left after its end tag.
		/// </summary>
		public void FromXml(XmlReader r, string nodeName)
		{
			XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);
			XmlObjectFormatter.ReadChildren(r, () =>
			{
				if (r.LocalName == "param")
				{
					string name = r.GetAttribute("name");
					string type = r.GetAttribute("type");
					Add(name, new ParamInfo(type, r.ReadElementString()));
				}
				else
				{
					r.Read();
				}
			});
		}
	}
}
