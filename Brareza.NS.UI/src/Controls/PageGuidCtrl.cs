using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.NS.StandardItems.Query;



namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// PageGuidCtrl inserts a Guid which serves to identify the physical page.
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:PageGuidCtrl runat=server></{0}:PageGuidCtrl>")]
    [Obsolete("This class will be removed or made internal to the platform.")]
	public class PageGuidCtrl : WebControl
	{
		/// <summary>
		/// Used as the hidden form field name, the form attribute name and the element id the
		/// client script looks up.
		/// </summary>
		public static readonly string BrarezaPageGuid = "BRAREZA_PAGE_GUID";
		
		private string text; // default value
		Page m_page;

		public PageGuidCtrl(Page page)
		{
			m_page = page;
		}
		public PageGuidCtrl()
		{
		}

		[Bindable(true), 
			Category("Appearance"), 
			DefaultValue("")]
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		protected Page InternalPage
		{
			get
			{
				if (m_page == null)
				{
					m_page = Page;
				}
				return m_page;
			}

		}
		public Guid PageGuid
		{
			get
			{
				Guid g = Guid.Empty;
				// After a postback the Guid comes from the hidden field, so it stays the same
				// across round trips.
				if (InternalPage.Request.Form[PageGuidCtrl.BrarezaPageGuid] != null)  // this will be not null if this has already been set and then posted back
				{
					// Throws a FormatException if the posted field is not a valid Guid.
					g = new Guid(InternalPage.Request.Form[PageGuidCtrl.BrarezaPageGuid]);
				}
				else
				{
					lock (typeof(PageGuidCtrl))
					{
						HtmlForm hForm = null;
						HtmlForm firstForm = null;

						// Top-level controls of the page are searched first; the first form that
						// already carries the attribute wins.
						foreach (Control c in InternalPage.Controls)
						{
							hForm = (c as HtmlForm);
							if (hForm!= null)
							{
								if (firstForm == null)
								{
									firstForm = hForm;
								}
								if (hForm.Attributes[PageGuidCtrl.BrarezaPageGuid] != null)
								{
									g = new Guid(hForm.Attributes[PageGuidCtrl.BrarezaPageGuid]);
									break;
								}
							}
						}
						if (firstForm == null && InternalPage.Form != null)
						{
							firstForm = InternalPage.Form;
							if (firstForm.Attributes[PageGuidCtrl.BrarezaPageGuid] != null)
							{
								g = new Guid(firstForm.Attributes[PageGuidCtrl.BrarezaPageGuid]);
							}
						}
						// On first use a new Guid is stored on the first form, so later reads
						// during the same request return the same value.
						if (Guid.Empty == g && firstForm != null)
						{
							// this is to capture the Guid on Load (not PreRender)
							g = Guid.NewGuid();
							firstForm.Attributes[PageGuidCtrl.BrarezaPageGuid] = g.ToString();
						}
					}
				}
				return g;
			}
		}

		/// <summary>
		/// Registering while view state is saved adds the hidden field before the page renders.
		/// </summary>
		protected override object SaveViewState()
		{
			ManualRegisterPageGuid();
			return base.SaveViewState();
		}

		public void ManualRegisterPageGuid()
		{
			lock( typeof(PageGuidCtrl) )
			{
				// The startup-script key acts as a once-per-page flag, so the hidden field is
				// added only once.
				if(!InternalPage.ClientScript.IsStartupScriptRegistered(typeof(PageGuidCtrl), PageGuidCtrl.BrarezaPageGuid))
				{
					InternalPage.ClientScript.RegisterStartupScript(typeof(PageGuidCtrl), PageGuidCtrl.BrarezaPageGuid, "<!-- BrarezaPageGuid -->");
					RenderClientSidePageGuidFunction(InternalPage);

					// Only register when needed
					InternalPage.ClientScript.RegisterHiddenField(PageGuidCtrl.BrarezaPageGuid, this.PageGuid.ToString());
				}
			}
		}
	


		// call this on the client side to get the Aperture PageGuid
		public static string BrarezaPageGuidFunction( Page page)
		{
			RenderClientSidePageGuidFunction(page);
			// return JavaScript expression that evaluates to Aperture Guid
			return "GetBrarezaPageGuid()";
		}

		public static void RenderClientSidePageGuidFunction(Page page)
		{

			// The double braces are escapes for String.Format; they produce the literal braces of
			// the JavaScript function.
			string clientSideScript =
			String.Format(
				"<script type=\"text/javascript\">"
					+ "function {0} "
					+ "{{var strHiddenGuid = document.getElementById( \"{1}\" );"
					+ "if ( strHiddenGuid != null ) {{ return strHiddenGuid.value; }} "
					+ "else {{ return \"{2}\"; }} }}"
					+ "</script>",
				"GetBrarezaPageGuid()",
				PageGuidCtrl.BrarezaPageGuid,
				System.Guid.Empty);

			if (!page.ClientScript.IsClientScriptBlockRegistered(typeof(PageGuidCtrl), "PageGuidFunctionScriptBlock"))
			{
				page.ClientScript.RegisterClientScriptBlock(typeof(PageGuidCtrl), "PageGuidFunctionScriptBlock", clientSideScript);
			}
		}


	}
}
