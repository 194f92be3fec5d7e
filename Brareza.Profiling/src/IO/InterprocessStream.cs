using System;
using System.IO;
using Microsoft.Win32.Security;
using System.Runtime.InteropServices;
using System.Threading;
using Brareza.Profiling;
using Brareza.Profiling.Threading;

namespace Brareza.Profiling.IO
{
	/// <summary>
	/// Provides stream semantics over an inter-process memory mapped file.
	/// </summary>
	public class InterprocessStream : Stream, IDisposable
	{                             
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="InterprocessStream"/> class.
		/// </summary>
		/// <param name="streamName">Name of the stream.</param>
		/// <param name="mode">The mode.</param>
		/// <param name="mappingSize">Size of the mapping.</param>
		/// <exception cref="ArgumentNullException"><paramref name="streamName"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="streamName"/> is a zero-length <see cref="String"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="mappingSize"/> is less than the size of <see cref="SharedHeaderSize"/>.</exception>
		/// <exception cref="IOException">An I/O error such as the operation not being supported or insufficient permissions occurs.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		/// <remarks>
		/// <para>The <paramref name="streamName"/> parameter MUST be unique per Windows session and MUST NOT contain any backward slashes.</para>
		/// <para>The producer side MUST be created before the consumer side is attempted.</para>
		/// <para>If performing I/O in a non-blocking manner, it is recommended to specify a mapping size larger than plenty of the data you intend to transmit to minimize the number of client 'hand-offs' to increase throughput.</para>
		/// </remarks>
		protected InterprocessStream ( string streamName, InterprocessStreamMode mode, int mappingSize )
		{
			if ( streamName == null )
				throw new ArgumentNullException( "streamName" );
			if ( streamName.Length == 0 )
				throw new ArgumentException( "streamName" );
			if ( mappingSize <= SharedHeaderSize )
				throw new ArgumentOutOfRangeException( "mappingSize" );

			this.streamName = streamName;
			this.mode = mode;
			this.mappingSize = mappingSize;

			try
			{
				// produce or consume the mapping object            
				switch ( mode )
				{
					case InterprocessStreamMode.Producer:
						memoryMappedFileHandle = CreateHandle();
						break;
					case InterprocessStreamMode.Consumer:
					default:
						memoryMappedFileHandle = OpenHandle();
						break;
				}

				try
				{
					// map mapping object into high address space
					viewPointer = CreateView();

					// producer is responsible for initializing the shared data
					if ( mode == InterprocessStreamMode.Producer )
					{
						Guid sharedEventGuid = Guid.NewGuid();
						writerEvent = new GlobalNamedEvent( "ipsWriter" + sharedEventGuid.ToString("N"), false, true );
						readerEvent = new GlobalNamedEvent( "ipsReader" + sharedEventGuid.ToString("N"), false, false );

						SharedEventGuid = sharedEventGuid;
						SharedOffset = SharedHeaderSize;
						SharedLength = 0;
					}
				}
				catch
				{
					DestroyView();
					throw;
				}
			}
			catch
			{
				DestroyHandle();
				// Nothing is left for the finalizer to close: it would read the missing view.
				GC.SuppressFinalize( this );
				throw;
			}
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="InterprocessStream"/> class.
		/// </summary>
		~InterprocessStream ()
		{
			Dispose();
		}

		/// <summary>
		/// Produces an inter-process memory mapped file.
		/// </summary>
		/// <param name="streamName">Name of the stream.</param>
		/// <returns>An <see cref="InterprocessStream"/> of mode <see cref="InterprocessStreamMode.Producer"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="streamName"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="streamName"/> is a zero-length <see cref="String"/>.</exception>
		/// <exception cref="IOException">An I/O error such as the operation not being supported or insufficient permissions occurs.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		/// <remarks>
		/// <para>The <paramref name="streamName"/> parameter MUST be unique per Windows session and MUST NOT contain any backward slashes.</para>
		/// <para>The producer side MUST be created before the consumer side is attempted.</para>
		/// <para>If performing I/O in a non-blocking manner, it is recommended to specify a mapping size larger than plenty of the data you intend to transmit to minimize the number of client 'hand-offs' to increase throughput.</para>
		/// <para>The default mapping size of <c>32768</c> bytes provides a reasonable compromise for both non-blocking and blocking I/O.</para>
		/// </remarks>
		public static InterprocessStream Produce ( string streamName )
		{
			return Produce( streamName, DefaultMappingSize );
		}

		/// <summary>
		/// Produces an inter-process memory mapped file.
		/// </summary>
		/// <param name="streamName">Name of the stream.</param>
		/// <param name="mappingSize">Size of the mapping.</param>
		/// <returns>An <see cref="InterprocessStream"/> of mode <see cref="InterprocessStreamMode.Producer"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="streamName"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="streamName"/> is a zero-length <see cref="String"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="mappingSize"/> is less than the size of <see cref="SharedHeaderSize"/>.</exception>
		/// <exception cref="IOException">An I/O error such as the operation not being supported or insufficient permissions occurs.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		/// <remarks>
		/// <para>The <paramref name="streamName"/> parameter MUST be unique per Windows session and MUST NOT contain any backward slashes.</para>
		/// <para>The producer side MUST be created before the consumer side is attempted.</para>
		/// <para>If performing I/O in a non-blocking manner, it is recommended to specify a mapping size larger than plenty of the data you intend to transmit to minimize the number of client 'hand-offs' to increase throughput.</para>
		/// </remarks>
		public static InterprocessStream Produce ( string streamName, int mappingSize )
		{
			return new InterprocessStream( streamName, InterprocessStreamMode.Producer, mappingSize );
		}

		/// <summary>
		/// Consumes an inter-process memory mapped file.
		/// </summary>
		/// <param name="streamName">Name of the stream.</param>
		/// <returns>An <see cref="InterprocessStream"/> of mode <see cref="InterprocessStreamMode.Consumer"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="streamName"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="streamName"/> is a zero-length <see cref="String"/>.</exception>
		/// <exception cref="IOException">An I/O error such as the operation not being supported or insufficient permissions occurs.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		/// <remarks>
		/// <para>The <paramref name="streamName"/> parameter MUST be unique per Windows session and MUST NOT contain any backward slashes.</para>
		/// <para>The producer side MUST be created before the consumer side is attempted.</para>
		/// <para>If performing I/O in a non-blocking manner, it is recommended to specify a mapping size larger than plenty of the data you intend to transmit to minimize the number of client 'hand-offs' to increase throughput.</para>
		/// <para>The default mapping size of <c>32768</c> bytes provides a reasonable compromise for both non-blocking and blocking I/O.</para>
		/// </remarks>
		public static InterprocessStream Consume ( string streamName )
		{
			return Consume( streamName, DefaultMappingSize );
		}

		/// <summary>
		/// Consumes an inter-process memory mapped file.
		/// </summary>
		/// <param name="streamName">Name of the stream.</param>
		/// <param name="mappingSize">Size of the mapping.</param>
		/// <returns>An <see cref="InterprocessStream"/> of mode <see cref="InterprocessStreamMode.Consumer"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="streamName"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="streamName"/> is a zero-length <see cref="String"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="mappingSize"/> is less than the size of <see cref="SharedHeaderSize"/>.</exception>
		/// <exception cref="IOException">An I/O error such as the operation not being supported or insufficient permissions occurs.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		/// <remarks>
		/// <para>The <paramref name="streamName"/> parameter MUST be unique per Windows session and MUST NOT contain any backward slashes.</para>
		/// <para>The producer side MUST be created before the consumer side is attempted.</para>
		/// <para>If performing I/O in a non-blocking manner, it is recommended to specify a mapping size larger than plenty of the data you intend to transmit to minimize the number of client 'hand-offs' to increase throughput.</para>
		/// </remarks>
		public static InterprocessStream Consume ( string streamName, int mappingSize )
		{
			return new InterprocessStream( streamName, InterprocessStreamMode.Consumer, mappingSize );
		}

		#endregion
		#region Variables

		/// <summary>
		/// The size in bytes of the shared header at the start of the memory mapping (offset, length and event GUID).
		/// </summary>
		public static readonly int SharedHeaderSize = 24; // 4 + 4 + 16

		/// <summary>
		/// The default size of the memory mapping.  Stream read and write operations will operate
		/// in a blocking manner if the memory mapping size is less than the amount of data transmitted
		/// before the transfer of data completes.
		/// </summary>
		private const int DefaultMappingSize = 32768;    

		private int mappingSize;
		private InterprocessStreamMode mode;
		private IntPtr memoryMappedFileHandle;
		private bool disposed;
		private string streamName;
		private IntPtr viewPointer;
		private GlobalNamedEvent readerEvent;
		private GlobalNamedEvent writerEvent;
		private bool ownsStream;			
		private bool hasTimedOut;
		private int timeout = -1;
		private bool autoFlush;		
		private bool linger;

		private Guid sharedEventGuid = Guid.Empty;

		#endregion
		#region Properties

		/// <summary>
		/// Gets the size of the memory mapping.
		/// </summary>
		/// <value>The memory mapping size.</value>
		/// <remarks>
		/// <para>Stream read and write operations will operate in a blocking manner if the memory mapping size is less than the amount of data transmitted before the transfer of data completes.</para>
		/// <para>For example, if you intend to stream 10K of data between peers it would be advantangeous to make the memory mapping 10K (actually a bit more to account for header data) to ensure that stream consumers do not block while reading or flushing the stream.</para>
		/// </remarks>
		public int MappingSize
		{
			get { return mappingSize; }
		}

		/// <summary>
		/// Gets the mode.
		/// </summary>
		/// <value>The mode.</value>
		public InterprocessStreamMode Mode
		{
			get { return mode; }
		}

		/// <summary>
		/// Gets the memory mapped file handle.
		/// </summary>
		/// <value>The memory mapped file handle.</value>
		public IntPtr MemoryMappedFileHandle
		{
			get { return memoryMappedFileHandle; }
		}

		/// <summary>
		/// Opens the handle.
		/// </summary>
		/// <returns></returns>
		protected IntPtr OpenHandle ()
		{
			// open mapping object
			IntPtr result = MemoryMappedFileHelper.OpenFileMapping( MemoryMappedFileHelper.GetWin32FileMapAccess( MemoryProtection.PageReadWrite ), false, "Global\\" + streamName.Replace("\\", "_") );

			if ( result == IntPtr.Zero )
				throw new IOException( MemoryMappedFileHelper.GetWin32ErrorMessage( MemoryMappedFileHelper.GetLastError() ) );
			return result;
		}

		/// <summary>
		/// Creates the memory mapped file handle.
		/// </summary>
		/// <returns></returns>
		protected IntPtr CreateHandle ()
		{
			SecurityDescriptor securityDescriptor = new SecurityDescriptor();
			Dacl dacl = new Dacl();
			dacl.AddAce( new AceAccessAllowed( Sids.World, AccessType.GENERIC_ALL ) );
			securityDescriptor.Dacl = dacl;
			SecurityAttributes securityAttributes = new SecurityAttributes();
			securityAttributes.SecurityDescriptor = securityDescriptor;

			IntPtr result = MemoryMappedFileHelper.CreateFileMapping( IntPtr.Zero, securityAttributes, MemoryProtection.PageReadWrite, 0, (uint) mappingSize, "Global\\" + streamName.Replace("\\", "_") );

			if ( result == IntPtr.Zero )
				throw new IOException( MemoryMappedFileHelper.GetWin32ErrorMessage( MemoryMappedFileHelper.GetLastError() ) );
			return result;
		}

		/// <summary>
		/// Creates a view on the mapped memory.
		/// </summary>
		/// <returns></returns>
		protected IntPtr CreateView ()
		{
			DestroyView();
			IntPtr result = MemoryMappedFileHelper.MapViewOfFile( memoryMappedFileHandle, MemoryMappedFileHelper.GetWin32FileMapAccess( MemoryProtection.PageReadWrite ), 0, 0, (uint) mappingSize );

			if ( result == IntPtr.Zero )
			{
				if (MemoryMappedFileHelper.GetLastError() == 5)
					throw new OutOfMemoryException("Insufficient memory to create memory mapped file view.");

				throw new IOException( MemoryMappedFileHelper.GetWin32ErrorMessage( MemoryMappedFileHelper.GetLastError() ) );
			}

			return result;
		}

		/// <summary>
		/// Destroys the memory mapped file view.
		/// </summary>
		protected virtual void DestroyView ()
		{
			if (viewPointer != IntPtr.Zero)
				MemoryMappedFileHelper.UnmapViewOfFile( viewPointer );
		}

		/// <summary>
		/// Destroys the memory mapped file handle.
		/// </summary>
		protected virtual void DestroyHandle ()
		{
			if (memoryMappedFileHandle != IntPtr.Zero)
				MemoryMappedFileHelper.CloseHandle( memoryMappedFileHandle );
		}

		/// <summary>
		/// Gets or sets the timeout.
		/// </summary>
		/// <value>The timeout.</value>
		public int Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				timeout = value;
			}
		}

		#endregion
		#region Actions


		/// <summary>
		/// Closes the stream and releases any resources (i.e. handles) associated with the current instance.
		/// </summary>
		public override void Close()
		{
			if ( !disposed )
			{
				disposed = true;

				try
				{
					if ( !ReaderEvent.SafeWaitHandle.IsInvalid && !WriterEvent.SafeWaitHandle.IsInvalid )
						Flush();
				}
				catch { }

				try
				{
					DestroyView();
				}
				catch { }

				// wake up reader or writer side
				try
				{
					if ( mode == InterprocessStreamMode.Producer )
					{
						if ( !ReaderEvent.SafeWaitHandle.IsInvalid )
							ReaderEvent.Set();
					}
					else
					{
						if ( !WriterEvent.SafeWaitHandle.IsInvalid )
							WriterEvent.Set();
					}
				}
				catch { }

				try
				{
					DestroyHandle();
				}
				catch { }

				try
				{
					if ( writerEvent != null )
						writerEvent.Close();
				}
				catch { }
				try
				{
					if ( readerEvent != null )
						readerEvent.Close();
				}
				catch { }

				base.Close ();
				GC.SuppressFinalize( this );
			}
		}

		/// <summary>
		/// Gets the name of the stream.
		/// </summary>
		/// <value>The name of the stream.</value>
		public string StreamName
		{
			get { return streamName; }
		}

		/// <summary>
		/// Gets the view pointer.
		/// </summary>
		/// <value>The view pointer.</value>
		public IntPtr ViewPointer
		{
			get { return viewPointer; }
		}

		/// <summary>
		/// Sets the view pointer.
		/// </summary>
		/// <param name="value">The value.</param>
		protected virtual void SetViewPointer ( IntPtr value )
		{
			viewPointer = value;
		}

		#endregion
		#region Stream Overrides

		/// <summary>
		/// Gets a value indicating whether the current stream supports reading.
		/// </summary>
		/// <value></value>
		/// <returns>true if the stream supports reading; otherwise, false.</returns>
		public override bool CanRead
		{
			get { return mode == InterprocessStreamMode.Consumer; }
		}

		/// <summary>
		/// Gets a value indicating whether the current stream supports seeking.
		/// </summary>
		/// <value></value>
		/// <returns>true if the stream supports seeking; otherwise, false.</returns>
		public override bool CanSeek
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the current stream supports writing.
		/// </summary>
		/// <value></value>
		/// <returns>true if the stream supports writing; otherwise, false.</returns>
		public override bool CanWrite
		{
			get { return mode == InterprocessStreamMode.Producer; }
		}

		/// <summary>
		/// Flushes stream buffers.
		/// </summary>
		/// <exception cref="EndOfStreamException">The underlying stream has been closed by the remote host.</exception>
		/// <remarks>Blocks the current thread until the consumer has read the data from the memory mapping.</remarks>
		public override void Flush ()
		{
			Flush( false );
		}

		public virtual void Flush ( bool waitForConsumer )
		{
			if ( mode == InterprocessStreamMode.Producer )
			{
				AcquireStreamControl();
				MemoryMappedFileHelper.FlushViewOfFile( viewPointer, (uint) mappingSize );
				if ( SharedLength > 0 )	// test for a "zero byte write" that forces a flush
				{
					ReleaseStreamControl();
					if ( waitForConsumer )
						AcquireStreamControl();
				}
			}
		}

		/// <summary>
		/// Gets the length in bytes of the stream (peers access the memory mapped file using a common memory mapping size).
		/// </summary>
		/// <value></value>
		/// <returns>A long value representing the length of the stream in bytes.</returns>
		/// <exception cref="NotSupportedException"><para>A class derived from Stream does not support seeking.</para>    <para>-or-</para>    <para>Methods were called after the stream was closed.</para></exception>
		public override long Length
		{
			get { return mappingSize; }
		}

		/// <summary>
		/// Gets or sets the current position within the stream.
		/// </summary>
		/// <value></value>
		/// <returns>The current position within the stream.</returns>
		/// <exception cref="IOException"><para>An I/O error occurs.</para></exception>
		/// <exception cref="NotSupportedException"><para>A class derived from Stream does not support seeking.</para>    <para>-or-</para>    <para>Methods were called after the stream was closed.</para></exception>
		public override long Position
		{
			get { throw new NotSupportedException(); }
			set	{ throw new NotSupportedException(); }
		}

		/// <summary>
		/// Gets or sets the <see cref="SharedOffset"/> value of the shared stream state.
		/// </summary>
		/// <value>The shared stream state.</value>
		/// <exception cref="IOException">An I/O error occurred while performing the operation.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		protected int SharedOffset
		{
			get
			{
				// The header is shared with the peer: an offset outside this view would drive the copies past it.
				int value = Marshal.ReadInt32( viewPointer );
				if ( value < SharedHeaderSize || value >= mappingSize )
					throw new IOException( "The shared offset lies outside the memory mapping." );
				return value;
			}
			set
			{
				Marshal.WriteInt32( viewPointer, value );
				MemoryMappedFileHelper.FlushViewOfFile( viewPointer, 4 );
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="SharedLength"/> value of the shared stream state.
		/// </summary>
		/// <value>The shared stream state.</value>
		/// <exception cref="IOException">An I/O error occurred while performing the operation.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		protected int SharedLength
		{
			get
			{
				int value = Marshal.ReadInt32( viewPointer, 4 );
				if ( value < 0 || value > mappingSize - SharedHeaderSize )
					throw new IOException( "The shared length exceeds the memory mapping." );
				return value;
			}
			set
			{
				Marshal.WriteInt32( viewPointer, 4, value );				
				MemoryMappedFileHelper.FlushViewOfFile( new IntPtr( viewPointer.ToInt64() + 4 ), 4 );
			}
		}

		/// <summary>
		/// Gets or sets the globally unique identifer for the shared synchronization events.
		/// </summary>
		/// <value>The GUID.</value>
		/// <exception cref="IOException">An I/O error occurred while performing the operation.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		protected Guid SharedEventGuid
		{
			get
			{
				if (sharedEventGuid == Guid.Empty)
				{
					byte[] buffer = new byte[16];
					Marshal.Copy(new IntPtr(viewPointer.ToInt64() + 8), buffer, 0, buffer.Length);
					sharedEventGuid = new Guid(buffer);
				}

				return sharedEventGuid;
			}
			set
			{
				sharedEventGuid = value;
				byte[] buffer = value.ToByteArray();
				Marshal.Copy(buffer, 0, new IntPtr(viewPointer.ToInt64() + 8), buffer.Length);
				MemoryMappedFileHelper.FlushViewOfFile(new IntPtr(viewPointer.ToInt64() + 8), (uint)buffer.Length);
			}
		}

		/// <summary>
		/// Gets the reader stream event.
		/// </summary>
		/// <value>The reader event.</value>
		/// <exception cref="IOException">An I/O error occurred while performing the operation.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		protected GlobalNamedEvent ReaderEvent
		{
			get
			{
				if (readerEvent == null)
					readerEvent = new GlobalNamedEvent( "ipsReader" + SharedEventGuid.ToString("N"), false );
				return readerEvent;
			}
		}

		/// <summary>
		/// Gets the writer stream event.
		/// </summary>
		/// <value>The writer event.</value>
		/// <exception cref="IOException">An I/O error occurred while performing the operation.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		protected GlobalNamedEvent WriterEvent
		{
			get
			{
				if (writerEvent == null)
					writerEvent = new GlobalNamedEvent( "ipsWriter" + SharedEventGuid.ToString("N"), false );
				return writerEvent;
			}
		}

		/// <summary>
		/// Reads data from the stream.
		/// </summary>
		/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
		/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
		/// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
		/// <remarks>
		/// <para>Blocks the current thread until there is at least one byte to consume.</para>
		/// <para>The return value indicates ends of stream/stream closed by writer.</para>
		/// </remarks>
		/// <exception cref="IOException">An I/O error occurred while performing the operation (i.e. interleaved read/writes).</exception>
		/// <exception cref="ArgumentException">One or more of the arguments is invalid.</exception>
		/// <exception cref="ObjectDisposedException">Methods were called after the stream was closed.</exception>
		/// <exception cref="NotSupportedException">The current <see cref="InterprocessStreamMode" /> does not support this functionality.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		public override int Read ( byte[] buffer, int offset, int count)
		{
			if ( !CanRead )		
				throw new NotSupportedException();			

			// lock when required
			bool skipAcquire = ownsStream;
			AcquireStreamControl();

			// get the read offset of the first value to read
			int rOffset = SharedOffset;
			// get the amount of data currently in the mapping
			int length = SharedLength;

			// empty stream...
			if ( length == 0 )
			{
				// writer synchronous write, go get the data
				if ( skipAcquire )
				{
					ReleaseStreamControl();
					AcquireStreamControl();
					rOffset = SharedOffset;
					length = SharedLength;
				}
				// writer buffers async writes, just return and let the writer make a 0 byte call
			}

			// get the amount of data we will actually read
			int c = Math.Min( length, count );
			// is there something to read?
			if ( c == 0 )		
				return 0;			

			// will the read wrap around the end of the buffer?
			if ( rOffset + c > mappingSize )
			{
				// yes so get the end portion
				int bytesToEndOfBuffer = mappingSize - rOffset;
				Marshal.Copy( new IntPtr(viewPointer.ToInt64() + rOffset), buffer, offset, bytesToEndOfBuffer );

				// get the beginning portion of the data
				Marshal.Copy( new IntPtr(viewPointer.ToInt64() + SharedHeaderSize), buffer, offset + bytesToEndOfBuffer, c - bytesToEndOfBuffer );

				// update read offset
				rOffset = SharedHeaderSize + c - bytesToEndOfBuffer;
			}
			else
			{
				// no so just get the data
				Marshal.Copy( new IntPtr(viewPointer.ToInt64() + rOffset), buffer, offset, c );

				// update read offset
				rOffset += c;
			}

			// wrap the read pointer
			if ( rOffset >= mappingSize )
				rOffset -= mappingSize - SharedHeaderSize;

			// update amount of consumable data
			length -= c;

			// set shared offset value
			SharedOffset = rOffset;
			// set shared length value
			SharedLength = length;			

			return c;	
		}

		/// <summary>
		/// Method provided to encapsulate how mutex/event handles are acquired.
		/// </summary>
		/// <exception cref="EndOfStreamException">The remote peer has timed out or closed the stream.</exception>
		protected virtual void AcquireStreamControl ()
		{
			if ( ownsStream )
				return;

			switch ( mode )
			{
				case InterprocessStreamMode.Producer:
					try
					{
						if ( hasTimedOut || (!WriterEvent.WaitOne( timeout, false ) && !linger) )
						{
							hasTimedOut = !linger;
							throw new EndOfStreamException("Remote host timed out.");
						}
					}
					catch ( AbandonedMutexException )
					{
						// AbandonedMutexException means the other thread exited without
						// releasing the mutex, which is fine, because we're the ones
						// using it to clean up at the end of the days work!
					}
					if ( !linger && SharedLength > 0 )
					{
						ownsStream = true;
						Close();
						throw new EndOfStreamException("Stream has been remotely closed.");
					}
					break;

				case InterprocessStreamMode.Consumer:
				default:
					try
					{
						if ( hasTimedOut || !ReaderEvent.WaitOne( timeout, false ) )
						{
							hasTimedOut = true;
							throw new EndOfStreamException("Remote host timed out.");
						}
					}
					catch ( AbandonedMutexException )
					{
						// AbandonedMutexException means the other thread exited without
						// releasing the mutex, which is fine, because we're the ones
						// using it to clean up at the end of the days work!
					}
					break;
			}

			ownsStream = true;
		}

		/// <summary>
		/// Releases stream control.
		/// </summary>
		protected virtual void ReleaseStreamControl ()
		{
			if ( !ownsStream )
				return;
			switch ( mode )
			{
				case InterprocessStreamMode.Producer:
					ReaderEvent.Set();
					break;

				case InterprocessStreamMode.Consumer:
				default:
					WriterEvent.Set();
					break;
			}
			ownsStream = false;
		}

		/// <summary>
		/// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
		/// </summary>
		/// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
		/// <param name="count">The number of bytes to be written to the current stream.</param>
		/// <returns>Nothing; this is a blocking call until the writer (i.e. producer) has consumed the specified <paramref name="count"/> of bytes.</returns>
		/// <exception cref="IOException">An I/O error occurred while performing the operation (i.e. interleaved read/writes).</exception>
		/// <exception cref="ArgumentNullException">buffer is null.</exception>
		/// <exception cref="ArgumentException"><para>The sum of offset and count is greater than the buffer length.</para>    <para>-or-</para>    <para>offset or count is negative.</para></exception>
		/// <exception cref="NotSupportedException">The current <see cref="InterprocessStreamMode" /> does not support this functionality.</exception>
		/// <exception cref="ObjectDisposedException">Methods were called after the stream was closed.</exception>
		/// <exception cref="OutOfMemoryException">Insufficient memory for the operation.</exception>
		/// <remarks>This is a blocking call unless stream was specified as linger.</remarks>
		public override void Write ( byte[] buffer, int offset, int count)
		{
			if ( !CanWrite )
				throw new NotSupportedException();

			while ( count > 0 )
			{
				// lock when required
				AcquireStreamControl();

				// get the write offset of the first value to read
				int wOffset = SharedOffset;
				// get the amount of data currently in the mapping
				int length = SharedLength;

				// locate current end of mapped data
				int end = wOffset + length;
				// wrap write pointer
				if ( end >= mappingSize )
					end -= mappingSize - SharedHeaderSize;

				// get the amount of data we can write
				int remaining = mappingSize - SharedHeaderSize - length;
				// is there something to write?
				int c = Math.Min( count, remaining );

				// will the write wrap around the end of the buffer?
				if ( end + c > mappingSize )
				{
					// yes so write the end portion
					int bytesToEndOfBuffer = mappingSize - end;
					Marshal.Copy( buffer, offset, new IntPtr(viewPointer.ToInt64() + end), bytesToEndOfBuffer );
					Marshal.Copy( buffer, offset + bytesToEndOfBuffer, new IntPtr(viewPointer.ToInt64() + SharedHeaderSize), c - bytesToEndOfBuffer );
				}
				else
				{
					// no so just write the data
					Marshal.Copy( buffer, offset, new IntPtr(viewPointer.ToInt64() + end), c );
				}

				// update length (available to read)
				length += c;

				// update the mapping
				offset += c;
				count -= c;

				// set mapped shared offset value
				SharedOffset = wOffset;
				// set mapped shared length value
				SharedLength = length;

				if ( count > 0 )
					Flush();
			}

			if ( autoFlush )
				Flush();
		}

		/// <summary>
		/// Gets or sets a value indicationg whether or not to flush all outgoing data.
		/// </summary>
		/// <value><see lanword="true"/> if outgoing data is flushed following a call to <see cref="Write"/>; otherwise, <see langword="false"/>.</value>
		public bool AutoFlush
		{
			get { return autoFlush; }
			set	{ autoFlush = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether a producer stream is created linger on the file mapping after it closes. 
		/// </summary>
		/// <value><see lanword="true"/> if the memory mapped file producer will linger on the file mapping after it has closed; otherwise, <see langword="false"/>.</value>
		/// <exception cref="NotSupportedException">Producer mode streams only!</exception>
		public bool Linger
		{
			get
			{
				if ( mode != InterprocessStreamMode.Producer )
					throw new NotSupportedException( "Linger property is only valid for Producer mode streams." );
				return linger;
			}
			set
			{
				if ( mode != InterprocessStreamMode.Producer )
					throw new NotSupportedException( "Linger property is only valid for Producer mode streams." );
				linger = value;
			}
		}

		/// <summary>
		/// Sets the position within the current stream.
		/// </summary>
		/// <param name="offset">A byte offset relative to the origin parameter.</param>
		/// <param name="origin">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
		/// <returns>The new position within the current stream.</returns>
		/// <exception cref="NotSupportedException"><para>A class derived from Stream does not support seeking.</para>    <para>-or-</para>    <para>Methods were called after the stream was closed.</para></exception>
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sets the length of the current stream.
		/// </summary>
		/// <param name="memoryLength">The desired length of the memory mapped current stream in bytes.</param>
		/// <exception cref="NotSupportedException"><para>The SetLength method is not supported in outbound memory mapped file streams.</para>    <para>-or-</para>    <para>Methods were called after the stream was closed.</para></exception>		
		public override void SetLength(long memoryLength)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
