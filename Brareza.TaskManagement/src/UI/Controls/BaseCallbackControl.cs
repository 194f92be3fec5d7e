using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.UI.Controls
{
	[Guid("17e7bdd9-1186-482f-ba7e-ca6e4364d250")]
	public abstract class BaseCallbackControl : WebControl 
	{

		#region public-members
		/// <summary>
		/// Used for the control render to generate more distinct renders
		/// which makes it easier to distinguish tags.
		/// </summary>
		public Guid ControlRenderGuid
		{
			get { return m_controlRenderGuid; }
			set { m_controlRenderGuid = value; }
		}

		public bool IsCallback
		{
			get { return m_bIsCallback; }
			set { m_bIsCallback = value; }
		}

		/// <summary>Function name to call to refresh the control. Call this function after the
		/// page has been rendered.</summary>
		public string RefreshControlFunctionName
		{
			get 
			{
				// ClientID is only final once the control sits in the tree, so the child controls
				// are ensured first.
				EnsureChildControls();
				return ClientID + "Refresh";
			}
		}
		#endregion public-members

		#region protected-members

		protected bool m_bIsCallback = false;
		/// <summary>
		/// A new GUID per instance, so two callback fragments in one response have distinct wrapper
		/// tags.
		/// </summary>
		protected Guid m_controlRenderGuid = Guid.NewGuid();

		/// <summary>
		/// Alows derived classes a way to pass additional paramters onto the callback control.
		/// This is used for controlls like the ClientTaskServerSummaryControl since the callback control
		/// will not know what parameters to pass to this control.
		/// </summary>
		protected virtual string AdditionalCallbackUrlParams
		{
			get { return string.Empty; }
		}
		#endregion protected-members

		#region ctor

		public BaseCallbackControl()
		{
		}
		#endregion

		#region overriden functions
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Register the javascript files on the page.
			Page.ClientScript.RegisterClientScriptInclude( "common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511" );
			Page.ClientScript.RegisterClientScriptInclude( "XmlHttpHelpers.js", "/Brareza/TaskManagement/script/XmlHttpHelpers.js?v=8.1.4511" );
		}

		/// <summary>
		/// A normal render emits a refresh script plus a div with the ClientID; a callback render
		/// wraps the same inner HTML in a tag named after ControlRenderGuid, so the client can find
		/// the fragment and replace the div contents.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			if( !IsCallback )
			{
				writer.WriteLine(@"<script language=""javascript"">");
				// The placeholder braces are doubled because this is a format string. The callback
				// URL names the control by its type GUID, so the callback page can rebuild the
				// control without the original page state.
				writer.WriteLine(
					@"
					function {0}()
					{{
						doXmlHttpCallbackAsync( '{1}', '/Brareza/TaskManagement/Callback/CallbackControlCallback.aspx?Control={2}&ClientID={1}{3}', '{4}', 
							'/Brareza/Console/images/grid/spinner.gif', null, {1}Complete );
					}}
					function {1}Complete( success, ex )
					{{
						if( !success )
							alert( '{5}' );
					}}
				</script>",
					RefreshControlFunctionName, ClientID, GetType().GUID, AdditionalCallbackUrlParams, Resources.GetJavascriptString("loading"), Resources.GetJavascriptString( "refreshException" )
					);

				writer.WriteLine(@"<div id=""{0}"" style=""{1}"">", ClientID, Style.Value );
			}
			else
			{
				// Hyphens are replaced because they are not wanted in the tag name; for example
				// 1a2b-... becomes 1a2b_....
				writer.Write(@"<{0}>", m_controlRenderGuid.ToString().Replace("-", "_") );
			}

			RenderInnerHtml(writer);

			if( !IsCallback )
			{
				writer.WriteLine("</div>");
			}
			else
			{
				writer.Write(@"</{0}>", m_controlRenderGuid.ToString().Replace("-", "_") );
			}
		}

		protected virtual void RenderInnerHtml(HtmlTextWriter writer)
		{
			RenderChildren(writer);
		}
		#endregion overriden functions




		/// <summary>
		/// Used to get the javascript response if the control
		/// as part of the callback function. Any additional java script code needed by the 
		/// control (from CreateChildControls(), etc.) should be output to this writer
		/// as javascript (appended to the content of the callback control print).
		/// </summary>
		public virtual void RenderCallbackScript( StringWriter scriptText )
		{

		}
	}
}
