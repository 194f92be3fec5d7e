/*
 * A page that edits one task, chosen by the ItemGuid request value, through a TaskEditControl that
 * it builds in CreateChildControls and places in m_placeTaskControl. The constructor hooks Init,
 * which gives the breadcrumb and title their providers, and Load, which builds the child controls
 * and resets the editor only on the first request. The editor's apply and cancel events lead to
 * AcceptButton_Click and CancelButton_Click. Both end by resetting the editor, clearing the dirty
 * flag and posting a status message. AllowedRun and AllowedEdit turn a permission demand on the
 * task into a true or false answer.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.DotNetLib;
using Brareza.DotNetLib.UI.WebControls;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.UI.DataProviders;
using Brareza.WebControls;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Security;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.TaskManagement.UI;


namespace Brareza.TaskManagement.Web
{
	[Guid("1af84338-b840-4a69-b280-274bc221d3ac")]
	public class EditTaskDialog : BrarezaPageInstanceCachePage
	{
		/// <summary>
		/// Lazily filled by Task; AcceptButton_Click swaps in a writeable copy, so every later Task
		/// read in that request uses the copy.
		/// </summary>
		protected IBaseTask m_task;
		protected TaskEditControl m_taskEditControl;
		
		// Main page controls
		protected System.Web.UI.HtmlControls.HtmlForm mainForm;
		protected SectionLayoutControl	m_pageLayout;
		protected BreadCrumbControl		m_BreadCrumb;
		protected PageTitleControl		m_PageTitle;
		protected StatusPanelControl	m_statusPanel;
		protected PlaceHolder			m_placeTaskControl;
		protected PageDirtyControl		m_basePageDirtyCtrl;
		
		/// <summary>
		/// Shared by all page instances; AllowedOperation takes the Run descriptor only for the
		/// exact string "Run", so "run" or any other text gets Write.
		/// </summary>
		private static readonly ItemPermissionAccess ItemPermissionAccessRun = new ItemPermissionAccess(TaskPermission.Run, "Run");
		private static readonly ItemPermissionAccess ItemPermissionAccessWrite = new ItemPermissionAccess(SecurityPermissionConstant.Write, "Write");

		protected NSItemGuid ItemGuid
		{
			// Builds a new NSItemGuid from the request's ItemGuid value on every read; nothing is
			// cached here.
			get { return new NSItemGuid( Request.Params["ItemGuid"]); }
		}
		protected IBaseTask Task
		{
			get
			{
				// Only the first read in a request loads the item; later reads return the same
				// object.
				if ( m_task == null )
					m_task = (IBaseTask)Item.GetItem( ItemGuid.Guid );
				return m_task;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		private static bool AllowedOperation(Guid itemGuid, string operation)
		{
			ItemPermissionAccess itemPermissionAccess = ( operation == "Run" ? ItemPermissionAccessRun : ItemPermissionAccessWrite );
			ItemPermission itemPermission = new ItemPermission( itemPermissionAccess, itemGuid );
			
			// Any exception thrown by Demand, of whatever kind, is read as a denial.
			try
			{
				itemPermission.Demand();
				return true;
			}
			catch
			{
				return false;
			}
		}
		
		protected bool AllowedRun
		{
			get { return AllowedOperation( ItemGuid.Guid, "Run" ); }
		}
		
		protected bool AllowedEdit
		{
			get { return AllowedOperation( ItemGuid.Guid, "Write" ); }
		}

		public EditTaskDialog()
		{
			// Hooked in the constructor so both handlers run in the normal Init and Load steps of
			// the page lifecycle.
			base.Init += new System.EventHandler(EditTaskDialog_Init);
			base.Load += new System.EventHandler(Page_Load);
		}

		protected void EditTaskDialog_Init(object sender, System.EventArgs e)
		{
			m_BreadCrumb.DataProvider = new NSBreadCrumbProvider(this);
			m_PageTitle.DataProvider = new NSPageTitleProvider(this);
		}

		protected void AcceptButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				m_statusPanel.RemoveAllMessages();
				// Loaded as writeable before values are copied, and stored in m_task so that the
				// Task reads below return this same object.
				m_task = (IBaseTask)Item.GetItem(ItemGuid.Guid, ItemLoadFlags.Writeable);
				m_taskEditControl.SaveTaskValues(Task);
				Task.Save();
				m_statusPanel.AddMessage( string.Format( Resources.GetString("taskSaved"), Task.Name ), StatusType.Info );
				m_basePageDirtyCtrl.Dirty = false; //Page is now clean
				InitializeControls();
			}
			catch ( Exception ex )
			{
				// Validation exceptions show their own text; any other failure is logged with the
				// task GUID in braces ("B" format) and the user sees a generic message.
				if ( ex is IUIValidationException )
					m_statusPanel.AddMessage( ex.Message, StatusType.Error );
				else
				{
					EventLog.ReportException("An exception occurred saving task " + Task.Guid.ToString("B"), ex);
					m_statusPanel.AddMessage( Resources.GetString("saveError"), StatusType.Error );
				}
			}
			// Runs after success and after failure alike.
			m_pageLayout.TopSection.SectionHeightEm = 10;
		}

		protected void CancelButton_Click(object sender, System.EventArgs e)
		{
			InitializeControls();
			m_statusPanel.AddMessage(Resources.GetString("taskChangeCanceled"), StatusType.Info);
			m_pageLayout.TopSection.SectionHeightEm = 10;
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Built on every request, postbacks included, with a fixed ID, so ASP.NET can match
			// posted values and the apply/cancel events to the control.
			m_taskEditControl = new TaskEditControl(ItemGuid, true, m_basePageDirtyCtrl);
			m_taskEditControl.ID = "m_editControl";
			this.m_placeTaskControl.Controls.Add(m_taskEditControl);
			m_taskEditControl.ApplyClick += new EventHandler( AcceptButton_Click );
			m_taskEditControl.CancelClick += new EventHandler( CancelButton_Click );

		}

		/// <summary>
		/// Used after the first load, after a save and after a cancel.
		/// </summary>
		protected void InitializeControls()
		{
			m_taskEditControl.ResetControl();
			m_basePageDirtyCtrl.Dirty = false;
		}

		protected void Page_Load(object sender, System.EventArgs args)
		{
			// Build all generic, dynamic controls.
			EnsureChildControls();

			// Only retrieve data if not posting back.
			if (!IsPostBack)
				InitializeControls();
		}
	}
}
