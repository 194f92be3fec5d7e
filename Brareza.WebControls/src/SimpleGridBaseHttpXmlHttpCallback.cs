using System.Xml;
using System.IO;
using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// http_xmlhttp callback which passes through the HTML response.
	/// </summary>
	public abstract class SimpleGridBaseHttpXmlHttpCallback : SimpleGridBaseXmlHttpCallback
	{
		/// <summary>
		/// Write the response to the client.
		/// </summary>
		/// <param name="xwr">The XML TextWriter to write the response to.</param>
		protected override void WriteResponseRaw(XmlTextWriter xwr)
		{

			StringWriter swHtml = new StringWriter();
			StringWriter swJavaScript = new StringWriter();

			HtmlTextWriter hr = new HtmlTextWriter (swHtml);
				
			// Both parts are rendered into buffers first, so an exception from a derived class
			// leaves no partial reply in the XML writer.
			WriteHtmlResponse(hr);
			WriteJavaScriptResponse(swJavaScript);

			// The attribute has to be written before any child element, while the enclosing start
			// tag is still open; after the html element it could no longer be added.
			xwr.WriteAttributeString("result", "success");

			//Write <html> element
			using (new SimpleGridElementWriter(xwr, "html"))
			{
				// XmlTextWriter rejects CDATA text that contains "]]>", so such text is written escaped.
				string html = swHtml.ToString();
				if (html.IndexOf("]]>") >= 0)
					xwr.WriteString(html);
				else
					xwr.WriteCData(html);
			}

			//Write <script> element
			using (new SimpleGridElementWriter(xwr, "script"))
			{
				// Without an override, this still emits an empty script element.
				xwr.WriteCData(swJavaScript.ToString());
			}
		}


		/// <summary>
		/// Override this method to specify JavaScript to stream.
		/// </summary>
		protected virtual void WriteJavaScriptResponse(StringWriter sw) 
		{
			//Override to write JavaScript.
		}
		

		/// <summary>
		/// Derived classes should override this and write the response HTML
		/// to the given writer.
		/// </summary>
		protected abstract void WriteHtmlResponse(HtmlTextWriter wr);


	}
}
