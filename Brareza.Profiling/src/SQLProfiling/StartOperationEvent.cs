/*
 * Holds the details recorded when a SQL command starts and converts them to and from a binary
 * stream. The data covers the operation id, command text, raw command text, timeout, stack trace,
 * start time, process, thread, code block ids and database name. Write and Read choose a layout by
 * protocol version: versions 0 to 2 use the P0 layout, which has no database name. Any other
 * value, including the -1 the short overloads pass, uses the P3 layout. Each reader must consume
 * fields in exactly the order its writer emits them, because the stream carries no field tags.
 */
using System;
using System.IO;
using System.Data.SqlClient;

using Brareza.Profiling.Support;

namespace Brareza.Profiling.SQLProfiling
{
	[Serializable]
	public class StartOperationEvent : SqlProfilerData
	{
		/// <summary>
		/// Sets the database name to an empty string; ReadP0 uses this overload because the older
		/// layout carries no database name.
		/// </summary>
		public StartOperationEvent(Guid operationID,
			string commandText, string rawCommandText, int commandTimeout,
			string stackTrace, DateTime startTime,
			string processName, int threadID, Guid[] codeBlocks)
			: this (operationID,
			commandText, rawCommandText, commandTimeout,
			stackTrace, startTime,
			processName, threadID, codeBlocks, string.Empty)
		{
		}

		/// <summary>
		/// The base class is tagged with the StartOperationEvent type, and the code block array
		/// reference is stored as passed in.
		/// </summary>
		public StartOperationEvent(Guid operationID,
			string commandText, string rawCommandText, int commandTimeout,
			string stackTrace, DateTime startTime,
			string processName, int threadID, Guid[] codeBlocks, string databaseName)
			: base(SqlProfilerDataType.StartOperationEvent)
		{
			this.operationID = operationID;
			this.commandText = commandText;
			this.rawCommandText = rawCommandText;
			this.commandTimeout = commandTimeout;
			this.stackTrace = stackTrace;
			this.startTime = startTime;
			this.processName = processName;
			this.threadID = threadID;
			this.codeBlocks = codeBlocks;
			this.databaseName = databaseName;
		}

		public string CommandText
		{
			get
			{
				return commandText;
			}			
		}

		public string RawCommandText
		{
			get
			{
				return rawCommandText;
			}			
		}

		public int CommandTimeout
		{
			get
			{
				return commandTimeout;
			}			
		}

		public int ThreadID
		{
			get
			{
				return threadID;
			}			
		}

		public string StackTrace
		{
			get
			{
				return stackTrace;
			}			
		}

		public DateTime StartTime
		{
			get
			{
				return startTime;
			}
		}

		public string ProcessName
		{
			get
			{
				return processName;
			}
		}

		public Guid OperationID
		{
			get
			{
				return operationID;
			}
		}

		public Guid[] CodeBlocks
		{
			get
			{
				return codeBlocks;
			}
		}

		/// <summary>
		/// The only settable property, so the database name can be filled in after the event is
		/// built.
		/// </summary>
		public string DatabaseName
		{
			get
			{
				return databaseName;
			}
			set
			{
				databaseName = value;
			}
		}

		public static void Write(StartOperationEvent data, BinaryWriter writer)
		{
			// -1 falls to the default branch of the switch, so these overloads always use the P3
			// layout.
			Write(data, writer, -1);
		}

		public static void Write(StartOperationEvent data, BinaryWriter writer, int protocolVersion)
		{
			switch (protocolVersion)
			{
				case 0:
				case 1:
				case 2:
					WriteP0 (data, writer);
					break;
				default:
					WriteP3 (data, writer);
					break;
			}
		}

		public static StartOperationEvent Read(BinaryReader reader)
		{
			return Read (reader, -1);
		}

		public static StartOperationEvent Read(BinaryReader reader, int protocolVersion)
		{
			switch (protocolVersion)
			{
				case 0:
				case 1:
				case 2:
					return ReadP0 (reader);
				default:
					return ReadP3 (reader);
			}
		}

		/// <summary>
		/// String fields must be non-null, since BinaryWriter.Write(string) throws on null; the
		/// operation id is written as its Guid string and parsed back with new Guid.
		/// </summary>
		public static void WriteP3(StartOperationEvent data, BinaryWriter writer)
		{
			writer.Write(data.operationID.ToString());
			writer.Write(data.commandText);
			writer.Write(data.rawCommandText);
			writer.Write(data.commandTimeout);
			writer.Write(data.stackTrace);
			// Ticks keep full precision but not the DateTime Kind, so the value read back has Kind
			// Unspecified.
			writer.Write(data.startTime.Ticks);
			writer.Write(data.processName);
			writer.Write(data.threadID);
			writer.Write(data.databaseName);

			// A null array and an empty array are both written as count 0, and the readers turn 0
			// back into null.
			if (data.codeBlocks == null || data.codeBlocks.Length == 0)
			{
				writer.Write(0);
			}
			else
			{
				writer.Write(data.codeBlocks.Length);

				foreach (Guid guid in data.codeBlocks)
				{
					writer.Write(guid.ToString());
				}

			}

		}

		public static StartOperationEvent ReadP3(BinaryReader reader)
		{
			// Any read or parse failure, such as a truncated stream or a malformed Guid string,
			// returns null instead of throwing, so callers must check the result.
			try
			{
				Guid operationID = new Guid (reader.ReadString());
				string commandText = reader.ReadString();
				string rawCommandText = reader.ReadString();
				int commandTimeout = reader.ReadInt32();
				string stackTrace = reader.ReadString();
				DateTime startTime = new DateTime(reader.ReadInt64());
				string processName = reader.ReadString();
				int threadID = reader.ReadInt32();
				string databaseName = reader.ReadString();
				Guid[] codeBlocks = null;
				int length = reader.ReadInt32();

				// A count of zero or less leaves codeBlocks null.
				if (length > 0)
				{
					codeBlocks = new Guid[length];

					for (int i = 0; i < length; i++)
					{
						codeBlocks[i] = new Guid(reader.ReadString());
					}
				}

				return new StartOperationEvent(operationID, commandText,
					rawCommandText, commandTimeout,
					stackTrace, startTime,
					processName, threadID, codeBlocks, databaseName);
			}
			catch
			{
				return null;
			}

		}

		/// <summary>
		/// Same sequence as WriteP3 minus the database name, used for protocol versions 0 to 2.
		/// </summary>
		public static void WriteP0(StartOperationEvent data, BinaryWriter writer)
		{
			writer.Write(data.operationID.ToString());
			writer.Write(data.commandText);
			writer.Write(data.rawCommandText);
			writer.Write(data.commandTimeout);
			writer.Write(data.stackTrace);
			writer.Write(data.startTime.Ticks);
			writer.Write(data.processName);
			writer.Write(data.threadID);

			if (data.codeBlocks == null || data.codeBlocks.Length == 0)
			{
				writer.Write(0);
			}
			else
			{
				writer.Write(data.codeBlocks.Length);

				foreach (Guid guid in data.codeBlocks)
				{
					writer.Write(guid.ToString());
				}

			}

		}

		public static StartOperationEvent ReadP0(BinaryReader reader)
		{
			try
			{
				Guid operationID = new Guid (reader.ReadString());
				string commandText = reader.ReadString();
				string rawCommandText = reader.ReadString();
				int commandTimeout = reader.ReadInt32();
				string stackTrace = reader.ReadString();
				DateTime startTime = new DateTime(reader.ReadInt64());
				string processName = reader.ReadString();
				int threadID = reader.ReadInt32();
				Guid[] codeBlocks = null;
				int length = reader.ReadInt32();

				if (length > 0)
				{
					codeBlocks = new Guid[length];

					for (int i = 0; i < length; i++)
					{
						codeBlocks[i] = new Guid(reader.ReadString());
					}
				}

				// This layout has no database name, so the shorter constructor sets it to an empty
				// string.
				return new StartOperationEvent(operationID, commandText,
					rawCommandText, commandTimeout,
					stackTrace, startTime,
					processName, threadID, codeBlocks);
			}
			catch
			{
				return null;
			}

		}

		/// <summary>
		/// Uses culture-sensitive, case-sensitive IndexOf on the command text, stack trace,
		/// database, process, start time and thread id. The start time uses its current-culture
		/// ToString, and a thread id of 123 matches "12". The raw command text, timeout, operation
		/// id and code blocks are not searched.
		/// </summary>
		public override bool ContainsSubstring(string substring)
		{
			if (commandText.IndexOf(substring) > -1 ||
				stackTrace.IndexOf(substring) > -1 ||
				databaseName.IndexOf(substring) > -1 ||
				processName.IndexOf(substring) > -1 ||
				startTime.ToString().IndexOf(substring) > -1 ||
				threadID.ToString().IndexOf(substring) > -1)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private string commandText;
		private string rawCommandText;
		private int commandTimeout;
		private int threadID;
		private string stackTrace;
		private DateTime startTime;
		private string processName;
		private Guid operationID;
		private Guid[] codeBlocks;
		private string databaseName;
	}
}
