using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Summary description for SecurityToken.
	/// </summary>
    internal enum ESecurityTokenType
    {
        /// <summary>
        /// These are plain values, not bits, so they are compared by equality.
        /// </summary>
        Unknown = 0x0,
        Guid    = 0x1,
        Sid     = 0x2,
        Name    = 0x3
    }
}
