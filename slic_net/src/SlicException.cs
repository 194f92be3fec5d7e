/*
 * Carries a slic_error_code and a message for failed native calls. Check turns any non-success
 * return code into one, and the two subclasses fix the code and message for expired and
 * future-start licenses.
 */
using System;

namespace slic_net
{
	[Serializable]
	public class SlicException : Exception
	{
        private string _message;
        private slic_error_code _errorCode;
		public SlicException(slic_error_code ErrorCode, string ErrorMessage)			
		{
            _message = ErrorMessage;
            _errorCode = ErrorCode;            
		}
		public SlicException()			
		{
		}
        /// <summary>
        /// Throws for any native return code other than success.
        /// </summary>
        internal static void Check(int rc)
        {
            if (rc != (int)slic_error_code.success)
            {
                // This is always the base type, never a subclass. For example, a futurestartdate
                // code yields a SlicException whose message ends with the enum's text, not a
                // SlicLicenseFutureStartException.
                throw new SlicException((slic_error_code)rc, "SLIC call failed: " + (slic_error_code)rc);
            }
        }
        public virtual slic_error_code ErrorCode 
        {
            get { return _errorCode; }
        }
        /// <summary>
        /// Null when the exception is built with the parameterless constructor, since only the
        /// two-argument constructor sets _message.
        /// </summary>
        public override string Message
        {
            get { return _message; }
        }
	}

	[Serializable]
	public class SlicLicenseExpiredException : SlicException			
	{
		public SlicLicenseExpiredException()			
			: 
            base(slic_error_code.expiredlicense, "The requested license is expired")
		{
		}
	}

	[Serializable]
	public class SlicLicenseFutureStartException : SlicException
	{
        public SlicLicenseFutureStartException()
            :
            base(slic_error_code.futurestartdate, "The requested license has a future start date")
		{
		}
	}
}
