using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Resources;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace Brareza.WebControls
{
	/// <summary>
	/// This is a gridded control that can slurp in data from custom ascx controls
	/// making it really easy to make headers and customize what is seen in each column
	/// </summary>
	[Guid("839a85eb-7add-4560-a051-6f4a0fcc6438")]
	[Designer(typeof(SimpleGridControlDesigner))]
    [ToolboxData("<{0}:SimpleGridControl runat=server></{0}:SimpleGridControl>")]
	[ToolboxBitmap(typeof(SimpleGridControl), "SimpleGridControl.SimpleGridControl.bmp")]
	[RenderCssAndJSFiles( true, true )]
	public class SimpleGridControl : BrarezaCompositeControl, IPersonalization
	{
		/// <summary>
		/// private resourcemanager used to help out with internationalization
		/// </summary>
		private ResourceManager _RM = new ResourceManager(typeof(SimpleGridControl));

		/// <summary>
		/// private variable that holds whether or not we have loaded our options
		/// from postback.
		/// </summary>
		private bool _LoadedOptionsFromPostback = false;

		/// <summary>
		/// This is a collection of the selected items
		/// </summary>
		private List<string> _SelectedItemsList = new List<string>();
		/// <summary>
		/// This is a collection of the selected items
		/// </summary>
		[Browsable(false), Description("The collection of selected items"), Category("Brareza")]
		public List<string> SelectedItems
		{
			get
			{
				// The same list instance is returned on every call, so callers that add or remove
				// items change what Render writes into the hidden field and replays to the client.
				return _SelectedItemsList;
			}
		}

		/// <summary>
		/// The name of a clientside function to call when a row is double clicked
		/// </summary>
		private string _ClientSideOnRowDoubleClick = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when a row is double clicked
		/// </summary>
		public string ClientSideOnRowDoubleClick
		{
			get { return _ClientSideOnRowDoubleClick; }
			set { _ClientSideOnRowDoubleClick = value; }
		}

		/// <summary>
		/// The name of a clientside function to call when a row is clicked
		/// </summary>
		private string _ClientSideOnRowClick = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when a row is clicked
		/// </summary>
		public string ClientSideOnRowClick
		{
			get { return _ClientSideOnRowClick; }
			set { _ClientSideOnRowClick = value; }
		}

		/// <summary>
		/// The name of a clientside function to call when a row checkbox is checked
		/// </summary>
		private string _ClientSideOnSelect = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when a row checkbox is checked
		/// </summary>
		public string ClientSideOnSelect
		{
			get { return _ClientSideOnSelect; }
			set { _ClientSideOnSelect = value; }
		}

		/// <summary>
		/// The name of a clientside function to call when a row checkbox is unchecked
		/// </summary>
		private string _ClientSideOnUnSelect = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when a row checkbox is unchecked
		/// </summary>
		public string ClientSideOnUnSelect
		{
			get { return _ClientSideOnUnSelect; }
			set { _ClientSideOnUnSelect = value; }
		}

		/// <summary>
		/// The name of a clientside function to call when a row is selected
		/// </summary>
		private string _ClientSideOnRowSelect = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when a row is selected
		/// </summary>
		[Browsable(false), Description("The name of a function to be called when a row is selected client-side."), Category("Brareza")]
		public string ClientSideOnRowSelect
		{
			get { return _ClientSideOnRowSelect; }
			set { _ClientSideOnRowSelect = value; }
		}

		/// <summary>
		/// The name of a clientside function to call when a row is clicked to unselect the row
		/// </summary>
		private string _ClientSideOnRowUnSelect = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when a row is clicked to unselect the row
		/// </summary>
		[Browsable(false), Description("The name of a function to be called when a row is unselected client-side."), Category("Brareza")]
		public string ClientSideOnRowUnSelect
		{
			get { return _ClientSideOnRowUnSelect; }
			set { _ClientSideOnRowUnSelect = value; }
		}

		/// <summary>
		/// The name of a clientside function to call when a row is right clicked
		/// </summary>
		private string _ClientSideOnRowContextMenu = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when a row is right clicked
		/// </summary>
		public string ClientSideOnRowContextMenu
		{
			get { return _ClientSideOnRowContextMenu; }
			set { _ClientSideOnRowContextMenu = value; }
		}

		/// <summary>
		/// The name of a clientside function to call when the callback is complete
		/// </summary>
		private string _ClientSideOnCallbackComplete = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when the callback is complete
		/// </summary>
		public string ClientSideOnCallbackComplete
		{
			get { return _ClientSideOnCallbackComplete; }
			set { _ClientSideOnCallbackComplete = value; }
		}

		/// <summary>
		/// The name of a clientside function to call when a callback is just about to occur
		/// </summary>
		private string _ClientSideOnBeforeCallback = string.Empty;
		/// <summary>
		/// The name of a clientside function to call when a callback is just about to occur
		/// </summary>
		public string ClientSideOnBeforeCallback
		{
			get { return _ClientSideOnBeforeCallback; }
			set { _ClientSideOnBeforeCallback = value; }
		}

		/// <summary>
		/// private member variable that references the options of the grid
		/// </summary>
		private SimpleGridControlOptions _Options = new SimpleGridControlOptions
			();
		/// <summary>
		/// Property used to reference the grid's options
		/// </summary>
		[Browsable(false), Description("An instance of SimpleGridControlOptions that contains options for the SimpleGridControl."), Category("Brareza")]
		public SimpleGridControlOptions Options
		{
			get { return _Options; }
			set { _Options = value; }
		}

		/// <summary>
		/// Provides direct access to the options columns
		/// </summary>
		[Browsable(false), Description("This contains a collection of the columns that should be included in the SimpleGridControl."), Category("Brareza")]
		public SimpleGridColumnCollection Columns
		{
			get { return _Options.Columns; }
		}

		/// <summary>
		/// The url used for callbacks to load in the data
		/// </summary>
		private string _CallBackDataUrl = "SimpleGridCallbackHandler.axd";
		/// <summary>
		/// The url used for callbacks to load in the data
		/// </summary>
		private string CallBackDataUrl
		{
			get { return _CallBackDataUrl; }
			set { _CallBackDataUrl = value; }
		}

		/// <summary>
		/// This references the provider used when callbacks are made.
		/// </summary>
		private ISimpleGridProvider _Provider;
		/// <summary>
		/// The ISimpleGridProvider implementation that is used during any callbacks.
		/// </summary>
		[Description("The ISimpleGridProvider implementation that is used during any callbacks."), Category("Brareza")]
		public ISimpleGridProvider Provider
		{
			get { return _Provider; }
			set { _Provider = value; }
		}

        /// <summary>
        /// Constructs a Simple Grid Control with default values.
        /// </summary>
		public SimpleGridControl()
		{
            this.EnableScriptManager = true;
            this.EnableClientSideObject = true;
			// set some default values
			this.CssClass = "AGrid";
			this.Height = Unit.Pixel( 300 );
		}

        /// <summary>
        /// Returns a SimpleGridControlOptions instance based on the passed in text.
        /// </summary>
        /// <param name="optionsText">XML text containing options for the SimpleGridControl.</param>
        /// <returns>A SimpleGridControlOptions instance built off of the options text.</returns>
		protected SimpleGridControlOptions LoadOptionsFromPostBackXml( string optionsText )	
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, external entities and DTDs referenced by posted or saved XML are
			// not fetched.
			document.XmlResolver = null;
			document.LoadXml(optionsText);
			XmlElement root = document.DocumentElement;
		
			// look for the selectedItems section
			XmlNode selectedItems = root.SelectSingleNode("selectedItems");
			if (selectedItems != null)
			{
				// read each of the selected items
				foreach(XmlNode selectedItem in selectedItems.ChildNodes)
				{
                    // InnerXml is kept as markup rather than text, so Render can put it back with
                    // InnerXml unchanged; an item holding escaped characters stays escaped.
                    _SelectedItemsList.Add(selectedItem.InnerXml);
				}
			}

			
			SimpleGridControlOptions newOptions = new SimpleGridControlOptions();

			// The same text is parsed a second time as a stream because FromXml reads from an
			// XmlTextReader positioned on gridOptions, not from the DOM built above.
			System.IO.StringReader reader = new System.IO.StringReader(optionsText);
			XmlTextReader textreader = new XmlTextReader(reader);
			textreader.XmlResolver = null;
			
			// FromXml expects the reader on the gridOptions element; text whose root is named
			// otherwise is not read into the options.
			SimpleGridXmlTextReaderHelper.MoveToExpectedNode(textreader, "gridOptions");
			newOptions.FromXml(textreader);

		    return newOptions;
		}

        /// <summary>
        /// Called before the control is rendered.
        /// </summary>
		protected override void OnPreRender( 
			EventArgs e )
		{
			base.OnPreRender(e);

			// see if the control has been loaded from a postback
			string optionXml = Page.Request.Form[ string.Format( "{0}Data", UniqueID)];

			if (optionXml != null)
			{
				// restore saved properties if we have any
				_Options = LoadOptionsFromPostBackXml(optionXml);
				
				// don't load anything else because we just did a postback
				_LoadedOptionsFromPostback = true;
			}


			// throw error if provider is null
			if (_Provider == null || _Provider.DataProvider == null)
			{
				throw new Exception("A grid callback data provider hasn't been set in DataProvider");
			}

			if (string.IsNullOrEmpty(_Provider.DataProvider.GetDataKeyField()))
			{
				throw new Exception("A DataKeyField has not been set in the data provider");
			}


			HtmlGenericControl divMask = new HtmlGenericControl( "div" );
			divMask.ID="loadingDivMask";
			divMask.Style.Add( HtmlTextWriterStyle.Position, "absolute" );
			// The mask is stretched from 30px above to the bottom and right edges of the
			// positioned Dom container so it also covers the header row while loading.
			divMask.Style.Add( HtmlTextWriterStyle.Top, "-30px" );
			divMask.Style.Add( HtmlTextWriterStyle.Left, "0px" );
			divMask.Style.Add( "bottom", "0px" );
			divMask.Style.Add( "right", "0px" );
			divMask.Style.Add( HtmlTextWriterStyle.Display, "");
			// Clicks on the mask are stopped from reaching rows underneath during a callback.
			divMask.Attributes.Add( "onclick", "event.cancelBubble = 'true'; if(event.stopPropagation) event.stopPropagation(); return false;");

			HtmlGenericControl divLoading = new HtmlGenericControl( "div" );
			divLoading.ID="loadingDiv";
			divLoading.Style.Add( HtmlTextWriterStyle.BackgroundColor, "white" );
			divLoading.Style.Add( HtmlTextWriterStyle.Position, "absolute" );
			divLoading.Style.Add( HtmlTextWriterStyle.Padding, "11px" );
			divLoading.Style.Add( "border", "1px solid darkgray" );
			divLoading.Style.Add( HtmlTextWriterStyle.Top, "60px" );
			divLoading.Style.Add( HtmlTextWriterStyle.Left, "45%" );

			divMask.Controls.Add(divLoading);

			// Create the icon to go with it
			HtmlImage spinny = new HtmlImage();
			spinny.Src = ResourceDealer.GetResourceLink( "spinner.gif", "Common");
			spinny.Style.Add( HtmlTextWriterStyle.MarginRight, "8px" );
			spinny.Style.Add( HtmlTextWriterStyle.VerticalAlign, "-4px" );
			divLoading.Controls.Add( spinny );

			// Create the actual text
			Label textlabel = new Label();
			textlabel.Text = _RM.GetString("loading");
			divLoading.Controls.Add( textlabel );

			// Add the loading div control
			this.Controls.Add(divMask);
			ScriptManager.ClientObjects.AddControl("loadingDiv", divMask, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);

            // The provider is stored in session under the options' SessionID so the callback
            // handler can find it; it must be set every request because the key follows the
            // current options.
            HttpContext.Current.Session[string.Format("{0}.Provider", _Options.SessionID)] = _Provider;
		}
		
        /// <summary>
        /// Renders the HTML to show the SimpleGridControl.
        /// </summary>
        /// <param name="writer">
        /// An instance of HtmlTextWriter to write the output to.
        /// </param> 
		protected override void Render( 
			HtmlTextWriter	writer )
		{
			StringWriter xmlString = new StringWriter();
			using (XmlTextWriter xmlWriter = new XmlTextWriter(xmlString))
			{
                using (SimpleGridElementWriter root = new SimpleGridElementWriter(xmlWriter, "gridOptions"))
                {
                    // XML is first generated via options so that if there is something involving XML escaping
                    // we can just modify the _Options.ToXml and not worry about it.
                    _Options.ToXml(xmlWriter);
                    using (SimpleGridElementWriter controlElement = new SimpleGridElementWriter(xmlWriter, "control"))
                    {
                        xmlWriter.WriteAttributeString("id", this.ClientID);
                    }
                }
			}

			XmlDocument document = new XmlDocument();
			document.LoadXml(xmlString.ToString());
			XmlElement root2 = document.DocumentElement;

			// see if we contain a selectedItems section
			XmlNode selectedItems = root2.SelectSingleNode("selectedItems");
			// When the options wrote no selectedItems element one is created, so the posted XML
			// always has the section LoadOptionsFromPostBackXml looks for.
			if (selectedItems == null)
			{
				selectedItems = document.CreateElement("selectedItems");
				root2.AppendChild(selectedItems);
			}
			
			// write in the new selected items, and add it to the re-created
			// client side object so anything that involves callbacks will make use
			// of the correct items selected
			foreach(string selectedItem in _SelectedItemsList)
			{				
				XmlElement item = document.CreateElement("item");

                item.InnerXml = selectedItem;

				selectedItems.AppendChild(item);
                // Each key is also marked selected in the client object so callbacks made before
                // the next postback send the same selection.
                this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.m_selectedItems[" + ToJavaScriptString(selectedItem) + "] = new Array(-1, -1)");
			}

			// The whole document is escaped for use inside a double-quoted HTML attribute value.
			string strOuterXml = WebControlUtilities.EscapeXmlText(document.OuterXml, true);

			writer.WriteLine("<input type=\"hidden\" id=\"{0}Data\" name=\"{1}Data\" value=\"{2}\" />", ClientID, UniqueID, strOuterXml);

			// Setup our client side options
			ScriptManager.ClientObjects.ModifyClientObject("m_dataKeyField", "'" + _Provider.DataProvider.GetDataKeyField() + "'" );
			ScriptManager.ClientObjects.ModifyClientObject("m_loadingText", "\"" + _RM.GetString("loading") + "\"" );
			ScriptManager.ClientObjects.ModifyClientObject("m_gridStateInputControlId", "'" + this.ClientID + "Data'");
			ScriptManager.ClientObjects.ModifyClientObject("m_gridStateInputControl", "$awc_get('" + this.ClientID + "Data')" );
			ScriptManager.ClientObjects.ModifyClientObject("m_errorText", "\"" + _RM.GetString("refreshError") + "\"");
			ScriptManager.ClientObjects.ModifyClientObject("m_rowDoubleClickFunction", "'" + _ClientSideOnRowDoubleClick + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_rowClickFunction", "'" + _ClientSideOnRowClick + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_rowSelectFunction", "'" + _ClientSideOnSelect + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_rowUnSelectFunction", "'" + _ClientSideOnUnSelect + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_rowSelectRowFunction", "'" + _ClientSideOnRowSelect + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_rowUnSelectRowFunction", "'" + _ClientSideOnRowUnSelect + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_rowContextMenuFunction", "'" + _ClientSideOnRowContextMenu + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_onCallbackCompleteFunction", "'" + _ClientSideOnCallbackComplete + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_onBeforeCallbackFunction", "'" + _ClientSideOnBeforeCallback + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_callbackUrl", "'" + CallBackDataUrl + "'");
			ScriptManager.ClientObjects.ModifyClientObject("m_selectingText", "\"" + _RM.GetString("selectingText") + "\"");
			ScriptManager.ClientObjects.ModifyClientObject("m_loadingPageText", "\"" + _RM.GetString("loadingPageText") + "\"");
			ScriptManager.ClientObjects.ModifyClientObject("m_options", "new Brareza_WebControls_SimpleGridControlOptions($awc_get( '" + this.ClientID + "Data' ).value)");

			ScriptManager.ClientObjects.ModifyClientObject("IsInitialized", "true");

			// The first callback is issued on load, so rows always arrive through the callback
			// handler and never in the initial HTML.
			ScriptManager.ClientObjects.ExecuteScript( "#thisObj.callback(true, '')" );

			// Every 5 minutes we'll hit the server to keep our session active
			ScriptManager.ClientObjects.ExecuteScript( "window.setTimeout(function() { #thisObj.callbackSessionKeepAlive(#thisObj); }, 300000)" );

			writer.Write("<div id=\"{0}Outer\" class=\"{1}\" style=\"height: {2};\" onselectstart=\"return false;\">", ClientID, CssClass, Height);
			writer.Write("<div id=\"{0}Dom\" style=\"display: block; position: relative; height: {1};\">", ClientID, Height);
			writer.Write("<div id=\"{0}HeaderRow\" class=\"AGridHeader\"></div>", ClientID);

			// The loading mask and other children render inside the positioned Dom div.
			RenderChildren(writer);

			writer.Write("</div>");
			writer.Write("</div>");
		}

		/// <summary>
		/// Returns the value as a quoted JavaScript string literal.
		/// </summary>
		private static string ToJavaScriptString(string value)
		{
			StringBuilder builder = new StringBuilder("'");
			foreach (char c in value ?? string.Empty)
			{
				if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_' || c == '.')
				{
					builder.Append(c);
				}
				else
				{
					builder.AppendFormat("\\u{0:x4}", (int)c);
				}
			}
			builder.Append("'");
			return builder.ToString();
		}

		#region IPersonalization Members

		/// <summary>
		/// Returns the property of a specific control from which we want
		/// to persist our data on the webpart
		/// </summary>
		public string ClientSideOnPersonalizationCallBack
		{
			get
			{ 
				if (this.Page == null)
				{
					throw new Exception("This control must be added to the page before this property is accessed");
				}

				return string.Format("{0}.SavePersonalization()", ClientID);
			}
		}

		/// <summary>
		/// This is called when the personalized properties need to be loaded.
		/// </summary>
		/// <param name="properties">The personalized properties that need to be loaded.</param>
		public void LoadUserSettings(string properties)
		{
			// Any failure while parsing or comparing saved settings is swallowed, leaving the
			// current options in place.
			try
			{
				// don't load anything if we've already loaded it from a post
				if (properties != null && properties != string.Empty && !_LoadedOptionsFromPostback)
				{
					// restore saved properties if we have any
					SimpleGridControlOptions savedOptions = LoadOptionsFromPostBackXml(properties);

					// make sure the user columns match up with the developer provided columns
					if (savedOptions.Columns.Count == _Options.Columns.Count)
					{
						bool match = true;
						for (int i=0; i < _Options.Columns.Count; i++)
						{
							if (string.Compare(savedOptions.Columns[i].Title, _Options.Columns[i].Title) != 0)
							{
								match = false;
								break;
							}
							else if (string.Compare(savedOptions.Columns[i].DataColumn, _Options.Columns[i].DataColumn) != 0)
							{
								match = false;
								break;
							}
							else if (string.Compare(savedOptions.Columns[i].Template, _Options.Columns[i].Template) != 0)
							{
								match = false;
								break;
							}
							else if (savedOptions.Columns[i].AllowGroupBy != _Options.Columns[i].AllowGroupBy)
							{
								match = false;
								break;
							}
							else if (savedOptions.Columns[i].AvailableClientSide != _Options.Columns[i].AvailableClientSide)
							{
								match = false;
								break;
							}
						}

						if (match)
						{
							Options = savedOptions;
						}
					}
				}
			}
			catch
			{
			}
		}

		#endregion
	}
}
