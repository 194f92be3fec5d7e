using System;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.Messaging;

namespace Brareza.NS.AgentManagement.Messaging
{
    /// <summary>
    /// Filter that accepts agent key trust messages.
    /// </summary>
    [Guid("0AB37AE6-365E-4aaf-8205-2E980FF4FD2A")]
    public class AgentKeyTrustFilter : NSMessageFilter
    {
        /// <summary>
        /// Accepts only AgentKeyTrustMessage instances; revocation messages are a separate type and
        /// never pass this filter.
        /// </summary>
        public override bool EvaluateNSMessage(INSMessage message)
        {
            return message is AgentKeyTrustMessage;
        }
    }
}
