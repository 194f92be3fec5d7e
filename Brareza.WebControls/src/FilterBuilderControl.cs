/*
 * Server-side composite control for building include and exclude filter rules, with most of the
 * interactive work left to a client-side object. On an ordinary request, OnLoad builds the static
 * layout: instruction label, rule table, hidden loading template and add button. On every request,
 * including callbacks, it wires three ComponentArt callbacks and a search-select callback.
 * RenderBeginTag publishes those controls, the localized strings and the current filter XML to the
 * client object, then has it update the selector grid and render. DataProvider must be set before
 * OnLoad, and SelectorControl before rendering or any callback, because both are read without null
 * checks.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Xml;
using System.Xml.Serialization;
using System.Resources;
using System.Reflection;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using ComponentArt.Web.UI;

using Brareza.Common;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	/// <summary>
	/// Controls how the content found in the filter builder is listed (as computers, users, or all)
	/// </summary>
	internal enum FilterBuilderModes
	{
		/// <summary>
		/// The content is listed as all resources (Exclude from all resources, Include with all resources, etc.)
		/// </summary>
		All, 
		/// <summary>
		/// The content is listed as computers (Exclude from all computer, Include with all computer, etc.)
		/// </summary>
		Computers,
		/// <summary>
		/// The content is listed as all users (Exclude from all users, Include with all users, etc.)
		/// </summary>
		Users
	} ;

	/// <summary>
	/// Builds the include and exclude rules of a resource target on the client.
	/// </summary>
	internal class FilterBuilderControl : BrarezaCompositeControl
	{
		internal FilterBuilderControl()
		{
			// Turns on the script manager, which every ScriptManager.ClientObjects and
			// ClientEvents call in this class relies on. The ID is fixed, and the capture test in
			// OnLoad looks for the text FilterBuilderControl in the first request key.
			this.EnableScriptManager = true;
			this.ID = "FilterBuilderControl";
		}

		/// <summary>
		/// Supplies SearchSelectProvider, which OnLoad reads on every request, and
		/// OpenSaveProvider, which loadCallback uses; it can be set directly or built through
		/// DataProviderType.
		/// </summary>
		public IFilterBuilderProvider DataProvider;
		
		/// <summary>
		/// Holds the current rule document. loadCallback replaces it with the opened object, and
		/// RenderBeginTag sends it to the client through FilterXmlString.
		/// </summary>
		public XmlDocument FilterXml = new XmlDocument();
		public string FilterXmlString
		{
			get
			{
				// Serializes the whole document through an XmlTextWriter into a StringWriter; the
				// setter instead parses the value with LoadXml, so malformed text throws an
				// XmlException.
				StringWriter stringWriter = new StringWriter();
				XmlTextWriter writer = new XmlTextWriter(stringWriter);
				
				this.FilterXml.WriteTo(writer);
				
				return stringWriter.ToString();
			}
			set
			{
				this.FilterXml.LoadXml(value);
			}
		}

		SelectorControlBase _SelectorControl;
		/// <summary>
		/// Must be assigned before rendering: RenderBeginTag reads ResourceType and
		/// ResourceTypeSingle, infoCallback looks names up in its grid, and newFilterCallback uses
		/// its SelectText and tree data provider.
		/// </summary>
		public SelectorControlBase SelectorControl
		{
			get { return _SelectorControl; }
			set { _SelectorControl = value; }
		}

		/// <summary>
		/// Page opened by the client showSelector call; it is sent as the client value selectorUrl
		/// and written between double quotes into the browse-button script.
		/// </summary>
		string _SelectorUrl = "/brareza/ns/admin/dialogs/ResourceSelectorControlStandAlone.aspx";
		public string SelectorUrl
		{
			get { return _SelectorUrl; }
			set { _SelectorUrl = value; }
		}

		/// <summary>
		/// Write-only: resolves the type name with Type.GetType (throwOnError true), looks up its
		/// public parameterless constructor and invokes it. The cast throws InvalidCastException if
		/// the type does not implement IFilterBuilderProvider.
		/// </summary>
		public string DataProviderType
		{
			set
			{
				//get this type object from the name
				Type dataProviderType = Type.GetType(value, true);
			
				//super quick and dirty error check for the def constructor
				ConstructorInfo providerConstructor;
				try
				{
					providerConstructor = dataProviderType.GetConstructor(new Type[] {});
				}
				catch(Exception e)
				{
					throw e;
				}

				this.DataProvider = (IFilterBuilderProvider)providerConstructor.Invoke(new object[] {});
			}
		}

		/// <summary>
		/// Field initializers run inside the constructor, so GetCurrentMethod().ReflectedType is
		/// this class and every rm.GetString lookup reads this control's own localized resources.
		/// </summary>
		ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
		HtmlTable filterTable = new HtmlTable();
		HtmlInputButton addButton = new HtmlInputButton();
		HtmlImage upArrow = new HtmlImage();
		HtmlImage downArrow = new HtmlImage();
		/// <summary>
		/// The three CallBack controls carry the client round trips; each one's CallbackComplete
		/// calls a different method on the client object.
		/// </summary>
		internal CallBack loadCallback = new CallBack();
		internal CallBack newFilterCallback = new CallBack();
		internal CallBack infoCallback = new CallBack();
		HtmlTable loadingTemplate = new HtmlTable();

		protected override HtmlTextWriterTag TagKey
		{
			get 
			{
				return HtmlTextWriterTag.Div; 
			}
		}

		/// <summary>
		/// Data source for the search selects; newFilterCallback hands this same instance to every
		/// SearchSelectControl it creates.
		/// </summary>
		CallbackControl callback = new CallbackControl();
	
		CustomDropDownControl GroupSelect = new CustomDropDownControl();
		TreeViewControl GroupTree = new TreeViewControl();

		/// <summary>
		/// Chooses between computer, user and resource wording for the instructions label and for
		/// the intersect, union and except strings; defaults to All.
		/// </summary>
		private FilterBuilderModes _OperatingMode = FilterBuilderModes.All;
		public FilterBuilderModes OperatingMode
		{
			get { return _OperatingMode; }
			set { _OperatingMode = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				// The static layout is built only on full requests; during a callback the browser
				// already has this markup, so only the callback controls are recreated.
				if(!this.IsCallback)
				{
					this.Style.Add(HtmlTextWriterStyle.Padding, "5px");
					this.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
					this.Style.Add(HtmlTextWriterStyle.Overflow, "auto");
					this.Style.Add("max-height", "90px");
					this.Style.Add("min-height", "90px");
				
					//instructions label
					Brareza.WebControls.Secure.LabelControl setupLabel =  new Brareza.WebControls.Secure.LabelControl();
					// Each mode picks its own instructions resource and appends ": "; for example,
					// Users shows the instructionsUsers text followed by a colon.
					switch(OperatingMode)
					{
						case FilterBuilderModes.Computers:
							setupLabel.Text = rm.GetString("instructionsComputers") + ": ";
							break;
						case FilterBuilderModes.Users:
							setupLabel.Text = rm.GetString("instructionsUsers") + ": ";
							break;
						case FilterBuilderModes.All:
							setupLabel.Text = rm.GetString("instructionsResources") + ": ";
							break;
					}
					this.Controls.Add(setupLabel);
				
					//table
					filterTable.ID = "filterTable";
					filterTable.Style.Add(HtmlTextWriterStyle.Width, "90%");
					filterTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
					this.Controls.Add(filterTable);
					
					//loading table
					loadingTemplate.ID = "loadingTemplate";
					loadingTemplate.Style.Add(HtmlTextWriterStyle.Width, "100%");
					loadingTemplate.Style.Add(HtmlTextWriterStyle.Display, "none");
					
					HtmlTableRow loadingRow = new HtmlTableRow();
					HtmlTableCell spinnerCell = new HtmlTableCell();
					spinnerCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
					spinnerCell.Style.Add(HtmlTextWriterStyle.Width, "100%");
					
					HtmlImage spinner = new HtmlImage();
					spinner.Src = ResourceDealer.GetResourceLink("spinner.gif", "Common");
					spinner.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
					spinner.Style.Add(HtmlTextWriterStyle.VerticalAlign, "bottom");
					spinnerCell.Controls.Add(spinner);
					loadingRow.Cells.Add(spinnerCell);
					
					Brareza.WebControls.Secure.LabelControl loadingLabel =  new Brareza.WebControls.Secure.LabelControl();
					loadingLabel.Style.Add(HtmlTextWriterStyle.FontSize, "10px");
					loadingLabel.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
					loadingLabel.Text = rm.GetString("loading") + "...";
					// Also passes the localized loading word to the client object as a quoted
					// string, for the client-side loading display.
					this.ScriptManager.ClientObjects.ModifyClientObject("loadingText", "\"" + rm.GetString("loading") + "\"");
					loadingLabel.Style.Add(HtmlTextWriterStyle.MarginLeft, "5px");
					spinnerCell.Controls.Add(loadingLabel);
					
					loadingTemplate.Rows.Add(loadingRow);
					this.Controls.Add(loadingTemplate);
					
					//add button
					addButton.ID = "addButton";
					addButton.Value = rm.GetString("addRule");
					addButton.Style.Add(HtmlTextWriterStyle.MarginTop, "3px");
					addButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
					// The button is registered as a client element, and its click calls addNewRule
					// on this control's client object, for which #thisObj is the token used
					// throughout.
					this.ScriptManager.ClientObjects.AddControl("addButton", this.addButton, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
					this.ScriptManager.ClientEvents.Add(addButton, "click", "#thisObj.addNewRule();");
					this.Controls.Add(this.addButton);
				}

				//infoCallback
				this.infoCallback.ID = "infoCallback"; 
				// The callbacks are wired on every request so that their Callback handlers are
				// attached when a callback request for them arrives; CallbackComplete for this one
				// calls excludeItemsComplete on the client object named by ClientID.
				this.infoCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
				this.infoCallback.Callback += new CallBack.CallbackEventHandler(this.infoCallback_Callback);
				this.infoCallback.ClientEvents.CallbackComplete = new ComponentArt.Web.UI.ClientEvent("function(){" + this.ClientID + ".excludeItemsComplete();}");
				this.Controls.Add(infoCallback);
				
				//loadCallback
				this.loadCallback.ID = "loadCallback"; 
				this.loadCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
				// On completion the client receives loadItemCallbackComplete, after the filter XML
				// written by loadCallback_Callback has arrived.
				this.loadCallback.Callback += new CallBack.CallbackEventHandler(this.loadCallback_Callback);
				this.loadCallback.ClientEvents.CallbackComplete = new ComponentArt.Web.UI.ClientEvent("function(){" + this.ClientID + ".loadItemCallbackComplete();}");
				this.Controls.Add(loadCallback);
				
				//newFilterCallback
				this.newFilterCallback.ID = "newFilterCallback"; 
				this.newFilterCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
				// Completion calls placeSearchSelect, which receives the markup and script
				// rendered by newFilterCallback_Callback.
				this.newFilterCallback.Callback += new CallBack.CallbackEventHandler(this.newFilterCallback_Callback);
				this.newFilterCallback.ClientEvents.CallbackComplete = new ComponentArt.Web.UI.ClientEvent("function(){" + this.ClientID + ".placeSearchSelect();}");
				this.Controls.Add(newFilterCallback);
				
				//callback
				this.callback.ID = "callback";
				// Reads DataProvider on every load, so the provider has to be set before this
				// point in the lifecycle.
				this.callback.DataProvider = DataProvider.SearchSelectProvider;
				this.Controls.Add(callback);
				
				//"capture" a callback made from another control
				if(this.newFilterCallback.IsCallback && this.Context.Request.Params.Keys[0].IndexOf("selectCallback") != -1 && this.Context.Request.Params.Keys[0].IndexOf("FilterBuilderControl") != -1)
				{
					// Runs when newFilterCallback reports a callback but the first request key
					// names a selectCallback of this control. It answers with empty
					// CallbackContent XML and ends the response, so the rest of the page lifecycle
					// does not run for that request.
					this.Context.Response.Clear();
					this.Context.Response.ContentType = "text/xml";
					this.Context.Response.Write("<CallbackContent><![CDATA[]]></CallbackContent>");
					this.Context.Response.End();
				}
				
				// Called after all child controls are added, so they take part in the base load.
				base.OnLoad (e);				
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			if(!this.Enabled)
			{
				// Disables only the add button here; the search selects are disabled by the script
				// written in newFilterCallback_Callback.
				this.addButton.Attributes.Add("disabled", "true");
			}
			
			base.OnPreRender(e);
		}

		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			//associate the controls that the js will use to reference
			this.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			this.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
			// Registration happens at render time, so the client object receives the final
			// property values, including SelectorControl and SelectorUrl.
			this.ScriptManager.ClientObjects.AddControl("filterTable", this.filterTable, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			this.ScriptManager.ClientObjects.AddControl("loadingTemplate", this.loadingTemplate, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			this.ScriptManager.ClientObjects.AddControl("loadCallback", this.loadCallback, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			this.ScriptManager.ClientObjects.AddControl("infoCallback", this.infoCallback, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			this.ScriptManager.ClientObjects.AddControl("selectorControl", this.SelectorControl, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			this.ScriptManager.ClientObjects.AddControl("newFilterCallback", this.newFilterCallback, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			this.ScriptManager.ClientObjects.ModifyClientObject("selectorUrl", "\"" + this.SelectorUrl + "\"");
			
			//language reference strings for the js
			
			this.ScriptManager.ClientObjects.ModifyClientObject("strings", "new Array();");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['all']", "\"" + rm.GetString("all") + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['applied']", "\"" + rm.GetString("applied") + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['items']", "\"" + rm.GetString("items") + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['item']", "\"" + rm.GetString("item") + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['then']", "\"" + rm.GetString("then") + "\"");
			// The three set-operation labels follow OperatingMode; for example, Computers maps
			// union to includeComputers and except to excludeComputers.
			switch(this.OperatingMode)
			{
				case FilterBuilderModes.Computers:
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['intersect']", "\"" + rm.GetString("excludeComputersNot") + "\"");
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['union']", "\"" + rm.GetString("includeComputers") + "\"");
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['except']", "\"" + rm.GetString("excludeComputers") + "\"");
					break;
				case FilterBuilderModes.Users:
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['intersect']", "\"" + rm.GetString("excludeUsersNot") + "\"");
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['union']", "\"" + rm.GetString("includeUsers") + "\"");
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['except']", "\"" + rm.GetString("excludeUsers") + "\"");
					break;
				case FilterBuilderModes.All:
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['intersect']", "\"" + rm.GetString("excludeResourcesNot") + "\"");
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['union']", "\"" + rm.GetString("includeResources") + "\"");
					this.ScriptManager.ClientObjects.ModifyClientObject("strings['except']", "\"" + rm.GetString("excludeResources") + "\"");
					break;
			}
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['resourceExcludeNotIn']", "\"" + this.rm.GetString("ResourceExcludeNotIn")  + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['resourceInclude']", "\"" + this.rm.GetString("ResourceInclude")  + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['resourceExclude']", "\"" + this.rm.GetString("ResourceExclude")  + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['resourceCollection']", "\"" + rm.GetString("resourceCollection") + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['scopeCollection']", "\"" + rm.GetString("scopeCollection") + "\"");
			// These two entries come from the selector control rather than the resource file, so
			// they follow its resource type.
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['resources']", "\"" + this.SelectorControl.ResourceType + "\"");
			this.ScriptManager.ClientObjects.ModifyClientObject("strings['resourcesSingle']", "\"" + this.SelectorControl.ResourceTypeSingle + "\"");
			
			//load up the filter xml if it exists
			if(this.FilterXmlString != String.Empty)
			{
				// Existing XML is string-encoded for JavaScript and parsed on the client by
				// stringToXml; an empty document instead sends an empty target and filters
				// skeleton, so the client always receives a document.
				this.ScriptManager.ClientObjects.ModifyClientObject("filterXml", "stringToXml(\"" + HttpUtility.JavaScriptStringEncode(this.FilterXmlString) + "\")");
			}
			else
			{
				this.ScriptManager.ClientObjects.ModifyClientObject("filterXml", "stringToXml(\"<target><filters></filters></target>\")");
			}

			// Update the selector grid with the filter xml.
			this.ScriptManager.ClientObjects.ExecuteScript("window.#thisObj.selectorControl.updateGrid(#thisObj.filterXml)");
			
			//render the initial filter rows
			this.ScriptManager.ClientObjects.ExecuteScript("window.#thisObj.render()");

			// The "_dom" suffix is added only while the opening tag is written, which gives the
			// div an id distinct from the client object named by ClientID; it is removed straight
			// after, so later code sees the plain ID.
			this.ID = this.ID + "_dom";
			base.RenderBeginTag (writer);
			this.ID = this.ID.Replace("_dom", "");
		}

		void infoCallback_Callback(object sender, CallBackEventArgs e)
		{
			// The parameter is a '~'-separated list of ids. For "a~b" the output is {id: "a",
			// name: ...},{id: "b", name: ...}, with each name taken from the selector grid and
			// both values escaped for JavaScript. An empty parameter still yields one entry with
			// an empty id, since Split returns one empty string.
			string[] itemsToGet = e.Parameter.Split('~');
			string outputStr = String.Empty;
			
			for(int i=0; i<itemsToGet.Length; i++)
			{
				//get the item in the grid
				string itemName = this.SelectorControl.GetNameFromGrid(itemsToGet[i]);
				itemName = Escaping.Escape(itemName, EscapeFor.Javascript);
				string itemId = Escaping.Escape(itemsToGet[i], EscapeFor.Javascript);
				outputStr += "{id: \"" + itemId + "\", name: \"" + itemName + "\"},";
			}
			
			// Drops the comma left after the last object literal so the client receives a plain
			// comma-separated list.
			outputStr = outputStr.TrimEnd(',');
			e.Output.Write(outputStr);
		}

		void loadCallback_Callback(object sender, CallBackEventArgs e)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OpenSave-OpenObject"))
			{
			// The parameter is passed straight to OpenObject as the object to open, and the
			// returned document replaces FilterXml.
			FilterXml = DataProvider.OpenSaveProvider.OpenObject(e.Parameter);
			}
			// Angle brackets are entity-escaped so the XML travels as text inside the callback
			// content, where loadItemCallbackComplete picks it up.
			e.Output.Write(this.FilterXmlString.Replace("<", "&lt;").Replace(">", "&gt;"));
		}

		/// <summary>
		/// Parameters[0] is parsed as the number of existing groups, and Parameters[1] is either
		/// "new" or the XML of one existing filter. The method renders one search select and one
		/// tree dropdown into e.Output, followed by the script that registers them with the client
		/// object.
		/// </summary>
		void newFilterCallback_Callback(object sender, CallBackEventArgs e)
		{
			//e.Parameters[0] contains the number of groups that are selected
			//e.Parameters[1] contains the loaded XML, or "new" if it's newly created
			//build the filters
			for(int i=0; i<int.Parse(e.Parameters[0]); i++)
			{
				// Adds Parameters[0] empty placeholder controls, then the same number again in the
				// next loop; they are added to Controls but never rendered to e.Output. A
				// non-numeric count throws a FormatException.
				HtmlGenericControl includeExclude = new HtmlGenericControl();
				this.Controls.Add(includeExclude);
			}

			for(int i=0; i<int.Parse(e.Parameters[0]); i++)
			{
				HtmlGenericControl andOr = new HtmlGenericControl();
				this.Controls.Add(andOr);
			}
			
			//build and write a searchselect control
			SearchSelectControl typeSelect = new SearchSelectControl();
			// Every search select shares the single callback control created in OnLoad.
			typeSelect.CallbackControl = this.callback;
			typeSelect.ItemType = "resourceCollection";
			typeSelect.EnableCaseSensitivity = false;
			typeSelect.EnableDelayedListPopulation = true;
			
			CustomDropDownControl groupSelect = new CustomDropDownControl();
			
			//try to figure out which magical control type this is by looking at the xml that loaded it
			string controlType;
			string filterGroupText;
			// For a loaded filter, the type attribute of the root element selects the layout, and
			// the name attribute of its first child becomes the dropdown text. When that child is
			// not an element or is missing, the cast or null access fails and SelectText is used
			// instead.
			if(e.Parameters[1] != "new")
			{
				XmlDocument filterXml = new XmlDocument();
				// With no resolver, LoadXml does not fetch external entities or DTDs named in the
				// submitted XML.
				filterXml.XmlResolver = null;
				filterXml.LoadXml(e.Parameters[1]);
				controlType = ((XmlElement)filterXml.FirstChild).GetAttribute("type");
				try
				{
					filterGroupText = ((XmlElement)filterXml.FirstChild.FirstChild).GetAttribute("name");
				}
				catch
				{
					filterGroupText = this.SelectorControl.SelectText;
				}								
			}
			else
			{
				controlType = "resourcecollection";
				filterGroupText = this.SelectorControl.SelectText;
			}
			
			//switch on the type found
			TreeViewControl groupTree;
			// Matching is case-insensitive. individualresources shows the search select with its
			// browse button, scopecollection shows only the tree dropdown, and resourcecollection
			// shows only the search select; any other type leaves both visible.
			switch(controlType.ToLower())
			{
				case "individualresources":
					//IndividualResources - treeview, and load nothing into typeSelect
					typeSelect.ShowBrowseButton = true;
					groupSelect.Style.Add(HtmlTextWriterStyle.Display, "none");
					typeSelect.Style.Add(HtmlTextWriterStyle.Display, "");
					break;
				case "scopecollection":
					//ScopeCollection - treeview, and "Scope Collection" in the typeSelect
					groupSelect.Style.Add(HtmlTextWriterStyle.Display, "");
					typeSelect.Style.Add(HtmlTextWriterStyle.Display, "none");
					break;
				case "resourcecollection":
					//ResourceCollection - searchselect with "...team view ... browse" and load "Team View" into typeselect
					groupSelect.Style.Add(HtmlTextWriterStyle.Display, "none");
					typeSelect.Style.Add(HtmlTextWriterStyle.Display, "");
					break;
			}
			this.Controls.Add(typeSelect);
			
			// Clicking browse calls showSelector on this control's client object with SelectorUrl
			// and the search select's client object.
			typeSelect.ClientSideOnBrowseButtonClick = this.ClientID + ".showSelector(\"" + this.SelectorUrl + "\", " + typeSelect.ClientID + ");";
			typeSelect.RenderControl(e.Output);
			typeSelect.Width = Unit.Pixel(300);
			
			//the grouptree has to come after the typeselect, because the typeselect has to load first (for the javascript to pick it up in order)
			groupTree = new TreeViewControl();
			// The tree gets a fixed short ID; the _nodeSelect function written at the end is named
			// from its ClientID.
			groupTree.ID = "gt";
			groupSelect.Width = Unit.Pixel(300);
			groupSelect.DropDownWidth = Unit.Pixel(400);
			groupSelect.DropDownMaxHeight = 350;
			groupSelect.DefaultText = filterGroupText;
			groupSelect.EnableBackgroundShadow = false;
			
			groupTree.EnableDragAndDrop = false;
			groupTree.EnableNodeEditing = false;
			
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "TreeDataProvider"))
			{
			groupTree.DataProvider = this.SelectorControl.DataProvider.TreeDataProvider;
			}
			
			// The dropdown follows this control's Enabled state; the search select is disabled
			// through script instead.
			groupSelect.Enabled = this.Enabled;
			groupSelect.Controls.Add(groupTree);
			this.Controls.Add(groupSelect);
			
			// Names a client function that does not yet exist when this is set; it is written as
			// the last script block of this response.
			groupTree.ClientSideOnNodeSelect = groupTree.ClientID + "_nodeSelect";
			groupSelect.RenderControl(e.Output);
			
			//write the items in the select control
			//if we're loading a list, put the list back in there, but change the attributes that JSON used to load it instead of a prompt
			//continue to use the substring markers
			e.Output.WriteLine("<script type='text/javascript'>");
			// The register function waits for the search select's client object. Once it exists,
			// the function adds it to searchSelects, disables it if needed, hooks changeSelection
			// and loads any existing items.
			e.Output.WriteLine("function register_" + typeSelect.ClientID + "(){");
			
			e.Output.WriteLine("if(window." + typeSelect.ClientID + "){");

			e.Output.WriteLine(this.ClientID + ".searchSelects.push(" + typeSelect.ClientID + ");");
			
			if(!this.Enabled)
			{
				e.Output.WriteLine(typeSelect.ClientID + ".disable();");
			}
			
			e.Output.WriteLine(typeSelect.ClientID + ".clientSideOnSelectionChange = '" + this.ClientID + ".changeSelection'");
			if(e.Parameters[1] != "new")
			{
				//container and subfilters gotta get fixed
				string xmlToLoad = e.Parameters[1].Replace("<filter", "<items").Replace("</filter>", "</items>").Replace("name=", "text=");
				
				// The loaded filter is rewritten into the search select's item format, so <filter
				// name="X"> becomes <items text="X">. It is then entity-escaped and
				// JavaScript-escaped for loadXmlFromEscapedString.
				e.Output.WriteLine(typeSelect.ClientID + ".loadXmlFromEscapedString(\"" + Escaping.Escape(xmlToLoad.Replace("<", "&lt;").Replace(">", "&gt;"), EscapeFor.Javascript) + "\");");
				
				// This test is on the raw parameter and is case-sensitive, unlike the switch
				// above; when it matches, the browse image is shown.
				if(e.Parameters[1].IndexOf("individualResources") != -1)
				{
					// If resource control, set user picker control to browse 
					e.Output.WriteLine(typeSelect.ClientID + ".browseImage.style.display = \"\";");
				}
			}
			
			e.Output.WriteLine("}else{");
			// While the client object is not yet defined, the function reschedules itself every
			// 100 ms; the line after the closing braces makes the first attempt immediately.
			e.Output.WriteLine("window.setTimeout('register_" + typeSelect.ClientID + "();', 100);");
			e.Output.WriteLine("}}");
			e.Output.WriteLine("register_" + typeSelect.ClientID + "();");
			e.Output.WriteLine("</script>");
			
			//write the onnodeselect function
			e.Output.WriteLine("<script type='text/javascript'>" + "function " + groupTree.ClientID + "_nodeSelect(node){" + 
				this.ClientID + ".changeNode(node); " + groupSelect.ClientID + ".setSelectText(node.Text); " + groupSelect.ClientID + ".close();}" + "</script>");
		}
	}
}
