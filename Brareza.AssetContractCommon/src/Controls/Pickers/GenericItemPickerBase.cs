/*
 * Provides the shared layout and behaviour for item pickers: a single table row with a label, a
 * link plus selector wrapper and two hidden fields, an edit button, and delete and view buttons.
 * Derived classes supply the selector wrapper, the client script fragments, the data provider and
 * the storage behind SelectedGuids. In PreRender, the selection is written to the hdSelected field
 * as comma-separated guid text, and the delete and view buttons are shown or hidden by count. The
 * control fields are null until child controls are created, so members that touch them need
 * EnsureChildControls first.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Brareza.Common;
using Brareza.AssetContractCommon.Interfaces;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
	public abstract class GenericItemPickerBase : System.Web.UI.WebControls.CompositeControl, ICallbackEventHandler, IPicker
	{
		/// <summary>
		/// The maximum number of selected names that derived classes show in the link text before
		/// adding an ellipsis.
		/// </summary>
		protected const int MAX_DISPLAYED_ITEM_NUMBER = 3;

		//Defaults
		private Guid m_ClassGuid = System.Guid.Empty;
		private string m_PickerLabel = string.Empty;
		private bool m_IncludeDerivedClasses;
		private bool m_SingleSelect;
		private bool m_ReadOnly;

		protected System.Web.UI.WebControls.ImageButton imbDel;
		protected System.Web.UI.WebControls.ImageButton imbEdit;
		protected System.Web.UI.WebControls.ImageButton imbView;
		protected System.Web.UI.WebControls.Label lbPickerLabel;
		protected System.Web.UI.WebControls.HyperLink lnkPicker;
		protected System.Web.UI.WebControls.HiddenField hdSelected;
		protected System.Web.UI.WebControls.HiddenField hdDirty;

		#region Events
		public event EventHandler SelectionChanged;

		#endregion

		#region Defaults

		public virtual bool IncludeDerivedClasses
		{
			get { return m_IncludeDerivedClasses; }
			set { m_IncludeDerivedClasses = value; }
		}

		public virtual Guid ClassGuid
		{
			get { return m_ClassGuid; }
			set { m_ClassGuid = value; }
		}

		public virtual string PickerLabel
		{
			get { return m_PickerLabel; }
			set { m_PickerLabel = value; }
		}

		public bool SingleSelect
		{
			get { return m_SingleSelect; }
			set { m_SingleSelect = value; }
		}

		public bool ReadOnly
		{
			get { return m_ReadOnly; }
			set { m_ReadOnly = value; }
		}
		#endregion
		
		#region Abstract Members

		public abstract string ClientSideOnChangeFunction { get; set; }
		public abstract string ShowPickerDialogFunction { get; }
		protected abstract string RemovePickerSelectionFunction { get; }
		protected abstract string ViewSelectedItemFunction { get; }
		protected abstract Type DataProviderType { get; }
		protected abstract string DataProviderStateString { get; }
		protected abstract string NoItemSelectedLinkText { get; }

		public abstract GuidCollection SelectedGuids { get; set; }
		/// <summary>
		/// Alias for SelectedGuids.
		/// </summary>
		public GuidCollection SelectedItems { get { return SelectedGuids; } }
		/// <summary>
		/// Called during CreateChildControls; the returned control is placed in the same cell as
		/// the link and the hidden fields.
		/// </summary>
		protected abstract System.Web.UI.Control CreateSelectorWrapper();
		public abstract void RaiseCallbackEvent(string eventArgument);
		public abstract string GetCallbackResult();
		#endregion
		protected override void CreateChildControls()
		{
			// Clearing first keeps repeated child creation from adding a second table; each Create
			// method then reassigns its field.
			Controls.Clear();
			

			// Create the table to hold all controls
			HtmlTable table = new HtmlTable();
			table.ID = "table";
			HtmlTableRow row = new HtmlTableRow();
			row.ID = "row";

			

			HtmlTableCell cell = new HtmlTableCell();
			// The label text is copied from PickerLabel once, at creation, so later changes to
			// PickerLabel do not update this label.
			cell.Controls.Add(CreateLabel());
			
			row.Cells.Add(cell);
			cell = new HtmlTableCell();
			
			// add in the hidden control(s) to hold the selection and the dirty
			// flag
			cell.Controls.Add(CreateHyperLink());
			// The selector wrapper is added between the link and the hidden fields. The cells
			// render as: label | link, selector, hdSelected, hdDirty | edit | delete, view.
			cell.Controls.Add(CreateSelectorWrapper());
			cell.Controls.Add( CreateSelectedHiddenField());
			cell.Controls.Add( CreateDirtyHiddenField());
		
			row.Cells.Add(cell);

			cell = new HtmlTableCell();

			cell.Controls.Add(CreateimbEdit());

			row.Cells.Add(cell);
			cell = new HtmlTableCell();

			cell.Controls.Add(CreateDeleteBtn());
			cell.Controls.Add(CreateViewBtn());
			row.Cells.Add(cell);
			table.Rows.Add(row);
		
			Controls.Add(table);

			ChildControlsCreated = true;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			string[] temp;
			// Each guid is converted to text and the results are joined with commas. For example,
			// two selected guids give "g1,g2" in hdSelected, and no selection gives an empty
			// value.
			int nCount = SelectedGuids.Count;
			temp = new string[nCount];

			for(int nIndex = 0; nIndex < nCount; nIndex++)
			   temp[nIndex] = Convert.ToString(SelectedGuids[nIndex]);

			if (nCount > 0)
			{
				// The display entry is removed and then added again with the new value.
				imbDel.Style.Remove("display");
				imbDel.Style.Add("display", "inline");

				hdSelected.Value = string.Join(",", temp);

				// View is shown only for exactly one selection: one item shows it, two or more
				// hide it, and none also hides it.
				if (nCount == 1)
				{
					imbView.Style.Remove("display");
					imbView.Style.Add("display", "inline");
				}
				else
				{
					imbView.Style.Remove("display");
					imbView.Style.Add("display", "none");
				}
			}
			else
			{
				imbDel.Style.Remove("display");
				imbDel.Style.Add("display", "none");

				hdSelected.Value = string.Empty;

				imbView.Style.Remove("display");
				imbView.Style.Add("display", "none");
			}
		}

		/// <summary>
		/// The sender passed in is forwarded to the handlers as is, not replaced with this control.
		/// </summary>
		protected virtual void OnSelectionChanged(object sender, EventArgs e)
		{
			if( SelectionChanged != null )
			{
				SelectionChanged( sender, e );
			}
		}

		#region GUI


		protected virtual System.Web.UI.Control CreateDeleteBtn()
		{
			// The buttons are kept in fields so that derived classes can attach client click
			// scripts and change display styles after creation.
			imbDel = new System.Web.UI.WebControls.ImageButton();
			imbDel.ID = "imbDel";
			imbDel.ImageUrl = "/Brareza/NS/images/icn20Delete.gif";
			imbDel.PostBackUrl = "#";
			
			return imbDel;
		}

		protected virtual System.Web.UI.Control CreateViewBtn()
		{
			imbView = new System.Web.UI.WebControls.ImageButton();
			imbView.ID = "imbView";
			imbView.ImageUrl = "/Brareza/NS/images/icn20Find.gif";
			imbView.PostBackUrl = "#";
			
			return imbView;
		}

		protected virtual System.Web.UI.Control CreateimbEdit()
		{
			imbEdit = new System.Web.UI.WebControls.ImageButton();
			imbEdit.ID = "imbEdit";
			// The edit button's image is a fixed site-relative path, as are the images for the
			// delete and view buttons.
			imbEdit.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png";
			imbEdit.PostBackUrl = "#";
			
			return imbEdit;
		}

		protected virtual System.Web.UI.Control CreateLabel()
		{
			//Label control
			lbPickerLabel = new System.Web.UI.WebControls.Label();
			lbPickerLabel.ID = "lbPickerLabel";
			lbPickerLabel.Text = PickerLabel;

			return lbPickerLabel;
		}

		protected virtual System.Web.UI.Control CreateHyperLink()
		{
			// HyperLink to launch selector wrapper with
			lnkPicker = new System.Web.UI.WebControls.HyperLink();
			lnkPicker.ID = "lnkPicker";

			return lnkPicker;
		}

		protected virtual System.Web.UI.Control CreateSelectedHiddenField()
		{
			hdSelected = new System.Web.UI.WebControls.HiddenField();
			hdSelected.ID = "hdSelected";
			// View state is turned on for both hidden fields; hdSelected carries the guid list
			// that the derived picker parses on postback.
			hdSelected.EnableViewState = true;

			return hdSelected;
			
		}

		protected virtual System.Web.UI.Control CreateDirtyHiddenField()
		{
			hdDirty = new System.Web.UI.WebControls.HiddenField();
			hdDirty.ID = "hdDirty";
			hdDirty.EnableViewState = true;

			return hdDirty;
		}

		#endregion
	}
}
