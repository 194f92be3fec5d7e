using Brareza.Common;
using Brareza.NS.DataAccessLayer;

using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    /// <summary>
    /// A resource provider which returns all the failed device for a task instance
    /// </summary>
    public class TaskInstanceFailedResourcesDataProvider : IResourceDataProvider
    {
        /// <summary>
        /// Returns the failed devices for a task instance
        /// </summary>
        /// <param name="taskInstanceGuids">the task instance</param>
        /// <returns>the failed devices for the task instance</returns>
        public GuidCollection GetResourceData(GuidCollection taskInstanceGuids)
        {
            return new GuidCollection( DataAccessLayer<TaskInstance>.Instance.SelectTaskInstanceFailedResources( taskInstanceGuids ) );
        }
    }


}
