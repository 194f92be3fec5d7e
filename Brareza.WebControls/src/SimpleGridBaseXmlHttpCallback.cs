using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// Base handler that answers a grid's XML HTTP callback with an XML response.
	/// </summary>
	public abstract class SimpleGridBaseXmlHttpCallback : IHttpHandler
	{
		/// <summary>
		/// The current request.
		/// </summary>
		protected HttpRequest m_request;
		/// <summary>
		/// The current response.
		/// </summary>
		protected HttpResponse m_response;

		/// <summary>
		/// Writes the content of the response element.
		/// </summary>
		protected abstract void WriteResponseRaw(XmlTextWriter xwr);
		
		/// <summary>
		/// Gets or sets the current request.
		/// </summary>
		public HttpRequest Request
		{
			get	{ return m_request; }
			set	{ m_request = value; }
		}

		/// <summary>
		/// Gets or sets the current response.
		/// </summary>
		public HttpResponse Response
		{
			get	{ return m_response; }
			set	{ m_response = value; }
		}

		public SimpleGridBaseXmlHttpCallback()
		{
		}

		/// <summary>
		/// The handler is not reusable.
		/// </summary>
		virtual public bool IsReusable
		{
			get { return false; }
		}
	
		/// <summary>
		/// Writes the XML response for the callback.
		/// </summary>
		/// <param name="context">The current HTTP context.</param>
		virtual public void ProcessRequest(
			HttpContext context)
		{
			m_request = context.Request;
			m_response = context.Response;

			using ( StreamWriter sw
				= new StreamWriter( context.Response.OutputStream , Encoding.UTF8 ) )
			{
				XmlTextWriter xmlWriter = new XmlTextWriter( sw );
				// The root element is opened before the headers are set. With buffering on, the
				// headers still go out before any body bytes.
				xmlWriter.WriteStartElement("response");
	
				// Disable caching of this page
				context.Response.Buffer = true;
				context.Response.ContentType = "text/xml";
				context.Response.ContentEncoding = Encoding.UTF8;
				context.Response.Cache.SetNoServerCaching();
				context.Response.CacheControl = "no-cache";
				context.Response.AddHeader("pragma","no-cache");
				context.Response.Expires = -1;

				try
				{
					WriteResponseRaw( xmlWriter );
				}
				catch( Exception ex )
				{
					// The attribute can only be written while the root start tag is still open. If
					// WriteResponseRaw has already written content, the exception is passed on.
					if ( xmlWriter.WriteState != WriteState.Element )
						throw;
					xmlWriter.WriteAttributeString("result", "failure");
					xmlWriter.WriteCData( ex.Message );
				}
				finally
				{
					// The root is always closed, even after a failure, so the response stays
					// well-formed XML. Disposing the StreamWriter then flushes it.
					xmlWriter.WriteEndElement();
				}
			}
		}
	}
}
