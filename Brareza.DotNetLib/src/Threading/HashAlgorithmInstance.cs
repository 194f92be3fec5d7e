/*
 * Wraps one HashAlgorithm object and turns byte arrays, strings or streams into digests, returned
 * either as raw bytes or as uppercase hex strings. Strings are hashed as their UTF-16
 * little-endian bytes (Encoding.Unicode), so the same text gives a different digest from hashing
 * its UTF-8 form. The hex methods share the _buffer StringBuilder, and the algorithm object holds
 * state between calls, so one instance must not be used by two threads at once.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;
using Brareza.DotNetLib.Text;

namespace Brareza.DotNetLib.Threading
{
    internal class HashAlgorithmInstance<T> where T : HashAlgorithm
    {
        public readonly T Instance;
        private readonly StringBuilder _buffer = new StringBuilder(128);

        public HashAlgorithmInstance(T hasher)
        {
            Instance = hasher;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public byte[] ComputeHash(byte[] data)
        {
            var inst = Instance;
            return inst.ComputeHash(data);
        }

        public string GetHash(string text)
        {
            var data = Encoding.Unicode.GetBytes(text);
            byte[] hash;
            var inst = Instance;
            hash = inst.ComputeHash(data);
            // Reuses _buffer, which HexOps empties before filling.
            return HexOps.ToHexStringUpperCase(hash, _buffer);
        }

        public string GetHash(byte[] bytes)
        {
            byte[] hash;
            var inst = Instance;
            hash = inst.ComputeHash(bytes);
            return HexOps.ToHexStringUpperCase(hash, _buffer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public byte[] ComputeHash(Stream ins)
        {
            var inst = Instance;
            return inst.ComputeHash(ins);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public string GetHash(Stream ins)
        {
            byte[] hash;
            var inst = Instance;
            hash = inst.ComputeHash(ins);
            return HexOps.ToHexStringUpperCase(hash, _buffer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public byte[] ComputeHash(string v)
        {
            var inst = Instance;
            return inst.ComputeHash(Encoding.Unicode.GetBytes(v));
        }

        /// <summary>
        /// The action feeds data to the algorithm itself through TransformBlock and
        /// TransformFinalBlock. It must finish with a final block, or reading Hash fails. The
        /// digest is cloned so the caller does not hold the algorithm's own array. Initialize in
        /// the finally resets the algorithm so the next call starts fresh, even if the action
        /// threw.
        /// </summary>
        public byte[] ComputeHash(System.Action<ICryptoTransform> action)
        {
            var inst = Instance;
            try {
                action.Invoke(inst);
                return (byte[])inst.Hash.Clone();
            }
            finally {
                inst.Initialize();
            }
        }
    }
}
