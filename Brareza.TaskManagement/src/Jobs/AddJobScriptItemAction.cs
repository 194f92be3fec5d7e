/*
 * Defines the abstract description of an action that adds a job script item, with a name, tooltip,
 * dialog URL and dialog size, plus a typed CollectionBase list of such actions.
 */
using System.Collections;
using Brareza.DotNetLib.Collections;

namespace Brareza.TaskManagement.Jobs
{
	public abstract class AddJobScriptItemAction
	{
		public abstract string Name { get; }
		public abstract string ToolTipText { get; }
		public abstract string DialogUrl { get; }
		public abstract int DialogWidth { get; }
		public abstract int DialogHeight { get; }

		public AddJobScriptItemAction()
		{

		}
	}

	public class AddJobScriptIemActionCollection : CollectionBase
	{
		public AddJobScriptIemActionCollection()
		{

		}

		public int Add(AddJobScriptItemAction item)
		{
			// Returns the index at which the item was stored.
			return this.InnerList.Add(item);
		}

		public AddJobScriptItemAction this[int index]
		{
			get
			{
				return (AddJobScriptItemAction)this.InnerList[index];
			}
		}
	}

}
