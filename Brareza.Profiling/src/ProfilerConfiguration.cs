using System;
using System.IO;

namespace Brareza.Profiling
{
	/// <summary>
	/// The settings a profiler service hands to the profiled process.
	/// </summary>
	[Serializable]
	public class ProfilerConfiguration
	{
		private bool enabled;
		private bool discardData;

		public ProfilerConfiguration ( bool enabled, bool discardData )
		{
			this.enabled = enabled;
			this.discardData = discardData;
		}

		/// <summary>
		/// Gets whether profiling is switched on.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
		}

		/// <summary>
		/// Gets whether the profiled process keeps its data to itself.
		/// </summary>
		public bool DiscardData
		{
			get { return discardData; }
		}

		/// <summary>
		/// Reads a configuration from an incoming stream.
		/// </summary>
		public static ProfilerConfiguration Read ( BinaryReader reader )
		{
			bool enabled = reader.ReadBoolean();
			bool discardData = reader.ReadBoolean();
			return new ProfilerConfiguration( enabled, discardData );
		}
	}
}
