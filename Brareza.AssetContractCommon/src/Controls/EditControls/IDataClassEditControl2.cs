using System;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
	/// <summary>
	/// Data class edit control that also takes a data class that is not editable.
	/// </summary>
	public interface IDataClassEditControl2 : IDataClassEditControl
	{
		ResourceDataClass StandardResourceDataClass { get; set; }
	}
}
