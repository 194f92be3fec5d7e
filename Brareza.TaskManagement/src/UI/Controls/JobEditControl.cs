/*
 * A web control that edits a job as a tree of task and condition nodes, with a toolbar and dialogs
 * for adding nodes. A host sets the job with SetTaskInstance, which validates nested task
 * references, and loads it with ResetControl, which clones the job root into the tree.
 * CreateChildControls builds the dialog senders, toolbar, tree and checkbox. ServerJobEditControl
 * first fills the add actions and the picker URL that this step consumes. Load builds the toolbar
 * menus and PreRender registers client scripts, while dialog postbacks add nodes to the tree.
 * SaveTaskValues writes the tree back into the job and creates or updates one condition task per
 * condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Common.Security;
using Brareza.TaskManagement.Constants;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.TaskTypes;
using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Reflection;
using Brareza.Diagnostics.Utility;
using Brareza.TaskManagement.UI.Exceptions;

namespace Brareza.TaskManagement.UI.Controls
{
    [System.Runtime.InteropServices.Guid("3e2396ab-4518-45b2-9911-2e74c1517d02")]
    public abstract class JobEditControl : WebControl, ITaskEditControl, INamingContainer
    {
        /// <summary>
        /// Category name used for the profiler scope and for profile log entries in SaveTaskValues.
        /// </summary>
        private const string LogCategory = "JobEditControl";
        protected JobTreeControl m_jobTree;
        /// <summary>
        /// Picker URL that PreRender writes into the client open-dialog function.
        /// ServerJobEditControl sets it in CreateChildControls.
        /// </summary>
        protected string m_addExistingTaskAction = null;
        /// <summary>
        /// Job being edited, set by SetTaskInstance, ResetControl and SaveTaskValues.
        /// NewTasksFolderGuid and InitializeControls dereference it, so it must be set before child
        /// controls are created or the control is reset.
        /// </summary>
        protected IBaseJob m_job;
        /// <summary>
        /// Each action at index i gets a sender control "m_sds_{i}" in AddSenderControls and a
        /// submenu button in AddNewItemActions, so both loops depend on the same list in the same
        /// order.
        /// </summary>
        protected AddJobScriptIemActionCollection m_addItemActions = new AddJobScriptIemActionCollection();
        protected CheckBox m_checkFailIfTasksFail = new CheckBox();
        /// <summary>
        /// Calls EnsureChildControls so that CreateChildControls has put the tree into the control
        /// hierarchy before its root is read or replaced.
        /// </summary>
        protected BaseJobRoot JobRoot
        {
            get
            {
                EnsureChildControls();
                return ( m_jobTree.JobRootNode );
            }
            set
            {
                EnsureChildControls();
                m_jobTree.JobRootNode = value;
            }
        }
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(JobEditControl));

        /// <summary>
        /// PreRender applies the checkbox caption and styling only while this control's Initialized
        /// flag is false.
        /// </summary>
        protected InitializedViewControl m_initialized = new InitializedViewControl();
        protected DialogSender m_addExistingTaskSend = new DialogSender();
        protected ToolbarControl m_toolbar = new ToolbarControl();
        protected ToolbarButtonControl m_buttonDelete = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonUp = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonEdit = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonDown = new ToolbarButtonControl();
        /// <summary>
        /// Maps generated sender IDs to senders so AddNewItemActions can find the sender for action
        /// i. Dictionary.Add throws on a repeated ID, so AddSenderControls can run only once per
        /// instance.
        /// </summary>
        protected Dictionary<string, SessionDialogSender> m_senderTable = new Dictionary<string, SessionDialogSender>();
        /// <summary>
        /// The folder is picked in this order: the job's parent folder, then the "newItemFolder"
        /// request parameter, then "ItemGuid", and otherwise Guid.Empty. A parameter that is not a
        /// valid GUID makes the Guid constructor throw FormatException.
        /// </summary>
        protected virtual Guid NewTasksFolderGuid
        {
            get
            {
                Guid newTasksFolderGuid = Guid.Empty;
                Guid? jobFolderGuid = Item.GetParentFolderGuidNullable(m_job.Guid);

                if ( jobFolderGuid.HasValue )
                {
                    newTasksFolderGuid = jobFolderGuid.Value;
                }
                else if ( Page.Request.Params[ "newItemFolder" ] != null )
                {
                    newTasksFolderGuid = new Guid( Page.Request.Params[ "newItemFolder" ] );
                }
                else if ( Page.Request.Params[ "ItemGuid" ] != null )
                {
                    newTasksFolderGuid = new Guid( Page.Request.Params[ "ItemGuid" ] );
                }

                return ( newTasksFolderGuid );
            }
        }
        public AddJobScriptIemActionCollection AddItemActions
        {
            get { return ( m_addItemActions ); }
            set { m_addItemActions = value; }
        }
        public string AddExistingTaskAction
        {
            set { m_addExistingTaskAction = value; }
            get { return ( m_addExistingTaskAction ); }
        }
        protected virtual bool FilterInternalParameters
        {
            get { return ( false ); }
        }
        /// <summary>
        /// Calls the virtual FilterInternalParameters before any subclass constructor body runs, so
        /// overrides should return a value that does not depend on subclass fields.
        /// </summary>
        public JobEditControl()
        {
            m_jobTree = new JobTreeControl( FilterInternalParameters );
            Style[ "display" ] = "block";
            Style[ "position" ] = "relative";
            Style[ "overflow" ] = "hidden";
            Style[ "padding" ] = "0px";
            Style[ "margin" ] = "0px";
            Style[ "#width" ] = "expression( eval( this.parentElement.clientWidth ) )";
            Style[ "#height" ] = "expression( eval( this.parentElement.clientHeight ) )";
        }
        /// <summary>
        /// Subscribes the Load and PreRender handlers, which build the menus and register the
        /// client scripts.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit( e );
            Load += JobEditControl_Load;
            PreRender += JobEditControl_PreRender;
        }

        /// <summary>
        /// Children are added in this order, which is also their render order through
        /// RenderChildren. The tree and the checkbox copy Enabled as it stands at creation time.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            m_initialized.ID = "m_initialized";
            Controls.Add( m_initialized );

            // Must come after AddItemActions is populated, because a sender is only created for
            // actions already in the list.
            AddSenderControls();

            m_addExistingTaskSend.ID = "m_addExistingTaskSend";
            Controls.Add( m_addExistingTaskSend );

            m_addExistingTaskSend.DialogWidth = 800;
            m_addExistingTaskSend.DialogHeight = 580;
            // Receives the selection from the add-existing picker dialog.
            m_addExistingTaskSend.PostBack += m_addExistingTaskSend_PostBack;

            m_toolbar.ID = "m_toolbar";
            Controls.Add( m_toolbar );

            m_jobTree.ID = "m_jobTree";
            m_jobTree.Enabled = Enabled;
            Controls.Add( m_jobTree );

            // Adding a condition node clears the fail-if-any-task-fails option.
            m_jobTree.OnConditionAdded += m_jobTree_OnConditionAdded;

            m_checkFailIfTasksFail.ID = "m_checkFailIfTasksFail";
            m_checkFailIfTasksFail.Enabled = Enabled;
            Controls.Add( m_checkFailIfTasksFail );
            // Clicking the checkbox calls setDirty on a client-side page object, which must exist
            // on the hosting page.
            m_checkFailIfTasksFail.Attributes.Add( "onclick", "m_basePageDirtyCtrl.setDirty()" );
        }

        /// <summary>
        /// Children are always rendered, but the menu script is written only when enabled, matching
        /// Load, which only creates the menu buttons when enabled.
        /// </summary>
        protected override void Render( HtmlTextWriter writer )
        {
            RenderChildren( writer );

            // hide if disabled
            if ( Enabled )
            {
                RenderMenuJavascript( writer );
            }
        }

        /// <summary>
        /// Creates one session dialog sender per add action, with ID "m_sds_{i}" and the action's
        /// dialog size. Every sender posts back to OnAddNew_Apply, which uses the sender argument
        /// to tell them apart.
        /// </summary>
        protected void AddSenderControls()
        {
            for ( int i = 0; i < m_addItemActions.Count; i++ )
            {
                AddJobScriptItemAction addItemAction = m_addItemActions[ i ];

                SessionDialogSender sds = new SessionDialogSender();

                // generate the ID
                sds.ID = string.Format( "m_sds_{0}", i );

                m_senderTable.Add( sds.ID, sds );

                Controls.Add( sds );

                sds.DialogWidth = addItemAction.DialogWidth;
                sds.DialogHeight = addItemAction.DialogHeight;
                sds.PostBack += OnAddNew_Apply;
            }
        }

        /// <summary>
        /// Adds a node for an existing task to the tree. The node's class comes from the task
        /// type's JobNodeType and is created by ObjectCreator, and the node points at the task's
        /// GUID. The read-permission check runs for every item, whatever the picker filtered, and
        /// when there is no authentication name the user appears as "&lt;unknown&gt;" in the
        /// message.
        /// </summary>
        protected void AddExistingItem( IBaseTask task )
        {
            // Check that user has read permission to task, give error if not
            // as this protects against backdoor exploitation of picker security

            if ( !SecurityCache.Demand( task.Guid, SecurityPermissionConstant.Read ) )
            {
                string message = "Failed to add item " + task.Guid
                    + " to job " + m_job.Guid
                    + ", because current user '" + ( SecurityContextManager.GetAuthenticationNameFromContext() ?? "<unknown>" )
                    + "' does not have required permission 'read' for item specified.";
                throw new System.UnauthorizedAccessException( message );
            }

            //Immutable
            BrarezaTaskType taskType = (BrarezaTaskType) Item.GetItem( task.TaskTypeItem.Guid, ItemLoadFlags.Default );
            // A missing task type stops the add with an exception before any node is created.
            if ( taskType == null )
            {
                throw new Exception( "Unable to load item " + task.TaskTypeItem );
            }

            BaseTaskJobNode taskJobNode = ( (BaseTaskJobNode) ObjectCreator.Create( taskType.JobNodeType ) );
            taskJobNode.TaskVersionGuid = new TaskVersionGuid( task.Guid );
            m_jobTree.AddNodeToJob( taskJobNode );
        }

        protected void RenderMenuJavascript( HtmlTextWriter writer )
        {
            // Builds a JavaScript array literal of Guid.Empty and the root node's GUID, passed as
            // the initially selected node.
            string selectedNodeGuid = String.Format( "[ '{0}', '{1}' ]", Guid.Empty, JobRoot.JobNodeGuid );

            // The "pagescript_nonlocalized" resource is a composite format string. Its {0} is this
            // control's ClientID, {1} the toolbar's ClientID and {2} the selected-node array.
            writer.Write(
                _rm.GetString( "pagescript_nonlocalized" ),
                this.ClientID,
                m_toolbar.ClientID,
                selectedNodeGuid );
        }

        /// <summary>
        /// Adds one submenu button per add action under the "New" button, pairing action i with
        /// sender "m_sds_{i}". The sender takes the tree's session item name, so the dialog result
        /// is stored where the tree expects it.
        /// </summary>
        protected void AddNewItemActions( ToolbarButtonControl rootCreateNew )
        {
            for ( int i = 0; i < m_addItemActions.Count; i++ )
            {
                AddJobScriptItemAction addItemAction = m_addItemActions[ i ];
                SessionDialogSender sds = m_senderTable[ string.Format( "m_sds_{0}", i ) ];
                
                // set the session item name..
                sds.SessionItemName = m_jobTree.SessionItemName;
                // create create-new submenu
                ToolbarButtonControl newTask = new ToolbarButtonControl();
                newTask.ID = string.Format( "AddNewSub{0}", i );
                rootCreateNew.ToolbarButtons.Add( newTask );

                // Each click script opens the sender's dialog at the action URL plus
                // selectedNodeGuid. The joiner is '?' when the URL has none and '&' otherwise:
                // "/a.aspx" becomes "/a.aspx?selectedNodeGuid={SelectedNodeGuid}" and
                // "/a.aspx?x=1" becomes "/a.aspx?x=1&selectedNodeGuid=...". The doubled braces
                // produce a literal token that the script replaces, at click time, with the value
                // of the tree's selected-node input.
                newTask.Text = addItemAction.Name;
                newTask.ToolTip = addItemAction.ToolTipText;

                // append the initial parameters to the end of the send/receive url
                string argSeperator = "&";

                // if the url doesn't already contain at least one param..
                if( -1 == addItemAction.DialogUrl.IndexOf( '?' ) )
                {
                    // then use ?...
                    argSeperator = "?";
                }

                // set the selectedNodeGuid param to the tag we will replace with the actual selectedNodeGuid on the client
                string url = string.Format( "{0}{1}selectedNodeGuid={{SelectedNodeGuid}}", addItemAction.DialogUrl, argSeperator );

                // Javascript + {SelectedNodeGuid} (this will be replaced by the currently selected guid at run-time)
                newTask.ClientSideOnClick = String.Format( "{0}( replaceAllCorrectly( '{1}', '{{SelectedNodeGuid}}', document.getElementById( '{2}' ).value ) );",
                                                           sds.ClientSideSendFunction, url, m_jobTree.SelectedNodeInputID );

            }
        }

        /// <summary>
        /// Builds the toolbar in this order: New with its submenu, Add existing, a break, Edit, Up,
        /// Down, a separator, then Delete. Load calls it only when the control is enabled.
        /// </summary>
        protected void CreateMenuItems()
        {
            ToolbarButtonControl createNew = new ToolbarButtonControl();
            createNew.ID = "createNew";
            createNew.Text = _rm.GetString( "new" );
            createNew.ToolTip = _rm.GetString( "addnewtooltip" );
            createNew.IconUrl = "/Brareza/TaskManagement/images/icn20new.gif";
            createNew.DisabledIconUrl = "/Brareza/TaskManagement/images/icn20New-Disabled.gif";
            createNew.RightIconUrl = "/Brareza/Taskmanagement/images/DropDownArrow1.gif";
            createNew.DisabledRightIconUrl = "/Brareza/Taskmanagement/images/DropDownArrow1.gif";
            createNew.Enabled = true;
            m_toolbar.ToolbarButtons.Add( createNew );
            AddNewItemActions( createNew );

            ToolbarButtonControl addExisting = new ToolbarButtonControl();
            addExisting.ID = "addExisting";
            addExisting.Text = _rm.GetString( "addexisting" );
            addExisting.ToolTip = _rm.GetString( "addexistingtooltip" );
            addExisting.IconUrl = "/Brareza/TaskManagement/images/icn20Add.gif";
            addExisting.DisabledIconUrl = "/Brareza/TaskManagement/images/icn20Add-disabled.gif";
            addExisting.Enabled = true;
            // Names the client function that PreRender registers, which opens the picker at
            // AddExistingTaskAction.
            addExisting.ClientSideOnClick = String.Format( "{0}OpenAddExistingDialog", ClientID );
            m_toolbar.ToolbarButtons.Add( addExisting );

            m_toolbar.ToolbarButtons.Add( new ToolbarBreakItemControl() );

            m_buttonEdit.ID = "m_buttonEdit";
            m_buttonEdit.Text = _rm.GetString( "edit" );
            m_buttonEdit.IconUrl = "/Brareza/TaskManagement/images/edit.gif";
            m_buttonEdit.DisabledIconUrl = "/Brareza/TaskManagement/images/edit_dis.gif";
            m_buttonEdit.ToolTip = _rm.GetString( "edittip" );
            // Edit, Up, Down and Delete delegate to the tree's client-side functions, which act on
            // the selected node.
            m_buttonEdit.ClientSideOnClick = m_jobTree.ClientSideOnEditFunction;
            m_toolbar.ToolbarButtons.Add( m_buttonEdit );

            m_buttonUp.ID = "m_buttonUp";
            m_buttonUp.IconUrl = "/Brareza/TaskManagement/images/icn20ArrowUp.gif";
            m_buttonUp.DisabledIconUrl = "/Brareza/TaskManagement/images/icn20ArrowUp-disabled.gif";
            m_buttonUp.ToolTip = _rm.GetString( "moveup" );
            m_buttonUp.ClientSideOnClick = m_jobTree.ClientSideOnMoveUpFunction;
            m_toolbar.ToolbarButtons.Add( m_buttonUp );

            m_buttonDown.ID = "m_buttonDown";
            m_buttonDown.IconUrl = "/Brareza/TaskManagement/images/icn20ArrowDown.gif";
            m_buttonDown.DisabledIconUrl = "/Brareza/TaskManagement/images/icn20ArrowDown-disabled.gif";
            m_buttonDown.ToolTip = _rm.GetString( "movedown" );
            m_buttonDown.ClientSideOnClick = m_jobTree.ClientSideOnMoveDownFunction;
            m_toolbar.ToolbarButtons.Add( m_buttonDown );

            m_toolbar.ToolbarButtons.Add( new ToolbarSeparatorControl() );

            m_buttonDelete.ID = "m_buttonDelete";
            m_buttonDelete.Text = _rm.GetString( "delete" );
            m_buttonDelete.IconUrl = "/Brareza/TaskManagement/images/16x16/delete.gif";
            m_buttonDelete.DisabledIconUrl = "/Brareza/TaskManagement/images/16x16/delete_dis.gif";
            m_buttonDelete.ToolTip = _rm.GetString( "deletetip" );
            m_buttonDelete.ClientSideOnClick = m_jobTree.ClientSideOnDeleteFunction;
            m_toolbar.ToolbarButtons.Add( m_buttonDelete );
        }
        /// <summary>
        /// Puts a clone of the job root into the tree, so edits do not touch the job's own root
        /// until SaveTaskValues assigns the tree's root back.
        /// </summary>
        protected void InitializeControls()
        {
            EnsureChildControls();
            JobRoot = m_job.Root.Clone();
            m_checkFailIfTasksFail.Checked = m_job.FailIfAnyTaskFails;
        }
        /// <summary>
        /// Subclass hook that SaveTaskValues calls after the root and the fail option are written
        /// to the job and before the conditions are cleared.
        /// </summary>
        protected virtual void OnSaveTaskValues( IBaseJob job )
        {
        }
        /// <summary>
        /// Ignores an empty return value or one containing "canceled" or "undefined". Otherwise it
        /// splits the comma-separated GUIDs and adds one node per task version in list order, so
        /// "g1,g2" adds two nodes.
        /// </summary>
        private void m_addExistingTaskSend_PostBack(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_addExistingTaskSend.DialogReturnValue)==false && m_addExistingTaskSend.DialogReturnValue.IndexOf("canceled",StringComparison.Ordinal) == -1 && m_addExistingTaskSend.DialogReturnValue.IndexOf("undefined",StringComparison.Ordinal) == -1)
            {
                List<Guid> selectedGuids = GuidOps.SplitAsList(m_addExistingTaskSend.DialogReturnValue, true, ',');

                foreach (Guid id in selectedGuids)
                {
                    ItemVersionGuid itemVersionGuid = new ItemVersionGuid(id);

                    IBaseTask task = (IBaseTask)VersionItem.GetVersion(itemVersionGuid);

                    AddExistingItem(task);
                }
            }
        }
        private void m_jobTree_OnConditionAdded(object sender, EventArgs e)
        {
          m_checkFailIfTasksFail.Checked = false;
        }
        /// <summary>
        /// Delete, Up and Down start disabled when no node is selected. Node clicks call a client
        /// function named from this control's ClientID.
        /// </summary>
        private void JobEditControl_Load( object sender, EventArgs e )
        {
            // preserve child controls on post back.
            EnsureChildControls();

            if ( Enabled )
            {
                // create the menu items.
                CreateMenuItems();

                if ( m_jobTree.SelectedNodeGuid.IsEmpty() )
                {
                    m_buttonDelete.Enabled = false;
                    m_buttonDown.Enabled = false;
                    m_buttonUp.Enabled = false;
                }

                m_jobTree.ClientSideOnNodeClick = string.Format( "{0}_treeNodeClick", ClientID );
            }
        }

        /// <summary>
        /// The caption and style are applied only before the control reports itself initialized.
        /// The startup script defines "{ClientID}OpenAddExistingDialog", which calls the sender's
        /// send function with the picker URL. Script includes are registered by key, so a page
        /// includes each file once.
        /// </summary>
        private void JobEditControl_PreRender( object sender, EventArgs e )
        {
            if ( !m_initialized.Initialized )
            {
                m_checkFailIfTasksFail.Text = _rm.GetString( "jobfailiftaskfail" );
                m_checkFailIfTasksFail.Style[ "font-family" ] = "verdana";
                m_checkFailIfTasksFail.Style[ "font-size" ] = "11px";
            }
            Page.ClientScript.RegisterStartupScript(this.GetType(),
            "addExistingTask",
            String.Format( "<script type=\"text/javascript\">function {0}OpenAddExistingDialog() {{ {1}( '{2}' ); }}</script>", ClientID, m_addExistingTaskSend.ClientSideSendFunction, AddExistingTaskAction));

            Page.ClientScript.RegisterClientScriptInclude("common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511");
            Page.ClientScript.RegisterClientScriptInclude("arraylist.js", "/Brareza/TaskManagement/script/ArrayList.js?v=8.1.4511");
            Page.ClientScript.RegisterClientScriptInclude("jobfunctions.js", "/Brareza/TaskManagement/script/JobFunctions.js?v=8.1.4511");
            Page.ClientScript.RegisterClientScriptInclude("XmlHttpHelpers.js", "/Brareza/TaskManagement/script/XmlHttpHelpers.js?v=8.1.4511");
        }

        /// <summary>
        /// Shared postback handler for all add-new senders. When the sender's session value is an
        /// action result, it is passed to the tree and then cleared so a later postback does not
        /// apply it again.
        /// </summary>
        private void OnAddNew_Apply( object sender, EventArgs e )
        {
            SessionDialogSender sds = (SessionDialogSender) sender;

            // if the session object exists..
            AddJobScriptActionReturnValue actionResult = sds.SessionReturnValue as AddJobScriptActionReturnValue;

            if ( actionResult != null )
            {
                // add the node to the tree..
                m_jobTree.ProcessDialogReturn( actionResult );
                // clear the session object
                sds.SessionReturnValue = null;
            }
        }
        /// <summary>
        /// Walks every task node, including the nodes of nested jobs, and throws
        /// InvalidJobException when a referenced task is missing or not installed. Nested jobs are
        /// reached by recursion, and each job is checked only once, so a job that contains itself ends.
        /// </summary>
        private void CheckJobNodes( IBaseJob job )
        {
            // Starts the recursive walk with an empty set of visited job GUIDs.
            CheckJobNodes( job, new HashSet<Guid>() );
        }

        private void CheckJobNodes( IBaseJob job, HashSet<Guid> visitedJobs )
        {
            // HashSet.Add returns false for a job already seen, so each job is walked once. Jobs
            // without a root, and null jobs, are skipped.
            if ( job != null && job.Root != null && visitedJobs.Add( job.Guid ) )
            {
                foreach ( IBaseJobNode node in job.Root.GetAllNodes() )
                {
                    if ( node is IBaseTaskJobNode )
                    {
                        IBaseTaskJobNode taskNode = (IBaseTaskJobNode)node;

                        // A task version that does not exist or is not installed is logged. The
                        // exception message then depends on whether the job is hierarchy-managed.
                        if ( !Item.ItemExists( taskNode.TaskVersionGuid.Guid ) ||
                            !Item.ItemInstalled( taskNode.TaskVersionGuid.Guid ) )
                        {
                            EventLog.ReportError(String.Format("Missing node {0} in job '{1}' ({2}). Throw InvalidJobException.", taskNode.TaskVersionGuid,
                                job.Name, job.Guid));
                            if(ItemHelper.IsHierarchyManaged(job))
                                throw new InvalidJobException( _rm.GetString("errInvalidHierarchyJob"));
                            else
                                throw new InvalidJobException( _rm.GetString("errInvalidJob") );
                        }

                        IItem taskItem = Item.GetItem( taskNode.TaskVersionGuid.Guid );
                        // A task that is itself a job is walked with the same visited set.
                        if ( taskItem is IBaseJob )
                        {
                            CheckJobNodes( taskItem as IBaseJob, visitedJobs );
                        }
                    }
                }
            }
        }

        #region ITaskEditControl Members
        /// <summary>
        /// Stores and validates the job but does not load the tree; ResetControl does that. A task
        /// that is not an IBaseJob fails the cast.
        /// </summary>
        public void SetTaskInstance(IBaseTask task)
        {
            m_job = (IBaseJob)(task);
            CheckJobNodes(m_job);
        }
        /// <summary>
        /// Writes the edited tree back into the job. Default input parameters are updated first,
        /// then the root is assigned, then each condition's task is created or updated and saved.
        /// After that come the fail option and the subclass hook, and finally the root's condition
        /// table is cleared.
        /// </summary>
        public void SaveTaskValues(IBaseTask task)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling( LogCategory, "SaveTaskValues" ))
            {
                if ( cp != null )
                {
                    CodeProfiler.Attach( cp, "task", task );
                }

                this.m_job = (IBaseJob)task;

                m_jobTree.UpdateJobDefaultInputParameters();

                // get the root node.
                BaseJobRoot jobRoot = JobRoot;
                m_job.Root = jobRoot;

                IPreviousReturnValueTask dependentTask = null;

                // Copies the keys with ToList so conditions can be removed while the loop runs.
                foreach ( Guid key in jobRoot.Conditions.Keys.ToList() )
                {
                    JobCondition jcon = jobRoot.Conditions[ key ];
                    // A condition with no task version has no condition task yet. Its node is
                    // looked up, and if the node is gone the condition is dropped. Otherwise a new
                    // condition task of the condition's class is created and the if-then-else node
                    // is pointed at it.
                    if ( jcon.TaskVersionGuid == Guid.Empty )
                    {
                        // Conditions are not properly saved by the TaskJobNodes
                        IBaseJobNode node = jobRoot.FindNode( new JobNodeGuid( jcon.NodeGuid ) );
                        if ( node == null )
                        {
                            if ( EventLog.IsProfile )
                            {
                                EventLog.ReportProfile( "Removing missing condition from the job: condition=" + jcon.NodeGuid + ", job=" + m_job.Guid, LogCategory );
                            }
                            jobRoot.Conditions.Remove( key );
                            continue;
                        }
                        // The node found here is cast to IBaseIfThenElseJobNode, so a condition's
                        // node GUID has to name an if-then-else node.
                        dependentTask = (IPreviousReturnValueTask)ClassActivator.CreateInstance( jcon.ConditionTaskClassGuid );
                        dependentTask.Create( Brareza.TaskManagement.Constants.Guids.Product );
                        ( (IBaseIfThenElseJobNode)node ).Condition.TaskVersionGuid = new TaskVersionGuid( dependentTask.Guid );
                    }
                    else
                    {
                        // A condition that already has a task version is loaded and updated in
                        // place.
                        dependentTask = (IPreviousReturnValueTask)VersionItem.GetVersion( new TaskVersionGuid( jcon.TaskVersionGuid ) );
                    }
                    // Either way, the task receives the condition's entries and is saved before
                    // the next condition.
                    dependentTask.PrevReturnConfig.ConditionList = jcon.ConditionEntryList;
                    dependentTask.Save();
                }

                // add the failifanytaskfails
                m_job.FailIfAnyTaskFails = m_checkFailIfTasksFail.Checked;

               OnSaveTaskValues( m_job );

                JobRoot.Conditions.Clear();
            }
        }

        /// <summary>
        /// Replaces the edited job and reloads the tree and checkbox from it, discarding tree edits
        /// that were not saved.
        /// </summary>
        public void ResetControl(IBaseTask task)
        {
            m_job = (IBaseJob) task;

            InitializeControls();
        }

        public string ControlDescription
        {
            get { return( _rm.GetString("ctrldesc"));}
        }
        #endregion
    }

    #region ServerJobEditControl
    /// <summary>
    /// This control edits the server jobs.
    /// </summary>
    [System.Runtime.InteropServices.Guid( "64a256f2-9ed1-479e-87e7-e3eb7c3245b8" )]
    public class ServerJobEditControl : JobEditControl
    {
        /// <summary>
        /// Permissions that the picker requires on listed items. By default this is only the run
        /// permission.
        /// </summary>
        protected Guid[] m_requiredPermissions = new Guid[] { TaskPermission.Run };
        public ServerJobEditControl( ) : base()
        {

        }

        private static readonly BrarezaResourceManager _strm = BrarezaResourceManager.GetResourceManager( typeof( ServerJobEditControl ) );


        /// <summary>
        /// Class filter for the create-new-task dialog URL, which subclasses override.
        /// </summary>
        protected virtual Guid AddNewTaskBaseTypeGuid
		{
			get { return ( typeof( Brareza.TaskManagement.TaskTypes.BrarezaTaskType ).GUID ); }
        }

        protected virtual string NewTaskText
        {
            get { return ( _strm.GetString( "task" ) ); }
        }

        protected virtual string NewTaskToolTip
        {
            get { return ( _strm.GetString( "newtaskdesc" ) ); }
        }

        public virtual Guid AddExistingTaskBaseClassGuid
        {
            get { return ( typeof( BaseTask ).GUID ); }
        }

        /// <summary>
        /// Fixed root item for the add-existing picker.
        /// </summary>
        public virtual Guid AddExistingRootItemGuid         
        {
            get { return ( new Guid( "297171fd-395f-41d8-a482-ea4271bc9572" ) ); }
        }

        public virtual NSTreeGuid AddExistingRootTreeGuid
        {
            get { return ( Trees.Tasks ); }
        }

        /// <summary>
        /// Fixed title string GUID passed to the picker.
        /// </summary>
        public virtual Guid TitleStringGuid
        {
            get { return ( new Guid( "d60511dc-6d45-4f00-ab73-efd708617d08" ) ); }
        }

        public virtual string AddNewConditionText
        {
            get { return ( _strm.GetString( "condition" ) ); }
        }

        public virtual string AddNewConditionToolTip
        {
            get { return ( _strm.GetString( "conditionaldesc" )); }
        }

        /// <summary>
        /// Condition task class passed to the condition dialog. SaveTaskValues instantiates
        /// conditions from the class GUID stored on each condition.
        /// </summary>
        public virtual NSClassGuid ConditionTaskClassGuid
        {
            get { return ( new NSClassGuid( typeof( ServerPreviousReturnValueTask ).GUID ) ); }
        }

        public virtual Guid AddNewConditionNodeTypeGuid
        {
            get
            {
                return (typeof(ServerIfThenElseJobNode).GUID);
            }
        }

        public virtual Guid[] RequiredPermissions
        {
            get
            {
                return m_requiredPermissions;
            }
            set
            {
                m_requiredPermissions = value;
            }
        }

        /// <summary>
        /// Adds the new-task and new-condition actions, then builds the picker URL, and calls base
        /// last so AddSenderControls sees both actions. NewTasksFolderGuid is read here, so the job
        /// must already be set. Each call appends two more actions.
        /// </summary>
        protected override void CreateChildControls()
        {
            AddItemActions.Add( new GenericJobAction( NewTaskText, NewTaskToolTip,
                string.Format( "/Brareza/TaskManagement/CreateNewTask.aspx?classFilter={0}&ItemGuid={1}&newItemFolder={1}&ExcludeInterfaceGuid=821c3d80-699f-4097-8480-37fb200ebdf5", AddNewTaskBaseTypeGuid, NewTasksFolderGuid ),
                900,
                650 ) );
            AddItemActions.Add( new GenericJobAction( AddNewConditionText, AddNewConditionToolTip,
                string.Format( "/Brareza/TaskManagement/EditConditionDialog.aspx?ConditionTaskClassGuid={0}&createNew=true&conditionNodeTypeGuid={1}", ConditionTaskClassGuid, AddNewConditionNodeTypeGuid	),
                680,
                560 ) );
            // Joins the permission GUIDs with "%2C", a URL-encoded comma. Two permissions give
            // "g1%2Cg2", and one gives just its GUID.
            System.IO.StringWriter sw = new System.IO.StringWriter();
            for (int i = 0; i < RequiredPermissions.Length; i++)
            {
                if (i != 0)
                    sw.Write("%2C");
                sw.Write(RequiredPermissions[i].ToString());
            }
            // itemGuid comes from the request when present and is otherwise the empty item GUID.
            AddExistingTaskAction = String.Format("/Brareza/TaskManagement/PreviewItemPicker.aspx?rootItemGuids={0}&baseClassFilter={1}&titleStringGuid={2}&requiredPermissions={3}&rootTreeGuids={4}&itemGuid={5}&multiselect=1",
                AddExistingRootItemGuid, AddExistingTaskBaseClassGuid, TitleStringGuid, sw,AddExistingRootTreeGuid, Page.Request.Params[ "itemGuid" ] != null ? new NSItemGuid(Convert.ToString(Page.Request.Params[ "itemGuid" ])) : NSItemGuid.EmptyItem);
            base.CreateChildControls();
        }
    }
    #endregion ServerJobEditControl
}
