/*
 * Exception type for the licensing area that adds nothing to BrireRenException and forwards every
 * constructor to it, including the serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Licensing
{
    [Serializable]
    public class LicenseNotFoundException : BrireRenException
    {
        #region * _structors *

        public LicenseNotFoundException()
        {
        }

        public LicenseNotFoundException(string message)
            : base(message)
        {
        }

        public LicenseNotFoundException(string message, Exception ex)

            : base(message, ex)
        {
        }

        /// <summary>
        /// Serialization constructor: the base class restores the state, so an instance that
        /// crosses a serialization boundary keeps its message and inner exception.
        /// </summary>
        protected LicenseNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
