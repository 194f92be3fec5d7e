/*
 * Loads the task server summary table and adds three display columns that describe each server's
 * build. LoadData runs the query inside a code profiler and a measured event-log operation, whose
 * condition delegate checks LogHelper.General > 1. It then calls UpdateData, which fills the new
 * columns row by row, so the returned table already holds them.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Brareza.DotNetLib;
using Brareza.NS;
using Brareza.NS.Security ;
using Brareza.NS.UI ;
using Brareza.TaskManagement.Common;
using Brareza.NS.Logging;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.ClientTask.SiteServer.UI;
using Brareza.TaskManagement.UI.PortalControls;
using Brareza.DotNetLib.Logging;

namespace Brareza.TaskManagement.UI.PortalControls
{
	public class TaskServersGridDataProvider : IGridDataTableProvider
	{
		public virtual DataTable LoadData( Brareza.TaskManagement.UI.Controls.Grid.BrarezaGridControlOptions options, System.Web.HttpRequest request )
		{
			using ( CodeProfiler profiler = CodeProfiler.StartProfiling( "TaskServersGridDataProvider", "LoadData" ) )
			{
				using ( EventLog.MeasureOperation( EventLog.SEVERITY_PROFILE, delegate() { return LogHelper.General > 1; }, "Loading Task Servers UI data", "TaskServersGridDataProvider", "LoadData" ) )
				{
					DataTable dt = TaskInformationAccess.GetTaskServersSummary() ;
					UpdateData( dt ) ;
					return dt ;
				}
			}
		}

		/// <summary>
		/// Calling this twice on one table would fail, because the columns are added without
		/// checking whether they exist.
		/// </summary>
		protected virtual void UpdateData( DataTable dt )
		{
			// Add columns
			dt.Columns.Add( "BuildText", typeof( string ) );
			dt.Columns.Add( "BuildIcon", typeof( string ) );
			dt.Columns.Add( "BuildTitle", typeof( string ) );

			// Load the subitems of the table
			dt.BeginLoadData();
			try
			{
				foreach ( DataRow row in dt.Rows )
				{
					string version = row[ "Version" ].ToString() ;
					// Build must convert to an int; a DBNull or non-numeric value makes
					// Convert.ToInt32 throw and stops the loop.
					int build = Convert.ToInt32( row[ "Build" ] ) ;

					if ( !ClientTaskServerSummaryControl.IsCompatibleServerVersion( version, build ) )
					{
						// Conflict between client, server, and database versions
						string versionMsg = string.Format( Resources.GetString( "buildConflict" ), version, build.ToString() ) ;

						row[ "BuildText" ] = versionMsg ;
						row[ "BuildIcon" ] = "/Brareza/TaskManagement/images/task-failure.gif" ;
						// The tooltip is the conflict message followed directly by the "upgrade"
						// resource text, with no separator added.
						row[ "BuildTitle" ] = string.Format( "{0}{1}", versionMsg, Resources.GetString( "upgrade" ) ) ;
					}
					else
					{
						// Good to go
						row[ "BuildText" ] = build.ToString();
						row[ "BuildIcon" ] = "/Brareza/TaskManagement/images/invisible.gif";
						row[ "BuildTitle" ] = ""; ;
					}
				}
			}
			finally
			{
				dt.EndLoadData();
			}
		}
	}
}
