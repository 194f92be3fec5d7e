/*
 * Accepts an NS message only when it is an AgentKeyRevocationMessage or a type derived from one.
 */
using Brareza.NS.Messaging;

namespace Brareza.NS.AgentManagement.Messaging
{
    [System.Runtime.InteropServices.Guid("E816CA30-0C3D-4075-BE7C-B4214F800EDF")]
    public class AgentKeyRevocationFilter : NSMessageFilter
    {
        public override bool EvaluateNSMessage(INSMessage message)
        {
            // A null message fails the type test, so it is rejected.
            return message is AgentKeyRevocationMessage;
        }
    }
}
