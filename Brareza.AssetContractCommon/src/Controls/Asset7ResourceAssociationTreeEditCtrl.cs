/*
 * Renders an editor for one resource association type: a hidden tree picker holds the selected
 * resource guids, and this control shows them as a link for single-select types or as a list box
 * for multi-select types, with view, modify and delete image buttons. ResourceAssociationType must
 * be set before child controls are built, because the layout, the picker settings and the
 * cardinality checks all read it. Callers supply a selection through AssociationsList or
 * DefaultAssociations, which is stored and pushed into the picker on DataBind; reads come back
 * from the picker, trimmed to the maximum cardinality. Picker changes and delete clicks rewrite
 * the picker's selection, rebind it and raise Change; OnPreRender rebuilds the display and
 * registers per-instance client script.
 */
namespace Brareza.AssetContractCommon.Controls
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Data;
	using System.Text;
	using System.Runtime.InteropServices;

	using System.Web;
	using System.Resources;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Brareza.NS;
	using Brareza.NS.Utilities;
	using Brareza.NS.Exceptions;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.Presentation;
	using Brareza.NS.UI;
	using Brareza.NS.UI.Controls;
	using Brareza.NS.StandardItems;
	using Brareza.Resource;

	using Brareza.AssetContractCommon;
	using Brareza.AssetContractCommon.Controls;
	using Brareza.AssetContractCommon.Controls.EditControls;
	using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;

	using Brareza.Common;

	using Brareza.WebControls;
	using Brareza.AssetContractCommon.Utilities;
	using Brareza.AssetContractCommon.Controls.Pickers;

	/// <summary>
	/// summary description for Asset7ResourceAssociationTreeEditCtrl
	/// </summary>
	[Guid("EB0F6CE3-DCA0-419D-81E8-33DA0B23D766")]
	public class Asset7ResourceAssociationTreeEditCtrl : 
			CompositeControl, IAssociationTypeEditControl, INamedEditControl
	{
		#region Event Handlers

		/// <summary>
		/// Raised after a picker change or a delete click has rewritten the picker's selection; the
		/// sender passed on is the picker or the delete button.
		/// </summary>
		public event EventHandler Change;

		#endregion Event Handlers

		#region Private & Protected Member Variables And Properties

		/// <summary>
		/// Static, so every instance shares one string manager, created lazily by ResMgr.
		/// </summary>
		private static Asset7ResourceAssociationTreeEditCtrlStrings m_resMgr = null;

		private string m_tabName = string.Empty;				// tab name the control will appear on
		/// <summary>
		/// Starts true, so the modify and delete buttons stay hidden until a caller sets ReadOnly
		/// to false.
		/// </summary>
		private bool m_readOnly = true;

		private Asset7TreePickerCtrl m_pickerControl = new Asset7TreePickerCtrl();
		private Label m_labelAssocList = new Label();
		private ImageButton m_imgBtnMod = new ImageButton();		// edit browse assoc control
		private ImageButton m_imgBtnDel = new ImageButton();		// delete selected assoc
		private ImageButton m_imgBtnView = new ImageButton();		// view (only) associated resource
		private ListBox m_listBoxAssocList = new ListBox();		// list of associated

		private ResourceAssociationType m_assocType = null;

		private Brareza.Resource.ResourceItem m_resItem = null;	// current resource item
		/// <summary>
		/// Written by the AssociationsList setter and DefaultAssociations, but read only in
		/// DataBind; reading AssociationsList never returns this field.
		/// </summary>
		private GuidCollection m_assocList = null;				// current selected associations

		private Asset7ResourceAssociationTreeEditCtrlStrings ResMgr
		{
			get
			{
				if (m_resMgr == null)
					m_resMgr = new Asset7ResourceAssociationTreeEditCtrlStrings();

				return m_resMgr;
			}
		}

		/// <summary>
		/// A MaximumCardinality of exactly 1 means single select; 0 or any other value is treated
		/// as multi-select throughout.
		/// </summary>
		protected bool IsSingleSelect
		{
			get
			{
				return (m_assocType.MaximumCardinality == 1);
			}
		}

		#endregion Private & Protected Member Variables And Properties

		#region Public Properties

		#region IEditControl

		public virtual string DisplayName
		{
			get
			{
				return ResMgr.GetString("txtstr_ctlname");
			}
		}

		public bool ReadOnly
		{
			get
			{
				return m_readOnly;
			}
			set
			{
				m_readOnly = value;
			}
		}
		#endregion IEditControl

		#region IAssociationTypeEditControl


		public GuidCollection AssociationsList
		{
			get
			{
				EnsureChildControls();

				// The current selection always comes from the picker, so a value assigned through
				// the setter shows up here only after DataBind has pushed it in.
				GuidCollection guidsSelected = m_pickerControl.SelectedResources;

				if ((guidsSelected == null) || (guidsSelected.Count < 1))
					return new GuidCollection();

				// A MaximumCardinality of zero or less means no upper limit, so the selection is
				// returned untrimmed.
				if ((m_assocType.MaximumCardinality > 0) && (guidsSelected.Count > m_assocType.MaximumCardinality))
				{
					// too many guids for assoc type -- just take the first ones up to max card
					while (guidsSelected.Count > m_assocType.MaximumCardinality)
					{
						// Both branches keep the first MaximumCardinality guids. With a maximum of
						// 2 and 7 selected, the excess of 5 exceeds 2, so a new collection of the
						// first 2 is returned; with a maximum of 3 and 5 selected, the excess of 2
						// does not, so the last item is removed twice.
						if ((guidsSelected.Count - m_assocType.MaximumCardinality) > m_assocType.MaximumCardinality)
						{
							GuidCollection guidsToKeep = new GuidCollection();
							for (int i = 0; i < m_assocType.MaximumCardinality; i++)
								guidsToKeep.Add(guidsSelected[i]);

							return guidsToKeep;
						}

						guidsSelected.RemoveAt(guidsSelected.Count - 1);
					}
				}

				return guidsSelected;
			}
			set
			{
				// Only stored; it reaches the picker in DataBind.
				m_assocList = value;
			}
		}

		public string TabName
		{
			set
			{
				m_tabName = value;
			}
		}

		public AssociationTypeEditControlCollection AssociationTypeEditControlCollection
		{
			set
			{
				// NOP
			}
		}

		public Brareza.Resource.ResourceItem ResourceItem
		{
			set
			{
				m_resItem = value;
			}
		}

		private bool m_showLabel = true;
		public bool ShowLabel
		{
			get
			{
				return m_showLabel;
			}
			set
			{
				m_showLabel = value;
			}
		}

		private bool m_showSectionSpacer = true;
		public bool ShowSectionSpacer
		{
			get
			{
				return m_showSectionSpacer;
			}
			set
			{
				m_showSectionSpacer = value;
			}
		}

		public string DialogOpenScriptFunctionName
		{
			get
			{
				// Building the child controls first places the picker in the control tree before
				// its ClientID is read.
				EnsureChildControls();

				return GetDialogOpenScriptFunctionName();
			}
		}

		private string GetDialogOpenScriptFunctionName()
		{
			// The modify button's onclick calls this same name, built from the picker's ClientID.
			return string.Format("{0}_OpenModal", m_pickerControl.ClientID);
		}

		public NameValueCollection DefaultAssociations
		{
			set
			{
				try
				{
					GuidCollection guidDefaults = new GuidCollection();

					// The first lookup key is the association type's guid in lower-case text; the
					// name is tried only when that key is absent.
					string sQuery = m_assocType.Guid.ToString().ToLower();
					// The value is a comma-separated list of guids; for example "g1,g2" becomes
					// two entries, and the first key found wins.
					string[] sDefaults = (value.Get(sQuery) == null) ? null : value.Get(sQuery).Split(',');
					if (sDefaults != null)
					{
						if (sDefaults.Length > 0)
						{
							for (int i = 0; i < sDefaults.Length; i++)
							{
								guidDefaults.Add(new Guid(sDefaults[i]));
							}
							// The setter only stores the list, so the defaults show in the picker
							// after DataBind.
							AssociationsList = guidDefaults;
							return;	
						}
					}

					// Reached only when no value exists under the guid key; if neither key is
					// present, nothing is assigned and any earlier selection stays.
					sQuery = m_assocType.Name.ToLower();
					sDefaults = (value.Get(sQuery) == null) ? null : value.Get(sQuery).Split(',');

					if (sDefaults != null)
					{
						if (sDefaults.Length > 0)
						{
							for (int i = 0; i < sDefaults.Length; i++)
							{
								guidDefaults.Add(new Guid(sDefaults[i]));
							}
							AssociationsList = guidDefaults;
							return;	
						}
					}
				}
				catch(FormatException)
				{
					// Any entry that fails to parse as a guid is reported with the association's
					// name instead of the bare FormatException.
					throw new BrireRenException("One or more of the supplied default values for " + 
						"association " + m_assocType.Name +	" was not a valid guid.");
				}
			}
		}

		#endregion IAssociationTypeEditControl

		#region INamedEditControl

		public ResourceAssociationType ResourceAssociationType
		{
			get
			{
				return m_assocType;
			}
			set
			{
				m_assocType = value;
			}
		}

		protected string TREEPICKER_STYLE_SETTINGKEY
		{
			get
			{
				// Suffixing the setting keys with the association type guid gives each association
				// type its own picker style and last-selected setting.
				return String.Format("{0}_{1}", PickerUtilities.TREEPICKER_STYLE_SETTING_KEY, m_assocType.Guid);
			}
		}

		protected string TREEPICKER_LASTSELECTED_SETTINGKEY
		{
			get
			{
				return String.Format("{0}_{1}", PickerUtilities.TREEPICKER_LASTSELECTED_SETTING_KEY, m_assocType.Guid);
			}
		}


		#endregion INamedEditControl

		public DataClassEditControlCollection DataClassEditControlCollection
		{
			set
			{
				// NOP
			}
		}

		#endregion Public Properties

		#region CompositeControl overridables

		protected override void CreateChildControls()
		{
			// Clearing first lets the control tree be rebuilt without duplicating children.
			Controls.Clear();
			base.CreateChildControls();

			Attributes.Add("TabName", m_tabName);

			// add space before start of association controls, if desired
			if (ShowSectionSpacer)
			{
				Controls.Add(EditControlHelper.CreateSectionSpacer());
			}

			//-- create list of fields to show on top row --
			Label lblAssocName = new Label();
			ArrayList colArrayTop = new ArrayList();

			if (m_showLabel)
			{
				// add asoc name label

				lblAssocName.Text = Page.Server.HtmlEncode(m_assocType.Name) + 
					((ResourceAssociationType.MinimumCardinality > 0) ? "<font color=\"red\">&nbsp;*</font>" : string.Empty);

				lblAssocName.ToolTip = m_assocType.Description;
				if ((lblAssocName.ToolTip == null) || (lblAssocName.ToolTip == string.Empty))
				{
					try
					{
						// When the type has no description, the tooltip is built from the parent
						// and child resource type names; any failure there is swallowed and the
						// tooltip stays empty.
						lblAssocName.ToolTip = string.Format(ResMgr.GetString("fmtstr_fldlbltip"),
							Brareza.NS.ItemManagement.Item.GetName(m_assocType.ParentResourceType), 
							Brareza.NS.ItemManagement.Item.GetName(m_assocType.ChildResourceType));
					}
					catch
					{
					}
				}

				Brareza.AssetContractCommon.Controls.EditControls.EditControlHelper.AddAssociationNameStyle(lblAssocName);

				colArrayTop.Add(HtmlTableHelper.CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.NotSet, Unit.Empty,
					new Control[] { lblAssocName }));
			}

			// Any maximum other than 1, including 0 for unlimited, gets the extra spacer.
			if (m_assocType.MaximumCardinality != 1)
			{
				// add spacer for multi-select associations
				Controls.Add(EditControlHelper.CreateLiteralControlSpacer());
			}

			// add association-bar
			colArrayTop.Add(HtmlTableHelper.CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.NotSet, Unit.Empty,
				HtmlTableHelper.CreateTable(null, 0, 0, new Unit(100, UnitType.Percentage),
				HtmlTableHelper.CreateTableRow(null, 
					HtmlTableHelper.CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.NotSet, new Unit(80, UnitType.Percentage),
						m_pickerControl, m_labelAssocList, m_listBoxAssocList),
					HtmlTableHelper.CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.NotSet, Unit.Empty, "&nbsp;",
						m_imgBtnView, m_imgBtnMod, m_imgBtnDel))
				)));

			#region add association-bar

			// add association-selector
			Controls.Add(
				HtmlTableHelper.CreateTable(null, 2, 0, new Unit(95, UnitType.Percentage),
					EditControlHelper.CreateHtmlRowFiller((m_showLabel ? true : false)),		// add to remove indent on editor-side
					HtmlTableHelper.CreateTableRow(null, (HtmlTableCell[])colArrayTop.ToArray( typeof(HtmlTableCell) ))
				));
			#endregion add association-bar

			// configure tree picker; use setting keys based on the association type
			m_pickerControl.ID = "ARAEC_Picker";
			// The picker is hidden both by its own flag and by display:none; selection happens
			// through the dialog the modify button opens.
			m_pickerControl.ControlVisible = false;
			m_pickerControl.EditButtonVisible = false;
			m_pickerControl.ResourceTypeGuid = m_assocType.ChildResourceType;
			m_pickerControl.SingleSelect = IsSingleSelect;
			m_pickerControl.Style.Add("display", "none");
			m_pickerControl.TreePickerStyleSettingKey = TREEPICKER_STYLE_SETTINGKEY;
			m_pickerControl.LastSelectedSettingsKey = TREEPICKER_LASTSELECTED_SETTINGKEY;
			// Subscribed on every rebuild, so changes made in the picker dialog reach
			// m_pickerControl_Change.
			m_pickerControl.Change += new EventHandler(m_pickerControl_Change);

			// label to display single "selected" assoc if SingleSelect
			m_labelAssocList.ID = "ARAEC_LabelAssocList";
			m_labelAssocList.Text = string.Empty;

			// listbox to display selected assocs if !SingleSelect
			m_listBoxAssocList.ID = "ARAEC_ListBoxAssocList";
			m_listBoxAssocList.SelectionMode = ListSelectionMode.Multiple;
			m_listBoxAssocList.Height = Unit.Pixel(100);
			m_listBoxAssocList.Width = EditControlHelper.constStdFieldValueWidth;

			// view
			m_imgBtnView.ID = "ARAEC_ImgBtnView";
			m_imgBtnView.AlternateText = ResMgr.GetString("txtstr_viewbtn");
			m_imgBtnView.BorderStyle = BorderStyle.None;
			m_imgBtnView.BorderWidth = Unit.Pixel(0);
			m_imgBtnView.ImageAlign = ImageAlign.AbsMiddle;
			m_imgBtnView.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/mag_glass16.png";
			m_imgBtnView.ToolTip = ResMgr.GetString("txtstr_viewbtntip");
			m_imgBtnView.Attributes.Add("onclick", "return false;");

			// modify
			m_imgBtnMod.ID = "ARAEC_ImgBtnMod";
			m_imgBtnMod.AlternateText = ResMgr.GetString("txtstr_modbtn");
			m_imgBtnMod.BorderStyle = BorderStyle.None;
			m_imgBtnMod.BorderWidth = Unit.Pixel(0);
			m_imgBtnMod.ImageAlign = ImageAlign.AbsMiddle;
			m_imgBtnMod.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png";
			m_imgBtnMod.ToolTip = ResMgr.GetString("txtstr_modbtntip");

			// delete
			m_imgBtnDel.ID = "ARAEC_ImgBtnDel";
			m_imgBtnDel.AlternateText = ResMgr.GetString("txtstr_delbtn");
			m_imgBtnDel.BorderStyle = BorderStyle.None;
			m_imgBtnDel.BorderWidth = Unit.Pixel(0);
			m_imgBtnDel.ImageAlign = ImageAlign.AbsMiddle;
			m_imgBtnDel.ImageUrl = "/Brareza/Images/icn20Delete.gif";
			if (m_assocType.MaximumCardinality == 1)
				m_imgBtnDel.ToolTip = ResMgr.GetString("txtstr_delbtntip");
			else
				m_imgBtnDel.ToolTip = ResMgr.GetString("txtstr_delbtntipmulti");
			m_imgBtnDel.Click += new ImageClickEventHandler(m_imgBtnDel_Click);


			// add tree picker "expand" button to tree picker's "Pick" event;
			// unfortunately, this has to be done at runtime using js, not asp.net, baby.
			m_imgBtnMod.Attributes.Add("onclick", string.Format("{0}(); return false;", GetDialogOpenScriptFunctionName()));
			
			// attach browse-single-associated-resource js code
			m_listBoxAssocList.Attributes.Add("ondblclick", string.Format("return ARAEC_ViewAssociatedResource_{1}('{0}')",
				m_listBoxAssocList.ClientID, this.ClientID));
			// The view button reuses the list box's double-click script, so both open the selected
			// item's URL through ARAEC_ViewAssociatedResource_ with this control's ClientID.
			m_imgBtnView.Attributes.Add("onclick", m_listBoxAssocList.Attributes["ondblclick"]);

			#region add expand/modify attr to modify button onclick

			// add the image button's "onclick" expand-tree script to run at runtime after everything's constructed

			m_imgBtnMod.Attributes.Add("onclick", string.Format("{0}_OpenModal(); return false;", m_pickerControl.ClientID));
			#endregion add expand/modify attr to modify button onclick

			#region add expand/modify attr to delete button onclick
			// attach
			if (!IsSingleSelect)
			{
				// In multi-select the client check returns false, and so blocks the postback, when
				// no list item is selected; in single select no check is attached and the click
				// always posts back and clears the association.
				m_imgBtnDel.Attributes.Add("onclick", string.Format("return ARAEC_DeleteAssociatedResource_{1}('{0}')",
				m_listBoxAssocList.ClientID, this.ClientID));
			}
			#endregion add expand/modify attr to delete button onclick

			// Marks the tree as built so later EnsureChildControls calls do not run this method
			// again.
			ChildControlsCreated = true;
		}

		public override void DataBind()
		{
			EnsureChildControls();
			

			// set the picker's selected resources
			if(m_assocList != null)
			{
		
				// A null m_assocList leaves the picker's own selection as it was.
				m_pickerControl.SelectedResources = m_assocList;
			}

			m_pickerControl.DataBind();

			base.DataBind();
		}

		protected override void OnLoad( EventArgs e )
		{
			// Building the children during load means the picker and the delete button exist
			// before their Change and Click events are raised.
			EnsureChildControls();

			base.OnLoad(e);
		}

		protected override void OnPreRender( EventArgs e )
		{
			// Read through AssociationsList, so the display already reflects the
			// maximum-cardinality trim.
			GuidCollection guidsSelected = AssociationsList;
			bool fNoAssocs = (guidsSelected == null) || (guidsSelected.Count < 1);

			// populate UI with assoc list
			m_labelAssocList.Text = string.Empty;
			m_listBoxAssocList.Items.Clear();
			if (fNoAssocs)
			{
				// empty assoc
				if (ReadOnly)
				{
					m_labelAssocList.Text = Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selnone"));
				}
				else
				{
					// When the control is editable and nothing is selected, the prompt link clicks
					// the modify button by its ClientID, which opens the picker dialog.
					m_labelAssocList.Text = string.Format("<a href=\"#\" onclick=\"return document.getElementById('{0}').click()\"><nobr>{1}</nobr></a>",
						m_imgBtnMod.ClientID, Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selprompt")));
				}
			}
			else
			{
				// non-empty assoc

				foreach(Guid curGuid in guidsSelected)
				{
					string sName = string.Empty;
					string sUrl = string.Empty;
					try
					{
						// A failed name or URL lookup is swallowed, leaving an empty name or URL
						// for that guid.
						sName = Brareza.NS.ItemManagement.Item.GetName(curGuid);
						sUrl = EditControlHelper.GetItemUrl(curGuid, new Hashtable());
					}
					catch { }

					if (IsSingleSelect)
					{
						// for single select assoc, render as HTML (not listbox)
						if (sUrl == string.Empty)
							m_labelAssocList.Text = Page.Server.HtmlEncode(sName);
						else
							m_labelAssocList.Text = string.Format("<a href=\"{0}\" target=\"_WinViewAssocRes\">{1}</a>",
								sUrl, Page.Server.HtmlEncode(sName));
						// Single select shows only the first guid, even if the picker holds more.
						break;
					}

					// for multi select, render as listbox
					ListItem lstItem = new ListItem(sName, string.Format("{0};{1}", curGuid, sUrl));
					// Each item value is "guid;url"; the client view script takes the part after
					// the semicolon and the delete handler takes the part before it.
					m_listBoxAssocList.Items.Add(lstItem);
				}
			}

			// set visibility: single assoc is label or readonly; multi is (listbox && view btn)
			m_labelAssocList.Visible = IsSingleSelect ||
				(ReadOnly && fNoAssocs);

			// Label and list box are never shown together: the label is used for single select or
			// for a read-only empty selection, and the list box otherwise.
			m_listBoxAssocList.Visible = !m_labelAssocList.Visible;
			m_imgBtnView.Visible = m_listBoxAssocList.Visible && !fNoAssocs;

			// mod btn
			m_imgBtnMod.Visible = !ReadOnly;

			// del btn visible if editing and there are selected associations
			m_imgBtnDel.Visible = !ReadOnly && !fNoAssocs;

			// register client-side script to open info window and delete multi-associated resource
			if (!Page.ClientScript.IsClientScriptBlockRegistered("ARAEC_ClientScript" + this.ClientID))
			{
                // The script block is registered once per ClientID, and its function names carry
                // the ClientID, so several instances on one page do not clash. Doubled braces are
                // literal braces for string.Format; {0} to {2} are the JavaScript-encoded messages
                // and {3} is the ClientID.
                Page.ClientScript.RegisterClientScriptBlock(typeof(string), "ARAEC_ClientScript" + this.ClientID, string.Format(@"<script language=""javascript"" type=""text/javascript"">

					function ARAEC_ViewAssociatedResource_{3}(vListBoxCtlId)
					{{
						var oCtl = document.getElementById(vListBoxCtlId);
						if (oCtl == null)
							return false;

						var sNoSelMsg = ""{0}"";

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
						if ((sVal == null) || (sVal == """"))
						{{
							alert(sNoSelMsg);
							return false;
						}}

						var sUrl = null;
						try {{ sUrl = sVal.split("";"")[1]; }} catch(e) {{}}
						if ((sUrl == null) || (sUrl == """"))
						{{
							alert(""{1}"");
							return false;
						}}

						var oWin = window.open(sUrl, ""_WinAssocRes"");
						oWin.focus();

						return false;	// no postback!
					}}

					function ARAEC_DeleteAssociatedResource_{3}(vListBoxCtlId)
					{{
						var oCtl = document.getElementById(vListBoxCtlId);
						if (oCtl == null)
							return false;

						if ((oCtl.options == null) || (oCtl.selectedIndex == null) || (oCtl.selectedIndex < 0))
						{{
							alert(""{2}"");
							return false;
						}}

						return true;
					}}

				</script>" ,
					EditControlHelper.JavaScriptEncode(ResMgr.GetString("errmsg_noitemtolookup")),
					EditControlHelper.JavaScriptEncode(ResMgr.GetString("errmsg_invalidurl")),
					EditControlHelper.JavaScriptEncode(ResMgr.GetString("errmsg_noitemtoremove")),
					this.ClientID
				));
			}

			// Called last, after the visibility and text of every child have been set.
			base.OnPreRender(e);
		}

		#endregion CompositeControl overridables

		#region Event handlers

		private void m_pickerControl_Change(object sender, EventArgs e)
		{
			// on change, ensure that a resource can't be associated with itself
			// unless the association type allows it

			// get all selected guids except the current resource item
			GuidCollection guidsSelected = new GuidCollection();
			// Stays Guid.Empty when there is no resource item or the type allows self association;
			// empty guids are skipped below, so in that case nothing is filtered.
			Guid guidResItem = Guid.Empty;
			bool fSelfAssoc = false;

			if (m_resItem != null)
			{
				if (!(m_assocType is EditableResourceAssociationType)
						|| !(m_assocType as EditableResourceAssociationType).AllowSelfAssociation)
				{
					guidResItem = m_resItem.Guid;
				}
			}

			// Reading AssociationsList also trims the selection to the maximum cardinality. For
			// example, with resource X and selection [X, A], X is dropped, A is kept and a warning
			// is added.
			foreach (Guid curAssoc in AssociationsList)
			{
				if (curAssoc != Guid.Empty)
				{
					if (curAssoc == guidResItem)
						fSelfAssoc = true;
					else
						guidsSelected.Add(curAssoc);
				}
			}

			if (fSelfAssoc)
			{
				ICommandButtonStatusPage statusPage = this.Page as ICommandButtonStatusPage;
				// The warning appears only if the page implements ICommandButtonStatusPage and
				// returns a status control; otherwise X is still removed without notice.
				if (statusPage != null)
				{
					Brareza.WebControls.StatusPanelControl statusControl = statusPage.GetCommandButtonStatusControl();
					if (statusControl !=null)
					{
						statusControl.AddMessage(
							string.Format(ResMgr.GetString("errmsg_remselfassoc"), m_assocType.Name),
								StatusType.Warning);
					}
				}
			}

			// The filtered list replaces the picker's selection and is rebound before Change is
			// raised, so handlers see the cleaned result.
			m_pickerControl.SelectedResources = guidsSelected;
			m_pickerControl.DataBind();

			if (Change != null)
				Change(sender, e);
		}

		private void m_imgBtnDel_Click(object sender, ImageClickEventArgs e)
		{
			// delete all selected: make new guidcollection of guids to keep, and push to selector
			GuidCollection guidsKeep = new GuidCollection();
			// In single select guidsKeep stays empty, so the delete clears the association.
			if (!IsSingleSelect)
			{
				foreach (ListItem li in m_listBoxAssocList.Items)
				{
					if (!li.Selected)
					{
						// Keeps the guid part of each unselected item; with items A, B and C and
						// only B selected, the picker is left with A and C.
						guidsKeep.Add(new Guid(li.Value.Split(new Char[] { ';' }).GetValue(0) as string));
					}
				}
			}

			m_pickerControl.SelectedResources = guidsKeep;
			m_pickerControl.DataBind();

			if (Change != null)
				Change(sender, e);
		}

		#endregion Event handlers

		#region Localized string helper class

		protected class Asset7ResourceAssociationTreeEditCtrlStrings : BrarezaResourceManager 
		{ 
			/// <summary>
			/// Strings are looked up by this control's type.
			/// </summary>
			public Asset7ResourceAssociationTreeEditCtrlStrings() : base(typeof(Asset7ResourceAssociationTreeEditCtrl)) {} 
		}

		#endregion
	}
}
