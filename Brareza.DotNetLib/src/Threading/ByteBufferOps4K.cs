/*
 * Keeps a bounded, thread-shared pool of 4096-byte arrays and uses it for short-lived read
 * buffers. Get takes an array from the queue under its lock or allocates a new one, and can zero a
 * reused array. Return puts an array back unless the pool already holds MaxCount arrays. The
 * socket and stream helpers take a buffer with Get(false), read into it, and then copy out the
 * bytes or decode a string. DrainOnce, ReceiveBytes, ReceiveString and the small case of
 * ReadString then hand the buffer back, and ExitString does the decode-then-return step. The queue
 * is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Text;
using System.Threading;
using Brareza.DotNetLib.IO;
using Brareza.DotNetLib.Text;

namespace Brareza.DotNetLib.Threading
{
    internal sealed class ByteBufferOps4K
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        private static byte[] Clear(byte[] bytes)
        {
            Array.Clear(bytes, 0, bytes.Length);
            return bytes;
        }

        public static byte[] Get(bool clear = true)
        {
            byte[] bytes = null;
            // Count is read without the lock as a cheap pre-test. It is checked again under the
            // lock because another thread may empty the queue in between.
            if (Queue.Count > 0) {
                bool lockTaken = false;
                try {
                    Monitor.Enter(Queue, ref lockTaken);
                    bytes = (Queue.Count > 0) ? Queue.Dequeue() : null;
                }
                finally {
                    if (lockTaken)
                        Monitor.Exit(Queue);
                }
            }
            if (bytes == null)
                return new byte[BufferSize];
            // A reused array still holds its previous user's bytes, so a caller passing false must
            // read only what it wrote. Newly allocated arrays are already zero.
            if (!clear)
                return bytes;
            return Clear(bytes);
        }

        public static void Return(ref byte[] bytes)
        {
            // This is the same unlocked pre-test and locked re-check as in Get. When the pool is
            // full, the array is simply dropped.
            if (bytes != null && Queue.Count < MaxCount) {
                bool lockTaken = false;
                try {
                    Monitor.Enter(Queue, ref lockTaken);
                    if (Queue.Count < MaxCount)
                        Queue.Enqueue(bytes);
                }
                finally {
                    if (lockTaken)
                        Monitor.Exit(Queue);
                }
            }
            // The caller's variable is nulled through ref, even when the array was dropped, so the
            // caller cannot keep using an array the pool may hand out again.
            bytes = null;
        }

        // Helpers
        public static string ExitString(ref byte[] bytes, int count, Encoding enc = null)
        {
            try {
                // Only the first count bytes are decoded. The finally returns the buffer even if
                // decoding throws.
                return (enc ?? Encoding.UTF8).GetString(bytes, 0, count);
            }
            finally {
                Return(ref bytes);
            }
        }

        public static int DrainOnce(Socket ins)
        {
            var buf = Get(false);
            var r = ins.Receive(buf, 0, buf.Length, SocketFlags.None);
            Return(ref buf);
            return r;
        }

        public static byte[] ReceiveBytes(Socket ins)
        {
            var buf = Get(false);
            var r = ins.Receive(buf, 0, buf.Length, SocketFlags.None);
            try {
                // A Receive result of 0 means the peer closed the connection, and the method
                // returns null in that case. Otherwise the bytes are copied into an exact-size
                // array so the pooled buffer can go back.
                if (r <= 0)
                    return null;
                var v = new byte[r];
                Array.Copy(buf, 0, v, 0, r);
                return v;
            }
            finally {
                Return(ref buf);
            }
        }

        public static string ReceiveString(Socket ins, Encoding enc = null)
        {
            var buf = Get(false);
            var r = ins.Receive(buf, 0, buf.Length, SocketFlags.None);
            return ExitString(ref buf, r, enc);
        }

        public static string ReadString(Stream ins, int length, Encoding enc = null)
        {
            // A length above 4096, say 10000, gets a fresh array that is never pooled. Read may
            // return fewer than length bytes, and only r bytes are decoded.
            var small = length <= BufferSize;
            var buf = small ? Get(false) : new byte[length];
            var r = ins.Read(buf, 0, length);
            if (!small)
                return (enc ?? Encoding.UTF8).GetString(buf, 0, r);
            return ExitString(ref buf, r, enc);
        }

        public static int Drain(BaseChunkedReadStream ins)
        {
            // Returns the total number of bytes read and discarded. Reading stops when the stream
            // reports its end or SellarixPerformance.IsShuttingDown becomes true.
            if (ins == null || ins.IsEndOfStream || SellarixPerformance.IsShuttingDown)
                return 0;
            var read = 0;
            var buf = Get(false);
            do {
                read += ins.Read(buf, 0, buf.Length);
            } while (!ins.IsEndOfStream && !SellarixPerformance.IsShuttingDown);
            return read;
        }

        private const int BufferSize = 4096;
        private static readonly int MaxCount = Math.Max(32, Environment.ProcessorCount);
        private static readonly Queue<byte[]> Queue = new Queue<byte[]>(8);
    }
}
