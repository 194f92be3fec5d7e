using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;

using System.Resources;

using System.Runtime.InteropServices;
using System.ComponentModel;

using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;


using Brareza.AssetContractCommon.Controls.Pickers;

using Brareza.Resource.Exceptions;
using Brareza.Common;
using Brareza.Resource;


namespace Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
	/// <summary>
	/// This is a customized ResourcePickerAttributeControl control designed to handle
	/// resource foreign key attributes.  It is specifically designed to interact with the
	/// DynamicDataClassControl control.
	/// </summary>
	[Guid("09E45029-F148-4bc8-87B5-AFA1FD85FAA7")]
	public class ResourcePickerAttributeControl : Control, INamingContainer, IDataClassAttributeCtrl
	{
		private Guid	m_oGuidResType		= Guid.Empty;
		
		private string  m_sDataClass		= string.Empty;
		private string  m_sFieldName		= string.Empty;
		private string  m_sDisplayName		= string.Empty;
		private bool    m_bIsNullable		= true;
		/// <summary>
		/// This default is always overwritten by the constructor.
		/// </summary>
		private bool    m_bReadOnly			= true;


		// member variables
		private ResourcePickerCtrlEx_Obsolete	m_oPicker		= new ResourcePickerCtrlEx_Obsolete();
		private HtmlInputHidden  m_oHiddenName	= new HtmlInputHidden();
		private Label			 m_oLabelName	= new Label();
		private ImageButton		 m_oImgBtnAdd	= new ImageButton();
		private ImageButton		 m_oImgBtnDel	= new ImageButton();
		private DataClassResourceForeignKey m_dcResFK;


		private BrarezaResourceManager m_resMgr = null;

		/// <summary>
		/// Centralised internal BrarezaResourceManager instance for localised strings using .Net Resource files.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				if (m_resMgr == null)
				{
					m_resMgr = new BrarezaResourceManager(typeof(ResourcePickerAttributeControl));
				}
				return m_resMgr;
			}
		}
		
		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dcResFK">The data class field type guid.</param>
		/// <param name="sDataClass">The name of the data class.</param>
		/// <param name="sFieldName">The name of the data class field.</param>
		/// <param name="sDisplayName">The display name of the data class field.</param>
		/// <param name="bIsNullable">True, if the data class field can has nullable SQL type. False, otherwise.</param>
		/// <param name="bReadOnly">True, if the data class field should be modified. False, otherwise.</param>
		public ResourcePickerAttributeControl(DataClassResourceForeignKey dcResFK,
			string sDataClass, string sFieldName, string sDisplayName, 
			bool bIsNullable, bool bReadOnly)
		{
			// Construction fails immediately on a null foreign key or an empty resource type.
			// Every later step relies on m_oGuidResType being set.
			m_dcResFK = dcResFK;
			if ( m_dcResFK == null )
			{
				throw new InvalidDataClassForeignKeyTypeGuidException();
			}
			// The resource type matters to us.  We _must_ be initialised with a valid one (otherwise, we are dead)
			m_oGuidResType = m_dcResFK.ResourceType;
			if ( m_oGuidResType == Guid.Empty )
			{
				throw new InvalidResourceTypeGuidException();
			}

			m_sDataClass	= sDataClass;
			m_sFieldName	= sFieldName;
			m_sDisplayName	= sDisplayName;
			m_bIsNullable	= bIsNullable;
			m_bReadOnly		= bReadOnly;
		}

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Manages the GUID value associated with this control.
		/// </summary>
		public object AttribValue
		{
			get
			{
				//get value
				GuidCollection gc = m_oPicker.SelectedGuids;
				// Guid.Empty is reported as null, so callers see "no value" the same way in both
				// cases.
				if (gc != null && gc.Count > 0 && gc[0] != Guid.Empty)
				{
					return gc[0];
				}
				else
				{
					return null;
				}
			}
			set
			{
				//set value
				GuidCollection gc = new GuidCollection();
				// Null and DBNull both clear the selection.
				if (value != null && value != DBNull.Value)
				{
					// The value is parsed from its string form, so a Guid or a GUID string both
					// work. Text that is not a GUID throws a FormatException.
					Guid g = new Guid(value.ToString().Trim());
					// Guid.Empty is stored as an empty selection, matching the getter.
					if (g != Guid.Empty)
					{
						gc.Add(g);
					}
				}
				m_oPicker.SelectedGuids = gc;
				// The picker is rebound on every set, so the new selection takes effect
				// immediately.
				m_oPicker.DataBind();
			}
		}
		#endregion Public Properties

		#region Public Methods
		/// <summary>
		/// Databind controls.
		/// </summary>
		public override void DataBind()
		{
			// The picker must be configured in CreateChildControls before it is bound here.
			EnsureChildControls();

			// databind the target (if it hasn't been databound yet, it will be now)
			m_oPicker.DataBind();

			// call the base databind last.
			base.DataBind();
		}
		#endregion Public Methods

		#region Protected Methods

		/// <summary>
		/// Controls that make up the display.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();

			base.CreateChildControls();
		
			// Target Picker Control table
			HtmlTable oTable = new HtmlTable();
			Controls.Add(oTable);

			HtmlTableRow oTR = new HtmlTableRow();
			oTable.Rows.Add(oTR);

			// Column 1: the picker, the name link and the hidden value
			HtmlTableCell oHtmlTableCellGetSet = new HtmlTableCell();
			oTR.Cells.Add(oHtmlTableCellGetSet);
			oHtmlTableCellGetSet.VAlign = "top";
		    
			// Column 2: the modify and delete buttons
			HtmlTableCell oHtmlTableCellModify = new HtmlTableCell();
			oTR.Cells.Add(oHtmlTableCellModify);
			oHtmlTableCellModify.VAlign = "top";

			oHtmlTableCellGetSet.Controls.Add(m_oPicker);
			m_oPicker.ID = "RPAC_RPCEx";
			m_oPicker.MultiSelect = false;
			m_oPicker.ResourceTypeGuid = m_oGuidResType;
			m_oPicker.ControlVisible = false;	//edit control, NOT viewcontrol
			m_oPicker.IsReadOnly = m_bReadOnly;
			m_oPicker.SelectedGuidsChanged += new EventHandler(m_oPicker_SelectedGuidsChanged);
			// The picker is bound as soon as it is configured, before any DataBind call on this
			// control.
			m_oPicker.DataBind();
			
			oHtmlTableCellGetSet.Controls.Add(m_oLabelName);
			m_oLabelName.Text = String.Empty;

			oHtmlTableCellGetSet.Controls.Add(m_oHiddenName);
			m_oHiddenName.ID = "RPAC_HiddenName";
			m_oHiddenName.Value = string.Empty;
			// These attributes describe the data class field that the hidden input's value (the
			// selected GUID as text) is saved to.
			m_oHiddenName.Attributes.Add("DataClassField", "true");
			m_oHiddenName.Attributes.Add("DataClassName", m_sDataClass);
			m_oHiddenName.Attributes.Add("FieldName", m_sFieldName);
			m_oHiddenName.Attributes.Add("DisplayName", m_sDisplayName);
			m_oHiddenName.Attributes.Add("Nullable", m_bIsNullable.ToString().ToLower());
			m_oHiddenName.Attributes.Add("SqlType", "nvarchar(255)");

			oHtmlTableCellModify.Controls.Add(m_oImgBtnAdd);
			m_oImgBtnAdd.ID = "RPAC_LnkBtnAdd";
			m_oImgBtnAdd.AlternateText = ResMgr.GetString("txtstr_addbtn");
			m_oImgBtnAdd.BorderStyle = BorderStyle.None;
			m_oImgBtnAdd.BorderWidth = Unit.Pixel(0);
			m_oImgBtnAdd.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnAdd.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png";
			m_oImgBtnAdd.ToolTip = ResMgr.GetString("txtstr_addbtntip");
			// attributeChange() runs before the picker's client call. Returning false suppresses
			// the postback.
			m_oImgBtnAdd.Attributes.Add("onclick", string.Format("attributeChange(); {0}; return false;", m_oPicker.DoClickClientSideFunctionCall));

			oHtmlTableCellModify.Controls.Add(m_oImgBtnDel);
			m_oImgBtnDel.ID = "RPAC_LnkBtnDel";
			m_oImgBtnDel.AlternateText = ResMgr.GetString("txtstr_delbtn");
			m_oImgBtnDel.BorderStyle = BorderStyle.None;
			m_oImgBtnDel.BorderWidth = Unit.Pixel(0);
			m_oImgBtnDel.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnDel.ImageUrl = "/Brareza/Images/icn20Delete.gif";
			m_oImgBtnDel.ToolTip = ResMgr.GetString("txtstr_delbtntip");
			// There is no "return false" here, so the click posts back and m_oImgBtnDel_Click
			// clears the value.
			m_oImgBtnDel.Attributes.Add("onclick", "attributeChange()");
			m_oImgBtnDel.Click += new ImageClickEventHandler(m_oImgBtnDel_Click);

			// truly all done
			ChildControlsCreated = true;
		}


		protected override void OnPreRender(EventArgs e)
		{
			Guid guid = Guid.Empty;
			string sGuid = string.Empty;
			string sUrl = string.Empty;

			// Each read of AttribValue queries the picker again. A value is present here only when
			// the selection is a non-empty GUID.
			if (AttribValue != null)
			{
				guid = (Guid)AttribValue;
				sGuid = Item.GetName(guid);
				sUrl = EditControlHelper.GetItemUrl(guid, new Hashtable());
			}

			m_oLabelName.Text = string.Empty;
			m_oHiddenName.Value = string.Empty;

			// An empty name is treated the same as no selection, so the hidden value stays empty
			// and no link is rendered.
			if (sGuid == string.Empty)
			{
				if( m_bReadOnly )
				{
					m_oLabelName.Text = Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selnone"));
				}
				else
				{
					m_oLabelName.Text = string.Format(
						"<a href=\"#\" onclick=\"return document.getElementById('{0}').click()\"><nobr>{1}</nobr></a>", 
						m_oImgBtnAdd.ClientID,
						Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selprompt"))
						);
				}
			}
			else
			{
				m_oLabelName.Text = string.Format("<a href=\"{0}\" target=\"_WinEditRef\">{1}</a>", sUrl, Page.Server.HtmlEncode(sGuid) );

				m_oHiddenName.Value = guid.ToString();
			}
		    
			m_oHiddenName.Visible  = !m_bReadOnly;
			m_oImgBtnAdd.Visible = !m_bReadOnly;
			// Delete is shown only when editable and a value is set.
			m_oImgBtnDel.Visible = !m_bReadOnly && (guid != Guid.Empty);

			base.OnPreRender(e);
		}
		#endregion Protected Methods

		/// <summary>
		/// Handles the SelectedGuidsChanged event of the m_oPicker control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void m_oPicker_SelectedGuidsChanged(object sender, EventArgs e)
		{
			// Only the first selected GUID is kept. An empty or null selection clears the value.
			if ((m_oPicker.SelectedGuids != null) && (m_oPicker.SelectedGuids.Count > 0))
				AttribValue = m_oPicker.SelectedGuids[0];
			else
				AttribValue = null;
		}

		/// <summary>
		/// Handles the Click event of the m_oImgBtnDel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.ImageClickEventArgs"/> instance containing the event data.</param>
		private void m_oImgBtnDel_Click(object sender, ImageClickEventArgs e)
		{
			// Setting null empties the picker selection and rebinds it.
			AttribValue = null;
		}
	}
}
