/*
 * Lets a user create a task schedule or change an existing one inside a dialog, driven by request
 * parameters, with m_sc doing the scheduling work. OnInit binds the hierarchy provider to
 * ScheduleGuid, and CreateChildControls wires the OK and Cancel buttons. OnLoad runs
 * InitializeControls once per page instance, guarded by a flag kept in m_pageInstanceCache, and it
 * picks the mode from the Function, ItemGuid, ScheduleGuid and resource parameters. OK_Click calls
 * m_sc.Apply, then either redirects or sets TaskGuid and PageIsClosing. OnPreRender reads that
 * state to clear the form, or else relabels the OK button and registers the gray-out script.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;
using Brareza.DotNetLib;
using Brareza.DotNetLib.IO;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Exceptions;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.DataProviders;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.TaskManagement.Logging;

using ComponentArt.Web.UI;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Licensing;
using Brareza.NS.StandardItems;
using Brareza.NS.UI.DataProviders;
using Brareza.Profiling.CodeProfiling;


using Brareza.WebControls;


namespace Brareza.TaskManagement.Web
{
    /// <remarks>
    /// This class consolidates all the functionality required to list, add, edit and delete a schedule of a task.
    /// All modifications to the class should follow the same standard to keep the class consistent.
    /// </remarks>
    [Guid("c9ab5212-1463-47f5-97d5-7e5804abd1a5")]
    public class TaskScheduleMaintenance : BrarezaPageInstanceCachePage
    {
        #region Page specific Variables/Properties

        #region Controls
        protected System.Web.UI.HtmlControls.HtmlForm mf;
        protected HelpControl m_helpCtrl;
        protected VirtualWindowManagerControl windowManager;
        protected HierarchyControl hierarchyControl;
        protected Brareza.DotNetLib.UI.WebControls.SectionLayoutControl ml;
        protected DialogTitleControl m_dialogBanner;
        protected TaskSchedulingControl m_sc;
        protected DialogBannerBottomControl m_okCancel;
        protected System.Web.UI.WebControls.PlaceHolder m_placeExtra;
        protected Brareza.WebControls.PageDirtyControl m_basePageDirtyCtrl;
        protected TaskManagementPersonalizationControl m_basePersonalization;

        #endregion

        #region Private Variables
        /// <summary>
        /// Filled on the first AssignedResources read that finds a source, then reused for the rest
        /// of the request; while it stays null, each read repeats the lookup.
        /// </summary>
        private GuidCollection _assignedResources = null;
        /// <summary>
        /// Empty until OK_Click succeeds without redirecting; OnPreRender compares it with "" to
        /// decide whether to clear the form.
        /// </summary>
        private string _sTaskGuid = "";
        #endregion
        #endregion

        #region Page specific properties
        /// <summary>
        /// Parses a comma-separated GUID list again on every read, with no caching; null when the
        /// parameter is absent or empty, and an empty or malformed entry, as in "a,,b", makes the
        /// Guid constructor throw.
        /// </summary>
        private GuidCollection TaskInstanceGuids
        {
            get
            {
                string p_sGuid = Request.Params["TaskInstanceGuid"];
                if (string.IsNullOrEmpty(p_sGuid))
                {
                    return null;
                }
                string[] guids = Request.Params["TaskInstanceGuid"].Split(',');
                GuidCollection ret = new GuidCollection(guids.Length);
                foreach (string g in guids)
                {
                    ret.Add(new Guid(g));
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns NSItemGuid.EmptyItem rather than null when ItemGuid is missing, so callers test
        /// IsNotEmpty instead of null.
        /// </summary>
        private NSItemGuid TaskItemGuid
        {
            get
            {
                string p_sGuid = Request.Params["ItemGuid"];
                if (string.IsNullOrEmpty(p_sGuid))
                {
                    return NSItemGuid.EmptyItem;
                }
                return new NSItemGuid(p_sGuid);
            }
        }

        /// <summary>
        /// Also read in OnInit, before any postback handling; without the parameter the hierarchy
        /// provider gets the empty GUID.
        /// </summary>
        private NSItemGuid ScheduleGuid
        {
            get
            {
                string p_sGuid = Request.Params["ScheduleGuid"];
                if (string.IsNullOrEmpty(p_sGuid))
                {
                    return NSItemGuid.EmptyItem;
                }
                return new NSItemGuid(p_sGuid);
            }
        }

        private string TaskScheduleFunction
        {
            get { return Request.Params["Function"]; }
        }
        /// <summary>
        /// Compares case-insensitively, so "Modify" or "MODIFY" both count; a missing Function
        /// parameter compares as null and gives false.
        /// </summary>
        private bool ModifySchedule
        {
            get { return String.Compare(TaskScheduleFunction,"modify",StringComparison.OrdinalIgnoreCase) == 0; }
        }

        /// <summary>
        /// Only the key's presence in the query string matters, whatever its value; a form field of
        /// that name is ignored.
        /// </summary>
        private bool GoToScheduleWhenDone
        {
            get { return Request.QueryString["GoToScheduleWhenDone"] != null; }
        }

        /// <summary>
        /// Tries sources in a fixed order: posted form data first, then a single ResourceGuid
        /// parameter, then the failed resources of TaskInstanceGuids. Exceptions are logged and not
        /// rethrown, so the result is null or whatever had been built before the failure.
        /// </summary>
        private GuidCollection AssignedResources
        {
            get
            {
                if (_assignedResources != null)
                {
                    return _assignedResources;
                }

                try
                {

                    string sResourceGuids = RequestFormPostData;
                    Brareza.Common.Collections.Generic.Set<Guid> resources;
                    IDictionary<Guid, TaskTargetDeviceEntry> targetDevices;

                    // we found a form post data list 
                    if ( sResourceGuids != null )
                    {
                        // Initial capacity assumes 32 hex digits per GUID, so 100 characters of
                        // post data give a capacity of 3.
                        resources = Brareza.Diagnostics.Utility.GuidOps.AllGuids<Brareza.Common.Collections.Generic.Set<Guid>>( new Brareza.Common.Collections.Generic.Set<Guid>( sResourceGuids.Length / 32 ), sResourceGuids );
                        _assignedResources = new GuidCollection( resources.Count );
                        targetDevices = TaskTargetDeviceCache.GetTargetDevices();

                        // Keeps only GUIDs that are keys in the target-device cache and drops the
                        // others silently, so the result can be an empty collection rather than
                        // null.
                        foreach ( Guid deviceId in resources )
                        {
                            if ( targetDevices.ContainsKey( deviceId ) )
                            {
                                _assignedResources.Add( deviceId );
                            }
                        }
                    }
                    // otherwise we need to go through the URL
                    else if ( Request.Params[ "ResourceGuid" ] != null )
                    {
                        // The collection exists before the parse, so a malformed ResourceGuid
                        // leaves an empty collection cached once the exception is caught below.
                        _assignedResources = new GuidCollection();
                        _assignedResources.Add( new Guid(Request.Params[ "ResourceGuid" ]) );
                    }
                    else if ( TaskInstanceGuids != null )
                    {
                        // The provider comes from a virtual factory, so a subclass decides where
                        // failed-resource GUIDs are looked up.
                        _assignedResources = GetTaskInstanceFailedResourcesDataProvider().GetResourceData( TaskInstanceGuids );
                    }
                }
                catch ( Exception exception )
                {
                    EventLog.ReportException("TaskScheduleMaintenance.get_AssignedResources(): Error getting resource GUID(s) from post data or URL", exception );
                }
                return _assignedResources;
            }
        }

        /// <summary>
        /// Overriding this changes only the third source used by AssignedResources.
        /// </summary>
        protected virtual IResourceDataProvider GetTaskInstanceFailedResourcesDataProvider()
        {
            return new TaskInstanceFailedResourcesDataProvider();
        }

        protected string TaskGuid
        {
            get { return _sTaskGuid; }
            set { _sTaskGuid = value; }
        }

        /// <summary>
        /// Defaults to false when the key is absent from m_pageInstanceCache; the cached value lets
        /// later postbacks of the same page instance skip InitializeControls, so user edits in m_sc
        /// are not overwritten.
        /// </summary>
        private bool ControlsInitialized
        {
            get
            {
                bool basePageIsClosing = false;
                if (m_pageInstanceCache.ContainsKey("TaskScheduleMaintenance.aspx.ControlsInitialized"))
                {
                    basePageIsClosing = (bool) m_pageInstanceCache["TaskScheduleMaintenance.aspx.ControlsInitialized"];
                }
                return basePageIsClosing;
            }
            set { m_pageInstanceCache["TaskScheduleMaintenance.aspx.ControlsInitialized"] = value; }
        }
        #endregion

        /// <summary>
        /// Chooses one of three setups: modify the schedule named by ScheduleGuid, start from the
        /// item named by ItemGuid, or let the user pick a task later.
        /// </summary>
        private void InitializeControls()
        {
            // Populate the child controls immediately during the first pass after a task activity submits against the page
            if (ModifySchedule)
            {
                m_sc.OperatingMode = TaskScheduleControlMode.ModifyExisting;
                m_sc.TaskSelectionMode = TaskScheduleControlSelectionMode.StaticTask;
                // Loads with NoCache and a direct cast, so an item that is not a TaskSchedule
                // throws InvalidCastException here.
                m_sc.TaskSchedule = (TaskSchedule)Item.GetItem( ScheduleGuid.Guid , ItemLoadFlags.NoCache);
            }
            else if (TaskItemGuid.IsNotEmpty())
            {
                // this is a new schedule being created from a task

                IItem item;
                // The item may be a task or a schedule; if it is neither, m_sc is left with its
                // task unchanged.
                if (Item.TryGetItem(TaskItemGuid.Guid, out item))
                {
                    IBaseTask t = item as IBaseTask;
                    if (t != null)
                    {
                        m_sc.TaskSelectionMode = TaskScheduleControlSelectionMode.StaticTask;
                        m_sc.Task = t;
                    }
                    else
                    {
                        TaskSchedule schedule = item as TaskSchedule;
                        if (schedule != null)
                        {
                            // this is a task schedule being copied to right-click/manage/tasks/schedule, copy/paste
                            m_sc.OperatingMode = TaskScheduleControlMode.ModifyExisting;
                            m_sc.TaskSelectionMode = TaskScheduleControlSelectionMode.StaticTask;
                            m_sc.TaskSchedule = schedule;
                        }
                    }
                }
                else
                {
                    m_sc.TaskSelectionMode = TaskScheduleControlSelectionMode.StaticTask;
                    // When no item has this GUID, it is treated as a version GUID and the matching
                    // task version is loaded instead.
                    m_sc.Task = (IBaseTask)VersionItem.GetVersion(new ItemVersionGuid(TaskItemGuid.Guid));
                }
                // When the user may not run the task, OK is disabled and an error is shown, but
                // the page still renders so the user can read the message.
                if (!m_sc.Task.UserCanRun)
                {
                    m_okCancel.ConfirmationControl.ButtonOK.Enabled = false;
                    m_sc.StatusPanel.AddMessage(Resources.GetString("cannotScheduleTask"), StatusType.Error );
                }
            }
            else
            {
                // allow the user to create a new task schedule and then choose a task later
                m_sc.TaskSelectionMode = TaskScheduleControlSelectionMode.UserCanSelectTask;
                m_sc.ScheduleOptions.SetScheduleInformation(true, string.Empty, Guid.Empty);
            }

            // The getter runs twice here; the second read returns the cached collection, and when
            // it yields null, PreAssignedResources is left untouched.
            if (AssignedResources != null) m_sc.PreAssignedResources = AssignedResources;
        }

        #region Overrides
        /// <summary>
        /// The client-side OK handler name is built from ClientID, the same prefix
        /// BuildScriptToGrayOutScheduleBtn uses for the function it registers, so both must change
        /// together.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            m_okCancel.ConfirmationControl.ButtonOK.Click += new EventHandler(OK_Click);
            m_okCancel.ConfirmationControl.ButtonOK.ClientSideOnClick = ClientID + "_tmGrayOutAfterScheduleClick";
            // Cancel closes the dialog on the client and passes an HTML-escaped "canceled" dialog
            // result; no postback occurs.
            m_okCancel.ConfirmationControl.ButtonCancel.ClientSideOnClick = "return tmCommonCloseDialogWindow('" + Escaping.Escape("<dialog result=\"canceled\"/>", EscapeFor.Html) + "');";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Child controls must exist before InitializeControls touches m_sc and m_okCancel; the
            // flag is set only after initialization finishes, so an exception leaves it false and
            // the next load retries.
            EnsureChildControls();
            if (!ControlsInitialized)
            {
                InitializeControls();
                ControlsInitialized = true;
            }
            
            m_dialogBanner.Text = Resources.GetString( ModifySchedule ? "modifyTaskSchedule" : "scheduleNewTask" );
            // The help page ID is this class's Guid attribute in braces, so changing that
            // attribute changes which help page opens.
            m_helpCtrl.PageID = "{"+typeof(TaskScheduleMaintenance).GUID.ToString()+"}";
            m_helpCtrl.ProductID = Constants.Guids.Product.ToString();
           
        }

        //Send the target tasks to schedule task activity
        private void OK_Click(object sender, EventArgs e)
        {

            // Both outputs come from m_sc.Apply; when the redirect runs, a non-null schedule sends
            // the user to the task's page, otherwise to the execution result's status drilldown.
            TaskSchedule schedule;
            ITaskExecutionInstance result;

           
            using (CodeProfiler cp = CodeProfiler.StartProfiling("TaskScheduleMaintenance", "OK_Click"))
            {
                try
                {
                    m_sc.StatusPanel.RemoveAllMessages();

                    m_sc.Apply(out schedule, out result);

                    // Redirect the UI appropriately
                    if (GoToScheduleWhenDone)
                    {
                        // Response.Redirect ends the response by throwing ThreadAbortException, so
                        // the dirty-flag reset below is not reached on this path.
                        Response.Redirect( schedule != null ? ((IItemPresentation)m_sc.Task).GetUrl(new Hashtable()) : result.StatusDrilldownUrl);
                    }
                    else
                    {
                        // A non-empty TaskGuid together with PageIsClosing makes OnPreRender clear
                        // the form instead of rendering the dialog again.
                        TaskGuid = ((IItem)m_sc.Task).Guid.ToString();
                        // if we are NOT redirecting then close the window
                        PageIsClosing = true;
                    }

                    // Clear the dirty state
                    m_basePageDirtyCtrl.Dirty = false;
                   
                }
                catch (ThreadAbortException)
                {
                    // Rethrown so the abort from Response.Redirect is not caught by the general
                    // handler and shown as an error.
                    throw;
                }

                #region Exception Handling... all non-thread abort exceptions need to be caught and displayed
                catch (Exception ex)
                {
                    // Non-validation exceptions get localized text: the five license types map to
                    // specific messages, and anything else is logged with a generic message.
                    // Validation exceptions show their own message.
                    if (!(ex is IUIValidationException))
                    {

                        if (ex is LicenseExceededException ||
                            ex is LicenseExpiredException ||
                            ex is LicenseInvalidException ||
                            ex is LicenseNotFoundException ||
                            ex is LicenseStartsInFutureException)
                        {
                            // specific licensing exceptions:

                            string sErrorMessage = "";
                            if (ex is LicenseExceededException)
                            {
                                // The specific license reason is inserted into the general license
                                // text through string.Format.
                                sErrorMessage = string.Format( Resources.GetString( "licenceGeneral" ),
                                                               Resources.GetString( "licenseExceeded" ) );
                            }
                            else if (ex is LicenseExpiredException)
                            {
                                sErrorMessage = string.Format( Resources.GetString( "licenceGeneral" ),
                                                               Resources.GetString( "licenseExpired" ) );
                            }
                            else if (ex is LicenseInvalidException)
                            {
                                sErrorMessage = string.Format( Resources.GetString( "licenceGeneral" ),
                                                               Resources.GetString( "licenseInvalid" ) );
                            }
                            else if (ex is LicenseNotFoundException)
                            {
                                sErrorMessage = string.Format( Resources.GetString( "licenceGeneral" ),
                                                               Resources.GetString( "licenseNotFound" ) );
                            }
                            else if (ex is LicenseStartsInFutureException)
                            {
                                sErrorMessage = string.Format( Resources.GetString( "licenceGeneral" ),
                                                               Resources.GetString( "licenseFuture" ) );
                            }

                            m_sc.StatusPanel.AddMessage(sErrorMessage, StatusType.Error);
                            EventLog.ReportException(Resources.GetString("licensingErrors"), ex);

                        }
                        else
                        {
                            EventLog.ReportException("Unexpected exception creating new task schedule", ex);
                            m_sc.StatusPanel.AddMessage(Resources.GetString("unexpectedScheduleError"), StatusType.Error);
                        }
                    }
                    else
                    {
                        if (ex is LicenseException)
                        {
                            // License messages may span lines, so each CRLF becomes two spaces to
                            // keep the status text on one line.
                            m_sc.StatusPanel.AddMessage(ex.Message.Replace("\r\n", "  "), StatusType.Error);
                            EventLog.ReportException(Resources.GetString("licensingErrors"), ex);
                        }
                        else
                        {
                            m_sc.StatusPanel.AddMessage(ex.Message, StatusType.Error);
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// When the dialog is closing, the form's controls are removed and the method returns
        /// early, skipping the button relabel and script registration.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (PageIsClosing && TaskGuid != "")
            {
                // Close the activity's play dialog
                mf.Controls.Clear();
                return;
            }

            if (!ModifySchedule)
            {
                ButtonState b;

                // Casts ButtonOK to ButtonState so the same text serves as both label and tooltip.
                b = (ButtonState)m_okCancel.ConfirmationControl.ButtonOK;
                b.ToolTip = b.Text = Resources.GetString( "schedule" );
            }

            BuildScriptToGrayOutScheduleBtn();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Runs in OnInit, before OnLoad, so the provider exists before any control loads its
            // data.
            hierarchyControl.DataProvider = new HierarchyProvider(ScheduleGuid.Guid);
        }
        #endregion

        /// <summary>
        /// This method adds the requisite JavaScript to disable the Schedule button and show the spinner 
        /// every time the Schedule button is clicked.
        /// </summary>
        protected void BuildScriptToGrayOutScheduleBtn()
        {
            // The correct ClientId will be: m_okCancel_SC_BottomRow_ctl00_0
            string clientId = m_okCancel.ConfirmationControl.ClientID + "_ctl00_0";
            // The reference has the form __doPostBack('id','Click:0'); the next steps insert
            // "$ctl00" before the closing quote of the id, turning 'a$b' into 'a$b$ctl00' so the
            // postback targets the inner button.
            string postbackReference = Page.ClientScript.GetPostBackEventReference(m_okCancel.ConfirmationControl, "Click:0");
            int startIndex = postbackReference.IndexOf('\'');
            int initialIndex = startIndex + 1;
            int remainderStringLength = postbackReference.Length - startIndex;
            // startIndex + 1 + searchLength equals the string length, so the search runs exactly
            // to the end; with no quote present, Insert receives -1 and throws.
            int searchLength = remainderStringLength - 1;
            int customButtonPos = postbackReference.IndexOf('\'', initialIndex, searchLength);   // Assumes an appropriate searchLength to get the right customButtonPos
            postbackReference = postbackReference.Insert(customButtonPos, "$ctl00");
            // Doubled braces are literal braces for string.Format. The function first posts back,
            // then disables the button and shows the spinner, and it swallows script errors so the
            // postback call is not undone.
            string script = @"
function {0}_tmGrayOutAfterScheduleClick()
{{
	try
	{{
		{1};
		var scheduleButton = document.getElementById( '{2}' );
		scheduleButton.disabled = true;
		var spinner = document.getElementById( '{3}' );
		spinner.style.display = '';
	}}
	catch( e ){{ }}
}}";
            // Fills {0} with ClientID, {1} with the adjusted postback call, {2} with the button's
            // client id and {3} with the spinner's client id.
            script = string.Format( script, ClientID, postbackReference, clientId, m_okCancel.Spinner.ClientID );
            // Registered with a fixed type and key, so the script appears at most once per page;
            // the final true wraps it in script tags.
            Page.ClientScript.RegisterStartupScript( typeof(string), "OnClickGrayOutScheduleButton", script, true );
        }   
    }
}
