using System;

namespace Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
	/// <summary>
	/// Edit control for one attribute (column) of a data class.
	/// </summary>
	public interface IDataClassAttributeCtrl
	{
		object AttribValue { get; set; }
	}
}
