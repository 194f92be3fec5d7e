/*
 * A web control that lets a task parameter choose which computer attribute decides
 * duplicate-computer merging: asset tag, serial number or barcode. CreateChildControls builds a
 * one-row table holding a label and a drop-down whose item values are the KeyTypeValuesIndex
 * names. ParameterValue maps between the selected item and a DuplicateComputerMergeCondition.
 * InitializeParameterEdit must run first so the label's string guid is known before the children
 * are built. OnPreRender wires a client script that marks the page dirty on change.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls;
using System.Reflection;

using Brareza.NS.Utilities;

using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;
using static Brareza.AssetContractCommon.Settings.DuplicateComputerMerge;

namespace Brareza.AssetContractCommon.Operation.Controls
{
	[Guid("5976330c-a689-48c0-b368-623721868bdd")]
	public class DuplicateComputerMergeKey: WebControl, ITaskParameterEditCtrlAsset
	{
		/// <summary>
		/// Only the ToString() names of these members are stored as drop-down item values, not
		/// their numbers.
		/// </summary>
		private enum KeyTypeValuesIndex
		{
			ktvAssetTag				= 0,
			ktvSerialNumber			= 1,
			ktvBarcode				= 2
		}
		#region ITaskParameterEditCtrl Members
		private Guid stringGuid;
		private DropDownList ddlKeyType;
		BrarezaResourceManager m_resMgr = null;
		/// <summary>
		/// Created lazily on first use; ReflectedType is this control's class, so strings are
		/// looked up for it.
		/// </summary>
		private BrarezaResourceManager resMgr
		{
			get
			{
				if( m_resMgr == null )
					m_resMgr = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
				return m_resMgr;
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls ();
			
			CreateControlsInternal();
		}

		private void CreateControlsInternal()
		{
			string[] valuesArr = new string[4];
			
			//create the drop down list
			ddlKeyType = new DropDownList();
			
			if (ddlKeyType.Items.Count < 1)
			{
				// The resource string holds display labels separated by '|'. The first three parts
				// label the items, and a string with fewer than three parts would throw
				// IndexOutOfRangeException.
				valuesArr = resMgr.GetString("ddlkeytype_values").Split('|');
				ddlKeyType.Items.Add(new ListItem(valuesArr[0], KeyTypeValuesIndex.ktvAssetTag.ToString()));
				ddlKeyType.Items.Add(new ListItem(valuesArr[1], KeyTypeValuesIndex.ktvSerialNumber.ToString()));
				ddlKeyType.Items.Add(new ListItem(valuesArr[2], KeyTypeValuesIndex.ktvBarcode.ToString()));
			}

			//Create a table
			Table ParameterRowTable = new Table();
			TableRow row = new TableRow();
			
			ParameterRowTable.Rows.Add(row);

			//Create a label
			TableCell labelCell = new TableCell();
			Label pLabel = new Label();
			// Reads stringGuid, which is set only in InitializeParameterEdit, so the children must
			// be created after that call.
			pLabel.Text = Brareza.NS.Utilities.StringManager.GetString(stringGuid, "presentationName");
			labelCell.Controls.Add(pLabel);
			row.Cells.Add(labelCell);
			
			TableCell txtBoxCell = new TableCell();
			txtBoxCell.Controls.Add(ddlKeyType);
			row.Cells.Add(txtBoxCell);

			this.Controls.Add(ParameterRowTable);
		}

		string m_ctrlName;
		public string CtrlName
		{
			get{return m_ctrlName;}
			set{m_ctrlName = value;}
		}
		

		public void	InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
		{
			if(paramEditAttr is InputParamPresentationAttribute)
			{
				InputParamPresentationAttribute InputParamAttr = paramEditAttr as InputParamPresentationAttribute;

				// Stored before EnsureChildControls because building the children reads it for the
				// label.
				stringGuid = InputParamAttr.StringGuid;

				// The ParameterValue setter needs ddlKeyType, which exists only once the child
				// controls are built.
				this.EnsureChildControls();
				if (info.DefaultValue != null)
				{
					ParameterValue = info.DefaultValue;
				}
			}
		}
		
		public object ParameterValue
		{
			get
			{
				// A selection matching none of the three values falls through to NoMerge.
				if (ddlKeyType.SelectedValue == KeyTypeValuesIndex.ktvAssetTag.ToString())
				{
					return DuplicateComputerMergeCondition.AssetTag;
				}

				if (ddlKeyType.SelectedValue == KeyTypeValuesIndex.ktvSerialNumber.ToString())
				{
					return DuplicateComputerMergeCondition.SerialNumber;
				}

				if (ddlKeyType.SelectedValue == KeyTypeValuesIndex.ktvBarcode.ToString())
				{
					return DuplicateComputerMergeCondition.Barcode;
				}

				return DuplicateComputerMergeCondition.NoMerge;
			}
			set
			{
				// Null or a value of any other type leaves the current selection untouched.
				if (value != null && value is DuplicateComputerMergeCondition)
				{
					ddlKeyType.ClearSelection();
					
					DuplicateComputerMergeCondition valueCondtion = (DuplicateComputerMergeCondition)value;

					// The flags are tested in a fixed order and the first hit wins, so a value
					// with both the AssetTag and Barcode bits set selects the asset tag item. A
					// value matching none of the three leaves nothing selected after
					// ClearSelection.
					if ((valueCondtion & DuplicateComputerMergeCondition.AssetTag) != 0)
					{
						ddlKeyType.Items.FindByValue(KeyTypeValuesIndex.ktvAssetTag.ToString()).Selected = true;
					}
					else if ((valueCondtion & DuplicateComputerMergeCondition.SerialNumber) != 0)
					{
						ddlKeyType.Items.FindByValue(KeyTypeValuesIndex.ktvSerialNumber.ToString()).Selected = true;
					}
					else if ((valueCondtion & DuplicateComputerMergeCondition.Barcode) != 0)
					{
						ddlKeyType.Items.FindByValue(KeyTypeValuesIndex.ktvBarcode.ToString()).Selected = true;
					}
				}
			}
		}
		
		#endregion


        /// <summary>
        /// No checks are made, so any selection is accepted.
        /// </summary>
        public void Validate()
        { }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// The script is keyed by the ID and built with ID instead of ClientID, so each
			// instance on a page registers its own function.
			this.Page.ClientScript.RegisterClientScriptBlock(typeof(DuplicateComputerMergeKey), 
				"ParameterPickerFilter_Script_" + this.ID, 
				String.Format(@"<script language='javascript'>

								function {0}_ProcessDirty( )
								{{
									m_basePageDirtyCtrl.setDirty( );
								}}

							    </script>", this.ID));

			// Every change in the drop-down calls this instance's ProcessDirty function registered
			// above.
			ddlKeyType.Attributes.Add("onChange", String.Format("{0}_ProcessDirty()", this.ID));

		}

	}
}
