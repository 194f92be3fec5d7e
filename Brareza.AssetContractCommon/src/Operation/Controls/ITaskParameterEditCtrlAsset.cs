using System;
using Brareza.TaskManagement.UI;

namespace Brareza.AssetContractCommon.Operation.Controls
{
	/// <summary>
	/// Edit control for one input parameter of an operation task; CtrlName is the parameter name.
	/// </summary>
	public interface ITaskParameterEditCtrlAsset : ITaskParameterEditCtrl
	{
		string CtrlName { get; set; }
	}
}
