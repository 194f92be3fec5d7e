/*
 * Edits one item-reference attribute of a data class as a web control. A single-select item picker
 * holds the chosen GUID, and its own display is hidden. A hyperlink shows the chosen item's name,
 * and two image buttons either open the picker or clear the value. CreateChildControls builds a
 * one-row table: the picker, the link and a hidden input go in the first cell, and the buttons go
 * in the second. AttribValue reads and writes the picker's selection. OnPreRender turns the
 * current value into link text, URL and visibility, and registers the script the picker calls on
 * change to update the page without a postback.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Brareza.Resource;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.Resource.Exceptions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Utilities;
using System.Resources;
using System.Collections;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems;

namespace Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
	/// <summary>
	/// The value passed through AttribValue is either a boxed Guid or null; it is never Guid.Empty.
	/// </summary>
	[GuidAttribute("8779B5F0-4803-4e8c-8AA2-296FA593CA6C")]
	public class ItemPickerAttributeControl : Control, INamingContainer, IDataClassAttributeCtrl
	{

		/// <summary>
		/// Supplies the class GUID and the derived-class flag that limit which items the picker
		/// offers.
		/// </summary>
		private DataClassItemForeignKey m_dcItemFK = null;

		private String m_sDataClass = String.Empty;
		private String m_sFieldName = String.Empty;
		private String m_sDisplayName = String.Empty;
		private bool m_bIsNullable = true;
		/// <summary>
		/// When true, the add and delete buttons and the hidden input are hidden, and an empty link
		/// does nothing when clicked.
		/// </summary>
		private bool m_bReadOnly = true;

		// Controls
		private Pickers.ItemPickerFactory m_oPicker = new Pickers.ItemPickerFactory();
		/// <summary>
		/// The server clears this in OnPreRender and fills it only when the selected item has a
		/// name. The client script overwrites it whenever the picker changes.
		/// </summary>
		private System.Web.UI.HtmlControls.HtmlInputHidden m_oHiddenName = new System.Web.UI.HtmlControls.HtmlInputHidden();
		private HyperLink m_hlPicker = new HyperLink();
		private ImageButton m_oImgBtnAdd = new ImageButton();
		private ImageButton m_oImgBtnDel = new ImageButton();

		private BrarezaResourceManager m_resMgr = null;
		/// <summary>
		/// Created on first use and then kept for the life of this instance.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				if( m_resMgr == null )
				{
					m_resMgr = new BrarezaResourceManager( typeof(ItemPickerAttributeControl) );
				}
				return m_resMgr;
			}
		}


		public ItemPickerAttributeControl( DataClassItemForeignKey dcItemFK, 
										   String sDataClass, 
										   String sFieldName, 
										   String sDisplayName, 
										   bool bIsNullable, 
										   bool bReadOnly )
		{
			m_dcItemFK	= dcItemFK;
			// A null foreign key stops construction, so every other member can rely on m_dcItemFK
			// being set.
			if( dcItemFK == null ) throw new InvalidDataClassForeignKeyTypeGuidException();
			
			m_sDataClass	= sDataClass;
			m_sFieldName	= sFieldName;
			m_sDisplayName	= sDisplayName;
			m_bIsNullable	= bIsNullable;
			m_bReadOnly		= bReadOnly;
		}


		public object AttribValue
		{
			get
			{
				// Makes sure the picker exists and has been configured before its selection is
				// read.
				EnsureChildControls();
				GuidCollection itemGuids = m_oPicker.SelectedGuids;
				if( itemGuids != null && itemGuids.Count > 0 && itemGuids[0] != Guid.Empty)
				{
					return itemGuids[0];
				}
				return null;
			}
			set
			{
				EnsureChildControls();
				GuidCollection itemGuids = new Brareza.Common.GuidCollection();

				if( value != null && value != DBNull.Value )
				{
					// The value is turned into text, trimmed and parsed. For example, DBNull.Value
					// or Guid.Empty gives an empty selection, so the getter then returns null.
					// Text that is not a GUID makes the Guid constructor throw.
					Guid itemGuid = new Guid(value.ToString().Trim());
					if( itemGuid != Guid.Empty ) itemGuids.Add(itemGuid);
				}

				m_oPicker.SelectedGuids  = itemGuids;
				// Rebinds the picker so it shows the new selection.
				m_oPicker.DataBind();
			}
		}


		protected override void CreateChildControls()
		{
			// Clears existing children so that building the controls again does not add
			// duplicates.
			Controls.Clear();
			base.CreateChildControls();
			
			HtmlTable				oTable = new HtmlTable();
			HtmlTableRow			oRow;
			HtmlTableCell			oCell;
			HtmlTableCell			oButtonCell;
			Controls.Add(oTable);

			// Create Row
			oRow = new HtmlTableRow();
			oTable.Rows.Add(oRow);

			// First Cell Column Contains Table & Appropriate Controls
			oCell = new HtmlTableCell();
			oRow.Cells.Add(oCell);
			oCell.VAlign = "top";

			// Second Cell Column is for Linkbutton Controls
			oButtonCell = new HtmlTableCell();
			oRow.Cells.Add(oButtonCell);
			oButtonCell.VAlign = "top";
			

			// ** Begin First Cell Contents ** //
			// Add Picker
			m_oPicker.ID = "IPAC_GIPC";
			m_oPicker.ClassGuid = m_dcItemFK.ClassGuid;
			m_oPicker.IncludeDerivedClasses = m_dcItemFK.includeDerivedClasses;
			m_oPicker.ControlVisible = false;
			// Single selection matches AttribValue, which only ever uses the first selected GUID.
			m_oPicker.SingleSelect = true;
			m_oPicker.ReadOnly = m_bReadOnly;
			m_oPicker.SelectionChanged += new EventHandler(m_oPicker_Change);
			// This name must match the function that OnPreRender registers. For example, a
			// ClientID of "a_b" gives "a_b_SetPickerLinkText".
			m_oPicker.ClientSideOnChangeFunction = String.Format( "{0}_SetPickerLinkText", ClientID );
			oCell.Controls.Add(m_oPicker);
			m_oPicker.DataBind();

			//Add Link to Picker
			oCell.Controls.Add(m_hlPicker);
			m_hlPicker.ID = "hlPicker";
			m_hlPicker.NavigateUrl = "#";

			// Add Hidden Control to Pass Value Back to ItemPickerAttributeControl
			oCell.Controls.Add(m_oHiddenName);
			m_oHiddenName.ID = "IPAC_HiddenName";
			m_oHiddenName.Value = String.Empty;
			// The hidden input carries the data class, field, display name and nullability as
			// attributes next to the value.
			m_oHiddenName.Attributes.Add("DataClassField", "true");
			m_oHiddenName.Attributes.Add("DataClassName", m_sDataClass);
			m_oHiddenName.Attributes.Add("FieldName", m_sFieldName);
			m_oHiddenName.Attributes.Add("DisplayName", m_sDisplayName);
			m_oHiddenName.Attributes.Add("Nullable", m_bIsNullable.ToString().ToLower());
			m_oHiddenName.Attributes.Add("SqlType", "nvarchar(255)");
			// ** End First Cell Contents ** //
			
			// ** Begin Second Cell Contents ** //
			// Add Link Buttons
			oButtonCell.Controls.Add(m_oImgBtnAdd);
			m_oImgBtnAdd.ID = "IPAC_LnkBtnAdd";
			m_oImgBtnAdd.AlternateText = ResMgr.GetString("txtstr_addbtn");
			m_oImgBtnAdd.BorderStyle = BorderStyle.None;
			m_oImgBtnAdd.BorderWidth = Unit.Pixel(0);
			m_oImgBtnAdd.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnAdd.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png";
			m_oImgBtnAdd.ToolTip = ResMgr.GetString("txtstr_addbtntip");
			// Returning false stops the image button from posting back, so the click only opens
			// the picker on the client.
			m_oImgBtnAdd.Attributes.Add("onclick", String.Format("attributeChange(); {0}; return false;", m_oPicker.ShowPickerFunction));
			
			oButtonCell.Controls.Add(m_oImgBtnDel);
			m_oImgBtnDel.ID = "IPAC_LnkBtnDel";
			m_oImgBtnDel.AlternateText = ResMgr.GetString("txtstr_delbtn");
			m_oImgBtnDel.BorderStyle = BorderStyle.None;
			m_oImgBtnDel.BorderWidth = Unit.Pixel(0);
			m_oImgBtnDel.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnDel.ImageUrl = "/Brareza/Images/icn20Delete.gif";
			m_oImgBtnDel.ToolTip = ResMgr.GetString("txtstr_delbtntip");
			// Nothing here returns false, so the click posts back and m_oImgBtnDel_Click runs on
			// the server.
			m_oImgBtnDel.Attributes.Add("onclick", "attributeChange()");
			m_oImgBtnDel.Click += new ImageClickEventHandler(m_oImgBtnDel_Click);
			// ** End Second Cell Contents ** //

			ChildControlsCreated = true;
		}


		protected override void OnPreRender(EventArgs e)
		{
			// Update the text box and hidden control
			Guid attribValue = Guid.Empty;
			String sStr = String.Empty;
			String sURL = String.Empty;

			if( AttribValue != null )
			{
				attribValue = (Guid)AttribValue;
				// If an item is selected but has no name, sStr stays empty and the control takes
				// the no-selection branch below.
				sStr = Item.GetName( attribValue );
				sURL = EditControlHelper.GetItemUrl( attribValue, new Hashtable());
			}

			// Update the Hidden Field
			m_oHiddenName.Value = String.Empty;

			// Determine the display of the picker control.

			if( sStr == String.Empty )
			{
				// ReadOnly State
				if (m_bReadOnly)
				{
					// In read-only mode with no name, the link shows the "none" text and has no
					// target.
					m_hlPicker.Text = Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selnone"));
					m_hlPicker.Attributes.Remove("onclick");
					m_hlPicker.NavigateUrl = null;
				}
				else		// Edit State
				{
					m_hlPicker.Text = Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selprompt"));
					m_hlPicker.NavigateUrl = "#";
					// Clicking the link fires the add button's client click, so it opens the
					// picker just as the add button does.
					m_hlPicker.Attributes["onclick"] = String.Format("javascript:return document.getElementById('{0}').click();", m_oImgBtnAdd.ClientID );
				}
			}
			else
			{
				// The item name is escaped before it is used as the link text.
				m_hlPicker.Text = Escaping.Escape(sStr,EscapeFor.HtmlAttributeEncode);
				m_hlPicker.NavigateUrl = sURL;
				// This is the only place the server gives the hidden input a value.
				m_oHiddenName.Value = attribValue.ToString();
			}
			
			// Set Visiblity of Hidden Controls
			m_oHiddenName.Visible = !m_bReadOnly;
			m_oImgBtnAdd.Visible = !m_bReadOnly;
			m_oImgBtnDel.Visible = !m_bReadOnly;

			// Display Control Del Button Accordingly
			m_oImgBtnDel.Style.Remove("display");
			// The delete button starts hidden when there is no value. The client script shows it
			// again after the picker makes a selection.
			m_oImgBtnDel.Style.Add("display", attribValue != Guid.Empty ? "inline" : "none");

			// Placeholders {0} to {3} are filled below with this control's ClientID and the client
			// IDs of the link, the delete button and the hidden input. Literal braces are doubled
			// for String.Format.
			String jscript = @"
//both parameters are comma seperated
function {0}_SetPickerLinkText(selectedEntriesStr, selectedEntriesGuid)
{{
	var lnkPickerDisplay = document.getElementById('{1}');
	lnkPickerDisplay.innerText = selectedEntriesStr;

	var IPAC_LnkBtnDel = document.getElementById('{2}');
	IPAC_LnkBtnDel.style.display = 'inline';
    
    // I need to copy the hidden value of the picker factory to the hidden value that is used when validating in the single row dataclass
    var IPAC_HiddenName = document.getElementById('{3}');
    IPAC_HiddenName.value = selectedEntriesGuid;
}}
";
			// The key includes ClientID, so each instance on a page registers its own function.
			Page.ClientScript.RegisterClientScriptBlock(
				GetType(),
				ClientID + "_JS",
				String.Format( jscript, ClientID, m_hlPicker.ClientID, m_oImgBtnDel.ClientID, m_oHiddenName.ClientID ),
				true );
			base.OnPreRender (e);
		}	


		#region Events

		/// <summary>
		/// Sends the first selected GUID back through the AttribValue setter, which rebinds the
		/// picker. An empty selection leaves the value as it is.
		/// </summary>
		private void m_oPicker_Change(object sender, EventArgs e)
		{
			GuidCollection itemGuids = m_oPicker.SelectedGuids;
			if( itemGuids != null && itemGuids.Count > 0 )
			{
				AttribValue = itemGuids[0];
			}
		}

		private void m_oImgBtnDel_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Setting null gives an empty selection, so the link falls back to the prompt text or
			// the "none" text.
			AttribValue = null;
		}

		#endregion
	}
}
