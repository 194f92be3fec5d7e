using System;
using System.Web.UI.WebControls;

namespace Brareza.AssetContractCommon.BulkEditRules
{
	/// <summary>
	/// Tick box placed before an edit control in bulk edit: only ticked data classes and associations are applied.
	/// </summary>
	public class BulkEditCheckBoxDisplayCtrl : CompositeControl
	{
		private CheckBox m_checkBox;

		public bool InitialiseCBox { get; set; }

		/// <summary>
		/// Client id of the edit control the tick box decides on.
		/// </summary>
		public string ctrlIdResponsibleFor { get; set; }

		public string CheckBoxName { get; set; }

		public bool CBoxChecked
		{
			get
			{
				EnsureChildControls();
				return m_checkBox.Checked;
			}
			set
			{
				EnsureChildControls();
				m_checkBox.Checked = value;
			}
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			m_checkBox = new CheckBox();
			m_checkBox.ID = "cbox";
			m_checkBox.Checked = InitialiseCBox;
			Controls.Add(m_checkBox);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			EnsureChildControls();
			m_checkBox.Text = CheckBoxName;
		}
	}
}
