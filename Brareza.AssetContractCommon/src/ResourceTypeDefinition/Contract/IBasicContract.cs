using System;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.Contract
{
	/// <summary>
	/// Marks the contract resource items.
	/// </summary>
	public interface IBasicContract
	{
	}
}
