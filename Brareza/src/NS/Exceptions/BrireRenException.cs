using System;
using System.Runtime.Serialization;
using System.Runtime;
using System.Resources;
using System.Reflection;

namespace Brareza.NS.Exceptions
{
    /// <summary>
    /// The Serializable attribute is not inherited from Exception, so this class needs its own to
    /// cross AppDomain or remoting boundaries. Every messageRef overload passes messageRef
    /// unchanged to the base, so Message is the key text exactly as given. The parameters, resource
    /// base name and assembly are not stored, so nothing after construction can read them and they
    /// are not serialized. If null is passed as the message, Exception.Message falls back to its
    /// default text naming the type. A call like new BrireRenException("x", null) is ambiguous between
    /// the Exception and object[] overloads and will not compile unless the null is cast.
    /// </summary>
    [Serializable]
    public class BrireRenException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the BrireRenException class.
        /// </summary>
        public BrireRenException()
        {
            // nothing here
        }

        /// <summary>
        /// Initializes a new instance of the BrireRenException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public BrireRenException(string message) : base(message)
        {
            // nothing here
        }

        /// <summary>
        /// Initializes a new instance of the BrireRenException class with a specified error message and a reference to the inner exception
        /// that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception. </param>
        public BrireRenException(string message, Exception inner) : base(message, inner)
        {
            // nothing here
        }

        /// <summary>
        /// Initializes a new instance of the BrireRenException class with a specific message reference and parameters.
        /// The message reference is used as the exception message.
        /// </summary>
        /// <param name="messageRef">The identifier used as the exception message.</param>
        /// <param name="messageParms">Message parameters; accepted but not used.</param>
        public BrireRenException(string messageRef, object[] messageParms) : base(messageRef)
        {
            // nothing here.
        }

        /// <summary>
        /// Initializes a new instance of the BrireRenException class with a specific message reference and parameters.
        /// This version of the functions allow you to specify an inner exception that is the cause for this exception.
        /// The message reference is used as the exception message.
        /// </summary>
        /// <param name="messageRef">The identifier used as the exception message.</param>
        /// <param name="messageParms">Message parameters; accepted but not used.</param>
        /// <param name="inner">The exception that is the cause of the current exception. </param>
        public BrireRenException(string messageRef, object[] messageParms, Exception inner) : base(messageRef, inner)
        {
            // nothing here.
        }

        /// <summary>
        /// Initializes a new instance of the BrireRenException class with a specific message reference and parameters.
        /// This version of the functions accepts a resource base name.
        /// The message reference is used as the exception message.
        /// </summary>
        /// <param name="messageRef">The identifier used as the exception message.</param>
        /// <param name="messageParms">Message parameters; accepted but not used.</param>
        /// <param name="resBaseName">Resource base name; accepted but not used.</param>
        public BrireRenException(string messageRef, object[] messageParms, string resBaseName) : base(messageRef)
        {
            // nothing here.
        }

        /// <summary>
        /// Initializes a new instance of the BrireRenException class with a specific message reference and parameters.
        /// This version of the functions allow you to specify an inner exception that is the cause for this exception
        /// and accepts a resource base name.
        /// The message reference is used as the exception message.
        /// </summary>
        /// <param name="messageRef">The identifier used as the exception message.</param>
        /// <param name="messageParms">Message parameters; accepted but not used.</param>
        /// <param name="resBaseName">Resource base name; accepted but not used.</param>
        /// <param name="inner">The exception that is the cause of the current exception. </param>
        public BrireRenException(string messageRef, object[] messageParms, string resBaseName, Exception inner) : base(messageRef, inner)
        {
            // nothing here.
        }

        /// <summary>
        /// Initializes a new instance of the BrireRenException class with a specific message reference and parameters.
        /// This version of the functions accepts a resource base name and a resource assembly.
        /// The message reference is used as the exception message.
        /// </summary>
        /// <param name="messageRef">The identifier used as the exception message.</param>
        /// <param name="messageParms">Message parameters; accepted but not used.</param>
        /// <param name="resBaseName">Resource base name; accepted but not used.</param>
        /// <param name="resAssembly">Resource assembly; accepted but not used.</param>
        public BrireRenException(string messageRef, object[] messageParms, string resBaseName, Assembly resAssembly) : base(messageRef)
        {
            // nothing here.
        }

        /// <summary>
        /// Initializes a new instance of the BrireRenException class with a specific message reference and parameters.
        /// This version of the functions allow you to specify an inner exception that is the cause for this exception
        /// and accepts a resource base name and a resource assembly.
        /// The message reference is used as the exception message.
        /// </summary>
        /// <param name="messageRef">The identifier used as the exception message.</param>
        /// <param name="messageParms">Message parameters; accepted but not used.</param>
        /// <param name="resBaseName">Resource base name; accepted but not used.</param>
        /// <param name="resAssembly">Resource assembly; accepted but not used.</param>
        /// <param name="inner">The exception that is the cause of the current exception. </param>
        public BrireRenException(string messageRef, object[] messageParms, string resBaseName, Assembly resAssembly, Exception inner) : base(messageRef, inner)
        {
            // nothing here.
        }
 
        /// <summary>
        /// The runtime calls this constructor when it deserializes the exception. Without it,
        /// deserialization fails with a SerializationException. It is protected so that only the
        /// formatter and derived classes can reach it. The base restores Message, InnerException
        /// and the stack trace. This class declares no fields, so there is nothing more to restore
        /// here. Any field added later must be read here and also written in a GetObjectData
        /// override.
        /// </summary>
        protected BrireRenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // nothing here
        }
    }
}
