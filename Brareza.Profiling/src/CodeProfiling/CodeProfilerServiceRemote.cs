using System;
using System.Diagnostics;
using System.IO;
using Brareza.Profiling.IO;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// The code profiler service as this process reaches it: the service produces the control stream, and this
	/// process produces a data stream of its own, named after its process id, that the service consumes.
	/// </summary>
	public class CodeProfilerServiceRemote : IProfilerService
	{
		public const string ControlStreamName = "Brareza.Profiling.CodeProfiler.Control";
		public const string DataStreamName = "Brareza.Profiling.CodeProfiler.Data.";

		private static volatile bool profilerEnabledCode;

		private InterprocessStream controlStream;
		private InterprocessStream dataStream;

		private CodeProfilerServiceRemote(InterprocessStream controlStream, InterprocessStream dataStream)
		{
			this.controlStream = controlStream;
			this.dataStream = dataStream;
		}

		/// <summary>
		/// Whether code profiling is on in this process.
		/// </summary>
		public static bool ProfilerEnabledCode
		{
			get { return profilerEnabledCode; }
			set { profilerEnabledCode = value; }
		}

		public Stream DataStream
		{
			get { return dataStream; }
		}

		public Stream ControlStream
		{
			get { return controlStream; }
		}

		/// <summary>
		/// Opens the streams to a running code profiler service, or returns null when none can be reached.
		/// </summary>
		public static CodeProfilerServiceRemote Discover()
		{
			InterprocessStream control = null;
			try
			{
				control = InterprocessStream.Consume(ControlStreamName);
				InterprocessStream data = InterprocessStream.Produce(DataStreamName + Process.GetCurrentProcess().Id);
				return new CodeProfilerServiceRemote(control, data);
			}
			catch
			{
				if (control != null)
					control.Close();
				return null;
			}
		}
	}
}
