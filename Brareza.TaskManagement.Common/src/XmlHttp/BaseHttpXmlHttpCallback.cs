/*
 * A base handler whose reply carries both HTML and script. Subclasses render HTML into one buffer
 * and optional JavaScript into another. Both buffers are then written as CDATA inside html and
 * script child elements, after a success result attribute.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Web.UI;
using Brareza.DotNetLib.Xml;
using XmlTextWriter = System.Xml.XmlTextWriter;

namespace Brareza.TaskManagement.Common.XmlHttp {
    [ Guid( "e2171242-f5d9-414b-8ead-f0e6df87da01" ) ]
	public abstract class BaseHttpXmlHttpCallback : BaseXmlHttpCallback {
		protected override void WriteResponseRaw( XmlTextWriter xwr ) { 
			StringWriter htmlStrWriter = new StringWriter();
			StringWriter jsStrWriter = new StringWriter();
			HtmlTextWriter htmlWriter = new HtmlTextWriter( htmlStrWriter );
			
			WriteHtmlResponse(htmlWriter);
			WriteJavaScriptResponse(jsStrWriter);
			
			// Attributes must be written before any child element opens, so result is set after
			// rendering but ahead of the html element.
			xwr.WriteAttributeString( "result", "success" );
				
			using( new ElementWriter( xwr, "html" ) ) {
				xwr.WriteCData( htmlStrWriter.ToString() );
			}

			using( new ElementWriter( xwr, "script" ) ) {
				xwr.WriteCData( jsStrWriter.ToString() );
			}
		}
		
		protected abstract void WriteHtmlResponse( HtmlTextWriter wr );
		
		protected virtual void WriteJavaScriptResponse(StringWriter sw) { }
	}
}
