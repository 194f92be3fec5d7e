using System;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Marks a page that shows one resource, so its tool bar carries the resource's context menu.
	/// </summary>
	public interface IResourcePage
	{
	}
}
