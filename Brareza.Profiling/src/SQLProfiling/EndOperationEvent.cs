using System;
using System.IO;

namespace Brareza.Profiling.SQLProfiling
{
    /// <summary>
    /// Data representing the event of an end operation within sql
    /// </summary>
    [Serializable]
    public class EndOperationEvent : SqlProfilerData
    {
        private double duration;
        private string errorCondition;
        private Guid operationID;

        /// <summary>
        /// Constructs an EndOperationEvent with an operation id (m_operationId),
        /// a Duration and a string that represents the error condition (if any)
        /// </summary>
        /// <param name="operationID">operation id</param>
        /// <param name="duration">time taken to execute the event (in milliseconds)</param>
        /// <param name="errorCondition"></param>
        public EndOperationEvent(Guid operationID, double duration, string errorCondition)
            : base(SqlProfilerDataType.EndOperationEvent)
        {
            this.operationID = operationID;
            this.duration = duration;
            this.errorCondition = errorCondition;
        }

        /// <summary>
        /// Gets the Duration
        /// </summary>
        public double Duration
        {
            get { return duration; }
        }

        /// <summary>
        /// Gets the error condition
        /// </summary>
        public string ErrorCondition
        {
            get { return errorCondition; }
        }

        /// <summary>
        /// Gets the unique Id for the event
        /// </summary>
        public Guid OperationID
        {
            get { return operationID; }
        }

        /// <summary>
        /// Writes the event to an outgoing stream
        /// </summary>
        /// <param name="data">data type EndOperationEvent</param>
        /// <param name="writer">writer type BinaryWriter</param>
        public static void Write(EndOperationEvent data, BinaryWriter writer)
        {
            // -1 selects the default branch, which is the only format there is.
            Write(data, writer, -1);
        }

        /// <summary>
        /// Reads the event from an incoming stream
        /// </summary>
        /// <param name="reader">reader type BinaryReader</param>
        /// <returns>EndOperationEvent</returns>
        public static EndOperationEvent Read(BinaryReader reader)
        {
            return Read(reader, -1);
        }

        /// <summary>
        /// Writes the event to an outgoing stream.
        /// </summary>
        /// <param name="data">data type EndOperationEvent</param>
        /// <param name="writer">writer type BinaryWriter</param>
        /// <param name="protocolVersion">version of protocol in use</param>
        public static void Write(EndOperationEvent data, BinaryWriter writer, int protocolVersion)
        {
            // Every protocol version, known or not, uses the P0 layout, so the reader must stay in
            // step with it.
            switch (protocolVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                default:
                    WriteP0(data, writer);
                    break;
            }
        }

        /// <summary>
        /// Reads the event from an incoming stream.
        /// </summary>
        /// <param name="reader">reader type BinaryReader</param>
        /// <param name="protocolVersion">version of protocol in use</param>
        /// <returns>EndOperationEvent</returns>
        public static EndOperationEvent Read(BinaryReader reader, int protocolVersion)
        {
            switch (protocolVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                default:
                    return ReadP0(reader);
            }
        }

        /// <summary>
        /// Writes the event to an outgoing stream.
        /// </summary>
        /// <param name="data">data type EndOperationEvent</param>
        /// <param name="writer">writer type BinaryWriter</param>
        public static void WriteP0(EndOperationEvent data, BinaryWriter writer)
        {
            // The id travels as its string form and is parsed back with the Guid string
            // constructor on read.
            writer.Write(data.operationID.ToString());
            writer.Write(data.duration);
            // BinaryWriter throws on a null string, so a null error condition is written as empty.
            writer.Write(data.errorCondition ?? string.Empty);
        }
        
        /// <summary>
        /// Reads the event from an incoming stream.
        /// </summary>
        /// <param name="reader">reader type BinaryReader</param>
        /// <returns>EndOperationEvent</returns>
        public static EndOperationEvent ReadP0(BinaryReader reader)
        {
            try
            {
                // Arguments are evaluated left to right, matching the write order of id, duration,
                // error condition.
                return new EndOperationEvent(
                    new Guid(reader.ReadString()),
                    reader.ReadDouble(),
                    reader.ReadString());
            }
            catch
            {
                // Any failure, including a truncated stream or a malformed id, is reported as null
                // rather than an exception, so callers must check for null.
                return null;
            }
        }

        /// <summary>
        /// Checks to see if event has a particular substring.
        /// </summary>
        /// <param name="substring">string to search for</param>
        /// <returns>bool</returns>
        public override bool ContainsSubstring(string substring)
        {
            // Ordinal-insensitive rules do not apply; IndexOf uses the current culture. A null
            // error condition contains nothing.
            if (this.errorCondition != null && this.errorCondition.IndexOf(substring) > -1)
                return true;
            return false;
        }
    }
}
