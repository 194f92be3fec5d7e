using System;
using System.IO;

namespace Brareza.Profiling.GCProfiling
{
    /// <summary>
    /// Serves as the abstract base class for all the GC Profiler data.
    /// </summary>
    [Serializable]
    public abstract class GCProfilerData : ProfilerData
    {
        /// <summary>
        /// Constructs the GCProfilerData with a particular type.
        /// </summary>
        /// <param name="type">type  GCProfilerDataType </param>
        protected GCProfilerData(GCProfilerDataType type)
        {
            this.type = type;
        }

        private GCProfilerDataType type;
        
        /// <summary>
        /// Gets the GCProfilerDataType.
        /// </summary>
        public GCProfilerDataType Type
        {
            get { return type; }
        }

        private Guid messageID;

        /// <summary>
        /// Gets or sets the Guid Message id.
        /// </summary>
        public Guid MessageID
        {
            get { return messageID; }
            set { messageID = value; }
        }

        /// <summary>
        /// Writes the event to an outgoing stream.
        /// </summary>
        /// <param name="data">data type GCProfilerData</param>
        /// <param name="writer">writer type BinaryWriter</param>
        public static void Write(GCProfilerData data, BinaryWriter writer)
        {
            Write(data, writer, -1);
        }

        /// <summary>
        /// Reads the event from an incoming stream.
        /// </summary>
        /// <param name="reader">reader type BinaryReader</param>
        /// <returns>GCProfilerData</returns>
        public static GCProfilerData Read(BinaryReader reader)
        {
            return Read(reader, -1);
        }

        /// <summary>
        /// Writes the event to an outgoing stream.
        /// </summary>
        /// <param name="data">data type GCProfilerData</param>
        /// <param name="writer">writer type BinaryWriter</param>
        /// <param name="protocolVersion">version of protocol in use</param>
        public static void Write(GCProfilerData data, BinaryWriter writer, int protocolVersion)
        {
            // The type code precedes the body so Read can choose the subclass before parsing it.
            writer.Write((int)data.type);
            switch (data.type)
            {
                case GCProfilerDataType.SendEvent:
                    SendEvent.Write((SendEvent)data, writer, protocolVersion);
                    break;
                case GCProfilerDataType.ReceiveEvent:
                    ReceiveEvent.Write((ReceiveEvent)data, writer, protocolVersion);
                    break;
                default:
                    // Throws after the type code is already written, leaving a partial record in
                    // the stream.
                    throw new NotSupportedException("Data type not supported.");
            }
        }

        /// <summary>
        /// Reads the event from an incoming stream.
        /// </summary>
        /// <param name="reader">reader type BinaryReader</param>
        /// <param name="protocolVersion">version of protocol in use</param>
        /// <returns>GCProfilerData</returns>
        public static GCProfilerData Read(BinaryReader reader, int protocolVersion)
        {
            GCProfilerData returnData;
            try
            {
                // An unknown code is not skipped; the body that follows stays unread.
                GCProfilerDataType d = (GCProfilerDataType)reader.ReadInt32();
                switch (d)
                {
                    case GCProfilerDataType.SendEvent:
                        returnData = SendEvent.Read(reader, protocolVersion);
                        break;
                    case GCProfilerDataType.ReceiveEvent:
                        returnData = ReceiveEvent.Read(reader, protocolVersion);
                        break;
                    default:
                        throw new NotSupportedException("Data type not supported.");
                }
            }
            catch
            {
                // Any failure yields null, including an unsupported type code, so callers cannot
                // tell a bad record from a stream error.
                returnData = null;
            }
            return returnData;
        }

        /// <summary>
        /// Checks to see if event has a particular substring.
        /// </summary>
        /// <param name="substring"> string to search for</param>
        /// <returns>bool</returns>
        public abstract bool ContainsSubstring(string substring);
    }
}
