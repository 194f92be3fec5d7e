using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Brareza.Common;
using Brareza.Profiling.CodeProfiling;
using System.Runtime.InteropServices;

namespace Brareza.WebControls
{
	/// <summary>
	/// HelpControl
	/// </summary>
	[RenderCssAndJSFiles(false, true)]
	[ToolboxData("<{0}:HelpControl runat=\"server\"></{0}:HelpControl>")]
	[ToolboxBitmap(typeof(Brareza.WebControls.HelpControl), "HelpControl.HelpControl.bmp")]
	[Guid("8d8a40b3-1a0c-462c-8943-380c3152e7d9")]
	public class HelpControl : Brareza.WebControls.BrarezaCompositeControl
	{
		/// <summary>
		/// The help provider.
		/// </summary>
		public IHelpProvider DataProvider;
		
        /// <summary>
        /// Set the <see cref="IHelpProvider"/> type to be used.
        /// </summary>
        public string DataProviderType
        {
            set
            {
                // Passing true makes Type.GetType throw when the type name cannot be resolved,
                // instead of returning null. The named type must also have a public parameterless
                // constructor and must implement IHelpProvider, or the cast below fails.
                Type t = Type.GetType(value, true);
                ConstructorInfo con;
                try
                {
                    con = t.GetConstructor(new Type[] { });
                }
                catch (Exception e)
                {
                    throw e;
                }
                this.DataProvider = (IHelpProvider)con.Invoke(new object[] { });
            }
        }

        /// <summary>
        /// Set/Get whether to show the help button ui.
        /// </summary>
        [Category("Brareza")]
		[Description("Whether to show the help button UI.  Setting to false will provide no button, but F1 will be hooked up.")]
		[Bindable(false)]
        [DefaultValue(false)]
		[Localizable(false)]
		public bool ShowButton
		{
			get 
			{ 
				return _ShowButton; 
			}
			set 
			{ 
				_ShowButton = value; 
			}
		}
        private bool _ShowButton;
		/// <summary>
		/// Set/Get the image url.
		/// </summary>
		/// <remarks>
		/// Use in conjuction with <see cref="ImageHoverUrl"/>.
		/// </remarks>
		[Category("Brareza")]
		[Description("The Url for the help button UI")]
		[Bindable(false)]
		[DefaultValue("")]
		[Localizable(false)]
		public string ImageUrl
		{
			get 
			{ 
				return _ImageUrl; 
			}
			set 
			{ 
				_ImageUrl = value; 
			}
		}
		private string _ImageUrl = ResourceDealer.GetResourceLink("help.gif", "HelpControl");
		/// <summary>
		/// Set/Get the hover image url.
		/// </summary>
		/// <remarks>
		/// Use in conjuction with <see cref="ImageUrl"/>
		/// </remarks>
		[Category("Brareza")]
		[Description("The Url for the help button UI when hovered over")]
		[Bindable(false)]
		[DefaultValue("")]
		[Localizable(false)]
		public string ImageHoverUrl
		{
			get 
			{ 
				return _ImageHoverUrl; 
			}
			set 
			{ 
				_ImageHoverUrl = value; 
			}
		}
		private string _ImageHoverUrl = ResourceDealer.GetResourceLink("helpHover.gif", "HelpControl");
		/// <summary>
		/// Set/Get the product ID.
		/// </summary>
		[Category("Brareza")]
		[Description("A string representing the product.  The string is used in the data provider to generate a url.")]
		[Bindable(false)]
		[DefaultValue("")]
		[Localizable(false)]
		public string ProductID
		{
			get 
			{ 
				return _ProductID; 
			}
			set 
			{ 
				_ProductID = value; 
			}
		}
		private string _ProductID;

		/// <summary>
		/// Set/Get the page ID.
		/// </summary>
		[Category("Brareza")]
		[Description("A string representing the page.  The string is used in the data provider to generate a url.")]
		[Bindable(false)]
		[DefaultValue("")]
		[Localizable(false)]
		public string PageID
		{
			get 
			{ 
				return _PageID; 
			}
			set 
			{ 
				_PageID = value; 
			}
		}
		private string _PageID;

		/// <summary>
		/// Set/Get the context
		/// </summary>
		[Category("Brareza")]
		[Description("A string representing a context on a page.  The string is used in the data provider to generate a url.")]
		[Bindable(false)]
		[DefaultValue("")]
		[Localizable(false)]
		public string Context
		{
			get 
			{ 
				return _Context; 
			}
			set 
			{ 
				_Context = value;
			}
		}
		private string _Context;

		/// <summary>
		/// The url to be used in the window.open, derived from the context.
		/// </summary>
		private string url = string.Empty;

		/// <summary>
		/// Resource strings such as "noOnHelp" are looked up against the resources of the declaring
		/// type.
		/// </summary>
		private System.Resources.ResourceManager rm = new ResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);

		/// <summary>
		/// Constructor for the HelpControl
		/// </summary>
		public HelpControl()
		{
			// The help control always uses the script manager, because all of its client behavior
			// is expressed as client objects and client events.
			this.EnableScriptManager = true;
		}

		/// <summary>
		/// The generated tag.  Always 'img'.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			// The control renders as a single img element. The button image is its src, and when
			// ShowButton is false the same element is hidden with display:none.
			get { return HtmlTextWriterTag.Img; }
		}


		/// <summary>
		/// Initialize the url 
		/// </summary>
		/// <param name="e">
		/// A <see cref="EventArgs"/> value contains the event data.
		/// </param>
		protected override void OnPreRender(EventArgs e)
		{
			// Both the url lookup and the help function name used in RenderBeginTag need the
			// provider, so a missing provider fails early, before anything is rendered.
			if (DataProvider == null)
			{
				throw new Exception("HelpControl (" + this.ClientID + "): You must set a data provider.");
			}
			// The meta tag fallback applies only when all three IDs are null. If any one of them
			// is set, the others become empty strings and the three-argument GetUrl is used
			// instead.
			if((ProductID == null) && (PageID == null) && (Context == null))
			{
				string h = null;
                if(Page.Header != null && Page.Header.Controls != null)
                {
				    // The loop does not stop at the first match, so if the header has several
				    // NSHelp meta tags, the last one wins.
				    foreach(Control c in Page.Header.Controls)
				    {
					    if((c is HtmlMeta) && (((HtmlMeta)c).Attributes["name"] == "NSHelp"))
					    {
						    h = ((HtmlMeta)c).Attributes["content"];
					    }
				    }
                }
				// With no IDs and no NSHelp meta tag there is nothing to build a url from, so
				// rendering stops here.
				if(h == null)
				{
					throw new Exception("HelpControl: No ProductID, PageID, or Context have been assigned, and no meta tag was found in the page.  The preferred method is to assign some IDs.  The meta tag format is: <meta name=\"NSHelp\" content=\"someContent\" />");
				}
				using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "GetUrl"))
				{
					url = DataProvider.GetUrl(h);
				}
			}
			else
			{
				ProductID = ((ProductID == null) ? string.Empty : ProductID);
				PageID = ((PageID == null) ? string.Empty : PageID);
				Context = ((Context == null) ? string.Empty : Context);
				using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "GetUrl"))
				{
					url = DataProvider.GetUrl(ProductID, PageID, Context);
				}
			}
			
			// The url must be set before the base pre-render runs and before RenderBeginTag, which
			// writes it into the client object.
			base.OnPreRender (e);
		}

		/// <summary>
		/// Ovveride RenderBeginTag to add client functionality.
		/// </summary>
		/// <param name="writer">
		/// A <see cref="HtmlTextWriter"/> value that represents the output stream to render HTML content on the client.
		/// </param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			// A plain img cannot take keyboard focus, so tabindex 0 puts it in the tab order.
			// Space (32) or Enter (13) then act like a click.
			if(ShowButton)
			{
				this.Attributes.Add("tabindex", "0");
                this.ScriptManager.ClientEvents.Add(this, "keypress", "if(getKeyCode(e) == 32 || getKeyCode(e) == 13) #thisObj.onClick()");
			}
			
			// When the data provider also supplies script, that script is written inline only once
			// per page, however many help controls share the provider. The MD5 hash of the script
			// text is the key, so two providers that emit identical script also share one copy.
			if(DataProvider is IScriptProvider) // If our data provider needs to write script to the header.  We take care of ensuring it only gets added once.
			{
				string scr = ((IScriptProvider)DataProvider).Script;
				byte[] b = System.Text.Encoding.ASCII.GetBytes(scr);
				// MD5 gives 16 bytes, so the key is always 32 hex characters long.
				byte[] hash = new MD5CryptoServiceProvider().ComputeHash(b);
				string key = ByteArrayToString(hash);

				// The registered block is empty. It only marks the key as used, so the next
				// control that renders the same script finds the key and skips writing it.
				if(!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(String), key))
				{
					writer.Write(scr);
					this.Page.ClientScript.RegisterClientScriptBlock(typeof(string), key, "");
				}
			}
            // The src is set on every render. A user-set ImageUrl replaces the embedded help.gif
            // default.
            this.Attributes.Add("src", ImageUrl);

            // With the button hidden, the control takes over F1 for the whole document and
            // registers itself as window.helpObject.
            if(!ShowButton)
            {
                this.Style.Add(HtmlTextWriterStyle.Display, "none");
                // Key code 112 is F1. Returning false from onkeydown suppresses the browser's own
                // F1 action, so only keyPressHandler responds.
                ScriptManager.ClientObjects.ExecuteScript("document.onkeydown = function(e){if(!e) e = window.event; var key = getKeyCode(e); if(key == 112) return false;}");
                // The onhelp handler routes the help key through the same handler, with the marker
                // 'iehelp', and cancels the default help.
                ScriptManager.ClientObjects.ExecuteScript("document.onhelp = function(e){" + this.ClientID + ".keyPressHandler('iehelp'); return false;}");
                this.ScriptManager.ClientEvents.Add("document","keypress", "#thisObj.keyPressHandler(e)");
                
                ScriptManager.ClientObjects.ExecuteScript("window.helpObject = #thisObj");
            }

            // The url is escaped for a double-quoted script string, so a quote or line break in
            // it stays text.
            ScriptManager.ClientObjects.ModifyClientObject("helpUrl", "\"" + HttpUtility.JavaScriptStringEncode(url) +"\"");
            ScriptManager.ClientObjects.ModifyClientObject("noHelpFunction", "\"" + rm.GetString("noOnHelp") + "\"");
            string func = string.Empty;
            using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "HelpFunctionName"))
            {
                func = DataProvider.HelpFunctionName;
            }

            // Unlike helpUrl, the function name is written without quotes, so the client member
            // receives the function itself rather than its name. It must therefore be a valid
            // script expression that exists when the object is created.
            ScriptManager.ClientObjects.ModifyClientObject("helpFunction", func);

            if(!ShowButton) // Add the help function to the popup window.
            {
                // The setup call for dialog windows is delayed by 500 ms, giving the client object
                // and any popup time to exist first. It receives the same function and url as the
                // client members above.
                ScriptManager.ClientObjects.ExecuteScript("setTimeout(function(){#thisObj.setupDialogWindowHelp(" + func + ", \"" + url + "\");}, 500)");
            }

			// The hover and mouseout handlers swap the src between the two image urls. The urls
			// are quoted with single quotes inside the generated script.
			this.ScriptManager.ClientEvents.Add(this, "mouseover", "this.src = '" + this.ImageHoverUrl + "'");
            this.ScriptManager.ClientEvents.Add(this, "mouseout", "this.src = '" + this.ImageUrl + "'");
            this.ScriptManager.ClientEvents.Add(this, "click", "#thisObj.onClick()");


			// The base tag is written last, so the attributes, style and events added above are
			// included in this render.
			base.RenderBeginTag(writer);

		}

		/// <summary>
		/// Turns each byte into two uppercase hex digits, for example { 0x0A, 0xFF } becomes
		/// "0AFF". The output is always twice the input length. The builder starts at the input
		/// length and grows as needed.
		/// </summary>
		private static string ByteArrayToString(byte[] arrInput)
		{
			int i;
			StringBuilder sOutput = new StringBuilder(arrInput.Length);
			for (i = 0; i < arrInput.Length; i++)
			{
				sOutput.Append(arrInput[i].ToString("X2"));
			}
			return sOutput.ToString();
		}
	}
	/// <summary>
	/// The point of this class is to isolate all of the BRAREZA stuff that goes between the head element and the last element of the body element.
	/// This way we don't have to deal with moving these scripts around because they are handled by the encapsulating control.
	/// </summary>
	internal class ScriptManager : System.Web.UI.WebControls.CompositeControl
	{
		private IList<Type> controlTypes = new List<Type>();
		/// <summary>
		/// This holds all of the 'direct' client side members and resulting server controls.
		/// </summary>
        internal ClientObjectCollection ClientObjects = new ClientObjectCollection();
		
		/// <summary>
		/// This holds all of the client side events for the elements in scripts.
		/// </summary>
		internal ClientEventCollection ClientEvents = new ClientEventCollection();

		private System.Web.UI.WebControls.Button btn1 = new System.Web.UI.WebControls.Button();

		
		/// <summary>
		/// Holds all of the script that goes between the head and the last line of the body element.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get 
			{ 
				return HtmlTextWriterTag.Script; 
			}
		}

		/// <summary>
		/// Type of script
		/// </summary>
		/// <param name="writer"></param>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			this.Attributes.Add("type", "text/javascript");
			base.AddAttributesToRender (writer);
		}

		Type parentType;
		private Type firstType;

		/// <summary>
		/// Can't be set after init.
		/// </summary>
		/// <param name="e">
		/// A <see cref="EventArgs"/> value containing the event data.
		/// </param>
		protected override void OnInit(EventArgs e)
		{
			// The parent's type is captured at init. It is the type whose inheritance chain
			// decides which script and style files are emitted and which client constructor is
			// used.
			this.parentType = this.Parent.GetType();
			
			base.OnInit (e);
		}

		private bool JSCSSAdded = false;
		/// <summary>
		/// Do script file javascript and css rendering
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				// Tries to register the files through the page's script and style support. The
				// result is false if any write failed, and RenderBeginTag then writes the files
				// inline instead.
				this.JSCSSAdded = RenderJSAndCss(this.parentType);
				base.OnLoad (e);
			}
		}

		//Collect asynch postback parameters to determine if this is an ajax callback
		private bool isCallback = true;
		
		/// <summary>
		/// Renders a javascript block that creates an object containing all of the controls as properties and attaches all of the elements.
        /// Registers all of the scripts needed by the control.
        /// Registers all of the style sheets needed by the control.
        /// Registers images and resource strings to be cached in the browser.
		/// </summary>
		/// <param name="writer">
		/// A <see cref="HtmlTextWriter"/> value that represents the output stream to render HTML content on the client.
		/// </param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
			{
				//Check for asynch postback callback parameters to determine if this is an ajax callback
				if (!isCallback)
				{
					foreach (string key in this.Page.Request.Params.AllKeys)
					{
						// A request key such as "Cart_x_Callback" marks an asynchronous callback.
						// The match needs "_Callback" somewhere after the start of the key, not at
						// index 0.
						if (key != null && key.StartsWith("Cart_") && key.IndexOf("_Callback") > 0)
						{
							isCallback = true;
						}
					}
				}
			
				// Files are written inline into this script element whenever header registration
				// cannot be relied on: on callbacks, on pages without a head, or when registration
				// in OnLoad failed.
				if (isCallback || this.Page.IsCallback || this.Page.Header == null || !this.JSCSSAdded)
				{
					this.RenderJSAndCss(this.parentType, writer);
				}
				base.RenderBeginTag (writer);				
			}	
		}

		/// <summary>
		/// Write out the tag.
		/// </summary>
		/// <param name="writer">
		/// A <see cref="HtmlTextWriter"/> value that represents the output stream to render HTML content on the client.
		/// </param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
			using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "RenderEndTag"))
			{
				JavascriptLogHandler logHandler = (JavascriptLogHandler)ConfigurationManager.GetSection("WebControls/JavascriptLogging");
				if(logHandler != null && logHandler.EnableLogging)
				{
					// With script logging enabled, a log window is created once per page if the
					// helper function exists.
					writer.WriteLine("if(!window.aliSMLog && window.createAliSMLogWindow){createAliSMLogWindow();}");
				}
				PerformanceLogHandler perfLogHandler = (PerformanceLogHandler)ConfigurationManager.GetSection("WebControls/PerformanceLogging");

				// Parent is cast directly, so this script manager must only be placed inside a
				// BrarezaCompositeControl; any other parent throws an InvalidCastException here.
				// Nothing is written unless the parent enables both the script manager and its
				// client side object.
				if(((BrarezaCompositeControl)this.Parent).EnableScriptManager && ((BrarezaCompositeControl)this.Parent).EnableClientSideObject)
				{
					// The generated function creates the client object only once every dependency
					// exists, and otherwise retries every 300 ms. For example, with types A and B
					// and one client-object control "x", the guard becomes
					// "if(window.Brareza_WebControls_A && window.Brareza_WebControls_B &&
					// window.x && !window.x.style && true){".
					writer.WriteLine(     "function createObject_" + this.Parent.ClientID + "(){");
					writer.Write(		  "if(");
					foreach(Type type in controlTypes)
					{
						writer.Write( "window.Brareza_WebControls_" + type.Name);
						writer.Write(" && ");
					}
					foreach(ClientObject clientObject in this.ClientObjects.ClientObjects)
					{
						if(clientObject.type == ClientObject.ClientObjectType.ClientControl)
						{
							if(clientObject.controlType == ClientObject.ServerControlType.ClientObject)
							{		
								writer.Write( "window." + clientObject.serverControl.ClientID);
								writer.Write(" && ");
								// Browsers also expose elements as window properties by id, and an
								// element has a style property. Requiring no style makes sure
								// window.id is the created script object, not the HTML element
								// with the same id.
								writer.Write( "!window." + clientObject.serverControl.ClientID + ".style");
								writer.Write(" && ");
							}
							else if(clientObject.controlType == ClientObject.ServerControlType.HtmlElement && clientObject.serverControl.ClientID != String.Empty && clientObject.serverControl.ClientID != null)
							{						
								writer.Write("$awc_get('" + clientObject.serverControl.ClientID + "')");
								writer.Write(" && ");
							}			
						}
						if(clientObject.type == ClientObject.ClientObjectType.ClientDependancy)
						{						
							writer.Write(clientObject.dependancyName);
							writer.Write(" && ");
						}
					}
					foreach(ClientEvent clientEvent in this.ClientEvents.ClientEvents)
					{							
						if(clientEvent.control != null && clientEvent.control.ClientID != String.Empty && clientEvent.control.ClientID != null)
						{						
							writer.Write("$awc_get('" + clientEvent.control.ClientID + "')");
							writer.Write(" && ");
						}
					}
					// The trailing "true" closes the chain of "&&" terms, so the condition is
					// still valid when there are no dependencies.
					writer.Write("true){\r\n");
					if(logHandler != null && logHandler.EnableLogging)
					{
						writer.WriteLine("if(window.aliSMLog) aliSMLog.innerHTML += \"<span style='font-weight: bold;'><span style='color: green;'>Creating: </span>" + this.Parent.GetType().ToString() + ":</span> " + this.Parent.ClientID + "<br />\";");
					}
					// The form's client id is passed as an optional second constructor argument,
					// and only when the page has a server form.
					string formId = string.Empty;
                    if (Page.Form != null)
                    {
                        formId = formId + ", '" + Page.Form.ClientID + "'";
                    }
					// firstType is set in RenderJSAndCss, so that must have run for this parent's
					// type, and the parent must derive at least one level below
					// BrarezaCompositeControl. Otherwise firstType is null and this line throws.
					writer.WriteLine(     "window." + this.Parent.ClientID + " = new Brareza_WebControls_" + this.firstType.Name + "('" + this.Parent.ClientID + "'" + formId + ");");
					foreach(ClientObject clientObject in this.ClientObjects.ClientObjects)
					{
						switch(clientObject.type)
						{
							case ClientObject.ClientObjectType.ClientControl:
							if(clientObject.controlType == ClientObject.ServerControlType.ClientObject)
							{
								writer.WriteLine("window." + this.Parent.ClientID + "." + clientObject.clientSideName + " = " + clientObject.serverControl.ClientID + ";");
							}
							else
							{
								writer.WriteLine("window." + this.Parent.ClientID + "." + clientObject.clientSideName + " = $awc_get('" + clientObject.serverControl.ClientID + "');");
							}
							break;
							case ClientObject.ClientObjectType.ClientFunction:
							// In functions, members and event actions, "#thisObj" stands for the
							// parent's client object name. It is replaced with the parent's
							// ClientID, which is also the window property name.
							writer.WriteLine(		clientObject.clientFunction.Replace("#thisObj", this.Parent.ClientID) + ";");
							break;
							case ClientObject.ClientObjectType.ClientMember:
							writer.WriteLine(		"window." + this.Parent.ClientID + "." + clientObject.clientSideName + " = " + clientObject.clientScript.Replace("#thisObj", this.Parent.ClientID) + ";");
							break;
							// Dependencies only add terms to the guard condition above. They add
							// nothing to the body.
							case ClientObject.ClientObjectType.ClientDependancy:
							// Handled elsewhere.  We don't get here.
							break;
						}
					}
					foreach(ClientEvent clientEvent in this.ClientEvents.ClientEvents)
					{
						string control;
						if(clientEvent.control != null)
						{
							// Events on server controls are attached by looking up the ClientID,
							// so a control without an explicit ID is rejected at render time.
							if(clientEvent.control.ID == null)
							{
								throw new Exception("To attach an event to an element it must have an ID assigned. Type = " + clientEvent.control.ToString() + ", Event = " + clientEvent.eventName + ", Action = " + clientEvent.action);
							}
							control = "$awc_get('" + clientEvent.control.ClientID + "')";
						}
						else
						{
							// For string targets, controlName is used verbatim as a script
							// expression, for example "document".
							control = clientEvent.controlName;
						}
						// With a handle, the listener is stored in the handle so it can be removed
						// later. When startAttached is false, the function is only stored and not
						// attached. Without a handle, the event is written only when startAttached
						// is true; otherwise nothing is emitted for it.
						if(clientEvent.actionHandle != null && clientEvent.startAttached == true)
						{
							writer.Write(clientEvent.actionHandle.Replace("#thisObj", this.Parent.ClientID) + " = ");
							writer.Write("addEvent(" + control + ", '" + clientEvent.eventName + "', ");
							// "#element" inside an action is replaced with the same expression
							// that locates the target element.
							writer.Write("function(e){" + clientEvent.action.Replace("#thisObj", this.Parent.ClientID).Replace("#element",control) + "}");
							writer.WriteLine(");");
						}
						else if(clientEvent.actionHandle != null && clientEvent.startAttached == false)
						{
							writer.Write(clientEvent.actionHandle.Replace("#thisObj", this.Parent.ClientID) + " = ");
							writer.Write("function(e){" + clientEvent.action.Replace("#thisObj", this.Parent.ClientID).Replace("#element",control) + "}");
							writer.WriteLine(";");
						}
						else if(clientEvent.startAttached)
						{
							writer.Write("addEvent(" + control + ", '" + clientEvent.eventName + "', ");
							writer.Write("function(e){" + clientEvent.action.Replace("#thisObj", this.Parent.ClientID).Replace("#element",control) + "}");
							writer.WriteLine(");");
						}
					}
					if(perfLogHandler != null && perfLogHandler.EnableLogging)
					{
						// Reports completion per control type name when performance logging is
						// enabled.
						writer.WriteLine("window.awcCreateObjectComplete('" + this.Parent.GetType().Name.ToString() + "');");
					}
					writer.WriteLine(	  "}else{");
					if(logHandler != null && logHandler.EnableLogging)
					{
						writer.WriteLine("if(window.aliSMLog) aliSMLog.innerHTML += \"<span style='font-weight: bold;'><span style='color: darkorange;'>Retrying</span>: " + this.Parent.GetType().ToString() + ":</span> " + this.Parent.ClientID + "<br/>\";");
					}
					// The retry passes a string to setTimeout, so the function must be global,
					// which it is, being declared at top level of the script element.
					writer.WriteLine(     "window.setTimeout('createObject_" + this.Parent.ClientID + "()', 300);}");
					writer.WriteLine(	  "}");
					// The first attempt runs immediately, as the script is parsed. The retries
					// then cover dependencies that load later.
					writer.WriteLine(     "createObject_" + this.Parent.ClientID + "();");
				}
				base.RenderEndTag (writer);
			}
		}

        /// <summary>
        /// Render the css and js files for the specified control.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="writer"></param>
        private bool RenderJSAndCss(Type type, HtmlTextWriter writer)
        {
            bool result = true;

            using (CodeProfiler p =
                CodeProfiler.StartProfiling(GetType().FullName, "RenderJSAndCss"))
            {
                if (p != null)
                {
                    CodeProfiler.AttachFunctionParameter(p, "type", type.FullName);
                    CodeProfiler.AttachFunctionParameter(p, "writer", (writer != null));
                }

                // gather a list of type infos up the inheritance chain of the type we're rendering
                List<JSAndCssInfo> jsAndCssAndCssInfoStack = new List<JSAndCssInfo>();
                // The chain is collected from the rendered type toward the base. It stops at the
                // first type that is not a BrarezaCompositeControl, because GetJSAndCssInfo
                // returns null for it.
                for (JSAndCssInfo info = JSAndCssCache.GetJSAndCssInfo(type);
                    info != null; info = info.BaseType)
                {
                    // add the info to that stack
                    jsAndCssAndCssInfoStack.Add(info);
                }
                // go through the stack, starting at the base and working our way up
                for (int i = jsAndCssAndCssInfoStack.Count - 1; i >= 0; --i)
                {
                    // get the jsinfo
                    JSAndCssInfo info = jsAndCssAndCssInfoStack[i];

                    // get the type
                    Type infoType = info.Type;

                    // get whether we render
                    bool infoRenderCssFile = info.RenderCssFile;
                    bool infoRenderJsFile = info.RenderJSFile;

                    // if we're writing the js and css
                    if (writer != null)
                    {
                        // check
                        if (infoRenderCssFile && infoRenderJsFile)
                        {
                            Brareza.WebControls.ScriptWriter.WriteJSAndCSS(infoType, writer, this.Page);
                        }
                        else if (infoRenderJsFile)
                        {
                            Brareza.WebControls.ScriptWriter.WriteJS(infoType, writer, this.Page);
                        }
                        else if (infoRenderCssFile)
                        {
                            Brareza.WebControls.ScriptWriter.WriteCSS(infoType, writer, this.Page);
                        }
                    }
                    else
                    {
                        // check
                        if (infoRenderCssFile && infoRenderJsFile)
                        {
                            // Any single failed registration makes the whole result false. A
                            // writer of null means registration through the page rather than
                            // inline output.
                            result &= Brareza.WebControls.ScriptWriter.WriteJSAndCSS(
                                infoType, this.Page);
                        }
                        else if (infoRenderJsFile)
                        {
                            result &= Brareza.WebControls.ScriptWriter.WriteJS(
                                infoType, this.Page);
                        }
                        else if (infoRenderCssFile)
                        {
                            result &= Brareza.WebControls.ScriptWriter.WriteCSS(
                                infoType, this.Page);
                        }
                    }

                    // if we haven't already checked this control type
                    if (!this.controlTypes.Contains(infoType))
                    {
                        // add the type
                        this.controlTypes.Add(infoType);
                    }

                    // if this is the first type beyond the top type
                    if ((infoType == typeof(BrarezaCompositeControl)) && (i > 0))
                    {
                        // that's the type for script manager
                        this.firstType = jsAndCssAndCssInfoStack[i - 1].Type;
                    }
                }
            }
            return result;
        }
        private bool RenderJSAndCss(Type type)
        {
            return RenderJSAndCss(type, null);
        }
		/// <summary>
		/// Stores ClientObjects in a <see cref="ClientObjectCollection"/> to be added to the client element as members and generate Server controls.
		/// </summary>
		internal class ClientObjectCollection
        {
			internal int Count
			{
				get 
				{ 
					return ClientObjects.Count; 
				}
			}

            /// <summary>
            /// Add a server control to the collection.
            /// </summary>
            /// <param name="clientSideName">
            /// A <see cref="System.String"/> value specifying the client side name of the member.
            /// </param>
            /// <param name="serverControl">
            /// A <see cref="System.Web.UI.Control"/> value specifying the server control.
            /// </param>
            /// <param name="controlType">
            /// A <see cref="ClientObject.ServerControlType"/> value specifying the type of the control.
            /// </param>
            internal void AddControl(string clientSideName, System.Web.UI.Control serverControl, ClientObject.ServerControlType controlType)
			{
				ClientObject obj = new ClientObject(clientSideName, serverControl, controlType);
				// The type is set after construction because the constructors do not set it; each
				// Add method assigns it.
				obj.type = ClientObject.ClientObjectType.ClientControl;
				this.ClientObjects.Add(obj);
			}

			/// <summary>
			/// Add a script that that doesn't have a server control.
			/// </summary>
			/// <param name="clientSideMember">
			/// A <see cref="System.String"/> value specifying the client side member of the script.
			/// </param>
			/// <param name="clientScript">
			/// A <see cref="System.String"/> value specifying the script.
			/// </param>
			internal void ModifyClientObject(string clientSideMember, string clientScript)
			{
				// Despite the name, this appends a new member assignment rather than changing an
				// existing one. Entries run in insertion order, so a later assignment to the same
				// name wins.
				ClientObject obj = new ClientObject(clientSideMember, clientScript);
				obj.type = ClientObject.ClientObjectType.ClientMember;
				this.ClientObjects.Add(obj);
			}

			/// <summary>
			/// Add a function to be ran on the client.
			/// </summary>
			/// <param name="clientScript">
			/// A <see cref="System.String"/> value specifying the script to be run.
			/// </param>
			internal void ExecuteScript(string clientScript)
			{
				ClientObject obj = new ClientObject(clientScript);
				obj.type = ClientObject.ClientObjectType.ClientFunction;
				this.ClientObjects.Add(obj);
			}

			/// <summary>
			/// Add a client side object that this control depends on.
			/// </summary>
			/// <param name="dependancy">
			/// A <see cref="System.String"/> value specifying a script representing the control.
			/// </param>
			internal void AddDependancy(string dependancy)
			{
				ClientObject obj = new ClientObject(dependancy);
				obj.type = ClientObject.ClientObjectType.ClientDependancy;
				this.ClientObjects.Add(obj);
			}
			
			/// <summary>
			/// The order here is the order of the generated statements.
			/// </summary>
			internal IList<ClientObject> ClientObjects = new List<ClientObject>();
        }
		/// <summary>
		/// Stores all of the client side events as <see cref="ClientEvent"/> to be added to the client element.
		/// </summary>
		internal class ClientEventCollection
		{
			internal int Count
			{
				get 
				{ 
					return ClientEvents.Count; 
				}
			}

			/// <summary>
			/// Add a client event to the client directly to an element.  This is good for basic events and cross browser compatability.
			/// </summary>
			/// <param name="element">
			/// A <see cref="Control"/> value of the element to have the event added to.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="script">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			internal void Add(System.Web.UI.Control element, string eventName, string script)
			{
				ClientEvent ev = new ClientEvent(element, eventName, script);
				this.ClientEvents.Add(ev);
			}
			/// <summary>
			/// Add a client event to the client directly to an element.  This is good for basic events and cross browser compatability.
			/// </summary>
			/// <param name="element">
			/// A <see cref="System.String"/> value representing the javascript expression to get an element.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="script">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			internal void Add(string element, string eventName, string script)
			{
				ClientEvent ev = new ClientEvent(element, eventName, script);
				this.ClientEvents.Add(ev);
			}
	
			/// <summary>
			/// Add a client event to the client directly to an element.  This also allows you to keep the reference to the event for later removal.
			/// </summary>
			/// <param name="element">
			/// A <see cref="Control"/> value representing the element to have the event attached to.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="script">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			/// <param name="scriptHandle">
			/// A <see cref="System.String"/> value representing the script reference.  This is useful for removing events on other browsers.  
			/// For IE you can use something like ClientSideObjectName.attachEvent('onclick', null) to remove the event directly.  See the Firefox 
			/// implementation for wrapping this call for other browsers.
			/// </param>
			internal void Add(System.Web.UI.Control element, string eventName, string script, string scriptHandle)
			{
				ClientEvent ev = new ClientEvent(element, eventName, script, scriptHandle, true);
				this.ClientEvents.Add(ev);
			}
			/// <summary>
			/// Add a client event to the client directly to an element.  This also allows you to keep the reference to the event for later removal.
			/// </summary>
			/// <param name="element">
			/// A <see cref="System.String"/> value representing the javascript expression to get an element.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="script">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			/// <param name="scriptHandle">
			/// A <see cref="System.String"/> value representing the script reference.  This is useful for removing events on other browsers.  
			/// For IE you can use something like ClientSideObjectName.attachEvent('onclick', null) to remove the event directly.  See the Firefox 
			/// implementation for wrapping this call for other browsers.
			/// </param>
			internal void Add(string element, string eventName, string script, string scriptHandle)
			{
				ClientEvent ev = new ClientEvent(element, eventName, script, scriptHandle, true);
				this.ClientEvents.Add(ev);
			}

			/// <summary>
			/// Add a client event to the client directly to an element.  This also allows you to keep the reference to the event for later removal and which method works for the browser.
			/// </summary>
			/// <param name="element">
			/// A <see cref="Control"/> value representing the element to have the event attached to.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="script">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			/// <param name="scriptHandle">
			/// A <see cref="System.String"/> value representing the script reference.  This is useful for removing events on other browsers.  
			/// For IE you can use something like ClientSideObjectName.attachEvent('onclick', null) to remove the event directly.  See the Firefox 
			/// implementation for wrapping this call for other browsers.
			/// </param>
			/// <param name="startAttached">
			/// A <see cref="System.Boolean"/> value representing wheth the event is attached via .addEvent('x', "dom2"). or .addEvent('x', "dom0"). true = dom2
			/// </param>
			internal void Add(System.Web.UI.Control element, string eventName, string script, string scriptHandle, bool startAttached)
			{
				ClientEvent ev = new ClientEvent(element, eventName, script, scriptHandle, startAttached);
				this.ClientEvents.Add(ev);
			}

			/// <summary>
			/// Add a client event to the client directly to an element.  This also allows you to keep the reference to the event for later removal and which method works for the browser.
			/// </summary>
			/// <param name="element">
			/// A <see cref="System.String"/> value representing the javascript expression to get an element.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="script">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			/// <param name="scriptHandle">
			/// A <see cref="System.String"/> value representing the script reference.  This is useful for removing events on other browsers.  
			/// For IE you can use something like ClientSideObjectName.attachEvent('onclick', null) to remove the event directly.  See the Firefox 
			/// implementation for wrapping this call for other browsers.
			/// </param>
			/// <param name="startAttached">
			/// A <see cref="System.Boolean"/> value representing wheth the event is attached via .addEvent('x', "dom2"). or .addEvent('x', "dom0"). true = dom2
			/// </param>
			internal void Add(string element, string eventName, string script, string scriptHandle, bool startAttached)
			{
				ClientEvent ev = new ClientEvent(element, eventName, script, scriptHandle, startAttached);
				this.ClientEvents.Add(ev);
			}
			
			/// <summary>
			/// Events are written in insertion order, after all client object statements.
			/// </summary>
			internal IList<ClientEvent> ClientEvents = new List<ClientEvent>();
		}
		/// <summary>
		/// Represents an client side object.
		/// </summary>
		internal class ClientObject
		{
			internal enum ClientObjectType : int
			{
				/// <summary>
				/// It is a client side control.
				/// </summary>
				ClientControl,
				/// <summary>
				/// It is a client side member.
				/// </summary>
				ClientMember,
				/// <summary>
				/// It is a client side function.
				/// </summary>
				ClientFunction,
				/// <summary>
				/// It is a client side objects that this control depends on.
				/// </summary>
				ClientDependancy
			}
			internal enum ServerControlType : int
			{
				/// <summary>
				/// The client control has already been created and has a js client object associated with it.
				/// </summary>
				ClientObject,
				/// <summary>
				/// The client control is an html element such as a div or span.  Or, it is a control that does not have the client side support properties, such as an ASPX button.
				/// </summary>
				HtmlElement
			}
			
			internal System.Web.UI.Control serverControl;
			internal string clientSideName;
			internal string clientScript;
			internal string clientFunction;
			internal string dependancyName;
			internal ClientObjectType type;
			internal ServerControlType controlType;
			
            /// <summary>
            /// Constructor for a server control.
            /// </summary>
            /// <param name="clientSideName">
            /// A <see cref="System.String"/> value representing the client side member name.
            /// </param>
            /// <param name="serverControl">
            /// A <see cref="System.Web.UI.Control"/> value representing the server control.
            /// </param>
            /// <param name="controlType">
            /// A <see cref="ClientObject.ServerControlType"/> value representing the type of server control.
            /// </param>
            internal ClientObject(string clientSideName, System.Web.UI.Control serverControl, ServerControlType controlType)
			{
				this.serverControl = serverControl;
				this.clientSideName = clientSideName;
				this.controlType = controlType;
			}
			/// <summary>
			/// Constructor for direct client members to be attached to the control.
			/// </summary>
			/// <param name="clientSideMember">
			/// A <see cref="System.String"/> value representing the client side member name.
			/// </param>
			/// <param name="clientScript">
			/// A <see cref="System.String"/> value representing the script to be ran when setting the client side member.
			/// </param>
			internal ClientObject(string clientSideMember, string clientScript)
			{
				this.clientScript = clientScript;
				this.clientSideName = clientSideMember;
			}
			/// <summary>
			/// Constructor for a client function or a client side dependancy.
			/// </summary>
			/// <param name="theString">
			/// A <see cref="System.String"/> value representing the function or the dependancy.
			/// </param>
			internal ClientObject(string theString)
			{
				this.clientFunction = theString;
				this.dependancyName = theString;
			}
		}

		/// <summary>
		/// Represents any event that should added to a client side element
		/// </summary>
		internal class ClientEvent
		{
			internal System.Web.UI.Control control;
			internal string eventName;
			internal string action;
			internal string controlName;
			internal string actionHandle;
			/// <summary>
			/// Events are attached immediately unless a constructor says otherwise.
			/// </summary>
			internal bool startAttached = true;
			
			/// <summary>
			/// Constructs a simple <see cref="ClientEvent"/> to be attached to an element.
			/// </summary>
			/// <param name="control">
			/// A <see cref="System.Web.UI.Control"/> value representing the element to have the event attached to.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="action">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			internal ClientEvent(System.Web.UI.Control control, string eventName, string action)
			{
				this.control = control;
				this.eventName = eventName;
				this.action = action;
			}
			/// <summary>
			/// Constructs a simple <see cref="ClientEvent"/> to be attached to an element.
			/// </summary>
			/// <param name="controlName">
			/// A <see cref="System.String"/> value representing the javascript expression to have the event attached to.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="action">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			internal ClientEvent(string controlName, string eventName, string action)
			{
				this.controlName = controlName;
				this.eventName = eventName;
				this.action = action;
			}
			/// <summary>
			/// Constructs a simple <see cref="ClientEvent"/> to be attached to an element.
			/// </summary>
			/// <param name="control">
			/// A <see cref="System.Web.UI.Control"/> value representing the element to have the event attached to.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="action">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			/// <param name="actionHandle">
			/// A <see cref="System.String"/> value representing the script reference.  This is useful for removing events on other browsers.  
			/// For IE you can use something like ClientSideObjectName.attachEvent('onclick', null) to remove the event directly.  See the Firefox 
			/// implementation for wrapping this call for other browsers.
			/// </param>
			/// <param name="startAttached">
			/// A <see cref="System.Boolean"/> value representing wheth the event is attached via .addEvent('x', "dom2"). or .addEvent('x', "dom0"). true = dom2
			/// </param>
			internal ClientEvent(System.Web.UI.Control control, string eventName, string action, string actionHandle, bool startAttached)
			{
				this.control = control;
				this.eventName = eventName;
				this.action = action;
				this.actionHandle = actionHandle;
				this.startAttached = startAttached;
			}
			/// <summary>
			/// Constructs a simple <see cref="ClientEvent"/> to be attached to an element.
			/// </summary>
			/// <param name="controlName">
			/// A <see cref="System.String"/> value representing the javascript expression to have the event attached to.
			/// </param>
			/// <param name="eventName">
			/// A <see cref="System.String"/> value representing the event name.  for example onMouseOver.
			/// </param>
			/// <param name="action">
			/// A <see cref="System.String"/> value representing that script to be ran.
			/// </param>
			/// <param name="actionHandle">
			/// A <see cref="System.String"/> value representing the script reference.  This is useful for removing events on other browsers.  
			/// For IE you can use something like ClientSideObjectName.attachEvent('onclick', null) to remove the event directly.  See the Firefox 
			/// implementation for wrapping this call for other browsers.
			/// </param>
			/// <param name="startAttached">
			/// A <see cref="System.Boolean"/> value representing wheth the event is attached via .addEvent('x', "dom2"). or .addEvent('x', "dom0"). true = dom2
			/// </param>
			internal ClientEvent(string controlName, string eventName, string action, string actionHandle, bool startAttached)
			{
				this.controlName = controlName;
				this.eventName = eventName;
				this.action = action;
				this.actionHandle = actionHandle;
				this.startAttached = startAttached;
			}
		}

		internal class JSAndCssCache
		{
			static Dictionary<Type, JSAndCssInfo> jsAndCssCache = new Dictionary<Type, JSAndCssInfo>();

			public static JSAndCssInfo GetJSAndCssInfo(Type type)
			{
				// One lock guards the shared static cache across requests. The recursive call for
				// the base type re-enters the same lock on the same thread, which Monitor allows.
				lock (jsAndCssCache)
				{
					// if this isn't an AW type
					if (!typeof(BrarezaCompositeControl).IsAssignableFrom(type))
					{
						// nope
						return null;
					}
					// see whether we have the info cached
					JSAndCssInfo cachedInfo;
					if (jsAndCssCache.TryGetValue(type, out cachedInfo))
					{
						// that's the info
						return cachedInfo;
					}
					// nope need to create the info
					// get the info for the base type
					JSAndCssInfo baseTypeInfo = GetJSAndCssInfo(type.BaseType);
					// create the new info
					cachedInfo = new JSAndCssInfo(type, baseTypeInfo);
					// cache the info
					jsAndCssCache[type] = cachedInfo;
					// that's the info
					return cachedInfo;
				}
			}
		}
		internal class JSAndCssInfo
		{
			private Type type;
			private JSAndCssInfo baseType;
			private bool renderJSFile;
			private bool renderCssFile;

			public JSAndCssInfo(Type type, JSAndCssInfo baseType)
			{
				this.type = type;
				this.baseType = baseType;
				// Both files are rendered by default. The attribute can only turn them off.
				this.renderJSFile = true;
				this.renderCssFile = true;

				// loop through CssAndJSAttributes that may exist on the type
				foreach (Attribute attribute in Attribute.GetCustomAttributes(type,
					typeof(RenderCssAndJSFiles), false))
				{
					// that's the attribute
					RenderCssAndJSFiles cssAndJsFileAttribute = (RenderCssAndJSFiles) attribute;
					// do we render the js file
					if (!cssAndJsFileAttribute.RenderJSFile)
					{
						this.renderJSFile = false;
					}
					// do we render the css file
					if (!cssAndJsFileAttribute.RenderCssFile)
					{
						this.renderCssFile = false;
					}
				}
			}

			public Type Type
			{
				get
				{
					return this.type;
				}
			}

			public JSAndCssInfo BaseType
			{
				get
				{
					return this.baseType;
				}
			}

			public bool RenderJSFile
			{
				get
				{
					return this.renderJSFile;
				}
			}

			public bool RenderCssFile
			{
				get
				{
					return this.renderCssFile;
				}
			}
		}
	}
	/// <summary>
	/// Denotes whether or not to write a css and js file for a class that inherits from BrarezaCompositeControl in the ScriptManager.
	/// </summary>
	/// <remarks>
    /// Use when we know there are cases where the js or css are not used at all.  Also, this could be used for having a set theme,
    /// or js files specific to hosted mode.
	/// </remarks>
	public class RenderCssAndJSFiles : System.Attribute
	{
		private bool renderCssFile;
		private bool renderJSFile;

		/// <summary>
		/// Declare in controls derived from BrarezaCompositeControl to deifne whether or not to render the JS and/or CSS files
		/// for the control.
		/// </summary>
		/// <param name="renderCssFile">Whether or not to render the CSS file for this control</param>
		/// <param name="renderJSFile">Whether or not to render the JS file for this control</param>
		public RenderCssAndJSFiles(bool renderCssFile, bool renderJSFile)
		{
			this.renderCssFile = renderCssFile;
			this.renderJSFile = renderJSFile;			
		}

		/// <summary>
		/// Get the RenderCssFile of the attribute
		/// </summary>
		public bool RenderCssFile
		{
			get
			{
				return this.renderCssFile;
			}
		}

		/// <summary>
		/// Get the RenderJSFile of the attribute
		/// </summary>
		public bool RenderJSFile
		{
			get
			{
				return this.renderJSFile;
			}
		}
	}

	/// <summary>
	/// A handler for loading the configuration for the EnableMinification parameter.
	/// </summary>
	public class JavascriptMinificationHandler : System.Configuration.ConfigurationSection
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public JavascriptMinificationHandler()
		{
		}

		/// <summary>
		/// Loads the bool value of EnableMinification defined in the web.config from web controls
		/// This is a configurable property.
		/// </summary>
		[ConfigurationProperty("EnableMinification", DefaultValue=true, IsRequired=false)]
		public bool EnableMinification
		{
			get
			{
				// When web.config leaves it out, minification defaults to true.
				return (bool)this["EnableMinification"];
			}
			set
			{
				this["EnableMinification"] = value;
			}				
		}
	}

	/// <summary>
	/// A handler for loading the configuration for the Javascript EnableLogging parameter.
	/// </summary>
	public class JavascriptLogHandler : System.Configuration.ConfigurationSection
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public JavascriptLogHandler()
		{
		}

		/// <summary>
		/// Loads the bool value of EnableLogging defined in the web.config from web controls
		/// This is a configurable property.
		/// </summary>
		[ConfigurationProperty("EnableLogging", DefaultValue=false, IsRequired=false)]
		public bool EnableLogging
		{
			get
			{
				// Script logging defaults to off.
				return (bool)this["EnableLogging"];
			}
			set
			{
				this["EnableLogging"] = value;
			}				
		}
	}

	/// <summary>
	/// A handler for loading the configuration for the PerformanceLogging EnableLogging parameter.
	/// </summary>
	public class PerformanceLogHandler : System.Configuration.ConfigurationSection
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public PerformanceLogHandler()
		{
		}

		/// <summary>
		/// Loads the bool value of EnableLogging defined in the web.config from web controls
		/// This is a configurable property.
		/// </summary>
		[ConfigurationProperty("EnableLogging", DefaultValue=false, IsRequired=false)]
		public bool EnableLogging
		{
			get
			{
				// Performance logging defaults to off.
				return (bool)this["EnableLogging"];
			}
			set
			{
				this["EnableLogging"] = value;
			}				
		}
	}
}
