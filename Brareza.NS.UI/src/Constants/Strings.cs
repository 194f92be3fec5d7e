/*
 * Exposes three fixed Guid strings as static fields, named for selecting a node, refreshing the
 * tree, or doing both.
 */
namespace Brareza.NS.UI.Constants
{
	public class Strings
	{
		public Strings()
		{}

		public static readonly string SelectNodeAndRefreshTreeGuid = "3a207f5e-d5a1-462a-8655-823b212e0b7c";
		public static readonly string SelectCurrentNodeGuid = "b0f62363-0fd4-4e6e-ba32-d0c0333a1bf5";
		public static readonly string RefreshTreeGuid = "9ba9b1cf-1bb7-4242-b159-e11c1572b303";
	}
}
