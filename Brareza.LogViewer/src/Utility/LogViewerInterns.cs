using Brareza.Profiling.Support;

namespace Brareza.LogViewer.Utility
{
	/// <summary>The viewer's shared string pool for repeated log field values.</summary>
	public static class LogViewerInterns
	{
		private static readonly InternOps Pool = new InternOps("LogViewer");

		public static string Intern(string s)
		{
			return Pool.Intern(s, 1024);
		}

		public static int Count
		{
			get { return Pool.Count; }
		}

		public static void Pack()
		{
			Pool.AsyncPack(true);
		}
	}
}
