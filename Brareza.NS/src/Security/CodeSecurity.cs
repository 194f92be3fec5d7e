/*
 * Holds a public key as a hex string constant and a suffix built from it.
 */
using System.Resources;

using Brareza.Common;


namespace Brareza.NS.Security
{
	public struct CodeSecurity
    {
        #region Constants

        public const string PublicKey = "002400000480000094000000060200000024000052534131000400000100010051e623b8c43216843502cfaa00ca2a7d4e79b2c340ddb1bae3b50e8c906e27615df8a52d67f4ba2a42610a94626f2d31b82f1ad53a6e537b598cb190988cf94d8ec86af9ee5d5595f16b05000b3961cd547fba09db2dbab6476339468a95e81bb40520aad82a5659b1a9373995603ed2d99886914fc7cac1bec730a5ce09be9e";
        /// <summary>
        /// Concatenated at compile time, so the suffix begins with a comma and space and can be
        /// appended to an assembly name.
        /// </summary>
        internal const string PublicKeySuffix = ", PublicKey=" + PublicKey;

        #endregion // Constants
    }
}
