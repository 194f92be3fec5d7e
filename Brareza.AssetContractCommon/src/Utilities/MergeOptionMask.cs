using System;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// How a resource merge picks the data of a data class or association: the left or right resource's, the newest,
	/// and whether empty data is passed over.
	/// </summary>
	[Flags]
	public enum MergeOptionMask
	{
		mergeKeepLeft = 0x01,
		mergeKeepRight = 0x02,
		mergeKeepNewest = 0x04,
		mergeKeepIfNotNull = 0x08
	}
}
