using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI
{
	[System.Runtime.InteropServices.GuidAttribute("DC02DB3A-F369-48c1-B32E-B9B3B423ACA1")]
	public class VirtualControlHandler : System.Web.UI.Page, System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
	{
		protected System.Web.UI.WebControls.PlaceHolder messageHolder;

		private Guid m_class = Guid.Empty;
		private string m_message = string.Empty;
		BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(VirtualControlHandler));

		HtmlForm m_form;

		public VirtualControlHandler(Guid controlClass)
		{
			m_class = controlClass;
		}

		public VirtualControlHandler() 
		{
		}

		protected override void OnInit(EventArgs e)
		{
			if (!Page.IsPostBack && !Page.IsCallback)
			{
				EnsureChildControls();

				if (Header != null)
				{
					HtmlLink cssLink = new HtmlLink();
					cssLink.Attributes.Add("type", "text/css");
					cssLink.Attributes.Add("rel", "stylesheet");
					cssLink.Attributes.Add("media", "screen");
					cssLink.Href = "/Brareza/brareza7.css";
					Header.Controls.Add(cssLink);
				}
			}
			base.OnInit (e);
		}
				
		protected override void CreateChildControls()
		{
			Controls.Clear();

			// Set the default page template for the virtual window
			SetBlankPageTemplate(this);

			// ViewState isn't needed for the default page
			EnableViewState = false;

			// Add the default content
			// Default message
			IParserAccessor parser = m_form;
			if (parser != null)
			{
				HtmlGenericControl hgcMessage = new HtmlGenericControl("h4");
				hgcMessage.Controls.Add(new LiteralControl(m_rm.GetString("Heading_VirtualControlHandler")));
				parser.AddParsedSubObject(hgcMessage);

				HtmlGenericControl panel = new HtmlGenericControl("div");
				panel.Style.Add(HtmlTextWriterStyle.Margin, "1em");
				panel.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
				panel.Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
				panel.Style.Add(HtmlTextWriterStyle.BorderColor, "#F1F1F1");
				panel.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#FAFAFA");

				messageHolder = new PlaceHolder();
				messageHolder.ID = "messageHolder";
				messageHolder.Controls.Add(new LiteralControl(m_message));
				panel.Controls.Add(messageHolder);

				parser.AddParsedSubObject(panel);
			}

			base.CreateChildControls();

			// Prevent DataBind from calling CreateChildControls
			ChildControlsCreated = true;
		}

		public override void ProcessRequest(HttpContext context)
		{
			try
			{
				Control window = null;	// New window

				if (context != null)
				{
					#region Load the control

					if(m_class == Guid.Empty && !String.IsNullOrEmpty(context.Request["ControlClass"])) 
					{
						try 
						{
							m_class = new Guid(context.Request["ControlClass"]);
						}
							// Looks like the passed in GUID wasn't correct...
						catch (FormatException) 
						{
							EventLog.ReportError(string.Format("Virtual window error. '{0}' is not a valid GUID.", context.Request["ControlClass"]));
						}
					}
					if (m_class != Guid.Empty)
					{
						bool pageAlreadyHadTemplate = false;

						window = ClassActivator.CreateInstance(m_class) as Control;
						if (window == null)
						{
							m_message = m_rm.GetString("Message_ControlNotFound");
							throw new Exception(string.Format("No implementation for control found for GUID '{0}'.", 
								m_class.ToString()));
						}
                        Page page = window as Page;

						// When the caller is another Page, the caller generally has
						// a template which we shouldn't reset; we assume the control
						// knows what it is doing.  This only happens when the control
						// is a Page, because if the control has a template then it
						// doesn't make sense to use a virtual window.  A WebControl
						// cannot have a template.
						if(page != null)
						{
							pageAlreadyHadTemplate = true;
						}
						else
						{
							page = new BrarezaPage();
							page.EnableViewState = true;
							page.EnableViewStateMac = true;
							page.EnableEventValidation = false;
							page.ViewStateEncryptionMode = ViewStateEncryptionMode.Never;
						}

						SetBlankPageTemplate(page);

						if(!pageAlreadyHadTemplate)
						{
							WebControl wc = window as WebControl;
							if (wc == null)
							{
								m_message = m_rm.GetString("Message_PageOrControl");
								throw new Exception(string.Format("Implementation of control '{0}' not supported. " +
									"Must be either WebControl or Page.",  m_class.ToString()));
							}
							wc.ID = "CustomControl";
                            IParserAccessor parser = m_form;
							if (parser != null)
							{
								parser.AddParsedSubObject(wc);
							}
						}

						page.ProcessRequest(context);
					}
						#endregion
						// Load the page
					else if (!string.IsNullOrEmpty(context.Request["PagePath"]))
					{
						string relativePath = context.Request["PagePath"];
						string path = context.Server.MapPath(relativePath);

						System.Security.Principal.IPrincipal user = context.User ?? new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(string.Empty), new string[0]);
						if (!System.Web.Security.UrlAuthorizationModule.CheckUrlAccessForPrincipal(VirtualPathUtility.Combine(context.Request.FilePath, relativePath), user, context.Request.HttpMethod))
						{
							throw new Exception(string.Format("Access to page '{0}' is not permitted.", relativePath));
						}

						Page requestedPage = (Page)PageParser.GetCompiledPageInstance(relativePath,	path, context);
						if (requestedPage != null)
						{
							requestedPage.ProcessRequest(context);
						}
					}
					else
					{
						m_message = m_rm.GetString("Message_NoContent");
						base.ProcessRequest(context);
					}
				}	
			}
			catch (System.Threading.ThreadAbortException){}
			catch(Exception ex)
			{
			    EventLog.ReportException(string.Format("Failed to construct the dynamic virtual window."), ex);
				if(string.IsNullOrEmpty(m_message))
				{
					m_message = m_rm.GetString("Message_UnexpectedException");
				}
				base.ProcessRequest(context);
			}
		}

		protected virtual void SetBlankPageTemplate(Page page)
		{
			// First, clear all controls because we might have loaded another
			// page which gave us some controls.
			page.Controls.Clear();

			IParserAccessor parser = page;
			if (parser != null)
			{
				// Set the DOCTYPE one way by code, but it is not persistent because
				//  viewstate is blank for "page".
				LiteralControl docType = new LiteralControl("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n<html xmlns=\"http://www.w3.org/1999/xhtml\">");
				page.Controls.Add(docType);

				if(page.Header == null)
				{
					HtmlHead head = new HtmlHead();
					HtmlMeta meta = new HtmlMeta();
					meta.HttpEquiv = "pragma";
					meta.Content = "no-cache";
					head.Controls.Add(meta);
					HtmlMeta cacheMeta = new HtmlMeta();
					cacheMeta.HttpEquiv = "Cache-Control";
					cacheMeta.Content = "no-cache";
					head.Controls.Add(cacheMeta);
					HtmlMeta expiresMeta = new HtmlMeta();
					expiresMeta.HttpEquiv = "Expires";
					expiresMeta.Content = "-1";
					head.Controls.Add(expiresMeta);
					HtmlMeta compatMeta = new HtmlMeta();
					compatMeta.HttpEquiv = "X-UA-Compatible";
					compatMeta.Content = "IE=EmulateIE7";
					head.Controls.Add(compatMeta);
					HtmlLink cssLink = new HtmlLink();
					cssLink.Href = "/Brareza/brareza7.css";
					cssLink.Attributes.Add("type", "text/css");
					cssLink.Attributes.Add("rel", "stylesheet");
					cssLink.Attributes.Add("media", "screen");
					head.Controls.Add(cssLink);

					parser.AddParsedSubObject(head);
				}

				LiteralControl body = new LiteralControl(@"<body class=""Page"">");
				parser.AddParsedSubObject(body);

				if(page.Form == null)
				{
					m_form = new HtmlForm();
					m_form.ID = "Form1";
					m_form.Style.Add(HtmlTextWriterStyle.Margin, "0px");
					m_form.Style.Add(HtmlTextWriterStyle.Padding, "0px");

					parser.AddParsedSubObject(m_form);
				}

				LiteralControl endTags = new LiteralControl("</body></html>");
				parser.AddParsedSubObject(endTags);
			}
		}

		/// <summary>
		/// <para>Acquires the virtual window path (see <see cref="VirtualControlHandler" />) to a iesired control and 
		/// passes on all necessary HTTP request parameters.
		/// </para>
		/// </summary>
		/// <param name="context">The HTTP context instance (which is autmotically created from the <c>HttpContext.Current</c> property) 
		/// to take the current HTTP parameter entries from.</param>
		/// <param name="controlClassGuid">GUID of the class for which the virtual window path is required.</param>
		/// <param name="queryParameters">Paramters which are set as additional query paramters for the virtual window path.</param>
		/// <param name="transferCurrentQuery">Whether to copy the current query string to the virtual window's query string.</param>
		/// <returns>Virtual window patch (see <see cref="VirtualControlHandler" />).</returns>
		public static string GetVirtualWindowPath(HttpContext context, Guid controlClassGuid, IDictionary<string, string> queryParameters, bool transferCurrentQuery)
		{
			if(context != null) return GetVirtualWindowPath(context.Request, controlClassGuid, queryParameters, transferCurrentQuery);
			return GetVirtualWindowPath((HttpRequest)null, controlClassGuid, queryParameters, transferCurrentQuery);
		}

		/// <summary>
		/// <para>Acquires the virtual window path (see <see cref="VirtualControlHandler" />) to a iesired control and 
		/// passes on all necessary HTTP request parameters.
		/// </para>
		/// </summary>
		/// <param name="page">The page instance to take the Page.Request instance from.</param>
		/// <param name="controlClassGuid">GUID of the class for which the virtual window path is required.</param>
		/// <param name="queryParameters">Paramters which are set as additional query paramters for the virtual window path.</param>
		/// <param name="transferCurrentQuery">Whether to copy the current query string to the virtual window's query string.</param>
		/// <returns>Virtual window patch (see <see cref="VirtualControlHandler" />).</returns>
		public static string GetVirtualWindowPath(Page page, Guid controlClassGuid, IDictionary<string, string> queryParameters, bool transferCurrentQuery)
		{
			if(page != null) return GetVirtualWindowPath(page.Request, controlClassGuid, queryParameters, transferCurrentQuery);
			return GetVirtualWindowPath((HttpRequest)null, controlClassGuid, queryParameters, transferCurrentQuery);
		}

		public static string GetVirtualWindowPath(Page page, Guid controlClassGuid)
		{
			return GetVirtualWindowPath(page, controlClassGuid, null, false);
		}

		/// <summary>
		/// <para>Acquires the virtual window path (see <see cref="VirtualControlHandler" />) to a iesired control and 
		/// passes on all necessary HTTP request parameters.
		/// </para>
		/// </summary>
		/// <param name="request">The HTTP request instance to take the current HTTP query entries from.</param>
		/// <param name="controlClassGuid">GUID of the class for which the virtual window path is required.</param>
		/// <param name="queryParameters">Paramters which are set as additional query paramters for the virtual window path.</param>
		/// <param name="transferCurrentQuery">Whether to copy the current query string to the virtual window's query string.</param>
		/// <returns>Virtual window patch (see <see cref="VirtualControlHandler" />).</returns>
		protected static string GetVirtualWindowPath(HttpRequest request, Guid controlClassGuid, IDictionary<string, string> queryParameters, bool transferCurrentQuery)
		{
			System.Text.StringBuilder virtualWindowPath = new System.Text.StringBuilder("");
			
			if(request != null) {
				virtualWindowPath.Append(request.ApplicationPath);
				if(!request.ApplicationPath.EndsWith("/")) virtualWindowPath.Append("/");
			}
			virtualWindowPath.Append("VirtualWindow.axd");

			IDictionary<string, string> queries = new Dictionary<string, string>();
			if(transferCurrentQuery && request != null) {
				// Copy all entries:
				foreach(string key in request.QueryString.Keys) {
					if(key == null) continue;
					string value = (string.IsNullOrEmpty(request.QueryString[key]) ? string.Empty : request.QueryString[key]);
					if(queries.ContainsKey(key)) queries[key] = value;
					else queries.Add(key, value);
				}
			}

			if(queryParameters != null) {
				// Copy all entries:
				foreach(KeyValuePair<string, string> query in queryParameters) {
					if (!string.IsNullOrEmpty(query.Key))
					{
						string value = (string.IsNullOrEmpty(query.Value) ? string.Empty : query.Value);
						if (queries.ContainsKey(query.Key)) queries[query.Key] = value;
						else queries.Add(query.Key, value);
					}
				}
			}

			// Always overwrite the control class:
			if(queries.ContainsKey("ControlClass")) queries["ControlClass"] = controlClassGuid.ToString();
			else queries.Add("ControlClass", controlClassGuid.ToString());

			// Produce the final query string:
			if(queries.Count > 0) {
				virtualWindowPath.Append("?");
                bool constraintFlag = true;
				foreach(KeyValuePair<string, string> query in queries) {
					if(!constraintFlag) virtualWindowPath.Append("&");
					virtualWindowPath.Append(System.Web.HttpUtility.UrlEncode(query.Key));
					virtualWindowPath.Append("=");
					virtualWindowPath.Append(System.Web.HttpUtility.UrlEncode(query.Value));
                    constraintFlag = false;
				}
			}

			return virtualWindowPath.ToString();
		}	
	}
}
