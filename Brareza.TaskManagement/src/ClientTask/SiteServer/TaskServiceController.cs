using System;
using Brareza.NS.StandardItems.SiteServer;

namespace Brareza.TaskManagement.ClientTask.SiteServer
{
	/// <summary>
	/// Site service controller of the task services.
	/// </summary>
	public class TaskServiceController : SiteServiceController
	{
		// The item guid of the task service controller is product data not in the code: unknown here.
		public static readonly Guid TaskServiceGuid = Guid.Empty;

		public override Guid SiteServiceResourceTypeId
		{
			get { return TaskServiceResource.TaskServiceResourceTypeGuid; }
		}
	}
}
