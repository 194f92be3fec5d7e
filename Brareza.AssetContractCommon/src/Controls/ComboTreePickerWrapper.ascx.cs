/*
 * Wraps a tree picker and a flat combo list picker in one composite control and lets the user
 * switch between them with two link buttons. Activation state supplies the resource type, the
 * multi-select flag and user settings, and from these come the keys under which the chosen style
 * is loaded and saved per user. On each load the wrapper pushes its resource type and options into
 * both pickers. The click handlers change PickerStyle and carry the selected resource type across
 * to the other picker. Pre-render shows only the active picker and emits a script function that
 * forwards to that picker's selection function, while style, multi-select and both keys survive
 * postbacks in control state.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Data;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Configuration;
using Brareza.NS.UI.Controls;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Controls;
using Brareza.AssetContractCommon.Controls.ComboPicker;
using Brareza.AssetContractCommon.Utilities;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Controls
{
	[Guid("ACA98920-617D-40EF-9E57-C503515DE207")]
	public class ComboTreePickerWrapper : System.Web.UI.WebControls.CompositeControl, 
        IActivatable, ICustomSelectorPluginControl, ICustomSelectorPluginGridControl
	{
		/// <summary>
		/// LoadPickerStyleSettings parses these names from saved settings with Enum.Parse, and
		/// SavePickerStyleSetting writes exactly "TREE" or "FLATLIST", so renaming a member makes
		/// stored values unreadable.
		/// </summary>
		public enum DisplayStyle { TREE, FLATLIST };

		protected const string COMBOPICKERURL = "/Brareza/AssetContractCommon/dialogs/ComboPicker/dlgComboPickerResource.aspx?ResourceType={0}&SingleSelect={1}";

		#region private fields
		private DisplayStyle m_PickerStyle;
		private bool m_AllowMultipleSelect;
		private Guid m_ResourceTypeGuid = Guid.Empty;
		/// <summary>
		/// Both setting keys stay empty until LoadUserSettings fills them from non-empty user
		/// settings, and an empty style key turns off saving.
		/// </summary>
		private string m_PickerStyle_UserSettingKey = string.Empty;
		private string m_LastSelectedItemGuids_UserSettingKey = string.Empty;
		private string m_LastSelectedItemGuids = string.Empty;
		#endregion

		#region protected fields
		/// <summary>
		/// Both pickers are built once with the control and re-added in CreateChildControls;
		/// PickerStyle decides which one is visible.
		/// </summary>
		protected TreePickerPlugIn m_TreePickerPlugIn = new TreePickerPlugIn();
		protected ComboPickerWrapperCtrl m_ResComboPicker = new ComboPickerWrapperCtrl();
        protected LinkButton m_lbnTreeStyle = new LinkButton();
        protected LinkButton m_lbnFlatListStyle = new LinkButton();
        protected Panel m_panPicker = new Panel();
		protected BrarezaResourceManager m_ResMgr = new BrarezaResourceManager(typeof(ComboTreePickerWrapper));
		#endregion

        #region public properties
        /// <summary>
        /// This value is not kept in control state; OnLoad copies it into both pickers, and the
        /// user-setting keys are built from it.
        /// </summary>
        public Guid ResourceTypeGuid 
		{
			get
			{ 
				return m_ResourceTypeGuid; 
			}
			set
			{
				m_ResourceTypeGuid = value;
			}
		}
		
        public DisplayStyle PickerStyle
		{
			get
			{ 
				return m_PickerStyle; 
			}
			set
			{
				m_PickerStyle = value;
			}
		}

        protected string PickerStyle_UserSettingKey
        {
            get 
            {
                return m_PickerStyle_UserSettingKey;
            }
            set 
            {
                m_PickerStyle_UserSettingKey = value;
            }
        }
        protected string LastSelectedItemGuids_UserSettingKey 
        {
            get 
            {
                return m_LastSelectedItemGuids_UserSettingKey;
            }
            set 
            {
                m_LastSelectedItemGuids_UserSettingKey = value;
            }
        }
        

		/// <summary>
		/// Reads and writes whichever picker PickerStyle currently selects, so the click handlers
		/// must change PickerStyle before assigning here to reach the newly chosen picker.
		/// </summary>
		protected Guid SelectedResourceTypeGuid
		{
			get
			{
				// Need to call this to get the controls initialized
				this.EnsureChildControls();

				if (PickerStyle == DisplayStyle.TREE)
					return m_TreePickerPlugIn.ResourceTypeGuid;
				else
					return m_ResComboPicker.SelectedResourceTypeGuid;
			}
			set
			{
				// Need to call this to get the controls initialized
				this.EnsureChildControls();

				if (PickerStyle == DisplayStyle.TREE)
					m_TreePickerPlugIn.ResourceTypeGuid = value;
				else
					m_ResComboPicker.SelectedResourceTypeGuid = value;
			}
		}

        protected string LastSelectedItemGuids 
        {
	        get
	        {
		        return m_LastSelectedItemGuids;
	        }
	        set
	        {
		        m_LastSelectedItemGuids = value;
	        }
        }

        public bool AllowMultipleSelect 
		{
			get 
			{
				return m_AllowMultipleSelect;
			}
			set 
			{
				m_AllowMultipleSelect = value;
			}
		}

        /// <summary>
        /// Returns the same script function name as CustomSelectorControlGetSelection, so the add
        /// button reads the selection the same way.
        /// </summary>
        public string CustomSelectorControlOnAddButtonClick
        {
            get
            {
                return this.CustomSelectorControlGetSelection;
            }
        }

        public string CustomSelectorControlGetSelection
        {
            get
            {
                // Need to call this to get the controls initialized
                this.EnsureChildControls();

                // Must match the function name written in the OnPreRender script block, which
                // forwards to the active picker's own selection function.
                return "GetComboTreePickerWrapperSelected";
            }
        }
        #endregion

        #region public methods

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);
			// The handlers are attached in OnInit so that they exist before postback events are
			// raised later in the page cycle.
			m_lbnTreeStyle.Click += new System.EventHandler(TreeStyleIcon_Clicked);
			m_lbnFlatListStyle.Click += new System.EventHandler(FlatListStyle_Clicked);
			// Without this registration ASP.NET never calls SaveControlState or LoadControlState
			// for this control.
			this.Page.RegisterRequiresControlState(this);
		}

		protected override object SaveControlState()
		{
            // The slot order must match the indices read in LoadControlState; ResourceTypeGuid and
            // LastSelectedItemGuids are not saved here.
            return new object[] { base.SaveControlState(), 
                                  PickerStyle,
                                  AllowMultipleSelect,
                                  PickerStyle_UserSettingKey,
                                  LastSelectedItemGuids_UserSettingKey};
		}

		protected override void LoadControlState(object savedState)
		{
			object[] arSavedState = (object[]) savedState;
			base.LoadControlState(arSavedState[0]);
			this.PickerStyle = (DisplayStyle)arSavedState[1];
			this.AllowMultipleSelect = (bool)arSavedState[2];
            this.PickerStyle_UserSettingKey = (string)arSavedState[3];
            this.LastSelectedItemGuids_UserSettingKey = (string)arSavedState[4];
		}


		protected override void CreateChildControls()
		{
			// Clearing first stops repeated calls from adding the same field-held children twice.
			this.Controls.Clear();

			/// Create the header buttons for toggling pickers
            Panel panTop = new Panel();

            /// Create the div with floating child elements.
            Panel panHeaderButtons = new Panel();
            panHeaderButtons.Attributes["style"] = "float:right; margin-right: 10px; width: 40%";
				
            /// label caption
            Label captionLabel = new Label();
            captionLabel.Text = m_ResMgr.GetString("txtSelectorStyle");
            captionLabel.Attributes["style"] = "float:left;";

            /// show this button when using the flat list picker (so you can switch to the tree).
            m_lbnTreeStyle.Text = m_ResMgr.GetString("txtTreeStyle");
            m_lbnTreeStyle.Attributes["style"] = "float: right; text-align:center;";

            /// show this button when using the tree picker (so you can switch to the flat list).
            m_lbnFlatListStyle.Text = m_ResMgr.GetString("txtFlatListStyle"); ;
            m_lbnFlatListStyle.Attributes["style"] = "float: right; text-align:center;";

            /// Place the widgets side by side
            panHeaderButtons.Controls.Add(captionLabel);
            panHeaderButtons.Controls.Add(m_lbnTreeStyle);
            panHeaderButtons.Controls.Add(m_lbnFlatListStyle);

            panTop.Controls.Add(panHeaderButtons);
            this.Controls.Add(panTop);


			/// Create the pickers.
            this.m_TreePickerPlugIn.ID = "TreePickerPlugIn";
            this.m_ResComboPicker.ID = "ResComboPicker";
            this.m_ResComboPicker.Width = Unit.Percentage(100.00);
            this.m_ResComboPicker.Width = Unit.Percentage(100.00);
			
            /// size the single div panel that holds both pickers
            m_panPicker.Height = Unit.Percentage(100.00);
            m_panPicker.Width = Unit.Percentage(100.00);

            // Both pickers sit in one panel; SetUpPickerStyle hides one of them and sets the
            // panel's overflow only in tree mode.
            m_panPicker.Controls.Add( m_TreePickerPlugIn );
			m_panPicker.Controls.Add( m_ResComboPicker );

            /// then add both pickers to the container panel
            this.Controls.Add(m_panPicker);
			this.ChildControlsCreated = true;
		}

        /// <summary>
        /// Runs before the children's own Load, so each picker gets the current resource type,
        /// multi-select flag and size before it loads. The combo picker's type list is cleared
        /// first so that it holds just this one Guid.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
                /// now fill in the resource type context for each picker
				this.m_ResComboPicker.ResourceTypeGuids.Clear();
				this.m_ResComboPicker.ResourceTypeGuids.Add(ResourceTypeGuid);
				this.m_ResComboPicker.AllowMultipleSelect = AllowMultipleSelect;
				this.m_ResComboPicker.Width = Unit.Percentage(100.00);
				this.m_ResComboPicker.Height = Unit.Percentage(100.00);
                
                /// ...tell the tree picker about the Guid of its resource type...
                m_TreePickerPlugIn.ResourceTypeGuid = ResourceTypeGuid;

				m_TreePickerPlugIn.AllowMultipleSelect = AllowMultipleSelect;
				m_TreePickerPlugIn.Width = Unit.Percentage(100.00);
				m_TreePickerPlugIn.Height = Unit.Percentage(100.00);
                // Only the tree picker gets the last-selected key, which fits LoadUserSettings
                // leaving that setting to the tree picker.
                m_TreePickerPlugIn.LastSelectedItemGuids_UserSettingKey = this.LastSelectedItemGuids_UserSettingKey;

            base.OnLoad(e);
		}

		protected override void OnPreRender(System.EventArgs e)
		{
			base.OnPreRender(e);
			// This runs after postback click handlers, so visibility and the script target reflect
			// a style that was just chosen.
			SetUpPickerStyle();

			// Emits a fixed-named function that calls the active picker's selection function, for
			// example the tree picker's in TREE mode. The block is registered once per page under
			// one key, so only the first wrapper's block is emitted.
			string sHTML = string.Format(@"
<script language=""javascript"">
function GetComboTreePickerWrapperSelected()
{{
	//debugger;
	return {0}();
}}
</script>
", (PickerStyle == DisplayStyle.TREE )? m_TreePickerPlugIn.CustomSelectorControlGetSelection
										: m_ResComboPicker.CustomSelectorControlGetSelection);
			if (! this.Page.ClientScript.IsClientScriptBlockRegistered("ComboTreePickerWrapper.js"))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(ComboTreePickerWrapper), "ComboTreePickerWrapper.js", sHTML);
			}
		}

		#endregion

		#region Private Helpers

		/// <summary>
		/// PickerStyle is assigned first so that SelectedResourceTypeGuid writes into the combo
		/// picker, carrying over the tree picker's resource type; the choice is then saved.
		/// </summary>
		protected void FlatListStyle_Clicked(object sender, System.EventArgs e)
		{
			PickerStyle = DisplayStyle.FLATLIST;
			
			// Set the default ResourceType for the next picker
			SelectedResourceTypeGuid = m_TreePickerPlugIn.ResourceTypeGuid;
            SavePickerStyleSetting();
		}

		/// <summary>
		/// Mirrors FlatListStyle_Clicked: the combo picker's selected type becomes the tree
		/// picker's type.
		/// </summary>
		protected void TreeStyleIcon_Clicked(object sender, System.EventArgs e)
		{			
			PickerStyle = DisplayStyle.TREE;
			
			// Set the default ResourceType for the next picker
			SelectedResourceTypeGuid = m_ResComboPicker.SelectedResourceTypeGuid;
            SavePickerStyleSetting();
		}

		private void SetUpPickerStyle()
		{
			/// Ensure your own values are set into your children.
			// Need to call this to get the controls initialized
			this.EnsureChildControls();

			// The active style's own button is hidden and its client click returns false, so it
			// cannot post back; the other button stays visible and posts back to switch. Exactly
			// one picker is shown, because the combo picker's visibility is the inverse of the
			// tree picker's.
			switch(PickerStyle)
			{
				case DisplayStyle.FLATLIST:
					m_lbnFlatListStyle.OnClientClick = "javascript:return false;";
					m_lbnTreeStyle.OnClientClick = null;
					m_lbnFlatListStyle.Visible = false;
					m_lbnTreeStyle.Visible = true;
					m_panPicker.Attributes.Remove(@"style");
					m_TreePickerPlugIn.Visible = false;
					m_ResComboPicker.Visible = ! m_TreePickerPlugIn.Visible;
                    break;

				case DisplayStyle.TREE:
					m_lbnTreeStyle.OnClientClick = "javascript:return false;";
					m_lbnFlatListStyle.OnClientClick = null;
					m_lbnTreeStyle.Visible = false;
					m_lbnFlatListStyle.Visible = true;
					m_panPicker.Attributes[@"style"] = "overflow:Auto;";
					m_TreePickerPlugIn.Visible = true;
					m_ResComboPicker.Visible = ! m_TreePickerPlugIn.Visible;
                    break;
			}

		}

		#endregion
		#region IActivatable

		/// <summary>
		/// The state must be an array of exactly three values: the resource type Guid, the
		/// multi-select bool and the user settings string. Anything else throws BrireRenException.
		/// </summary>
		public void InitializeWithState(string stateString)
		{
			//  Retrieve our state
			object[] state = null;
			try
			{
				// The base64 state must deserialize to an object array; any other type raises
				// InvalidCastException, which is rethrown wrapped.
				state = (object[]) ActivationHelper.DeserializeStateDataFromBase64String(stateString);
			}
			catch(InvalidCastException ice)
			{
				throw new BrireRenException("Could not cast state data to an object array.", ice);
			}

			// Load initial state
			try
			{
				// Exactly three entries are accepted. ResourceTypeGuid is set before
				// LoadUserSettings because the setting keys are built from it.
				if (state.Length == 3)
				{
					/// Need to call this to get the controls initialized
					this.EnsureChildControls();

					ResourceTypeGuid = (Guid) state[0];
					AllowMultipleSelect = (bool) state[1];

					string userSettings = (string) state[2];	
					LoadUserSettings(userSettings);

				}
				else
				{
					throw new BrireRenException("Did not find the expected number of arguments in the state string.");
				}
			}
			catch(InvalidCastException ice)
			{
				throw new BrireRenException("Unable to cast a state string value to its expected type.", ice);
			}
		}

		/// <summary>
		/// Careful with this function! The usersettings are being passed to the wrapped pickers as well.
		/// </summary>
		/// <param name="userSettings"></param>
		private void LoadUserSettings(string userSettings)
		{
			try
			{
                // Each key is looked up by a fixed prefix followed by this resource type's Guid
                // string. With empty settings the keys keep their previous values.
                if (!string.IsNullOrEmpty(userSettings))
				{	/// This leaves full settings processing to the tree picker.
                    LastSelectedItemGuids_UserSettingKey = PickerUtilities.GetUserSettingsDetails(PickerUtilities.TREEPICKER_LASTSELECTED_SETTING_KEY + ResourceTypeGuid.ToString(),userSettings);
					PickerStyle_UserSettingKey = PickerUtilities.GetUserSettingsDetails(PickerUtilities.TREEPICKER_STYLE_SETTING_KEY + ResourceTypeGuid.ToString(), userSettings);
                }
				// Runs even when the settings are empty; any exception, such as a stored style
				// that Enum.Parse rejects, is logged instead of thrown.
				LoadPickerStyleSettings();
			}
			catch (Exception ex)
			{
                EventLog.ReportException("ComboTreePicker: An exception is thrown when trying to load user settings.", ex);
			}
		}

		private void LoadPickerStyleSettings()
		{
			string sPickerStyle = UserSettings.LoadSettings(PickerStyle_UserSettingKey) as string;
			if (!string.IsNullOrEmpty(sPickerStyle))
			{
				// Parsing is case-sensitive, so only stored text that matches an enum name
				// exactly, as SavePickerStyleSetting writes it, is accepted.
				PickerStyle = (DisplayStyle)Enum.Parse(typeof(DisplayStyle), sPickerStyle);
			}
		}

		private void SavePickerStyleSetting()
		{
			// When user settings give no style key, nothing is saved and the choice lasts only
			// through control state.
			if (! string.IsNullOrEmpty(PickerStyle_UserSettingKey))
			{
				string sPickerStyle = (PickerStyle == DisplayStyle.TREE) ? @"TREE" : @"FLATLIST";
				UserSettings.SaveSettings(PickerStyle_UserSettingKey, sPickerStyle);
			}
		}

		#endregion

	}
}
