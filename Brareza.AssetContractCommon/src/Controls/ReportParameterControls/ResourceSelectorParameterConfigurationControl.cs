/*
 * Edits the display settings of a ResourceSelectorParameterValueEditCtrl assigned through Target.
 * It offers three checkboxes for label, controls and summary visibility, and a drop-down of
 * resource types the user can create. DataBind fills the drop-down first and then copies the
 * target's ValueProviderStyle into the inputs with LoadFromTarget; OnLoad triggers this only
 * outside postbacks. UpdateTarget writes the inputs back, and with no target both methods do
 * nothing.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.Common;
using Brareza.Resource;
using Brareza.NS;
using Brareza.AssetContractCommon.Types;
using Brareza.NS.ItemManagement;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Reporting;
using Brareza.Reporting.Parameters;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Controls.ReportParameterControls
{
	[System.Runtime.InteropServices.Guid("2C172DC7-43D2-41D4-9030-21FF83617F15")]
	public class ResourceSelectorParameterConfigurationControl : CompositeControl, IUserConfigurableControl<ResourceSelectorParameterValueEditCtrl>
	{

		/// <summary>
		/// Looks up the label texts txt_ResType, txt_LabelVisible, txt_ShowControls and
		/// txt_ShowInSummary for this type.
		/// </summary>
		private BrarezaResourceManager m_ResMgr = new BrarezaResourceManager( typeof(ResourceSelectorParameterConfigurationControl) );

		/// <summary>
		/// The inputs are created with the instance; CreateChildControls only gives them IDs and
		/// places them in the table.
		/// </summary>
		protected CheckBox m_chbLabelVisible = new CheckBox();
		protected CheckBox m_chbShowInSummary = new CheckBox();
		protected CheckBox m_chbShowControls = new CheckBox();
		protected DropDownList m_ddlResourceType = new DropDownList();

		protected ResourceSelectorParameterValueEditCtrl m_ResourceSelectorPVECtrl;

		protected override void OnLoad(EventArgs e)
		{
			// Children must exist before binding, since DataBind writes into the checkboxes and
			// the drop-down.
			EnsureChildControls();
			base.OnLoad (e);
			// Binding runs on the first load only; on postback the posted values are kept so
			// that they can be written back to the Target.
			if( Page == null || !Page.IsPostBack )
			{
				DataBind();
			}
		}
		

		protected override void CreateChildControls()
		{
			// Clearing first keeps a repeated call from adding a second table.
			Controls.Clear();
			base.CreateChildControls();
			Table Tbl = new Table();
			Tbl.ID = "Tbl";
			Controls.Add(Tbl);

			//row 1 --> dropdown
			TableRow R1 = new TableRow();
			R1.ID = "R1";
			TableCell R1C1 = new TableCell();
			R1C1.ID = "R1C1";
			
			Tbl.Rows.Add(R1);
			R1.Cells.Add(R1C1);

			Label lblResType = new Label();
			lblResType.ID = "lblResType";
			
			lblResType.Text = m_ResMgr.GetString( "txt_ResType" );
			R1C1.Controls.Add(lblResType);
			
			// R1C1 is reused for the second cell of row one, which holds the drop-down.
			R1C1 = new TableCell();
			R1C1.ID = "R1C2";

			m_ddlResourceType.ID = "ddlResType";
			// The list is kept in view state so the posted selection can be matched on postback.
			m_ddlResourceType.EnableViewState = true;

			R1C1.Controls.Add( m_ddlResourceType );

			R1.Cells.Add(R1C1);

			//row 2 --> checkbox
			TableRow R2 = new TableRow();
			R2.ID = "R2";
			Tbl.Rows.Add(R2);

			TableCell R2C1 = new TableCell();
			R2C1.ID = "R2C1";
			R2C1.ColumnSpan = 2;
			R2.Cells.Add(R2C1);

			m_chbLabelVisible.ID = "chbLabelVisible";
			// The checkboxes are not kept in view state; on first load their values are set by
			// LoadFromTarget.
			m_chbLabelVisible.EnableViewState = false;
			R2C1.Controls.Add(m_chbLabelVisible);

			Label lblLabelVisible = new Label();
			lblLabelVisible.ID =  "lblLabelVisible";
			R2C1.Controls.Add(lblLabelVisible);
			lblLabelVisible.Text = m_ResMgr.GetString( "txt_LabelVisible" );

			//row 3 --> checkbox
			TableRow R3 = new TableRow();
			R3.ID = "R3";
			Tbl.Rows.Add(R3);

			TableCell R3C1 = new TableCell();
			R3C1.ID = "R3C1";
			R3C1.ColumnSpan = 2;
			R3.Cells.Add(R3C1);

			m_chbShowControls.ID = "chbShowControls";
			m_chbShowControls.EnableViewState = false;
			R3C1.Controls.Add(m_chbShowControls);

			Label lblShowCOntrols = new Label();
			lblShowCOntrols.ID =  "lblShowCOntrols";
			R3C1.Controls.Add(lblShowCOntrols);
			lblShowCOntrols.Text = m_ResMgr.GetString( "txt_ShowControls" );

			//row 4 --> checkbox
			TableRow R4 = new TableRow();
			R4.ID = "R4";
			Tbl.Rows.Add(R4);

			TableCell R4C1 = new TableCell();
			R4C1.ID = "R4C1";
			R4C1.ColumnSpan = 2;
			R4.Cells.Add(R4C1);

			m_chbShowInSummary.ID = "chbShowInSummary";
			m_chbShowInSummary.EnableViewState = false;
			R4C1.Controls.Add(m_chbShowInSummary);

			Label lblShowInSummary = new Label();
			lblShowInSummary.ID =  "lblShowInSummary";
			R4C1.Controls.Add(lblShowInSummary);
			lblShowInSummary.Text = m_ResMgr.GetString( "txt_ShowInSummary" );

			ChildControlsCreated = true;
		}

		public override void DataBind()
		{
			// The list must be filled before LoadFromTarget, which selects the item matching the
			// target's ResourceTypeGuid.
			BindResourceTypeDropDown();

			LoadFromTarget();			

			base.DataBind ();
		}

		public void LoadFromTarget()
		{
			if( m_ResourceSelectorPVECtrl == null )
			{
				return;
			}
			m_chbLabelVisible.Checked = m_ResourceSelectorPVECtrl.ValueProviderStyle.ShowLabel;
			m_chbShowInSummary.Checked = m_ResourceSelectorPVECtrl.ValueProviderStyle.ShowInSummary;
			m_chbShowControls.Checked  = m_ResourceSelectorPVECtrl.ValueProviderStyle.ShowControls;

			// An empty guid, or one with no matching item, leaves the drop-down selection as it
			// is.
			if( m_ResourceSelectorPVECtrl.ValueProviderStyle.ResourceTypeGuid != Guid.Empty )
			{
				for( int i = 0; i < m_ddlResourceType.Items.Count; i++ )
				{
					ListItem item = m_ddlResourceType.Items[i];
					// The comparison ignores case; the item values are written by Guid.ToString in
					// BindResourceTypeDropDown.
					if( item.Value.ToLower() == m_ResourceSelectorPVECtrl.ValueProviderStyle.ResourceTypeGuid.ToString().ToLower() )
					{
						m_ddlResourceType.SelectedIndex = i;
						return;
					}
				}
			}
		}
		public void UpdateTarget()
		{
			if (m_ResourceSelectorPVECtrl == null)
			{
				return;
			}
			m_ResourceSelectorPVECtrl.ValueProviderStyle.ShowLabel = m_chbLabelVisible.Checked;
			m_ResourceSelectorPVECtrl.ValueProviderStyle.ShowInSummary = m_chbShowInSummary.Checked;
			m_ResourceSelectorPVECtrl.ValueProviderStyle.ShowControls = m_chbShowControls.Checked;
			// With nothing selected, as when the list is empty, the target's existing
			// ResourceTypeGuid is kept. Otherwise the value parses as a guid, because
			// BindResourceTypeDropDown stores Guid.ToString text.
			if( !String.IsNullOrEmpty( m_ddlResourceType.SelectedValue ) )
			{
				m_ResourceSelectorPVECtrl.ValueProviderStyle.ResourceTypeGuid = new Guid( m_ddlResourceType.SelectedValue );
			}
		}

		private void BindResourceTypeDropDown()
		{
			// Clearing avoids duplicate items when DataBind runs more than once.
			m_ddlResourceType.Items.Clear();
			System.Collections.Generic.IList<Brareza.Resource.ResourceTypeItem> resTypeCol = SecurityHelper.GetUserCreatableResourceTypes(false);
			foreach( ResourceTypeItem resItem in resTypeCol )
			{
				ListItem item = new ListItem( resItem.Name, resItem.Guid.ToString() );
				m_ddlResourceType.Items.Add( item );
			}
		}

		/// <summary>
		/// Setting the target does not refresh the inputs; DataBind or LoadFromTarget must run
		/// afterwards.
		/// </summary>
		public ResourceSelectorParameterValueEditCtrl Target
		{
			get
			{
				return m_ResourceSelectorPVECtrl;
			}
			set
			{
				m_ResourceSelectorPVECtrl = value as ResourceSelectorParameterValueEditCtrl;
			}
		}

	}
}
