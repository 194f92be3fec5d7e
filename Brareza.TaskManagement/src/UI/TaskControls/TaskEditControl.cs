/*
 * Wraps the task's own edit control in a top panel and adds a bottom bar holding Apply/Cancel
 * buttons and an Advanced button. The type of the edit control is named by the task's
 * TaskEditControl. The task is loaded lazily by item GUID; when the History query key is present,
 * it is loaded from the versionGuid parameter instead. On the first Load the inner control is
 * reset from the task, and a flag is stored in m_cache so that later loads skip the reset. Render
 * writes script that opens the advanced options dialog and enables or disables the confirmation
 * buttons as the page turns dirty or clean.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.DotNetLib.UI.Web;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.WebControls;

using Resources = Brareza.TaskManagement.Resources;

namespace Brareza.TaskManagement.UI.TaskControls
{
    /// <summary>
    /// The TaskEditControl class manages all interactions between
    /// a task and its editable properties.
    /// It takes in an ItemGuid (Guid for an enumerated task) and
    /// uses an instance of BaseTask to manage what properties
    /// are present in the edit control.
    /// </summary>
    public class TaskEditControl : WebControl, INamingContainer
	{
		/// <summary>
		/// Inner editor created from the task's TaskEditControl GUID; every call on it goes through
		/// a cast to ITaskEditControl, so the created type must implement that interface.
		/// </summary>
		protected WebControl m_taskEditControl;
        protected HtmlButton m_taskAdvanced;
        protected bool m_showApplyCancel;

        public bool ShowApplyCancel
        {
            get { return m_showApplyCancel; }
        }

        /// <summary>
        /// Boolean value determine whether this page is opened from history
        /// </summary>
        private bool m_isHistory
        {
            // Only the presence of the History key is checked, not its value.
            get
            {
                if (null == Page.Request.QueryString["History"])
                    return false;
                else 
                    return true;
            }
        }

        /// <summary>
        /// Like m_isHistory, this is true whenever the TaskViewReadOnly key is present at all.
        /// </summary>
        private bool ViewReadOnly
        {
            get
            {
                if (null == Page.Request.QueryString["TaskViewReadOnly"])
                    return false;
                else 
                    return true;
            }
        }

		/// <summary>
		/// Guid of the item that this instance is editing.
		/// </summary>
		protected NSItemGuid m_itemGuid;
        protected IBaseTask m_task;
        protected PageConfirmationControl m_pageConfirmation = new PageConfirmationControl();
        protected PageDirtyControl m_pageDirtyControl;

        [Obsolete( "This control is no longer used.  Use the Initialized property instead." )]
        protected InitializedViewControl m_initialized = new InitializedViewControl();
        protected Panel m_panelTop = new Panel();
        protected Panel m_panelBottom = new Panel();
        /// <summary>
        /// Holds the m_initialized key that the Initialized property reads and writes.
        /// </summary>
        protected PageInstanceCache m_cache = new PageInstanceCache();
        
		/// <summary>
		/// Inserted as given into the advanced options dialog URL that Render writes.
		/// </summary>
		public string
			CachedTaskName = string.Empty;

        /// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="itemGuid">NSItemGuid of the task which is being edited.</param>
        public TaskEditControl(NSItemGuid itemGuid, bool showApplyCancel, PageDirtyControl pageDirtyCtrl)
		{
			this.m_itemGuid = itemGuid;
            this.m_showApplyCancel = showApplyCancel;
            this.m_pageDirtyControl = pageDirtyCtrl;
			// TaskEditControl_Load then runs during the Load phase of the page this control is
			// added to.
			Load += new EventHandler( TaskEditControl_Load );
		}

        protected void TaskEditControl_Load(object sender, EventArgs e)
        {
            // Child controls must exist first, because ResetPageControls casts m_taskEditControl,
            // which CreateChildControls assigns.
            EnsureChildControls();

            // The inner control is reset from the task only while the cached flag is absent; once
            // Initialized is set, later loads leave the inner control as it is.
            if (!Initialized)
            {
                ResetPageControls();
                Initialized = true;
            }

            // The dirty/clean handlers are registered only when the buttons can ever be enabled.
            // The functions they name are written by Render under the same ShowApplyCancel,
            // non-history and non-read-only condition.
            if (ShowApplyCancel && UserCanModify && !m_isHistory && !ViewReadOnly)
            {
                string script = string.Format(
                @"
                <script language='javascript'>
					addPageOnGoesCleanHandler('{0}_DisableButtons()')
					addPageOnGoesDirtyHandler('{0}_EnableButtons()')
				</script>",
                    ClientID );

                // The key includes ClientID, so each instance registers its script once per page.
                Page.ClientScript.RegisterStartupScript( typeof( string ), ClientID + "_EnableDisableButtons", script );
            }
        }

		protected override void CreateChildControls()
		{
			m_cache.ID = string.Format( "m_cache", JavascriptHelper.FixControlName( Task.TaskEditControl.ToString())) ;
			Controls.Add( m_cache );

			m_panelTop.ID = "m_panelTop";
			Controls.Add( m_panelTop );

			m_panelBottom.ID = "m_panelBottom";
			Controls.Add( m_panelBottom );

			m_panelTop.Style[ "display" ] = "block";
			m_panelTop.Style[ "position" ] = "relative";

			m_panelBottom.Style[ "display" ] = "block";
			m_panelBottom.Style[ "position" ] = "relative";
			m_panelBottom.Style[ "border-top" ] = "1px solid lightgrey";
			m_panelBottom.Style[ "background-color" ] = "whitesmoke";

			// Reading Task here loads m_task by ItemGuid when it is still null, so the inner
			// control's type always comes from the current item.
			m_taskEditControl = (WebControl)ClassActivator.CreateInstance( Task.TaskEditControl.Guid);
			m_taskEditControl.ID = "m_editControl";

			// For a history view, m_task is then replaced by the version named in the query
			// string. The inner control therefore receives that version, while its type was chosen
			// from the current item.
			if (null != Page.Request.QueryString["History"])
				m_task = (IBaseTask)VersionItem.GetVersion(new ItemVersionGuid(Page.Request.QueryString["versionGuid"]));

			( (ITaskEditControl)m_taskEditControl ).SetTaskInstance( Task );
			m_panelTop.Controls.Add( m_taskEditControl );

			// The whole inner editor is disabled unless the item is writable, not
			// hierarchy-managed, and editable by the user.
			m_taskEditControl.Enabled = UserCanModify;

			Panel containerLeft = new Panel();
			containerLeft.ID = "containerLeft";
			m_panelBottom.Controls.Add( containerLeft );
			containerLeft.Style[ "position" ] = "relative";
			containerLeft.Style[ "display" ] = "block";
			containerLeft.Style[ "width" ] = "50%";
			containerLeft.Style[ "padding-left" ] = "6px;";
			containerLeft.Style[ "padding-bottom" ] = "4px;";
			containerLeft.Style[ "padding-top" ] = "4px;";

			Panel containerRight = new Panel();
			containerRight.ID = "containerRight";
			m_panelBottom.Controls.Add( containerRight );
			containerRight.Style[ "position" ] = "absolute";
			containerRight.Style[ "overflow" ] = "visible";
			containerRight.Style[ "right" ] = "6px";
			containerRight.Style[ "top" ] = "0px";
			containerRight.Style[ "bottom" ] = "0px";
			containerRight.Style[ "padding-bottom" ] = "4px;";
			containerRight.Style[ "padding-top" ] = "4px;";

            if (ShowApplyCancel)
            {
                m_pageConfirmation.ID = "m_pageConfirmation";
                m_pageConfirmation.Type = PageConfirmationType.ApplyCancel;
                containerLeft.Controls.Add(m_pageConfirmation);
            }
            // When Apply/Cancel fills the left container, the Advanced button moves to the right
            // one; otherwise it takes the left.
            if (Task.HasUIAdvancedProperties)
            {
                m_taskAdvanced = new HtmlButton();
                m_taskAdvanced.ID = "advancedDialog";
                m_taskAdvanced.InnerHtml = Resources.GetString("advancedButtonText");
                m_taskAdvanced.Attributes.Add("class", "BrarezaTMButton");
                // showAdvancedProperties is defined in the script that Render writes.
                m_taskAdvanced.Attributes.Add("onclick", "showAdvancedProperties(); return false;");
                if (ShowApplyCancel)
                    containerRight.Controls.Add(m_taskAdvanced);
                else
                    containerLeft.Controls.Add(m_taskAdvanced);
            }
		}
        protected NSItemGuid ItemGuid
        {
            get
            {
                return m_itemGuid;
            }
        }

        protected IBaseTask Task
        {
            get
            {
                // Loaded once by item GUID. CreateChildControls and SaveTaskValues may assign
                // m_task before this runs.
                if (null == m_task)
                    m_task = (IBaseTask)VersionItem.GetVersion(ItemGuid);

                return m_task;
            }
        }

        protected bool UserCanModify
        {
            get
            {
                // All three must hold: the ReadOnly attribute bit is clear, the item is not
                // hierarchy-managed, and the task reports UserCanEdit.
                return ((Task.ItemAttributes & ItemAttributes.ReadOnly) == 0) && !ItemHelper.IsHierarchyManaged(Task.Guid) && Task.UserCanEdit;
            }
        }

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			// A user who cannot modify the item never leaves the page dirty. When Render writes
			// the button script, it then also disables the buttons.
			if( !UserCanModify )
				PageDirtyControl.Dirty = false;
		}

		protected override void Render( HtmlTextWriter writer )
		{
			// Only the children are rendered, so no wrapper tag is emitted for this control
			// itself.
			base.RenderChildren( writer );

			if( ShowApplyCancel || m_isHistory || ViewReadOnly)
			{
				writer.WriteLine( "<script language=\"javascript\" type=\"text/javascript\">" );
				// Like UserCanModify but without the hierarchy check. When it holds, the dialog
				// gets closeAdvancedOptionsPopUp as its callback name; otherwise a quoted empty
				// literal is passed.
				bool resetDirtyFlag = Task.UserCanEdit && ((Task.ItemAttributes & ItemAttributes.ReadOnly) == 0);
				// For example, with History present and no TaskViewReadOnly, the dialog URL ends
				// in ItemGuid=<guid>&History=1.
				writer.WriteLine(
					@"
					function showAdvancedProperties()
					{{
						top.windowManager.openDialog( '/Brareza/TaskManagement/AdvancedOptionsDialog.aspx?CachedTaskName={0}&ItemGuid={1}{2}{3}', '', '500x500', {4} )
					}}
				",
					CachedTaskName,
                    ItemGuid.ToString(),
					m_isHistory ? "&History=1" : "",
                    ViewReadOnly ? "&TaskViewReadOnly=1" : "",
					resetDirtyFlag ? "closeAdvancedOptionsPopUp" : "''");

				// The enable/disable pair is written only for a live, editable view. The IDs
				// assume the confirmation control's two buttons are its children ctl00_0 and
				// ctl00_1.
				if( !m_isHistory && !ViewReadOnly)
				{
					writer.WriteLine(
					@"
					function {0}_EnableButtons()
					{{
						document.getElementById( '{1}' ).disabled = false;
						document.getElementById( '{2}' ).disabled = false;
					}}

					function {0}_DisableButtons()
					{{
						document.getElementById( '{1}' ).disabled = true;
						document.getElementById( '{2}' ).disabled = true;
					}}
					",
					ClientID,
					m_pageConfirmation.ClientID + "_ctl00_0",		// create
					m_pageConfirmation.ClientID + "_ctl00_1" );		// cancel

					// A page that starts clean shows its Apply/Cancel buttons disabled until the
					// page goes dirty.
					if( !PageDirtyControl.Dirty )
						writer.WriteLine( "{0}_DisableButtons();", ClientID );
				}
				writer.WriteLine( "</script>" );
			}
		}

		public PageConfirmationControl
			PageConfirmationControl
		{
			get{ return m_pageConfirmation; }
		}

		public PageDirtyControl
			PageDirtyControl
		{
			get{ return m_pageDirtyControl; }
		}

		/// <summary>
		/// The ApplyClick Event occurs when the "Save" button is clicked.
		/// </summary>
		public event EventHandler ApplyClick
		{
			// Subscribers are attached straight to the confirmation control's button, so the
			// handler runs on that button's Click.
			add{ m_pageConfirmation.ButtonApply.Click += value; }
			remove{ m_pageConfirmation.ButtonApply.Click -= value; }
		}

		/// <summary>
		/// The CancelClick Event occurs when the "Cancel" button is clicked.
		/// </summary>
		public event EventHandler CancelClick
		{
			add{ m_pageConfirmation.ButtonCancel.Click += value; }
			remove{ m_pageConfirmation.ButtonCancel.Click -= value; }
		}

		public void SaveTaskValues( IBaseTask task )
		{
			// The given task becomes the current task before the inner control writes its values
			// into it. If task is null, Task reloads from ItemGuid.
			m_task = task;
			( (ITaskEditControl)m_taskEditControl ).SaveTaskValues( Task );
		}

		public void ResetControl()
		{
			EnsureChildControls();

			ResetPageControls();
		}

		//This control is used by several container controls ... this function allows
		//containers to get a hold of a good description for display in headers
		//and other site.
		public string ControlDescription
		{
			get
			{
				EnsureChildControls();

				// EnsureChildControls guarantees the inner control exists, so containers can read
				// this before the page's own child creation.
				return ( (ITaskEditControl)m_taskEditControl ).ControlDescription;
			}
		}

		protected void ResetPageControls()
		{
			( (ITaskEditControl)m_taskEditControl ).ResetControl( Task );
		}

		protected bool Initialized
		{
			get
			{
				// The flag is stored in m_cache, which CreateChildControls sets up, so child
				// controls are ensured before it is read or written.
				EnsureChildControls();

				return m_cache.Cache.ContainsKey( "m_initialized" );
			}

			set
			{
				EnsureChildControls();

				// Setting false removes the key rather than storing false, because the getter
				// tests only for the key's presence.
				if( value )
					m_cache[ "m_initialized" ] = true;
				else
					m_cache.Cache.Remove( "m_initialized" );
			}
		}
	}
}
