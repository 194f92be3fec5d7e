/*
 * Wraps a nullable date-time input and a read-only label as one attribute editor for a data class
 * column. The constructor only records column metadata, and child controls are built on demand
 * through EnsureChildControls. AttribValue moves values between the caller and the date-time
 * control. OnPreRender shows either the editable control or the label, depending on the read-only
 * flag. DateTime.MinValue stands for an empty value in both directions.
 */
#region

using System;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.Controls;
using Brareza.Resource;
using System.Web.UI;

using Brareza.AssetContractCommon.Utilities;

#endregion

namespace   Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
	/// <summary>
	/// DateTime data type control.
	/// Manages interaction with a user to get (and possibly validate) DateTime values in some data entry context.
	/// </summary>
	[Guid("B7A4FA33-7822-4beb-BE84-8AE1E2C94F41")]
	public class DateTimeAttributeControl : Control, INamingContainer, IDataClassAttributeCtrl
	{
		#region	Attribute variables
		protected Guid						m_dataClassGuid;
		protected DataClassColumnPresentation m_dcColumnPres;
		protected bool						m_bReadOnly;
		protected bool						m_bIsNullable;
		protected DateTimeNullableCtrl		m_dateTimeCtrl;
		protected string					m_columnSqlType;
		protected string					m_columnName;
		protected string					m_description;
		protected string					m_dataClassName;
		protected System.Web.UI.WebControls.Label		m_readOnlyString;
		#endregion

		#region Translated Text Constants
		BrarezaResourceManager m_resMgr;
		BrarezaResourceManager ResMgr
		{
			get
			{
				// The manager is created on first use only.
				if(m_resMgr == null)
					m_resMgr = new BrarezaResourceManager(typeof(DateTimeAttributeControl));
				return m_resMgr;
			}
		}
		#endregion

		public DateTimeAttributeControl(Guid dataClassGuid, string dataClassName,DataClassColumnPresentation dcColumnPres, string columnName, string columnSqlType, bool bAllowNulls, bool bReadOnly, string description)
		{
			m_dcColumnPres = dcColumnPres;
			m_dataClassGuid = dataClassGuid;
			m_bReadOnly = bReadOnly;
			m_columnSqlType = columnSqlType;
			m_bIsNullable = bAllowNulls;
			m_description = description;
			m_columnName = columnName;
			m_dataClassName = dataClassName;
		}

		protected override void CreateChildControls()
		{
			// Clearing first stops a repeated call from adding a second label and date-time
			// control.
			Controls.Clear();

			base.CreateChildControls();

			m_readOnlyString = new System.Web.UI.WebControls.Label();
			Controls.Add(m_readOnlyString);

			m_dateTimeCtrl = new DateTimeNullableCtrl();
			Controls.Add(m_dateTimeCtrl);

			ChildControlsCreated = true;
		}

		/// <summary>
		/// Sets or retrieves the value from the UI onto the object.
		/// </summary>
		public object AttribValue
		{
			get
			{
				EnsureChildControls();
				// MinValue is the empty marker: setting null or DBNull stores it, and reading it
				// back returns null instead of a date.
				if(m_dateTimeCtrl.Value == DateTime.MinValue)
					return null;
				else
					return m_dateTimeCtrl.Value;
			}
			set
			{
				EnsureChildControls();
				if(value == null || (value is System.DBNull))
				{
					m_dateTimeCtrl.Value = DateTime.MinValue;
					m_readOnlyString.Text = string.Empty;
				}
				else
				{
					// A string goes through DateTime.Parse with the current culture and throws
					// FormatException if it is not a date. Any other non-null value must be a
					// DateTime, or the cast throws InvalidCastException.
					if(value is string)
						m_dateTimeCtrl.Value = DateTime.Parse((string)value);
					else
						m_dateTimeCtrl.Value = (DateTime)value;

					// The label shows the input's own ToString, so a string input appears exactly
					// as given.
					m_readOnlyString.Text = value.ToString();
				}
			}
		}

		protected override void OnPreRender(EventArgs e) 
		{
			if(m_bReadOnly)
			{
				m_dateTimeCtrl.Visible = false;
				m_readOnlyString.Visible = true;
			}
			else
			{
				m_dateTimeCtrl.Visible = true;
				m_readOnlyString.Visible = false;
			}

			base.OnPreRender(e);
		}

	}//end class
}
