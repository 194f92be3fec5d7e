using System;
using System.Text;

namespace Brareza.Profiling.Support
{
	/// <summary>
	/// Hands out one cached StringBuilder per thread; Exit (or Return) gives it back for the next Get on that thread.
	/// </summary>
	public static class StringBuilderOps
	{
		private const int MaxCachedCapacity = 16 * 1024;

		[ThreadStatic]
		private static StringBuilder _cached;

		public static StringBuilder Get()
		{
			return Get(256);
		}

		public static StringBuilder Get(int capacity)
		{
			StringBuilder builder = _cached;
			_cached = null;
			if (builder == null)
				return new StringBuilder(Math.Max(capacity, 16));
			builder.EnsureCapacity(capacity);
			return builder;
		}

		public static StringBuilder Get(string initial)
		{
			return Get((initial ?? string.Empty).Length + 256).Append(initial);
		}

		/// <summary>
		/// Takes the builder back without its text.
		/// </summary>
		public static void Return(ref StringBuilder builder)
		{
			if (builder != null && builder.Capacity <= MaxCachedCapacity)
			{
				builder.Length = 0;
				_cached = builder;
			}
			builder = null;
		}

		/// <summary>
		/// The builder's text; the builder is taken back.
		/// </summary>
		public static string Exit(ref StringBuilder builder)
		{
			string text = builder.ToString();
			Return(ref builder);
			return text;
		}
	}
}
