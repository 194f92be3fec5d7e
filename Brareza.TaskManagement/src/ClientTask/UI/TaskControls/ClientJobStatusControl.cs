using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Data;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.ClientTask.UI.TaskControls
{
	/// <summary>
	/// This TaskControl is a custom TaskControl for RemoteClientTasks.
	/// </summary>
	[Guid("a1148466-a2cd-43b8-8ac1-f3f36da03b91")]
	public class BasicClientTaskStatusControl : Brareza.TaskManagement.UI.TaskControls.BasicServerTaskStatusControl
	{
		/// <summary>
		/// Gives client tasks a resource manager of their own; all rendering is inherited from the
		/// server control.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(BasicClientTaskStatusControl));
	}

	/// <summary>
	/// This TaskControl is a custom TaskControl for RemoteClientTasks.
	/// </summary>
	[Guid("884af782-948f-45a5-a9e8-3c8eeccf8222")]
	public class ClientJobStatusControl : BasicClientTaskStatusControl
	{
		#region CreateChildControls
		/// <summary>
		/// Adds no controls of its own and keeps the base behaviour.
		/// </summary>
		protected override void CreateChildControls() 
		{
			base.CreateChildControls();
		}
		#endregion
	}
}
