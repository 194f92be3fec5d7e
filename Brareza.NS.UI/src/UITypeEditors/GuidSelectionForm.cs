/*
 * A dialog that lets the user choose one Guid from the rows of a DataTable, using a drop-down list
 * that shows the text of another column. The public constructor stores the table and column names
 * and checks the columns. It then binds the combo box and selects the first row if there is one.
 * The Guid property reads or sets the selected row's value, and the OK and Cancel buttons return
 * the matching DialogResult.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Brareza.NS.UI.UITypeEditors
{
	[Guid("52111934-72ed-4cf9-9e98-bf854220fd92")]
	public class GuidSelectionForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		private System.Windows.Forms.ComboBox _guidComboBox;
		/// <summary>
		/// Each button's DialogResult is set in InitializeComponent, so clicking it closes a dialog
		/// opened with ShowDialog and returns OK or Cancel.
		/// </summary>
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;

		private System.Data.DataTable _guidTable;
		private string _guidFieldName;
		private string _displayFieldName;
		#region _ctr
		// Need hidden default constructor so that the designer can 
		// instantiate this control. The control itself always needs
		// to be initialized with the argumented constructor.
		private GuidSelectionForm()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Any null argument throws ArgumentNullException, and VerifyFieldTypes throws
		/// ArgumentException, before the combo box is bound.
		/// </summary>
		public GuidSelectionForm(DataTable guidTable, string guidFieldName, string displayFieldName) : this()
		{
			if (guidTable == null)
			{
				throw new ArgumentNullException("guidTable");
			}
			if (guidFieldName == null)
			{
				throw new ArgumentNullException("guidFieldName");
			}
			if (displayFieldName == null)
			{
				throw new ArgumentNullException("displayFieldName");
			}

			_guidTable = guidTable;
			_guidFieldName = guidFieldName;
			_displayFieldName = displayFieldName;

			VerifyFieldTypes();

			_guidComboBox.DataSource = _guidTable;
			_guidComboBox.ValueMember = _guidFieldName;
			_guidComboBox.DisplayMember = _displayFieldName;

			// With an empty table no row is selected, so Guid returns Guid.Empty.
			if (_guidComboBox.Items.Count > 0)
			{
				_guidComboBox.SelectedIndex = 0;
			}
		}
		#endregion

		#region impl dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) 
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region "InitializeComponent"
		private void InitializeComponent() 
		{
			Brareza.NS.Utilities.BrarezaResourceManager resources = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(GuidSelectionForm));
			this._guidComboBox = new System.Windows.Forms.ComboBox();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _guidComboBox
			// 
			this._guidComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._guidComboBox.Location = new System.Drawing.Point(24, 16);
			this._guidComboBox.Name = "_guidComboBox";
			this._guidComboBox.Size = new System.Drawing.Size(416, 21);
			this._guidComboBox.TabIndex = 0;
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(264, 64);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.TabIndex = 1;
			this._cancelButton.Text = "&Cancel";
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point(360, 64);
			this._okButton.Name = "_okButton";
			this._okButton.TabIndex = 1;
			this._okButton.Text = "&Ok";
			// 
			// GuidSelectionForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(456, 101);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._guidComboBox);
			this.Controls.Add(this._okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "GuidSelectionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select GUID";
			this.ResumeLayout(false);
		}
		#endregion

		#region verify field types
		/// <summary>
		/// Only the value column's type is checked, because the display column is only shown.
		/// </summary>
		private void VerifyFieldTypes()
		{
			DataColumn guidField = _guidTable.Columns[_guidFieldName];
			if (guidField == null)
			{
				throw new ArgumentException(string.Format("The column '{0}' does not exist.", _guidFieldName), "guidFieldName");
			}
			if (guidField.DataType != typeof(Guid))
			{
				throw new ArgumentException(string.Format("The column '{0}' is not of type '{1}'.", _guidFieldName, typeof(Guid).FullName), "guidFieldName");
			}

			DataColumn displayField = _guidTable.Columns[_displayFieldName];
			if (displayField == null)
			{
				throw new ArgumentException(string.Format("The column '{0}' does not exist.", _displayFieldName), "displayFieldName");
			}
		}
		#endregion

		#region "Properties"
		public Guid Guid
		{
			get
			{
				// The is-check returns Guid.Empty instead of failing a cast when SelectedValue is
				// null or DBNull.
				if (_guidComboBox.SelectedValue is Guid)
				{
					return (Guid)_guidComboBox.SelectedValue;
				}
				// Return an empty Guid when nothing is selected.
				return Guid.Empty;
			}
			set
			{
				_guidComboBox.SelectedValue = value;
			}
		}
		#endregion
		
	}
}
