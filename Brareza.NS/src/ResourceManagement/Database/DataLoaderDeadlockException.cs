using System;

namespace Brareza.NS.ResourceManagement.Database
{
	// A data loader batch hit a deadlock; the batch may be run again.
	[Serializable]
	public class DataLoaderDeadlockException : Exception
	{
		public DataLoaderDeadlockException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
