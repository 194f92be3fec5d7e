/*
 * Legacy-named picker that wraps the resource picker with a multi-select flag, a single
 * resource-type GUID and the selection under older names. Setting the resource type replaces all
 * picker types with that one GUID. The base Change event is relayed as SelectedGuidsChanged, wired
 * up during OnInit.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
    /// <summary>
    /// Summary description for ResourcePickerCtrlEx.
    /// </summary>
    [Guid( "DB53980D-7025-4649-BBB6-BE317CC78A90" ),
    ToolboxData( "<{0}:ResourcePickerCtrlEx runat=server></{0}:ResourcePickerCtrlEx>" ),
    DefaultProperty( "Text" )]
    public sealed class ResourcePickerCtrlEx_Obsolete : AssetSevenResourcePickerCtrl
    {
        public bool MultiSelect
        {
            // MultiSelect is just the inverse of SingleSelect.
            get { return !SingleSelect; }
            set { SingleSelect = !value; }
        }


        public Guid ResourceTypeGuid
        {
            get
            {
                // Returns the first picker type, or Guid.Empty when none are set.
                if ( PickerResourceTypes.Count == 0 )
                {
                    return Guid.Empty;
                }
                return PickerResourceTypes[ 0 ];
            }
            set
            {
                // Clears every existing type first, so only this one remains.
                PickerResourceTypes.Clear();
                PickerResourceTypes.Add( value );
            }
        }


        public GuidCollection SelectedGuids
        {
            get
            {
                return SelectedResources;
            }
            set
            {
                // Assigning rebuilds the dialog's selected list through the base property.
                SelectedResources = value;
            }
        }

        public string DoClickClientSideFunctionCall
        {
            get
            {
                // Returns a call expression such as "ctl00_Picker1_OpenModal()".
                return GetFunctionCallScript();
            }
        }
        /// <summary>
        /// Event relayed from the Change event
        /// </summary>
        public event EventHandler SelectedGuidsChanged;

        /// <summary>
        /// Attach ChangeEventRelay to Change event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit( EventArgs e )
        {
            // The relay is attached after base initialization; Change fires only when a postback
            // produces a different selection.
            base.OnInit( e );
            // Hookup ChangeEventRelay to Change event
            this.Change += new EventHandler( ChangeEventRelay );
        }

        /// <summary>
        /// Raise SelectedGuidsChanged event when Change fires
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeEventRelay( object sender, EventArgs e )
        {
            // Forwards the sender and the null EventArgs that the base passes unchanged.
            if ( SelectedGuidsChanged != null )
            {
                SelectedGuidsChanged( sender, e );
            }
        }
    }
}
