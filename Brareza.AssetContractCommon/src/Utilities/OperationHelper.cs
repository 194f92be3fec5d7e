using System;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;

using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI;

using Brareza.AssetContractCommon.Utilities.DataAccessLayer;
using Brareza.AssetContractCommon;


namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// Summary description for OperationHelper.
	/// </summary>
	public class OperationHelper
	{
		/// <summary>
		/// Create a task schedule.
		/// </summary>
		/// <param name="taskScheduleName"></param>
		/// <param name="productGuid"></param>
		/// <param name="operationTaskGuid"></param>
		/// <param name="taskScheduleGuid"></param>
		/// <returns></returns>
		public static TaskSchedule CreateTaskSchedule (string taskScheduleName, Guid productGuid, Guid operationTaskGuid, Guid taskScheduleGuid)
		{
			// The item class GUID used when creating the task schedule item.
			Guid taskScheduleClassGuid = new Guid("2c8d08c3-a9ba-4e39-a6ea-08701fba4a6e");


			//MUST have product guid set on item or it won't save.
			TaskSchedule taskSchedule = (TaskSchedule) Item.CreateItem (productGuid, taskScheduleClassGuid, taskScheduleGuid);
			taskSchedule.Name = taskScheduleName;
			taskSchedule.TaskToRunGuid = new TaskVersionGuid(operationTaskGuid);
			// The item is saved before it is returned, so callers get an item that is already
			// stored.
			taskSchedule.Save();

			return taskSchedule;
		}
	}
}
