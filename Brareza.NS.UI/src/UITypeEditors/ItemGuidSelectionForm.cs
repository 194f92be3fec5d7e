/*
 * A modal dialog for picking one item's Guid. It first picks a class from vItemClass, then picks
 * an item of that class from vItem. Choosing a class fills the combo box's SelectedValue, whose
 * change handler reloads the grid with that class's items. Each grid cell change, and the OK
 * click, copies the current row's Guid into _itemGuid. Loading the form runs LoadUIState, which
 * selects the class and row that match the stored Guid.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.UITypeEditors
{
	[Guid("7c08086e-0054-4e78-b584-52a7e8cd2053")]
	public class ItemGuidSelectionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox _classComboBox;
		private System.Windows.Forms.Label _labelSelectClass;
		private System.Windows.Forms.DataGrid _itemDataGrid;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okbutton;
		private DataGridTableStyle _defaultDataGridTableStyle;
		private System.Windows.Forms.Label _labelSelectItem;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Guid.Empty means no item is selected; ItemGuid exposes this value.
		/// </summary>
		private Guid _itemGuid = Guid.Empty;

		public ItemGuidSelectionForm()
		{
			InitializeComponent();

			try
			{
				DataTable classes = GetClasses();
				// Sorting by Type lists the classes alphabetically; the combo box shows Type and
				// gives Guid as its value.
				DataView classCollection = classes.DefaultView.DataViewManager.CreateDataView(classes);
				classCollection.Sort = "Type";
				this._classComboBox.DataSource = classCollection;
			}
			catch
			{
				//doesn't matter
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._classComboBox = new System.Windows.Forms.ComboBox();
			this._labelSelectClass = new System.Windows.Forms.Label();
			this._itemDataGrid = new System.Windows.Forms.DataGrid();
			this._defaultDataGridTableStyle = new System.Windows.Forms.DataGridTableStyle();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okbutton = new System.Windows.Forms.Button();
			this._labelSelectItem = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this._itemDataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// _classComboBox
			// 
			this._classComboBox.DisplayMember = "Type";
			this._classComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._classComboBox.Location = new System.Drawing.Point(16, 32);
			this._classComboBox.Name = "_classComboBox";
			this._classComboBox.Size = new System.Drawing.Size(552, 21);
			this._classComboBox.TabIndex = 3;
			this._classComboBox.ValueMember = "Guid";
			this._classComboBox.SelectedIndexChanged += new System.EventHandler(this.classComboBox_GenericChanged);
			// 
			// _labelSelectClass
			// 
			this._labelSelectClass.Location = new System.Drawing.Point(16, 8);
			this._labelSelectClass.Name = "_labelSelectClass";
			this._labelSelectClass.Size = new System.Drawing.Size(72, 16);
			this._labelSelectClass.TabIndex = 2;
			this._labelSelectClass.Text = "&Select class:";
			// 
			// _itemDataGrid
			// 
			this._itemDataGrid.DataMember = "";
			this._itemDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this._itemDataGrid.Location = new System.Drawing.Point(16, 104);
			this._itemDataGrid.Name = "_itemDataGrid";
			this._itemDataGrid.Size = new System.Drawing.Size(552, 144);
			this._itemDataGrid.TabIndex = 4;
			this._itemDataGrid.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																									 this._defaultDataGridTableStyle});
			this._itemDataGrid.CurrentCellChanged += new System.EventHandler(this.itemDataGrid_CurrentCellChanged);
			// 
			// _defaultDataGridTableStyle
			// 
			this._defaultDataGridTableStyle.DataGrid = this._itemDataGrid;
			this._defaultDataGridTableStyle.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this._defaultDataGridTableStyle.MappingName = "Table";
			this._defaultDataGridTableStyle.PreferredColumnWidth = 200;
			this._defaultDataGridTableStyle.ReadOnly = true;
			this._defaultDataGridTableStyle.RowHeaderWidth = 50;
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(408, 264);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.TabIndex = 1;
			this._cancelButton.Text = "&Cancel";
			// 
			// _okbutton
			// 
			this._okbutton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okbutton.Location = new System.Drawing.Point(496, 264);
			this._okbutton.Name = "_okbutton";
			this._okbutton.TabIndex = 0;
			this._okbutton.Text = "&Ok";
			this._okbutton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// _labelSelectItem
			// 
			this._labelSelectItem.Location = new System.Drawing.Point(16, 80);
			this._labelSelectItem.Name = "_labelSelectItem";
			this._labelSelectItem.Size = new System.Drawing.Size(64, 16);
			this._labelSelectItem.TabIndex = 2;
			this._labelSelectItem.Text = "&Select item:";
			// 
			// ItemGuidSelectionForm
			// 
			this.AcceptButton = this._okbutton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(578, 295);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._itemDataGrid);
			this.Controls.Add(this._labelSelectClass);
			this.Controls.Add(this._classComboBox);
			this.Controls.Add(this._okbutton);
			this.Controls.Add(this._labelSelectItem);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ItemGuidSelectionForm";
			this.Text = "Item Selection";
			this.Load += new System.EventHandler(this.form_Load);
			((System.ComponentModel.ISupportInitialize)(this._itemDataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public Guid ItemGuid
		{
			get
			{
				return this._itemGuid;
			}
			// LoadUIState runs here with the previous value, and only afterwards is the new value
			// stored. LoadUIState sets the combo and the grid row, which fires the grid's
			// CurrentCellChanged handler, and that handler writes _itemGuid through SaveUIState.
			// Storing the value last keeps it from being overwritten.
			set
			{
				//need to set this._itemGuid before LoadUIState sets it when an item in the DataGrid is selected otherwise _itemGuid gets written over...
				LoadUIState();
				this._itemGuid = value;
			}
		}

		private DataTable GetClasses()
		{
			DataSet classDataSet = new DataSet();

			using(DatabaseContext databaseContext = DatabaseContext.GetContext())
			{
				IDataAdapter classAdapter = databaseContext.CreateDataAdapter("Select Type, Guid From vItemClass");
				classAdapter.Fill(classDataSet);
			}

			return classDataSet.Tables[0];
		}

		private DataTable GetItems(Guid classGuid)
		{
			DataSet itemDataSet = new DataSet();

			using(DatabaseContext databaseContext = DatabaseContext.GetContext())
			{
				// The Guid is put straight into the query text, quoted as a string.
				IDataAdapter classAdapter = databaseContext.CreateDataAdapter(string.Format("Select Name, Guid From vItem Where ClassGuid = '{0}'", classGuid));
				classAdapter.Fill(itemDataSet);
			}

			return itemDataSet.Tables[0];
		}

		/// <summary>
		/// Returns Guid.Empty when the item matches no row; only the first row read is used.
		/// </summary>
		private Guid GetClassGuid(Guid itemGuid)
		{
			Guid classGuid = Guid.Empty;

			using(DatabaseContext databaseContext = DatabaseContext.GetContext())
			{
				IDbCommand getClassGuidCommand = databaseContext.CreateCommand(string.Format("Select vItemClass.Guid From vItemClass INNER JOIN ItemClass ic ON ic.ClassGuid=vItemClass.Guid Inner Join vInstalledItem vi On ic.Guid = vi.ClassGuid Where vi.Guid = '{0}'", itemGuid));
				using(IDataReader dataReader = getClassGuidCommand.ExecuteReader())
				{
					if(dataReader.Read())
					{
						classGuid = dataReader.GetGuid(0);
					}
				}
			}

			return classGuid;
		}

		private void LoadUIState()
		{
			if(this._itemGuid != Guid.Empty)
			{
				// Setting SelectedValue raises SelectedIndexChanged, which rebinds the grid before
				// the DataSource is read below.
				this._classComboBox.SelectedValue = GetClassGuid(this._itemGuid);

				DataTable itemDataTable = (DataTable)this._itemDataGrid.DataSource;

				// rowNum follows the order of the Rows collection; for example, a match on the
				// third row sets CurrentRowIndex to 2.
				int rowNum = -1;
				if(itemDataTable != null)
				foreach(DataRow itemDataRow in itemDataTable.Rows)
				{
					rowNum++;
					if((Guid)itemDataRow["Guid"] == this._itemGuid)
					{
						this._itemDataGrid.CurrentRowIndex = rowNum;
						break;
					}
				}
			}
			else
			{
				// Clearing the combo selection also clears the grid, through the change handler.
				this._classComboBox.SelectedIndex = -1;
			}
		}

		private void SaveUIState()
		{
			if(this._itemDataGrid.CurrentRowIndex != -1)
			{
				DataTable itemDataTable = (DataTable)this._itemDataGrid.DataSource;
				// The row index is read through DefaultView, so it follows the view's order.
				this._itemGuid = (Guid)itemDataTable.DefaultView[this._itemDataGrid.CurrentRowIndex]["Guid"];
			}
			else
			{
				this._itemGuid = Guid.Empty;
			}
		}

		private void form_Load(object sender, System.EventArgs args)
		{
			// A non-modal Show raises an exception here, at load time.
			if(!this.Modal)
			{
				throw new NotSupportedException("This form only supports being shown modally.");
			}

			LoadUIState();

		}

		private void classComboBox_GenericChanged(object sender, System.EventArgs args)
		{
			try
			{
				// The grid is unbound first, so that if the lookup fails it stays empty rather
				// than showing the old class's items.
				this._itemDataGrid.DataSource = null;
				if(this._classComboBox.SelectedValue != null)
				{
					Guid classGuid = (Guid)this._classComboBox.SelectedValue;
					DataTable itemDataTable = GetItems(classGuid);
					this._itemDataGrid.DataSource = itemDataTable;
				}
			}
			catch
			{
				//doesn't matter
			}
		}

		private void itemDataGrid_CurrentCellChanged(object sender, System.EventArgs args)
		{
			SaveUIState();
		}

		private void okButton_Click(object sender, System.EventArgs args)
		{
			SaveUIState();
		}
	}
}
