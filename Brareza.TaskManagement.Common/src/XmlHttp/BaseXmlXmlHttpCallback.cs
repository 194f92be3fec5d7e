/*
 * XML-reply handlers: the subclass writes XML into a cached builder, and the result is inserted
 * raw after a success attribute and any enabled custom attributes. BaseExtendedXmlHttpCallback
 * adds a resourceGuid request parameter that is parsed leniently to a Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.Common.XmlHttp
{
    [ Guid( "9b7364e8-455e-4793-a8d5-a45a96da1bfc" ) ]
	public abstract class BaseXmlXmlHttpCallback : BaseXmlHttpCallback
	{
		readonly Dictionary<string, ResponseTag> _responseAttributes = new Dictionary<string, ResponseTag> {
			{"raw", new ResponseTag {Name = "raw", Value = "", Enabled = false}}
		};

		internal virtual IDictionary<string, ResponseTag> CustomAttributes
		{
			get
			{
				return _responseAttributes;
			}
		}

		protected override void WriteResponseRaw( XmlTextWriter xwr ) {
			string responseText = StringBuilderCache.ToXml( WriteResponse );

			xwr.WriteAttributeString( "result", "success" );

			// Each enabled attribute is written once and then disabled, so it must be re-enabled
			// for every response that needs it; the raw entry starts out disabled.
			foreach( var customAttribute in CustomAttributes.Where( customAttribute => customAttribute.Value.Enabled ) ) {
				xwr.WriteAttributeString( customAttribute.Value.Name, customAttribute.Value.Value );

				customAttribute.Value.Enabled = false;
			}

			xwr.WriteRaw( responseText );
		}

		protected abstract void WriteResponse( XmlTextWriter wr );
	}

	public abstract class BaseExtendedXmlHttpCallback : BaseXmlXmlHttpCallback
	{
		internal Guid ResourceGuid { get { return ParseGuid(Request.Params["resourceGuid"]); } }

		internal Guid ParseGuid( string s )
		{
			Guid result;
			// Null, empty or unparsable text yields Guid.Empty rather than an exception.
			return string.IsNullOrEmpty(s) || !Guid.TryParse( s, out result ) ? Guid.Empty : result;
		}
	}
}
