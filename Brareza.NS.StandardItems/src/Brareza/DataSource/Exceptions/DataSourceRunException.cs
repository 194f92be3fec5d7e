using System;
using System.Runtime.Serialization;

namespace Brareza.DataSource.Exceptions
{
	[Serializable]
	public class DataSourceRunException : DataSourceException
	{
		public DataSourceRunException()
		{
		}

		public DataSourceRunException(string message) : base(message)
		{
		}

		public DataSourceRunException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DataSourceRunException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
