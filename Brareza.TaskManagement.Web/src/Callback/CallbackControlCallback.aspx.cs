using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.UI;

using Brareza.DotNetLib.Xml;

using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;

using Brareza.DotNetLib.UI.WebControls;

namespace Brareza.TaskManagement.Web.Callback
{
	[Guid("2f3a6690-8e62-4bf7-bfb5-66d3cb51ea48")]
	public class CallbackControlCallback : BrarezaPageInstanceCachePage
	{
		#region Controls

		/// <summary>
		/// Control used to print out my dynamically created control
		/// </summary>
		protected BaseCallbackControl m_control;
		protected HtmlHead m_head;
		protected HtmlForm m_mainForm;

		#endregion

		protected Guid CallbackControlGuid
		{
			get
			{
				// Throws if the Control parameter is missing or not a GUID; CreateChildControls
				// then logs the error and rethrows.
				return new Guid( Page.Request.Params["Control"] );
			}
		}

		/// <summary>
		/// The ID given to the rendered control, taken from the request.
		/// Empty if the request holds none.
		/// </summary>
		protected string CallbackControlID
		{
			get
			{
				return ( Page.Request.Params["ClientID"] == null ) ? string.Empty : Page.Request.Params["ClientID"];
			}
		}

		public CallbackControlCallback()
		{
			// Logs any unhandled page exception for this callback page.
			Error += new EventHandler(CallbackControlCallback_Error);
		}

		private void CallbackControlCallback_Error(object sender, EventArgs args)
		{
			Exception exc = Server.GetLastError();
			EventLog.ReportException("Unhandled exception during CallbackControlCallback", exc );
		}

		#region Render
		/// <summary>
		/// Render out our control.  We know this control will exist.
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render( HtmlTextWriter writer )
		{
			try
			{
				// The whole page is rendered to a buffer first so only the control's part can be
				// taken out of it.
				StringWriter sw = new StringWriter();
				HtmlTextWriter htmlWriter = new HtmlTextWriter( sw );
				base.Render( htmlWriter );

				string allRenderedContent = sw.ToString();

				// get rid the ones that are added by .net
				string startElement = string.Format( "<{0}>", m_control.ControlRenderGuid.ToString().Replace('-', '_'));
				// Keeps just the text between the element named from the control's render Guid,
				// with dashes changed to underscores so the name is a valid XML element name. If
				// either marker is missing, Substring throws and the failure response is written.
				int start = allRenderedContent.IndexOf( startElement ) + startElement.Length;
				int end = allRenderedContent.IndexOf( string.Format( "</{0}>", m_control.ControlRenderGuid.ToString().Replace('-', '_') ) );

				allRenderedContent = allRenderedContent.Substring( start, end - start );
				// The script CDATA markers are stripped because the content is wrapped in a CDATA
				// section below, and CDATA sections cannot nest.
				allRenderedContent = allRenderedContent.Replace( "//<![CDATA[", "" );
				allRenderedContent = allRenderedContent.Replace( "//]]>", "" );

				StringWriter swControlScript = new StringWriter();
				m_control.RenderCallbackScript( swControlScript );
				string controlScript = swControlScript.ToString();

				#region Create XML Document for results to AJAX Request
				StringWriter sw2 = new StringWriter();
				XmlTextWriter xmlWriter = new XmlTextWriter(sw2);

				using (new ElementWriter(xmlWriter, "response"))
				{
					xmlWriter.WriteAttributeString("result", "success");

					using (new ElementWriter(xmlWriter, "html"))
					{
						xmlWriter.WriteCData(allRenderedContent);
					}

					using (new ElementWriter(xmlWriter, "script"))
					{
						xmlWriter.WriteCData(controlScript);
					}
				}
				#endregion

				writer.Write( sw2.ToString() );
			}
			catch( Exception e )
			{
				// On failure the response is a failure element carrying a general message, and
				// the error is logged.
				writer.Write("<response result=\"failure\"><![CDATA[{0}]]></response>","Error rendering control");
				EventLog.ReportException("Error rendering control", e );
			}
		}
		#endregion

		#region CreateChildControls
		/// <summary>
		/// Create the callback control named by the request and add it to the form.
		/// </summary>
		protected override void CreateChildControls() 
		{
			base.CreateChildControls();

			try
			{
				m_control = (BaseCallbackControl)ClassActivator.CreateInstance( CallbackControlGuid );

				// A control must have IsCallback set before it is added so it renders only itself.
				m_control.IsCallback = true; // determines whether we render full blown html or just the control.
				// The client ID comes from the request, so it is HTML-encoded before use.
				m_control.ID = System.Web.HttpUtility.HtmlEncode( CallbackControlID );
				m_mainForm.Controls.Add( m_control );
			}
			catch( Exception e )
			{
				EventLog.ReportException("An exception occurred while attempting to use CallbackControlCallback", e );
				throw;
			}
		}
		#endregion

		#region Page Load

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The reply is XML, uncached and UTF-8, so that clients always get fresh control
			// markup.
			Response.Clear();
			Response.Buffer = true;
			Response.ContentType = "text/xml";
			Response.ContentEncoding = Encoding.UTF8;
			Response.Cache.SetNoServerCaching();
			Response.CacheControl = "no-cache";
			Response.AddHeader("pragma", "no-cache");
			Response.Expires = -1;
		}

		#endregion

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
