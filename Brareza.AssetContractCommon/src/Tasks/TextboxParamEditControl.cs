/*
 * Task parameter editor that is a plain TextBox. ParameterValue reads Text, and setting it stores
 * value.ToString(), or an empty string for null; initialization and validation do nothing.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;


using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;

namespace Brareza.AssetContractCommon.Tasks
{
	[System.Runtime.InteropServices.Guid("639e2fb5-fd7b-4738-9a5a-8e28d8e10939")]
	public class TextboxParamEditControl : TextBox, ITaskParameterEditCtrl
	{

		public void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
		{
		}

		public object ParameterValue
		{
			get
			{
				return Text;
			}
			set
			{
				if (value != null)
					Text = value.ToString();
				else
					Text = "";
			}
		}

		public void Validate()
		{
		}
	}
}
