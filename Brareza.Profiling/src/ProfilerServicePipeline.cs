using System;
using System.IO;
using System.Threading;
using Brareza.Profiling.IO;
using Brareza.Profiling.Support;

namespace Brareza.Profiling
{
	/// <summary>
	/// Joins a profiled process to its profiler service: writes profiler data to the service's data stream and
	/// handles the control commands that come back on its control stream.
	/// </summary>
	public abstract class ProfilerServicePipeline
	{
		/// <summary>
		/// How long a caller waits for the service's first control command, in milliseconds.
		/// </summary>
		private const int ControlCommandTimeout = 5000;

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="ProfilerServicePipeline"/> class.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="protocolVersion">The protocol version, sent to the service first.</param>
		protected ProfilerServicePipeline ( IProfilerService service, int protocolVersion )
		{
			if ( service == null )
				throw new ArgumentNullException( "service" );

			this.service = service;
			this.protocolVersion = protocolVersion;
			writer = new BinaryWriter( service.DataStream );
			writer.Write( protocolVersion );
			writer.Flush();

			controlThread = new Thread( new ThreadStart( ReadControlCommands ) );
			controlThread.IsBackground = true;
			controlThread.Start();
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets the protocol version.
		/// </summary>
		protected int ProtocolVersion
		{
			get { return protocolVersion; }
		}

		#endregion
		#region Actions

		/// <summary>
		/// Writes the item of data.
		/// </summary>
		protected abstract void WriteItem ( ProfilerData data, BinaryWriter writer );

		/// <summary>
		/// Reads the control command.
		/// </summary>
		protected abstract ProfilerControlCommand ReadControlCommand ( BinaryReader reader );

		/// <summary>
		/// Handles the control command.
		/// </summary>
		protected abstract void HandleControlCommand ( ProfilerControlCommand command );

		/// <summary>
		/// Sends one item of data to the service.
		/// </summary>
		protected void NotifyInternal ( ProfilerData data )
		{
			lock ( writer )
			{
				WriteItem( data, writer );
			}
		}

		/// <summary>
		/// Sends the items of data to the service in order.
		/// </summary>
		protected void NotifyInternal ( ProfilerData[] data )
		{
			lock ( writer )
			{
				foreach ( ProfilerData item in data )
					WriteItem( item, writer );
			}
		}

		/// <summary>
		/// Gets the configuration of the last control command, waiting for the first one if none came yet.
		/// </summary>
		protected ProfilerConfiguration GetConfigurationInternal ()
		{
			WaitForControlCommand();
			return configuration;
		}

		/// <summary>
		/// Waits until the service has sent its first control command, the control stream has closed or the wait has timed out.
		/// </summary>
		public void WaitForControlCommand ()
		{
			controlCommandReceived.WaitOne( ControlCommandTimeout, false );
		}

		/// <summary>
		/// Hands the written data to the service.
		/// </summary>
		public void Flush ()
		{
			lock ( writer )
			{
				writer.Flush();
			}
		}

		/// <summary>
		/// Hands the written data to the service and waits up to the timeout, in milliseconds, for it to take them.
		/// </summary>
		public void Flush ( int timeout )
		{
			lock ( writer )
			{
				writer.Flush();
				InterprocessStream stream = service.DataStream as InterprocessStream;
				if ( stream != null )
				{
					int previousTimeout = stream.Timeout;
					stream.Timeout = timeout;
					try
					{
						stream.Flush( true );
					}
					finally
					{
						stream.Timeout = previousTimeout;
					}
				}
			}
		}

		private void ReadControlCommands ()
		{
			try
			{
				BinaryReader reader = new BinaryReader( service.ControlStream );
				while ( true )
				{
					ProfilerControlCommand command = ReadControlCommand( reader );
					configuration = command.Configuration;
					HandleControlCommand( command );
					controlCommandReceived.Set();
				}
			}
			catch ( Exception e )
			{
				LogSupport.Write( LogSeverity.ProfilerEnhanced, "Profiler control stream closed. " + e.Message );
			}
			// Nobody waits on a closed stream.
			controlCommandReceived.Set();
		}

		#endregion
		#region Variables

		private IProfilerService service;
		private int protocolVersion;
		private BinaryWriter writer;
		private Thread controlThread;
		private ManualResetEvent controlCommandReceived = new ManualResetEvent( false );
		private volatile ProfilerConfiguration configuration;

		#endregion
	}
}
