/*
 * Wraps a SqlException, optionally with its SqlCommand, in an exception whose public constructors
 * take the message from the "Message" resource string looked up for this type.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Brareza. NS. StandardItems. Query
{
	[Serializable, Guid("93e7d5c3-6c55-4443-a01a-42dbb6247b2c")]
	public class BrireRenSqlMissingObjectException : BrireRenSqlException
	{
		/// <summary>
		/// Each access builds a new resource manager keyed to this exception type.
		/// </summary>
		private static Utilities.BrarezaResourceManager rm
		{
			get { return new Utilities.BrarezaResourceManager( typeof (BrireRenSqlMissingObjectException)); }
		}

		public BrireRenSqlMissingObjectException(SqlException ex) : base( rm.GetString("Message"), ex)
		{
		}

		public BrireRenSqlMissingObjectException(string s, SqlCommand command, SqlException ex) : base( rm.GetString("Message"), command, ex)
		{
		}

		/// <summary>
		/// Rebuilds the exception from serialized data during deserialization.
		/// </summary>
		protected BrireRenSqlMissingObjectException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
