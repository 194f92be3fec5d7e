using System;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	/// <summary>
	/// Display type whose values are resources of the given resource types.
	/// </summary>
	public interface IResourceTypeSeededDisplayType
	{
		GuidCollection ResourceTypes { get; }

		bool MultiSelect { get; }

		bool CompulsorySelection { get; }
	}
}
