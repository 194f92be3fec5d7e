/*
 * Accepts only messages whose runtime type is EnrollmentDeclinedMessage; that class is sealed, so
 * no subclasses pass.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.Messaging;

namespace Brareza.NS.AgentManagement.Messaging
{
    /// <summary>
    /// Filter that accepts enrollment declined messages.
    /// </summary>
    [Guid("741C0CF9-B161-4026-95C9-3B8497653D92")]
    public class EnrollmentDeclinedFilter : NSMessageFilter
    {
        public override bool EvaluateNSMessage(INSMessage message)
        {
            // A null message yields false, since the is-test never matches null.
            return message is EnrollmentDeclinedMessage;
        }
    }
}
