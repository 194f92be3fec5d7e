using System;

namespace Brareza.AssetContractCommon.Summary
{
	/// <summary>
	/// A summary control shown for one resource.
	/// </summary>
	public interface IResourceSummaryCtrl
	{
		Guid ResourceGuid { get; set; }
	}
}
