using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.TaskManagement;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.UI.DataProviders;
using Brareza.Common;
using Brareza.TaskManagement.Jobs;
using ItemAttribute = Brareza.NS.ItemManagement.ItemAttributes;

namespace Brareza.TaskManagement.Web
{
    /// <summary>
    /// Summary description for TaskVersionView.
    /// </summary>
    [Guid("22157bfb-4f46-42e0-be08-a80dfe308486")]
    public class TaskVersionView : BrarezaPageInstanceCachePage
    {
        #region Member Variables
        /// <summary>
        /// Set as a side effect of every read of Task, so it holds whatever task the last read
        /// returned.
        /// </summary>
        protected IBaseTask m_task;

        // Task Editor Controls Declaration
        protected TaskEditControl m_taskEditControl;

        protected System.Web.UI.HtmlControls.HtmlGenericControl title;
        protected System.Web.UI.HtmlControls.HtmlForm mainForm;

        protected Label m_versionName;
        protected Label m_versionDescription;
        protected StatusPanelControl m_statusPanel;
        protected SectionHeadingControl m_scriptDetailSection;
        protected PlaceHolder m_placeTaskControl;
        protected PageDirtyControl m_basePageDirtyCtrl;
        protected PersonalizationControl m_basePersonalization;
        #endregion Member Variables

        #region Properties
        /// <summary>
        ///  Gets the Item GUID.
        /// </summary>
        protected NSItemGuid ItemGuid
        {
            get 
            {
                // Built fresh from the request on every read; the value is not cached on the page.
                return new NSItemGuid(Request.Params["ItemGuid"]);
            }
        }

        /// <summary>
        ///  Gets the Cached Task GUID Name.
        /// </summary>
        private string CachedTaskName
        {
            get 
            {
                // Keyed by the page instance GUID so that two open copies of this page in one
                // session keep separate cached tasks.
                return m_pageInstanceGuid + ".CachedTask"; 
            }
        }

        /// <summary>
        ///  Gets the Cached Task.
        /// </summary>
        private object m_cachedTask
        {
            get 
            {
                // Backed by session state, so the task survives postbacks and ComponentArt
                // callbacks until Init clears it on a fresh load.
                return Session[CachedTaskName]; 
            }
            set 
            {
                Session[CachedTaskName] = value; 
            }
        }

        /// <summary>
        ///  Gets the Task.
        /// </summary>
        protected IBaseTask Task
        {
            get
            {
                // The lookup runs only on the first read per page instance; later reads, postbacks
                // included, reuse the session copy.
                if (m_cachedTask == null)
                {                    
                    // Try to load the item in the normal Item View way.
                    IBaseTask item = (IBaseTask)VersionItem.GetVersion(ItemGuid);

                    //check to see if we are trying to load a revision out Item History?
                    if (Page.Request.QueryString["History"] != null)
                    {
                        // With History on the query string, the version named by versionGuid
                        // replaces the ItemGuid lookup, so both must be present for history views.
                        item = (IBaseTask)VersionItem.GetVersion(new ItemVersionGuid(Page.Request.QueryString["versionGuid"]));                        
                    }


                    //store the item in local cache (using old member used by the other controls)
                    //cache it locally
                    m_cachedTask = item;
                }
                // The session holds an object, so this cast is what gives the task its IBaseTask
                // type.
                m_task = (IBaseTask)m_cachedTask;
                return m_task;
            }
        }

        /// <summary>
        ///  Gets a value whether the Task Edit is in Modal Dialog mode.
        /// </summary>
        private bool IsModalDialog
        {
            get
            {
                string modalDialog = Request.QueryString["Dialog"];
                // Only a case-insensitive "true" turns dialog mode on; a missing, empty or other
                // value leaves it off.
                return (!String.IsNullOrEmpty(modalDialog) && String.Compare(modalDialog, "true", StringComparison.OrdinalIgnoreCase) == 0);
            }
        }

        /// <summary>
        ///  Gets a value whether this is preview mode.
        /// </summary>
        protected bool PreviewMode
        {
            get
            {
                var preview = Request.Params["Preview"];
                // Reads Request.Params, so Preview can come from the query string, form or
                // cookies, unlike Dialog, which is read from the query string only.
                return (!String.IsNullOrEmpty(preview) && String.Compare(preview, "true", StringComparison.OrdinalIgnoreCase) == 0);
            }
        }
        #endregion Properties

        #region Constructor
        public TaskVersionView()
        {
            // Handlers are wired here rather than by AutoEventWireup, so the method names carry no
            // meaning to the framework.
            Init += new EventHandler(TaskVersionView_Init);
            Load += new EventHandler(Page_Load);
            PreRender += new EventHandler(TaskVersionView_PreRender);
        }
        #endregion Constructor

        #region Page Event Handlers
        /// <summary>
        /// This method is called to create control hierarchies needed for post back processing.
        /// </summary>
        protected void TaskVersionView_Init(object sender, EventArgs e)
        {
            // Clean up any cached session state of the task that may be left-over from before
            if ((!Page.IsPostBack) && (!IsComponentArtCallback))
            {
                // Only a first, full load drops the cached task; postbacks and callbacks must keep
                // it, or the version being viewed would be reloaded.
                m_cachedTask = null;
            }
        }

        /// <summary>
        /// Creates descendent controls on this page.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            m_basePersonalization.PersonalizationProvider = new NSPersonalizationProvider();

            // The edit control gets the same page-dirty control and session key as the page, so
            // both read the same cached task.
            m_taskEditControl = new TaskEditControl(ItemGuid, false, m_basePageDirtyCtrl);
            m_taskEditControl.CachedTaskName = CachedTaskName;
            m_taskEditControl.ID = "m_editControl";

            // Added to the placeholder during CreateChildControls so that view state and postback
            // data reach it on later requests.
            m_placeTaskControl.Controls.Add(m_taskEditControl);

            // The window manager is only needed when the page is opened as a modal dialog.
            if (IsModalDialog)
            {
                VirtualWindowManagerControl winMgr = new VirtualWindowManagerControl();
                winMgr.ID = "windowManager";
                Controls.Add(winMgr);
            }
        }


        /// <summary>
        /// Initialize the simple controls.
        /// </summary>
        protected void InitializeControls()
        {
            // Set default values in the form
            m_taskEditControl.ResetControl();
            m_basePageDirtyCtrl.Dirty = false;
        }

        /// <summary>
        /// Page.Load event.
        /// </summary>
        protected void Page_Load(object sender, EventArgs args)
        {
            // Make sure that the child controls are created
            EnsureChildControls();

            // Initialize the simple labels
            //
            title.InnerText = Resources.GetString("manageTask");
            // Name and description are HTML-encoded because they are placed into Label text as
            // markup.
            m_versionName.Text = Page.Server.HtmlEncode(Task.Name);
            m_versionDescription.Text = Page.Server.HtmlEncode(Task.Description);

            // Initialize simple controls
            if ((!Page.IsPostBack) && (!IsComponentArtCallback))
            {
                // Defaults are applied only on a first load, so values restored on postback are
                // not overwritten.
                InitializeControls();
            }

            // Runs on every request: this page always shows the version read-only with a warning.
            m_statusPanel.AddMessage(Resources.GetString("cannotEditTask"), StatusType.Warning);
            m_taskEditControl.Enabled = false;
        }

        /// <summary>
        /// This function registers client scripting for interactivity between
        /// hidden controls and visible controls,
        /// plus registers the needed javascript for this page.
        /// </summary>
        protected void RegisterPageScript()
        {
            // Any change immediately marks the page clean again, so a read-only view never prompts
            // about unsaved edits.
            m_basePageDirtyCtrl.ClientSideOnDirty = "m_basePageDirtyCtrl.setClean()";
        }

        /// <summary>
        /// TaskEdit.PreRender
        /// </summary>
        protected void TaskVersionView_PreRender(object sender, EventArgs e)
        {
            // Set in PreRender, after the edit control has loaded its task, so the heading matches
            // the shown control.
            m_scriptDetailSection.Text = m_taskEditControl.ControlDescription;
            // The first time the page has loaded, initialize the values of the scripts and the like.
            if (!Page.IsPostBack)
            {
                // The warnings are added only on the first load; the status panel is relied on to
                // keep them across postbacks.
                CheckTaskReferences();
                CheckSecurity();
            }
            // Setup necessary scripts
            RegisterPageScript();
        }

        /// <summary>
        /// Checks security privileges and, where the user lacks permissions or the item
        /// is read-only or hierarchy managed, adds warnings to the status panel.
        /// </summary>
        private void CheckSecurity()
        {
            // Jobs and plain tasks show the same four checks with different resource strings.
            if (Task is IBaseJob)
            {
                if (!Task.UserCanEdit)
                {
                    m_statusPanel.AddMessage(Resources.GetString("userCantModifyJob"), StatusType.Warning);
                }
                if (!Task.UserCanRun)
                {
                    m_statusPanel.AddMessage(Resources.GetString("userCantRunJob"), StatusType.Warning);
                }
                // Tests the ReadOnly bit against the attribute flags; any other bits set do not
                // matter.
                if ((Task.ItemAttributes & ItemAttribute.ReadOnly) != 0)
                {
                    m_statusPanel.AddMessage(Resources.GetString("readOnlyJob"), StatusType.Warning);
                }
                if (ItemHelper.IsHierarchyManaged((IItem)Task))
                {
                   m_statusPanel.AddMessage(Resources.GetString("hierarchyManagedJob"), StatusType.Warning);
                }
            }
            else
            {
                if (!Task.UserCanEdit)
                {
                    m_statusPanel.AddMessage(Resources.GetString("userCantModifyTask"), StatusType.Warning);
                }
                if (!Task.UserCanRun)
                {
                    m_statusPanel.AddMessage(Resources.GetString("userCantRunTask"), StatusType.Warning);
                }
                if ((Task.ItemAttributes & ItemAttribute.ReadOnly) != 0)
                {
                    m_statusPanel.AddMessage(Resources.GetString("readOnlyTask"), StatusType.Warning);
                }
                if (ItemHelper.IsHierarchyManaged((IItem)Task))
                {
                    m_statusPanel.AddMessage(Resources.GetString("hierarchyManagedTask"), StatusType.Warning);
                }
            }
        }

        /// <summary>
        /// Checks to see if the current task is referneced by any jobs or task based policies, and if it is, displays a message
        /// </summary>
        private void CheckTaskReferences()
        {
            // Job references and task-based policy references share one list, so the count covers
            // both kinds.
            List<Guid> JobRefs = Task.GetJobReferences();
            JobRefs.AddRange(Task.GetTaskBasedPolicyReferences());
            if (JobRefs.Count > 0)
            {
                // Builds a comma-separated list of the referencing item names, each escaped for
                // HTML.
                StringWriter builder = new StringWriter();
                bool first = true;
                foreach (Guid jobRef in JobRefs)
                {
                    // The separator goes before every name except the first, so the list has no
                    // trailing comma.
                    if (!first)
                        builder.Write(", ");
                    else
                        first = false;
                    builder.Write(Escaping.Escape(Item.GetName(jobRef), EscapeFor.HtmlValue));
                }

                string message = !(Task is IBaseJob) ? Resources.GetString("taskUsedByItem") : Resources.GetString("jobUsedByItem");
                m_statusPanel.AddMessage(String.Format(message, builder.ToString()), StatusType.Warning);
            }
        }
        #endregion Page Event Handlers
    }
}
