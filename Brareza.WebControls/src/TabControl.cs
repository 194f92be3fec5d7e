using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.Design.WebControls;
using System.Web.UI.Design;
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using ComponentArt.Web.UI;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	[Guid("841A8A2C-3181-4b67-990F-410397AAB158")]
	[ToolboxData("<{0}:TabControl runat=\"server\"></{0}:TabControl>")]
	[Designer(typeof(TabControlDesigner))]
	[ToolboxBitmap(typeof(TabHostControl), "TabHostControl.TabControl.bmp")]
	[PersistChildren(true)]
	[ParseChildren(false)]
	[ControlBuilder(typeof(BrarezaCompositeControlBuilder))]
	public class TabControl : BrarezaCompositeControl
	{
		private string _ClientSideOnSelect = string.Empty;
		private TabLoadMethods _LoadMethod = TabLoadMethods.Standard;
		private string _Text;
		private string _ContentUrl;
		private bool _Visible = true;
		
		
		/// <summary>
		/// The name of a client-side function to run when the tab is selected.
		/// </summary>
		[Category("Brareza"),
		Localizable(false),
		DefaultValue(""),
		Description("The name of a client-side function to run when the tab is selected.")]
		public string ClientSideOnSelect
		{
			get
			{
				return _ClientSideOnSelect;
			}
			set
			{
				_ClientSideOnSelect = value;
			}
		}

		/// <summary>
		/// The text for the tab.
		/// </summary>
		[Category("Brareza"),
		Description("The text for the tab."),
		DefaultValue(""),
		Localizable(false)]
		public string Text
		{
			get
			{
				return _Text;
			}
			set
			{
				_Text = value;
			}
		}

		/// <summary>
		/// A URL to point the contents of the tab control to
		/// </summary>
		[Category("Brareza"),
		Description("A URL to point the contents of the tab control to"),
		DefaultValue(""),
		Localizable(false)]
		public string ContentUrl
		{
			get
			{
				return _ContentUrl;
			}
			set
			{
				_ContentUrl = value;
			}
		}

		/// <summary>
		/// Shows or hides the tab.
		/// </summary>
		[Category("Brareza"),
		Description("Shows or hides the tab."),
		DefaultValue(true),
		Localizable(false)]
		public override bool Visible
		{
			get
			{
				return _Visible;
			}
			set
			{
				_Visible = value;
			}
		}

		/// <summary>
		/// The load method of the tab.
		/// </summary>
		[Category("Brareza"),
		Description("The load method of the tab."),
		DefaultValue(""),
		Localizable(false)]
		public TabLoadMethods LoadMethod
		{
			get
			{
				return _LoadMethod;
			}
			set
			{
				_LoadMethod = value;
			}
		}

		/// <summary>
		/// Hides the base Controls: in Standard mode, children go into the callback's content and
		/// not straight into the tab.
		/// </summary>
		public System.Web.UI.ControlCollection Controls
		{
			get
			{
				if(LoadMethod == TabLoadMethods.Standard)
				{
					return TabCallback.Content.Controls;
				}
				else
				{
					return base.Controls;
				}
			}
		}

		/// <summary>
		/// The event that gets fired when the tab is loaded.
		/// </summary>
		[Category("Brareza"),
		Description("The event that gets fired when the tab is loaded."),
		DefaultValue(""),
		Localizable(false)]
		public event TabControlEventHandler TabLoad;
	
		protected override System.Web.UI.HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		protected override void OnLoad(EventArgs e)
		{

			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				// Padding applies only to inline content; a framed tab fills its area.
				if(String.IsNullOrEmpty(ContentUrl))
				{
					this.Style.Add(System.Web.UI.HtmlTextWriterStyle.Padding, "0px 10px");
				}

				// Standard tabs without a URL render a callback shell; the content is built only
				// when the client asks for it.
				if(LoadMethod == TabLoadMethods.Standard && String.IsNullOrEmpty(ContentUrl))
				{
					ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
					TabCallback.ID = "tabCB";

					// Set the content object to a callbackcontent
					TabCallback.Content = new CallBackContent();

					string loadingTextTemplate = "<table style=\"width: 100%; height: 100%; padding: 0px; border-width: 0px;\"><tr><td><table style=\"margin: auto; padding: 0px; border-width: 0px;\"><tr><td><img src=\"" + 
						ResourceDealer.GetResourceLink("spinner.gif", "Common") + 
						"\" style=\"border-width: 0px;\" /></td><td style=\"font-size:10px; font-family: verdana, arial, sans-serif;\">" + 
						rm.GetString("Loading") + "</td></tr></table></td></tr></table>";

					// Set the content of the loadingpanelclientemplate to a centered table
					TabCallback.LoadingPanelClientTemplate = new ClientTemplate();
					TabCallback.LoadingPanelClientTemplate.Text = loadingTextTemplate;

					// TabLoad is raised only from this callback, never during the normal page
					// load.
					TabCallback.Callback += new ComponentArt.Web.UI.CallBack.CallbackEventHandler(this.OnCallback);
					// Clean out the control collections so we don't reload the controls inside of them
					base.Controls.Clear();
					TabCallback.Content.Controls.Clear();
					// Add our callback
					base.Controls.Add(TabCallback);
				}
				// The frame starts at about:blank; pointing it at ContentUrl is left to client
				// script.
				if(!String.IsNullOrEmpty(ContentUrl))
				{					
					iframe = new HtmlGenericControl("iframe");
					iframe.ID = "iframe";
					
					// Create an iframe to contain the URL

					iframe.Attributes.Add("frameborder", "0");
					iframe.Style.Add("border", "0px solid black");
					iframe.Style.Add(HtmlTextWriterStyle.Height, "100%");
					iframe.Style.Add(HtmlTextWriterStyle.Width, "100%");
					iframe.Attributes.Add("src", "about:blank");
					
					base.Controls.Add(iframe);					
				}

				base.OnLoad (e);
			}
		}

		private void OnCallback(object sender, ComponentArt.Web.UI.CallBackEventArgs e)
		{
			// Wipe out all of the controls in this collection. This is to prevent the
			// standard controls from being rendered, as happens in the Render method.
			// In this flow, they will never have anything to be rendered in that 
			// collection.
			this.Controls.Clear();
			if(TabLoad != null)
			{
				TabLoad(this, EventArgs.Empty);
			}
			// Add all of the controls to the container's controls
			TabCallback.Content.RenderControl(e.Output);
		}
		
		public CallBack TabCallback = new CallBack();

		internal HtmlGenericControl iframe;
	}
}
