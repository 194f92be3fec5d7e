using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.Common
{
	// Text shared by the task status displays.
	public static class LocalizedTaskText
	{
		public static readonly BrarezaResourceManager Resources = BrarezaResourceManager.GetResourceManager(typeof(LocalizedTaskText));
	}
}
