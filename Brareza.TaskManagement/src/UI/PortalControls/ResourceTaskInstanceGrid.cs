/*
 * Reuses the server task status grid to list task instances by resource. It swaps in a cached
 * resource-oriented data provider and reports no specific task. It also hides the run, archive,
 * delete and schedule controls, keeps the go-to-task menu, and trims the inherited columns.
 */
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.UI.DataProviders;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.UI.PortalControls
{
	/// <summary>
	/// Grid of the task instances that ran on a resource.
	/// </summary>
	public class ResourceTaskInstanceGrid : ServerTaskStatusControl
	{
		#region private variables

		protected ResourceTaskInstanceGridDataProvider m_provider;

		#endregion

		#region public functions

		public virtual ResourceTaskInstanceGridDataProvider DataProvider
		{
			get
			{
				// The provider is created on first access and then reused, so every
				// GetDataProvider call returns the same instance.
				if( m_provider == null )
					m_provider = new ResourceTaskInstanceGridDataProvider();
				return m_provider;
			}
		}

		#endregion

		#region overridden functions

		protected override NSItemGuid TaskItemGuid
		{
			get { return NSItemGuid.EmptyItem; }
		}

		protected override bool ShowQuickRunNow
		{
			get { return false; }
		}

		protected override bool ShowArchiveControls
		{
			get { return false; }
		}

		protected override bool ShowDeleteButton
		{
			get { return false; }
		}

		protected override bool ShowScheduleButton
		{
			get { return false; }
		}

		protected override bool ShowGoToTaskContextMenu
		{
			get { return true; }
		}

		protected override IGridDataTableProvider GetDataProvider()
		{
			return DataProvider;
		}

		protected override void AddGridColumns()
		{
			// The base method must run first so that the named columns exist. After that,
			// InstanceName narrows from 250 to 200, and the executor and end time columns are
			// hidden.
			base.AddGridColumns();

			Grid.Options.Columns[ "InstanceName" ].Width = 200;

			Grid.Options.Columns[ "ExecutedBy" ].Visible = false;
			Grid.Options.Columns[ "EndTime" ].Visible = false;
		}

		#endregion
	}
}
