/*
 * Parameter control that edits a ResourceItemPickerParameter with one of two pickers: a
 * CollectionPickerCtrl when the parameter's FilterClassGuid equals InheritableCollectionGuid, and
 * a single-select ResourcePickerCtrl otherwise. SetValues pushes the parameter's selection into
 * the pickers, and OnPreRender shows only the matching picker. DataUpdate copies the visible
 * picker's selection back into a parameter. The data source is stored in view state so that it,
 * and the picker values, can be rebuilt on postback.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.Common;
using Brareza.NS.UI.Controls;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls.ParamControls;
using Brareza.NS.Utilities;
using Brareza.NS.UI;
using Brareza.NS.Exceptions;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Controls
{
	[System.Runtime.InteropServices.Guid("a469568e-6d9d-4fb9-84bd-e47930b6e3f9")]
	public class ResourceItemPickerParamCtrl : BaseParameterCtrl
	{
		readonly Guid InheritableCollectionGuid = new Guid("A725FB57-09E1-4E9F-BB13-B4600094CF61");
		protected ResourceItemPickerParamCtrlStrings resMgr = new ResourceItemPickerParamCtrlStrings();

		ResourcePickerCtrl resourcePicker;
		CollectionPickerCtrl collectionPicker;

		/// <summary>
		/// Both pickers are always created; which one is shown is decided later in OnPreRender.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls ();

			resourcePicker = new ResourcePickerCtrl();
			resourcePicker.ID = "resourceItemPicker";
			RHSPanel.Controls.Add(resourcePicker);

			collectionPicker = new CollectionPickerCtrl();
			collectionPicker.ID = "collectionItemPicker";
			RHSPanel.Controls.Add(collectionPicker);
		}

		public override void DataBind()
		{
			SetValues();
			base.DataBind ();
		}

		private void SetValues()
		{
			EnsureChildControls ();

			// A missing data source leaves the pickers as they are; any other parameter type
			// throws.
			if(m_DataSource == null)
			{
				return;
			}
			if(!(m_DataSource is ResourceItemPickerParameter))
			{
				throw new BrireRenException("DataSource must be a ResourceItemPickerParamCtrl.");
			}

			ResourceItemPickerParameter param = (ResourceItemPickerParameter)m_DataSource;
			if(param.FilterClassGuid == InheritableCollectionGuid)
			{
				collectionPicker.SelectedCollections.Clear();
				if(param.IsFilled)
				{
					GuidCollection col = param.SelectedResourceGuids;
					foreach(Guid _guid in col)
					{
						collectionPicker.SelectedCollections.Add(_guid);
					}
				}
				else
				{
					collectionPicker.SelectedCollections.Clear();
				}
			}
			else if(param.IsFilled && param.SelectedResourceGuids != null)
			{
				resourcePicker.SelectedGuids = param.SelectedResourceGuids;
			}
			else
			{
				resourcePicker.SelectedGuids.Clear();
				resourcePicker.Text = resMgr.ALL;
			}
	
			if(param.FilterClassGuid == InheritableCollectionGuid)
			{
				collectionPicker.DataBind ();
			}
			else
			{
				resourcePicker.ReportCollection.Clear();
				// An empty FilterClassGuid leaves ReportCollection empty.
				if(param.FilterClassGuid != Guid.Empty)
				{
					resourcePicker.ReportCollection.Add( ResourceHelper.ResourceReportGuid(param.FilterClassGuid));
				}
	
				resourcePicker.MultiSelect = false;
				resourcePicker.DataBind();
			}			
		}		

		protected override void OnPreRender(EventArgs e)
		{
			ResourceItemPickerParameter param = m_DataSource as ResourceItemPickerParameter;
			if(param != null && param.FilterClassGuid == InheritableCollectionGuid)
			{				
				resourcePicker.Visible = false;
				collectionPicker.Visible = true;
			}
			else
			{
				resourcePicker.Visible = true;
				collectionPicker.Visible = false;
			}
			base.OnPreRender (e);
		}

		protected override object SaveViewState()
		{
			ViewState["dataSource"] = m_DataSource;
			return base.SaveViewState();
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState (savedState);
			// After the stored data source is restored, SetValues rebinds the pickers from it.
			m_DataSource = ViewState["dataSource"] as ResourceItemPickerParameter;
			SetValues();
		}

		public override void DataUpdate(Parameter parameter)
		{
			EnsureChildControls ();

			ResourceItemPickerParameter param = parameter as ResourceItemPickerParameter;
			if(param != null)
			{
				// The choice of picker follows the Visible flags set in OnPreRender.
				if(resourcePicker.Visible)
				{
					param.SelectedResourceGuids = resourcePicker.SelectedGuids;
				}
				else
				{
					param.SelectedResourceGuids = collectionPicker.SelectedCollections;
				}
			}
			else
			{
				throw new BrireRenException("Data Update must be a ResourceItemPickerParamCtrl .");
			}
		}

		/// <summary>
		/// Reads this control's localized strings; ALL returns the resource named "all".
		/// </summary>
		protected class ResourceItemPickerParamCtrlStrings : BrarezaResourceManager
		{
			public ResourceItemPickerParamCtrlStrings() : base( typeof(ResourceItemPickerParamCtrl ) )
			{
			}

			public string ALL { get { return GetString ("all"); } }
		}
	}
}
