/*
 * Edits one association from a resource item to a cost centre, department or location item, using
 * a hidden item picker that the user opens as a modal dialog. The host sets ResourceItem,
 * ResourceAssociationType, TabName, ReadOnly and either AssociationsList or DefaultAssociations.
 * CreateChildControls then builds the picker, a name label, the association label and the modify
 * and remove buttons. DataBind checks the association type, gives the picker its query and copies
 * the pending GUID into the picker's selection. OnPreRender turns that selection, and optionally
 * the item's child associations, into links. ResourceAssociationType must be set before
 * CreateChildControls, DataBind, DefaultAssociations or OnPreRender, because each of them reads
 * its members.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.TaskManagement;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.NS.Security;
using Brareza.NS.Utilities;

using Brareza.Common;

using Brareza.Resource;
using Brareza.Resource.Exceptions;

using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;

namespace Brareza.AssetContractCommon.Controls
{
	#region class GenericHierarchyAssociationEditControl

	/// <summary>
	/// This is a customized ResourcePickerEditControl control designed to display and modify the 
	/// Cost Centre, Department, or Location associations to a resource.
	/// </summary>
	[Guid("1B4A920F-A928-4389-BE5F-F1F0FD989EAA")]
	public class GenericHierarchyAssociationEditControl : Panel, INamingContainer, IAssociationTypeEditControl, INamedEditControl, ISpecialisedAssociationEditControl
	{
		#region localised strings

		/// <summary>
		/// Static, so it is created on first use through ResMgr and then shared by every instance
		/// of this control.
		/// </summary>
		private static GenericHierarchyAssociationEditControlStrings m_resMgr = null;

		/// <summary>
		/// Centralised internal BrarezaResourceManager instance for localised strings using .Net Resource files.
		/// </summary>
		private GenericHierarchyAssociationEditControlStrings ResMgr
		{
			get
			{
				if ( m_resMgr == null )
				{
					m_resMgr = new GenericHierarchyAssociationEditControlStrings();
				}
				return m_resMgr;
			}
		}
		
		/// <summary>
		/// Resource specific strings.
		/// </summary>
		[Guid("78c0e299-f61d-44b9-92ab-b53d1736075f")]
		protected class GenericHierarchyAssociationEditControlStrings:BrarezaResourceManager
		{
			/// <summary>
			/// The base is given the outer control's type, not this nested type.
			/// </summary>
			public GenericHierarchyAssociationEditControlStrings():base(typeof(GenericHierarchyAssociationEditControl))
			{
			}
		}

		#endregion localised strings

		#region Controls

		/// <summary>
		/// The picker's SelectedItems is the live selection: AssociationsList reads it, Remove
		/// clears it and OnPreRender renders it.
		/// </summary>
		private GenericItemPickerCtrl m_oPickerCtl = new GenericItemPickerCtrl();
		private Label m_oLabelAssocList = new Label();
		private Label m_oLabelChildList = new Label();
		private ImageButton m_oImgBtnModify = new ImageButton();
		private ImageButton m_oImgBtnRemove = new ImageButton();
		/// <summary>
		/// Written to the panel's TabName attribute in CreateChildControls.
		/// </summary>
		private string m_sTabName = string.Empty;

		#endregion Controls


		#region Private Fields

		private ResourceItem m_oResItem;
		private ResourceAssociationType m_oResAssocType;
		private bool m_bReadOnly = false;
		/// <summary>
		/// Pending association from the AssociationsList setter or DefaultAssociations. It only
		/// reaches the picker in DataBind, and only when it is not Guid.Empty, so an empty value
		/// leaves the picker's current selection as it is.
		/// </summary>
		private Guid	m_oGuidAssoc = Guid.Empty;
		/// <summary>
		/// Set only through the protected ShowChildList property. It adds an extra spacer and turns
		/// on the child list line in OnPreRender.
		/// </summary>
		private bool	m_bShowChildList = false;
		#endregion Private Fields

		#region EventHandlers

		/// <summary>
		/// Raised when the picker reports a change or when the remove button is clicked.
		/// </summary>
		public event EventHandler Change;

		protected void EventHandler_OnChange(object sender, EventArgs e)
		{
			if ( Change != null )
			{
				Change(sender, e);
			}
		}

		protected void EventHandler_OnRemove(object sender, ImageClickEventArgs e)
		{
			// Clearing comes first so a Change handler that reads AssociationsList already gets a
			// collection holding just Guid.Empty.
			m_oPickerCtl.SelectedItems.Clear();
			if ( Change != null )
			{
				Change(sender, e);
			}
		}

		#endregion EventHandlers


		#region Public Properties

		/// <summary>
		/// Gets the display name of this editcontrol.
		/// </summary>
		/// <value>The display name.</value>
		public virtual string DisplayName
		{
			get
			{
				return ResMgr.GetString("txtstr_ctlname");
			}
		}

		#endregion Public Properties

		#region IAssociationTypeEditControl Members

		/// <summary>
		/// Sets the Individual Resources that will be edited by this Editcontrol.
		/// </summary>
		/// <value></value>
		public ResourceItem ResourceItem
		{
			set
			{
				m_oResItem = value;
			}
		}

		/// <summary>
		/// MUST BE SET! The ResourceAssociationType type associated with the association.
		/// </summary>
		/// <value></value>
		public ResourceAssociationType ResourceAssociationType
		{
			set
			{
				// Must be set before binding or rendering, since those steps read its Guid, Name,
				// Description, child type and MinimumCardinality.
				m_oResAssocType = value;
			}
		}

		/// <summary>
		/// MUST BE SET! The name of the tab the attribute control will be on.
		/// </summary>
		/// <value></value>
		public string TabName
		{
			set
			{
				m_sTabName = value;
			}
		}


		/// <summary>
		/// This returns true if this editcontrol should be displayed in read-only mode. 
		/// </summary>
		/// <value></value>
		public bool ReadOnly
		{
			get
			{
				return m_bReadOnly;
			}
			set
			{
				m_bReadOnly = value;
			}
		}

		/// <summary>
		/// Sets the association EditControl collection.
		/// </summary>
		/// <value>The association edit control collection.</value>
		public AssociationTypeEditControlCollection AssociationTypeEditControlCollection
		{
			// The value is accepted and ignored.
			set{}
		}

		/// <summary>
		/// Sets the data class edit control collection.
		/// </summary>
		/// <value>The data class edit control collection.</value>
		public DataClassEditControlCollection DataClassEditControlCollection
		{
			// The value is accepted and ignored.
			set{}
		}

		/// <summary>
		/// Gets or sets the GUID of the association on this editcontrol, if any.
		/// Since this is a single association edit control and can only have one reference, 
		/// it returns a single element collection.
		/// </summary>
		/// <value></value>
		public GuidCollection AssociationsList
		{
			get
			{
				// Always returns exactly one element. With no selection it is {Guid.Empty}; with
				// selected items [A, B] it is {A}.
				Guid guidAssoc = Guid.Empty;
				if ( m_oPickerCtl.SelectedItems != null &&
					 m_oPickerCtl.SelectedItems.Count > 0 )
				{
					guidAssoc = m_oPickerCtl.SelectedItems[0];
				}
				return new GuidCollection() { guidAssoc };
			}
			set
			{
				// A null collection throws here at Count. An empty one resets the pending GUID,
				// and otherwise only the first element is kept, so [A, B] stores A until DataBind
				// applies it.
				if ( value.Count < 1 )
				{
					m_oGuidAssoc = Guid.Empty;
					return;
				}
				m_oGuidAssoc = value[0];
			}
		}

		/// <summary>
		/// Sets the default associations on this editcontrol.
		/// </summary>
		/// <value></value>
		/// <exception cref="BrireRenException" />
		public NameValueCollection DefaultAssociations
		{
			set
			{
				try
				{
					GuidCollection oGuidColl = new GuidCollection();

					// First looks up the association type's GUID in lower case as the key. Only
					// the first value under that key is used.
					string sKey = m_oResAssocType.Guid.ToString().ToLower();
					string [] oSetValues = value.GetValues(sKey);
					if ( oSetValues != null && oSetValues.Length > 0 )
					{
						// A value that is not a GUID makes the Guid constructor throw. That is
						// wrapped below as an BrireRenException naming the association type.
						oGuidColl.Add(new Guid(oSetValues[0]));
						AssociationsList = oGuidColl;
					}
					else
					{
						// Falls back to the association type's name in lower case. If neither key
						// is present, AssociationsList is not touched.
						sKey = m_oResAssocType.Name.ToLower();
						oSetValues = value.GetValues(sKey);
						if ( oSetValues != null && oSetValues.Length > 0 )
						{
							oGuidColl.Add(new Guid(oSetValues[0]));
							AssociationsList = oGuidColl;
						}
					}
				}
				catch ( Exception e )
				{
					// Any failure, including a null collection or a value that is not a GUID, is
					// rethrown with the association type's name in the message. The original
					// exception is kept as the inner exception.
					throw new BrireRenException(string.Format(this.ResMgr.GetString("errmsg_defvalinvalid"), m_oResAssocType.Name), e);
				}
			}
		}

		#endregion IAssociationTypeEditControl Members

		#region Public Properites

		/// <summary>
		/// Determines if the Children of this association should also be displayed as Controls as well.
		/// </summary>
		protected bool ShowChildList	{ set { m_bShowChildList = value; } }


		#endregion Public Properites

		#region protected methods

		protected override void CreateChildControls()
		{
			Controls.Clear();

			// call the base *after* we've cleared the controls.
			base.CreateChildControls();

			Attributes.Add("TabName", m_sTabName);

			// In child-list mode an extra literal spacer comes before the usual section spacer.
			if ( m_bShowChildList )
			{
				Controls.Add(EditControlHelper.CreateLiteralControlSpacer());
			}
			Controls.Add(EditControlHelper.CreateSectionSpacer());

			// The picker never shows itself. It is opened client-side through its ClientID-based
			// OpenModal function, and its Change is forwarded to this control's Change.
			m_oPickerCtl.ControlVisible = false;
			m_oPickerCtl.Change += new EventHandler(EventHandler_OnChange);
			Controls.Add(m_oPickerCtl);
			
			HtmlTable oHtmlTable = new HtmlTable();
			Controls.Add(oHtmlTable);

			oHtmlTable.Border = 0;
			oHtmlTable.CellPadding = 2;
			oHtmlTable.CellSpacing = 0;
			oHtmlTable.Width = Unit.Percentage(100).ToString();

			oHtmlTable.Rows.Add( EditControlHelper.CreateHtmlRowFiller() );

			HtmlTableRow oHtmlTableRow = new HtmlTableRow();
			oHtmlTable.Rows.Add(oHtmlTableRow);

			HtmlTableCell oHtmlTableCell = new HtmlTableCell();
			oHtmlTableRow.Cells.Add(oHtmlTableCell);
			// Spans both rows, so the child list row sits beside the name, under the association
			// label.
			oHtmlTableCell.RowSpan = 2;
			oHtmlTableCell.VAlign = "top";
			oHtmlTableCell.Width = EditControlHelper.constStdFieldNameWidth.ToString();

			Label oLabelAtttribName = new Label();
			oHtmlTableCell.Controls.Add(oLabelAtttribName);
			oLabelAtttribName.Text = this.Page.Server.HtmlEncode(m_oResAssocType.Name);

			oLabelAtttribName.ToolTip = m_oResAssocType.Description;
			// When the type has no description, the tooltip is built from the parent and child
			// type names. If those lookups fail, the tooltip stays as it was.
			if (string.IsNullOrEmpty(oLabelAtttribName.ToolTip) )
			{
				try
				{
					oLabelAtttribName.ToolTip = string.Format
						(
							"Resource Association from \"{0}\" to \"{1}\".",
							Item.GetName(m_oResAssocType.ParentResourceType),
							Item.GetName(m_oResAssocType.ChildResourceType)
						);
				}
				catch{}
			}
			EditControlHelper.AddAssociationNameStyle(oLabelAtttribName);

			HtmlTableCell oHtmlTableCellLabel = new HtmlTableCell();
			oHtmlTableRow.Cells.Add(oHtmlTableCellLabel);
			oHtmlTableCellLabel.VAlign = "top";
			
			oHtmlTableCellLabel.Controls.Add(m_oLabelAssocList);
			m_oLabelAssocList.Text = String.Empty;
			
			m_oImgBtnModify.ID = "LHAE_imgbtnModify";
			m_oImgBtnModify.AlternateText = ResMgr.GetString("txtstr_modbtn");
			// Opens the picker's modal on the client and returns false, so clicking modify causes
			// no postback.
			m_oImgBtnModify.Attributes.Add("onclick", string.Format("{0}_ModalSend_OpenModal(); return false;", m_oPickerCtl.ClientID));
			m_oImgBtnModify.BorderStyle = BorderStyle.None;
			m_oImgBtnModify.BorderWidth = Unit.Pixel(0);
			m_oImgBtnModify.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnModify.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png";
			m_oImgBtnModify.ToolTip = ResMgr.GetString("txtstr_modbtntip");
			oHtmlTableCellLabel.Controls.Add(m_oImgBtnModify);

			m_oImgBtnRemove.ID = "LHAE_imgbtnRemove";			
			m_oImgBtnRemove.AlternateText = ResMgr.GetString("txtstr_delbtn");
			m_oImgBtnRemove.BorderStyle = BorderStyle.None;
			m_oImgBtnRemove.BorderWidth = Unit.Pixel(0);
			m_oImgBtnRemove.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnRemove.ImageUrl = "/Brareza/Images/icn20Delete.gif";
			m_oImgBtnRemove.ToolTip = ResMgr.GetString("txtstr_delbtntip");
			oHtmlTableCellLabel.Controls.Add(m_oImgBtnRemove);
			// Remove has no client-side return false, so it posts back and EventHandler_OnRemove
			// clears the selection.
			m_oImgBtnRemove.Click += new ImageClickEventHandler(EventHandler_OnRemove);

			HtmlTableRow oHtmlTableRow2 = new HtmlTableRow();
			oHtmlTable.Rows.Add(oHtmlTableRow2);
			oHtmlTableCellLabel = new HtmlTableCell();
			oHtmlTableRow2.Cells.Add(oHtmlTableCellLabel);
			oHtmlTableCellLabel.VAlign = "top";
			
			oHtmlTableCellLabel.Controls.Add(m_oLabelChildList);
			m_oLabelChildList.Text = String.Empty;

			// truly all done
			ChildControlsCreated = true;
		}

		public override void DataBind()
		{
			// Read before the validity check, so an unset association type fails here with a null
			// reference and not with the check's exception.
			Guid rTguid = m_oResAssocType.ChildResourceType;

			// Only associations whose child type is a cost centre, department or location are
			// accepted.
			if ( ! IsValidResourceAssocType(m_oResAssocType) )
			{
				throw new InvalidResourceTypeGuidException();
			}

			// The item's GUID, or Guid.Empty for a new item, is the third argument of the
			// hierarchy query built just below. The second argument is always the empty GUID,
			// written as N'00000000-0000-0000-0000-000000000000'.
			Guid guid = Guid.Empty;
			if ( m_oResItem != null )
			{
				guid = m_oResItem.Guid;
			}
			//We don't need to pass sSearchField as we are going to do single select
			//Create SQLQuery Parameters
			m_oPickerCtl.SqlQuery = string.Format("spAssetHierarchyTree N'{0}', N'{1}', N'{2}', 0x0, 0", 
				rTguid.ToString(), Guid.Empty.ToString(), guid.ToString());

			m_oPickerCtl.ControlVisible = false;
			m_oPickerCtl.EditButtonVisible = true;
			m_oPickerCtl.IsReadOnly = m_bReadOnly;
			// Single select matches AssociationsList, which reports only the first selected item.
			m_oPickerCtl.SingleSelect = true;

			// A new collection replaces whatever the picker held, so a non-empty pending GUID
			// always ends up as the only selection.
			if ( m_oGuidAssoc != Guid.Empty )
			{
				m_oPickerCtl.SelectedItems = new GuidCollection();
				m_oPickerCtl.SelectedItems.Add(m_oGuidAssoc);
			}

			// The picker is bound before the base so it has its query and selection first.
			m_oPickerCtl.DataBind();

			base.DataBind();
		}

		/// <summary>
		/// Determines if a Resource Association type is valid for this control.
		/// </summary>
		/// <param name="raType">The value to check.</param>
		/// <returns></returns>
		private bool IsValidResourceAssocType(ResourceAssociationType raType)
		{
			Guid guidChildResTypeGuid = raType.ChildResourceType;
			// The child resource type must equal one of the three hierarchy type constants.
			return ( guidChildResTypeGuid == GeneralConstants.constCostCenterTypeGuid
				  || guidChildResTypeGuid == GeneralConstants.constDepartmentTypeGuid
				  || guidChildResTypeGuid == GeneralConstants.constLocationTypeGuid
				   );
		}


        protected override void OnPreRender(EventArgs e)
        {
            // Empty covers both a null selection and a collection of zero items.
            bool bAssocListEmpty = (m_oPickerCtl.SelectedItems == null ||
                m_oPickerCtl.SelectedItems.Count < 1);

            string resEditCreateUrl = GeneralConstants.constUrlEditCreateResourcePage;

            // The label text starts empty because CreateChildControls sets it so, and the branches
            // below append to it.
            if (bAssocListEmpty)
            {
                if (m_bReadOnly)
                {
                    m_oLabelAssocList.Text = ResMgr.GetString("txtstr_selnone");
                }
                else //!m_bReadOnly
                {
                    // In editable mode an empty selection shows a prompt link that opens the
                    // picker modal with the same call as the modify button.
                    m_oLabelAssocList.Text =
                        string.Format
                        (
                            "<a href=# onclick=\"{0}_ModalSend_OpenModal(); return false;\">{1}</a>",
                            m_oPickerCtl.ClientID,
                            string.Format("<nobr>{0}</nobr>", Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selprompt")))
                        );
                }
            }
            else //!bAssocListEmpty
            {
                // Each selected item becomes a link to the edit page, separated by ", ". Names are
                // HTML-encoded and their spaces become &nbsp; so a name such as "North Site"
                // renders as North&nbsp;Site and does not wrap. An item whose name lookup throws
                // is skipped.
                foreach (Guid g in m_oPickerCtl.SelectedItems)
                {
                    if (m_oLabelAssocList.Text != string.Empty)
                    {
                        m_oLabelAssocList.Text += ", ";
                    }
                    try
                    {
                        m_oLabelAssocList.Text +=
                            string.Format
                            (
                                "<a href=\"{0}?itemguid={1}\" target=\"_WinEditAssoc\">{2}</a>",
                                resEditCreateUrl, g.ToString(),
                                Page.Server.HtmlEncode(Item.GetName(g)).Replace(" ", "&nbsp;")
                            );
                    }
                    catch { }
                }
            }
            // The trailing &nbsp; keeps the label from rendering empty.
            m_oLabelAssocList.Text += "&nbsp;";
            m_oImgBtnModify.Visible = !m_bReadOnly;
            // Remove is shown only when the control is editable, something is selected and the
            // type's MinimumCardinality is 0 or less. A type with a minimum of 1 never shows it.
            m_oImgBtnRemove.Visible = !m_bReadOnly && !bAssocListEmpty &&
                m_oResAssocType.MinimumCardinality <= 0;

            // Child associations are listed only in child-list mode and only when an item is set.
            // They are looked up in the item's child associations under the association type's
            // GUID.
            if (m_bShowChildList && m_oResItem != null)
            {
                if (m_oResItem.Data.ChildResourceAssociations != null)
                {
                    ResourceAssociations childResources = null;
                    try
                    {
                        // A lookup that throws leaves childResources null, and the child line is
                        // then skipped.
                        childResources =
                            m_oResItem.Data.ChildResourceAssociations[m_oResAssocType.Guid] as ResourceAssociations;
                    }
                    catch { }
                    if (childResources != null && childResources.Resources != null)
                    {
                        foreach (Guid guidItem in childResources.Resources)
                        {
                            if (m_oLabelChildList.Text != string.Empty)
                            {
                                m_oLabelChildList.Text += ", ";
                            }
                            try
                            {
                                m_oLabelChildList.Text +=
                                    string.Format
                                    (
                                        "<a href=\"{0}?itemguid={1}\" target=\"_WinEditAssoc\">{2}</a>",
                                        resEditCreateUrl, guidItem.ToString(),
                                        Page.Server.HtmlEncode(Item.GetName(guidItem)).Replace(" ", "&nbsp;")
                                    );
                            }
                            catch { }
                        }
                        // The children label is added only when at least one link was written,
                        // giving for example two spaces, then the label, ": A, B".
                        if (m_oLabelChildList.Text != string.Empty)
                        {
                            m_oLabelChildList.Text =
                                string.Format
                                (
                                    "&nbsp;&nbsp;{0}: {1}",
                                    Page.Server.HtmlEncode(ResMgr.GetString("txtstr_childrenlabel")),
                                    m_oLabelChildList.Text
                                );
                        }
                    }
                }
            }

            base.OnPreRender(e);
        }
		#endregion protected methods

		#region ISpecialisedAssociationEditControl Members

		/// <summary>
		/// Determines if this control can handle setting associations.
		/// </summary>
		/// <param name="raType">The ResourceAssociation type.</param>
		/// <returns></returns>
		bool ISpecialisedAssociationEditControl.CanHandle(ResourceAssociationType raType)
		{
			// Uses the same child-type test that DataBind enforces, so the host only chooses this
			// control for types it can bind.
			return this.IsValidResourceAssocType(raType);
		}

		#endregion
	}

	#endregion class GenericHierarchyAssociationEditControl
}
