using System;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	/// <summary>
	/// Display type that says whether several values may be picked.
	/// </summary>
	public interface IMultiSelectDisplayType
	{
		bool MultiSelect { get; }
	}
}
