using System;

namespace Brareza.AssetContractCommon.BulkEditRules
{
	/// <summary>
	/// Edit control that can edit many resources at once.
	/// </summary>
	public interface IBulkEdit
	{
		bool BulkEditMode { get; set; }
	}
}
