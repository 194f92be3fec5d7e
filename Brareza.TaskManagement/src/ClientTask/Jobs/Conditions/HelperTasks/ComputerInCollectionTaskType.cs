using Brareza.NS.StandardItems;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions.HelperTasks
{
}
