using System;

namespace Brareza.AssetContractCommon.Controls.ComboPicker
{
	/// <summary>
	/// The combo picker's query object as handed out by ComboPickerQueryHelper.
	/// </summary>
	public interface IComboPickerQuery
	{
	}
}
