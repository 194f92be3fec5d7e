/*
 * Groups commands into one ICommand whose Execute runs each added command in insertion order;
 * because it is itself an ICommand, containers can nest.
 */
using System.Collections;

namespace Brareza.AssetContractCommon.Frameworks.Command
{
	public class CommandContainer : ICommand
	{
		protected ArrayList	m_cmdList;

		public CommandContainer()
		{
			m_cmdList	= new ArrayList();
		}

		/// <summary>
		/// The given list is used as is, not copied, so later changes by the caller are seen here.
		/// </summary>
		public CommandContainer(ArrayList cmds)
		{
			m_cmdList	= cmds;
		}

		#region ICommand Members

		public void Add(ICommand cmd)
		{
			m_cmdList.Add(cmd);
		}

		public void Execute()
		{
			foreach(ICommand cmd in m_cmdList)
			{
				cmd.Execute();
			}
		}

		#endregion
	}
}
