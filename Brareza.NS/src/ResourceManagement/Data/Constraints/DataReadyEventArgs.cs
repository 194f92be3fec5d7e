using System;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	// The data (a row, or SQL) a constrainable context has ready.
	public class DataReadyEventArgs<T> : EventArgs
	{
		public DataReadyEventArgs(T data)
		{
			Data = data;
		}

		public T Data { get; private set; }
	}
}
