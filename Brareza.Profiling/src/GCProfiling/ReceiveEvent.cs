using System;
using System.IO;

namespace Brareza.Profiling.GCProfiling
{
    /// <summary>
    /// Recorded when a message is received; it carries the message id.
    /// </summary>
    [Serializable]
    public class ReceiveEvent : GCProfilerData
    {
        public ReceiveEvent(Guid messageID)
            : base(GCProfilerDataType.ReceiveEvent)
        {
            MessageID = messageID;
        }

        /// <summary>
        /// Writes the event to an outgoing stream; every protocol version shares one layout.
        /// </summary>
        public static void Write(ReceiveEvent data, BinaryWriter writer, int protocolVersion)
        {
            writer.Write(data.MessageID.ToString());
        }

        /// <summary>
        /// Reads the event from an incoming stream.
        /// </summary>
        public static ReceiveEvent Read(BinaryReader reader, int protocolVersion)
        {
            return new ReceiveEvent(new Guid(reader.ReadString()));
        }

        public override bool ContainsSubstring(string substring)
        {
            return MessageID.ToString().IndexOf(substring) > -1;
        }
    }
}
