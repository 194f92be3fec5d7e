using System;
using System.Collections.Generic;
using System.Linq;

namespace Brareza.DotNetLib.Constructs
{
	/// <summary>
	/// Counts per second, averaged over the last few sampling windows. Callers lock it around Next.
	/// </summary>
	public class SamplingSpeedCalc
	{
		public readonly int SampleCount;
		public readonly List<double> Samples;
		public double Value;

		public long SampleTicks;
		public long StartTicks;
		public long UtcNowTicks;

		public long Total;
		public long Current;

		public SamplingSpeedCalc(double sampleSeconds, int sampleCount)
		{
			SampleCount = Math.Max(2, Math.Min(sampleCount, 10));
			Samples = new List<double>(SampleCount);
			SampleTicks = Math.Max((long)(sampleSeconds * TimeSpan.TicksPerSecond), TimeSpan.TicksPerSecond / 2);
		}

		public SamplingSpeedCalc()
			: this(5, 4)
		{ }

		public double Next(long inc, long nowTicks)
		{
			Current += inc;
			Total += inc;
			UtcNowTicks = nowTicks;
			if (StartTicks == 0)
			{
				StartTicks = nowTicks;
				return 0d;
			}

			var dt = nowTicks - StartTicks;
			if (dt >= SampleTicks)
			{
				if (Samples.Count >= SampleCount)
					Samples.RemoveAt(Samples.Count - 1);
				Samples.Insert(0, 1.0 * Current * TimeSpan.TicksPerSecond / dt);
				Value = Samples.Average();
				StartTicks = nowTicks;
				Current = 0;
			}
			else if (Value <= 0 && dt != 0)
				return 1.0 * Current * TimeSpan.TicksPerSecond / dt;
			return Value;
		}

		public override string ToString()
		{
			return Value.ToString("N") + " [" + string.Join(" | ", Samples.Select(s => s.ToString("N"))) + "] [" + TimeSpan.FromTicks(SampleTicks * Samples.Count) + "]";
		}
	}
}
