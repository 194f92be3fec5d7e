#region	References
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.UI;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls.ParamControls;
using Brareza.NS.UI.WebControls;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;
#endregion

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// This class presents a UI for editing a CiPickerParameter
	/// parameter.
	/// </summary>
	[Guid("E46AE262-EA61-4af6-80C1-FFB60BAED386")]
	public class CiPickerParameterCtrl: BaseParameterCtrl, IParameterCtrl, INamingContainer
	{
		#region Translated Text Constants

		/// <summary>
		/// Private class to store cached pseudo-static values for localizable type things
		/// </summary>
		protected class CiPickerParameterCtrlStrings : BrarezaResourceManager
		{
			public string SELECTALL
			{
				get 
				{
					return GetString("selectall");
				}
			}

			public CiPickerParameterCtrlStrings () : base(typeof(CiPickerParameterCtrl)) {}
		}
		
		protected CiPickerParameterCtrlStrings resMgr = new CiPickerParameterCtrlStrings();

		#endregion



		private AssetSevenResourcePickerCtrl m_ciPicker;


		/// <summary>
		/// Creates the controls. This will be done only once unless Controls.Clear() is called.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls ();

			// Create the control add to it's controls collection.
			m_ciPicker = new AssetSevenResourcePickerCtrl();
			m_ciPicker.ID = "CiPicker";
			// Single select, so SelectedResources normally holds at most one Guid.
			m_ciPicker.SingleSelect = true;
			RHSPanel.Controls.Add (m_ciPicker);
			// Determine whether any ci types exist and assign the types accordingly.
			m_ciPicker.PickerResourceTypes = AssetResourceHelper.GetCiTypes();
		}

		/// <summary>
		/// Method to handle any binding
		/// </summary>
		public override void DataBind()
		{
			// overridden method
			SetValues();
			base.DataBind ();
		}

		/// <summary>
		/// Given the data source, this method updates the UI.
		/// This is the way to set values in the UI.
		/// </summary>
		private void SetValues()
		{
			EnsureChildControls();

			if (m_DataSource != null)
			{
				// Check if it is the right kind of Control, you never know
				if (!(m_DataSource is CiPickerParameter)) 
					throw new BrireRenException("DataSource must be a CiPickerParamCtrl.");

				CiPickerParameter ce = (CiPickerParameter)m_DataSource;
				
				// Use DisplayAllAsDefault as the switch for showing SELECTALL as the 
				// NoResourceString.  Many of the Infolook pages use 'SELECTALL' to imply 
				// that we don't care about the selected records/resource attribute and 
				// the query will fire as normal.
				if( ce.DisplayAllAsDefault )
					m_ciPicker.NoResourceString = resMgr.SELECTALL;
				
				// The selection is rebuilt from the data source each time, so UI changes not yet
				// written back by DataUpdate are lost on rebind.
				m_ciPicker.SelectedResources.Clear();
				if (ce.IsFilled && ce.SelectedItemGuids != null)
				{
					m_ciPicker.SelectedResources.AddRange(ce.SelectedItemGuids);
				}

				m_ciPicker.DataBind();
			}
		}

		/// <summary>
		/// Stores the data source in the view state before the state is saved.
		/// </summary>
		protected override object SaveViewState()
		{
			// Set internal ViewState
			ViewState["dataSource"] = m_DataSource;
			return base.SaveViewState ();
		}

		/// <summary>
		/// Restores the data source from the view state and updates the UI.
		/// </summary>
		/// <param name="savedState"></param>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState (savedState);

			// The data source is stored in view state, so it must stay serializable; a missing or
			// wrong-typed entry becomes null and SetValues then does nothing.
			m_DataSource = ViewState["dataSource"] as CiPickerParameter;
			
			// The picker is refreshed from the restored source on every postback, before posted
			// changes are applied.
			SetValues ();
		}

		/// <summary>
		/// Before a query is completed we need to prepare the Resources
		/// to be associated in with the where condition as selective criteria.
		/// </summary>
		/// <param name="parameter"></param>
		public override void DataUpdate(Parameter parameter)
		{
			EnsureChildControls();

			if (parameter as CiPickerParameter != null)
				// it worked
			{
				CiPickerParameter ce = (CiPickerParameter)parameter;

				// where Parameter Property Value comes from
				StringBuilder sb = new StringBuilder();
				String comma = "";
				// Selected Guids are joined without spaces, e.g. two picks give "a,b" and none
				// gives an empty string.
				foreach (Guid g in this.m_ciPicker.SelectedResources)
				{
					sb.Append(comma).Append(g.ToString());
					comma=",";
				}
				
				ce.Value	= sb.ToString();
			}
			else
			{
				// whoops.
				throw new BrireRenException("Data Update must be a CiPickerParamCtrl .");
			}
		}
	}
}
