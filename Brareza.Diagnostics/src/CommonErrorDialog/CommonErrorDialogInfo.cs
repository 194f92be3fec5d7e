/*
 * Holds an error message, a numeric error code and a URL as read-only values. The usable
 * constructor rejects a null message or URL, and the parameterless constructor always throws, so
 * every instance carries all three values.
 */
namespace Brareza.Diagnostics.CommonErrorDialog
{
    using System;

    public class CommonErrorDialogInfo
    {
        public string ErrorString { get; private set; }

		public int ErrorCode { get; private set; }

		public Uri CedUrl { get; private set; }

        internal CommonErrorDialogInfo()
        {
            throw new NotSupportedException("Call the other constructor.");
        }

        /// <summary>
        /// Internal, so only this assembly can create instances; errorCode takes any int, including
        /// zero or negative values.
        /// </summary>
        internal CommonErrorDialogInfo(string errorString, int errorCode, Uri cedUrl)
        {
            if (errorString == null)
            {
                throw new ArgumentNullException("errorString");
            }

            if (cedUrl == null)
            {
                throw new ArgumentNullException("cedUrl");
            }

            ErrorString = errorString;
            ErrorCode = errorCode;
            CedUrl = cedUrl;
        }
    }
}
