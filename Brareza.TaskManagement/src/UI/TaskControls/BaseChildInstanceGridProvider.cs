/*
 * Configures the task instance grid provider to list the children of one task instance, without
 * schedules. After the base provider prepares the table, it adds a ResourceManagerUrl column
 * computed from each row's ResourceGuid.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Brareza.DotNetLib ;
using Brareza.NS ;
using Brareza.NS.Security ;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.UI.TaskControls
{
	public class BaseChildInstanceGridProvider : TaskInstanceGridDataProvider
	{
		public BaseChildInstanceGridProvider( ITaskExecutionInstance taskInstance )
		{
			ParentTaskInstanceGuid = taskInstance.TaskInstanceGuid.Guid;
			IncludeSchedules = false;
			// Hierarchy tables are read only when the parent instance is an inventory instance.
			ReadHierarchyTables = taskInstance.IsInventory;
		}

		protected override void UpdateData( DataTable dt )
		{
			// Add new column
			base.UpdateData( dt );
			dt.Columns.Add( new DataColumn( "ResourceManagerUrl", typeof( string ) ) );

			// Load the subitems of the table
			dt.BeginLoadData();
			try
			{
				foreach ( DataRow row in dt.Rows )
				{
					// The row's ResourceGuid text is wrapped in a BrarezaResourceGuid to look up
					// that resource's manager URL.
					BrarezaResourceGuid resourceGuid = new BrarezaResourceGuid( row[ "ResourceGuid" ].ToString() );
					row[ "ResourceManagerUrl" ] = TaskExecutionInstance.GetResourceManagerUrl( resourceGuid );
				}
			}
			finally
			{
				dt.EndLoadData();
			}
		}
	}
}
