/*
 * Provides per-thread cached hash objects for MD5, SHA1 and SYM5, each behind a static class with
 * the same ComputeHash, GetHash and Create calls. HashAlgorithmInstance wraps one HashAlgorithm
 * with a reusable StringBuilder, and its GetHash turns the digest into uppercase hex through
 * ProfilingHexOps. Each static class keeps its wrapper in a [ThreadStatic] field created on first
 * use, so threads never share a hasher or builder. ThreadMD5 reads the FIPS policy registry value
 * on each call and, when it is on, routes the work to ThreadSYM5 instead of MD5.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;

namespace Alvovio.Installation.Logging
{
    /// <summary>
    /// Holds one hasher and one StringBuilder that keep state between calls, so a wrapper serves
    /// one thread at a time; the static classes below give each thread its own.
    /// </summary>
    class HashAlgorithmInstance<T>
        where T : HashAlgorithm
    {
        public readonly T Instance;
        /// <summary>
        /// Reused by every GetHash call; the hex routine empties it first and ToString copies the
        /// text out, so earlier results stay intact.
        /// </summary>
        private readonly StringBuilder _buffer = new StringBuilder(128);

        public HashAlgorithmInstance(T hasher)
        {
            Instance = hasher;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public Byte[] ComputeHash(byte[] data)
        {
            return Instance.ComputeHash(data);
        }

        public string GetHash(string text)
        {
            // Hashes the UTF-16 little-endian bytes of the text, so "A" is hashed as 0x41 0x00,
            // not as 0x41 alone.
            Byte[] buffer = Encoding.Unicode.GetBytes(text);
            // A 16-byte MD5 digest becomes 32 hex characters, and a 20-byte SHA1 digest becomes
            // 40.
            return ProfilingHexOps.ToHexStringUpperCase(Instance.ComputeHash(buffer), _buffer);
        }

        public string GetHash(Byte[] bytes)
        {
            // Hashes the array as given, then hex-encodes the digest through the shared _buffer.
            return ProfilingHexOps.ToHexStringUpperCase(Instance.ComputeHash(bytes), _buffer);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public Byte[] ComputeHash(Stream byteValue)
        {
            return Instance.ComputeHash(byteValue);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public string GetHash(Stream ins)
        {
            // Reads the stream from its current position to the end before hashing.
            return ProfilingHexOps.ToHexStringUpperCase(Instance.ComputeHash(ins), _buffer);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public Byte[] ComputeHash(string v)
        {
            // Uses the same UTF-16 encoding as GetHash(string), so both overloads hash identical
            // bytes for the same text.
            return Instance.ComputeHash(System.Text.Encoding.Unicode.GetBytes(v));
        }

        /// <summary>
        /// Lets the caller feed data in pieces through TransformBlock and TransformFinalBlock on
        /// the hasher itself, then returns a copy of the digest.
        /// </summary>
        public Byte[] ComputeHash(Action<ICryptoTransform> action)
        {
            var instance = Instance;
            
            try
            {
                // HashAlgorithm implements ICryptoTransform, so the hasher itself is what the
                // action receives.
                action(instance);
                // Hash is read before finally resets the hasher, so the action must have called
                // TransformFinalBlock for a digest to exist.
                return (Byte[])instance.Hash.Clone();
            }
            finally
            {
                // Runs even when the action throws, so the next caller on this thread starts from
                // a fresh hash state.
                instance.Initialize();                
            }
        }
    }

    public static class ThreadMD5
    {
        /// <summary>
        /// Reads the FIPS algorithm policy value from the registry on every access, with no
        /// caching. A missing value counts as off, and a nonzero number counts as on.
        /// </summary>
        private static bool FipsMode
        {
            get
            {
                var result = RegistrySupport.GetValue( @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy", "Enabled", null, RegistrySupport.DefaultRoot );
                return result != null && Convert.ToBoolean( result );
            }
        }

        /// <summary>
        /// [ThreadStatic] gives each thread its own field, which is null on every thread until
        /// Instance fills it.
        /// </summary>
        [ThreadStatic]
        private static HashAlgorithmInstance<MD5> _hasher;

        private static HashAlgorithmInstance<MD5> Instance
        {
            get
            {
                // An existing wrapper is returned as is. A new MD5 wrapper is made only when none
                // exists and FipsMode reads false; otherwise the field's current value, possibly
                // null, is returned.
                if (_hasher != null || FipsMode)
                {
                    return _hasher;
                }

                // MD5.Create returns the platform's default MD5 implementation.
                _hasher = new HashAlgorithmInstance<MD5>(MD5.Create());
                return _hasher;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(byte[] data)
        {
            // Every public member checks FipsMode first and, when the policy is on, hands the same
            // arguments to ThreadSYM5, so the output then comes from SYM5 rather than MD5.
            if ( !FipsMode )
            {
                return Instance.ComputeHash( data );
            }
            return ThreadSYM5.ComputeHash( data );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(string text)
        {
            if ( !FipsMode )
            {
                return Instance.GetHash( text );
            }
            return ThreadSYM5.GetHash( text );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(Byte[] bytes)
        {
            if ( !FipsMode )
            {
                return Instance.GetHash( bytes );
            }
            return ThreadSYM5.GetHash( bytes );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(Stream ins)
        {
            if ( !FipsMode )
            {
                return Instance.ComputeHash( ins );
            }
            return ThreadSYM5.ComputeHash( ins );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(Stream ins)
        {
            if ( !FipsMode )
            {
                return Instance.GetHash( ins );
            }
            return ThreadSYM5.GetHash( ins );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(string v)
        {
            if ( !FipsMode )
            {
                return Instance.ComputeHash( v );
            }
            return ThreadSYM5.ComputeHash( v );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(Action<ICryptoTransform> action)
        {
            if ( !FipsMode )
            {
                return Instance.ComputeHash( action );
            }
            return ThreadSYM5.ComputeHash( action );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static HashAlgorithm Create()
        {
            // Returns a new object that is not shared with the per-thread cache; the caller owns
            // it and disposes it.
            if ( !FipsMode )
            {
                return MD5.Create();
            }
            return new SYM5( );
        }
    }

    /// <summary>
    /// Follows the same per-thread pattern as ThreadMD5 but with no FIPS check, so SHA1 is always
    /// used.
    /// </summary>
    public static class ThreadSHA1
    {
        [ThreadStatic]
        private static HashAlgorithmInstance<SHA1> _hasher;

        private static HashAlgorithmInstance<SHA1> Instance
        {
            get
            {
                if (_hasher != null)
                {
                    return _hasher;
                }

                // Created lazily on each thread's first call and kept for that thread's lifetime.
                _hasher = new HashAlgorithmInstance<SHA1>(SHA1.Create());
                return _hasher;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(byte[] data)
        {
            return Instance.ComputeHash(data);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(string text)
        {
            // Returns the hex of SHA1 over the UTF-16 bytes of text, 40 characters long.
            return Instance.GetHash(text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(Byte[] bytes)
        {
            return Instance.GetHash(bytes);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(Stream ins)
        {
            return Instance.ComputeHash(ins);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(Stream ins)
        {
            return Instance.GetHash(ins);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(string v)
        {
            return Instance.ComputeHash(v);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(Action<ICryptoTransform> action)
        {
            return Instance.ComputeHash(action);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static HashAlgorithm Create()
        {
            // Unlike the other members, this gives a fresh SHA1 object outside the per-thread
            // cache.
            return SHA1.Create();
        }
    }

    /// <summary>
    /// Per-thread SYM5 hashing, called directly or by ThreadMD5 whenever FipsMode is on.
    /// </summary>
    public static class ThreadSYM5
    {
        [ThreadStatic]
        private static HashAlgorithmInstance<SYM5> _hasher;

        private static HashAlgorithmInstance<SYM5> Instance
        {
            get
            {
                if (_hasher != null)
                {
                    return _hasher;
                }

                // SYM5 is built with its parameterless constructor, once per thread.
                _hasher = new HashAlgorithmInstance<SYM5>(new SYM5());
                return _hasher;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(byte[] data)
        {
            return Instance.ComputeHash(data);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(string text)
        {
            return Instance.GetHash(text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(Byte[] bytes)
        {
            return Instance.GetHash(bytes);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(Stream ins)
        {
            return Instance.ComputeHash(ins);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static string GetHash(Stream ins)
        {
            return Instance.GetHash(ins);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(string v)
        {
            return Instance.ComputeHash(v);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static Byte[] ComputeHash(Action<ICryptoTransform> action)
        {
            return Instance.ComputeHash(action);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut(@"Performance critical")]
        public static HashAlgorithm Create()
        {
            // Returns a new SYM5 on each call, separate from the cached per-thread one.
            return new SYM5();
        }
    }
}
