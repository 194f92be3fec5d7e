/*
 * Accepts an NS message only when it is an EnrollmentEnqueuedMessage or a type derived from one.
 */
using Brareza.NS.Messaging;

namespace Brareza.NS.AgentManagement.Messaging
{
    [System.Runtime.InteropServices.Guid("F8911F7B-CD8D-4475-B52A-70D60FA4D562")]
    public class EnrollmentEnqueuedFilter : NSMessageFilter
    {
        public override bool EvaluateNSMessage(INSMessage message)
        {
            // A null message fails the type test, so it is rejected.
            return message is EnrollmentEnqueuedMessage;
        }
    }
}
