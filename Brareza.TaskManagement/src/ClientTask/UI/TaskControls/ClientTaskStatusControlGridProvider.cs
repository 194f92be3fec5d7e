/*
 * Adds per-row display fields to the task status grid data for the status bar template. UpdateData
 * first lets the base fill the table, which sets ViewComputerUrl and replaces an empty StartTime.
 * It then adds any missing display columns and, for each row, picks bar or text display and works
 * out the remaining percentage.
 */
namespace Brareza.TaskManagement.ClientTask.UI.TaskControls
{
	using System;
	using System.Web;
	using System.Data;

	using Brareza.DotNetLib.UI.Web;
	using Brareza.TaskManagement.UI.TaskControls;
	using Brareza.TaskManagement.Data;
	using Brareza.NS.Utilities;

	/// <summary>
	/// Summary description for ClientTaskStatusControlGridProvider.
	/// </summary>
	public class ClientTaskStatusControlGridProvider : TaskStatusControlGridProvider
	{
		protected IBaseTask m_task;
		public ClientTaskStatusControlGridProvider(IBaseTask task, bool bUseHierarchyData) : base(new Brareza.TaskManagement.Common.NSItemGuid(task.Guid), bUseHierarchyData)
		{
			m_task = task;		
		}


		protected override void UpdateData(DataTable dt)
		{
			base.UpdateData(dt);

			// The Contains checks let UpdateData run again on the same table without adding a
			// duplicate column, which DataColumnCollection rejects.
			if (!dt.Columns.Contains("StatusBarDisplay"))
			{
				dt.Columns.Add(new DataColumn("StatusBarDisplay", typeof(string)));
			}
			if (!dt.Columns.Contains("StatusTextDisplay"))
			{
				dt.Columns.Add(new DataColumn("StatusTextDisplay", typeof(string)));
			}
			if (!dt.Columns.Contains("PercentOther"))
			{
				dt.Columns.Add(new DataColumn("PercentOther", typeof(string)));
			}

			dt.BeginLoadData();
			try
			{
				foreach( DataRow editRow in dt.Rows )
				{
					// Rows that are not schedules show the bar, and their StatusText is replaced
					// by the formatted failed-percentage message.
					if (editRow["GuidType"].ToString() != "schedule")
					{
						editRow["StatusBarDisplay"] = "block";
						editRow["StatusTextDisplay"] = "none";

						editRow["StatusText"] = string.Format (Resources.GetString("percentFailed"), Convert.ToInt32(editRow["PercentFailure"]));
					}
					else
					{
						editRow["StatusBarDisplay"] = "none";
						editRow["StatusTextDisplay"] = "block";
					}

					// pre-calculate percentOther
					int percentOther = 100;
					// The remainder is what is left after success, replicated and failure. For
					// example, 60, 10 and 20 leave 10.
					percentOther -= Convert.ToInt32(editRow["PercentSuccess"]);
					percentOther -= Convert.ToInt32(editRow["PercentReplicated"]);
					percentOther -= Convert.ToInt32(editRow["PercentFailure"]);
					// The integer is stored into the string column, so the bar template receives
					// text such as "10".
					editRow["PercentOther"] = percentOther;
				}
			}
			finally
			{
				dt.EndLoadData();
			}
		}
	}
}
