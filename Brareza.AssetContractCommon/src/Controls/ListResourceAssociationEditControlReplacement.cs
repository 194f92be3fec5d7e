using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TD = System.ComponentModel.DesignerCategoryAttribute;
using TDV = System.ComponentModel.DesignerSerializationVisibility;

using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;
using Brareza.AssetContractCommon.DataAccessLayer;

namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// This is an edit control for resource association. It generates a list that contains
    /// all resources of the type specified in the AssociationType property, and only
    /// resources from that list will be associable. The control behaves differently depending
    /// on the maximum cardinality as follows:
    /// 1) If the maximum cardinality is equal to 1, a drop down list will be generated
    /// 2) If the maximum cardinality is more than 1, a list box including buttons to look up
    /// and remove resources will be generated
    /// </summary>
    [Guid("8D148C22-F16A-4da8-8E6D-9EB75DF84536")]
    public class ListResourceAssociationEditControlReplacement : Panel, IAssociationTypeEditControl, INamedEditControl, INamingContainer
    {
        private string m_tabName = "";
        private Resource.ResourceAssociationType m_associationType;
        private bool m_bReadOnly;
        private GuidCollection m_associationsList = new GuidCollection();
        protected Resource.ResourceItem m_resourceItem;

        private ListResourceAssociationEditControlReplacementStrings rm = new ListResourceAssociationEditControlReplacementStrings();

        // Controls:
        private Label m_lblAssocName;    // Displays the resource name in readonly mode
        private DropDownList m_RaDropDownList;
        private ListBox m_RaListBox;
        private ListBox m_RaSelectionList;
        private Panel m_promptListPanel;
        private ImageButton m_RaImageButtonLookUp;
        private ImageButton m_RaImageButtonDelete;
        private HtmlInputHidden m_RaHiddenList;


        /// <summary>
        /// Determines which listcontrol's to use
        /// </summary>
        protected ListControl ListControl
        {
            get
            {
                // A maximum cardinality of 1 or less selects the drop-down, but -1 is excluded so
                // that it takes the list box path; for example 1 or 0 gives the drop-down, while
                // -1 or 5 gives the selection list.
                if (this.m_associationType.MaximumCardinality <= 1 && this.m_associationType.MaximumCardinality != -1)
                    return this.m_RaDropDownList;

                return this.m_RaSelectionList;
            }
        }
        protected void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Provide the client with notifications of changes to our data
            if (this.Change != null)
                this.Change(sender, e);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // On postback the visible list box is rebuilt from the hidden field, because items
            // added or removed by client script are not carried in view state. The drop-down needs
            // no rebuild since its selection posts back normally.
            if (Page.IsPostBack && ListControl != m_RaDropDownList)
            {
                // The hidden field holds GUID strings joined by ';' with a trailing ';', for
                // example "a;b;", so the split yields an empty last entry that is skipped below.
                string writeBack = m_RaHiddenList.Value;

                m_RaListBox.Items.Clear();
                foreach (string stg in writeBack.Split(';'))
                {
                    if (!string.IsNullOrEmpty(stg))
                    {
                        try
                        {
                            // Create a Guid from the string, otherwise our app will crash later.
                            // (or here)
                            Guid guid = new Guid(stg);
                            // The entry is resolved against the selection list so the rebuilt item
                            // gets its display name; the lookup relies on that list having been
                            // populated at this point in the life cycle.
                            ListItem item = ListControl.Items.FindByValue(guid.ToString());
                            if (item != null)
                                m_RaListBox.Items.Add(new ListItem(item.Text, item.Value));
                        }
                        catch (FormatException)
                        {
                            // Do Nothing, someone tried type in a guid.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the data to the appropriate controls.
        /// </summary>
        public override void DataBind()
        {
            // Child controls must exist before any visibility or list state is set, since DataBind
            // can run before CreateChildControls would otherwise be called.
            EnsureChildControls();

            if (m_bReadOnly)
            {
                toggleReadonlyControlVisiblity(true);
                // Populate the resource name in the association list label
                if (m_associationsList.Count > 0)
                {
                    // In read-only mode only the first association's name is shown; with two or
                    // more, "..." is appended to signal that there are more.
                    m_lblAssocName.Text = Item.GetName(m_associationsList[0]);
                }
                if (m_associationsList.Count > 1)
                {
                    m_lblAssocName.Text += "...";
                }
            }
            else
            {
                toggleReadonlyControlVisiblity(false);
                // Need to set up visibilites for multi- versus single-select
                m_RaListBox.Visible = (m_RaSelectionList == this.ListControl);
                m_RaImageButtonLookUp.Visible = (m_RaSelectionList == this.ListControl);
                m_RaImageButtonDelete.Visible = (m_RaSelectionList == this.ListControl);
                m_RaDropDownList.Visible = (m_RaDropDownList == this.ListControl);

                // Refresh the list on every call to DataBind re: default resources
                // may have changed:
                PopulateList(ListControl);

                if (ListControl == m_RaDropDownList)
                {
                    // Clearing the selection first means only GUIDs present in the association
                    // list end up selected, and ones no longer offered are simply ignored.
                    ListControl.SelectedIndex = -1;
                    foreach (Guid g in m_associationsList)
                    {
                        ListItem i = ListControl.Items.FindByValue(g.ToString());
                        if (i != null)
                        {
                            i.Selected = true;
                        }
                    }
                }
                else
                {
                    // Iterate through the Available Items and add to the list
                    // box anything that's in the current assetcontent's list.
                    foreach (Guid g in m_associationsList)
                    {
                        // Get the item from the list.
                        ListItem currentRaSelectionItem = ListControl.Items.FindByValue(g.ToString());
                        // Add it to the selection box.
                        if (currentRaSelectionItem != null)
                            m_RaListBox.Items.Add(currentRaSelectionItem);
                        // Add it to the hidden list that keeps track post back.
                        m_RaHiddenList.Value += g.ToString() + ";";
                    }
                }
            }
            // The base DataBind is called last so that child bindings see the lists already
            // populated.
            base.DataBind();
        }

        /// <summary>
        /// Called when new values need to get added to the listcontrol
        /// Allows for override so that sorting can be 'tweaked'
        /// </summary>
        /// <param name="listControl"> The list control to add items to.</param>
        protected virtual void PopulateList(ListControl listControl)
        {
            // Self-association is allowed only when the type is an EditableResourceAssociationType
            // with the flag set; every other type excludes the edited resource from its own
            // candidate list.
            bool allowSelfAssociation = m_associationType is EditableResourceAssociationType && ((EditableResourceAssociationType)m_associationType).AllowSelfAssociation;
            // Names are fetched for the current UI culture, so the list text follows the request's
            // language.
            TypedRecordset<ResourceItemRow> rs = CommonDAL.Instance.spCMDB_GetLocalisedResourceItemNamesByType(m_associationType.ChildResourceType, System.Threading.Thread.CurrentThread.CurrentUICulture.Name);

            // Using the resulting recordset populate the dropdown
            foreach (ResourceItemRow resItemRow in rs)
            {
                // A null resource item means nothing is being edited yet, so every row is offered.
                if (allowSelfAssociation || m_resourceItem == null || ((Item)m_resourceItem).Guid != resItemRow.Guid)
                {
                    ListItem i = new ListItem(resItemRow.Name, resItemRow.Guid.ToString());
                    listControl.Items.Add(i);
                }
            }
        }

        protected override void CreateChildControls()
        {
            // Clearing first keeps a repeated call from adding a second set of children.
            Controls.Clear();

            base.CreateChildControls();

            Width = Unit.Percentage(100);
            HtmlTable table = new HtmlTable();
            Controls.Add(table);

            table.Controls.Add(EditControlHelper.CreateHtmlRowFiller());
            //////////////////////////////////////////////////////////////////// 
            // Begin the Name column
            //
            HtmlTableRow row = new HtmlTableRow();
            row.VAlign = "top";
            table.Rows.Add(row);

            HtmlTableCell cell = new HtmlTableCell();
            row.Cells.Add(cell);

            Label nameLabel = new Label();
            nameLabel.Text = m_associationType.Name;
            nameLabel.ToolTip = m_associationType.Description;
            cell.Controls.Add(nameLabel);

            EditControlHelper.AddAssociationNameStyle(nameLabel);

            //////////////////////////////////////////////////////////////////// 
            // Value column
            // Note: An extra <table> tag is necessary in order to align the 
            // ListBox and the Image Button vertically, since they are long.
            //
            cell = new HtmlTableCell();
            row.Cells.Add(cell);
            cell.Align = "left";
            cell.VAlign = "top";

            // Add a new table within a table to align the widgets.
            HtmlTable innerTable = new HtmlTable();
            innerTable.Width = "90%";
            cell.Controls.Add(innerTable);
            HtmlTableRow innerRow = new HtmlTableRow();
            innerTable.Rows.Add(innerRow);
            HtmlTableCell innerCell = new HtmlTableCell();
            innerCell.Width = "80%";

            //
            // Create a label to use in readonly mode
            //
            m_lblAssocName = new Label();
            m_lblAssocName.ID = "RAEC_Label";
            m_lblAssocName.ToolTip = m_associationType.Description;
            innerCell.Controls.Add(m_lblAssocName);

            //
            // Create a single-select drop down list
            //
            m_RaDropDownList = new DropDownList();
            m_RaDropDownList.ID = "ddlRaDropDownList";
            // attributeChange() is expected from the page's script and fires on every client-side
            // change.
            m_RaDropDownList.Attributes.Add("onchange", "attributeChange();");
            m_RaDropDownList.SelectedIndexChanged += new EventHandler(List_SelectedIndexChanged);
            innerCell.Controls.Add(m_RaDropDownList);


            //
            // Create a ListBox for multi-select lists
            //
            m_RaListBox = new ListBox();
            m_RaListBox.ID = "ddlRaListBox";
            m_RaListBox.Width = Unit.Percentage(80);
            m_RaListBox.Attributes.Add("onchange", "attributeChange();");
            m_RaListBox.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Multiple;
            m_RaListBox.SelectedIndexChanged += new EventHandler(List_SelectedIndexChanged);

            innerCell.Controls.Add(m_RaListBox);


            // Create a hidden field to save the list:
            m_RaHiddenList = new HtmlInputHidden();
            // The hidden field is added to the panel itself rather than the inner cell, so it is
            // still posted when the cell's widgets are hidden.
            m_RaHiddenList.ID = "LRAEC_HiddenAssociationsList";
            Controls.Add(m_RaHiddenList);

            // Create a panel to contain the PromptListBox:
            m_promptListPanel = new Panel();
            m_promptListPanel.ID = "TBAC_DroplistDiv";
            // The prompt panel floats and starts hidden, and is shown only by the look-up button's
            // script.
            m_promptListPanel.Style.Add("position", "absolute");
            m_promptListPanel.Style.Add("display", "none");
            innerCell.Controls.Add(m_promptListPanel);

            // Create the list box for the drop-down.
            m_RaSelectionList = new ListBox();
            // Set the height to a user-friendly size:
            m_RaSelectionList.Height = Unit.Pixel(100);
            //'Style' formatting will take precedence over fixed list box width.
            m_RaSelectionList.Style.Add("background-color", "lightyellow");
            m_RaSelectionList.Style.Add("display", "block");
            m_RaSelectionList.ID = "TBAC_DropList";
            m_RaSelectionList.SelectedIndex = -1;
            m_promptListPanel.Controls.Add(m_RaSelectionList);
            // The cell is attached only after the selection list is added, yet ClientIDs below
            // still resolve because the naming container is this control.
            innerRow.Cells.Add(innerCell);

            // Add event handlers to hide the list.
            m_RaSelectionList.Attributes.Add("onclick", "selectListBoxPromptItem('" + m_RaListBox.ClientID + "','" + m_promptListPanel.ClientID + "', '" + rm.ERRMSG_DUPLICATEITEM + "');updateHiddenList('" + m_RaListBox.ClientID + "', '" + m_RaHiddenList.ClientID + "');return false;");
            m_RaSelectionList.Attributes.Add("onblur", "hidePromptListBox('" + m_promptListPanel.ClientID + "')");

            // Create buttons.
            innerCell = new HtmlTableCell();
            innerCell.Width = "20%";
            innerRow.Cells.Add(innerCell);
            innerCell.Align = "left";
            innerCell.VAlign = "top";

            // Create a button to lookup new selection.
            m_RaImageButtonLookUp = new ImageButton();
            m_RaImageButtonLookUp.ToolTip = rm.TXTSTR_LOOKUPTIP;
            m_RaImageButtonLookUp.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/mag_glass16.png";

            // Show drop-down list to allow new selection to be made.
            m_RaImageButtonLookUp.Attributes.Add("onclick", "setListBoxPosition('" + m_promptListPanel.ClientID + "','" + m_RaSelectionList.ClientID + "','" + m_RaListBox.ClientID + "');showPromptListBox('" + m_promptListPanel.ClientID + "', '" + m_RaSelectionList.ClientID + "');return false;");
            innerCell.Controls.Add(m_RaImageButtonLookUp);

            m_RaImageButtonDelete = new ImageButton();
            m_RaImageButtonDelete.ToolTip = rm.TXTSTR_DELBTNTIP;
            m_RaImageButtonDelete.ImageUrl = "/Brareza/Images/icn20Delete.gif";
            m_RaImageButtonDelete.ID = "DelBtn";
            // The chain stops posting back, and the hidden field is refreshed after a delete so
            // that the server-side rebuild in OnLoad sees the removal.
            m_RaImageButtonDelete.Attributes.Add("onclick", "LRAEC_DeleteAssociatedResource('" + m_RaListBox.ClientID + "');deleteListBoxItem('" + m_RaListBox.ClientID + "');updateHiddenList('" + m_RaListBox.ClientID + "', '" + m_RaHiddenList.ClientID + "');return false;");
            innerCell.Controls.Add(m_RaImageButtonDelete);

            // Setting the flag here stops EnsureChildControls from calling this method again.
            ChildControlsCreated = true;
        }

        /// <summary>
        /// Controls which elements are visible based on whether or not readonly is true.
        /// </summary>
        protected void toggleReadonlyControlVisiblity(bool readOnly)
        {
            m_lblAssocName.Visible = readOnly;
            m_RaDropDownList.Visible = !readOnly;
            m_RaListBox.Visible = !readOnly;
            m_RaHiddenList.Visible = !readOnly;
            m_promptListPanel.Visible = !readOnly;
            m_RaSelectionList.Visible = !readOnly;
            m_RaImageButtonLookUp.Visible = !readOnly;
            m_RaImageButtonDelete.Visible = !readOnly;
        }

        /// <summary>
        /// PreRender should always be the point where you call RegisterClientScriptBlocks
        /// because you will have full state information for the control.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The key keeps the script block to one copy when several of these controls are on the
            // same page.
            if (!Page.IsClientScriptBlockRegistered("promptListBoxCode"))
            {
                // Regardless of how you deliver the javascript, the application path should
                // always be prepended. This will always insure consistency.
                string ApplicationPath = "/Brareza/AssetContractCommon";

                Page.RegisterClientScriptBlock("promptListBoxCode",
                    "\r\n" +
                    @"					<script src='" + ApplicationPath + @"/Include/ListBoxAttributeControl.js' type='text/javascript'></script>
					<script language=""javascript"" type=""text/javascript"">
						function LRAEC_DeleteAssociatedResource(vListBoxCtlId)
						{
							var oCtl = document.getElementById(vListBoxCtlId);
							if (oCtl == null)
								return false;

							if ((oCtl.options == null) || (oCtl.selectedIndex == null) || (oCtl.selectedIndex < 0))
							{
								alert(""" + rm.ERRMSG_NOITEMTOREMOVE + @""");
								return false;
							}

							return true;
						}
					</script>
					");
            }
        }

        /// <summary>
        /// Removes the selected item from the ListBox in 'edit' mode.
        /// </summary>
        private void m_RaImageButtonDelete_Click(object sender, ImageClickEventArgs e)
        {
            int RaSelectionListItemCount;
            int selectedIndex = 0;

            if (this.ListControl == m_RaSelectionList)
            {
                RaSelectionListItemCount = m_RaListBox.Items.Count;

                // The loop walks backwards so that RemoveAt does not shift the indexes of items
                // still waiting to be checked.
                for (selectedIndex = RaSelectionListItemCount - 1; selectedIndex >= 0; selectedIndex--)
                {
                    if (m_RaListBox.Items[selectedIndex].Selected)
                    {
                        // Remove that item from the list.
                        m_RaListBox.Items.RemoveAt(selectedIndex);
                    }
                }
            }
        }

        #region IAssociationTypeEditControl Members
        /// <summary>
        /// Raised when the selection of the control changes.
        /// </summary>
        public event EventHandler Change;

        /// <summary>
        /// Associated the <see cref="IAssociationTypeEditControl" /> with a
        /// <see cref="ResourceAssociationType" />. This method is called immediately after the 
        /// the constructor by <see cref="ResourceItemEditControlFactory" />.
        /// </summary>
        public ResourceAssociationType ResourceAssociationType
        {
            set
            {
                m_associationType = value;
            }
        }

        /// <summary>
        /// This method is used to ensure that the name of the tab is passed in.
        /// </summary>
        public string TabName
        {
            set { m_tabName = value; }
        }

        /// <summary>
        /// Gets or sets the value as to whether or not we should show ReadOnly versions of this control.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_bReadOnly; }
            set { m_bReadOnly = value; }
        }

        /// <summary>
        /// Since an AssociationTypeEditControl has DataClass filters, provides a <see cref="DataClassEditControlCollection" /> 
        /// to display those filters.
        /// </summary>
        public DataClassEditControlCollection DataClassEditControlCollection
        {
            // Filters are not supported by this control, so the value passed in is discarded.
            set { }
        }

        /// <summary>
        /// Used to retreive the <see cref="ResourceItem" />.
        /// </summary>
        public ResourceItem ResourceItem
        {
            set { this.m_resourceItem = value; }
        }

        /// <summary>
        /// Provides a <see cref="AssociationTypeEditControlCollection" /> in order to display Association Type Filters.
        /// </summary>
        public AssociationTypeEditControlCollection AssociationTypeEditControlCollection
        {
            set { }
        }

        /// <summary>
        /// The <see cref="IAssociationTypeEditControl" /> is responsible for setting and getting the current values
        /// associated with the <see cref="ResourceAssociationType" />.
        /// </summary>
        public GuidCollection AssociationsList
        {
            get
            {
                // The getter reads the current state of the controls rather than
                // m_associationsList, so it reflects the user's edits; the setter only seeds what
                // DataBind shows.
                GuidCollection associationsList = new GuidCollection();

                // We must eisure that the child controls are created before we can 
                // access child controls such as the holder
                EnsureChildControls();

                if (ListControl == m_RaDropDownList)
                {
                    foreach (ListItem li in ListControl.Items)
                        if (li.Selected && !string.IsNullOrEmpty(li.Value)) associationsList.Add(new Guid(li.Value));
                }
                else
                {
                    foreach (ListItem li in m_RaListBox.Items)
                        if (!string.IsNullOrEmpty(li.Value)) associationsList.Add(new Guid(li.Value));
                }

                return associationsList;
            }
            set
            {
                m_associationsList = value;
            }
        }

        /// <summary>
        /// Sets the passed in default associations.
        /// </summary>
        public NameValueCollection DefaultAssociations
        {
            set
            {
                // First we need to try to get the GUID default
                try
                {
                    GuidCollection guidCollection = new GuidCollection();

                    // Defaults are first looked up under the type's GUID in lowercase, then under
                    // its lowercased name. The first key that has values wins, and if neither has
                    // values the list is left unchanged.
                    string key = m_associationType.Guid.ToString().ToLower();
                    string[] values = (value.Get(key) == null) ? null : value.Get(key).Split(',');

                    if (values != null && values.Length > 0)
                    {
                        // The GUID default values were present so process them
                        for (int i = 0; i < values.Length; i++)
                        {
                            guidCollection.Add(new Guid(values[i]));
                        }

                        // At this point we've got our guid collection so we just assign it
                        AssociationsList = guidCollection;
                        return;
                    }

                    key = m_associationType.Name.ToLower();
                    values = (value.Get(key) == null) ? null : value.Get(key).Split(',');

                    if (values != null && values.Length > 0)
                    {
                        // The GUID default values were present so process them
                        for (int i = 0; i < values.Length; i++)
                        {
                            guidCollection.Add(new Guid(values[i]));
                        }

                        // At this point we've got our guid collection so we just assign it
                        AssociationsList = guidCollection;
                        return;
                    }
                }
                catch (FormatException)
                {
                    // A bad value under either key is reported as an BrireRenException naming the
                    // association.
                    throw new BrireRenException("One or more of the supplied default values for association " + m_associationType.Name + " was not a valid guid.");
                }
            }
        }

        /// <summary>
        /// Provides a display name for the generic list control.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return rm.GENERICLIST;
            }
        }

        #endregion

        private class ListResourceAssociationEditControlReplacementStrings : BrarezaResourceManager
        {
            public string GENERICLIST
            {
                get { return GetString("Generic List"); }
            }

            public string TOOLTIPSINGLE
            {
                get { return GetString("ToolTipSingle"); }
            }

            public string TOOLTIPMULTI
            {
                get { return GetString("ToolTipMulti"); }
            }

            public string TXTSTR_LOOKUPTIP
            {
                get { return GetString("txtstr_lookuptip"); }
            }

            public string TXTSTR_DELBTNTIP
            {
                get { return GetString("txtstr_delbtntip"); }
            }

            public string ERRMSG_NOITEMTOREMOVE
            {
                get { return GetString("errmsg_noitemtoremove"); }
            }

            public string ERRMSG_DUPLICATEITEM
            {
                get { return GetString("errmsg_duplicateitem"); }
            }

            public ListResourceAssociationEditControlReplacementStrings() : base(typeof(ListResourceAssociationEditControlReplacement))
            {
            }
        }
    }
}
