using System;
using System.Collections;
using Brareza.NS.Logging;

namespace Brareza.AssetContractCommon.Frameworks.Command
{
	/// <summary>
	/// Summary description for CommandHelpers.
	/// </summary>
	public class CommandHelpers
	{
		/// <summary>
		///  Execute all commands in the list and ignore the exception occurred in each Execute.
		/// </summary>
		/// <param name="cmdList">The ArrayList to serve as command list.</param>
		public static void ExecuteCommandList(ArrayList cmdList)
		{
			// A failing command is logged and the rest still run, so the list can finish with only
			// part of it applied.
			for (int i= 0; i < cmdList.Count; i++)
			{
				try
				{
					((ICommand) cmdList[i]).Execute();
				}
				catch (Exception e)
				{
					EventLog.ReportException(String.Format("Error occurred while executing command at pos {0}: {1}", i, e.Message), e);
				}
			}
		}

	}
}
