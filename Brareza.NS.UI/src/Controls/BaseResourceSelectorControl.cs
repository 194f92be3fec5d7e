/*
 * Renders a composite web control that shows a description label, a link listing the chosen
 * resources, a hidden data selector and an edit image button, and keeps the chosen items as a map
 * from Guid to name. DataBind creates the child controls and configures the selector. On postback
 * the selector's Load handler feeds the selected rows into SelectedGuids, whose setter loads each
 * item and keeps only those the current user may read. OnPreRender builds the link text from that
 * map and registers a JavaScript block whose functions, prefixed with this control's ClientID,
 * drive the link, the edit button and the selector's OK and Cancel callbacks. The map, the
 * multi-select flag, the link text and the description flag travel in view state, while the picker
 * description and the picklist flag travel in control state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Design;
using System.Reflection;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.UI.Controls.SelectorWrappers;

namespace Brareza.NS.UI.Controls
{
	using Brareza.Common.Collections.Generic;
    [Obsolete("This class will be made internal to the platform.")]
    [ToolboxData("<{0}:BaseResourceSelectorControl runat=server></{0}:BaseResourceSelectorControl>")]
    [System.Runtime.InteropServices.GuidAttribute("58dc37e0-e085-4cf4-9774-d112d3d3a5c5")]
    public class BaseResourceSelectorControl : WebControl, INamingContainer
    {
        #region events 
        /// <summary>
        /// Declared for listeners and subclasses. It can be raised only through
        /// OnSelectedResourcesChanged, since an event can be invoked only from its declaring class.
        /// </summary>
        public event EventHandler SelectedResourcesChanged;
        #endregion

        #region constants 
        /// <summary>
        /// Selected item Guids mapped to their display names. It is filled by the SelectedGuids
        /// setter or restored from view state, and OnPreRender reads it to build the link text. Its
        /// enumeration order decides which three names are shown.
        /// </summary>
        private Dictionary<Guid, string> m_selectedItems = new Dictionary<Guid, string>();
        private bool m_usePicklist;
        private bool m_AllowMultipleSelect = false;
        /// <summary>
        /// Raw JavaScript spliced into the end of the generated _OkClicked function. A null or
        /// empty value inserts nothing.
        /// </summary>
        private string m_clienSideOkClickJS = null;
        /// <summary>
        /// Raw JavaScript used as the body of the generated _lnkBtnPopulated function. That
        /// function receives the chosen Guid string as SelectedEntriesGuid.
        /// </summary>
        private string m_linkBtnClickAlreadyPopulated = null;
        #endregion

        /// <summary>
        /// Created in CreateControls, so it is null until the child controls exist. DataBind calls
        /// EnsureChildControls before ProcessBinding touches it.
        /// </summary>
        protected DataSelectorWrapper resPicker;

        private ImageButton editButton;

        #region controls
        private Label lblPickerDesc;
        private HyperLink lnkResPicker;
        #endregion

        #region member variables
        /// <summary>
        /// Built in the constructor from the reflected type of the constructor, so lookups resolve
        /// against this class's resources. The lazy property defaults and the selector captions
        /// depend on it.
        /// </summary>
        private BrarezaResourceManager m_resMgr;
        private string m_PickerDesc = string.Empty;
        private string m_lnkText = string.Empty;
        private bool m_displaySelectorDesc = true;

        #endregion

        #region Properties
        /// <summary>
        /// The getter falls back to the SelectorDesc resource when the stored value is null or
        /// empty, and caches that result. Setting an empty string is therefore accepted, but later
        /// reads return the resource text.
        /// </summary>
        public string PickerDescription
        {
            get
            {
                if (string.IsNullOrEmpty(m_PickerDesc))
                {
                    m_PickerDesc = m_resMgr.GetString("SelectorDesc");
                }
                return m_PickerDesc;
            }
            set
            {
                if (value != null) 
                    m_PickerDesc = value; 
                else
                    throw new ArgumentNullException("PickerDescription");
            }
        }

        /// <summary>
        /// Works the same way as PickerDescription, with SelectorText as the fallback.
        /// SaveViewState stores the getter's result, so a resource default is persisted as if it
        /// had been set explicitly.
        /// </summary>
        public string DefaultLinkText
        {
            get
            {
                if (string.IsNullOrEmpty(m_lnkText))
                {
                    m_lnkText = m_resMgr.GetString("SelectorText");
                }
                return m_lnkText;
            }
            set
            {
                if (value != null) 
                    m_lnkText = value; 
                else
                    throw new ArgumentNullException("DefaultLinkText");
            }
        }

        public bool DisplaySelectorDesc
        {
            get { return m_displaySelectorDesc; }
            set { m_displaySelectorDesc = value; }
        }

        /// <summary>
        /// Returns a new GuidCollection built from the map's keys on each read. Adding to or
        /// clearing the returned collection leaves the stored selection unchanged; only assigning
        /// the property replaces it.
        /// </summary>
        public GuidCollection SelectedGuids
        {
            get 
            {
                GuidCollection selected = new GuidCollection();

                if(m_selectedItems.Count > 0)
                {
                    selected.AddRange(m_selectedItems.Keys);
                }

                return selected; 
            }
            // Replaces the whole selection. It clears the map, loads all requested items in one
            // batch, asks the security cache which of their security Guids grant Read, then adds
            // each permitted item with its name and logs a warning for each one that is refused.
            set 
            {
                m_selectedItems.Clear();

                IList<DelayLoadIItem<IItem>> loadedItems = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<IItem>
                    (value, true, 0, true, true);
                IDictionary<Guid, DelayLoadIItem<IItem>> loadedItemsMap = new Dictionary<Guid, DelayLoadIItem<IItem>>();
                // Several items can share a security Guid, so a set holds each Guid once for the
                // single Demand call.
                ISet<Guid> securityGuids = new Set<Guid>();

                foreach (DelayLoadIItem<IItem> item in loadedItems)
                {
                    securityGuids.Add(item.SecurityGuid);
                    loadedItemsMap[item.Guid] = item;
                }

                ISet<Guid> permissions = new Set<Guid>(new Guid[] { SecurityPermissionConstant.Read });
                // The returned set is treated as the security Guids that grant Read; membership in
                // it decides whether an item is kept.
                ISet<Guid> demandedPermissions = SecurityCache.Demand(securityGuids, permissions);

                // Walks the requested Guids, so entries follow input order. A Guid the helper did
                // not return makes the map lookup throw, and a Guid repeated in the input makes
                // Dictionary.Add throw. Example: input {A, B}, with A readable and B not, leaves
                // one entry for A and logs one warning for B.
                foreach (Guid requestedItemGuid in value)
                {
                    DelayLoadIItem<IItem> loadedItem = loadedItemsMap[requestedItemGuid];
                    if(demandedPermissions.Contains(loadedItem.SecurityGuid))
                    {
                        m_selectedItems.Add(requestedItemGuid, loadedItem.Name);
                    }
                    else
                    {
                        EventLog.ReportWarning(string.Format("Unable to process the selected item with Guid '{0}'. Item is skipped from being rendered into the BaseResourceSelector.", requestedItemGuid));
                    }
                }
            }
        }

        public bool UsePicklist
        {
            get { return m_usePicklist; }
            set { m_usePicklist = value; }
        }

        public bool AllowMultiSelect
        {
            get { return m_AllowMultipleSelect; }
            set { m_AllowMultipleSelect = value; }
        }

        public string ClienSideOkClickJS
        {
            get { return m_clienSideOkClickJS; }
            set { m_clienSideOkClickJS = value; }
        }

        public string ClientSideLinkBtnClickAlreadyPopulated
        {
            get { return m_linkBtnClickAlreadyPopulated; }
            set { m_linkBtnClickAlreadyPopulated = value; }
        }
        #endregion

        public BaseResourceSelectorControl()
            : base()
        {
            m_resMgr = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
        }

        #region overrides
        /// <summary>
        /// Binds the base control first, then ensures the child table exists so that resPicker is
        /// non-null before ProcessBinding configures it.
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();

            EnsureChildControls();
            ProcessBinding();
        }

        /// <summary>
        /// Subclasses can override this to change the selector's settings. The OK and Cancel
        /// callbacks name the _OkClicked and _CancelClicked functions that OnPreRender emits, so
        /// both rely on the same ClientID prefix.
        /// </summary>
        protected virtual void ProcessBinding()
        {
            resPicker.AllowMultipleSelect = false;
            resPicker.EnableOpenSave = false;
            resPicker.Title = m_resMgr.GetString("SelectResources");
            resPicker.UsePicklist = UsePicklist;
            resPicker.AllowMultipleSelect = m_AllowMultipleSelect;
            resPicker.EnableFolderDropDown = true;
            resPicker.GridColumnNames.Add(m_resMgr.GetString("ColumnName_Name"));
            resPicker.PicklistColumnName = m_resMgr.GetString("ColumnName_Name");
            resPicker.EnableSavingOnOkClick = false;
            resPicker.ClientSideOnOkClick = this.ClientID + "_OkClicked";
            resPicker.ClientSideOnCancelClick = this.ClientID + "_CancelClicked";


            // Binds the selector only after every setting above has been applied.
            resPicker.DataBind();
        }

        /// <summary>
        /// Setting the flag keeps later EnsureChildControls calls from building the table a second
        /// time.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            CreateControls();

            ChildControlsCreated = true;
        }

        /// <summary>
        /// Builds a one-row table: a 1% cell for the description label, a 98% cell holding both the
        /// link and the selector, and a 1% cell for the edit button.
        /// </summary>
        protected virtual void CreateControls()
        {
            Table tblMainTable = new Table();
            tblMainTable.CellPadding = 0;
            tblMainTable.CellSpacing = 0;
            tblMainTable.BorderWidth = 0;
            tblMainTable.Width = Unit.Percentage(100);

            TableRow tblRow1 = new TableRow();
            tblRow1.VerticalAlign = VerticalAlign.Middle;
            tblMainTable.Rows.Add(tblRow1);

            TableCell tblCell1 = new TableCell();
            tblCell1.Wrap = false;
            tblCell1.Width = Unit.Percentage(1);
            tblRow1.Cells.Add(tblCell1);

            lblPickerDesc = new Label();
            lblPickerDesc.ID = "lblPickerDesc";
            tblCell1.Controls.Add(lblPickerDesc);

            TableCell tblCell2 = new TableCell();
            tblCell2.Wrap = false;
            tblCell2.Width = Unit.Percentage(98);
            tblRow1.Cells.Add(tblCell2);

            lnkResPicker = new HyperLink();
            lnkResPicker.ID = "lnkResPicker";
            tblCell2.Controls.Add(lnkResPicker);

            resPicker = new Brareza.NS.UI.Controls.SelectorWrappers.DataSelectorWrapper();
            // The selector's Load event is where the user's choice is read back on postback.
            resPicker.Load += new EventHandler(resPicker_Load);
            tblCell2.Controls.Add(resPicker);

            TableCell tblCell3 = new TableCell();
            tblCell3.Width = Unit.Percentage(1);
            tblCell3.HorizontalAlign = HorizontalAlign.Left;
            tblCell3.Wrap = false;
            editButton = new ImageButton();
            editButton.ID = "editButton";            
            editButton.ImageUrl = "/Brareza/images/icn20Edit.gif";
            tblCell3.Controls.Add(editButton);

            tblRow1.Cells.Add(tblCell3);
            
            Controls.Add(tblMainTable);
        }

        /// <summary>
        /// On postback, converts each row of the selector's SelectedItems table into a Guid. The
        /// list is then assigned to SelectedGuids, so the permission check and name lookup run
        /// again for the new selection.
        /// </summary>
        void resPicker_Load(object sender, EventArgs e)
        {
            if (Page.IsPostBack)
            {
                SelectedGuids.Clear();
                GuidCollection selectedGuids = new GuidCollection();
                foreach (DataRow dr in resPicker.SelectedItems.Rows)
                {
                    // The ItemGuid column must hold Guid text. Any other value makes the Guid
                    // constructor throw.
                    selectedGuids.Add(new Guid(dr["ItemGuid"].ToString()));
                }
                SelectedGuids = selectedGuids;
            }
        }

        #endregion

        #region events
        protected virtual void OnSelectedResourcesChanged(EventArgs e)
        {
            // The null check keeps the call from throwing when nobody has subscribed.
            if (SelectedResourcesChanged != null) { SelectedResourcesChanged(this, e); }
        }
        #endregion

        #region State Management

        /// <summary>
        /// Reads the five-slot array written by SaveViewState, and the slot order must match it. A
        /// null slot is skipped, so that field keeps its current value.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            if (savedState != null)
            {
                object[] state = (object[])savedState;

                if (state[0] != null)
                    base.LoadViewState(state[0]);

                if (state[1] != null)
                    m_selectedItems = (Dictionary<Guid, string>)state[1];

                if (state[2] != null)
                    m_AllowMultipleSelect = Convert.ToBoolean(state[2]);

                // Goes through the setter, which throws on null; the null test avoids that.
                if (state[3] != null)
                    DefaultLinkText = state[3].ToString();

                if (state[4] != null)
                    DisplaySelectorDesc = Convert.ToBoolean(state[4]);

            }
        }

        /// <summary>
        /// Slot 0 holds the base state, 1 the map, 2 the multi-select flag, 3 the link text and 4
        /// the description flag. The map must be serializable by the view-state formatter.
        /// </summary>
        protected override object SaveViewState()
        {
            object[] state = new object[5];

            object baseState = base.SaveViewState();
            state[0] = baseState;
            state[1] = m_selectedItems;
            state[2] = m_AllowMultipleSelect;
            state[3] = DefaultLinkText;
            state[4] = DisplaySelectorDesc;

            return state;
        }

        #endregion

        #region Render
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (DisplaySelectorDesc == false)
                this.lblPickerDesc.Visible = false;
            else
            {
                this.lblPickerDesc.Visible = true;
                // The description is HTML-escaped and followed by a non-breaking space that
                // separates it from the link.
                this.lblPickerDesc.Text = Escaping.Escape(PickerDescription) + "&nbsp;";
            }


            // With nothing selected, an enabled control shows the default invitation text, while a
            // disabled one shows the None resource.
            if (SelectedGuids.Count == 0)
            {
                if (this.Enabled)
                    this.lnkResPicker.Text = DefaultLinkText;
                else // disabled
                    this.lnkResPicker.Text = m_resMgr.GetString("None");
            }
            else
            {
                // Only the first three names are escaped and appended, each followed by a comma.
                // The counter keeps running over all items so the total is known. Example: A, B,
                // C, D gives 'A, B, C, ' and then '...'; A, B gives 'A, B, ', which is trimmed to
                // 'A, B'.
                int nbrItems = 0;
                lnkResPicker.Text = string.Empty;
                foreach (Guid g in m_selectedItems.Keys)
                {
                    if (nbrItems < 3)
                    {
                        lnkResPicker.Text += Escaping.Escape(m_selectedItems[g], EscapeFor.Html);
                        lnkResPicker.Text += ", ";
                    }
                    nbrItems++;
                }

                if (nbrItems <= 3)
                    lnkResPicker.Text = lnkResPicker.Text.TrimEnd(new char[] { ' ', ',' });
                else
                    lnkResPicker.Text += "...";
            }
            

            String selectedGuidString = String.Empty;

            // When enabled, the link points to '#' and calls the generated _lnkBtnClick. The edit
            // button is shown only when something is selected.
            if (this.Enabled)
            {
                lnkResPicker.NavigateUrl = "#";



                if (SelectedGuids.Count > 0)
                {
                    // Only the first selected Guid is passed to the script. It becomes the value
                    // _lnkBtnClick prefers over the selector's current choice.
                    var temp = SelectedGuids[0];

                    selectedGuidString = temp.ToString();
                    lnkResPicker.Attributes.Add("onClick", this.ClientID + "_lnkBtnClick()");
                    this.editButton.Style.Add("display", "block");
                }
                else
                {
                    lnkResPicker.Attributes.Add("onClick", this.ClientID + "_lnkBtnClick()");
                    this.editButton.Style.Add("display", "none");
                }
                // Returning false stops the image button from posting back after it opens the
                // selector.
                this.editButton.Attributes.Add("onClick", resPicker.ClientID + ".show();return false;");

            }
            else
            {
                // When disabled, the link has no target or click handler and the edit button is
                // not rendered.
                lnkResPicker.NavigateUrl = String.Empty;
                lnkResPicker.Attributes.Remove("onClick");
                editButton.OnClientClick = String.Empty;
                editButton.Visible = false;


            }

            // The key includes ClientID, so each instance on a page registers its own function
            // set. The final true makes ASP.NET wrap the text in script tags. The argument order
            // must match placeholders {0} to {8}. {4} and {7} are inserted as raw script, while
            // {6} and {8} land inside quoted literals.
            Page.ClientScript.RegisterClientScriptBlock(typeof(Page), this.ClientID + "_ctrlHelpers",
                string.Format(jsHelpers,
                                this.ClientID,                                                   //{0}  this controls ClientID
                                resPicker.ClientID,                                              //{1} internal webcontrols DataSelector clientID                
                                lnkResPicker.ClientID,                                           //{2} the clientID of the link 
                                "/Brareza/Console/Dashboard/DashboardView.aspx",                //{3} Dasboard URl
                                string.IsNullOrEmpty(ClienSideOkClickJS) ? "" : ClienSideOkClickJS,
                                editButton.ClientID,                                             //{5} Edit button (Pencil) ClientID
                                selectedGuidString ,                                             //{6} the selected guids that are stored inside the hiddenfield so that we can retains state of what has been selected
                                ClientSideLinkBtnClickAlreadyPopulated,                         //{7} lnk button click routine if selectedEntriesGuid has been populated
                                Escaping.Escape(DefaultLinkText,EscapeFor.Html)                                            //{8} the default link text. 
                                ), true);
        }

        #region JavaScript

        /// <summary>
        /// A string.Format template, so literal JavaScript braces are doubled and {0} to {8} are
        /// filled per instance. _lnkBtnClick uses the Guid rendered at postback, or else the
        /// selector's first chosen Guid. It then either runs the caller-supplied populated routine
        /// or reopens the selector. _OkClicked writes up to three names plus ', ...' into the link,
        /// toggles the edit button, and then runs the caller's OK script. The enable and disable
        /// helpers switch the link and the button on or off.
        /// </summary>
        static readonly string jsHelpers = @"
            //{{0}} this controls ClientID
            //{{1}} internal webcontrols DataSelector ClientID
            //{{2}} the clientID of the link
            //{{3}} Dasboard URl
            //{{4}} if there is javascript assigned to the control to be run on the ok click then render it in the okclick function
            //{{5}} Edit button (Pencil) ClientID
            //{{6}} the selected guids that are stored inside the hiddenfield so that we can retains state of what has been selected
            //{{7}} lnk button click routine if selectedEntriesGuid has been populated
            //{{9}} the default link text. 


            //Get Access to the selector client side in order to retrieve the selected Guids 
            function {0}_getInternalSelectorControl()
            {{            
                return {1};                            
            }}
         
            //triggered When the link that contains the selected resource is clicked.
            //decides whether to open the DashboardView page or to open the selector again because there is no resource selected yet
            function {0}_lnkBtnClick()
            {{         
                var SelectedEntriesGuid;
                //this contains the guid string that would be populated from the selectedGuids property on the control. this is populated through
                //post back of the page                                   
                var postBackGuid = '{6}'; 
                
                //The reason i need this if statement is because if the control is not used through postback then the postback string will not be populated
                //therefore it needs to use whatever is being selected from the internal DataSelectorControl. if both don't have a value then display the picker again
                if(postBackGuid != '' && postBackGuid != undefined )
                {{
                    SelectedEntriesGuid = postBackGuid;
                }}
                else
                {{
                    var selectorControl = {0}_getInternalSelectorControl();
                    SelectedEntriesGuid= selectorControl.selectedGuids[0];
                }} 
            
                if(SelectedEntriesGuid != null && SelectedEntriesGuid != '' && SelectedEntriesGuid != undefined)
                {{
                   
                    {0}_lnkBtnPopulated(SelectedEntriesGuid);
                }}
                else
                {{
                    {1}.show();
                }}
            }}

            function {0}_lnkBtnPopulated(SelectedEntriesGuid)
            {{
                {7}
            }}

            //triggered when the ok button is clicked
            //this function changes the text of the link to represent the item that was selected.
            //it toggles the visibility of the edit button which is the pencile depending on if an item 
            //is selected or not
            function {0}_OkClicked()
            {{    
                var selectorControl = {0}_getInternalSelectorControl();
                var SelectedEntriesGuid= selectorControl.selectedGuids[0];
                var SelectedEntriesName = '';

                maxDisplayItemNames = 3;
                for(i=0; i<maxDisplayItemNames && i<selectorControl.selectedGuids.length; i++)
                {{
                    if (i!=0)
                        SelectedEntriesName += ', ' + selectorControl.selectedNames[i];
                    else
                        SelectedEntriesName += selectorControl.selectedNames[i];
                }}

                if (selectorControl.selectedGuids.length>3)
                    SelectedEntriesName += ', ...';
                               
              
                var editbtn = document.getElementById('{5}');
                var lnkbtn = document.getElementById('{2}');
                if(SelectedEntriesGuid != null && SelectedEntriesGuid != '' && SelectedEntriesGuid != undefined)
                {{
                    lnkbtn.innerText = SelectedEntriesName ;                    
                    editbtn.style.display = 'block';
                }}
                else
                {{
                    
                    lnkbtn.innerText = unescape('{8}');
                    editbtn.style.display = 'none';
                }}
                {4}
            }}


            //This function is used to disable the internal controls of this composite control
            function {0}_disableInternalCtrls()
            {{  
                var lnkbtn = document.getElementById('{2}');  
                var editbtn = document.getElementById('{5}');
                lnkbtn.disabled = true;
                if (editbtn != null)
                {{
                    editbtn.disabled = true;
                }}
                lnkbtn.onclick = null;
            }}

            //This function is used to enable the internal controls of this composite control
            function {0}_enableInternalCtrls()
            {{  
                var lnkbtn = document.getElementById('{2}');  
                var editbtn = document.getElementById('{5}');                                      
                lnkbtn.disabled = false;
                if (editbtn != null)
                {{
                    editbtn.disabled = false;
                }}
                lnkbtn.onclick = function(){{ {0}_lnkBtnClick(); }}
            }}

            //This function is used when the cancel button is clicked on the form
            function {0}_CancelClicked() 
            {{
                 window.close();
            }}
        ";
		#endregion
		#region State Management 

		/// <summary>
		/// Stores the base control state, the resolved picker description and the picklist flag in
		/// a three-slot array. Because the getter is used, the resource default is stored when no
		/// description was set.
		/// </summary>
		protected override object SaveControlState()
		{
			// Here you save any private state that was modified.
			return new object[]{base.SaveControlState(), PickerDescription, this.m_usePicklist };
		}

        /// <summary>
        /// Expects the array shape written by SaveControlState. The description goes through its
        /// setter, which would throw if slot 1 were null.
        /// </summary>
        protected override void LoadControlState(object savedState)
        {
            // Here you load any of the private saved state.
            object[] arSavedState = (object[])savedState;
            base.LoadControlState(arSavedState[0]);
            PickerDescription = (String)arSavedState[1];
            this.m_usePicklist = (bool)arSavedState[2];
        }

		#endregion 
        #endregion

        /// <summary>
        /// Defines a page-level DoClick function that opens the selector, plus a startup script
        /// that calls it after 5000 milliseconds. The keys are fixed per type, so only the first
        /// instance's registration takes effect on a page.
        /// </summary>
        public void DoClick()
        {
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "OpenPicker", string.Format("<script language='javascript'>function DoClick()\r\n                                                                        {{                                                                                                                                                  \r\n                                                                            {0}.show();                                                                            \r\n                                                                        }}\r\n                                                                        </script>", resPicker.ClientID));
            Page.ClientScript.RegisterStartupScript(GetType(), "op", "<script language='javascript'>setTimeout ( 'DoClick()', 5000);</script>");
        }

        /// <summary>
        /// Looks up the item's type from its Guid and reports whether it is ResourceTypeItem or
        /// derives from it.
        /// </summary>
        public static bool IsResourceTypeItem(Guid guid)
        {
            Type itemType = ItemManagement.ItemHelper.GetItemType(guid);

            return typeof(Resource.ResourceTypeItem).IsAssignableFrom(itemType);
        }
    }
}
