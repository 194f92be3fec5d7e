/*
 * Renders one boolean column of a data class as an HTML checkbox nested in a label that carries
 * the column description as its tooltip. The constructor stores the column metadata,
 * CreateChildControls builds the controls from it, and AttribValue reads or sets the checked
 * state. In editable mode the checkbox gets attributes naming its data class, field, nullability
 * and SQL type, and an onchange handler that calls client-side script. In read-only mode those
 * attributes are left off and the checkbox is rendered disabled.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.Resource;

namespace Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
	[Guid("6676C1FF-228A-42f1-9D1B-D5DC2328A501")]
	public class CheckBoxAttributeControl : Control, INamingContainer, IDataClassAttributeCtrl
	{
		private DataClassColumnPresentation m_dcColumnPres;
		private Guid m_dataClassGuid = Guid.Empty;
		private bool m_bReadOnly = true;
		private bool m_bIsNullable;
		private string m_columnSqlType = string.Empty;
		private string m_columnName = string.Empty;
		private string m_description = string.Empty;
		private string m_dataClassName = string.Empty;

		// The Controls in this child collection
		Label m_oLabelValue = new Label();
		HtmlInputCheckBox m_oChkBoxValue = new HtmlInputCheckBox();

		public CheckBoxAttributeControl(Guid dataClassGuid, string dataClassName, DataClassColumnPresentation dcColumnPres, string columnName, string columnSqlType, bool bAllowNulls, bool bReadOnly, string description)
		{
			m_dcColumnPres		= dcColumnPres;
			m_dataClassGuid	= dataClassGuid;
			m_bReadOnly			= bReadOnly;
			m_columnSqlType	= columnSqlType;
			m_bIsNullable		= bAllowNulls;
			m_description		= description;
			m_columnName		= columnName;
			m_dataClassName	= dataClassName;
		}

		// This method adds sub controls to our main tagged control.
		// This will automagically to-string all the sub-controls
		//	of this control.  So for example if we want to output
		//	nicely formatted HTML we would just build the HTML
		//	using sub-controls.
		protected override void CreateChildControls()
		{
			// clear the child controls
			this.Controls.Clear();

			base.CreateChildControls();

			this.Controls.Add(m_oLabelValue);
			m_oLabelValue.Text = String.Empty;
			m_oLabelValue.ToolTip = m_description;

			// The checkbox renders inside the label's element, so the label's tooltip also covers
			// the checkbox.
			m_oLabelValue.Controls.Add(m_oChkBoxValue);
			m_oChkBoxValue.ID = "CBAC_CheckBox";
			if (!m_bReadOnly)
			{
				m_oChkBoxValue.Attributes.Add("DataClassField", "true");
				m_oChkBoxValue.Attributes.Add("DataClassName", m_dataClassName);
				m_oChkBoxValue.Attributes.Add("FieldName", m_columnName);
				if (m_dcColumnPres != null)
				{
					m_oChkBoxValue.Attributes.Add("DisplayName", m_dcColumnPres.LocalisedDisplayName);
				}
				// bool.ToString gives "True" or "False"; lower-casing makes the attribute "true"
				// or "false".
				m_oChkBoxValue.Attributes.Add("Nullable", m_bIsNullable.ToString().ToLower());
				m_oChkBoxValue.Attributes.Add("SqlType", m_columnSqlType);
				m_oChkBoxValue.Attributes.Add("onchange", "_singleRowDataClass_checkAttributeChange(null); attributeChange();");
			}
			ChildControlsCreated = true;
		}

		#region IDataClassAttributeCtrl Members

		public object AttribValue 
		{ 
			get{return m_oChkBoxValue.Checked;}
			set 
			{
				// The checked state is reset first, so null, DBNull and any value that bool.Parse
				// rejects all leave the box unchecked. For example, "True" checks it, but an int 1
				// becomes "1", fails to parse and leaves it unchecked.
				m_oChkBoxValue.Checked = false;
				try
				{
					if(value != null && value != DBNull.Value)
					{
						m_oChkBoxValue.Checked = bool.Parse(value.ToString());
					}
				}
				catch
				{
				}
			}
		}

		#endregion

		protected override void OnPreRender(EventArgs e)
		{
			m_oChkBoxValue.Disabled = m_bReadOnly;
			base.OnPreRender (e);
		}
	}
}
