using System;
using System.Threading;

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// The culture a request or task works in, captured from the thread's UI culture.
	/// </summary>
	public static class CultureContext
	{
		[ThreadStatic]
		private static string t_culture;

		public static void CreateContext()
		{
			t_culture = Thread.CurrentThread.CurrentUICulture.Name;
		}

		public static void FreeContextData()
		{
			t_culture = null;
		}

		/// <summary>
		/// The culture name of the context, or of the thread's UI culture where no context was created.
		/// </summary>
		public static string GetEffectiveCulture()
		{
			return t_culture ?? Thread.CurrentThread.CurrentUICulture.Name;
		}
	}
}
