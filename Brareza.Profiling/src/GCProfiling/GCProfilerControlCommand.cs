using System;
using System.IO;

namespace Brareza.Profiling.GCProfiling
{
    /// <summary>
    /// A control command from the GC profiler service.
    /// </summary>
    [Serializable]
    public class GCProfilerControlCommand : ProfilerControlCommand
    {
        public GCProfilerControlCommand(ProfilerConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Gets whether the profiled process keeps its GC profiler data to itself.
        /// </summary>
        public bool DiscardData
        {
            get { return Configuration.DiscardData; }
        }

        /// <summary>
        /// Reads a command from an incoming stream; every protocol version shares one layout.
        /// </summary>
        public static new GCProfilerControlCommand Read(BinaryReader reader, int protocolVersion)
        {
            return new GCProfilerControlCommand(ProfilerConfiguration.Read(reader));
        }
    }
}
