using System;
using System.Data;
using System.Web.UI;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Xml;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Data ;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.DotNetLib.Logging;

namespace Brareza.TaskManagement.UI.PortalControls
{
	/// <summary>
	/// A TaskInstanceGridDataProvider that selects instances that are associated with
	/// the given resource.
	/// 
	/// This data provider is used for Resource Management views.
	/// </summary>
	[Obsolete( "This data provider has been depricated because of performance concerns.  Create custom provider that selects only what is needed." )]
	public class ResourceTaskInstanceGridDataProvider : TaskInstanceGridDataProvider
	{
		/// <summary>
		/// Stays EmptyResource until a caller sets ResourceGuid; LoadData passes whatever value is
		/// held to the query.
		/// </summary>
		protected BrarezaResourceGuid m_resourceGuid = BrarezaResourceGuid.EmptyResource;

		public BrarezaResourceGuid ResourceGuid
		{
			get { return m_resourceGuid; }
			set { m_resourceGuid = value; }
		}

		/// <summary>
		/// Load the grid's data
		/// </summary>
		/// <returns></returns>
		public override DataTable LoadData( BrarezaGridControlOptions options, System.Web.HttpRequest request )
		{
			using ( CodeProfiler profiler = CodeProfiler.StartProfiling( "ResourceTaskInstanceGridDataProvider", "LoadData" ) )
			{
				using ( EventLog.MeasureOperation( EventLog.SEVERITY_PROFILE, delegate() { return LogHelper.General > 1; }, "Loading resource task instance UI data", "ResourceTaskInstanceGridDataProvider", "LoadData" ) )
				{
					// Rows come straight from the resource query; UpdateData then overwrites
					// display columns in place, so the same table is returned.
					DataTable dt = TaskStatusData.GetUITaskInstanceDataByResource( this.ResourceGuid );
					UpdateData( dt );
					return dt;
				}
			}
		}

		/// <summary>
		/// Perform any required replacements in the data before returning it to the grid control
		/// </summary>
		/// <param name="dt"></param>
		protected override void UpdateData( DataTable dt )
		{
			// Make sure that parent UI stuff is handled
			base.UpdateData( dt );

			// Load the subitems of the table
			dt.BeginLoadData();

			try
			{
				// Loop through each, see which is the correct title, and show that one
				foreach ( DataRow row in dt.Rows )
				{
					// Instances in this view always show the task's own name rather than any
					// instance-specific title.
					row[ "InstanceName" ] = row[ "TaskName" ];

					// An empty or DBNull ExecutedBy (DBNull.ToString() is empty) falls back to the
					// parent run's ExecutedBy value.
					if ( string.Empty == row[ "ExecutedBy" ].ToString() )
						row[ "ExecutedBy" ] = row[ "ParentExecutedBy" ];
				}
			}
			finally
			{
				// In finally so the table leaves load mode even if a row assignment throws.
				dt.EndLoadData();
			}
		}
	}
}
