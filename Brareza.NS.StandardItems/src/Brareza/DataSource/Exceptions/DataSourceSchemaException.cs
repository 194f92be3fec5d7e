using System;
using System.Runtime.Serialization;

namespace Brareza.DataSource.Exceptions
{
	[Serializable]
	public class DataSourceSchemaException : DataSourceException
	{
		public DataSourceSchemaException()
		{
		}

		public DataSourceSchemaException(string message) : base(message)
		{
		}

		public DataSourceSchemaException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DataSourceSchemaException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
