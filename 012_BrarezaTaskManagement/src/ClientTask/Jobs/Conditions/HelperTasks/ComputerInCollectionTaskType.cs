using Brareza.DotNetLib.WebBased;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Action;
using Brareza.NS.ItemManagement;
using Brareza.NS.Schema;
using Brareza.NS.StandardItems.Task;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions.HelperTasks
{
}
