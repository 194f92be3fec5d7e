namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// Where <see cref="CodeProfiler"/> sends its events.
	/// </summary>
	public interface ICodeProfilerServiceDataSink
	{
		void Notify(CodeProfilerData data);

		void Flush();

		void Flush(int timeout);
	}
}
