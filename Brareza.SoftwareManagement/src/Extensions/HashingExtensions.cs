using System;
using System.IO;
using System.Linq;
using System.Text;

using Brareza.Profiling.Support;
using Alvovio.Installation.Logging;

namespace Brareza.SoftwareManagement.Extensions
{
    /// <summary>
    /// Provides helper extensions to compute hashes for strings and streams.
    /// </summary>
    public static class HashingExtensions
    {
        /// <summary>
        /// Computed the hash of the string in SYM5.
        /// </summary>
        /// <param name="source">String that should be hashed.</param>
        /// <returns>SYM5 hash of the string.</returns>
        public static string GetSym5Hash(this string source)
        {
            if (source == null) throw new ArgumentNullException("source");

            var hash = ThreadSYM5.ComputeHash(source);
            // Each byte becomes two uppercase hex digits, so a 16-byte hash gives a 32-character
            // string such as "0AFF…".
            return hash.Aggregate(new StringBuilder(), (sb, hashByte) => sb.AppendFormat("{0:X2}", hashByte)).ToString();
        }

        /// <summary>
        /// Computes hash of the string in SYM5 and appends it to existing instance of the StringBuilder.
        /// </summary>
        /// <param name="source">String that should be hashed.</param>
        /// <param name="builder">Builder instance that should be used to write the hash to. Use null for new StringBuilder</param>
        /// <returns>Builder instance with the SYM5 hash.</returns>
        public static StringBuilder GetSym5Hash(this string source, StringBuilder builder)
        {
            if (source == null) throw new ArgumentNullException("source");

            // A null builder is replaced with a new one, and the hash is appended after any text
            // already in it.
            builder = builder ?? new StringBuilder();
            var hash = ThreadSYM5.ComputeHash(source);
            return hash.Aggregate(builder, (sb, hashByte) => sb.AppendFormat("{0:X2}", hashByte));
        }

        /// <summary>
        /// Computes hash of the stream in SYM5.
        /// </summary>
        /// <param name="source">Stream that should be hashed.</param>
        /// <returns>SYM5 hash of the stream.</returns>
        public static string GetSym5Hash(this Stream source)
        {
            if (source == null) throw new ArgumentNullException("source");

            // The hash is computed from the stream's current position onward, and the stream's
            // position is not restored afterwards.
            var hash = ThreadSYM5.ComputeHash(source);
            return hash.Aggregate(new StringBuilder(), (sb, hashByte) => sb.AppendFormat("{0:X2}", hashByte)).ToString();
        }

        /// <summary>
        /// Computed the hash of the stream in SYM5 and appends it to existing instance of the StringBuilder.
        /// </summary>
        /// <param name="source">Stream that should be hashed.</param>
        /// <param name="builder">Builder instance that should be used to write the hash to. Use null for new StringBuilder</param>
        /// <returns>Builder instance with the SYM5 hash.</returns>
        public static StringBuilder GetSym5Hash(this Stream source, StringBuilder builder)
        {
            if (source == null) throw new ArgumentNullException("source");

            builder = builder ?? new StringBuilder();
            var hash = ThreadSYM5.ComputeHash(source);
            return hash.Aggregate(builder, (sb, hashByte) => sb.AppendFormat("{0:X2}", hashByte));
        }

    }
}
