/*
 * Defines an exception type with the usual Exception constructors; apart from the parameterless
 * one, each passes its arguments unchanged to the base class.
 */
namespace Brareza.Database.DataAccessLayer.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ValueTypeIsNullException : Exception
    {
        // Constructors

        public ValueTypeIsNullException()
        {
        }

        public ValueTypeIsNullException(String message)
            : base(message)
        {
        }

        public ValueTypeIsNullException(String message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// The serializer calls this constructor when it rebuilds a serialized instance, together
        /// with the [Serializable] attribute above.
        /// </summary>
        protected ValueTypeIsNullException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
