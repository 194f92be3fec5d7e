namespace Brareza.NS.TaskManagement
{
    using System;
    using System.Runtime.Serialization;

    // An error about one core task, identified by its id.
    [Serializable]
    public class CoreTaskException<T> : Exception
    {
        public CoreTaskException(string message, T taskId) : base(message)
        {
            TaskId = taskId;
        }

        protected CoreTaskException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            TaskId = (T)info.GetValue("TaskId", typeof(T));
        }

        public T TaskId { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TaskId", TaskId, typeof(T));
        }
    }
}
