using System;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;
using Brareza.AssetContractCommon.Interfaces;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// Input/display control that enables selection of multiple instances of 
    /// the same resource type to indirectly create^delete^modify 
    /// instances of the particular association type in the ResourceManager database.
    /// 
    /// NOTE:  This control replicates the functionality of ResourceAssociationPicker
    /// before the PickerControl was used inside a style control.
    /// 
    /// NOTE: This is basically same as ResourceAssociationPicker, 
    /// but renamed to AssetSevenResourceAssociationPicker
    /// </summary>
    [
    Guid("10e97290-dec3-4eb5-bb5a-51857994f81f"),
	DefaultProperty("Text"),
	ToolboxData("<{0}:AssetSevenResourceAssociationPicker runat=server></{0}:AssetSevenResourceAssociationPicker>")
	]
    public class AssetSevenResourceAssociationPicker : CompositeControl, INamingContainer, IAssociationTypeEditControl, INamedEditControl, IPicker, ISpecialisedAssociationEditControl, ISpecialisedReverseAssociationEditControl
    {
        /// <summary>
        /// Resource string lookup keyed on the picker type, so every derived control reads the same
        /// string table.
        /// </summary>
        protected class AssetSevenResourceAssociationPickerStrings : BrarezaResourceManager
        {
            public AssetSevenResourceAssociationPickerStrings() : base(typeof(AssetSevenResourceAssociationPicker))
            {
            }
        }

        protected static readonly string PICKER_STYLE_SETTING_KEY = "COMBO_PICKER_STYLE";
        protected static readonly string PICKER_RESOURCETYPE_SETTING_KEY = "COMBO_PICKER_RESOURCETYPE";

        private static AssetSevenResourceAssociationPickerStrings m_resMgr = null;
        /// <summary>
        /// Lazily created once and shared by all instances through the static field; a race on
        /// first use only builds a second equivalent manager.
        /// </summary>
        private new AssetSevenResourceAssociationPickerStrings ResMgr
        {
            get
            {
                if (m_resMgr == null)
                {
                    m_resMgr = new AssetSevenResourceAssociationPickerStrings();
                }

                return (m_resMgr);
            }
        }
        private string m_tabName = string.Empty;

        private bool m_readOnly = true;
        private Guid m_assocTypeGuid = Guid.Empty;
        private ResourceAssociationType m_assocType = null;
        private ResourceItem m_resItem = null;
        private GuidCollection m_assocList = null;
        private AssetSevenResourcePickerCtrl m_pickerControl = new AssetSevenResourcePickerCtrl();
        private Label m_labelAssocList = new Label();
        private ListBox m_listBoxAssocList = new ListBox();
        private ImageButton m_imgBtnView = new ImageButton();
        private ImageButton m_imgBtnMod = new ImageButton();
        private ImageButton m_imgBtnDel = new ImageButton();

		private string m_AssociationLabel = null;
		private string m_AssociationLabelToolTip = null;

		private bool m_isReverseAssociation = false;

        #region Public Properties
        /// <summary>
        /// Gets or sets the Picker control used by this control.
        /// </summary>
        protected AssetSevenResourcePickerCtrl PickerCtrl
        {
            get
            {
                return (m_pickerControl);
            }
            set
            {
                m_pickerControl = value;
            }
        }
        #endregion


        #region Private Properties
        /// <summary>
        /// Gets whether the control is configured to accept single or multiple selection.
        /// </summary>
        protected bool IsSingleSelect
        {
            get
            {
				// Reverse associations always allow many items, whatever the forward type's
				// maximum; a null association type makes this throw.
				return (!IsReverseAssociation && (m_assocType.MaximumCardinality == 1));
            }
        }
        #endregion


        #region IEditControl Members
        // displayed as the label for the control
        public virtual string DisplayName
        {
            get
            {
                return (ResMgr.GetString("txtstr_ctlname"));
            }
        }
        #endregion


        #region IAssociationEditControl Members
        public bool ReadOnly
        {
            set { m_readOnly = value; }
            get { return (m_readOnly); }
        }

        // this property is described by ResourceInstanceFormEditor
        public GuidCollection AssociationsList
        {
            get
            {
                // Child controls must exist first, because the selection lives in the picker child
                // rather than in m_assocList.
                this.EnsureChildControls();

                GuidCollection resourceList = m_pickerControl.SelectedResources;
                // An empty or null picker selection yields a fresh empty collection, never null.
                if ((resourceList == null) || (resourceList.Count < 1))
                {
                    return (new GuidCollection());
                }

				// truncate any excess selections (respecting the cardinality of the association)
                if (!m_isReverseAssociation &&
					(m_assocType.MaximumCardinality > 0) && (resourceList.Count > m_assocType.MaximumCardinality))
                {
					// do bulk removal when we have to remove more than half the original entries
					if ((resourceList.Count - m_assocType.MaximumCardinality) > m_assocType.MaximumCardinality)
					{
						GuidCollection resourceCollection = new GuidCollection();
						for (int idx = 0; idx < m_assocType.MaximumCardinality; idx++)
						{
							resourceCollection.Add(resourceList[idx]);
						}
						return (resourceCollection);
					}
					else
					{
						// Otherwise trailing entries are removed in place from the picker's own
						// collection, so the picker's selection is also trimmed.
						while (resourceList.Count > m_assocType.MaximumCardinality)
						{
							resourceList.RemoveAt(resourceList.Count - 1);
						}
					}
                }

                return (resourceList);
            }
            // Only stored here; it reaches the picker when DataBind runs.
            set { m_assocList = value;}
        }

        // this property is be set by ResourceAssociationsTabFormEditor to the name of the tab page that the control is on
        public string TabName
        {
            set { m_tabName = value; }
        }

        // this property is set by ResourceAssociationsPanelFormEditor to enable control to read config-supplied config-settings
        public AssociationTypeEditControlCollection AssociationTypeEditControlCollection
        {
            set { /* do nothing */ }
        }

        public ResourceItem ResourceItem
        {
            set { m_resItem = value; }
        }

        // used (by ResourceInstanceFormEditor) if no default associations found in config files
        // for multiple default selections, use a comma-delim list of guid strings as the value in the NameValueCollection
        public NameValueCollection DefaultAssociations
        {
            set
            {
                try
                {
                    // Values are looked up first by the lower-cased type guid, then by the
                    // lower-cased type name; the guid key wins when both exist.
                    GuidCollection resourceList = new GuidCollection();

                    // try to read default based on a guid key
                    string key = m_assocType.Guid.ToString().ToLower();
                    // Get joins all values for the key with commas; splitting the result gives the
                    // separate values, which is how several defaults are given for one key.
                    string[] items = (value.Get(key) == null) ? null : value.Get(key).Split(',');
                    if ((items != null) && (items.Length > 0))
                    {
                        for (int idx = 0; idx < items.Length; idx++)
                        {
                            resourceList.Add(new Guid(items[idx]));
                        }

                        // bind list to ctrl
                        AssociationsList = resourceList;
                    }
                    else
                    {
                        // try to read default based on a name key
                        key = m_assocType.Name.ToLower();
                        items = (value.Get(key) == null) ? null : value.Get(key).Split(',');
                        if ((items != null) && (items.Length > 0))
                        {
                            for (int idx = 0; idx < items.Length; idx++)
                            {
                                resourceList.Add(new Guid(items[idx]));
                            }

                            // bind list to ctrl
                            AssociationsList = resourceList;
                        }
                    }
                }
                catch (FormatException)
                {
                    // A single malformed guid rejects the whole default list; nothing is bound.
                    throw (new BrireRenException("One or more of the supplied default values for association " + AssociationLabel + " was not a valid guid."));
                }
            }
        }

        // added to IAssociationEditControl for ResourceInstanceFormEditor
        public event System.EventHandler Change;
        #endregion


        #region IAssociationTypeEditControl Members
        public ResourceAssociationType ResourceAssociationType
        {
            get
            {
                // Resolved lazily from the guid restored out of view state, because the object
                // itself is not persisted across postbacks.
                if (m_assocType == null)
                {
                    m_assocType = Item.GetItem(m_assocTypeGuid) as ResourceAssociationType;
                }

                return (m_assocType);
            }
            set
            {
                // A null value throws here, since the guid is read before the field is set.
                m_assocTypeGuid = value.Guid;
                m_assocType = value;
            }
        }

        public bool CanHandle(ResourceAssociationType raType)
        {
            return true;
        }
        #endregion


        #region IDataClassEditControl Members
        // bug fix #18524 - new property is needed by ResourceInstanceFormEditor
        public DataClassEditControlCollection DataClassEditControlCollection
        {
            set
            {
                // do nothing
            }
        }
        #endregion

		#region ISpecialisedAssociationEditControl Members

		public string AssociationLabel
		{
			get
			{
				// Cached on first read, so changing IsReverseAssociation afterwards does not
				// change an already computed label.
				if (m_AssociationLabel == null)
				{
					// The reverse name needs the editable type; the cast throws if a reverse
					// association uses any other type.
					m_AssociationLabel = m_isReverseAssociation ? 
						((EditableResourceAssociationType)m_assocType).ReverseDisplayName
						:
						m_assocType.Name;
				}
				return m_AssociationLabel;
			}
			set
			{
				m_AssociationLabel = value;
			}
		}

		/// <summary>
		/// Gets or sets the tooltip for association label (used at run-time). 
		/// </summary>
		public string AssociationLableToolTip
		{
			get
			{
				if (m_AssociationLabelToolTip == null)
				{
					m_AssociationLabelToolTip = m_assocType.Description;
				}
				return m_AssociationLabelToolTip;
			}
			set
			{
				m_AssociationLabelToolTip = value;
			}
		}
		#endregion

	

        #region Private/Protected Methods
        protected string PICKER_RESOURCETYPE_SETTINGKEY
        {
            get
            {
                // Per-association-type key, e.g. COMBO_PICKER_RESOURCETYPE_ followed by the type
                // guid.
                return (string.Format("{0}_{1}", PICKER_RESOURCETYPE_SETTING_KEY, ResourceAssociationType.Guid));
            }
        }

        protected string PICKER_STYLE_SETTINGKEY
        {
            get
            {
                return (string.Format("{0}_{1}", PICKER_STYLE_SETTING_KEY, ResourceAssociationType.Guid));
            }
        }

        protected override void CreateChildControls()
        {
            // Clearing first lets this rebuild run more than once without duplicating children.
            this.Controls.Clear();

            base.CreateChildControls();

            // render a seperater between the filter control and the results control.
            this.Controls.Add(EditControlHelper.CreateSectionSpacer());

            // add an attribute to the control for javascript access
            this.Attributes.Add("TabName", m_tabName);

            // create the association label (required associations are flagged)
            Label labelAssoc = new Label();
            // The name is HTML-encoded but the red asterisk is raw markup, so it must stay outside
            // the encoding.
            labelAssoc.Text = this.Page.Server.HtmlEncode(AssociationLabel) +
                (((ResourceAssociationType.MinimumCardinality > 0) && !m_isReverseAssociation) ? "<font color=\"red\">&nbsp;*</font>" : string.Empty);
            labelAssoc.ToolTip = AssociationLableToolTip;
            if (string.IsNullOrEmpty(labelAssoc.ToolTip))
            {
                // The fallback tooltip is optional; lookup failures leave it empty instead of
                // breaking rendering.
                try
                {
                    labelAssoc.ToolTip = string.Format(ResMgr.GetString("fmtstr_fldlbltip"),
                        Item.GetName(m_assocType.ParentResourceType), Item.GetName(m_assocType.ChildResourceType));
                }
                catch
                {
                }
            }
            EditControlHelper.AddAssociationNameStyle(labelAssoc);

            if (!IsSingleSelect)
            {
                this.Controls.Add(EditControlHelper.CreateLiteralControlSpacer());
            }

            // create the table that will contain the entire control
            this.Controls.Add(HtmlTableHelper.CreateTable(null, 2, 0, Unit.Percentage(95.0),
                new HtmlTableRow[]{
                    // add filler row
                    EditControlHelper.CreateHtmlRowFiller(),

                    // add label row
                    HtmlTableHelper.CreateTableRow(null,
                        new HtmlTableCell[]{
                            // data label
                            HtmlTableHelper.CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.NotSet, Unit.Empty,
                                labelAssoc),

                            // create table to contain the picker and display components
                            HtmlTableHelper.CreateTableCol(null, 1, 1, HorizontalAlign.NotSet, VerticalAlign.NotSet, Unit.Empty,
                                HtmlTableHelper.CreateTable(null, 0, 0, Unit.Percentage(100), new HtmlTableRow[]{
                                    HtmlTableHelper.CreateTableRow(null,
                                        new HtmlTableCell[]{
                                            // data output
                                            HtmlTableHelper.CreateTableCol(null, 1, 1,
                                                HorizontalAlign.NotSet, VerticalAlign.NotSet,
                                                Unit.Percentage(80),
                                                new object[]{m_pickerControl, m_labelAssocList, m_listBoxAssocList}),

                                            // create edit buttons
                                            HtmlTableHelper.CreateTableCol(null, 1, 1,
                                                HorizontalAlign.NotSet, VerticalAlign.NotSet,
                                                Unit.Empty, "&nbsp;",
                                                m_imgBtnView, m_imgBtnMod, m_imgBtnDel)})}))})}));

            /* apply property set to control in ResourceInstanceFormEditor */
            m_pickerControl.ID = "ARAEC_Picker";
            // The picker stays hidden; users reach it only through the modify button's modal
            // script.
            m_pickerControl.ControlVisible = false;
            m_pickerControl.EditButtonVisible = false;

            // Reverse associations pick from the parent type, forward ones from the child type.
            m_pickerControl.PickerResourceTypes = new GuidCollection(IsReverseAssociation
				? m_assocType.ParentResourceType : m_assocType.ChildResourceType);
            m_pickerControl.SingleSelect = IsSingleSelect;

            m_pickerControl.Style.Add("display", "none");
            m_pickerControl.Change += new EventHandler(m_pickerControl_Change);
            // Per-type user settings key so saved picker preferences differ per association type.
            m_pickerControl.UserSettingsKey = ResourceAssociationType == null ? null : ResourceAssociationType.Guid.ToString();
            m_pickerControl.DataBind();

            /* initialize remaining controls */
            // initialize label used in single-value select mode (viz., reverse associations)
            m_labelAssocList.ID = "ARAEC_LabelAssocList";
            m_labelAssocList.Text = string.Empty;

            // initialize multiple-selection list box
            m_listBoxAssocList.ID = "ARAEC_ListBoxAssocList";
            m_listBoxAssocList.SelectionMode = ListSelectionMode.Multiple;
            m_listBoxAssocList.Height = Unit.Pixel(100);
            m_listBoxAssocList.Width = EditControlHelper.constStdFieldValueWidth;

            m_imgBtnView.ID = "ARAEC_ImgBtnView";
            m_imgBtnView.AlternateText = ResMgr.GetString("txtstr_viewbtn");
            m_imgBtnView.BorderStyle = BorderStyle.None;
            m_imgBtnView.BorderWidth = Unit.Pixel(0);
            m_imgBtnView.ImageAlign = ImageAlign.AbsMiddle;
            m_imgBtnView.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/mag_glass16.png";
            m_imgBtnView.ToolTip = ResMgr.GetString("txtstr_viewbtntip");
            // Overwritten below with the view script, which also returns false, so no postback
            // happens.
            m_imgBtnView.Attributes.Add("onclick", "return false;"); // preclude possibility of postback on the image button's click event

            m_imgBtnMod.ID = "ARAEC_ImgBtnMod";
            m_imgBtnMod.AlternateText = ResMgr.GetString("txtstr_modbtn");
            m_imgBtnMod.BorderStyle = BorderStyle.None;
            m_imgBtnMod.BorderWidth = Unit.Pixel(0);
            m_imgBtnMod.ImageAlign = ImageAlign.AbsMiddle;
            m_imgBtnMod.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/edit16.png";
            m_imgBtnMod.ToolTip = ResMgr.GetString("txtstr_modbtntip");

            m_imgBtnDel.ID = "ARAEC_ImgBtnDel";
            m_imgBtnDel.AlternateText = ResMgr.GetString("txtstr_delbtn");
            m_imgBtnDel.BorderStyle = BorderStyle.None;
            m_imgBtnDel.BorderWidth = Unit.Pixel(0);
            m_imgBtnDel.ImageAlign = ImageAlign.AbsMiddle;
			m_imgBtnDel.ImageUrl = "/Brareza/Images/icn20Delete.gif";
            if (IsSingleSelect)
            {
                m_imgBtnDel.ToolTip = ResMgr.GetString("txtstr_delbtntip");
            }
            else
            {
                m_imgBtnDel.ToolTip = ResMgr.GetString("txtstr_delbtntipmulti");
            }
            m_imgBtnDel.Click += new ImageClickEventHandler(m_imgBtnDel_Click);

            // The function name carries this control's ClientID, matching the script block
            // registered in OnPreRender, so several pickers on a page do not collide.
            m_listBoxAssocList.Attributes.Add("ondblclick", string.Format("return ARAEC_ViewAssociatedResource_{1}('{0}')", m_listBoxAssocList.ClientID, ClientID));
            m_imgBtnView.Attributes.Add("onclick", m_listBoxAssocList.Attributes["ondblclick"]);
            m_imgBtnMod.Attributes.Add("onclick", string.Format("{0}_OpenModal(); return false;", m_pickerControl.ClientID));
            if (! IsSingleSelect)
            {
                // In single-select mode there is no client check, so the click always posts back
                // and clears the selection.
                m_imgBtnDel.Attributes.Add("onclick", string.Format("return ARAEC_DeleteAssociatedResource_{1}('{0}')", m_listBoxAssocList.ClientID, ClientID));
            }

            this.ChildControlsCreated = true;
        }

        public override void DataBind()
        {
            this.EnsureChildControls();

            // Without an assigned list the picker keeps whatever selection it restored itself.
            if (m_assocList != null)
            {
                m_pickerControl.SelectedResources = m_assocList;
                m_pickerControl.DataBind();
            }

            base.DataBind();
        }

        /// <summary>
        /// Raises the <see cref="Control.Load"/> event at the beginning of the life cycle of the <see cref="WebControl"></see> object.
        /// </summary>
        /// <param name="e">The event data.</param>
        /// <remarks>
        /// <para>
        /// Controls use this method to perform initial processing at the beginning 
        /// of the life cycle of the control.
        /// </para>
        /// <para>
        /// This method is responsible for initializing the child control collection 
        /// by calling <see cref="WebControl.EnsureChildControls"/>.
        /// </para>
        /// </remarks>
        /// <seealso cref="Control.Load"/> 
        /// <seealso cref="Control.EnsureChildControls"/>
        /// <seealso cref="Control.CreateChildControls"/>
        protected override void OnLoad(EventArgs e)
        {
            this.EnsureChildControls();

            base.OnLoad(e);
        }

        /// <summary>
        /// Raises the <see cref="Control.PreRender"/> event and registers important javascript functions used by this control.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // display associated resources for this view
            GuidCollection guidList = this.AssociationsList;
            // Reading AssociationsList here also trims excess selections before rendering.
            bool containsResources = ((guidList != null) && (guidList.Count >= 1));

            m_labelAssocList.Text = string.Empty;
            m_listBoxAssocList.Items.Clear();

            if (!containsResources)
            {
                if (ReadOnly)
                {
                    // Read-only empty state shows plain text; editable empty state shows a link
                    // that clicks the hidden modify button.
                    m_labelAssocList.Text = this.Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selnone"));
                }
                else
                {
                    m_labelAssocList.Text = string.Format("<a href=\"#\" onclick=\"return document.getElementById('{0}').click()\"><nobr>{1}</nobr></a>",
                        m_imgBtnMod.ClientID,  /* click that button */
                        this.Page.Server.HtmlEncode(ResMgr.GetString("txtstr_selprompt")));
                }
            }
            else
            {
                string resName;
                string resUrl;
                ResourceItem resItem;

                foreach (Guid res in guidList)
                {
                    resName = string.Empty;
                    resUrl = string.Empty;

                    try
                    {
                        // show a message when we can't figure out this item's name (probably is invalid, as a result of a delete operation)
                        resItem = null;
                        // Unresolvable guids, for example items deleted since they were linked,
                        // still show with a placeholder name.
                        if (Item.TryGetItem<ResourceItem>(res, out resItem))
                        {
                            resName = resItem.Name;
                        }
                        else
                        {
                            resName = ResMgr.GetString("text_nonreadable");
                        }

                        // find a url to this item
                        resUrl = EditControlHelper.GetItemUrl(res, new Hashtable());
                    }
                    catch
                    {
                    }

                    if (string.IsNullOrEmpty(resName))
                    {
                        resName = ResMgr.GetString("txt_unnamedresource");
                    }

                    if (IsSingleSelect)
                    {
                        if (resUrl == string.Empty)
                        {
                            m_labelAssocList.Text = this.Page.Server.HtmlEncode(resName);
                        }
                        else
                        {
                            m_labelAssocList.Text = string.Format("<a href=\"{0}\" target=\"_WinViewAssocRes\">{1}</a>", 
                                resUrl, this.Page.Server.HtmlEncode(resName));
                        }

						// Single-select shows only the first resolved entry.
						break;
					}
					else
					{
                        // The value is "guid;url"; the view script splits on ';' for the url and
                        // the delete handler for the guid.
                        ListItem item = new ListItem(resName, string.Format("{0};{1}", res, resUrl));
                        m_listBoxAssocList.Items.Add(item);
                    }
                }
            }

            // set up visibility on controls
            m_labelAssocList.Visible = IsSingleSelect || (ReadOnly && !containsResources);
            m_listBoxAssocList.Visible = !m_labelAssocList.Visible;
            m_imgBtnView.Visible = (m_listBoxAssocList.Visible && containsResources);
            m_imgBtnMod.Visible = ! ReadOnly;
            m_imgBtnDel.Visible = (! ReadOnly && containsResources);

            // register client-side script for modal management
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ARAEC_ClientScript" + ClientID))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(string), "ARAEC_ClientScript" + ClientID,
                    string.Format(@"<script language=""javascript"" type=""text/javascript"">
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

					</script>",
                        (EditControlHelper.JavaScriptEncode(ResMgr.GetString("errmsg_noitemtolookup"))),  /* js encode because its a js string */
						(EditControlHelper.JavaScriptEncode(ResMgr.GetString("errmsg_invalidurl"))),	/* js encode because its a js string */
                        (EditControlHelper.JavaScriptEncode(ResMgr.GetString("errmsg_noitemtoremove"))),  /* js encode because its a js string */
                        ClientID)
                        );
            }

            base.OnPreRender(e);
        }


        private void m_pickerControl_Change(object sender, EventArgs e)
        {
            GuidCollection selectedIDs = new GuidCollection();

            // using this boolean flag mechanism to avoid adding more than one message to the validation summary
            // (because the current UI allows selection of single resource in the picker thru drop-down or
            // by navigating to the resource's node in the picker)
            Guid selfIdentifier = Guid.Empty;
            // A self-link is reported once, however many times it appears, then dropped.
            bool isSelfAssoc = false;
            if (m_resItem != null)
            {
                EditableResourceAssociationType resAssocType = m_assocType as EditableResourceAssociationType;
                // Self-association is blocked unless the type is editable and explicitly allows
                // it; otherwise selfIdentifier stays empty and matches nothing, since empty ids
                // are skipped first.
                if ((resAssocType == null) || (! resAssocType.AllowSelfAssociation))
                {
                    selfIdentifier = m_resItem.Guid;
                }
            }

            // Rebuilds the selection without empty guids, the item itself, or duplicates, keeping
            // first-seen order.
            foreach (Guid id in AssociationsList)
            {
                if (id != Guid.Empty)
                {
                    if (id == selfIdentifier)
                    {
                        isSelfAssoc = true;
                    }
                    else if (!selectedIDs.Contains(id))
                    {
                        selectedIDs.Add(id);
                    }
                }
            }

            if (isSelfAssoc)
            {
                // The warning is shown only on pages offering a status panel; elsewhere the
                // self-link is removed silently.
                ICommandButtonStatusPage statPage = this.Page as ICommandButtonStatusPage;
                if (statPage != null)
                {
                    StatusPanelControl pnlStatus = statPage.GetCommandButtonStatusControl();
                    if (pnlStatus != null)
                    {
                        pnlStatus.AddMessage(string.Format(ResMgr.GetString("errmsg_remselfassoc"), AssociationLabel),
                            StatusType.Warning);
                    }
                }
            }

			m_pickerControl.SelectedResources = selectedIDs;
			m_pickerControl.DataBind();

			if (Change != null) Change(this, e);
        }

        private void m_imgBtnDel_Click(object sender, ImageClickEventArgs e)
        {
            GuidCollection selectedIDs = new GuidCollection();

            // remove any items in the input that had been flagged by the user in the textbox
            if (!IsSingleSelect)
            {
                // Kept items are those not selected in the list box; in single-select mode the
                // result is empty, clearing the association.
                foreach (ListItem item in m_listBoxAssocList.Items)
                {
                    if (item.Selected == false)
                    {
                        // The guid is the part before ';' in the item value.
                        selectedIDs.Add(new Guid(item.Value.Split(new char[] { ';' }).GetValue(0) as string));
                    }
                }
            }

            m_pickerControl.SelectedResources = selectedIDs;
            m_pickerControl.DataBind();

            if (Change != null) Change(sender, e);
        }
        #endregion


        #region ViewState Management
        /// <summary>
        /// Saves the view-state information.
        /// </summary>
        /// <returns>An object that contains the current view state. If there is no view state associated with the control, this method returns null.</returns>
        /// <remarks>
        /// <para>
        /// The default implementation of this method stores property values and 
        /// other settings configured programmatically for the current control.
        /// </para>
        /// <para>
        /// This method implementation also accounts for view-state support in child 
        /// controls that belong to the <see cref="ControlCollection"/> of the 
        /// current control.
        /// </para>
        /// </remarks>
        protected override object SaveViewState()
        {
            // Only the type guid and reverse flag persist; the type object is re-resolved lazily
            // after load.
            this.ViewState["ResourceAssociationTypeGuid"] = m_assocTypeGuid;
            this.ViewState["IsReverseAssociation"] = m_isReverseAssociation;

            return (base.SaveViewState());
        }

        /// <summary>
        /// Loads the view-state information from a previous request.
        /// </summary>
        /// <param name="savedState">An object that represents the control state to be restored.</param>
        /// <remarks>
        /// <para>
        /// The default implementation of this method loads and restores any view 
        /// state that has been saved by <see cref="SaveViewState"/> by retrieving 
        /// the view-state information for all controls in the <see cref="ControlCollection"/>.
        /// </para>
        /// <para>
        /// The saved view state is stored as a hierarchy of <see cref="Pair"></see> 
        /// objects (the first item in the <see cref="Pair"></see> tree is always 
        /// the contents of the containing control's <see cref="ViewState"></see> 
        /// dictionary, if it contains any values). The leaf nodes are stored as 
        /// <see cref="Triplet"></see> objects, which contain view-state information 
        /// for each control in the containing control's <see cref="ControlCollection"></see>.
        /// </para>
        /// </remarks>
        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);

            // Unboxing throws if the state lacks these keys, so SaveViewState must always have
            // written them.
            m_assocTypeGuid = (Guid)this.ViewState["ResourceAssociationTypeGuid"];
            m_isReverseAssociation = (bool)this.ViewState["IsReverseAssociation"];
        }
        #endregion


		#region IPicker Members

		public GuidCollection SelectedItems
		{
			get { return m_pickerControl.SelectedResources; }
		}
		#endregion


        #region ISpecialisedReverseAssociationEditControl Members

        public bool CanHandleReverseAssociation()
        {
            return true;
        }

        public bool IsReverseAssociation
        {
            get
            {
                return m_isReverseAssociation;
            }
            set
            {
                m_isReverseAssociation = value;
            }
        }

        #endregion
    }
}
