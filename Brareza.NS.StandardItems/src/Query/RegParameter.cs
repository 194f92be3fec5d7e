/*
 * Gets a parameter's value from a string value under HKEY_LOCAL_MACHINE rather than storing it,
 * and writes or reads the key and value name as XML. The Value getter opens the fixed base path
 * joined with Key and reads ValueName. It returns null when the key is absent, the value is absent
 * or the value is not a string. Assigning Value throws, and ToXml and FromXml pair up through the
 * key and valuename child elements.
 */
using System.Xml;
using Microsoft.Win32;
using Brareza.NS;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// RegParameter is a parameter that has it's value read from
	/// a registry entry on the server.
	/// </summary>
	[System.Obsolete("6.0 reporting will be removed at some future date.")]
	[System.Serializable()]
	[System.Runtime.InteropServices.Guid("FFD96A45-5549-47bf-BA9B-DF8BF06A5F98")]
	public class RegParameter : ConstParameter
	{
		#region members
		protected string m_key = "";
		protected string m_keyBase = @"SOFTWARE\Brareza\eXpress\Notification Server";
		protected string m_valueName = "";
		#endregion

		public RegParameter(string name, string key, string valueName, string defaultValue) : base(name, defaultValue)
		{
			m_key = key;
			m_valueName = valueName;
		}

		public RegParameter() : base()
		{
		}

		#region properties
		public override string Value
		{
			get
			{
				string fullkey = "";
				RegistryKey rk = null;

				// Key is relative to a fixed base under HKEY_LOCAL_MACHINE, e.g. Key "Reports"
				// reads SOFTWARE\Brareza\eXpress\Notification Server\Reports.
				fullkey = m_keyBase + @"\" + m_key;

				// The using block disposes the opened key on every return below. OpenSubKey gives
				// null for a path that does not exist, and the next check turns that into a null
				// Value.
				using (rk = Registry.LocalMachine.OpenSubKey(fullkey))
				{
					if (rk == null)
					{
						return null;
					}

					// GetValue returns m_defaultValue when ValueName is missing under an existing
					// key.
					object o = rk.GetValue(m_valueName, m_defaultValue);
					if (o == null)
					{
						return null;
					}
					if (o is string)
					{
						return (string)(o);
					}
					// submit an error event
					Brareza.NS.Logging.EventLog.ReportError("Registry value is not a string.", "RegParameter/Value");
					// Other registry types, such as a DWORD, are logged as an error and read as
					// null rather than converted.
					return null;
				}
			}
			set
			{
				throw(new BrireRenException("Tried to set the value of a registry parameter."));
			}
		}

		/// <summary>
		/// This is always true, so callers treat the parameter as supplied even when the registry
		/// read yields null.
		/// </summary>
		public override bool IsFilled
		{
			get
			{
				return true;
			}
		}

		public override string ParameterType
		{
			get
			{
				return "registry";
			}
		}

		public override string ParameterTypeDescription
		{
			get
			{
				return "Registry";
			}
		}

		public string Key
		{
			get
			{
				return m_key;
			}
			set
			{
				m_key = value;
			}
		}

		public string ValueName
		{
			get
			{
				return m_valueName;
			}
			set
			{
				m_valueName = value;
			}
		}

		#endregion

		// ParameterValue methods
		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("parameter");
			xw.WriteAttributeString("type", "registry");
			// This calls the override below, so the base content comes first, followed by the key
			// and valuename elements.
			ToXmlContent(xw);
			xw.WriteEndElement();
		}

		protected override void ToXmlContent(XmlWriter xw)
		{
			 base.ToXmlContent(xw);
			 if (m_key != null)
			 {
				 xw.WriteElementString("key", m_key);
			 }
			 if (m_valueName != null)
			 {
				 xw.WriteElementString("valuename", m_valueName);
			 }
		}

		public override void FromXml(XmlNode xml)
		{
			base.FromXml(xml);
			XmlNode node;
			node = xml.SelectSingleNode("key");
			XmlNode vnode = xml.SelectSingleNode("valuename");
			// Both child elements are required, and the base content has already been read by the
			// time this throws.
			if(node==null || vnode == null)
			{
				throw (new BrireRenException("register parameter missing keu or valueName"));
			}
			m_key = node.InnerText;
			m_valueName = vnode.InnerText;
		}
	}
}
