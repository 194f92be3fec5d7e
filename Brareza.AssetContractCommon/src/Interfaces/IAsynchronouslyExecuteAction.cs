using System;

namespace Brareza.AssetContractCommon.Interfaces
{
	/// <summary>
	/// An item whose action can be started from the console and run on its own.
	/// </summary>
	public interface IAsynchronouslyExecuteAction
	{
		object Execute();
	}
}
