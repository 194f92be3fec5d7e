using System;
using System.IO;

namespace Brareza.Profiling.GCProfiling
{
    /// <summary>
    /// Recorded when a message is sent; it carries the message id.
    /// </summary>
    [Serializable]
    public class SendEvent : GCProfilerData
    {
        public SendEvent(Guid messageID)
            : base(GCProfilerDataType.SendEvent)
        {
            MessageID = messageID;
        }

        /// <summary>
        /// Writes the event to an outgoing stream; every protocol version shares one layout.
        /// </summary>
        public static void Write(SendEvent data, BinaryWriter writer, int protocolVersion)
        {
            writer.Write(data.MessageID.ToString());
        }

        /// <summary>
        /// Reads the event from an incoming stream.
        /// </summary>
        public static SendEvent Read(BinaryReader reader, int protocolVersion)
        {
            return new SendEvent(new Guid(reader.ReadString()));
        }

        public override bool ContainsSubstring(string substring)
        {
            return MessageID.ToString().IndexOf(substring) > -1;
        }
    }
}
