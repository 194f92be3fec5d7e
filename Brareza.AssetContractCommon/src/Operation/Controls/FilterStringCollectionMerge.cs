/*
 * Task parameter editor for a list of strings. A text box and Add button append entries, a
 * multi-select list box with Remove deletes the selected ones, and ParameterValue moves the list
 * in and out as a StringCollection. InitializeParameterEdit must run first, because it sets the
 * string guid used for the title and builds the child controls that the value setter and OnLoad
 * use. Each pre-render removes duplicate values, sorts the list, clears the text box and wires
 * both buttons to a per-instance script that marks the page dirty.
 */
namespace Brareza.AssetContractCommon.Operation.Controls
{
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Security.Policy;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Brareza.NS.Utilities;
	using Brareza.TaskManagement;
	using Brareza.TaskManagement.UI;
	using Brareza.TaskManagement.UI.Attributes;
	using System.Collections;
	using Brareza.NS.ContextManagement;
	using System.Data;

	[Guid("89F35864-FB43-4885-A2FC-31D8B8AEC4A1")]
	public class FilterStringCollectionMerge : WebControl, ITaskParameterEditCtrlAsset
	{
		#region UI Controls

		private ListBox lbox;
		private Button addBtn;
		private Button remBtn;
		private TextBox textFilter;
		private System.Guid stringGuid;
		
		#endregion

		#region declare members
		private BrarezaResourceManager m_resMgr;

		/// <summary>
		/// Created on first use from the declaring type found by reflection, so the button captions
		/// come from this control's resources.
		/// </summary>
		private BrarezaResourceManager resMgr
		{
			get
			{
				if (m_resMgr == null)
					m_resMgr = new BrarezaResourceManager( (System.Reflection.MethodBase.GetCurrentMethod().ReflectedType ));
				return m_resMgr;
			}
		}
        
		#endregion

		#region Interface Overrides
		public void InitializeParameterEdit( Attribute paramEditAttr, TaskManagement.TaskPropertyInfo info )
		{
			// Other attribute types are ignored, which leaves the title guid unset and the child
			// controls unbuilt.
			if ( paramEditAttr is InputParamPresentationAttribute )
			{
				InputParamPresentationAttribute attr = paramEditAttr as InputParamPresentationAttribute;
				stringGuid = attr.StringGuid;
				// Builds the child controls now so that lbox exists before the default value is
				// written into it.
				this.EnsureChildControls( );
				if ( info.DefaultValue != null )
				{
					ParameterValue = info.DefaultValue;
				}
			}
		}

		public object ParameterValue 
		{ 
			set
			{
				// Anything that is not a StringCollection, null included, is ignored and the
				// current items stay. A valid collection replaces all items.
				if((value != null) && (value is System.Collections.Specialized.StringCollection))
				{
					System.Collections.Specialized.StringCollection collection = (System.Collections.Specialized.StringCollection)value;

					lbox.Items.Clear();
					foreach(string s in collection)
					{
						lbox.Items.Add(s);
					}
				}
			}
			
			get
			{
				// A new collection is built from the item values on each read, so changing it does
				// not change the list box.
				StringCollection collection = new StringCollection();

				foreach(ListItem item in lbox.Items)
				{
					collection.Add(item.Value);												
				}

				return collection;
			}
		}


		public void Validate( )
		{}

		#endregion

		#region Framework Overrides
		/// <summary>
		/// This function is called after all properties are initialized.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			// Handlers are attached during load, before ASP.NET raises postback events, so a click
			// on either button reaches its handler; the buttons must already exist.
			base.OnLoad(e);
        
			// Attach event handlers
			this.addBtn.Click += new EventHandler( buttonAddFilter_Click );
			this.remBtn.Click += new EventHandler( buttonDelFilter_Click );
		}

		private void buttonAddFilter_Click(object sender, EventArgs e) 
		{
			// Blank or whitespace-only input is ignored, otherwise the untrimmed text is added.
			// ListItem equality compares text and value, so an exact repeat is skipped.
			if(textFilter.Text.Trim().Length<1)
			{
				return;
			}

			ListItem item = new ListItem(textFilter.Text);
			if(!lbox.Items.Contains(item))
			{
				lbox.Items.Add(item);
			}
		}

		private void buttonDelFilter_Click(object sender, EventArgs e) 
		{
			// Walks from the last index down so that removing an item does not shift the indexes
			// still to be visited.
			for(int index=(lbox.Items.Count - 1); index >= 0; index--)
			{
				if(lbox.Items[index].Selected == true)
				{
					lbox.Items.RemoveAt(index);
				}
			}
		}
			
		protected override void OnPreRender(EventArgs e)
		{
			// Custom code for filtering out duplicates
			textFilter.Text = string.Empty;
			if(lbox.Items.Count > 0)
			{
				// The SortedList keyed by value keeps only the first item for each value and
				// orders them with the default comparer. For example, items b, a, b become a, b.
				SortedList sortedItems = new SortedList();
				foreach(ListItem item in lbox.Items)
				{
					if(!sortedItems.Contains(item.Value))
					{
						sortedItems.Add(item.Value, item);
					}
				}
				lbox.Items.Clear();
				foreach(DictionaryEntry de in sortedItems)
				{
					lbox.Items.Add(de.Value as ListItem);
				}
			}


			base.OnPreRender (e);


			// The script block is registered under a key that includes the ID, so each
			// instance gets its own function.
			this.Page.ClientScript.RegisterClientScriptBlock(typeof( FilterStringCollectionMerge ), "FilterStringCollectionMerge_Script_" + this.ID,
				string.Format(
				@"<script language='javascript'>

								function {0}_ProcessDirty( )
								{{
									m_basePageDirtyCtrl.setDirty( );
								}}

							    </script>", this.ID ) );

			// Each Add or Remove click first calls this instance's script function, which calls
			// setDirty on m_basePageDirtyCtrl.
			addBtn.Attributes.Add( "onClick", string.Format( "{0}_ProcessDirty()", this.ID ));
			remBtn.Attributes.Add( "onClick", string.Format( "{0}_ProcessDirty()", this.ID ));

		}


		protected override void CreateChildControls()
		{
			base.CreateChildControls ();
			
			CreateControlsInternal();
		}

		/// <summary>
		/// Builds an outer one-row table with a title cell and a cell holding an inner table. The
		/// inner table's first row has the text box and Add button, and its second row has the list
		/// box and Remove button.
		/// </summary>
		private void CreateControlsInternal()
		{
			Table contentTable = new Table();

			TableRow headerRow = new TableRow();
			headerRow.VerticalAlign = VerticalAlign.Top;
			contentTable.Rows.Add( headerRow );

			TableCell cell = new TableCell();
			headerRow.Cells.Add( cell );

			Label title = new Label();
			// The title is looked up with stringGuid, so stringGuid must be set before the child
			// controls are built.
			title.Text = StringManager.GetString( stringGuid, "presentationName" );
			cell.Controls.Add( title );

			cell = new TableCell();
			headerRow.Cells.Add( cell );

			Table editTable = new Table();
			editTable.CellPadding = 0;
			editTable.CellSpacing = 4;

			cell.Controls.Add( editTable );

			TableRow row = new TableRow();
			row.VerticalAlign = VerticalAlign.Top;
			editTable.Rows.Add( row );

			TableCell editLabelCell = new TableCell();
			editLabelCell.Width = new Unit( 200, UnitType.Pixel );
			row.Cells.Add( editLabelCell );

			this.textFilter = new TextBox();
			this.textFilter.Width = new Unit( 97, UnitType.Percentage );
			editLabelCell.Controls.Add( this.textFilter );

			cell = new TableCell();
			cell.HorizontalAlign = HorizontalAlign.Right;
			row.Cells.Add( cell );
            
			this.addBtn = new Button();
			this.addBtn.Width = new Unit( 80, UnitType.Pixel );
			this.addBtn.Text = this.resMgr.GetString( "BtnText" );
			cell.Controls.Add( this.addBtn);

			row = new TableRow();
			row.VerticalAlign = VerticalAlign.Top;
			editTable.Rows.Add( row );
            
			editLabelCell = new TableCell();
			editLabelCell.HorizontalAlign = HorizontalAlign.Justify;
			editLabelCell.Width = new Unit( 200, UnitType.Pixel );
			row.Cells.Add( editLabelCell );

			this.lbox = new ListBox();
			this.lbox.Rows = 4;
			this.lbox.Width = new Unit( 100, UnitType.Percentage );
			// Multiple selection lets one Remove click delete several entries.
			this.lbox.SelectionMode = ListSelectionMode.Multiple;
			editLabelCell.Controls.Add( this.lbox );

			cell = new TableCell();
			cell.HorizontalAlign = HorizontalAlign.Right;
			row.Cells.Add( cell );
            
			this.remBtn = new Button();
			this.remBtn.Width = new Unit( 80, UnitType.Pixel );
			this.remBtn.Text = this.resMgr.GetString( "RemBtnText" );
			cell.Controls.Add( this.remBtn );

			this.Controls.Add( contentTable );
		}

		#endregion

		#region Control Properties

		private string m_ctrlName;

		public string CtrlName
		{
			get{ return m_ctrlName; }
			set{ m_ctrlName = value; }
		}
	
		#endregion

	}
}
