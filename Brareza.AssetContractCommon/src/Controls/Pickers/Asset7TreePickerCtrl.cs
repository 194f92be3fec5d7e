/*
 * A picker control that lets the user choose resources of one resource type from a tree shown in a
 * 480 by 660 dialog. The base picker hosts the ComboTreePickerWrapper plugin and receives a Base64
 * state string built from the resource type Guid, a multi-select flag and the user settings key.
 * Per-type tree style and last-selection entries are read from and written into m_UserSettingsKey
 * through PickerUtilities. Once OnInit has run, each Change event saves the current selection
 * under the last-selected entry.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Resources;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.Utilities;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
    /// <summary>
    /// Picker control that selects resources of a resource type from a tree.
    /// </summary>
    [Guid("8240B823-0551-4E06-A938-B2E7915F2FB6")]
    public class Asset7TreePickerCtrl : BasePickerCtrl
    {
		
        protected Asset7TreePickerCtrlStrings resMgr = new Asset7TreePickerCtrlStrings();
		
        public Asset7TreePickerCtrl() : base()
        {
            m_dialogwidth = 480;
            m_dialogheight = 660;
        }
		public static readonly string TREE_SELECTION_KEY = "treeSelection";

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Guid ResourceTypeGuid
        {
            get { return m_resourceTypeGuid; }
            set { m_resourceTypeGuid = value; }
        }


        #region Protected Properties
       
        protected override Type CustomSelectorPluginType
        {
            get
            {
                return typeof(ComboTreePickerWrapper);
            }
        }
        
        protected override string CustomSelectorPluginStateString
        {
            get
            {
                // Multi-select is the negation of SingleSelect, so a single-select picker sends
                // false.
                return GetStateString(ResourceTypeGuid, !this.SingleSelect, m_UserSettingsKey);
            }
        }
        #endregion


        #region Public Methods
        
        /// <summary>
        /// The array slots fix the encoded layout: slot 0 holds the type Guid, slot 1 the
        /// multi-select flag and slot 2 the settings string, so reordering them changes the
        /// serialized state.
        /// </summary>
        public static string GetStateString(Guid resourceTypeGuid, bool allowMultipleSelect, string userSettings)
        {
            object[] theState = new object[3];

            theState[0] = resourceTypeGuid;
            theState[1] = allowMultipleSelect;
            theState[2] = userSettings;
            
            return ActivationHelper.SerializeStateDataToBase64String(theState);
        }

        public string TreePickerStyleSettingKey
        {
            get
            {
                // The key is the style prefix followed by the type Guid's string form, so each
                // resource type keeps its own entry inside m_UserSettingsKey.
                return PickerUtilities.GetUserSettingsDetails(PickerUtilities.TREEPICKER_STYLE_SETTING_KEY + this.ResourceTypeGuid.ToString(), this.m_UserSettingsKey);
            }
            set
            {
                // Passing m_UserSettingsKey by ref lets the helper rewrite it, and the rewritten
                // value then also flows into CustomSelectorPluginStateString.
                PickerUtilities.SetUserSettingsDetails(PickerUtilities.TREEPICKER_STYLE_SETTING_KEY + this.ResourceTypeGuid.ToString(), value, ref this.m_UserSettingsKey);
            }
        }

        public string LastSelectedSettingsKey
        {
            get
            {
                return PickerUtilities.GetUserSettingsDetails(PickerUtilities.TREEPICKER_LASTSELECTED_SETTING_KEY + this.ResourceTypeGuid.ToString(), this.m_UserSettingsKey);
            }
            set
            {
                PickerUtilities.SetUserSettingsDetails(PickerUtilities.TREEPICKER_LASTSELECTED_SETTING_KEY + this.ResourceTypeGuid.ToString(), value, ref this.m_UserSettingsKey);
            }
        }

        #endregion
        
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Subscribing here, after base initialization, attaches the save handler once for the
            // control's lifetime.
            this.Change += new EventHandler(Asset7TreePickerCtrl_Change);
        }
        private void Asset7TreePickerCtrl_Change(object sender, EventArgs e)
        {
            // The save key is whatever LastSelectedSettingsKey currently reads from the user
            // settings string for this resource type.
            UserSettings.SaveSettings(LastSelectedSettingsKey, this.SelectedResources);
        }

        #region Resources Mgr
        protected class Asset7TreePickerCtrlStrings : BrarezaResourceManager
        {
            public string EMPTYDISPLAY
            {
                get
                {
                    return GetString("emptydisplay");
                }
            }
            public Asset7TreePickerCtrlStrings() : base(typeof(Asset7TreePickerCtrl))
            {
            }
        }
        #endregion
    }
}
