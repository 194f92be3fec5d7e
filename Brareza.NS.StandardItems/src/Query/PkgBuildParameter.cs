/*
 * Build-number parameter that reads a "version" value through its RegParameter base, rooted at a
 * fixed key path, and exposes only the revision component. If the value is missing or cannot be
 * parsed, it logs an error and yields "0". The value cannot be set. Its XML form is a "parameter"
 * element of type "packagebuild" with name and key attributes, and FromXml requires both
 * attributes.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Xml;

using Brareza.NS;
using Brareza.NS.Exceptions;
using System.Web;

namespace Brareza.NS.StandardItems.Query
{
	[Serializable]
	[Guid("8C24DB3B-F56A-4915-8616-539A28300F2F")]
	[System.Obsolete( "6.0 reporting will be removed at some future date." )]
	public class PkgBuildParameter : RegParameter
	{
		private const string BuildKeyBase = @"SOFTWARE\Brareza\eXpress";
		private const string versionValueName = "version";
		private const string DefaultBuild="0";

		public PkgBuildParameter(string name, string key)
			:base(name, key, versionValueName, null)
		{
			// Key lookups for this parameter are rooted at BuildKeyBase.
			m_keyBase = BuildKeyBase;
		}

		public PkgBuildParameter()
		{
		}

		public override string Value
		{
			get 
			{ 
				// The result is recomputed and stored in m_value on every read.
				string version = base.Value;
				if (version == null)
				{
                    Brareza.NS.Logging.EventLog.ReportError(string.Format("Unable to find build number version from registry for parameter: {0}, key: {1}.", m_name, m_key), "PkgBuildParameter/Value");
					m_value = DefaultBuild;
				}
				else
				{
					try 
					{
						System.Version versionObj = new System.Version(version);
						m_value = versionObj.Revision.ToString();
					}
					catch (Exception)
					{
                        Brareza.NS.Logging.EventLog.ReportError(string.Format("Unable to convert version from registry into build number. Parameter: {0}, key: {1}, value: {2}.", m_name, m_key, version), "PkgBuildParameter/Value");
						m_value = DefaultBuild;
					}
				}
				return m_value;
			}
			set
			{
				// The value is always derived from the stored version, so any assignment throws.
				throw new BrireRenException( "Tried to set the value of a packagebuild parameter.");
			}
		}
		
		public override void ToXml( System.Xml.XmlWriter xw )
		{
			xw.WriteStartElement( "parameter" );
			xw.WriteAttributeString( "type", "packagebuild" );
			ToXmlContent( xw );
			xw.WriteEndElement();
		}
		
		protected override void ToXmlContent( System.Xml.XmlWriter xw )
		{
			xw.WriteAttributeString( "name", m_name );
			xw.WriteAttributeString( "key", m_key );
		}

		/// <summary>
		/// Throws unless both the name and key attributes are present.
		/// </summary>
		public override void FromXml( XmlNode xml )
		{
			XmlAttribute nameAttrib = xml.Attributes[ "name" ];
			XmlNode keyNode = xml.Attributes[ "key" ];

			if ( nameAttrib == null || keyNode == null )
			{
				throw new BrireRenException( "register parameter missing name or key" );
			}
			m_name = nameAttrib.Value;
			m_key = keyNode.Value;
		}

	}
}
