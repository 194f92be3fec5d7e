/*
 * Read-only sensor contract exposing uptime, CPU and memory figures and a version number; the Guid
 * attribute fixes the interface's COM identifier.
 */
namespace Brareza.Profiling.Threading
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Provides access to performance sensor.
	/// </summary>
	[Guid("4ED8CC31-684F-4081-A71F-A418B541A279")]
	public interface IPerformanceSensor
	{
		TimeSpan Uptime { get; }
		int CpuUsage { get; }
		int MemoryUsage { get; }
		long MemoryUsed { get; }
		long Version { get; }
	}
}
