/*
 * Supplies the tasks-run grid table for client side task schedule policies by reusing the base
 * query and overriding UpdateData. After the base has added KeyGuid and completed each drilldown
 * URL, every row's InstanceName is set again from the name of the item whose guid is in
 * ResourceGuid, with load notifications suspended around the loop.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
	[System.Runtime.InteropServices.Guid("5ae71544-95d9-4395-9b54-667bebb5929d")]
	public class ClientSideTaskScheduleTasksGridDataTableProvider : TaskBasedPolicyTasksGridDataProvider
	{
		public ClientSideTaskScheduleTasksGridDataTableProvider( Guid policyGuid ) : base( policyGuid )
		{
			m_policyGuid = policyGuid;
		}

        protected override void UpdateData(DataTable dt)
		{
            base.UpdateData(dt);

			dt.BeginLoadData();

			try
			{
				foreach(DataRow dr in dt.Rows)
				{
					// A null ResourceGuid becomes an empty string here, and the Guid constructor
					// then throws a FormatException.
					Guid guid = new Guid(dr["ResourceGuid"].ToString());
					dr["InstanceName"] = Item.GetName(guid);
				}
			}
			finally
			{
				dt.EndLoadData();
			}
		}
	}
}
