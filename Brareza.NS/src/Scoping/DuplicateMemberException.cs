using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Brareza.NS.Exceptions;

namespace Brareza.NS.Scoping
{
    /// <summary>
    /// Represents an error that happens when duplicate resources are added to the same TrusteeMemberCollection.
    /// </summary>
    [Serializable]
    public class DuplicateMemberException : BrireRenException
    {
        /// <summary>
        /// Gets a value indicating the guid that already exists in the TrusteeMemberCollection.
        /// </summary>
        public Guid ResourceGuid
        {
            get
            {
                return this.m_resourceGuid;
            }
        }

        /// <summary>
        /// Stays Guid.Empty when a constructor without a guid is used, so callers cannot tell "no
        /// guid given" from an empty guid.
        /// </summary>
        private Guid m_resourceGuid = Guid.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateMemberException"/> class.
        /// </summary>
        public DuplicateMemberException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateMemberException"/> class with an empty error message 
        /// string but Guid set.
        /// </summary>
        /// <param name="resourceGuid">Guid to be contained in the error message.</param>
        public DuplicateMemberException(Guid resourceGuid)
        {
            // The message stays the base default here; only the guid is recorded.
            this.m_resourceGuid = resourceGuid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateMemberException"/> class with an error message string.
        /// </summary>
        /// <param name="message">The error message to display.</param>
        public DuplicateMemberException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateMemberException"/> class with an error message 
        /// string.
        /// </summary>
        /// <param name="resourceGuid">Guid to be contained in the error message.</param>
        /// <param name="message">The error message to display.</param>
        public DuplicateMemberException(Guid resourceGuid, string message)
            : base(message)
        {
            this.m_resourceGuid = resourceGuid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateMemberException"/> class.
        /// </summary>
        /// <param name="message">The error message to display.</param>
        /// <param name="inner">The error that is the cause of the current exception.</param>
        public DuplicateMemberException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateMemberException"/> class.
        /// </summary>
        /// <param name="info">the serialized object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        public DuplicateMemberException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The "resourceGuid" key must match the one written in GetObjectData; a stream that
            // lacks it makes GetValue throw, so deserialization of data from this type depends on
            // both sides agreeing.
            this.m_resourceGuid = (Guid)info.GetValue("resourceGuid", typeof(Guid));
        }

        /// <summary>
        /// Sets the System.Runtime.Serialization.SerializationInfo with information about the exceptions.
        /// </summary>
        /// <param name="info">the serialized object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call must come first so the message and inner exception are kept alongside
            // the guid.
            base.GetObjectData(info, context);
            // Adds the guid after the base data so the deserializing constructor can read it back
            // under the same key; without this the guid would come back as Guid.Empty.
            info.AddValue("resourceGuid", this.m_resourceGuid);
        }
    }
}
