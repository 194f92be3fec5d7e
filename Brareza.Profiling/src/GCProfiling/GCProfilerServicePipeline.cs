using System;
using System.IO;
using Brareza.Profiling.GCProfiling;

namespace Brareza.Profiling.GCProfiling
{
	/// <summary>
	/// Provides a bi-directional pipeline between a local <see cref="IGCProfilerService"/> and a remote <see cref="GCProfiler"/>.
	/// </summary>
	public class GCProfilerServicePipeline : ProfilerServicePipeline, IGCProfilerServiceDataSink
	{
		/// <summary>
		/// The current protocol version.  This constant is incremented each time the protocol is changed (adding/removing/renumbering constants and changing data parameters passed to the remote data sink).
		/// </summary>
		public const int CurrentProtocolVersion = 0;

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="GCProfilerServicePipeline"/> class.
		/// </summary>
		/// <param name="service">The service.</param>
		public GCProfilerServicePipeline ( IGCProfilerService service ) : base( service, CurrentProtocolVersion )
		{
		}

		#endregion
		#region ProfilerServicePipeline Action Overrides

		/// <summary>
		/// Writes the item of data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="writer">The writer.</param>
		protected override void WriteItem ( ProfilerData data, BinaryWriter writer )
		{
			// Any item that is not GCProfilerData throws InvalidCastException here. Items are
			// written with the pipeline's ProtocolVersion so both ends decode the same layout.
			GCProfilerData.Write( (GCProfilerData) data, writer, ProtocolVersion );
		}

		/// <summary>
		/// Reads the control command.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		protected override ProfilerControlCommand ReadControlCommand ( BinaryReader reader )
		{
			// Commands are read with the same ProtocolVersion used for writing items, so both
			// directions must change together.
			return GCProfilerControlCommand.Read( reader, ProtocolVersion );
		}

		/// <summary>
		/// Handles the control command.
		/// </summary>
		/// <param name="command">The command.</param>
		protected override void HandleControlCommand ( ProfilerControlCommand command )
		{
			// Commands of any other type are ignored. Only a GCProfilerControlCommand changes
			// GCProfiler.DiscardData.
			GCProfilerControlCommand gcCommand = command as GCProfilerControlCommand;
			if ( gcCommand != null )
				GCProfiler.DiscardData = gcCommand.DiscardData;
		}

		#endregion
		#region IGCProfilerServiceDataSink Actions

		/// <summary>
		/// Notifies the specified data.
		/// </summary>
		/// <param name="data">The array of <see cref="GCProfilerData"/> objects being notified.</param>
		public virtual void Notify ( GCProfilerData[] data )
		{
			// Both Notify overloads forward to the base pipeline, which handles queuing and
			// sending.
			NotifyInternal( data );
		}

		/// <summary>
		/// Notifies the specified data.
		/// </summary>
		/// <param name="data">The data object being notified.</param>
		public virtual void Notify ( GCProfilerData data )
		{
			NotifyInternal( data );
		}

		/// <summary>
		/// Gets the service configuration.
		/// </summary>
		/// <returns></returns>
		public virtual ProfilerConfiguration GetConfiguration ()
		{
			// The configuration comes from the base pipeline rather than from anything held here.
			return GetConfigurationInternal();
		}

		#endregion
	}
}
