using System.IO;

namespace Brareza.Profiling
{
	/// <summary>
	/// The streams that join a profiled process to its profiler service: data goes out, control commands come in.
	/// </summary>
	public interface IProfilerService
	{
		Stream DataStream { get; }

		Stream ControlStream { get; }
	}
}
