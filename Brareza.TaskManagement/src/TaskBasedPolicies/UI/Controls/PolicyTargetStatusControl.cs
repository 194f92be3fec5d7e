/*
 * A web control that shows a policy's target status in a grid with a toolbar. The toolbar has an
 * apply-to menu (quick add, target selector, recently used targets), a delete button and a view
 * drop-down. State lives in two places. A PageInstanceCache child holds the data provider, the
 * current view and the quick-add provider. The ASP.NET session holds the resource target list and
 * the grid's data-table provider, both keyed by the grid's SessionGuid. Whichever of DataProvider
 * and ResourceTargets is set second triggers Initialize, which switches to the AppliedBy view.
 * SetCurrentView asks the provider for grid options and a data-table provider, pushes the targets
 * into that provider and binds the grid. On every prerender the drop-down's selection is applied
 * again, and a client script block formatted with client ids and callback URLs is registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.NS.Security;
using Brareza.NS.Targeting;
using Brareza.NS.UI;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.UI.DataProviders;
using Brareza.TaskManagement.UI.VirtualWindows;
using Brareza.WebControls;
using ComponentArt.Web.UI;
using GridView=System.Web.UI.WebControls.GridView;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.Controls
{
    [System.Runtime.InteropServices.Guid("b81be07a-ca92-44c8-a0f2-ab73948c11b0")]
    public class PolicyTargetStatusControl : WebControl, INamingContainer
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(PolicyTargetStatusControl));

        /// <summary>
        /// Holds the per-page values behind the Cached* properties. It is only usable once
        /// CreateChildControls has added it and the control sits under a Page.
        /// </summary>
        private PageInstanceCache m_cache = new PageInstanceCache();
        protected GridAndToolbarControl m_grid = new GridAndToolbarControl();
        protected ToolbarButtonControl m_buttonApply = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonUsers = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonComputers = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonDelete = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonQuickAdd = new ToolbarButtonControl();
        protected QuickRunNowDialog m_quickAdd = new QuickRunNowDialog();
        protected ToolbarButtonControl m_tbbTarget = new ToolbarButtonControl();
        protected ToolbarButtonControl m_tbbRecentlyUsed = new ToolbarButtonControl();
        protected DropDownList m_listViews = new DropDownList();
        protected Label m_labelView = new Label();
        /// <summary>
        /// An empty string means "not resolved yet". The getter below then searches the page for a
        /// PageDirtyControl.
        /// </summary>
        protected string m_pageDirtyControlClientID = string.Empty;

        /// <summary>
        /// The ClientID of the PageDirtyControl used to mark the page dirty. If it is not set,
        /// the first PageDirtyControl found on the page is used.
        /// </summary>
        public string PageDirtyControlClientID
        {
            get
            {
                // The search runs only while the value is empty and a Page exists. If nothing is
                // found the value stays empty, the next read searches again, and OnPreRender
                // throws.
                if (string.Empty == m_pageDirtyControlClientID && null != this.Page)
                {
                    PageDirtyControl pageDirty = FindPageDirty(this.Page.Controls);

                    if (null != pageDirty)
                    {
                        m_pageDirtyControlClientID = pageDirty.ClientID;
                    }
                }

                return m_pageDirtyControlClientID;
            }
            set { m_pageDirtyControlClientID = value; }
        }

        protected virtual string OpenComputerSelectorUrl
        {
            get
            {
                return "/Brareza/TaskManagement/GroupSelectorDialog.aspx?Mode=Computer";
            }
        }

        protected virtual string OpenUserSelectorUrl
        {
            get
            {
                return "/Brareza/TaskManagement/GroupSelectorDialog.aspx?Mode=User";
            }
        }

        protected virtual string AddTargetCallbackUrl
        {
            get
            {
                // Built from the application path, the grid's SessionGuid and the CSRF token. It
                // needs HttpContext.Current, and reading SessionGuid forces child control
                // creation.
                return string.Format("{0}/BrarezaNSHttpHandler.aspx?HandlerGuid=5c0fc6c9-75e1-4a80-bcb6-c69b3c47890b&SessionGuid={1}&Operation=AddTarget&CsrfToken={2}",
                                        HttpContext.Current.Request.ApplicationPath, SessionGuid, CsrfToken.FullToken);
            }
        }

        protected virtual string RemoveTargetCallbackUrl
        {
            get
            {
                // Same handler and query string as the add URL, differing only in
                // Operation=RemoveTarget.
                return string.Format("{0}/BrarezaNSHttpHandler.aspx?HandlerGuid=5c0fc6c9-75e1-4a80-bcb6-c69b3c47890b&SessionGuid={1}&Operation=RemoveTarget&CsrfToken={2}",
                                        HttpContext.Current.Request.ApplicationPath, SessionGuid, CsrfToken.FullToken);
            }
        }

        protected virtual string OpenComputerSelectorFunction
        {
            get
            {
                // Prefixing with ClientID gives each control instance its own client function
                // names. For example, a ClientID of "ctl00_pts" yields
                // "ctl00_ptsOpenComputerSelector".
                return string.Format("{0}OpenComputerSelector", this.ClientID);
            }
        }

        protected virtual string OpenUserSelectorFunction
        {
            get
            {
                return string.Format("{0}OpenUserSelector", this.ClientID);
            }
        }

        protected virtual string ClientSideAddTargetFunction
        {
            get
            {
                return string.Format("{0}AddTarget", this.ClientID);
            }
        }

        protected virtual IPolicyTargetStatusControlDataProvider CachedDataProvider
        {
            get
            {
                IPolicyTargetStatusControlDataProvider provider = null;

                // Child controls are created first so that m_cache is in the control tree before
                // its Cache is read. Returns null when no provider has been stored.
                EnsureChildControls();
                
                if (null == this.Page)
                {
                    throw new Exception("You can't use this property until the control is in the control tree linked to the page");
                }

                if (m_cache.Cache.ContainsKey("m_dataProvider"))
                {
                    provider = (IPolicyTargetStatusControlDataProvider)m_cache.Cache["m_dataProvider"];
                }

                return provider;
            }
            set
            {
                EnsureChildControls();

                if (null == this.Page)
                {
                    throw new Exception("You can't use this property until the control is in the control tree linked to the page");
                }

                m_cache.Cache["m_dataProvider"] = value;
            }
        }

        protected virtual ISearchSelectProvider CachedQuickAddDataProvider
        {
            get
            {
                // Created once through the overridable factory and then reused.
                // CreateChildControls reads this, so the provider is created during child control
                // creation.
                if (!m_cache.Cache.ContainsKey("m_quickAddDataProvider"))
                {
                    m_cache["m_quickAddDataProvider"] = CreateQuickAddSearchProvider();
                }

                return (ISearchSelectProvider)m_cache.Cache["m_quickAddDataProvider"];
            }
        }

        public IPolicyTargetStatusControlDataProvider DataProvider
        {
            get { return CachedDataProvider; }
            // Initialize runs only if ResourceTargets is already set. If the targets are set
            // first, their setter triggers Initialize instead, once the provider exists.
            set
            {
                CachedDataProvider = value;

                if (null != ResourceTargets)
                {
                    Initialize();
                }
            }
        }

        public virtual List<Guid> ResourceTargets
        {
            get
            {
                EnsureChildControls();

                // Read with "as", so a missing entry or one of another type comes back as null.
                return HttpContext.Current.Session[string.Format("{0}.ResourceTargets", SessionGuid)] as List<Guid>;
            }
            set
            {
                HttpContext.Current.Session[string.Format("{0}.ResourceTargets", SessionGuid)] = value;

                if (null != CachedDataProvider)
                {
                    Initialize();
                }
            }
        }

        protected virtual Guid SessionGuid
        {
            get
            {
                EnsureChildControls();
                // The grid's SessionGuid keys this control's session entries, so the target list
                // and grid provider of one grid instance don't mix with another's.
                return m_grid.Grid.SessionGuid;
            }
        }

        protected virtual object CachedCurrentView
        {
            get
            {
                object view = null;

                EnsureChildControls();

                if (null == this.Page)
                {
                    throw new Exception("You can't use this property until the control is in the control tree linked to the page");
                }

                if (m_cache.Cache.ContainsKey("m_currentView"))
                {
                    view = m_cache.Cache["m_currentView"];
                }

                return view;
            }
            set
            {
                EnsureChildControls();

                if (null == this.Page)
                {
                    throw new Exception("You can't use this property until the control is in the control tree linked to the page");
                }

                m_cache.Cache["m_currentView"] = value;
            }
        }

        public virtual PolicyTargetStatusControlView CurrentView
        {
            get
            {
                object obj = CachedCurrentView;

                if (null == obj)
                {
                    // Falls back to AppliedBy when no view has been cached yet.
                    return PolicyTargetStatusControlView.AppliedBy;
                }

                return (PolicyTargetStatusControlView)obj;
            }
            set
            {
                // Caches the view and then rebinds the grid through SetCurrentView, which throws
                // if no data provider has been stored.
                CachedCurrentView = value;
                SetCurrentView(value);
            }
        }

        public virtual bool ShowViewDropDown
        {
            get
            {
                EnsureChildControls();
                return m_labelView.Visible;
            }
            set
            {
                EnsureChildControls();
                // The label and the list share one visibility setting, and the getter reads it
                // back from the label.
                m_labelView.Visible = m_listViews.Visible = value;
            }
        }

        public virtual bool ShowApplyButtons
        {
            get
            {
                EnsureChildControls();
                return m_buttonApply.Visible;
            }
            set
            {
                EnsureChildControls();
                m_buttonApply.Visible = value;
            }
        }

        public virtual bool ShowDeleteButton
        {
            get
            {
                EnsureChildControls();
                return m_buttonDelete.Visible;
            }
            set
            {
                EnsureChildControls();
                m_buttonDelete.Visible = value;
            }
        }

        public PolicyTargetStatusControl()
        {
        }

        protected virtual ISearchSelectProvider CreateQuickAddSearchProvider()
        {
            return new ResourceGroupSearchSelectProvider();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "ISSUE")]
        [SuppressMessage("Brareza.Common", "MSC1003:HardCodedText", Justification = "NOISSUE")]
        protected override void CreateChildControls()
        {
            // m_cache is added before any Cached* property is touched below, because those
            // properties read m_cache.
            base.CreateChildControls();
            
            m_cache.ID = "m_cache";
            this.Controls.Add(m_cache);

            m_grid.ID = "m_grid";
            this.Controls.Add(m_grid);

            m_buttonApply.ID = "m_ba";
            m_grid.ToolbarNoEnsureChildControls.ToolbarButtons.Add(m_buttonApply);

            m_quickAdd.HeaderText = _rm.GetString("quickAdd");
            m_buttonQuickAdd.Text = _rm.GetString("quickAdd");
            m_buttonQuickAdd.LeftIconUrl = "/Brareza/TaskManagement/images/quickApply.gif";
            m_buttonQuickAdd.ToolTip = _rm.GetString("quickApplyTip");
            // Quick add, the target selector and the recently used submenu become items under the
            // apply-to button rather than top-level toolbar buttons.
            m_buttonApply.ToolbarButtons.Add(m_buttonQuickAdd);

            m_tbbTarget.Text = _rm.GetString("targets");
            m_tbbTarget.LeftIconUrl = "/Brareza/TaskManagement/images/quickApply.gif";
            m_buttonApply.ToolbarButtons.Add(m_tbbTarget);

            m_tbbRecentlyUsed.Text = _rm.GetString("recentlyUsed");
            m_tbbRecentlyUsed.RightIconUrl = "/Brareza/TaskManagement/images/arrow.gif";
            m_buttonApply.ToolbarButtons.Add(m_tbbRecentlyUsed);
            // Runs a database query for the current user each time child controls are created.
            AddRecentlyUsedTargets(m_tbbRecentlyUsed);

            m_buttonDelete.ID = "m_bd";
            m_grid.Toolbar.ToolbarButtons.Add(m_buttonDelete);
            m_buttonDelete.Text = string.Empty;
            m_buttonDelete.ToolTip = Resources.GetString("removeSelectedItem");
            m_buttonDelete.LeftIconUrl = "/Brareza/TaskManagement/images/16x16/delete.gif";
            m_buttonDelete.DisabledLeftIconUrl = "/Brareza/TaskManagement/images/16x16/delete_dis.gif";

            m_labelView.ID = "m_lav";
            m_grid.ToolbarNoEnsureChildControls.MiddleControls.Add(m_labelView);
            m_labelView.CssClass = "AGridToolbarText";

            m_listViews.ID = "m_lv";
            m_grid.ToolbarNoEnsureChildControls.MiddleControls.Add(m_listViews);
            m_listViews.CssClass = "AGridToolbarText";

            // The first access here creates the quick-add search provider through
            // CreateQuickAddSearchProvider.
            m_quickAdd.DataProvider = CachedQuickAddDataProvider;
            m_quickAdd.ID = "m_qa";
            this.Controls.Add(m_quickAdd);

            // A change of view posts the page back, and OnPreRender then applies the new
            // selection.
            m_listViews.AutoPostBack = true;

            InitializeThingsThatWeMustInitializeEveryTimeForNoGoodReason();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "ISSUE")]  
        private void AddRecentlyUsedTargets(ToolbarButtonControl tbb)
        {
            // Asks for at most 5 recently used targets for the current user, with names in the
            // current UI culture.
            Guid userGuid = SecurityContextManager.GetGuidUserFromContext();
		
            List<Brareza.NS.ResourceManagement.DataAccessLayer.GuidNameRow> list = Brareza.NS.DataAccessLayer.DataAccessLayer<Brareza.NS.Targeting.DataAcceessLayer.ResourceTargetingDAL>.Instance.spGetRecentlyUsedTargets(userGuid, System.Globalization.CultureInfo.CurrentUICulture.Name, 5);
            if (list.Count > 0)
            { 
                foreach (Brareza.NS.ResourceManagement.DataAccessLayer.GuidNameRow row in list)
                {
                    ToolbarButtonControl b = new ToolbarButtonControl();
                    // The name is escaped before it becomes button text. The guid goes in Value,
                    // and every item shares one client click handler that reads it.
                    b.Text = Escaping.Escape(row.Name);
                     b.Value = row.Guid.ToString();
                    b.ClientSideOnClick = this.ClientID + "AddRecentTarget";
                    tbb.ToolbarButtons.Add(b);
                }   
            }
            else
            {
                // With no recent targets the whole submenu item is hidden instead of being left
                // empty.
                tbb.Visible = false;
            }            
         }

        protected virtual void InitializeThingsThatWeMustInitializeEveryTimeForNoGoodReason()
        {
            // Cleared first so that repeated calls don't duplicate the three items. Their values
            // are enum names, which Enum.Parse turns back into views.
            m_listViews.Items.Clear();
            m_listViews.Items.Add(new ListItem(_rm.GetString("appliedBy"), PolicyTargetStatusControlView.AppliedBy.ToString()));
            m_listViews.Items.Add(new ListItem(_rm.GetString("usersComputers"), PolicyTargetStatusControlView.Resources.ToString()));
            m_listViews.Items.Add(new ListItem(_rm.GetString("tasksRun"), PolicyTargetStatusControlView.TasksRun.ToString()));
            m_listViews.Style["width"] = "150px";
            
            m_buttonApply.Text = _rm.GetString("applyTo");
            m_buttonApply.LeftIconUrl = "/Brareza/TaskManagement/Images/applyTo.gif";
            m_buttonApply.RightIconUrl = "/Brareza/Taskmanagement/images/DropDownArrow1.gif";
            m_buttonComputers.Text = _rm.GetString("computers");
            m_buttonUsers.Text = _rm.GetString("users");
            m_labelView.Text = _rm.GetString("view");
        }

        protected virtual void m_listViews_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Enum.Parse throws if SelectedValue is not a member name of
            // PolicyTargetStatusControlView.
            CurrentView = (PolicyTargetStatusControlView)Enum.Parse(typeof(PolicyTargetStatusControlView), m_listViews.SelectedValue);
        }
        
        [SuppressMessage("Columbo", "JS2007:MethodRemovesInvalidPathCharacters", Justification = "NOISSUE")]
        [SuppressMessage("Brareza.Common", "MSLOC1000:InternationalizeClientScriptBlocks", Justification = "NOISSUE")]
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            EnsureChildControls();
        }

        [SuppressMessage("Columbo", "JS2007:MethodRemovesInvalidPathCharacters", Justification = "NOISSUE")]
        [SuppressMessage("Brareza.Common", "MSLOC1000:InternationalizeClientScriptBlocks", Justification = "NOISSUE")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "ISSUE")]
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The drop-down's selection is applied on every prerender. A DropDownList with items
            // and no explicit selection reports its first item, AppliedBy. This rebinds the grid
            // and throws if no data provider has been set.
            CurrentView = (PolicyTargetStatusControlView)Enum.Parse(typeof(PolicyTargetStatusControlView), m_listViews.SelectedValue);

            if (string.Empty == PageDirtyControlClientID)
            {
                throw new Exception("PageDirtyControlClientID was not set and we couldn't find a PageDirtyControl on the page");
            }

            // Keyed by type and ClientID, so each instance registers its block once. The ten
            // arguments fill placeholders {0} to {9} of the resource string in exactly this order,
            // so reordering them breaks the generated script.
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(PolicyTargetStatusControl), this.ClientID, string.Format(_rm.GetString("pagescript_nonlocalized"),
                                                                                this.ClientID,
                                                                                OpenComputerSelectorUrl,
                                                                                m_grid.Grid.ClientSideRefreshFunction,
                                                                                AddTargetCallbackUrl,
                                                                                OpenUserSelectorUrl,
                                                                                m_grid.Grid.ClientSideGridObject,
                                                                                RemoveTargetCallbackUrl,
                                                                                PageDirtyControlClientID,                                                                               
                                                                                m_grid.Toolbar.ClientID,
                                                                                m_quickAdd.ShowQuickRunNowFunction));

            m_buttonComputers.ClientSideOnClick = OpenComputerSelectorFunction;
            m_buttonUsers.ClientSideOnClick = OpenUserSelectorFunction;
            // These client function names use the same ClientID prefix that the script block above
            // is formatted with.
            m_grid.Grid.ClientSideOnRowDoubleClick = string.Format("{0}GridRowDrilldown", this.ClientID);
            m_buttonDelete.ClientSideOnClick = string.Format("{0}DeleteItems", this.ClientID);
            m_buttonQuickAdd.ClientSideOnClick = string.Format("{0}ShowQuickApply", this.ClientID);
            m_tbbTarget.ClientSideOnClick = string.Format("{0}OpenTargetSelector", this.ClientID);
            m_quickAdd.ClientSideOnQuickRunNow = string.Format("{0}QuickApply", this.ClientID);

            // Deleting is allowed only in the AppliedBy view. In the other views the button stays
            // visible but disabled.
            m_buttonDelete.Enabled = PolicyTargetStatusControlView.AppliedBy == CurrentView;

            m_quickAdd.HeaderText = _rm.GetString("quickAdd");

            this.Page.ClientScript.RegisterClientScriptInclude("common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511");
            this.Page.ClientScript.RegisterClientScriptInclude("XmlHttpHelpers.js", "/Brareza/TaskManagement/script/XmlHttpHelpers.js?v=8.1.4511");
        }

        protected virtual void Initialize()
        {
            // Resets to AppliedBy, which goes through SetCurrentView and rebinds the grid.
            CurrentView = PolicyTargetStatusControlView.AppliedBy;

            if (null == CachedDataProvider)
            {
                throw new Exception("DataProvider hasn't been set");
            }
        }

        /// <summary>
        /// Depth-first search in control order. The first PageDirtyControl found wins, and null
        /// comes back when there is none.
        /// </summary>
        protected virtual PageDirtyControl FindPageDirty(ControlCollection controls)
        {
            PageDirtyControl pageDirty = null;

            foreach (Control control in controls)
            {
                if (control is PageDirtyControl)
                {
                    pageDirty = (PageDirtyControl)control;
                }
                else
                {
                    pageDirty = FindPageDirty(control.Controls);
                }

                if (null != pageDirty)
                {
                    break;
                }
            }

            return pageDirty;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Web.HttpContext.set_Item(System.String,System.Object)")]
        protected virtual void SetCurrentView(PolicyTargetStatusControlView value)
        {
            if (null == CachedDataProvider)
            {
                throw new Exception("DataProvider hasn't been set");
            }

            BrarezaGridControlOptions options;
            IPolicyTargetGridDataTableProvider dp;

            // The provider returns both the grid options and the data-table provider for the
            // requested view through out parameters.
            CachedDataProvider.GetDataForView(value, out options, out dp);

            // Hands the session's target list to the data-table provider, which may be null if no
            // targets were stored.
            dp.ResourceTargets = ResourceTargets;
            
            // Stored in the session next to the ResourceTargets entry, under a key built from the
            // same SessionGuid.
            HttpContext.Current.Session[string.Format("{0}.PolicyTargetGridDataProvider", SessionGuid)] = dp;

            m_grid.Grid.Options = options;
            m_grid.Grid.DataProvider = dp;
            // Keeps the drop-down in step when the view is set in code rather than by the user.
            m_listViews.SelectedValue = value.ToString();
        }
    }
}
