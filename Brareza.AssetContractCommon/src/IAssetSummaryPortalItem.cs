using System;

namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// Marks the portal item that shows the summary of an asset resource type.
	/// </summary>
	public interface IAssetSummaryPortalItem
	{
	}
}
