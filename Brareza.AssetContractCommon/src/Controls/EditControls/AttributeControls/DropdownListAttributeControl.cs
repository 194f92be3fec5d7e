using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.Resource;

namespace Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
	/// <summary>
	/// Attribute control for a column whose values come from the list in its presentation.
	/// </summary>
	[Guid("7786004b-ebc8-44af-8e7b-ec81b31086c1")]
	public class DropdownListAttributeControl : Control, INamingContainer, IDataClassAttributeCtrl
	{
		/// <summary>
		/// Thrown when the value to show is not one of the list's values.
		/// </summary>
		public class ValNotInDropDownListException : Exception
		{
			public ValNotInDropDownListException(string message) : base(message)
			{
			}
		}

		private DataClassColumnPresentation m_dcColumnPres;
		private bool m_bReadOnly = true;
		private bool m_bIsNullable;
		private string m_columnSqlType = string.Empty;
		private string m_columnName = string.Empty;
		private string m_description = string.Empty;
		private string m_dataClassName = string.Empty;

		DropDownList m_oDropDown = new DropDownList();

		public DropdownListAttributeControl(Guid dataClassGuid, string dataClassName, DataClassColumnPresentation dcColumnPres, string columnName, string columnSqlType, bool bAllowNulls, bool bReadOnly, string description)
		{
			m_dcColumnPres		= dcColumnPres;
			m_bReadOnly			= bReadOnly;
			m_columnSqlType	= columnSqlType;
			m_bIsNullable		= bAllowNulls;
			m_description		= description;
			m_columnName		= columnName;
			m_dataClassName	= dataClassName;
		}

		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			base.CreateChildControls();

			m_oDropDown.ID = "DLAC_DropDown";
			m_oDropDown.ToolTip = m_description;
			if (m_oDropDown.Items.Count == 0)
			{
				// A nullable column offers an empty entry first.
				if (m_bIsNullable)
					m_oDropDown.Items.Add(new ListItem(string.Empty, string.Empty));
				NameValueCollection values = m_dcColumnPres.GetDisplayList();
				foreach (string name in values.AllKeys)
					m_oDropDown.Items.Add(new ListItem(name, values[name]));
			}
			if (!m_bReadOnly)
			{
				m_oDropDown.Attributes.Add("DataClassField", "true");
				m_oDropDown.Attributes.Add("DataClassName", m_dataClassName);
				m_oDropDown.Attributes.Add("FieldName", m_columnName);
				m_oDropDown.Attributes.Add("DisplayName", m_dcColumnPres.LocalisedDisplayName);
				m_oDropDown.Attributes.Add("Nullable", m_bIsNullable.ToString().ToLower());
				m_oDropDown.Attributes.Add("SqlType", m_columnSqlType);
				m_oDropDown.Attributes.Add("onchange", "_singleRowDataClass_checkAttributeChange(null); attributeChange();");
			}
			this.Controls.Add(m_oDropDown);
			ChildControlsCreated = true;
		}

		#region IDataClassAttributeCtrl Members

		/// <summary>
		/// The selected value; an empty selection reads as DBNull. Setting a value that is not in the list throws
		/// ValNotInDropDownListException.
		/// </summary>
		public object AttribValue
		{
			get
			{
				EnsureChildControls();
				if (m_oDropDown.SelectedValue.Length == 0)
					return DBNull.Value;
				return m_oDropDown.SelectedValue;
			}
			set
			{
				EnsureChildControls();
				string text = (value == null || value == DBNull.Value) ? string.Empty : value.ToString();
				ListItem item = m_oDropDown.Items.FindByValue(text);
				if (item == null)
				{
					if (text.Length == 0)
						return;
					throw new ValNotInDropDownListException(string.Format("'{0}' is not a value of {1}.", text, m_columnName));
				}
				m_oDropDown.ClearSelection();
				item.Selected = true;
			}
		}

		#endregion

		protected override void OnPreRender(EventArgs e)
		{
			m_oDropDown.Enabled = !m_bReadOnly;
			base.OnPreRender(e);
		}
	}
}
