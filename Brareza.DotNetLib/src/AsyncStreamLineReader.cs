/*
 * Reads a stream asynchronously, decodes the bytes to text and hands each complete line to a
 * callback. BeginRead starts a chain in which each finished read is decoded into _messageBuilder,
 * ProcessData cuts finished lines into _messageQueue, NotifySubscriber drains that queue, and only
 * then is the next read issued. Because of this order, one read at a time uses the shared byte and
 * char buffers. When a read returns no bytes, any text left without a terminator is delivered as a
 * last line and _eofEvent is set for WaitUtilEOF. Dispose also sets that event and disposes the
 * stream, and read callbacks that arrive after disposal return at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib
{
    internal class AsyncStreamLineReader : IDisposable
    {
        #region Parameters

        private const int DefaultBufferSize = 1024;
        /// <summary>
        /// Smaller requested buffer sizes are raised to this value by the constructor.
        /// </summary>
        private const int MinBufferSize = 128;

        private const char CharCarriageReturn = '\r';
        private const char CharNextLine = '\n';

        private readonly byte[] _bytesBuffer;
        private readonly char[] _charsBuffer;

        private Stream _stream;
        private readonly Decoder _decoder;

        private readonly ReadLineCompletedCallback _callback;
        private readonly StringBuilder _messageBuilder;
        private readonly Queue<String> _messageQueue;
        private readonly ManualResetEvent _eofEvent = new ManualResetEvent(false);
        /// <summary>
        /// True when the previous chunk ended in '\r', so a '\n' at the start of the next chunk
        /// completes that same "\r\n" break rather than making an empty line.
        /// </summary>
        private bool _pendingCarriageReturn;

        private volatile bool _disposed;
        private bool IsDisposed { get { return _disposed; } }

        #endregion

        #region constructor

        public AsyncStreamLineReader(Stream stream, Encoding encoding, ReadLineCompletedCallback callback)
            : this(stream, DefaultBufferSize, encoding, callback) { }

        public AsyncStreamLineReader(Stream stream, int bufferSize, Encoding encoding, ReadLineCompletedCallback callback)
        {
            if (stream == null) { throw new ArgumentNullException("stream"); }
            if (encoding == null) { throw new ArgumentNullException("encoding"); }
            if (callback == null) { throw new ArgumentNullException("callback"); }

            _stream = stream;

            bufferSize = bufferSize < MinBufferSize ? MinBufferSize : bufferSize;

            _bytesBuffer = new byte[bufferSize];
            _charsBuffer = new Char[bufferSize];

            _messageBuilder = new StringBuilder(bufferSize);
            _messageQueue = new Queue<String>();

            // A Decoder keeps a multi-byte character split across two reads and finishes it on the
            // next GetChars call, so characters are not broken at buffer edges.
            _decoder = encoding.GetDecoder();
            _callback = callback;
        }

        #endregion

        #region public methods

        internal void BeginRead()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            // Call this once; later reads are started from ReadContinously after each chunk is
            // processed, since every read fills the same buffers.
            _stream.BeginRead(_bytesBuffer, 0, _bytesBuffer.Length, ReadContinously, this);
        }

        private void ReadContinously(IAsyncResult result)
        {
            if (IsDisposed) { return; }
            // Any exception from decoding, from the callback or from the next BeginRead ends the
            // chain and sets the end-of-stream event.
            try
            {
                // http://connect.microsoft.com/VisualStudio/feedback/details/718094/nearly-unusable-the-exception-system-io-ioexception-the-read-operation-failed-when-using-the-system-diagnostics-processstartinfo
                Int32 count = 0;
                // A failed read leaves count at 0, so it ends reading the same way end of stream
                // does.
                try { count = _stream.EndRead(result); }
                catch (IOException) { }
                catch (OperationCanceledException) { }

                // stream has been closed ? stop reading
                if (count == 0)
                {
                    try
                    {
                        // if still have message data, do notification
                        if (_messageBuilder.Length > 0)
                        {
                            // Text without a terminator is still delivered, e.g. "abc" followed by
                            // end of stream gives the callback "abc".
                            _messageQueue.Enqueue(_messageBuilder.ToString());
                            NotifySubscriber();
                        }
                    }
                    finally { SafeOps.Set(_eofEvent); }
                }
                else
                {
                    var chars = _decoder.GetChars(_bytesBuffer, 0, count, _charsBuffer, 0);
                    _messageBuilder.Append(_charsBuffer, 0, chars);
                    ProcessData();
                    NotifySubscriber();

                    // continue read from stream
                    _stream.BeginRead(_bytesBuffer, 0, _bytesBuffer.Length, ReadContinously, this);
                }
            }
            catch { SafeOps.Set(_eofEvent); }
        }

        /// <summary>
        /// Each '\r', '\n' or "\r\n" ends a line, and empty lines are kept. For example,
        /// "ab\r\ncd\r" queues "ab" (skipping the '\n' at index 3), then "cd", sets
        /// _pendingCarriageReturn and clears the builder; a next chunk "\nx" then starts at index 1
        /// and keeps "x".
        /// </summary>
        private void ProcessData()
        {
            var length = _messageBuilder.Length;
            if (length <= 0) { return; }

            int index = 0, lastIndex = 0;
            if (_pendingCarriageReturn && _messageBuilder[0] == CharNextLine)
            {
                index = lastIndex = 1;
            }
            _pendingCarriageReturn = false;
            for (; index < length; index++)
            {
                char c = _messageBuilder[index];
                if (c == CharCarriageReturn || c == CharNextLine)
                {
                    _messageQueue.Enqueue(_messageBuilder.ToString(lastIndex, index - lastIndex));
                    lastIndex = index + 1;
                    if (c == CharCarriageReturn && lastIndex < length && _messageBuilder[lastIndex] == CharNextLine)
                    {
                        lastIndex++;
                        index++;
                    }
                    else if (c == CharCarriageReturn && lastIndex == length)
                    {
                        _pendingCarriageReturn = true;
                    }
                }
            }

            // The unterminated tail stays in the builder to be joined with the next chunk.
            if (lastIndex < length)
            {
                _messageBuilder.Remove(0, lastIndex);
            }
            else
            {
                _messageBuilder.Length = 0;
            }
        }

        private void NotifySubscriber()
        {
            // Once disposed, delivery stops and any queued lines are left undelivered.
            while (!IsDisposed && _messageQueue.Count > 0)
            {
                var message = _messageQueue.Dequeue();
                _callback(message);
            }
        }

        #endregion

        #region wait all data receive

        /// <summary>
        /// Blocks with no timeout until end of stream, a read failure or disposal.
        /// </summary>
        internal void WaitUtilEOF()
        {
            SafeOps.WaitOne(_eofEvent, Timeout.Infinite, false);
        }

        #endregion

        internal void Close()
        {
            Dispose(true);
        }


        ~AsyncStreamLineReader()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            // _disposed is volatile so the read callback thread sees it, and the check above makes
            // repeated calls do nothing.
            _disposed = true;
            SafeOps.Set(_eofEvent);
            SafeOps.SafeDispose(ref _stream);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
