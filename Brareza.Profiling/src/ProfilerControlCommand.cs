using System;
using System.IO;

namespace Brareza.Profiling
{
	/// <summary>
	/// A command a profiler service sends to the profiled process over the control stream.
	/// </summary>
	[Serializable]
	public class ProfilerControlCommand
	{
		private ProfilerConfiguration configuration;

		public ProfilerControlCommand ( ProfilerConfiguration configuration )
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// Gets the configuration the command carries.
		/// </summary>
		public ProfilerConfiguration Configuration
		{
			get { return configuration; }
		}

		/// <summary>
		/// Reads a command from an incoming stream; every protocol version shares one layout.
		/// </summary>
		public static ProfilerControlCommand Read ( BinaryReader reader, int protocolVersion )
		{
			return new ProfilerControlCommand( ProfilerConfiguration.Read( reader ) );
		}
	}
}
