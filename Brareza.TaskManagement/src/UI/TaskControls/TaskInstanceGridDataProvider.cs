namespace Brareza.TaskManagement.UI.TaskControls
{
	using System;
	using System.Data;

	using Brareza.TaskManagement.Data;
	using Brareza.TaskManagement.ClientTask;
	using Brareza.TaskManagement.Common;
	using Brareza.DotNetLib;
	using Brareza.Profiling.CodeProfiling;
	using Brareza.NS.Logging;
	using Brareza.DotNetLib.Logging;
	using Brareza.DotNetLib.Security;

	/// <summary>
	/// Summary description for TaskInstanceGridDataProvider.
	/// </summary>
	public class TaskInstanceGridDataProvider : Brareza.TaskManagement.UI.Controls.Grid.IGridDataTableProvider
	{
		public Guid ParentTaskInstanceGuid
		{
			get { return m_parentTaskInstanceGuid; }
			set { m_parentTaskInstanceGuid = value; }
		}

		public NSItemGuid TaskGuid
		{
			get { return m_taskGuid; }
			set { m_taskGuid = value; }
		}

		public bool IncludeSchedules
		{
			get { return m_bIncludeSchedules; }
			set { m_bIncludeSchedules = value; }
		}
		
		public bool ReadHierarchyTables
		{
			get { return m_bReadHierarchyTables; }
			set { m_bReadHierarchyTables = value; }
		}

		protected Guid m_parentTaskInstanceGuid = Guid.Empty;
		protected NSItemGuid m_taskGuid = NSItemGuid.EmptyItem;
		protected bool m_bIncludeSchedules = true;
		protected bool m_bReadHierarchyTables = false;

		/// <summary>
		/// Loads the data for the base-line task status control OnGotDataTable uses this, so anything
		/// that inherits from the generic status control doesn't have to override this.
		/// </summary>
		/// <param name="options"></param>
		/// <param name="request"></param>
		/// <returns></returns>
		public virtual DataTable LoadData(Brareza.TaskManagement.UI.Controls.Grid.BrarezaGridControlOptions options, System.Web.HttpRequest request)
		{
			// Both scopes are disposed on return, timing the load together with UpdateData.
			using( CodeProfiler profiler = CodeProfiler.StartProfiling("TaskInstanceGridDataProvider", "LoadData") )
			{
				using( EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, "Loading task instance UI data", 
					"TaskInstanceGridDataProvider", "LoadData") )
				{
					DataTable dt = TaskStatusData.GetUITaskInstanceDataLite(new BrarezaGuid(ParentTaskInstanceGuid), TaskGuid, IncludeSchedules);

					UpdateData(dt);
					return dt;
				}
			}
		}
		
		/// <summary>
		/// Updates the data as neccessary to display the final product in the grid
		/// </summary>
		/// <param name="dt"></param>
		protected virtual void UpdateData(DataTable dt)
		{
			// Throws if the table already has a ViewComputerUrl column, so the loaded data must
			// not include one.
			DataColumn viewComputerUrl = dt.Columns.Add("ViewComputerUrl", typeof(string));

			// BeginLoadData suspends notifications and constraints while rows are edited; the
			// finally block always restores them, even if one row throws.
			dt.BeginLoadData();
			try
			{
				foreach( DataRow editRow in dt.Rows )
				{
					editRow[viewComputerUrl] = TaskExecutionInstance.GetResourceManagerUrl(new Brareza.TaskManagement.Common.BrarezaResourceGuid(editRow["ResourceGuid"].ToString()));

					// correct the sorting issue with client tasks/other tasks
					object oStartTime = editRow["StartTime"];
					// Missing or minimum start times become DateTime.MaxValue so runs that have
					// not started sort with the newest rather than the oldest.
					if(System.DBNull.Value == oStartTime || (oStartTime is DateTime && DateTime.MinValue == (DateTime)oStartTime))
					{
						editRow["StartTime"] = DateTime.MaxValue;
					}
				}
			}
			finally
			{
				dt.EndLoadData();
			}
		}
	}

	/// <summary>
	/// Summary description for TaskStatusControlGridProvider.
	/// </summary>
	public class TaskStatusControlGridProvider : TaskInstanceGridDataProvider
	{
		public TaskStatusControlGridProvider(NSItemGuid taskGuid, bool bUseHierarchyData)
		{
			TaskGuid = taskGuid;
			m_bReadHierarchyTables = bUseHierarchyData;
		}
	}
}
