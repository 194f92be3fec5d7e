/*
 * An ASP.NET server control that builds a row of tabs from templates, places separator containers
 * between them and tracks which tab is selected across postbacks. Tabs are held in a
 * DelegatedArrayList whose insert and remove callbacks check new tabs and keep the selected index
 * pointing at the same tab. CreateChildControls builds a left edge, then for each tab a
 * TabContainer followed by either an overlap separator or a right edge, and links each tab to the
 * UniqueIDs of its neighbouring separators. SaveViewState and LoadViewState keep tabs, flags,
 * index and script strings in a six-slot array, and on postback LoadViewState prefers the tab ID
 * posted in a hidden helper field over the saved index. OnPreRender registers client script,
 * per-tab postback references and that hidden field, and RaisePostBackEvent turns a posted index
 * into a SelectionChange event.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Drawing.Design;
using System.Web;
using System.Reflection;
using System.Resources;
using System.Security.Permissions;
using System.Web.SessionState;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Caching;

using Brareza.Common;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
        /// <summary>
        /// <para>A control providing a smart client tab strip user interface.</para>
        /// </summary>
        [Obsolete("Please use the tab containers available in Brareza.WebControls.")]
        [ParseChildren(true), Designer(typeof(TabStripDesigner)), DefaultEvent("Change"), 
        System.Runtime.InteropServices.Guid("9526a33a-132d-4889-897c-44965cd19c4b")]		
        public class TabStripCtrl : Control, INamingContainer, IPostBackEventHandler 
        {
                #region Fields

                /// <summary>
                /// Key under which SelectionChange handlers are stored in the control's Events
                /// list. OnSelectionChange reads handlers back with this same key.
                /// </summary>
                private const string			selectionChangeEventId = "Change";
                private string						onBeforeChange;
                /// <summary>
                /// Created on first use by the ResMgr property and excluded from serialization by
                /// the NonSerialized attribute.
                /// </summary>
                [NonSerialized] private BrarezaResourceManager m_resMgr = null;
                private string						onChange;
                /// <summary>
                /// A value of -1 means no tab is selected. Any other value indexes into tabs. The
                /// SelectedTabIndex setter checks the range, but OnRemove and LoadViewState also
                /// write this field directly.
                /// </summary>
                private int								selectedTabIndex;
                /// <summary>
                /// All inserts and removals on this list go through the OnInsert and OnRemove
                /// callbacks supplied in the constructor.
                /// </summary>
                private DelegatedArrayList		tabs;
                private TemplateContainer			templates;
                private bool							useServerSideEvents;

                #endregion

                #region Constructor
                
                /// <summary>
                /// The constructor for TabStripCtrl
                /// </summary>
                public TabStripCtrl()
                {
                    this.onChange = "";
                    this.onBeforeChange = "";
                    this.useServerSideEvents = true;
                    this.selectedTabIndex = -1;
                    // Passes OnInsert and OnRemove to the list as its Insert and Remove callbacks
                    // before any tab can be added.
                    this.tabs = new DelegatedArrayList(new Insert(this.OnInsert), new Remove(this.OnRemove));
                    this.templates = new TemplateContainer();
                }
                
                #endregion

                #region Properties

                /// <summary>
                /// Render writes this to the span only when it is non-empty, and SaveViewState and
                /// LoadViewState keep it across postbacks.
                /// </summary>
                [Bindable(false), Browsable(false), Description("Client-side code to run before a tab is changed. Returning true prevents a tab from changing whereas any other value lets the tab change proceeed. This script is executed irrespective of the value of UseServerSideEvents."), Category("Behavior")]
                public string OnBeforeChange
                {
                    get { return this.onBeforeChange; }
                    set { this.onBeforeChange = value; }
                }

                [Bindable(false), Browsable(true), Description("Client-side code to run when a tab is changed. If UseServerSideEvents is true, this is not run and a postback occurs, instead. If UseServerSideEvents is false, this code executes and the server-side event is not fired."), Category("Behavior")]
                public string OnChange
                {
                    get { return this.onChange; }
                    set { this.onChange = value; }
                }

                [Bindable(false), Browsable(false), Description("The zero-based index of the selected tab in the tab strip or -1 for no selection.")]
                public int SelectedTabIndex
                {
                    get { return this.selectedTabIndex; }
                    set
                    {
                        
                        // The reflected type and assembly of this setter are passed to the
                        // exception together with the resource key and the "Index n" argument.
                        MethodBase m = System.Reflection.MethodBase.GetCurrentMethod();
 
                        object[] args = {"Index " + value};

                        // Valid values run from -1 to Count - 1. For example, with three tabs, -1,
                        // 0, 1 and 2 are accepted, while -2 or 3 throw InvalidTabException.
                        if (value < -1 || value >= ((ArrayList)Tabs).Count)
                        {
                            throw new InvalidTabException("TabNotInTabStrip", args, m.ReflectedType.FullName, m.ReflectedType.Assembly);                                                                
                        }
                        
                        this.selectedTabIndex = value;
                    }
                }

                [Bindable(false), Browsable(false)]
                public DelegatedArrayList Tabs
                {
                    get { return this.tabs; }
                }

                [Bindable(false), Browsable(false)]
                public TemplateContainer Templates
                {
                    get { return this.templates; }
                }

                [Bindable(false), Browsable(true), Description("True if server-side events will be fired, false otherwise."), Category("Behavior")]
                public bool UseServerSideEvents
                {
                    get { return this.useServerSideEvents; }
                    set { this.useServerSideEvents = value; }
                }

                /// <summary>
                /// Name of the hidden form field that carries the selected tab's ID between page
                /// and server. For example, a ClientID of "strip1" gives "__strip1_State".
                /// </summary>
                protected string HelperFieldId
                {
                    get { return "__" + this.ClientID + "_State"; }
                }

                #endregion

                #region Events

                /// <summary>
                /// Control event handler for a selection change in TabStripCtrl
                /// </summary>
                [Browsable(false), Category("Behavior"), Description("Fires when the user changes the selected tab")]
                public event SelectionChangeEventHandler SelectionChange
                {
                    // Handlers are kept in the base Events list under selectionChangeEventId
                    // rather than in a delegate field.
                    add { base.Events.AddHandler(selectionChangeEventId, value); }
                    remove { base.Events.RemoveHandler(selectionChangeEventId, value); }
                }

                #endregion

                #region Methods

                [Bindable(false), Browsable(false), Description("Return the tab with the given ID."), Category("Behavior")]
                public Tab GetTabById(string tabId)
                {
                        object[] args = {tabId};
                        MethodBase m = System.Reflection.MethodBase.GetCurrentMethod();

                        // The match ignores case and surrounding whitespace, so "Tab1 " finds a
                        // tab with ID "tab1". A null ID or no match throws InvalidTabException
                        // instead of returning null.
                        if (tabId != null)
                        {
                                foreach (Tab tab in Tabs)
                                {
                                        if (tab.ID.Trim().ToLower() == tabId.Trim().ToLower())
                                        {
                                                return tab;
                                        }
                                }
                        }
                            
                        throw new InvalidTabException("TabNotInTabStrip", args, m.ReflectedType.FullName, m.ReflectedType.Assembly);                                                                
                }
                
                [Bindable(false), Browsable(false), Description("Is there a tab in this tab strip with the given ID?"), Category("Behavior")]
                public bool IsTabInStrip(string tabId)
                {       
                        // Uses the same case- and whitespace-insensitive match as GetTabById but
                        // returns false rather than throwing. OnInsert uses it to reject duplicate
                        // IDs.
                        foreach (Tab tab in Tabs)
                        {
                            if (tab.ID.Trim().ToLower() == tabId.Trim().ToLower())
                            {
                                    return true;
                            }
                        }
                        return false;
                }				

                void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
                {
                        // The argument is the tab index as text, the value OnPreRender passes to
                        // GetPostBackEventReference. Text that is not a number makes int.Parse
                        // throw FormatException.
                        int index = int.Parse(eventArgument);
                        bool changed;

                        // Posting -1 always counts as a change. Any other index counts only when
                        // it differs from the current one. For example, with tab 2 selected,
                        // posting 2 fires nothing and posting 1 fires SelectionChange.
                        if (index != -1)
                        {
                                changed = index != this.SelectedTabIndex;
                        }
                        else
                        {
                                changed = true;
                        }

                        // Goes through the property setter, so an out-of-range index throws
                        // InvalidTabException before any event is raised.
                        this.SelectedTabIndex = index;

                        if (changed)
                        {
                                this.OnSelectionChange(EventArgs.Empty);
                        }
                }
                
                protected override void CreateChildControls()
                {
                        // Runs before any child is created, so a missing required template stops
                        // the build with nothing half added.
                        this.CheckTemplates();			// Will throw exception if templates are missing
                        
                        // With no tabs, no children are built and DataBind is not called.
                        if (((ArrayList)Tabs).Count > 0)
                        {
                                SeparatorContainer lastSep;
                                SeparatorContainer leftSep;

                                // The left edge gets both the unselected and the selected left-end
                                // templates in the one container. Its tab indexes (-1, 0) tie it
                                // to the first tab only.
                                lastSep = new EdgeContainer(ContainerEdge.Left, this);
                                this.InstantiateIn(this.templates.UnselectedLeftEnd, lastSep);
                                this.InstantiateIn(this.templates.SelectedLeftEnd, lastSep);
                                this.Controls.Add(lastSep);
                                lastSep.LeftTabIndex = -1;
                                lastSep.RightTabIndex = 0;
                                
                                leftSep = lastSep;

                                // Children end up in the order edge, tab, separator, tab, ...,
                                // tab, edge, which is 2N+1 controls for N tabs. For example, three
                                // tabs give left edge (-1,0), tab0, sep (0,1), tab1, sep (1,2),
                                // tab2, right edge (2,3).
                                for (int i = 0; i < ((ArrayList)Tabs).Count; i++)
                                {
                                        TabContainer tc;
                                        Tab tab;
                                        SeparatorContainer rightSep;

                                        tab = (Tab)((ArrayList)Tabs)[i];

                                        tc = new TabContainer(tab, this);
                                        this.InstantiateIn(this.templates.UnselectedTab, tc);
                                        this.InstantiateIn(this.templates.SelectedTab, tc);
                                        this.Controls.Add(tc);
                                        // Every tab except the last is followed by an overlap
                                        // separator that holds three template variants. The last
                                        // tab is followed by the right edge instead.
                                        if (i < ((ArrayList)Tabs).Count - 1)
                                        {
                                                lastSep = new SeparatorContainer(this);
                                                this.InstantiateIn(this.Templates.Overlap, lastSep);
                                                this.InstantiateIn(this.Templates.SelectedRightOverlap, lastSep);
                                                this.InstantiateIn(this.Templates.SelectedLeftOverlap, lastSep);
                                                this.Controls.Add(lastSep);
                                        }
                                        else
                                        {
                                                lastSep = new EdgeContainer(ContainerEdge.Right, this);
                                                this.InstantiateIn(this.templates.UnselectedRightEnd, lastSep);
                                                this.InstantiateIn(this.templates.SelectedRightEnd, lastSep);
                                                this.Controls.Add(lastSep);
                                        }
                                        
                                        // The separator records the tabs on each side: tab i on
                                        // its left and tab i+1 on its right.
                                        lastSep.LeftTabIndex = i;
                                        lastSep.RightTabIndex = i + 1;

                                        rightSep = lastSep;

                                        // UniqueIDs are read only after both separators have been
                                        // added to Controls, so they carry this control's
                                        // naming-container prefix.
                                        tc.LeftSeparator = leftSep.UniqueID;
                                        tc.RightSeparator = rightSep.UniqueID;

                                        // This tab's right separator becomes the next tab's left
                                        // separator, so neighbouring tabs share one separator
                                        // control.
                                        leftSep = rightSep;
                                }
                                
                                // Runs data binding over all the template content just
                                // instantiated, and only when at least one tab exists.
                                DataBind();
                        }
                                
                        base.CreateChildControls();
                }

                protected virtual void OnSelectionChange(EventArgs e)
                {
                        // The lookup returns null when no handler has been added, and the event is
                        // then skipped.
                        SelectionChangeEventHandler selectionChange = (SelectionChangeEventHandler)Events[selectionChangeEventId];
                
                        if (selectionChange != null)
                        {
                                selectionChange(this, e);
                        }
                }

                /// <summary>
                /// Rejects null, objects that are not Tab, and any tab whose ID already matches one
                /// in the strip under IsTabInStrip's case- and whitespace-insensitive comparison.
                /// Each exception carries only a resource key.
                /// </summary>
                protected void OnInsert(DelegatedArrayList source, int index, object obj)
                {
                        if (obj == null)
                        {
                            throw new InvalidTabException("NullTab", null, this.GetType().FullName, System.Reflection.Assembly.GetExecutingAssembly());
                        }
                        
                        if (!(obj is Tab))
                        {
                            throw new InvalidTabException("InvalidTabType", null, this.GetType().FullName, System.Reflection.Assembly.GetExecutingAssembly());
                        }
                        
                        if (this.IsTabInStrip(((Tab)obj).ID))
                        {
                            throw new InvalidTabException("TabAlreadyInTabStrip", null, this.GetType().FullName, System.Reflection.Assembly.GetExecutingAssembly());
                        }
                }
                                
                protected override void LoadViewState(object savedState)
                {
                        // Expects the six-slot array in the order SaveViewState writes it: base
                        // state, tabs, UseServerSideEvents, selected index, onChange,
                        // onBeforeChange.
                        object[] state = (object[])savedState;
                        
                        base.LoadViewState(state[0]);
                        Tab[] tabArray = (Tab[])state[1];

                        ((ArrayList)this.tabs).Clear();
                        ((ArrayList)this.tabs).AddRange(tabArray);
                        
                        this.useServerSideEvents = (bool)state[2];
                        // Reset first so that -1 afterwards means no posted tab ID matched.
                        this.selectedTabIndex = -1;
                        // The hidden field holds the ID of the tab selected on the page, as
                        // written by OnPreRender. When it is present, it takes priority over the
                        // index saved in view state.
                        if (this.Page.Request.Form[this.HelperFieldId] != null)
                        {
                                try
                                {
                                        for (int i = 0; i < ((ArrayList)this.Tabs).Count; i++)
                                        {
                                                #pragma warning disable 253
                                                // Uses an exact, case-sensitive comparison, unlike
                                                // GetTabById and IsTabInStrip.
                                                if (((Tab)((ArrayList)this.Tabs)[i]).ID == this.Page.Request.Form[this.HelperFieldId])
                                                #pragma warning restore 253
                                                {
                                                        this.selectedTabIndex = i;
                                                        break;
                                                }
                                        }
                                        // An empty posted value or an ID with no matching tab
                                        // falls back to the saved index.
                                        if (this.selectedTabIndex == -1)	// Hasn't yet been found
                                        {
                                                this.selectedTabIndex = (int)state[3];				// from saved ViewState
                                        }
                                }
                                catch (FormatException)
                                {
                                        this.selectedTabIndex = (int)state[3];
                                }
                        }
                        else
                        {
                                this.selectedTabIndex = (int)state[3];	// from saved ViewState
                        }

                        this.onChange = (string)state[4];
                        this.onBeforeChange = (string)state[5];
                }

                protected override void OnPreRender(EventArgs e)
                {
                        string name;
                        
                        // The key is per type, so the script block is registered once per page
                        // however many strips the page holds.
                        name = this.GetType().FullName + "_ClientScript";
                        
                        // The shared script is added only for browsers that
                        // BaseContainer.IsSmartClient accepts. The postback array and hidden field
                        // below are registered for every browser.
                        if (BaseContainer.IsSmartClient(this.Context.Request.Browser))
                        {
                                // Fetched from the resource manager under the key
                                // "Script_nonlocalized".
                                string script = this.ResMgr.GetString("Script_nonlocalized");

                                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(TabStripCtrl), name))
                                {
                                        this.Page.ClientScript.RegisterClientScriptBlock(typeof(TabStripCtrl), name, script);
                                }
                        }

                        if (this.UseServerSideEvents)
                        {
                                // For each tab, two adjacent entries are added to the
                                // _TabStripCallbacks array: the string "<ID>_<tabID>", then a
                                // javascript: postback reference whose argument is the tab's
                                // index. For example, control "strip" with tab "a" at index 0 adds
                                // "strip_a" followed by a reference carrying "0", which
                                // RaisePostBackEvent later parses.
                                for (int i = 0; i < ((ArrayList)this.Tabs).Count; i++)
                                {
                                        this.Page.ClientScript.RegisterArrayDeclaration("_TabStripCallbacks", "\"" + this.ID + "_" + ((Tab)((ArrayList)this.Tabs)[i]).ID + "\"");
                                        this.Page.ClientScript.RegisterArrayDeclaration("_TabStripCallbacks", "\"javascript:" + this.Page.ClientScript.GetPostBackEventReference(this, i.ToString()) + "\"");
                                }
                        }
                        
                        // The field value is the selected tab's ID, or empty when SelectedTabIndex
                        // is -1. LoadViewState reads it back on the next postback.
                        this.Page.ClientScript.RegisterHiddenField(this.HelperFieldId, (this.SelectedTabIndex == -1) ? "" : ((Tab)((ArrayList)this.Tabs)[this.SelectedTabIndex]).ID);
                        
                        base.OnPreRender(e);
                }

                /// <summary>
                /// Receives the index of the tab being removed. For example, with tab 3 selected,
                /// removing index 1 moves the selection to 2 so it still names the same tab, while
                /// removing index 5 leaves it at 3.
                /// </summary>
                protected void OnRemove(DelegatedArrayList source, int index, object obj)
                {
                        Tab tab = (Tab)obj;
                        
                        // Removing the selected tab clears the selection. Removing a tab before
                        // the selected one moves the stored index back by one place.
                        if (index == this.SelectedTabIndex)
                        {
                                this.SelectedTabIndex = -1;
                        }
                        else if (index < this.selectedTabIndex)
                        {
                                this.selectedTabIndex--;
                        }
                }

                protected override void Render(HtmlTextWriter writer)
                {
                        // Wraps all child containers in a span whose attributes carry this
                        // control's settings. The id comes from ID, not ClientID.
                        writer.WriteBeginTag("span");
                        writer.WriteAttribute("id", this.ID);
                        writer.WriteAttribute("UseServerSideEvents", this.UseServerSideEvents.ToString());
                        writer.WriteAttribute("HelperField", this.HelperFieldId);
                        if (this.OnBeforeChange.Length > 0)
                        {
                                // The script text is attribute-encoded by the third argument. The
                                // attribute is left out entirely when the string is empty.
                                writer.WriteAttribute("OnBeforeChange", this.OnBeforeChange, true);
                        }
                        if (this.OnChange.Length > 0)
                        {
                                writer.WriteAttribute("OnChange", this.OnChange, true);
                        }
                        writer.Write('>');
                        writer.Indent++;
                        writer.WriteLine();
                        base.Render(writer);
                        writer.Indent--;
                        writer.WriteLine();
                        writer.WriteEndTag("span");
                }

                /// <summary>
                /// Only the SelectedTab and UnselectedTab templates are required. Any other
                /// template may be null, because InstantiateIn then adds an empty literal instead.
                /// </summary>
                private void CheckTemplates()
                {
                        ITemplate[] templates = {this.Templates.SelectedTab, this.Templates.UnselectedTab};
                        string[]		  tabs	   = {"Selected Tab", "Unselected Tab"};

                        for (int i = 0; i < templates.Length; i++)
                        {
                                if (templates[i] == null)
                                {
                                    throw new MissingTemplateException(string.Format("Required tag '{0}' omitted", tabs[i]), tabs[i]);
                                }
                        }
                }
                
                /// <summary>
                /// The slot order here must match the indexes LoadViewState reads.
                /// </summary>
                protected override object SaveViewState()
                {
                        object[] state = new object[6];
                        
                        state[0] = base.SaveViewState();

                        // The tabs are copied into a plain Tab array, so the list with its
                        // callbacks is not what goes into view state.
                        Tab[] tabArray = new Tab[tabs.Count];
                        tabs.CopyTo(tabArray);
                        state[1] = tabArray;

                        state[2] = this.UseServerSideEvents;
                        state[3] = this.SelectedTabIndex;
                        state[4] = this.onChange;
                        state[5] = this.onBeforeChange;

                        return state;
                }
                                
                private void InstantiateIn(ITemplate template, Control dest)
                {
                        //
                        // If the template is null or adds nothing, add an
                        // empty LiteralControl so the container is never empty.
                        //

                        int count = dest.Controls.Count;

                        if (template != null)
                        {
                                template.InstantiateIn(dest);
                        }

                        // The count is taken before this call because one container receives
                        // several templates in turn, and only what this template added should be
                        // counted.
                        if (count == dest.Controls.Count)
                        {
                                dest.Controls.Add(new LiteralControl(""));
                        }
                }
                
                private BrarezaResourceManager ResMgr 
                {
                    get
                    {
                        // Locks on the control instance so concurrent first reads fetch the
                        // manager only once, then returns the cached instance.
                        lock (this)
                        {
                            if (m_resMgr == null)
                                m_resMgr = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();

                            return m_resMgr;
                        }
                    }
                }

                #endregion
        }
}
