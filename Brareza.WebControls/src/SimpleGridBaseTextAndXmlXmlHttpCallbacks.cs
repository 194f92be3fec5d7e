using System.Xml;
using System.IO;
using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// This class wraps the return from SimpleGridBaseXmlHttpCallback.
	/// </summary>
	public abstract class SimpleGridBaseTextXmlHttpCallback : SimpleGridBaseXmlHttpCallback
	{
		/// <summary>
		/// Abstract method to contain all rendering code for the XML document child.
		/// This data should be valid XML.
		/// </summary>
		/// <param name="sw">Target stringwriter for HTML to be written to.</param>
		protected abstract void WriteResponse(StringWriter sw);

		/// <summary>
		/// Method called by the SimpleGridBaseXmlHttpCallback class for rendering.
		/// Implementation calls WriteResponse to get child class contents.
		/// </summary>
		/// <param name="xwr">Target XML writer for render.</param>
		protected override void WriteResponseRaw(XmlTextWriter xwr)
		{
			// The child output is buffered first so the result attribute can be written before any
			// content. Attributes must precede child content on the open element.
			StringWriter sw = new StringWriter();
			this.WriteResponse(sw);

			xwr.WriteAttributeString("result","success");
			// WriteRaw inserts the text without escaping or checking it, so WriteResponse must
			// produce well-formed XML.
			xwr.WriteRaw(sw.ToString());
		}
	}

	/// <summary>
	/// This class wraps the return from SimpleGridBaseXmlHttpCallback.
	/// </summary>
	public abstract class SimpleGridBaseXmlXmlHttpCallback : SimpleGridBaseXmlHttpCallback
	{
		/// <summary>
		/// This method is called to write an XML document as the child of this
		/// object's XML writer.
		/// </summary>
		protected abstract void WriteResponse(XmlTextWriter wr);

		/// <summary>
		/// Method called from SimpleGridBaseXmlHttpCallback class for rendering.
		/// Implementation calls WriteResponse to get child class contents.
		/// </summary>
		/// <param name="xwr">Target XML writer for render.</param>
		protected override void WriteResponseRaw(XmlTextWriter xwr)
		{
			StringWriter sw = new StringWriter();
			// The implementation writes through its own writer over a buffer, so its element state
			// does not affect xwr.
			XmlTextWriter wr = new XmlTextWriter(sw);

			this.WriteResponse(wr);

			// Written before the raw content, because any content closes the start tag and no
			// attribute can follow it.
			xwr.WriteAttributeString("result","success");
			xwr.WriteRaw(sw.ToString());
		}
	}
}
