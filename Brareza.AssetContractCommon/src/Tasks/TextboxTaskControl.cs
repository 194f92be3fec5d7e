/*
 * Task edit control with no behaviour: it creates no children and its description is an empty
 * string. Resetting, saving or setting a task instance leaves both the control and the task
 * unchanged.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Common;


namespace Brareza.AssetContractCommon.Tasks
{
	[System.Runtime.InteropServices.Guid("583a9c69-52b1-43ba-9f74-c00239b00561")]
	public class TextboxTaskControl : WebControl, ITaskEditControl, INamingContainer
	{
		protected override void CreateChildControls()
		{
		}

		public string ControlDescription
		{
			get
			{
				return string.Empty;
			}
		}

		public void ResetControl(IBaseTask task)
		{
		}

		public void SaveTaskValues(IBaseTask task)
		{
		}

		public void SetTaskInstance(IBaseTask task)
		{
		}		
	}
}
