using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.TaskManagement.UI;
using Brareza.Common;
using System.Text;

namespace Brareza.TaskManagement.ClientTask.SiteServer.Maintenance
{
	/// <summary>
	/// Edit control for editing the maintenance task.
	/// </summary>
	[Guid("16dae9be-9f57-436f-b5dd-9c5744dd59a9")]
	public class UpdateSiteAssignmentTaskEditControl : WebControl, INamingContainer, ITaskEditControl
	{
		
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof(UpdateSiteAssignmentTaskEditControl) );
		
		protected UpdateSiteAssignmentTask m_task;
		protected CheckBox m_checkLogSiteAssignmentChanges = new CheckBox();

		#region Constructors

		public UpdateSiteAssignmentTaskEditControl() : base()
		{
		}
		#endregion Constructors

		/// <summary>
		/// Set the edit controls values based off of the current task properties
		/// </summary>
		private void SetInitialValues()
		{
			// Requires m_task to be set first, so this is only called after ResetControl assigns
			// it.
			m_checkLogSiteAssignmentChanges.Checked	= m_task.LogSiteAssignmentChanges;
		}

		/// <summary>
		/// Save the current values in the edit control to the backing task object
		/// </summary>
		private void SaveTask()
		{
			m_task.LogSiteAssignmentChanges	= m_checkLogSiteAssignmentChanges.Checked;
		}

		private void UpdateSiteAssignmentTaskEditControl_Load(object sender, System.EventArgs e)
		{
			EnsureChildControls();
		}

		#region WebControl Overrides

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);
			// Child controls are built during Load so the checkbox exists before ResetControl or
			// SaveTaskValues read or write it.
			Load += new EventHandler(UpdateSiteAssignmentTaskEditControl_Load);
		}

		/// <summary>
		/// Create the Child controls for the editor
		/// </summary>
		protected override void CreateChildControls()
		{
			// A fixed ID keeps the posted checkbox value bound to the same control across
			// postbacks.
			m_checkLogSiteAssignmentChanges.ID = "m_checkLogSiteAssignmentChanges";
			Controls.Add( m_checkLogSiteAssignmentChanges );

			m_checkLogSiteAssignmentChanges.Text = _rm.GetString("logSiteAssignmentChanges");
			// Marks the hosting page dirty on every click so leaving it warns about unsaved edits;
			// relies on a client-side m_basePageDirtyCtrl object existing on the page.
			m_checkLogSiteAssignmentChanges.Attributes.Add("onclick", "m_basePageDirtyCtrl.setDirty();");
		}
		#endregion WebControl Overrides

		#region ITaskEditControl Members

		/// <summary>
		/// Initialize the edit control.
		/// </summary>
		/// <param name="task"></param>
		public void SetTaskInstance(IBaseTask task)
		{
			
		}

		/// <summary>
		/// Save the task values.
		/// </summary>
		/// <param name="task"></param>
		public void SaveTaskValues(IBaseTask task)
		{
			// The cast throws InvalidCastException if this control is handed any task other than
			// UpdateSiteAssignmentTask.
			m_task = (UpdateSiteAssignmentTask)task;
			SaveTask();
		}

		/// <summary>
		/// Reset the control.
		/// </summary>
		/// <param name="task"></param>
		public void ResetControl(IBaseTask task)
		{
			// ResetControl must run before SaveTaskValues can rely on m_task matching the page's
			// task; both replace it with the task passed in.
			m_task = (UpdateSiteAssignmentTask)task;
			SetInitialValues();
		}

		public string ControlDescription
		{
			get 
			{
				return Resources.GetString("options");
			}
		}

		#endregion ITaskEdtiControl Members
	}
}
