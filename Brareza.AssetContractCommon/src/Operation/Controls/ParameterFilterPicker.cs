/*
 * Edits a task parameter whose value is one Guid or a GuidCollection, chosen through a picker
 * control. InitializeParameterEdit must run first: it reads the parameter attribute, loads the
 * display type, sets the label and control string guids and the multi-select flag, and applies a
 * default value. ParameterValue keeps the picker's SelectedGuids in step with the parameter.
 * CreateChildControls fills in the description and link text from those string guids, and
 * OnPreRender registers the ProcessDirty script that each change calls to mark the page dirty.
 */
using System;

using System.Runtime.InteropServices;

using System.Web.UI;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;

using Brareza.AssetContractCommon.Operation.DisplayType;
using Brareza.AssetContractCommon.Operation.PresentationAttributes;

namespace Brareza.AssetContractCommon.Operation.Controls
{
    [Guid("cd4e38c9-6977-40a6-abbd-f476cbeddf77")]
    public class ParameterFilterPicker : FilterPickerControl, ITaskParameterEditCtrlAsset
    {
		/// <summary>
		/// Read by CreateChildControls to fetch the picker description, so it must be set before
		/// the child controls are built.
		/// </summary>
		private Guid m_lblStringGuid;
		/// <summary>
		/// Set only by InitializeParameterEdit. The ParameterValue getter dereferences it whenever
		/// something is selected.
		/// </summary>
		private BasePropertyDisplayType m_displayType;

		public Guid LblStringGuid
		{
			get { return m_lblStringGuid; }
			set { m_lblStringGuid = value; }
		}

        #region ITaskParameterEditCtrl Members
		/// <summary>
		/// An attribute that does not implement IDisplayTypeConverterAttribute leaves the control
		/// unconfigured.
		/// </summary>
		public void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
		{
			if ( paramEditAttr is IDisplayTypeConverterAttribute )
			{
				IDisplayTypeConverterAttribute displayTypeConverterAttr = paramEditAttr as IDisplayTypeConverterAttribute;
                // The same item is fetched twice and cast to two interfaces; both casts must
                // succeed or a null dereference follows.
                IMultiSelectDisplayType displayType = Item.GetItem(displayTypeConverterAttr.DisplayTypeConverter) as IMultiSelectDisplayType;
				m_displayType = Item.GetItem( displayTypeConverterAttr.DisplayTypeConverter ) as BasePropertyDisplayType;
				InputParamPresentationAttribute presentationInfo = paramEditAttr as InputParamPresentationAttribute;
				// The attribute must also be an InputParamPresentationAttribute, or this line
				// throws.
				LblStringGuid = presentationInfo.StringGuid;
				CtrlStringGuid = displayTypeConverterAttr.CtrlStringGuid;
				AllowMultipleSelect = displayType.MultiSelect;

				if ( info.DefaultValue != null )
				{
					// Only Guid and GuidCollection defaults are applied; a default of any other
					// type is ignored.
					if ( info.DefaultValue is GuidCollection || info.DefaultValue is Guid )
					{
						if ( info.DefaultValue != null )
                        {
							ParameterValue = info.DefaultValue;
                        }
					}
				}
			}
		}

		public virtual void Validate()
		{ }


        public virtual object ParameterValue
        {
            get
            {
				// With no selection, multi-select mode returns an empty collection and
				// single-select mode returns Guid.Empty.
				if ( SelectedGuids == null || SelectedGuids.Count == 0 )
				{
					if ( AllowMultipleSelect )
					{
						return new GuidCollection();
					}
					else
                    {
						return System.Guid.Empty;
                    }
				}

                // The display type decides the shape of the result built from the selected
                // collection.
                return ( m_displayType.Convert( SelectedGuids ) );
            }
            set
            {
				// A null value, or a value that is neither a Guid nor a GuidCollection, leaves the
				// selection as it is.
				if ( value != null )
				{
					// A Guid.Empty value leaves the current selection unchanged.
					if ( value is Guid && ( Guid )value != System.Guid.Empty )
					{
						GuidCollection defaultValues = new GuidCollection();
						defaultValues.Add( ( Guid )value );
						// A single Guid G is wrapped as the one-item selection {G}.
						SelectedGuids = defaultValues;
					}
					else if ( value is GuidCollection )
                    {
                        GuidCollection tempCol = (GuidCollection)value;
					    // A collection whose first entry is Guid.Empty is treated as meaning no
					    // selection.
					    if( tempCol.Count > 0 && tempCol[ 0 ] == Guid.Empty )
                        {
						    SelectedGuids = new GuidCollection();
                        }
                        else
                        {
							SelectedGuids = value as GuidCollection;
                        }
                    }
						
						
				}
            }
        }
        #endregion

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// This must match the ProcessDirty script registered in OnPreRender.
			OnChangeScriptEventHandlerName = "ProcessDirty()";

			PickerDescription = StringManager.GetString( this.LblStringGuid, "presentationName" );

			// When the control string guid equals the empty-string constant, the link text and
			// tooltip keep their current values.
			if ( CtrlStringGuid != AssetContractCommonConstants.TaskParamEmptyStr )
			{
                LinkText = StringManager.GetString(CtrlStringGuid, "presentationName");
                LinkToolTip = StringManager.GetString(CtrlStringGuid, "presentationDesc");
			}
		}

		/// <summary>
		/// The script is registered under a fixed type and key, so a page with several pickers gets
		/// one copy.
		/// </summary>
		protected override void OnPreRender( EventArgs e )
        {
            //add java script method
            Page.ClientScript.RegisterClientScriptBlock(typeof(ParameterFilterPicker), "ParameterPickerFilter_Script", @"<script language='javascript'>

								function ProcessDirty( )
								{{
									m_basePageDirtyCtrl.setDirty( );
								}}

							    </script>");

            base.OnPreRender(e);
        }
    }
}
