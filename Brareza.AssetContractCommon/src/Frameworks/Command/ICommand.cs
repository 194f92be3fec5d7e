using System;

namespace Brareza.AssetContractCommon.Frameworks.Command
{
	/// <summary>
	/// One step of work that can be queued and run later.
	/// </summary>
	public interface ICommand
	{
		void Execute();
	}
}
