using System;
using System.IO;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// Provides a bi-directional pipeline between this process's <see cref="CodeProfiler"/> and a remote code profiler service.
	/// </summary>
	public class CodeProfilerServicePipeline : ProfilerServicePipeline, ICodeProfilerServiceDataSink
	{
		/// <summary>
		/// The current protocol version.
		/// </summary>
		public const int CurrentProtocolVersion = 0;

		public CodeProfilerServicePipeline(CodeProfilerServiceRemote service) : base(service, CurrentProtocolVersion)
		{
		}

		protected override void WriteItem(ProfilerData data, BinaryWriter writer)
		{
			CodeProfilerData.Write((CodeProfilerData)data, writer, ProtocolVersion);
		}

		protected override ProfilerControlCommand ReadControlCommand(BinaryReader reader)
		{
			return ProfilerControlCommand.Read(reader, ProtocolVersion);
		}

		protected override void HandleControlCommand(ProfilerControlCommand command)
		{
			CodeProfiler.ProfilingEnabled = command.Configuration.Enabled;
			CodeProfiler.DiscardData = command.Configuration.DiscardData;
		}

		public virtual void Notify(CodeProfilerData data)
		{
			NotifyInternal(data);
		}
	}
}
