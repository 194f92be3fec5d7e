/*
 * Concrete resource picker that plugs the ComboPicker wrapper into the base picker's dialog and
 * hands it a Base64 state string describing what may be picked. The state string is built from
 * PickerResourceTypes, the inverse of SingleSelect, the user-settings key and two hidden parameter
 * names. The base control reads both the plugin type and the state string only while it creates
 * its child controls, so these settings must be in place before then. The IPicker members map
 * straight onto the base selection.
 */
using Brareza.AssetContractCommon.Controls.Pickers;
using Brareza.AssetContractCommon.Interfaces;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.NS.Utilities;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// Summary description for AssetSevenResourcePickerCtrl.
    /// </summary>
    [
    Guid("1A9323FA-3AF1-4c0b-89B5-F8BCA3B63B3E"),
    ToolboxData("<{0}:AssetSevenResourcePickerCtrl runat=server></{0}:AssetSevenResourcePickerCtrl>"),
    DefaultProperty("Text")
    ]
    public class AssetSevenResourcePickerCtrl : BasePickerCtrl, IPicker
    {
        /// <summary>
        /// Strings looked up under this control's type, kept apart from the private manager in
        /// BasePickerCtrl.
        /// </summary>
        protected AssetSevenResourcePickerCtrlStrings resMgr = new AssetSevenResourcePickerCtrlStrings();

        public AssetSevenResourcePickerCtrl()
            : base()
        {
            // Widens the dialog from the base default of 480 to 840; the height keeps the base
            // value of 660.
            m_dialogwidth = 840;
            m_dialogheight = 660;
        }

        protected override Type CustomSelectorPluginType
        {
            get { return typeof( ComboPicker.ComboPickerWrapperCtrl ); }
        }

        protected override string CustomSelectorPluginStateString
        {
            // Multi-select is passed as !SingleSelect, so SingleSelect = true serializes false
            // here.
            get { return GetStateString( PickerResourceTypes.ToArray(), !SingleSelect, m_UserSettingsKey, new string[] { "Resource Type", "BaseResourceTypeGuid" } ); }
        }

        /// <summary>
        /// Resource types that can be picked.
        /// </summary>
        [Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        public virtual GuidCollection PickerResourceTypes
        {
            get
            {
                return m_pickerResourceTypes;
            }
            set
            {
                m_pickerResourceTypes = value;
            }
        }

        /// <summary>
        /// Javascript function that calls the code to bring up the selection dialog.
        /// </summary>
        public string DialogOpenScriptFunctionName
        {
            get
            {
                // Child controls are ensured before ClientID is read; the result is a bare
                // function name such as "ctl00_Picker1_OpenModal", without the parentheses that
                // GetFunctionCallScript adds.
                EnsureChildControls();
                return string.Format( "{0}_OpenModal", ClientID );
            }
        }

        /// <summary>
        /// Starts empty, so an empty resource-type array is serialized unless types are added.
        /// </summary>
        GuidCollection m_pickerResourceTypes = new GuidCollection();


        protected class AssetSevenResourcePickerCtrlStrings : BrarezaResourceManager
        {
            public string EMPTYDISPLAY
            {
                get { return GetString( "emptydisplay" ); }
            }
            public AssetSevenResourcePickerCtrlStrings()
                : base( typeof( AssetSevenResourcePickerCtrl ) )
            {

            }

        }

        #region IPicker Members

        public string ClassGuid
        {
            // Fixed identifier for this picker class; the setter discards any value.
            get { return "E69F216F-78E8-44e4-94EF-F306A5B7C7B9"; }
            set { }
        }

        public GuidCollection SelectedItems
        {
            get
            {
                // Same collection the base exposes as SelectedResources.
                return SelectedResources;
            }
        }


        #endregion

        /// <summary>
        /// Constructs the method to save off the plugin state and restore it when main Resource Manager deserializes
        /// </summary>
        /// <returns>Base64 encoded byte stream</returns>
        public static string GetStateString( Guid[] resourceTypes, bool allowMultipleSelect, string userSettings, string[] hiddenParameterNames )
        {
            // setup the state data
            object[] stateData = new object[]{
                resourceTypes, 
                allowMultipleSelect,
                userSettings,
                hiddenParameterNames
            };

            // The array order (resource types, multi-select flag, settings key, hidden names) is
            // what gets serialized, so any reader of this state depends on that order.
            return ActivationHelper.SerializeStateDataToBase64String( stateData );
        }
    }
}
