using System;
using System.Drawing;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.IO;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// Simple control that displays a section heading in text, followed by a line.
	/// This form of control is commonly used in wizards.
	/// </summary>
	[DefaultProperty("Text"),
	ToolboxData("<{0}:SectionHeadingCtrl runat=server></{0}:SectionHeadingCtrl>")]
	public class SectionHeadingCtrl : WebControl, IPostBackDataHandler, INamingContainer
	{
		protected string m_clientCtrlState;											// Stores all the properties in a string

		private string m_text;														// Text to be displayed at the start of the line
		private int m_lineThickness;												// Thickness of the line in pixels
		private Color m_lineColor;													// Color of the line
		private bool m_disableCssClass;												// Whether or not to disable the style applied to the child elements 
		private bool m_disableLineColor;											// Whether or not to disable the color applied to the line

		//--------------------------------------------------
		/// <summary>
		/// Constructor - Initialize the variables
		/// </summary>
		//--------------------------------------------------
		public SectionHeadingCtrl()
		{
			m_text = "text";
			m_lineThickness = 1;
			m_lineColor = Color.Black;
			m_disableCssClass = false;
			m_disableLineColor = false;
		}

		#region Custom Properties

		//--------------------------------------------------
		/// <summary>
		/// Text to be displayed on the left of the section heading control.
		/// </summary>
        //--------------------------------------------------
        [
		Bindable(true),
		Category("Appearance"),
		Themeable(false),
		Localizable(true),
		DefaultValue("text"),
		Description("Text to be displayed on the left of the separator line.")
		]
        public virtual string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
            }
        }

		//--------------------------------------------------
		/// <summary>
		/// The thickness of the separator line in pixels.
		/// </summary>
		//--------------------------------------------------
		[
		Bindable(true),
		Category("Appearance"),
		Themeable(true),
		DefaultValue(1),
		Description("The thickness of the separator line in pixels.")
		]
		public virtual int LineThickness
		{
			get
			{
				return m_lineThickness;
			}
			set
			{
				if (value > 0)
				{
					m_lineThickness = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException("LineThickness", "The property 'LineThickness' cannot have a value less than or equal to zero.");
				}
			}
		}

		//--------------------------------------------------
		/// <summary>
		/// The color of the separator line.
		/// </summary>
		//--------------------------------------------------
		[
		Bindable(true),
		Category("Appearance"),
		Themeable(true),
		DefaultValue(typeof(Color), "Black"),
		Description("The color of the separator line.")
		]
		[TypeConverter(typeof(WebColorConverter))]
		public virtual Color LineColor
		{
			get
			{
				return m_lineColor;
			}
			set
			{
				m_lineColor = value;
			}
		}
		
		//--------------------------------------------------
		/// <summary>
		/// Whether or not to ignore the style applied in the CssClass parameter.
		/// </summary>
		//--------------------------------------------------
		[
		Category("Appearance"),
		Themeable(false),
		DefaultValue(false),
		Description("Ignore the style set in the <i>CssClass</i> property.")
		]
		public virtual bool DisableCssClass
		{
			get
			{
				return m_disableCssClass;
			}
			set
			{
				m_disableCssClass = value;
			}
		}

		//--------------------------------------------------
		/// <summary>
		/// Whether or not to ignore the color applied in the ForeColor parameter.
		/// </summary>
		//--------------------------------------------------
		[
		Category("Appearance"),
		Themeable(false),
		DefaultValue(false),
		Description("Ignore the color set in the <i>ForeColor</i> property.")
		]
		public virtual bool DisableLineColor
		{
			get
			{
				return m_disableLineColor;
			}
			set
			{
				m_disableLineColor = value;
			}
		}

		protected string ClientCtrlStateFieldName
		{
			get 
			{
				return this.ClientID + "_xml";
			}
		}
		#endregion


		//--------------------------------------------------
		/// <summary>
		/// Initializes the control
		/// </summary>
		/// <param name="e"></param>
		//--------------------------------------------------
		protected override void OnInit(EventArgs e)
		{
			// These need to be called early because they affect the
			// rendering of the control

			// Register the client side scripts
			RegisterControlClientSideScripts();

			if( Page != null )
			{
				Page.RegisterRequiresPostBack(this);
			}
			
			base.OnInit(e);
		}

		//--------------------------------------------------
		/// <summary>
		/// Load the view state of the control. Called after OnInit()
		/// </summary>
		/// <param name="savedState"></param>
		//--------------------------------------------------
		protected override void LoadViewState(object savedState)
		{
			object[] myState = (object[])savedState;

			m_text = (string)myState[0];
			m_lineThickness = (int)myState[1];
			m_lineColor = (Color)myState[2];
			m_disableCssClass = (bool)myState[3];
			m_disableLineColor = (bool)myState[4];
			base.LoadViewState(myState[5]);
		}


		//--------------------------------------------------
		/// <summary>
		/// Creates the control hierarchy. Child controls are stored in "View State",
		/// so we do not want to include more than once.
		/// </summary>
		//--------------------------------------------------
		protected override void CreateChildControls()
		{
			this.Controls.Clear();

			// Create the label control
			Label myLabel = new Label();
			myLabel.ID = "Text";
			myLabel.Text = HttpUtility.HtmlEncode(this.Text);
			myLabel.ForeColor = this.ForeColor;
			myLabel.BackColor = this.BackColor;
			if (!DisableCssClass)
			{
				myLabel.CssClass = this.CssClass;
			}
			else
			{
				myLabel.CssClass = String.Empty;
			}
			
			// Create the line
			StringWriter myStringWriter = new StringWriter();
			HtmlTextWriter myHtmlTextWriter = new HtmlTextWriter(myStringWriter);
			
			myHtmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID + "_HR");
			myHtmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Height, this.LineThickness.ToString());
			myHtmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Size, this.LineThickness.ToString());
			
			// Only set color if the user did not disable it
			if (!this.DisableLineColor)
			{
				int myColor = (this.LineColor.ToArgb() & 0x00ffffff);      // Remove transparency
				string myColorString = String.Format("#{0:X6}", myColor); // Get the hex value
				myHtmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, myColorString); 
				myHtmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, myColorString);
			}
			
			// Applies to the entire control and not just the label. We use
			// DisableCssClass to prevent the specified css class from
			// messing up the look of the line.
			if (!DisableCssClass)
			{
				myHtmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
			}

			myHtmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Hr);
			myHtmlTextWriter.RenderEndTag();

			LiteralControl myLiteralControl = new LiteralControl(myStringWriter.ToString());

						
			// Layout the controls in a table
			Table myTable = new Table();
			myTable.Width = Unit.Percentage(100);
			
			TableRow myTableRow = new TableRow();
			
			TableCell myTableCell1 = new TableCell();
			myTableCell1.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
			
			TableCell myTableCell2 = new TableCell();
			myTableCell2.Width = Unit.Percentage(100);

			myTableCell1.VerticalAlign = VerticalAlign.Middle;

			// Add controls to table hierarchy
			myTableCell1.Controls.Add(myLabel);
			myTableCell2.Controls.Add(myLiteralControl);
			myTableRow.Cells.Add(myTableCell1);
			myTableRow.Cells.Add(myTableCell2);
			myTable.Rows.Add(myTableRow);

			// Add table to the control hierarchy
			Controls.Add(myTable);

			ClearChildViewState();
			base.CreateChildControls();
		}

		//--------------------------------------------------
		/// <summary>
		/// Add the changed values into a hidden html control and use it to pass the changed
		/// values to the server since the viewstate is not updated during client-side changes
		/// to the Text, Color, etc.
		/// </summary>
		/// <param name="e">PreRender event</param>
		//--------------------------------------------------
		protected override void OnPreRender(EventArgs e)
		{
			// Add the changed values to a string variable
			m_clientCtrlState = string.Format(
					"Text={0},LineThickness={1},LineColor={2},DisableCssClass={3},DisableLineColor={4}",
					Uri.EscapeDataString(this.Text),
					this.LineThickness.ToString(),
					this.LineColor.ToArgb().ToString(),	// Use the ToArgb() to get a unique value
					this.DisableCssClass.ToString().ToLower(),
					this.DisableLineColor.ToString().ToLower());

			// Register the hidden control
			ClientScriptManager myClientScriptManager = Page.ClientScript;
			myClientScriptManager.RegisterHiddenField(ClientCtrlStateFieldName, m_clientCtrlState);

			base.OnPreRender(e);
		}

		//--------------------------------------------------
		/// <summary>
		/// Save any state that you want to made across page requests. The savedState of the child controls,
		/// if any, are also saved within this method.
		/// </summary> 
		//--------------------------------------------------
		protected override object SaveViewState()
		{
			object[] myState = new Object[6];
			myState[0] = m_text;
			myState[1] = m_lineThickness;
			myState[2] = m_lineColor;
			myState[3] = m_disableCssClass;
			myState[4] = m_disableLineColor;
			myState[5] = base.SaveViewState();
			return myState;
		}

		//--------------------------------------------------
		/// <summary>
		/// Renders the contents of the control to the specified writer.
		/// The base .NET Framework class, System.Web.UI.Control, does not 
		/// perform any rendering, so this method has simply been overridden 
		/// to output the text content of the incoming control.
		/// </summary>
		//--------------------------------------------------
		protected override void RenderContents(HtmlTextWriter output)
		{
			EnsureChildControls();
			RenderChildren(output);
		}


		#region Client-Side Funtionality

		//--------------------------------------------------
		// Javascript settings
		//--------------------------------------------------

		protected static string m_clientSideScripts = @"
            /*** Client-side functions for the SectionHeadingCtrl control ***/
            function SectionHeadingCtrl(clientId)
            {
                // Verify a SectionHeadingCtrl control with the specified clientId exists,
                // if not, abort the creation of this object
                if (clientId == null || clientId == '')
                {
                    throw 'Error: Unable to create the SectionHeadingCtrl object. The clientId parameter must be specified.';
                }
                this.oXml = document.getElementById(clientId + '_xml');
                if (this.oXml == null)
                {
                    throw 'Error: Unable to create the SectionHeadingCtrl object. The SectionHeadingCtrl object with the specified clientId cannot be found.';
                }

                // Fill in the properties values from the hidden html control
                var arrayOfProperties = new Array();
                arrayOfProperties = this.oXml.value.split(',');

                this.clientId = clientId
                this.text = decodeURIComponent(GetProperty('Text', arrayOfProperties));
                this.lineThickness = GetProperty('LineThickness', arrayOfProperties);
                this.disableCssClass = GetProperty('DisableCssClass', arrayOfProperties);
                this.disableLineColor = GetProperty('DisableLineColor', arrayOfProperties);

                this.oXml.value = '';
            }
            
            // Get/Set Text methods
            SectionHeadingCtrl.prototype.SetText = function(s)
            {
                document.getElementById(this.clientId + '_Text').innerHTML = s;
                this.text = s;
                this.oXml.value = this.oXml.value + ',Text=' + encodeURIComponent(s);
            }
            SectionHeadingCtrl.prototype.GetText = function()
            {
                return this.text;
            }
            // Get/Set LineThickness methods
            SectionHeadingCtrl.prototype.SetLineThickness = function(thickness)
            {
                document.getElementById(this.clientId + '_HR').style.height = thickness + 'px';
                this.lineThickness = thickness;
                this.oXml.value = this.oXml.value + ',LineThickness=' + thickness;
            }
            SectionHeadingCtrl.prototype.GetLineThickness = function()
            {
                return this.lineThickness;
            }
            // Get/Set DisableCssClass methods
            SectionHeadingCtrl.prototype.SetDisableCssClass = function(disable)
            {
                this.disableCssClass = disable;
                this.oXml.value = this.oXml.value + ',DisableCssClass=' + disable;
            }
            SectionHeadingCtrl.prototype.GetDisableCssClass = function()
            {
                return this.disableCssClass;
            }
            // Get/Set DisableLineColor methods
            SectionHeadingCtrl.prototype.SetDisableLineColor = function(disable)
            {
                this.disableLineColor = disable;
                this.oXml.value = this.oXml.value + ',DisableLineColor=' + disable;
            }
            SectionHeadingCtrl.prototype.GetDisableLineColor = function()
            {
                return this.disableLineColor;
            }

            // Helper function
            function GetProperty(propertyName, propertiesArray)
            {
                for (var i=0; i < propertiesArray.length; i++)
                {
                    var eqSignPos; // Position of the equal sign ('=')
                    var current;
                    var currProperty;

                    current = propertiesArray[i];
                    eqSignPos = current.indexOf('=')
                    if (eqSignPos != -1)
                    {
                        currProperty = current.substr(0, eqSignPos);
                        if (currProperty == propertyName)
                        {
                            return current.substr(eqSignPos + 1, current.length);
                        }
                    }
                }
                return '';
            }

            /*** End client-side functions for the SectionHeadingCtrl control ***/
        ";

		//--------------------------------------------------
		/// <summary>
		/// Register the control scripts
		/// </summary>
		//--------------------------------------------------
		protected virtual void RegisterControlClientSideScripts()
		{
			const string key = "SectionHeadingCtrl_ClientScripts";

			// Retrieve the script manager
			ClientScriptManager scriptManager = Page.ClientScript;

			// Only register the script if it has not been registered
			if (!scriptManager.IsStartupScriptRegistered(key))
			{
				scriptManager.RegisterStartupScript(GetType(), key, m_clientSideScripts, true);
			}
		}

		#endregion Client-Side Scripts



		//--------------------------------------------------
		//--------------------------------------------------
		#region IPostBackDataHandler Events
		public event EventHandler ClientSideChanged;

		//--------------------------------------------------
		public virtual void RaisePostDataChangedEvent()
		{
			OnClientSideChanged(EventArgs.Empty);
		}

		//--------------------------------------------------
		protected virtual void OnClientSideChanged(EventArgs e)
		{
			if(ClientSideChanged != null)
			{
				ClientSideChanged(this, e);
			}
		}
		#endregion

		//--------------------------------------------------
		#region IPostBackDataHandler Interface Members
		//--------------------------------------------------
		public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string xmlString = postCollection[ClientCtrlStateFieldName];

			bool changed = false;

			// If the hidden control has a value
			// Update all the changed properties values
			if (!string.IsNullOrEmpty(xmlString))
			{
				m_clientCtrlState = xmlString;

				string myStateProperty = string.Empty;
				myStateProperty = Uri.UnescapeDataString(GetPropertyValueFromCtrlStateString("Text"));
				if (!string.IsNullOrEmpty(myStateProperty))
				{
					Text = myStateProperty;
					changed = true;
				}
				myStateProperty = GetPropertyValueFromCtrlStateString("LineThickness");
				int myThickness;
				if (!string.IsNullOrEmpty(myStateProperty) && int.TryParse(myStateProperty, out myThickness) && myThickness > 0)
				{
					LineThickness = myThickness;
					changed = true;
				}
				myStateProperty = GetPropertyValueFromCtrlStateString("LineColor");
				if (!string.IsNullOrEmpty(myStateProperty))
				{
					LineColor = Color.FromArgb(Convert.ToInt32(myStateProperty));
					changed = true;
				}
				myStateProperty = GetPropertyValueFromCtrlStateString("DisableCssClass");
				if (!string.IsNullOrEmpty(myStateProperty))
				{
					DisableCssClass = Convert.ToBoolean(myStateProperty);
					changed = true;
				}
				myStateProperty = GetPropertyValueFromCtrlStateString("DisableLineColor");
				if (!string.IsNullOrEmpty(myStateProperty))
				{
					DisableLineColor = Convert.ToBoolean(myStateProperty);
					changed = true;
				}
			}
			return changed;
		}
		#endregion
		
		private string GetPropertyValueFromCtrlStateString(string propertyName)
		{
			string[] PropertiesArray = m_clientCtrlState.Split(',');
			string MyValue = string.Empty;
			
			// Find the name and return the value associated with it
			foreach (string CurrentProperty in PropertiesArray)
			{
				int Pos = CurrentProperty.IndexOf('=');	// Position of the equal-sign
				if (Pos != -1)							// If equale-sign exists
				{
					string MyProperty = CurrentProperty.Substring(0, Pos);
					if (MyProperty == propertyName)
					{
						MyValue = CurrentProperty.Substring(Pos + 1, CurrentProperty.Length - (Pos + 1));
					}
				}
			}			
			return MyValue;
		}
	}
}
