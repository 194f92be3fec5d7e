namespace Brareza.AssetContractCommon.Controls.ReportParameterControls
{
    using System;
    using System.Collections;
    using System.Text;
    using System.Web.UI;
    using System.Xml;
    using System.Web.UI.WebControls;
    using Brareza.Reporting.Parameters;
    using Microsoft.Win32;
    using Brareza.Reporting.Interfaces;
    using Brareza.NS.UI.Controls.SelectorWrappers;
    using Brareza.Reporting.UI.Controls;
    using Brareza.Reporting.UI;
    using Brareza.Parameters;
    using Brareza.Common;
    using Brareza.AssetContractCommon;
    using Brareza.NS;
    using Brareza.NS.Utilities;
    using Brareza.NS.ItemManagement;

	[System.Runtime.InteropServices.Guid("DE825DB6-AA26-49D3-9EA3-C62FF8A4F840")]
	public class ResourceSelectorParameterValueEditCtrl : Brareza.Reporting.Parameters.ParameterValueEditControls.ReportingParameterValueEditControl, IUserConfigurable, IPersistXml
    {
		// Image Settings
		const string RESET_IMG_URL = "/Brareza/Console/images/x.gif";
		const string RESET_IMG_STYLE = "display:inline; vertical-align:middle; padding-left:3px;";
		private BrarezaResourceManager m_ResMgr;

		protected Brareza.NS.UI.Controls.SelectorWrappers.CustomSelectorWrapper m_Selector;

		public class PVEStyle
		{
			// on creation, need to assert towards styling any style-less PVEC
			private bool m_IsStyleDefined;
			/// <summary>
			/// Each setter marks the style as defined, so OnToXml writes a style element only after
			/// a property has been set explicitly, whether from XML or from code.
			/// </summary>
			private bool m_ShowLabel = true;
			private bool m_ShowInSummary;
			private bool m_ShowControls = true;
			private Guid m_ResourceTypeGuid = Guid.Empty;

			public bool IsDefined
			{
				get { return m_IsStyleDefined; }
				set { m_IsStyleDefined = value; }
			}
			public bool ShowLabel
			{
				get { return m_ShowLabel; }
				set { m_ShowLabel = value; IsDefined = true; }
			}
			public bool ShowInSummary
			{
				get { return m_ShowInSummary; }
				set { m_ShowInSummary = value; IsDefined = true; }
			}
			public bool ShowControls
			{
				get { return m_ShowControls; }
				set { m_ShowControls = value; IsDefined = true; }
			}
			public Guid ResourceTypeGuid
			{
				get { return m_ResourceTypeGuid; }
				set { m_ResourceTypeGuid = value; IsDefined = true; }
			}
		}

		private string m_ClientSideOnOkClick;

		protected HyperLink m_hlSelector = new HyperLink();
		protected HyperLink m_hlReset = new HyperLink();
		protected Image m_imgReset = new Image();


		protected HiddenField m_hfTargetValue = new HiddenField();
		protected Label m_lblLabel = new Label();
		protected string m_ToolTipText = string.Empty;
		PVEStyle m_Style = new PVEStyle();

		// resource management stuff
		private BrarezaResourceManager ResMgr 
		{
			get
			{
				if (m_ResMgr == null) 
				{
					m_ResMgr = new BrarezaResourceManager(typeof(ResourceSelectorParameterValueEditCtrl));
				}

				return m_ResMgr;
			}
		}

		#region control creation overrides
		protected string Title
		{
			get
			{
				if (this.Parameter != null)
				{
					if (!String.IsNullOrEmpty(this.Parameter.Description))
						return LocalizeString("parameter", this.Parameter.Description);
					else
						return LocalizeString("parameter", this.Parameter.Name);
				}
				return String.Empty;					
			}
		}

		protected virtual Type CustomSelectorPluginType
		{
			get
			{
				return typeof(ComboResourcePickerWrapper);
			}
		}

		/// <summary>
		/// Uses Parameter.Name, so Parameter must be set before this is read.
		/// </summary>
		protected virtual string CustomSelectorPluginStateString
		{
			get
			{
				Guid[] resourceTypes = new Guid[] { this.ValueProviderStyle.ResourceTypeGuid };
				return GetStateString(resourceTypes, "PVEC_" + this.Parameter.Name,
					new string[] { "Resource Type", "BaseResourceTypeGuid" });
			}
		}

		/// <summary>
		/// The order of the array elements is the plugin's state format: resource types, a false
		/// flag, the user settings key and the hidden parameter names. Reordering them changes what
		/// the plugin receives.
		/// </summary>
		public static string GetStateString(Guid[] resourceTypes, string userSettings, string[] hiddenParameterNames)
		{
			ArrayList list = new ArrayList();
			list.Add(resourceTypes);
			list.Add(false);
			list.Add(userSettings);
			list.Add(hiddenParameterNames);
			return ActivationHelper.SerializeStateDataToBase64String(list.ToArray());
		}

		public virtual string ClientSideOnOkClickBeforeReturn { get { return m_ClientSideOnOkClick; } set { m_ClientSideOnOkClick = value; } }

		/// <summary>
		/// Create the output child controls
		/// 
		/// This includes the following:
		/// Link to open the Selector
		/// A reset button to clear the selection
		/// A static lable to show the current selection
		/// A hidden field to save the Guid
		/// The Custom SelectorWrapper itself
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clears first so that a second call does not add the child controls twice.
			Controls.Clear();
			base.CreateChildControls();
			if (this.Parameter != null)
			{
				// Set up the hidden field to store the selection guid
				m_hfTargetValue.ID = Brareza.Parameters.Parameter.CreateIDFromName(this.Parameter.Name) + "_val";
				Controls.Add(m_hfTargetValue);


				if (ValueProviderStyle.ShowControls)
				{
					// Set up the Selector prompt
					if (ValueProviderStyle.ShowLabel == true)
					{
						m_lblLabel.Text = this.Title + "&nbsp;";
						Controls.Add(m_lblLabel);
					}

					// Create the open link
					m_hlSelector.ID = "SelectorLink";
					m_hlSelector.Text = ResMgr.GetString("txt_SelectAValue");
					// Calls the client function emitted by RenderClientSideScripts, whose name is
					// prefixed with this control's ClientID.
					m_hlSelector.NavigateUrl = string.Format("javascript:{0}_OpenCSW();", this.ClientID);
					Controls.Add(m_hlSelector);

					// Create the Reset link
					m_imgReset.ID = "imgReset";
					m_imgReset.ImageUrl = RESET_IMG_URL;
					m_imgReset.AlternateText = ResMgr.GetString("txt_Reset");
					m_imgReset.BorderWidth = 0;
					m_imgReset.Style.Value = RESET_IMG_STYLE;

					m_hlReset.ID = "hlReset";
					m_hlReset.Controls.Add(m_imgReset);
					m_hlReset.NavigateUrl = string.Format("javascript:{0}_Reset();", this.ClientID);
					m_hlReset.ToolTip = ResMgr.GetString("txt_Reset");
					Controls.Add(m_hlReset);
				}

				// Add the SelectorWrapper
				m_Selector = new Brareza.NS.UI.Controls.SelectorWrappers.CustomSelectorWrapper();
				m_Selector.ID = "CSW";
				m_Selector.Title = this.Title;
				m_Selector.PluginType = CustomSelectorPluginType;
				m_Selector.UsePicklist = false;
				m_Selector.AllowMultipleSelect = false;
				m_Selector.PluginStateString = CustomSelectorPluginStateString;
				// The selector is always created, even when ShowControls is false, because the
				// client scripts reference its ClientID.
				m_Selector.ClearDataCacheOnLoad = true;

				m_Selector.ClientSideOnOkClick = string.Format("{0}_ClientSideOkClicked", this.ClientID);
				m_Selector.ClientSideOnCancelClick = string.Format("{0}_CancelSelection", this.ClientID);

				Controls.Add(m_Selector);



				// Hide the tool tip so we don't get two balloons showing over one another
				this.ToolTip = m_ToolTipText;
			}
			ChildControlsCreated = true;
		}
		#endregion

		#region controller overrides
		/// <summary>
		/// Populate any child controls on te page with deredialized values from the current parameter.
		/// This shoudl always deserialize the parameter value.
		/// 
		/// Hidden fields are serialized using the GetClientValue event
		/// </summary>
		public override void DataBind()
		{
			try
			{
				// Bind the value here to the Item if possible
				object oDBValue = this.Parameter.Value;
				// Lower-cased to match the case used by the Value setter.
				m_hfTargetValue.Value = this.Parameter.ParameterType.SerializeObjectToString(oDBValue).ToLower();
				if (ValueProviderStyle.ShowControls)
				{
					// Bind the value to the LABEL
					if (oDBValue is Guid  && ((Guid)oDBValue) != Guid.Empty)
					{
						// Reads this.Value, which may come from the hidden field rather than
						// oDBValue once m_Initialised is set.
						m_hlSelector.Text = System.Web.HttpUtility.HtmlEncode(Item.GetName((Guid)this.Value));
						m_hlReset.Visible = true;
					}
					else
					{
						m_hlSelector.Text = this.ResMgr.GetString("txt_SelectAValue");
						m_hlReset.Visible = false;
					}
				}
			}
			catch
			{
				// if we fail validation at ANY point, default (and save to the item)
				this.Parameter.Value = null;

				m_hlSelector.Text = ResMgr.GetString("txt_SelectAValue");
				m_hlReset.Visible = false;
			}
			
			// Databind the HIDDEN and the CSW -- there is nothing to really bind to the CSW, just maybe the resource type...
			base.DataBind();
		}

		/// <summary>
		/// This will register the client side scripts
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			RenderClientSideScripts(this.Page.ClientScript);
		}

		/// <summary>
		/// {4} inserts ClientSideOnOkClickBeforeReturn as raw script before the selection is
		/// returned. The first open saves the selector's original close handler once; closing
		/// restores it, so the interception does not recurse.
		/// </summary>
		protected virtual void RenderClientSideScripts(ClientScriptManager scriptMgr)
		{
			string strRefresh = "";
			LinkCallbackForm form = this.GetLinkCallbackForm();
			if (form != null)
				strRefresh = form.ClientRefreshFunctionName + "();";

			// Register a function to open the csw - this one will need to save off any pre-existing 
			// closebutton onclick event and save it to a generic function for restoring the close event
			string strScript = string.Format(@"
// Argument 0 control ID
// Argument 1 CustomSelectorWrapper ClientID
// Argument 2 the form refresh call back function
// Argument 3 hidden value id
// Argument 4 public client side ok click jScript Function

var {0}_windowCloseFunction = null;
var {0}_FunctionSaved = false;

function {0}_OpenCSW()
{{		
    {1}.show(); 

    // intercept the onclick for the close button
	if ({0}_FunctionSaved == false)
	{{
	    {0}_windowCloseFunction = {1}._windowInstance.closeButton.onclick;
		{0}_FunctionSaved = true;
	}}
    {1}._windowInstance.closeButton.onclick = {0}_WindowClose;
}}

function {0}_WindowClose()
{{
   {1}._windowInstance.closeButton.onclick = {0}_windowCloseFunction; // reset the button onclick so we don't have recusion problems next time around
   if ({0}_windowCloseFunction != null) 
       {0}_windowCloseFunction();	                
}}


function {0}_ClientSideOkClicked()
{{
    {4}
    {0}_ReturnSelection();
}}

function {0}_ReturnSelection()
{{
	if( {1} != null ) 
    {{                    
        var obj = document.getElementById(""{3}"");
		if ( obj != null)
		{{
			obj.value = {1}.selectedGuids;
			{2}
		}}
    }}
}}

function {0}_CancelSelection()
{{        
}}

function {0}_Reset()
{{
	if( {1} != null ) 
    {{                    
        var obj = document.getElementById(""{3}"");
		if ( obj != null)
		{{
			obj.value = """";
			{1}._setSelectedGuids([]);
			{1}._setSelectedNames([]);
			{2}
		}}
    }}
}}
", 
				this.ClientID, 
				m_Selector.ClientID, 
				strRefresh, m_hfTargetValue.ClientID, this.ClientSideOnOkClickBeforeReturn);

			// The key is per ClientID, so several instances on one page each register their own
			// functions.
			scriptMgr.RegisterClientScriptBlock(this.GetType(), this.ClientID + "_script", strScript, true); 			 
		}

		/// <summary>
		/// Updates the controls' states based on user settings.  Required for IUserConfigurable interface implementation.  In this 
		/// instance, any user-specific settings are stored in an xml node by the parameter reporting system to which we do not have
		/// access.  Therefore, this method is empty.
		/// </summary>
		/// <param name="properties">user settings xml</param>
		public override void LoadUserSettings(string properties)
		{

		}

		/// <summary>
		/// ClientSideOnPersonalizationCallBack function, we will not use this feature at this time.  Required for IUserConfigurable interface implementation.
		/// </summary>
		public override string ClientSideOnPersonalizationCallBack
		{
			get
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Possible properties that can be retrieved
		/// </summary>
		public override string GetClientValue
		{
			get
			{
				return String.Empty;
			}
		}
		#endregion

		#region value getters/setters
		/// <summary>
		/// Get the Property Value Editor selected value.
		///	Call this to return the selected value a dropdown selection.
		/// </summary>
		public override object Value
		{
			get
			{
				// After initialisation, the posted hidden field is the source of truth. Before
				// that, the parameter value is used; if it is null, the call throws when
				// InvalidValueMessage is set and otherwise returns Guid.Empty.
				if (m_Initialised && m_hfTargetValue != null)
				{
					return Parameter.ParameterType.DeSerializeObjectFromString(m_hfTargetValue.Value);
				}
				if (this.Parameter.Value != null)
				{
					return this.Parameter.Value;
				}
				else
				{
					string sInvalidValue = InvalidValueMessage;
					if (sInvalidValue != null)
						throw new Brareza.Parameters.Exceptions.BrireRenInvalidParameterValueException(sInvalidValue);
				}
				return Guid.Empty;
			}
			set
			{
				// The cast below requires a Guid; any other value type throws after
				// Parameter.Value has already been set.
				this.Parameter.Value = value;
				// all parameters need to be convertable to string...
				string strPValue = this.Parameter.ParameterType.SerializeObjectToString(value);
				strPValue = strPValue.ToLower();
				m_hfTargetValue.Value = strPValue;
				m_hlSelector.Text = ((Guid)value) == Guid.Empty ? 
					ResMgr.GetString("txt_SelectAValue") : System.Web.HttpUtility.HtmlEncode(Item.GetName((Guid)value));
			}
		}
		#endregion

		#region Control Interafces

		#region Summary text interface
		/// <summary>
		/// This field tells the behaviour controller what to show in the items summary page. 
		/// Note: This is the OVERALL control summary - see below
		/// </summary>
		public override string ValueSummaryMessage
		{
			get
			{
				string retVal = "";

				try
				{
					// Any exception leaves the summary empty instead of breaking the page.
					if (this.IsValueValid() && this.Parameter != null)
					{
						EnsureChildControls();
						retVal += this.Title + "&nbsp;";
						string sLabel = string.Empty;
						if(Value is Guid)
						{
							sLabel = ((Guid)Value) == Guid.Empty ?
								ResMgr.GetString("txt_SelectAValue") : System.Web.HttpUtility.HtmlEncode(Item.GetName((Guid)Value));
						}

						if(this.ValueProviderStyle.ShowInSummary)
						{
							retVal += string.Format("<a href='javascript:{0}_OpenCSW();'>{1}</a>", this.ClientID, sLabel);
							// The reset link is shown only when something is selected, detected by
							// comparing against the localized placeholder text.
							if (sLabel != ResMgr.GetString("txt_SelectAValue"))
							{
								retVal += string.Format("<a href='javascript:{0}_Reset();' title='{3}'><img src='{1}' style='{2}' border='0'></a>", this.ClientID, RESET_IMG_URL, RESET_IMG_STYLE, ResMgr.GetString("txt_Reset"));
							}
						}
						else
							retVal += sLabel;
					}
				}
				catch{}

				return retVal;
			}
		}
		
		#endregion

		#region Value Provider interface
		/// <summary>
		/// Occurs when the control's value is changed on the client
		/// The event needs to propagate the new value back to the server control
		/// </summary>
		public override void OnChange()
		{
			// Deserializes the hidden field string so the setter receives the typed value.
			this.Value = this.Parameter.ParameterType.DeSerializeObjectFromString(this.m_hfTargetValue.Value);
		}
		
		/// <summary>
		/// The event this control broadcasts as a value provider.
		/// The new value is obtained from the client side.
		/// </summary>
		public override Reporting.Common.ControlLinking.ProxyType EventType
		{
			get
			{
				// The default ProxyType means the value is obtained client side only.
				return default(Reporting.Common.ControlLinking.ProxyType); // CLIENT SIDE ONLY
			}
		}

		/// <summary>
		/// The target client control that provides the value on the client 
		/// </summary>
		public override Control TargetCtrl
		{
			get
			{
				return this.m_hfTargetValue;
			}
		}

		/// <summary>
		/// The name of the client side function used to obtain the selected value on the client
		/// </summary>
		public override string ClientValueFunctionName
		{
			get
			{
				return this.ClientID + "_GetClientValue";
			}
		}

		/// <summary>
		/// The functional body of the client-side function that returns the  selected value on the client.
		/// </summary>
		public override string ClientValueFunctionBody
		{
			get
			{
				string strBody = string.Format(@"
function {0}()
{{
	var retVal;
	var hidValue = document.getElementById(""{1}"");
	if(hidValue)
	{{
		retVal = hidValue.value;
	}}
	
	return (retVal == ""undefined"") ? """" : retVal;
}}
", this.ClientValueFunctionName, this.m_hfTargetValue.ClientID);

				return strBody;
			}
		}
		#endregion
		#region Control serialization
		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			if (this.ValueProviderStyle.IsDefined)
			{
				writer.WriteStartElement("style");
				writer.WriteAttributeString("labelVisible", this.ValueProviderStyle.ShowLabel.ToString());
				writer.WriteAttributeString("linkInSummary", this.ValueProviderStyle.ShowInSummary.ToString());
				// Stored inverted as showNoControls; OnFromXml negates it back.
				writer.WriteAttributeString("showNoControls", (!this.ValueProviderStyle.ShowControls).ToString());
				writer.WriteAttributeString("resourceTypeGuid", this.ValueProviderStyle.ResourceTypeGuid.ToString());
				writer.WriteEndElement();
			}
			if (this.m_ToolTipText.Length != 0)
			{
				writer.WriteStartElement("toolTipText");
				writer.WriteCData(this.m_ToolTipText);
				writer.WriteEndElement();
			}
		}

		protected override void OnFromXml(XmlNode editControlNode)
		{
			base.OnFromXml(editControlNode);

			//look for toolbox display property settingss
			XmlNode styleNode = editControlNode.SelectSingleNode("style");
			if (styleNode != null)
			{
				try
				{
					if (styleNode.Attributes["labelVisible"] != null)
					{
						this.ValueProviderStyle.ShowLabel = bool.Parse(styleNode.Attributes["labelVisible"].Value);
					}
					if (styleNode.Attributes["linkInSummary"] != null)
					{
						this.ValueProviderStyle.ShowInSummary = bool.Parse(styleNode.Attributes["linkInSummary"].Value);
					}
					if (styleNode.Attributes["showNoControls"] != null)
					{
						this.ValueProviderStyle.ShowControls = !bool.Parse(styleNode.Attributes["showNoControls"].Value);
					}
					if (styleNode.Attributes["resourceTypeGuid"] != null)
					{
						this.ValueProviderStyle.ResourceTypeGuid = new Guid(styleNode.Attributes["resourceTypeGuid"].Value);
					}

				}
				catch (Exception ex)
				{
					// Any parse failure in the style section is rethrown as a ParameterException,
					// and attributes already applied stay set.
					throw new Brareza.Parameters.Exceptions.ParameterException("Invalid value or format in style section: " + ex.Message);
				}
			}
			XmlNode toolTipNode = editControlNode.SelectSingleNode("toolTipText");
			if (toolTipNode != null)
			{
				this.m_ToolTipText = toolTipNode.InnerText;
			}
			
		}
		#endregion
		#endregion

		#region IUserConfigurable Members

		public virtual string GetIconPath(System.Web.UI.Page page)
		{
			return string.Empty;
		}

		public virtual WebControl CreateConfigurationControl()
		{
			IUserConfigurableControl<ResourceSelectorParameterValueEditCtrl> pConfigureControl = 
				new ResourceSelectorParameterConfigurationControl();
			pConfigureControl.Target = this;
			return pConfigureControl as WebControl;
		}

		// return the inline name
		public virtual string ConfigureName { get { return this.Parameter.Name; } }

		// Default for Visual Editors
		public virtual ConfigurablePermission ConfigureSecurity 
		{
			get { return ConfigurablePermission.CreateNew | ConfigurablePermission.EditScripted; }
		}
		
		// ResourceSelector PVEC Extension
		public virtual string ConfigureID { get { return "ResourceSelectorPVEC_" + Brareza.Parameters.Parameter.CreateIDFromName(this.Parameter.Name); } set { } }

		#endregion

		public PVEStyle ValueProviderStyle
		{
			get { return m_Style; }
			set { m_Style = value; }
		}
    }
}
