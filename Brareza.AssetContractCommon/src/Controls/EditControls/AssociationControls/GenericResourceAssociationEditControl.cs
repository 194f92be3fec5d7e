/*
 * Edits the set of resources linked to one resource through a single association type, in either
 * the forward (child) or the reverse (parent) direction. A hidden resource picker holds the
 * working selection. CreateChildControls builds that picker, a label, a list box and view, modify
 * and delete image buttons, laid out with small table helpers. DataBind pushes the resource type
 * and any stored list into the picker, and OnPreRender reads the selection back through
 * AssociationsList to fill the label or list box and to set button visibility. The picker's change
 * handler and the delete button both rewrite the picker's selection and then raise Change.
 * ResourceAssociationType, IsReverseAssociation and the hosting Page must all be set before child
 * controls are built, because they are read there.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.AssetContractCommon.Controls.Pickers;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Controls.EditControls.AssociationControls
{
	[Guid("253F38AF-B30D-428b-BB1C-F47AC1DC5168")]
	public class GenericResourceAssociationEditControl : Panel, IAssociationTypeEditControl, INamedEditControl, INamingContainer, ISpecialisedReverseAssociationEditControl
	{
		/// <summary>
		/// Raised at the end of both the picker change handler and the delete handler, after the
		/// picker has been rebound, passing on that handler's own sender and arguments.
		/// </summary>
		public event System.EventHandler Change;
		private ResourceItem m_resourceItem;
		private ResourceAssociationType m_associationType;
		/// <summary>
		/// Read only by DataBind, which hands it to the picker when it is not null; the
		/// AssociationsList getter never returns this field.
		/// </summary>
		private GuidCollection m_associationsList;
		private bool m_bReadOnly;
		/// <summary>
		/// Holds the selection that every read goes through; it is created hidden and is opened
		/// client-side by the modify button.
		/// </summary>
		private ResourcePickerCtrlEx_Obsolete m_ResourcePicker;
		private ListBox m_oListBoxAssocList;
		private Label m_oLabelAssocList;
		private ImageButton m_oImgBtnView;
		private ImageButton m_oImgBtnMod;
		private ImageButton m_oImgBtnDel;
		/// <summary>
		/// Picks the parent instead of the child resource type for the picker and forces list box
		/// display; it must be set before CreateChildControls runs.
		/// </summary>
		private bool m_isReverseAssociation = false;
		private BrarezaResourceManager m_resMgr;
		/// <summary>
		/// Stored by the TabName setter but not read anywhere in this class.
		/// </summary>
		private string m_tabName = string.Empty;

		private BrarezaResourceManager ResMgr
		{
			get
			{
				// Created on first use and then reused for every lookup of a localized string.
				if (m_resMgr == null)
				{
					m_resMgr = new BrarezaResourceManager(typeof (GenericResourceAssociationEditControl));
				}
				return m_resMgr;
			}
		}

		// helper functions to create controls that don't suck :)
		private HtmlTable CreateTable
			(string sControlId, int nCellPadding, int nCellSpacing, Unit oWidth, params HtmlTableRow[] aRowList)
		{
			// allow the creation of a basic table (without using <TBODY>) ala client grids in ResoureListCtrl
			HtmlTable oTable = new HtmlTable();
			// A null or empty id leaves the ID unassigned, so ASP.NET assigns one; the other
			// helpers follow the same rule.
			if (!string.IsNullOrEmpty(sControlId))
			{
				oTable.ID = sControlId;
			}
			oTable.CellPadding = nCellPadding;
			oTable.CellSpacing = nCellSpacing;

			if (!oWidth.IsEmpty)
			{
				oTable.Width = oWidth.ToString();
			}

			// Null rows are skipped, so callers can pass optional rows without checking them
			// first.
			if ((aRowList != null) && (aRowList.Length > 0))
			{
				foreach (HtmlTableRow oRow in aRowList)
				{
					if (oRow != null)
					{
						oTable.Rows.Add(oRow);
					}
				}
			}

			return oTable;
		}

		private HtmlTableRow CreateTableRow(string sControlId, params HtmlTableCell[] aColList)
		{
			HtmlTableRow oRow = new HtmlTableRow();
			if (!string.IsNullOrEmpty(sControlId))
			{
				oRow.ID = sControlId;
			}

			if ((aColList != null) && (aColList.Length > 0))
			{
				foreach (HtmlTableCell oCol in aColList)
				{
					// A null cell still produces an empty cell, which keeps the column count of
					// the row intact.
					if (oCol == null)
					{
						// html tables must have at least one col per row, otherwise UI is broken on client machine
						oRow.Controls.Add(new HtmlTableCell());
					}
					else
					{
						oRow.Cells.Add(oCol);
					}
				}
			}

			return oRow;
		}

		private HtmlTableCell CreateTableCol
			(string sControlId, int nColSpan, int nRowSpan, HorizontalAlign eHorzAlign, VerticalAlign eVertAlign, Unit oWidth, params object[] aObjList)
		{
			HtmlTableCell oCol = new HtmlTableCell();
			if (!string.IsNullOrEmpty(sControlId))
			{
				oCol.ID = sControlId;
			}

			// Spans of 1 or less leave the attribute unset, because 1 is already the HTML default.
			if (nColSpan > 1)
			{
				oCol.ColSpan = nColSpan;
			}
			if (nRowSpan > 1)
			{
				oCol.RowSpan = nRowSpan;
			}

			if (eHorzAlign != HorizontalAlign.NotSet)
			{
				oCol.Align = eHorzAlign.ToString();
			}
			if (eVertAlign != VerticalAlign.NotSet)
			{
				oCol.VAlign = eVertAlign.ToString();
			}

			if (!oWidth.IsEmpty)
			{
				oCol.Width = oWidth.ToString();
			}

			if ((aObjList != null) && (aObjList.Length > 0))
			{
				foreach (object obj in aObjList)
				{
					if (obj != null)
					{
						// is it a control?
						Control oCtl = obj as Control;
						// Anything that is not a Control is wrapped in a Label with its ToString
						// text; Label writes that text unencoded, so the "&nbsp;" passed in
						// CreateChildControls renders as a space.
						if (oCtl != null)
						{
							oCol.Controls.Add(oCtl);
							continue;
						}
						else
						{
							// assume it is a literal string
							Label oLabel = new Label();
							oLabel.Text = obj.ToString();
							oCol.Controls.Add(oLabel);
						}
					}
				}
			}

			return oCol;
		}




		// end shared area======================================================================




		// AssociationTypeControlCollection member properties
		public ResourceAssociationType ResourceAssociationType
		{
			set { this.m_associationType = value; }
		}

		public string TabName
		{
			set { this.m_tabName = value; }
		}

		public bool ReadOnly
		{
			get { return this.m_bReadOnly; }
			set { this.m_bReadOnly = value; }
		}

		public AssociationTypeEditControlCollection AssociationTypeEditControlCollection
		{
			set { }
		}

		public DataClassEditControlCollection DataClassEditControlCollection
		{
			set
			{
			}
		}


		#region resource item member properties
		public ResourceItem ResourceItem
		{
			set { this.m_resourceItem = value; }
		}


		public GuidCollection AssociationsList
		{
			get
			{
				this.EnsureChildControls();

				GuidCollection oReturnCollection = m_ResourcePicker.SelectedGuids;

				// An empty or null picker selection becomes a new empty collection, so callers
				// such as OnPreRender and the change handler never see null.
				if ((oReturnCollection == null) || (oReturnCollection.Count < 1))
				{
					return new GuidCollection();
				}
				else if (!m_isReverseAssociation && (m_associationType.MaximumCardinality > 0) && (oReturnCollection.Count > m_associationType.MaximumCardinality))
				{
					// Remove anything that is over the maximum number.
					// Sometimes an OK button may not see a selected guid, this is always a
					// firm way of saying NO to more than the max selections allowed.

					if (oReturnCollection.Count - m_associationType.MaximumCardinality <= m_associationType.MaximumCardinality)
					{
						// if over maximum cardinality is least distance, count backward

						while (oReturnCollection.Count > m_associationType.MaximumCardinality)
						{
							// this is safe because the while condition above knows the difference in collection size
							oReturnCollection.RemoveAt(oReturnCollection.Count - 1);
						}
					}
					else // otherwise count forward
					{
						// Both branches keep only the first MaximumCardinality entries. With a
						// maximum of 3, five selections (2 over, which is 3 or fewer) take the
						// first branch and lose their last two items. Ten selections (7 over) are
						// instead copied, first three only, into a new list. A maximum of 0 or
						// less means no limit, and reverse associations are never trimmed.
						GuidCollection oFoundGuids = new GuidCollection();
						for (int i = 0; i < m_associationType.MaximumCardinality; i++)
						{
							oFoundGuids.Add(oReturnCollection[i]);
						}
						return oFoundGuids;
					}
				}

				return oReturnCollection;
			}
			// Only stores the list; the picker sees it at the next DataBind.
			set { this.m_associationsList = value; }
		}

		/// <summary>
		/// Sets default association(s).
		/// DefaultAssociation contains a list of resource guids.  The string is a colon
		/// seperated list of resource type guids.
		/// </summary>
		public NameValueCollection DefaultAssociations
		{
			set
			{
				try
				{
					GuidCollection associationGuids = new GuidCollection();
					// Keys are lowercased, and the association type guid key is tried before the
					// name key; the first key found wins, and nothing is assigned if neither key
					// is present.
					string keyName = m_associationType.Guid.ToString().ToLower();
					// Values are split on commas; NameValueCollection.Get joins repeated values
					// with commas, so repeated keys combine. An empty piece, for example from a
					// trailing comma in "a,b,", fails to parse as a guid.
					string[] guidStrings = (value.Get(keyName) == null) ? null : value.Get(keyName).Split(',');
					if ((guidStrings != null) && (guidStrings.Length > 0))
					{
						for (int i = 0; i < guidStrings.Length; i++)
						{
							associationGuids.Add(new Guid(guidStrings[i]));
						}
						this.AssociationsList = associationGuids;
						return;
					}

					keyName = m_associationType.Name.ToLower();
					guidStrings = (value.Get(keyName) == null) ? null : value.Get(keyName).Split(',');
					if ((guidStrings != null) && (guidStrings.Length > 0))
					{
						for (int i = 0; i < guidStrings.Length; i++)
						{
							associationGuids.Add(new Guid(guidStrings[i]));
						}
						this.AssociationsList = associationGuids;
						return;
					}
				}
				catch (System.FormatException fe)
				{
					// A FormatException from any unparsable piece is rethrown with the association
					// name, so one bad value rejects the whole default.
					throw new BrireRenException(
						string.Format(ResMgr.GetString("errmsg_invdefvalguid"), m_associationType.Name),
						fe);
				}
			}
		}
		#endregion

		public string DisplayName
		{
			get { return ResMgr.GetString("txtstr_ctldisplayname"); }
		}

		public override void DataBind()
		{
			this.EnsureChildControls();

			// A reverse association lists the parent resource type, and a forward one lists the
			// child type, matching the choice made in CreateChildControls.
			if (this.m_isReverseAssociation)
			{
				this.m_ResourcePicker.ResourceTypeGuid = this.m_associationType.ParentResourceType;
			}
			else
			{
				this.m_ResourcePicker.ResourceTypeGuid = this.m_associationType.ChildResourceType;
			}

			if (this.m_associationsList != null)
			{
				this.m_ResourcePicker.SelectedGuids = this.m_associationsList;
			}

			this.m_ResourcePicker.DataBind();

			base.DataBind();
		}

		protected override void CreateChildControls()
		{
			// Clearing first lets a rebuild start from no children, so controls are not added
			// twice.
			this.Controls.Clear();

			base.CreateChildControls();

			m_ResourcePicker = new ResourcePickerCtrlEx_Obsolete();
			m_ResourcePicker.ID = "RPCEx_Picker";
			// The picker returns one selection per change; the handler appends it to the listed
			// items to build up a multi-item list.
			m_ResourcePicker.MultiSelect = false;
			m_ResourcePicker.SelectedGuidsChanged += new EventHandler(ResourcePicker_SelectionChange);

			if (this.m_isReverseAssociation)
			{
				m_ResourcePicker.ResourceTypeGuid = m_associationType.ParentResourceType;
			}
			else
			{
				m_ResourcePicker.ResourceTypeGuid = m_associationType.ChildResourceType;
			}

			m_ResourcePicker.ControlVisible = false;
			// Each association type gets its own settings key, so several of these controls on one
			// page keep separate picker settings.
			m_ResourcePicker.UserSettingsKey = m_associationType.Guid.ToString();

			m_ResourcePicker.DataBind();

			this.Controls.Add(m_ResourcePicker);

			// The spacer only appears when more than one association is possible.
			if (m_associationType.MaximumCardinality != 1)
			{
				this.Controls.Add(EditControlHelper.CreateLiteralControlSpacer());
			}

			Label oLabelMain = new Label();
			if (this.m_isReverseAssociation)
			{
				// The cast assumes every reverse association type is an
				// EditableResourceAssociationType; any other type throws InvalidCastException
				// here. This text is HTML-encoded, like the forward name.
				oLabelMain.Text = this.Page.Server.HtmlEncode(((EditableResourceAssociationType) m_associationType).ReverseDisplayName);
			}
			else
			{
				oLabelMain.Text = this.Page.Server.HtmlEncode(m_associationType.Name);
			}
			oLabelMain.ToolTip = m_associationType.Description;
			EditControlHelper.AddAssociationNameStyle(oLabelMain);

			// this is a default name for associations with no description
			if (string.IsNullOrEmpty(oLabelMain.ToolTip))
			{
				// If the type names cannot be resolved, the exception is swallowed and the tooltip
				// stays empty.
				try
				{
					oLabelMain.ToolTip = string.Format(ResMgr.GetString("fmtstr_ctltip"),
						ResourceAssociationType.GetName(m_associationType.ParentResourceType),
						ResourceAssociationType.GetName(m_associationType.ChildResourceType));
				}
				catch
				{
				}
			}

			m_oLabelAssocList = new Label();
			m_oLabelAssocList.ID = "GRAEC_SingleAssocList";
			m_oListBoxAssocList = new ListBox();
			m_oListBoxAssocList.ID = "GRAEC_MultiAssocList";
			// Multiple selection lets one delete postback remove several associations at once.
			m_oListBoxAssocList.SelectionMode = ListSelectionMode.Multiple;
			m_oListBoxAssocList.Height = Unit.Pixel(100);
			m_oListBoxAssocList.Width = EditControlHelper.constStdFieldValueWidth;

			// Until OnPreRender finds list items, the view button's onclick only returns false, so
			// clicking it neither navigates nor posts back.
			m_oImgBtnView = new ImageButton();
			m_oImgBtnView.ID = "LHAE_imgbtnView";
			m_oImgBtnView.AlternateText = ResMgr.GetString("txtstr_viewbtn");
			m_oImgBtnView.BorderStyle = BorderStyle.None;
			m_oImgBtnView.BorderWidth = Unit.Pixel(0);
			m_oImgBtnView.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnView.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/mag_glass16.png";
			m_oImgBtnView.ToolTip = ResMgr.GetString("txtstr_viewbtntip");
			// for single select v1, not multiselect v2.5
			m_oImgBtnView.Attributes.Add("onclick", "return false;");

			// The modify button's onclick reuses the picker's client call and inserts the resource
			// type guid and a drill-down flag before the closing quote and parenthesis; if that
			// sequence is not found, Replace leaves the call unchanged. The trailing "return
			// false" stops a postback.
			m_oImgBtnMod = new ImageButton();
			m_oImgBtnMod.ID = "LHAE_imgbtnMod";
			m_oImgBtnMod.AlternateText = ResMgr.GetString("txtstr_modbtn");
			m_oImgBtnMod.BorderStyle = BorderStyle.None;
			m_oImgBtnMod.BorderWidth = Unit.Pixel(0);
			m_oImgBtnMod.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnMod.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png";
			m_oImgBtnMod.ToolTip = ResMgr.GetString("txtstr_modbtntip");
			// for single select v1, not nested multiselect v2.5
			// for nested multiselect add '&_DoClear=false'
			m_oImgBtnMod.Attributes.Add(
				"onclick",
				m_ResourcePicker.DoClickClientSideFunctionCall.Replace("' )", "&_ResourceTypeGuid=" + m_ResourcePicker.ResourceTypeGuid + "&IsDrillDown=true')")
					+ "; return false;");

			// Delete posts back to m_oImgBtnDel_Click; its client-side guard is added only in
			// OnPreRender, and only when the list box has items.
			m_oImgBtnDel = new ImageButton();
			m_oImgBtnDel.ID = "LHAE_imgbtnDel";
			m_oImgBtnDel.AlternateText = ResMgr.GetString("txtstr_delbtn");
			m_oImgBtnDel.BorderStyle = BorderStyle.None;
			m_oImgBtnDel.BorderWidth = Unit.Pixel(0);
			m_oImgBtnDel.ImageAlign = ImageAlign.AbsMiddle;
			m_oImgBtnDel.ImageUrl = "/Brareza/Images/icn20Delete.gif";
			// for single select v1, not multiselect v2.5
			if (m_associationType.MaximumCardinality == 1)
			{
				m_oImgBtnDel.ToolTip = ResMgr.GetString("txtstr_delbtntip");
			}
			else
			{
				m_oImgBtnDel.ToolTip = ResMgr.GetString("txtstr_delbtntipmulti");
			}
			// for single select v1, not multiselect v2.5
			m_oImgBtnDel.Click += new ImageClickEventHandler(m_oImgBtnDel_Click);

			// render control
			// make individual tables to mimic ResourceListCtrl
			this.Controls.Add(new LiteralControl("<HR/>"));
			// The layout is an outer table at 95% width with a filler row, then a row holding the
			// name cell and a nested table. That nested table has an 80% value cell for the label
			// or list box and a cell for the buttons.
			this.Controls.Add
			(
				CreateTable(null, 2, 0, Unit.Percentage(95),
					EditControlHelper.CreateHtmlRowFiller(),
					CreateTableRow(null,
						CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.Top, Unit.Empty, oLabelMain),
						CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.Top, Unit.Empty,
							CreateTable(null, 0, 0, Unit.Percentage(100),
								CreateTableRow(null,
									CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.Top, Unit.Percentage(80),
										m_oLabelAssocList,
										m_oListBoxAssocList
									),
									CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.Top, Unit.Empty,
										"&nbsp;",
										m_oImgBtnView,
										m_oImgBtnMod,
										m_oImgBtnDel
									)
								)
							)
						)
					)
				)
			);

			this.ChildControlsCreated = true;
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Reading the property also ensures child controls exist and applies the cardinality
			// trim before anything is displayed.
			GuidCollection selectedGuids = AssociationsList;
			bool bNothingSelected = ((selectedGuids == null) || (selectedGuids.Count < 1));

			m_oLabelAssocList.Text = string.Empty;
			// Both displays are rebuilt from the picker on every render, so entries left from the
			// previous request never linger.
			m_oListBoxAssocList.Items.Clear();

			if (bNothingSelected)
			{
				if (this.ReadOnly)
				{
					m_oLabelAssocList.Text = ResMgr.GetString("txtstr_selnone");
				}
				else
				{
					// The prompt link clicks the hidden modify button by client id, so an empty
					// editable list still opens the picker.
					m_oLabelAssocList.Text += string.Format(
						"<a href=\"#\" onclick=\"document.getElementById('{0}').click()\"><nobr>{1}</nobr></a>&nbsp;",
						m_oImgBtnMod.ClientID,
						this.Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selprompt"))
						);
				}
			}
			else
			{
				foreach (Guid g in selectedGuids)
				{
					string sName = string.Empty;
					try
					{
						// Guids whose names cannot be resolved are silently left out of the
						// display.
						sName = ResourceAssociationType.GetName(g);
					}
					catch
					{
						continue;
					}

					if (!this.m_isReverseAssociation)
					{
						if (m_associationType.MaximumCardinality == 1)
						{
							// A forward single-cardinality association shows only the first
							// resolvable guid as a link; encoded spaces become non-breaking spaces
							// so the name does not wrap. The list box then stays empty, which the
							// change and delete handlers rely on.
							m_oLabelAssocList.Text =
								string.Format("<a href=\"{0}?itemguid={1}\" target=\"_WinEditAssoc\">{2}</a>",
									"/Brareza/AssetContractCommon/manager/EditCreateResource.aspx",
									g.ToString(),
									this.Page.Server.HtmlEncode(sName).Replace(" ", "&nbsp;"));

							break;
						}
						else
						{
							m_oListBoxAssocList.Items.Add(new ListItem(sName, g.ToString()));
						}
					}
					else
					{
						m_oListBoxAssocList.Items.Add(new ListItem(sName, g.ToString()));
					}
				}
			}

			if (m_oListBoxAssocList.Items.Count > 0)
			{
				// The script is registered once per page under a fixed key, so every instance
				// shares one copy. Doubled braces are literal braces for string.Format; {0} is the
				// edit page URL and {1} and {2} are the script-encoded no-selection messages.
				if (!this.Page.ClientScript.IsClientScriptBlockRegistered("GRAEC_ViewAssociation"))
				{
					this.Page.ClientScript.RegisterClientScriptBlock
					(
						this.GetType(),
						"GRAEC_ViewAssociation",
						string.Format
						(@"
						<script language=""javascript"" type=""text/javascript"">
							function GRAEC_ViewAssociation(sCtlId)
							{{
								var oCtl = document.getElementById(sCtlId);
								if (oCtl == null)
									return false;

								var sNoSelMsg = ""{1}"";

								if ((oCtl.options == null) || (oCtl.selectedIndex == null) || (oCtl.selectedIndex < 0))
								{{
									alert(sNoSelMsg);
									return false;
								}}

								var oVal = oCtl.options[oCtl.selectedIndex]
								if (oVal == null)
								{{
									alert(sNoSelMsg);
									return false;
								}}

								var sVal = oVal.value;
								if (sVal == """")
								{{
									alert(sNoSelMsg);
									return false;
								}}

								var oWin = window.open(""{0}?itemGuid="" + sVal, ""_WinEditAssoc"");
								oWin.focus();

								return false;	// no postback!
							}}

							function GRAEC_DeleteAssociation(sCtlId)
							{{
								var oCtl = document.getElementById(sCtlId);
								if (oCtl == null)
									return false;

								if ((oCtl.options == null) || (oCtl.selectedIndex == null) || (oCtl.selectedIndex < 0))
								{{
									alert(""{2}"");
									return false;
								}}

								return true;
							}}

						</script>"
							, "/Brareza/AssetContractCommon/manager/EditCreateResource.aspx"
							, EditControlHelper.JavaScriptEncode(ResMgr.GetString("errmsg_noseltoview"))
							, EditControlHelper.JavaScriptEncode(ResMgr.GetString("errmsg_noseltodel"))
						)
					);
				}

				// Each instance binds the shared functions to its own list box client id.
				// Double-click and the view button open the selected item, and delete posts back
				// only when an item is selected.
				string sViewFuncCall = string.Format("return GRAEC_ViewAssociation('{0}')", m_oListBoxAssocList.ClientID);
				m_oListBoxAssocList.Attributes.Add("ondblclick", sViewFuncCall);
				m_oImgBtnView.Attributes.Add("onclick", sViewFuncCall);
				m_oImgBtnDel.Attributes.Add("onclick", string.Format
				(
					"return GRAEC_DeleteAssociation('{0}')",
					this.m_oListBoxAssocList.ClientID
				));
			}

			if (!this.m_isReverseAssociation)
			{
				// In forward mode, a maximum of exactly 1 uses the label and every other maximum
				// uses the list box; reverse mode always uses the list box.
				m_oLabelAssocList.Visible = (m_associationType.MaximumCardinality == 1);
				m_oListBoxAssocList.Visible = !m_oLabelAssocList.Visible;
			}
			else
			{
				m_oLabelAssocList.Visible = false;
				m_oListBoxAssocList.Visible = true;
			}

			// View needs the list box and a selection; modify depends only on ReadOnly; delete
			// needs edit rights and a selection.
			m_oImgBtnView.Visible = !m_oLabelAssocList.Visible && !bNothingSelected;
			m_oImgBtnMod.Visible = !this.m_bReadOnly;
			m_oImgBtnDel.Visible = !this.m_bReadOnly && !bNothingSelected;
			base.OnPreRender(e);
		}

		protected void ResourcePicker_SelectionChange(object sender, EventArgs e)
		{
			// Builds the new selection as the listed items plus the picker's fresh pick, minus
			// empty guids and, where self-association is disallowed, the edited resource itself.
			GuidCollection oFilteredGuids = new GuidCollection();
			Guid selfGuid = Guid.Empty;
			bool bUsedSelfGuid = false;

			if (m_resourceItem != null)
			{
                EditableResourceAssociationType oERAT = m_associationType as EditableResourceAssociationType;
				// selfGuid stays Guid.Empty when there is no resource item or self-association is
				// allowed; empty guids are skipped below, so nothing is then excluded.
				if ((oERAT == null) || (!oERAT.AllowSelfAssociation))
				{
					// this check eliminates self association
					selfGuid = m_resourceItem.Guid;
				}
			}

			// include guids from the list already on the screen
			foreach (ListItem oLI in m_oListBoxAssocList.Items)
			{
				// In forward single-cardinality mode the list box holds no items, so a new pick
				// replaces the old one instead of being appended.
				Guid oRG = new Guid(oLI.Value);
				if (oRG != Guid.Empty)
				{
					oFilteredGuids.Add(new Guid(oLI.Value));
				}
			}

			// include guids from result of change
			foreach (Guid oGuid in this.AssociationsList)
			{
				// The fresh pick comes through AssociationsList, so it is already trimmed to the
				// maximum cardinality before being merged.
				if (oGuid != Guid.Empty)
				{
					// But, sigh, remove self selection again
					if (oGuid == selfGuid)
					{
						bUsedSelfGuid = true;
					}
					else
					{
						oFilteredGuids.Add(oGuid);
					}
				}
			}

			// tell the user that self-select is not allowed in CMDB
			if (bUsedSelfGuid)
			{
				// NOTE: THIS IS A KLUDGE! DO NOT USE CODE LIKE THIS ANYWHERE ELSE!
				ICommandButtonStatusPage oCBSPage = this.Page as ICommandButtonStatusPage;
				// The warning only appears when the page implements ICommandButtonStatusPage and
				// returns a status panel; otherwise the self guid is dropped without a message.
				if (oCBSPage != null)
				{
					StatusPanelControl oStatPanel = oCBSPage.GetCommandButtonStatusControl();
					if (oStatPanel != null)
					{
						oStatPanel.AddMessage(
							string.Format(ResMgr.GetString("errmsg_remselfassoc"), m_associationType.Name),
							StatusType.Warning);
					}
				}
			}

			// Writing the merged list back and rebinding makes the picker the single record that
			// OnPreRender reads.
			m_ResourcePicker.SelectedGuids = oFilteredGuids;
			m_ResourcePicker.DataBind();

			if (Change != null)
			{
				Change(sender, e);
			}
		}

		private void m_oImgBtnDel_Click(object sender, ImageClickEventArgs e)
		{
			// Keeps every unselected list item. In forward single-cardinality mode the list box is
			// empty, so delete clears the selection entirely.
			GuidCollection oFilteredGuids = new GuidCollection();

			int nMinCard = m_associationType.MinimumCardinality;

			foreach (ListItem oLI in m_oListBoxAssocList.Items)
			{
				if (!oLI.Selected)
				{
					oFilteredGuids.Add(new Guid(oLI.Value));
				}
				else if (this.m_isReverseAssociation && (nMinCard > 0))
				{
					// For a reverse association with a minimum cardinality, a selected parent is
					// kept if its count of children under this association type is at or below the
					// minimum. For example, with a minimum of 1, a parent with one child stays and
					// a warning is logged.
					Guid guidParent = new Guid(oLI.Value);
					ResourceItem itemParent = ResourceAssociationType.GetItem(guidParent) as ResourceItem;
					string sParentName = itemParent.Name;
					ResourceAssociationsCollection oParentResourceAssoc = itemParent.Data.ParentResourceAssociations;
					if (oParentResourceAssoc != null)
					{
						int nNumChildren = oParentResourceAssoc[m_associationType.Guid].Resources.Count;
						if (nNumChildren <= nMinCard)
						{
							oFilteredGuids.Add(guidParent);
							EventLog.ReportWarning(string.Format("{0} must be selected", sParentName));
						}
					}
				}
			}

			// The surviving guids replace the picker's selection, and the next OnPreRender redraws
			// from it.
			m_ResourcePicker.SelectedGuids = oFilteredGuids;
			m_ResourcePicker.DataBind();

			if (this.Change != null)
			{
				this.Change(sender, e);
			}
		}





		/// <summary>
		/// Always reports support, so this control can be used for reverse associations as well as
		/// forward ones.
		/// </summary>
		bool ISpecialisedReverseAssociationEditControl.CanHandleReverseAssociation()
		{
			return true;
		}

		bool ISpecialisedReverseAssociationEditControl.IsReverseAssociation
		{
			// Must be set before child controls are created, because CreateChildControls reads it
			// to choose the resource type and the display name.
			set { this.m_isReverseAssociation = value; }
			get { return this.m_isReverseAssociation; }
		}
	}
}
