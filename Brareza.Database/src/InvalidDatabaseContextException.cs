/*
 * Defines a serializable exception type for database-context errors, with the standard empty,
 * message and message-plus-inner-exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Brareza.Database
{
	[Serializable]
	public class InvalidDatabaseContextException : Exception
	{
		public InvalidDatabaseContextException()
		{
		}

		public InvalidDatabaseContextException(string message)
			: base(message)
		{
		}

		public InvalidDatabaseContextException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Exception implements ISerializable, so deserialization calls this constructor to rebuild
		/// the instance from its stored data.
		/// </summary>
		protected InvalidDatabaseContextException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
