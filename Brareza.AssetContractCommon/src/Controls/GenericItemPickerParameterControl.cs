#region

using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.Common;
using Brareza.Resource.Exceptions;
using Brareza.NS.Logging;
using Brareza.AssetContractCommon.Utilities;

#endregion

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Used by the infolookup pages to handle the picker/labelpanel 
	/// control.
	/// </summary>
	[Guid("95BE106F-1FA9-4f3a-8A39-08162A3BBA9F")]
	public class GenericItemPickerParameterControl : Panel,
		INamingContainer
	{
		/// <summary>
		/// The picker is never shown itself; it only supplies the pop-up dialog that the label link
		/// and modify button open through its client-side ModalSend function.
		/// </summary>
		GenericItemPickerCtrl			m_pickerCtrl = new GenericItemPickerCtrl();
		private Label					m_lblSelectedItemsList = new Label();
		private ImageButton				m_btnModify = new ImageButton();
		private ImageButton				m_btnRemove = new ImageButton();
		private Guid					m_resourceType = Guid.Empty;
		private					Item					m_selectedItem;

		public event	EventHandler	pickerChanged;


		// Resources
		string m_modifyButtonToolTip;
		string m_modifyButtonAlternateText;
		string m_removeButtonToolTip;
		string m_removeButtonAlternateText;
		string m_modifyButtonImageURL = "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png";
		string m_removeButtonImageURL = "/Brareza/Images/icn20Delete.gif";


		#region	ThePickerChanged
		protected void EventHandler_OnChanged(object sender, System.EventArgs e)
		{
			// An empty selection or a failed lookup leaves the previously stored item in place
			// instead of clearing it.
			try { m_selectedItem = Item.GetItem(m_pickerCtrl.SelectedItems[0]) as Item; }
			catch { }

			// raises the  picker Changed event
			if (pickerChanged != null)
			{
				// Listeners receive the picker's own sender and arguments, not this control.
				pickerChanged(sender, e);
			}
		}
		#endregion

		#region	TheRemoveClicked
		/// <summary>
		/// Listeners are raised after the selection is emptied, so a handler reading SelectedItems
		/// sees no items.
		/// </summary>
		protected void EventHandler_OnRemove(object sender, ImageClickEventArgs e)
		{
			// Clear all selected items.
			SelectedItems.Clear();

			// Raise the button, to trigger a page refresh
			if (pickerChanged != null)
			{
				// ImageClickEventArgs derives from EventArgs, so the cast only changes the static
				// type; handlers still receive the click coordinates.
				pickerChanged (sender, (EventArgs)e);
			}
		}
		#endregion

		
		#region	Public Properties
		/// <summary>
		/// The tooltip text for the modify button.
		/// </summary>
		public string ModifyButtonToolTip
		{
			get
			{
				return m_modifyButtonToolTip;
			}
			set
			{
				m_modifyButtonToolTip = value;
			}
		}


		/// <summary>
		/// The tooltip text for the remove button.
		/// </summary>
		public string RemoveButtonToolTip
		{
			get
			{
				return m_removeButtonToolTip;
			}
			set
			{
				m_removeButtonToolTip = value;
			}
		}


		/// <summary>
		/// The alternate text for the modify button.
		/// </summary>
		public string ModifyButtonAlternateText
		{
			get
			{
				return m_modifyButtonAlternateText;
			}
			set
			{
				m_modifyButtonAlternateText = value;
			}
		}


		/// <summary>
		/// The alternate text for the remove button.
		/// </summary>
		public string RemoveButtonAlternateText
		{
			get
			{
				return m_removeButtonAlternateText;
			}
			set
			{
				m_removeButtonAlternateText = value;
			}
		}


		/// <summary>
		/// The URL for the image to display on the modify button.
		/// </summary>
		protected string ModifyButtonImageURL
		{
			set { m_modifyButtonImageURL = value;}
			get { return m_modifyButtonImageURL; }
		}


		/// <summary>
		/// The URL for the image to display on the remove button.
		/// </summary>
		protected string RemoveButtonImageURL
		{
			set { m_removeButtonImageURL = value;}
			get { return m_removeButtonImageURL; }
		}


		/// <summary>
		/// Restricts the picker dialog to show just one resource type.
		/// </summary>
		/// 
        /// <exception cref="Brareza.Resource.Exceptions.InvalidResourceTypeGuidException">
        /// Thrown if the resource type is not one of the available resource types.  This may 
        /// mean that they passed in a non-existant guid, or an asset guid, or an individual 
        /// resource type, like a computer.
        /// </exception>
		public Guid ResourceTypeFilter
		{
			get { return m_resourceType; }
			set 
			{ 
				// Only the cost center, department and location types and one further fixed type
				// are accepted; any other value throws and leaves the previous filter unchanged.
				if(value == GeneralConstants.constCostCenterTypeGuid || 
					value == GeneralConstants.constDepartmentTypeGuid ||
					value == GeneralConstants.constLocationTypeGuid ||
					value.Equals( new Guid("B9EE0AB2-AE0E-4867-BF4C-41D4A382163B") ))
				{
					m_resourceType = value;
					m_pickerCtrl.ClassGuid = value.ToString();
				}
				else 
				{
					throw new Brareza.Resource.Exceptions.InvalidResourceTypeGuidException();
				}
			}
		}
		#endregion


		/// <summary>
		/// Returns the GenericItemPickerCtrl object, included on this control.
		/// </summary>
		protected GenericItemPickerCtrl GenericItemPickerCtrl
		{
			get { return m_pickerCtrl; }
		}


		#region	IsEmpty
		/// <summary>
		/// Determines if the selected items are empty.
		/// </summary>
		/// <returns>True if the selected items are empty.  False otherwise.</returns>
		protected bool IsEmpty
		{
			get
			{
				// A selection whose first entry is Guid.Empty counts as empty, so a single
				// placeholder Guid hides the remove button.
				if (SelectedItems != null && SelectedItems.Count != 0)
				{
					if (SelectedItems.Count > 0)
					{
						return SelectedItems[0].Equals( Guid.Empty );
					}
					return (false);
				}
				
				return (true);
			}
		}
		#endregion


		/// <summary>
		/// Used to determine the text value to indicate if no item was selected.
		/// </summary>
		/// <remarks>
		/// Since the GenericItemPicker uses an omnibus string property, we ended up wrapping it here 
		/// in our own control.  This is done since the overall control itself will be using 
		/// the NoItemString as well.  If we did not wrap it, the "local" NoItem value would be 
		/// set to empty because we are not actually using the picker objects NoItem linkage, but 
		/// instead writing our own output.
		/// </remarks>
		public string NoItemString
		{
			get
			{
				return (m_pickerCtrl.NoItemString);
			}
			set
			{
				m_pickerCtrl.NoItemString = value;
			}
		}


		/// <summary>
		/// This returns the picker's own collection, so clearing or adding here changes the
		/// picker's selection directly.
		/// </summary>
		public GuidCollection SelectedItems
		{
			get
			{
				return (m_pickerCtrl.SelectedItems);
			}
		}

		/// <summary>
		/// Returns the selected items name.
		/// </summary>
		public string SelectedItemName
		{
			get
			{
				// Only the first selected item is named, even when MultiSelect allows several.
				if ((SelectedItems == null) || (SelectedItems.Count == 0) || ((SelectedItems.Count > 0) && SelectedItems[0].Equals(Guid.Empty)))
				{
					return (this.NoItemString);
				}

				// A failed name lookup falls back to NoItemString rather than throwing during
				// rendering.
				try { return Item.GetName(m_pickerCtrl.SelectedItems[0]); }
				catch { }
				return (this.NoItemString);
			}
		}
		#region	++++++++++++++++++++++++++++++ NETUTILS
		/// <summary>
		/// This is the string value of the Guid that identifies the item class
		/// whose items are ready for picking in this control.
		/// </summary>
		public string ClassGuid
		{
			get
			{
				return m_pickerCtrl.ClassGuid;
			}
			set
			{
				m_pickerCtrl.ClassGuid = value;
			}
		}

		/// <summary>
		/// Indicates whether the user can select multiple items from the ItemPicker. Optional. 
		/// </summary>
		public bool MultiSelect
		{
			get
			{
				return !m_pickerCtrl.SingleSelect;
			}
			set
			{
				m_pickerCtrl.SingleSelect = !value;
			}
		}

		/// <summary>
		/// Used to set the query for the tree selector.  Optional.
		/// </summary>
		public string SqlQuery
		{
			set
			{
				m_pickerCtrl.SqlQuery = value;
			}
		}

		/// <summary>
		/// A bool controlling whether to display only the top ("base") class of
		/// the directory hierarchy.
		/// </summary>
		/// <remarks>
		/// If	true, only the very top level class will be populated in the 
		///		picker directory tree. False will populate all subfolders as well, 
		///		should they exist.
		/// </remarks>
		public bool BaseClassOnly
		{
			get
			{
				return m_pickerCtrl.BaseClassOnly;
			}
			set
			{
				m_pickerCtrl.BaseClassOnly = value;
			}
		}

		/// <summary>
		/// The default view for viewing users takes place from Browse->Site Management->Users.
		/// If you want to choose to only view users under a specific branch, for example 
		/// Browse->Site Management->Users->SpecificBranch, then we need to limit the creation
		/// of the tree by having the start branch be equal to the guid of the starting "root" folder.
		/// </summary>
		public string StartFolderID
		{
			get
			{
				return m_pickerCtrl.StartFolderGuid;
			}
			set
			{
				m_pickerCtrl.StartFolderGuid = value;
			}
		}
		#endregion

		/// <summary>
		/// This is the main method used by the ASP.NET framework. This	method will accept
		/// and nest the various objects used in the page and control classes.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clearing first keeps a second call from adding the picker and table twice.
			Controls.Clear();
			
			base.CreateChildControls();

			// Add Generic Picker Control to the mix.  This control will be invisible
			//		and will only produce the pop-up dialog window.
			m_pickerCtrl.ID = "GIPP_PickerCtrl";
			// Hidden both by inline style and ControlVisible; the picker must still be added to
			// the tree so its client script and Change event are produced.
			m_pickerCtrl.Style.Add("display","none");

			m_pickerCtrl.ControlVisible = false;

			// Tell the GenericItemPickerCtrl to fire the the Brareza.NS.UI.Controls.GenericItemPickerCtrl.Change event.
			//		dis allows us to catch the EventHandler_OnChange event
			m_pickerCtrl.Change += new EventHandler(EventHandler_OnChanged);

			// The picker is added before the buttons are set up because the modify button's script
			// uses its ClientID, which depends on its place in the naming container.
			Controls.Add(m_pickerCtrl);


			// Add the remault of the controls
			HtmlTable	tblParent;
			tblParent = new HtmlTable();
			Controls.Add(tblParent);
			tblParent.Border = 0;
			tblParent.CellPadding = 0;
			tblParent.CellSpacing = 0;
			tblParent.Width = Unit.Percentage(100).ToString();

			HtmlTableRow	tblParentRow;
			tblParentRow = new HtmlTableRow();
			tblParent.Rows.Add(tblParentRow);

			HtmlTableCell	tblParentCell;
			tblParentCell = new HtmlTableCell();
			tblParentRow.Cells.Add(tblParentCell);
			tblParentCell.RowSpan = 1;
			tblParentCell.VAlign = "top";
			tblParentCell .Width = Unit.Percentage(60).ToString();

			// Create a label.
			m_lblSelectedItemsList.Text = "";
			// Resource text is read here, so ToolTip and AlternateText values set after child
			// controls exist do not reach the label or buttons.
			m_lblSelectedItemsList.ToolTip = ModifyButtonToolTip;
			tblParentCell.Controls.Add(m_lblSelectedItemsList);

			//-----
			HtmlTableCell	tblParentCell2;
			tblParentCell2 = new HtmlTableCell();
			tblParentRow.Cells.Add(tblParentCell2);
			tblParentCell2.VAlign = "top";
			tblParentCell2 .Width = Unit.Percentage(40).ToString();

			// Create the Modify picture Button tied into the ItemPicker's modal opener
			m_btnModify.ID = "GIPP_imgbtnModify";
			m_btnModify.AlternateText = ModifyButtonAlternateText;
			// Returning false keeps the click from posting back; the change is reported later
			// through the picker's Change event.
			m_btnModify.Attributes.Add("onclick", string.Format("{0}_ModalSend_OpenModal(); return false;", m_pickerCtrl.ClientID));
			m_btnModify.BorderStyle = BorderStyle.None;
			m_btnModify.BorderWidth = Unit.Pixel( 0 );
			m_btnModify.ImageAlign = ImageAlign.AbsMiddle;
			m_btnModify.ImageUrl = ModifyButtonImageURL;
			m_btnModify.ToolTip = ModifyButtonToolTip;
			tblParentCell2.Controls.Add(m_btnModify);


			// Create the Remove picture Buttonx
			m_btnRemove.ID = "GIPP_imgbtnRemove";
			m_btnRemove.AlternateText = RemoveButtonAlternateText;
			m_btnRemove.BorderStyle = BorderStyle.None;
			m_btnRemove.BorderWidth = Unit.Pixel( 0 );
			m_btnRemove.ImageAlign = ImageAlign.AbsMiddle;
			m_btnRemove.ImageUrl = RemoveButtonImageURL;
			m_btnRemove.ToolTip = RemoveButtonToolTip;
			// Only the remove button posts back; the modify button works purely on the client.
			m_btnRemove.Click += new ImageClickEventHandler(EventHandler_OnRemove);
			tblParentCell2.Controls.Add(m_btnRemove);


			// Confirms the creation of the Child Controls.
			ChildControlsCreated = true;
		}


		#region	Data Binding
		/// <summary>
		/// Databinds this control to a data source.
		/// </summary>
		/// 
        /// <exception cref="Brareza.Resource.Exceptions.InvalidResourceTypeGuidException">
        /// Thrown if the resource type is not one of the available resource types.  This may 
        /// mean that they passed in a non-existant guid, or an asset guid, or an individual 
        /// resource type, like a computer.
        /// </exception>
		public override void DataBind()
		{
			// A Guid is a value type and never equals null, so this check never throws; an unset
			// filter leaves the picker's class as it is.
			if (m_resourceType.Equals( null ))
			{
				throw new Brareza.Resource.Exceptions.InvalidResourceTypeGuidException();
			}

			m_pickerCtrl.DataBind();
			
			base.DataBind ();
		}
		#endregion

		/// <summary>
		/// The PreRender happens just before all the control's output is 
		/// rendered (so late that we thought there should be a PostRender 
		/// hook like BeginRender/EndRender....)
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			//		Track the names of the selected items and display them
			//		in the label control
			m_lblSelectedItemsList.Text = (string.Format("<a href=# onclick=\"{0}_ModalSend_OpenModal(); return false;\"><nobr>{1}</nobr></a>", m_pickerCtrl.ClientID, HttpUtility.HtmlEncode(this.SelectedItemName)));

			// Disable or enable a few of the buttons
			m_btnModify.Visible	= true;
			// Evaluated at PreRender so a remove click earlier in the same request already hides
			// the button.
			m_btnRemove.Visible	= (IsEmpty == false);

			base.OnPreRender(e);
		}
	}
}
