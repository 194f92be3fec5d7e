/*
 * Passes a message and a task identifier of type T to the base exception; the protected
 * constructor rebuilds the instance during deserialization.
 */
namespace Brareza.NS.TaskManagement
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class CoreTaskActiveException<T> : CoreTaskException<T>
    {
        public CoreTaskActiveException(string message, T taskId) : base(message, taskId)
        {
        }

        protected CoreTaskActiveException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
