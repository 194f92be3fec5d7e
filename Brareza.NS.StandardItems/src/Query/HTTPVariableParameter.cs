/*
 * Represents a query parameter whose value comes from one named web server variable. The chosen
 * VariableTypes member is written to, and read back from, the "variable" attribute of a parameter
 * element of type "http". Its name is later used as the key when SetServerVariables copies the
 * value out of a server variable collection.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml;
using System.Data;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Summary description for HTTPVariableParameter.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Guid("F21CCCC4-2FAD-405b-A5A6-C0C2DA253ABC")]
	public class HTTPVariableParameter : Parameter
	{
		public HTTPVariableParameter(string name, VariableTypes variable)
			: base(name)
		{
			mVariable = variable;
			// Values taken from a NameValueCollection are strings, so the parameter is typed as
			// NVarChar.
			this.ValueType = SqlDbType.NVarChar; 
		}

		/// <summary>
		/// Used before FromXml fills the object; until then mVariable keeps its URL default and
		/// ValueType is not set here.
		/// </summary>
		public HTTPVariableParameter() {  }

		#region Serialization
		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("parameter");
				xw.WriteAttributeString("type", "http");
				xw.WriteAttributeString("variable", mVariable.ToString() );
				// Base content is written after the two attributes because XmlWriter requires
				// attributes before any child content of the element.
				base.ToXmlContent(xw);
			xw.WriteEndElement();
		}

		protected override void ToXmlContent(XmlWriter xw)
		{
			base.ToXmlContent (xw);
		}

		public override void FromXml(XmlNode xml)
		{
			// Enum.Parse with ignoreCase false, so the attribute must match a member name exactly,
			// e.g. "QUERY_STRING". A missing attribute throws NullReferenceException and an
			// unknown name throws ArgumentException, before the base fields are read.
			mVariable = (VariableTypes) Enum.Parse( typeof(VariableTypes), xml.Attributes["variable"].Value, false );
			base.FromXml(xml);
		}
		#endregion
		#region Properties
		public VariableTypes Variable
		{
			get
			{
				return mVariable;
			}
		}
		#endregion

		public void SetServerVariables( NameValueCollection serverVariables )
		{
			// The enum member name is the lookup key, e.g. VariableTypes.QUERY_STRING looks up
			// "QUERY_STRING"; when the collection has no such key the indexer returns null, and
			// that null becomes the value.
			m_value = serverVariables[ mVariable.ToString() ];
		}
		#region Overriden Inherited Attributes
		/// <summary>
		/// Returns a string, suitable to display the contents of this Parameter to the user.
		/// For example, if this parameter contained an error code, the DisplayString
		/// might be "Windows Error Code".
		/// </summary>
		public override string DisplayString
		{
			get
			{
				return mVariable.ToString();
			}
		}

		public override string ParameterType
		{
			get
			{
				return "http"; // only-localize
			}
		}

		public override bool IsFilled
		{
			get
			{
				// Always true, even before SetServerVariables has run or when it stored null.
				return true;
			}
		}

		public override string ParameterTypeDescription 
		  {
		    get {return "HTTP";}
		  }	
		#endregion

		#region Private Fields
		/// <summary>
		/// URL is the variable kept by the parameterless constructor when no XML is loaded.
		/// </summary>
		private VariableTypes mVariable = VariableTypes.URL;
		#endregion

		public enum VariableTypes
		{
			ALL_HTTP,
			ALL_RAW,
			APPL_MD_PATH,
			APPL_PHYSICAL_PATH,
			AUTH_TYPE,
			AUTH_USER,
			AUTH_PASSWORD,
			LOGON_USER,
			REMOTE_USER,
			CERT_COOKIE,
			CERT_FLAGS,
			CERT_ISSUER,
			CERT_KEYSIZE,
			CERT_SECRETKEYSIZE,
			CERT_SERIALNUMBER,
			CERT_SERVER_ISSUER,
			CERT_SERVER_SUBJECT,
			CERT_SUBJECT,
			CONTENT_LENGTH,
			CONTENT_TYPE,
			GATEWAY_INTERFACE,
			HTTPS,
			HTTPS_KEYSIZE,
			HTTPS_SECRETKEYSIZE,
			HTTPS_SERVER_ISSUER,
			HTTPS_SERVER_SUBJECT,
			INSTANCE_ID,
			INSTANCE_META_PATH,
			LOCAL_ADDR,
			PATH_INFO,
			PATH_TRANSLATED,
			QUERY_STRING,
			REMOTE_ADDR,
			REMOTE_HOST,
			REMOTE_PORT,
			REQUEST_METHOD,
			SCRIPT_NAME,
			SERVER_NAME,
			SERVER_PORT,
			SERVER_PORT_SECURE,
			SERVER_PROTOCOL,
			SERVER_SOFTWARE,
			URL,
			/// <summary>
			/// HTTP_ADDITIONAL
			/// </summary>
			HTTP_CONNECTION,
			HTTP_ACCEPT,
			HTTP_ACCEPT_ENCODING,
			HTTP_ACCEPT_LANGUAGE,
			HTTP_AUTHORIZATION,
			HTTP_COOKIE,
			HTTP_HOST,
			HTTP_USER_AGENT,
		}
	}
}
