/*
 * Hosts a dialog for editing a task's advanced properties. The task is read from session state
 * under the key named by the CachedTaskName query value. CreateChildControls redirects to a
 * session-timeout page when that entry is gone, disables OK with a notice when the task can't be
 * edited, wires the buttons, and adds an AdvancedPropertyDialog only when the task has advanced UI
 * properties. OK_Click saves the values, stores the task back in the same session entry and
 * registers a script that closes the dialog with an ok result; on error it shows a message
 * instead.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.WebControls;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI.VirtualWindows;
using Brareza.TaskManagement.UI;

using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.NS.Logging;

using Brareza.DotNetLib.UI.WebControls;

using Brareza.Common.UI;

using Brareza.TaskManagement.UI.Exceptions;

using Eos = Brareza.Common.Escaping;

namespace Brareza.TaskManagement.Web
{
	/// <summary>
	/// This dialog is used to configure advanced property information for a task.
	/// </summary>
	public class AdvancedOptionsDialog : BrarezaPageInstanceCachePage
	{
		#region Controls
		/// <summary>
		/// Control used to edit a tasks Advanced Properties
		/// </summary>
		protected AdvancedPropertyDialog m_taskAdvanced;
		protected HtmlForm form1;
		protected SectionLayoutControl m_advOptionsLayout;
		protected HtmlGenericControl middleDiv;
		protected StatusPanelControl m_statusPanel;
		protected DialogBannerBottomControl m_okCancel;
		protected PageDirtyControl m_basePageDirtyCtrl;
		#endregion

		#region GUID
		protected NSItemGuid ItemGuid
		{
			get
			{
				return new NSItemGuid( Page.Request["ItemGuid"] );
			}
		}
		#endregion

		#region IBaseTask Accessor
		protected IBaseTask m_task = null;

		/// <summary>
		/// Reads the session entry once per request and caches it in m_task, so later reads return
		/// the same object even if the session entry changes.
		/// </summary>
		protected IBaseTask Task
		{
			get
			{
				return m_task ?? ( m_task = ( IBaseTask )Page.Session[ Page.Request.QueryString[ "CachedTaskName" ] ] );
			}
		}
		#endregion

		bool IsHistory
		{
			get { return Page.Request.QueryString[ "History" ] != null; }
		}

		bool ViewReadOnly
		{
			get { return Page.Request.QueryString[ "TaskViewReadOnly" ] != null; }
		}
		
		#region CreateChildControls
		/// <summary>
		/// Create all child controls
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			// Response.Redirect(string) ends the response, so the Task reads below are not reached
			// when the session entry has expired.
			if ( Page.Session[ Page.Request.QueryString[ "CachedTaskName" ] ] == null )
			{
				Page.Response.Redirect("/Brareza/TaskManagement/SessionTimeout.aspx?closeVirtualRefreshMain=1" );
			}

			// OK is disabled for history views, read-only views, users without edit rights, items
			// whose attributes carry the ReadOnly flag, and hierarchy-managed items; the handler
			// is still attached, but a disabled button cannot post back.
			if ( IsHistory || ViewReadOnly || !Task.UserCanEdit || ( ( ( ItemAttributes ) Task.ItemAttributes ) & ItemAttributes.ReadOnly ) != 0
				|| ItemHelper.IsHierarchyManaged( Task.Guid ) )
			{
				m_okCancel.ConfirmationControl.ButtonOK.Enabled = false;
				m_statusPanel.AddMessage( Resources.GetString( "cannotEditTask" ), StatusType.Information );
			}

			m_okCancel.ConfirmationControl.ButtonOK.Click += new EventHandler( OK_Click );
			// Cancel is handled on the client, and the result markup is escaped for an HTML
			// attribute because the script is placed in the button's onclick.
			m_okCancel.ConfirmationControl.ButtonCancel.ClientSideOnClick  = 
				"return tmCommonCloseDialogWindow('" + Eos.Escape( "<dialog result=\"canceled\"/>", Brareza.Common.EscapeFor.HtmlAttribute ) + "');";

			// Create the inner window that contains the tasks properties to be edited
			if ( Task.HasUIAdvancedProperties )
			{
				// Created only when the task has advanced UI properties, so otherwise
				// m_taskAdvanced stays null, which Page_Load checks for.
				m_taskAdvanced = new AdvancedPropertyDialog();
				m_taskAdvanced.ID = "advancedDialog";
				m_taskAdvanced.Task = Task;

				m_taskAdvanced.HierarchyControl.ExcludedControls.Add( m_okCancel.ConfirmationControl );

				middleDiv.Controls.Add( m_taskAdvanced );
			}
		}
		#endregion

		#region OK_Click
		private void OK_Click( object sender, EventArgs e )
		{
			try
			{
				m_statusPanel.RemoveAllMessages();

                m_taskAdvanced.SaveTaskValues();
                // Writes the edited task back under the key it was read from, so later readers of
                // that session entry see the saved values.
                Page.Session[ Page.Request.QueryString[ "CachedTaskName" ] ] = Task;

                // Registered only after SaveTaskValues succeeds; if saving throws, no close script
                // is emitted and the dialog stays open to show the message.
                Page.ClientScript.RegisterStartupScript (this.GetType (), "tmCommonCloseDialogWindow", "<script type=\"text/javascript\">tmCommonCloseDialogWindow('" + Eos.Escape ("<dialog result=\"ok\"/>", Brareza.Common.EscapeFor.HtmlAttribute) + "');</script>");
                m_basePageDirtyCtrl.Dirty = false;

                PageIsClosing = true;
			}
			catch( Exception exc )
			{
				// Validation exceptions show their own message; any other exception shows a
				// generic resource string.
				if ( exc is IUIValidationException )
				{
					m_statusPanel.AddMessage( exc.Message, StatusType.Critical );
				}
				else
				{
					m_statusPanel.AddMessage( Resources.GetString( "unexpectedErrorOnPage"), StatusType.Critical );
				}
			}
		}
		#endregion

		#region Page_Load
		/// <summary>
		/// On the first request, create the child controls and reset the advanced property control.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			// Only the first GET forces child creation and resets the inner control; on postbacks
			// the posted values are kept.
			if ( !Page.IsPostBack )
			{
				EnsureChildControls();

				if ( this.m_taskAdvanced != null )
					this.m_taskAdvanced.ResetControl();
			}
		}
		#endregion
	}
}
