using System;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;

namespace Brareza.DotNetLib.Threading
{
    /// <summary>
    /// Provides a wrapper for the <see cref="SHA1" /> <see cref="HashAlgorithm" /> which will perform computations on a per-thread basis.
    /// </summary>
    internal static class ThreadSHA1
    {
        #region Properties
        /// <summary>
        /// Gets the per-thread hasher instance so it can be used to defer commiting a hash using <see cref="HashAlgorithm.TransformBlock(byte[], int, int, byte[], int)"/>.
        /// </summary>
        [ThreadStatic]
        private static HashAlgorithmInstance<SHA1> _hasher;

        /// <summary>
        /// Each thread lazily builds its own hasher on first use, so no locking is needed; a hash
        /// algorithm object holds running state and must not be shared between threads.
        /// </summary>
        private static HashAlgorithmInstance<SHA1> Instance
        {
            get
            {
                // The field is thread static, so this null check only sees the calling thread's
                // instance and no race with other threads is possible.
                if (_hasher != null)
                {
                    return _hasher;
                }

                // The instance is kept for the thread's lifetime and never disposed here; a new
                // thread always pays for one SHA1.Create call.
                _hasher = new HashAlgorithmInstance<SHA1>(SHA1.Create());
                return _hasher;
            } 
        }
        #endregion

        #region Methods

        #region Per-Thread Hashing
        /// <summary>
        /// Computes the hash for the given data block using the per-thread hasher.
        /// </summary>
        /// <param name="data">The <see cref="byte" />[] data to hash.</param>
        /// <returns>A <see cref="byte" />[] array containing the hash of the given data.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static byte[] ComputeHash(byte[] data)
        {
            // All overloads route through the same per-thread instance, so a call must finish
            // before the same thread starts another hash on it.
            return Instance.ComputeHash(data);
        }

        /// <summary>
        /// Computes the hash of the given text using the instance's per-thread <see cref="HashAlgorithm" />.
        /// </summary>
        /// <param name="text">The text to hash.</param>
        /// <returns>The hash in a unicode <see cref="string" /> format.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static string GetHash(string text)
        {
            return Instance.GetHash(text);
        }

        /// <summary>
        /// Computes the hash of the given bytes using the instance's per-thread <see cref="HashAlgorithm" />.
        /// </summary>
        /// <param name="bytes">The bytes to hash.</param>
        /// <returns>The hash in a unicode <see cref="string" /> format.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static string GetHash(byte[] bytes)
        {
            return Instance.GetHash(bytes);
        }

        /// <summary>
        /// Computes the hash of the given <see cref="System.IO.Stream" /> using the instance's per-thread <see cref="HashAlgorithm" />.
        /// </summary>
        /// <param name="ins">The stream to hash.</param>
        /// <returns>The generated hash.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static byte[] ComputeHash(Stream ins)
        {
            return Instance.ComputeHash(ins);
        }

        /// <summary>
        /// Computes the hash of the given <see cref="System.IO.Stream" /> using the instance's per-thread <see cref="HashAlgorithm" />.
        /// </summary>
        /// <param name="ins">The stream to hash.</param>
        /// <returns>The generated hash.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static string GetHash(Stream ins)
        {
            return Instance.GetHash(ins);
        }

        /// <summary>
        /// Computes the hash of the given string.
        /// </summary>
        /// <param name="v">The string to hash.</param>
        /// <returns>The generated hash.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static byte[] ComputeHash(string v)
        {
            return Instance.ComputeHash(v);
        }

        /// <summary>
        /// Computes a hash using a per thread hash algorithm, with the data fed in by the given action.
        /// </summary>
        /// <param name="action">The action that feeds data into the transform.</param>
        /// <returns>The computed hash.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static byte[] ComputeHash(Action<ICryptoTransform> action)
        {
            // The action feeds blocks into the shared per-thread transform; if it hashes again on
            // the same thread through this class, both computations share one state.
            return Instance.ComputeHash(action);
        }
        #endregion

        /// <summary>
        /// Creates a new SHA1 hasher.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static HashAlgorithm Create()
        {
            // Unlike the methods above, this returns a fresh hasher that the caller owns and must
            // dispose.
            return SHA1.Create();
        }
        #endregion
    }
}
