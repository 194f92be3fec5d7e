using System;

namespace Brareza.Diagnostics.Utility
{
	public static class RandomOps
	{
		private static readonly Random Random = new Random();

		public static double NextDouble()
		{
			lock (Random)
				return Random.NextDouble();
		}

		public static int Next(int maxValue)
		{
			lock (Random)
				return Random.Next(maxValue);
		}
	}
}
