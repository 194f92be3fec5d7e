using System.Threading;

namespace Brareza.Common
{
	/// <summary>
	/// A named event that other code of the process can open and signal by the same name.
	/// </summary>
	public class NamedEvent : EventWaitHandle
	{
		public NamedEvent(string eventName, bool manualReset, bool initialState)
			: base(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset, eventName)
		{
		}
	}
}
