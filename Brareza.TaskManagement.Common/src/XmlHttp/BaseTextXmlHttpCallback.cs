/*
 * A base handler for plain-text replies: the subclass writes into a string buffer, which is
 * emitted as one CDATA section after a success result attribute.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.TaskManagement.Common.XmlHttp {
    [ Guid( "72b4efa6-9da1-4ab4-815e-0112aaf50159" ) ]
	public abstract class BaseTextXmlHttpCallback : BaseXmlHttpCallback {
		protected override void WriteResponseRaw( XmlTextWriter xwr ) { 
			StringWriter strwr = new StringWriter();
 
			WriteResponse( strwr );
			
			xwr.WriteAttributeString( "result", "success" );
				
			xwr.WriteCData( strwr.ToString() );
		}
		
		protected abstract void WriteResponse( StringWriter sw );
	}
}
