using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.Common
{
	/// <summary>
	/// Text shared by the task status displays.
	/// </summary>
	public static class LocalizedTaskText
	{
		public static readonly BrarezaResourceManager Resources = BrarezaResourceManager.GetResourceManager(typeof(LocalizedTaskText));
	}
}
