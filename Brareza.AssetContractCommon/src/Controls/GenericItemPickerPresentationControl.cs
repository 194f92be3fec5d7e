/*
 * A report parameter control that puts a generic item picker in its right-hand panel and keeps it
 * in step with a GenericItemPickerParameter. SetValues copies the parameter's settings and its
 * selected item into the picker. When the picker reports a change, DataUpdate writes the first
 * selected GUID back into the parameter. The data source is saved in view state and restored on
 * postback, and SetValues runs again after that. Both SetValues and DataUpdate call
 * EnsureChildControls first, so the picker exists before they touch it.
 */
using System;
using System.Web.UI;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls.ParamControls;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Report parameter control that hosts the generic item picker.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("c27fec84-6a00-4462-a7d3-fc595c50b66c")]
	public class GenericItemPickerPresentationControl : BaseParameterCtrl, INamingContainer
	{
		private GenericItemPickerParameterControl genericPicker;
		private GenericItemPickerPresentationControlStrings resMgr = new GenericItemPickerPresentationControlStrings();

		public GenericItemPickerPresentationControl()
		{
		}

		/// <summary>
		/// The hosted picker control
		/// </summary>
		protected GenericItemPickerParameterControl PickerControl
		{
			get{ return genericPicker; }
		}

		/// <summary>
		/// Writes a new selection back to the parameter as soon as the picker raises its change
		/// event.
		/// </summary>
		private void genericPicker_pickerChanged(object sender, EventArgs e)
		{
			DataUpdate(m_DataSource);
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			genericPicker = new GenericItemPickerParameterControl();
			PickerControl.ID = "GenericItemPickerParameter";
			RHSPanel.Controls.Add(PickerControl);
			PickerControl.Visible = true;
			PickerControl.pickerChanged += new EventHandler(genericPicker_pickerChanged);
		}

		public override void DataBind()
		{
			SetValues();
			base.DataBind();
		}

		/// <summary>
		/// Copy the parameter values into the picker control
		/// </summary>
		protected virtual void SetValues()
		{
			EnsureChildControls();
			// A missing data source leaves the picker as it is. DataUpdate has no such check, so
			// there a null data source ends in the type-check exception.
			if(m_DataSource == null)
				return;

			if(!(m_DataSource is GenericItemPickerParameter))
				throw new BrireRenException("DataSource must be a GenericItemPickerParameter.");

			GenericItemPickerParameter param = (GenericItemPickerParameter) m_DataSource;
			PickerControl.MultiSelect = param.MultiSelect;
			PickerControl.StartFolderID = param.StartFolderGuid.ToString();
			PickerControl.NoItemString = resMgr.NOITEMSTRING;
			PickerControl.RemoveButtonAlternateText = resMgr.SELECTALL;
			PickerControl.RemoveButtonToolTip = resMgr.CLICKTO;
			PickerControl.ModifyButtonAlternateText = resMgr.CHANGE;
			PickerControl.ModifyButtonToolTip = resMgr.CLICKTOCHANGE;
			// The picker is bound before its selection is rebuilt.
			PickerControl.DataBind();

			// The selection is cleared first, so an unfilled parameter shows nothing selected. At
			// most one GUID is ever added.
			PickerControl.SelectedItems.Clear();
			if(param.IsFilled)
			{
				PickerControl.SelectedItems.Add(param.SelectedItemGuid);
			}
		}

		protected override object SaveViewState()
		{
			ViewState["dataSource"] = m_DataSource;
			return base.SaveViewState();
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
			// If the saved object is missing or of another type, 'as' gives null and SetValues
			// then returns early.
			m_DataSource = ViewState["dataSource"] as GenericItemPickerParameter;
			SetValues();
		}

		public override void DataUpdate(Parameter parameter)
		{
			EnsureChildControls();
			if(!(m_DataSource is GenericItemPickerParameter))
				throw new BrireRenException("DataSource must be a GenericItemPickerParameter.");

			GenericItemPickerParameter param = (GenericItemPickerParameter) m_DataSource;
			// Only the first selected GUID is kept. For example, a selection of {A, B} stores A,
			// and an empty selection stores Guid.Empty.
			if(PickerControl.SelectedItems.Count > 0)
			{
				param.SelectedItemGuid = PickerControl.SelectedItems[0];
				return;
			}
			param.SelectedItemGuid = Guid.Empty;
		}

		/// <summary>
		/// Gets the picker's display strings by key, using resources tied to the host control's
		/// type.
		/// </summary>
		private class GenericItemPickerPresentationControlStrings : BrarezaResourceManager
		{
			public GenericItemPickerPresentationControlStrings() : base(typeof(GenericItemPickerPresentationControl))
			{
			}

			public string NOITEMSTRING
			{
				get{ return GetString("noitemstring"); }
			}

			public string SELECTALL
			{
				get{ return GetString("selectall"); }
			}

			public string CLICKTO
			{
				get{ return GetString("clickto"); }
			}

			public string CHANGE
			{
				get{ return GetString("change"); }
			}

			public string CLICKTOCHANGE
			{
				get{ return GetString("clicktochange"); }
			}
		}
	}
}
