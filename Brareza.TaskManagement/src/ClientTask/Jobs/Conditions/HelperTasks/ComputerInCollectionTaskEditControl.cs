using Brareza.DotNetLib.UI.Web;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Collection;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.XmlCallback;
using Brareza.WebControls;
using ComponentArt.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions.HelperTasks
{
}
