using System;
using System.Runtime.Serialization;

namespace Brareza.DataSource.Exceptions
{
	[Serializable]
	public class DataSourceSerializationException : DataSourceException
	{
		public DataSourceSerializationException()
		{
		}

		public DataSourceSerializationException(string message) : base(message)
		{
		}

		public DataSourceSerializationException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DataSourceSerializationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
