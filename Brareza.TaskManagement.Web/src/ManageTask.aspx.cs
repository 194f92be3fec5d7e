/*
 * Shows one task item and lets the user edit and save it. The task lives in a session slot keyed
 * by the page instance guid. It is loaded on first access through Task and reused across
 * postbacks, and Init empties the slot on a fresh request. CreateChildControls builds the edit
 * control and a status control whose class the task itself supplies, and routes their Apply and
 * Cancel events to AcceptButton_Click and CancelButton_Click. Both handlers work on the cached
 * task. PreRender fills in version details and first-request notices, and Render appends a tree
 * refresh script after a successful save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.ItemManagement;


using Brareza.Common;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.Exceptions;

using Brareza.WebControls;
using System.IO;
using NSItemAttributes = Brareza.NS.ItemManagement.ItemAttributes;

namespace Brareza.TaskManagement.Web
{
    [Guid("99837069-79ed-4d79-a6e6-d402d6fb69a2")]
    public class ManageTask : Brareza.TaskManagement.UI.BrarezaPageInstanceCachePage, Brareza.TaskManagement.UI.IPageDirtyControlPage
    {
        #region Protected member variables...

        [Obsolete("This is no longer used.  Use m_cachedTask instead.")]
        protected IBaseTask m_task;
        /// <summary>
        /// Built in CreateChildControls with the same session key as this page (CachedTaskName), so
        /// it works on the same cached task object.
        /// </summary>
        protected Brareza.TaskManagement.UI.TaskControls.TaskEditControl m_taskEditControl;

        /// <summary>
        /// Added to the page hidden on every request; Page_Load makes it visible only when the page
        /// runs as an edit dialog.
        /// </summary>
        private Brareza.TaskManagement.UI.Controls.DialogBannerBottomControl m_okCancel = new Brareza.TaskManagement.UI.Controls.DialogBannerBottomControl();

        /// <summary>
        /// Set only after Task.Save succeeds in AcceptButton_Click; Render reads it to decide
        /// whether to emit the tree refresh script.
        /// </summary>
        protected bool m_bRefreshTree;
        protected Label lblStatusControlDescription = new Label();
        /// <summary>
        /// Its class comes from the task, and every use casts it to ITaskEditControl, so that class
        /// must implement that interface as well as derive from WebControl.
        /// </summary>
        protected WebControl m_taskStatusControl;

        protected HtmlGenericControl title;
        protected HtmlForm mainForm;
        protected VirtualWindowManagerControl windowManager;
        protected BreadCrumbControl m_BreadCrumb;
        protected HelpControl m_helpCtrl;
        protected PageTitleControl m_PageTitle;
        protected Label m_modifiedDetails;
        protected StatusPanelControl m_statusPanel;
        protected ExpandableSectionControl m_topSection;
        protected PlaceHolder m_placeTaskControl;
        protected ExpandableSectionControl m_bottomSection;
        protected PlaceHolder m_placeTaskStatusControl;
        protected PageDirtyControl m_basePageDirtyCtrl;
        protected Brareza.TaskManagement.UI.Controls.TaskManagementPersonalizationControl m_basePersonalization;

        #endregion


        #region Protected properties...

        /// <summary>
        /// Parsed again from the request on every access; nothing here handles a missing ItemGuid
        /// parameter.
        /// </summary>
        protected NSItemGuid ItemGuid { get {
            return new NSItemGuid(Request.Params["ItemGuid"]);
        } }
        
        /// <summary>
        /// The page instance guid prefix keeps tasks apart when several of these pages are open in
        /// one session.
        /// </summary>
        private string CachedTaskName { get { return m_pageInstanceGuid + ".CachedTask"; } }
        /// <summary>
        /// A null value means no task is loaded yet; Task loads one on demand.
        /// </summary>
        private Object m_cachedTask
        {
            get
            {
                return Session[CachedTaskName];
            }
            set
            {
                Session[CachedTaskName] = value;
            }
        }

        /// <summary>
        /// Loads lazily: the first read after the slot is cleared calls LoadTaskAndCache, and later
        /// reads return the same session object with any unsaved changes.
        /// </summary>
        protected IBaseTask Task
        {
            get
            {
                if ( m_cachedTask == null )
                    LoadTaskAndCache();
                return (IBaseTask) m_cachedTask;
            }
        }

        /// <summary>
        /// True only for a Preview value equal to "true" in any letter case; a value such as "1" or
        /// "yes" gives false.
        /// </summary>
        protected bool PreviewMode
        {
            get
            {
                string strValue = Request.QueryString["Preview"];

                if ( string.IsNullOrEmpty(strValue) ) return false;
                if ( string.Compare(strValue, "true", StringComparison.OrdinalIgnoreCase) != 0 ) return false;

                return ( true );
            }
        }
        
        /// <summary>
        /// Same rule as PreviewMode, applied to the EditDialog query value.
        /// </summary>
        protected bool IsEditDialog
        {
            get
            {
                string strEditDialog = Request.QueryString["EditDialog"];

                if ( string.IsNullOrEmpty(strEditDialog) ) return false;
                if ( string.Compare(strEditDialog, "true", StringComparison.OrdinalIgnoreCase) != 0 ) return false;

                return (true);
            }
        }

        #endregion

        #region Constructors and other initializers...


        public ManageTask()
        {
            Init += ManageTask_Init;
            Load += Page_Load;
            PreRender += ManageTask_PreRender;
        }


        /// <summary>
        /// Without a History parameter it loads the item's version by ItemGuid. If the user can
        /// edit it and it is not hierarchy managed, that version is swapped for a writeable item so
        /// Save can persist changes. With History present it loads the version named by
        /// versionGuid, and ItemGuid plays no part.
        /// </summary>
        virtual protected void LoadTaskAndCache()
        {
            IBaseTask taskTemp;

            if ( Page.Request.QueryString["History"] == null ) 
            {
                // Get the version item.
                taskTemp = ( IBaseTask ) VersionItem.GetVersion( this.ItemGuid );

                // check to see if we should get the real item.
                if ( taskTemp.UserCanEdit && !Brareza.NS.ItemManagement.ItemHelper.IsHierarchyManaged( taskTemp ) )
                {
                    taskTemp = ( IBaseTask ) Brareza.NS.ItemManagement.Item.GetItem( this.ItemGuid.Guid, ItemLoadFlags.Writeable );
                }
            }
            else 
            {
                taskTemp = ( IBaseTask ) VersionItem.GetVersion( new ItemVersionGuid( Page.Request.QueryString["versionGuid"] ) );
            }

            // Overwrites whatever was cached, so any unsaved changes on the earlier object are
            // dropped.
            m_cachedTask = taskTemp;
        }

        #endregion


        #region Event Handlers...

        /// <summary>
        /// Clearing the slot on a first, non-callback request makes the next Task read reload from
        /// storage; postbacks keep the edited copy.
        /// </summary>
        protected void ManageTask_Init( Object sender, EventArgs e )
        {
            if ( (!Page.IsPostBack) && (!this.IsComponentArtCallback) )
            {
                m_cachedTask = null;
            }

            m_BreadCrumb.DataProvider = new Brareza.NS.UI.DataProviders.NSBreadCrumbProvider( this );
            m_PageTitle.DataProvider = new Brareza.NS.UI.DataProviders.NSPageTitleProvider( this );
        }


        /// <summary>
        /// Before saving, the cached task's name is set to the stored item's name, and then both
        /// controls copy their values onto the task. Dirty state and the tree refresh flag change
        /// only if Save returns without throwing.
        /// </summary>
        protected void AcceptButton_Click(object sender, EventArgs e)
        {
            try
            {
                m_statusPanel.RemoveAllMessages();

                //get the latest
                ItemVersionGuid itemVersionGuidLatest = ItemVersionCache.GetLatestVersionGuidForItem( this.ItemGuid );
                // The name check runs only when the version cache has a latest version and that
                // version loads. The name is then read from a fresh, non-writeable load of the
                // item.
                if ( null != itemVersionGuidLatest)
                {
                    IBaseTask taskLatest = ( IBaseTask ) VersionItem.GetVersion( itemVersionGuidLatest );
                    if ( null != taskLatest )
                    {
                        taskLatest = ( IBaseTask ) Brareza.NS.ItemManagement.Item.GetItem( this.ItemGuid.Guid );

                        if ( this.Task.Name != taskLatest.Name )
                        {
                            //set the name back...
                            this.Task.Name = taskLatest.Name;
                        }
                    }
                }

                // Order matters: the edit control writes first, then the status control, and only
                // after both does the task persist.
                m_taskEditControl.SaveTaskValues(Task);
                ((Brareza.TaskManagement.UI.ITaskEditControl)m_taskStatusControl).SaveTaskValues(Task);
                Task.Save();
                m_statusPanel.AddMessage(string.Format(Resources.GetString("taskSaved"), Escaping.Escape(Task.Name, EscapeFor.None)), StatusType.Info);
                m_basePageDirtyCtrl.Dirty = false;
                
                m_bRefreshTree = true;
            }
            catch(Exception ex)
            {
                // A UIValidationException anywhere in the exception chain shows its own message.
                // Any other failure is logged with the task guid in braced "B" form, and the user
                // sees a generic error.
                Brareza.TaskManagement.UI.Exceptions.UIValidationException valEx = ex.FindExceptionByType<UI.Exceptions.UIValidationException>();
                if (valEx != null)
                {
                    m_statusPanel.AddMessage(valEx.Message, StatusType.Error);
                }
                else
                {
                    Brareza.NS.Logging.EventLog.ReportException("An exception occurred saving task " + Task.Guid.ToString("B"), ex);
                    m_statusPanel.AddMessage(Resources.GetString("saveError"), StatusType.Error);
                }
            }

        }

        /// <summary>
        /// Empties the version cache, reloads the task over the session copy, and resets both
        /// controls from it, which discards all pending edits and marks the page clean.
        /// </summary>
        protected void CancelButton_Click(object sender, EventArgs e)
        {
            ItemVersionCache.Clear();
            LoadTaskAndCache();
            InitializeControls();

            m_statusPanel.RemoveAllMessages();
            m_statusPanel.AddMessage(Resources.GetString("taskChangeCanceled"), StatusType.Info);
        }

        #endregion


        #region Class overrides...
        

        /// <summary>
        /// Runs on every request, so the controls are rebuilt and the event handlers wired again
        /// each time. Reading Task here loads the task if Init just cleared the slot.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            m_statusPanel.RemoveAllMessages();

            m_taskEditControl = new Brareza.TaskManagement.UI.TaskControls.TaskEditControl( this.ItemGuid, true, m_basePageDirtyCtrl );
            m_taskEditControl.CachedTaskName = CachedTaskName;
            m_taskEditControl.ID = "m_editControl";
            m_placeTaskControl.Controls.Add(m_taskEditControl);

            //
            // Create the control inside the bottom section that will handle the task instance grid.
            //
            m_taskStatusControl = (WebControl) Brareza.NS.ClassActivator.CreateInstance( Task.TaskInstancesStatusGridControl.Guid );
            // Fixed IDs keep posted values and state mapped to the same controls across postbacks.
            m_taskStatusControl.ID = "m_taskStatusControl";
            ((Brareza.TaskManagement.UI.ITaskEditControl)m_taskStatusControl).SetTaskInstance(Task);
            m_placeTaskStatusControl.Controls.Add(m_taskStatusControl);

            m_taskEditControl.ApplyClick += new EventHandler( AcceptButton_Click );
            m_taskEditControl.CancelClick += new EventHandler( CancelButton_Click );
                                            
            lblStatusControlDescription.ID = "taskStatusControlDescription";
            m_bottomSection.HeaderControls.Add(lblStatusControlDescription);
  
            // Guid.ToString() gives the hyphenated form without braces, so the braces are added
            // here.
            this.m_helpCtrl.PageID = "{" + Task.TaskTypeItem.Guid.ToString() + "}";
            
            // The default Guid.ToString form is lowercase, which is what this lowercase literal is
            // compared with. A match uses this module's product guid for help, and any other
            // product guid is passed through unchanged.
            if(this.Task.ProductGuid.ToString()=="d1341aa4-95d3-4335-ad2f-a7f3389783b6")
                this.m_helpCtrl.ProductID = Brareza.TaskManagement.Constants.Guids.Product.ToString();
            else
                this.m_helpCtrl.ProductID = this.Task.ProductGuid.ToString();

            this.m_okCancel.Visible = false;
            this.Controls.Add( this.m_okCancel );
        }


        /// <summary>
        /// Renders only the child controls, then adds the refresh script when a save succeeded in
        /// this request.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.RenderChildren(writer);

            if (m_bRefreshTree)
            {
                writer.WriteLine("<script language=\"javascript\" type=\"text/javascript\">");

                // When there is no parent folder, Guid.Empty is used, so the message payload
                // becomes the empty guid followed by ",false,true".
                Guid parentFolder = Brareza.NS.ItemManagement.Item.GetParentFolderGuidNullable(this.ItemGuid.Guid).GetValueOrDefault(Guid.Empty);

                // Braces are doubled because the text goes through string.Format. The typeof check
                // and try/catch let the script do nothing when the top frame has no messaging
                // function.
                writer.WriteLine(@"
                                if ( (typeof(top.MessagingCtrl_SendMessage) != 'undefined') )
                                {{ 
                                    try
					                {{
                                        top.MessagingCtrl_SendMessage( 'refreshnode', '{0},false,true' );
                                    }}
						            catch(e) {{}}
                                }}
					        ", parentFolder);
                
                writer.WriteLine("</script>");
            }
        }


        #endregion

        #region Public/internal/protected methods...


        /// <summary>
        /// Called on a first request and after Cancel; it makes both controls show the task as it
        /// is now cached.
        /// </summary>
        protected void InitializeControls()
        {
            // Reset the state of the controls to reflect what is in the database.
            m_taskEditControl.ResetControl();
            ((Brareza.TaskManagement.UI.ITaskEditControl)m_taskStatusControl).ResetControl(Task);

            m_basePageDirtyCtrl.Dirty = false;
        }


        #endregion

        #region Event Handlers...

        /// <summary>
        /// EnsureChildControls must run first so the status control and sections exist before they
        /// are inspected below.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs args)
        {
            this.EnsureChildControls();

            this.title.InnerText = Resources.GetString("manageTask");
            
            //if the item is a package instance
            if(m_taskStatusControl is Brareza.TaskManagement.UI.TaskControls.TaskInstanceGridControl 
                && Request.UrlReferrer != null 
                && Request.UrlReferrer.LocalPath.ToLower().IndexOf("previewitempicker.aspx") > -1)
            {
                // Runs only when the status control is a TaskInstanceGridControl and the referring
                // page path contains previewitempicker.aspx in any case. The client function name
                // is built from the control's ClientID, and any script error is swallowed.
                Page.ClientScript.RegisterStartupScript(typeof(string), ClientID + "_disableScheduleFromAddExisting",
                    string.Format("<script>try{{ {0}_DisableScheduleButton(); }} catch(e){{}}</script>",
                    m_taskStatusControl.ClientID));
            }

            // Dialog and preview views both drop the status grid section and the breadcrumb.
            if ( this.IsEditDialog || this.PreviewMode )
            {
                this.m_bottomSection.Visible = false;
                this.m_BreadCrumb.Visible = false;
            }

            // In edit dialog mode the close button runs onClose on the client and does not post
            // back.
            if ( this.IsEditDialog )
            {
                m_okCancel.Visible = true;
                m_okCancel.ConfirmationControl.Type = Brareza.WebControls.PageConfirmationType.Cancel; 

                m_okCancel.ConfirmationControl.EnablePostbackOnButtonClick = false;

                m_okCancel.ConfirmationControl.ButtonClose.ClientSideOnClick = "return onClose();";
                                          
                // onClose closes at once when the client dirty control is clean. When it is dirty,
                // it prompts, and it marks the page clean and closes only if the user confirms.
                Page.ClientScript.RegisterClientScriptBlock(typeof(String), "dialogClose", @"
                <script>
                function onClose() 
                { 
                    var okToClose = true;
                    if(m_basePageDirtyCtrl.dirty)
                    {
                        okToClose = m_basePageDirtyCtrl.manualPrompt();
                        
                        if(okToClose)
                        {
                            m_basePageDirtyCtrl.setClean();
                            tmCommonCloseDialogWindow(); 
                        }
                    }
                    else
                    {
                        tmCommonCloseDialogWindow(); 
                    }
                }</script>");
            }
            
            // Controls are reset only on a first request, so postbacks keep the values the user
            // entered.
            if((!Page.IsPostBack)&&(!this.IsComponentArtCallback))
            {
                InitializeControls();
            }
        }

        protected void RegisterPageScript()
        {
            m_basePageDirtyCtrl.ClientSideOnClean = "g_pageOnGoesCleanHandler()";
            m_basePageDirtyCtrl.ClientSideOnDirty = "g_pageOnGoesDirtyHandler()";
        }

        
        /// <summary>
        /// iVersions counts earlier versions: version 3 gives 2 and shows a history link, while
        /// version 1 gives 0 and shows no link.
        /// </summary>
        protected void ManageTask_PreRender(object sender, EventArgs e)
        {       
            int iVersions = ((IItemVersion)this.Task).Version - 1;

            m_topSection.HeaderText = m_taskEditControl.ControlDescription;
            m_modifiedDetails.Controls.Add(new LiteralControl(string.Format("<nobr>{0}</nobr><br>", string.Format(Resources.GetString("mtVersionHistModifiedBy"), Task.ModifiedBy ))));
            m_modifiedDetails.Controls.Add(new LiteralControl(string.Format("<nobr>{0}</nobr><br>", string.Format(Resources.GetString("mtVersionHistModifiedDate"), Task.ModifiedDate))));
            m_modifiedDetails.Style["font-family"] = "verdana";
            m_modifiedDetails.Style["font-size"] = "11px";

            if(iVersions > 0)
            {
                // The query string goes into a JavaScript string inside an HTML attribute, so it
                // is first JavaScript-encoded and then attribute-encoded.
                string queryString = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(Request.QueryString.ToString()));
                m_modifiedDetails.Controls.Add(new LiteralControl(string.Format("<nobr><a href=\"javascript:void('')\" onclick=\"top.windowManager.openDialog('/Brareza/TaskManagement/TaskEditHistory.aspx?{0}', '', '800x580', null);return false;\">{1}</a></nobr><br>", queryString, string.Format(Resources.GetString("taskModifiedCount"), iVersions))));
            }

            m_bottomSection.HeaderText = ((Brareza.TaskManagement.UI.ITaskEditControl)m_taskStatusControl).ControlDescription;
            // Falls back to a resource header when the status control gives an empty description.
            if (string.Empty == m_bottomSection.HeaderText) m_bottomSection.HeaderText = Resources.GetString("statussectionheader");

            // These notices are added only on a first request.
            if(!Page.IsPostBack)
            {
                //do we can edit?
                CheckSecurity();

                //used by other items?
                CheckTaskReferences();
            }

            if ( (!Page.IsPostBack ) && ( Task is Brareza.TaskServerTasks.ScriptTask.ScriptTask ) )
            {
                Brareza.TaskServerTasks.ScriptTask.ScriptTask ScriptTask = ( Brareza.TaskServerTasks.ScriptTask.ScriptTask ) Task;

                if ( ScriptTask.TaskContainsInvalidCredentials)
                {
                    m_statusPanel.AddMessage( Resources.GetString("containsInvalidCredentials"), StatusType.Warning );
                }
            }

            RegisterPageScript();

            //hide the task details group box if it has no content
            foreach(WebControl taskControl in ((Control)this.m_taskEditControl).Controls.Cast<WebControl>()
                .Where( taskControl => taskControl.ID == "m_panelTop")
                .Select( taskControl => new { taskControl, taskControl.Controls })
                .Where( a => a.Controls != null)
                .Select( a => a.Controls[0] as WebControl))
                {
                    // Shows the top section only when the first child of the edit control's
                    // m_panelTop panel has children of its own.
                    m_topSection.Visible = taskControl.HasControls();
            }
        }

        /// <summary>
        /// Joins the names of every job and task-based policy that references this task into one
        /// escaped, comma-separated message; two references give "A, B". The wording depends on
        /// whether the task is itself a job.
        /// </summary>
        private void CheckTaskReferences()
        {
            List<Guid> guidReferences = Task.GetJobReferences();
            guidReferences.AddRange( Task.GetTaskBasedPolicyReferences() );

            if(guidReferences.Count > 0)
            {
                StringWriter sw = new StringWriter();
                bool bFirst = true;

                foreach(Guid guidRef in guidReferences)
                {
                    if(!bFirst) sw.Write(", ");
                    else bFirst = false;

                    sw.Write(Escaping.Escape(Item.GetName(guidRef), EscapeFor.None));
                }

                m_statusPanel.AddMessage(string.Format(( Task is Brareza.TaskManagement.Jobs.IBaseJob ) ? Resources.GetString("jobUsedByItem") : Resources.GetString("taskUsedByItem"), sw.ToString()), StatusType.Info);
            }
        }
        /// <summary>
        /// Each failing check adds its own info message, so several may appear together, in job or
        /// task wording. Non-job tasks get one more check for system tasks that are read-only.
        /// </summary>
        private void CheckSecurity()
        {
            if(Task is Brareza.TaskManagement.Jobs.IBaseJob)
            {
                if(!Task.UserCanEdit) m_statusPanel.AddMessage(Resources.GetString("userCantModifyJob"), StatusType.Info);
                if(!Task.UserCanRun) m_statusPanel.AddMessage(Resources.GetString("userCantRunJob"), StatusType.Info);
                if((Task.ItemAttributes & NSItemAttributes.ReadOnly) != NSItemAttributes.None) m_statusPanel.AddMessage(Resources.GetString("readOnlyJob"), StatusType.Info);
                if(Brareza.NS.ItemManagement.ItemHelper.IsHierarchyManaged(Task)) m_statusPanel.AddMessage(Resources.GetString("hierarchyManagedJob"), StatusType.Info);
            }
            else
            {
                if(!Task.UserCanEdit) m_statusPanel.AddMessage(Resources.GetString("userCantModifyTask"), StatusType.Info);
                if(!Task.UserCanRun) m_statusPanel.AddMessage(Resources.GetString("userCantRunTask"), StatusType.Info);
                if((Task.ItemAttributes & NSItemAttributes.ReadOnly) != NSItemAttributes.None) m_statusPanel.AddMessage(Resources.GetString("readOnlyTask"), StatusType.Info);
                if(Brareza.NS.ItemManagement.ItemHelper.IsHierarchyManaged(Task)) m_statusPanel.AddMessage(Resources.GetString("hierarchyManagedTask"), StatusType.Info);
                // Both flags must be set: with only ReadOnly, the masked value ReadOnly does not
                // equal ReadOnly|System, so no message is added.
                if((((NSItemAttributes.ReadOnly | NSItemAttributes.System) & Task.ItemAttributes) == (NSItemAttributes.ReadOnly | NSItemAttributes.System)) && Brareza.NS.Server.IsParentNS()) 
                    m_statusPanel.AddMessage(Resources.GetString("readOnlySystemTask"), StatusType.Info);
            }   
        }           


        #endregion

        #region IPageDirtyControlPage Members

        /// <summary>
        /// Lets the page-dirty infrastructure reach the same control that the save and cancel paths
        /// mark clean.
        /// </summary>
        public virtual PageDirtyControl PageDirtyControl
        {
            get { return m_basePageDirtyCtrl; }
        }

        #endregion
    }
}
