namespace Brareza.LogViewer.Constructs
{
	public static class LogDataExtensions
	{
		/// <summary>
		/// Resets the entry for reuse; a missing entry is created when create is true.
		/// </summary>
		public static LogData Clear(this LogData data, bool create)
		{
			if (data == null)
				return create ? new LogData() : null;
			data.Reset();
			return data;
		}
	}
}
