using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.UI.TaskControls
{
	/// <summary>
	/// A control that displays a summary of a task without getting the result which it might not
	/// have because it is a task instance not a schedule.
	/// </summary>
	[Guid("bb07964b-c474-4e39-8ce1-fade33dbceb2")]
	public class InstanceNotFoundTaskStatusControl : WebControl, ITaskStatusDetailControl
	{
		/// <summary>
		/// Created when the control is constructed, so the field is never null, even before
		/// CreateChildControls runs.
		/// </summary>
		readonly Label _labelTaskError = new Label();

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			_labelTaskError.ID = "m_lte"; //short since this control is nested in a lot of other controls
			Controls.Add( _labelTaskError );
			// The text is always this fixed resource string, because Initialize ignores the
			// instance it is given.
			_labelTaskError.Text = Resources.GetString( "instanceOnlySummary" );
		}

		/// <summary>
		/// Implementing the interface since we are not using the information
		/// </summary>
		/// <param name="info"></param>
		public virtual void Initialize(ITaskExecutionInstance info)
		{
		}
	}
}
