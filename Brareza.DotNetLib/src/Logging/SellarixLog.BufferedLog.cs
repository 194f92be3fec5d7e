using System;
using System.Linq;
using System.Text;


namespace Brareza.DotNetLib.Logging
{
	/// <summary>
	/// Batches log lines and reports them as one message. A lower severity number means a more
	/// severe entry.
	/// </summary>
	public interface IBufferedLog : IDisposable
	{
		int Verbosity { get; }

		/// <summary>
		/// Any severity of 4 or less is kept even at low verbosity, and it also makes the lines
		/// that follow it get kept.
		/// </summary>
		void AppendLine( int severity, string line );
		void AppendLine( string line );
	}

	/// <summary>
	/// Reports happen in batches of at most BatchSizeMaximum lines. Dispose reports whatever is
	/// left over.
	/// </summary>
	internal class BufferedLog : IBufferedLog
	{
		internal const int BatchSizeMaximum = 250;

		private readonly string _source;

		private readonly string _message;

		private readonly int _total;

		private int _logged;

		private readonly int _batchSize;

		private int _batchStart = 0;

		private int _batchCount = 0;

		private StringBuilder _builder;

		/// <summary>
		/// 16 is the least severe level and serves as "nothing severe seen yet". Each batch reports
		/// the most severe level it contains.
		/// </summary>
		private int _severity = 16;

		public BufferedLog( int verbosity, string source, string message, int total, int batchSize )
		{
			Verbosity = verbosity;

			_source = source;

			_message = message;

			_total = total;

		    // For example, a count of 1000 gives batches of 250, and a count of 10 gives batches
		    // of 10.
		    _batchSize = Math.Min( BatchSizeMaximum, batchSize );
			// At verbosity 1 or less there is no builder at first, so normal lines cost nothing
			// until a severe line arrives.
			_builder = (Verbosity > 1) ? new StringBuilder( _batchSize * 64 ) : null;
		}

		public int Verbosity { get; private set; }

		public void Dispose()
		{
			Flush( true );
		}

		public void AppendLine( int severity, string line )
		{
			// The first line with severity 4 or less creates the builder on demand. Until then,
			// less severe lines are dropped.
			if ( (_builder == null) && (severity <= 4) )
			{
				_builder = new StringBuilder( 1024 );
			}
			else if ( _builder == null )
			{
				return;
			}
			
			if ( severity < _severity )
			{
				_severity = severity;
			}

			// Once the batch holds a severe line, later lines are kept too, so the severe line
			// keeps its context.
			if ( (Verbosity > 1) || (_severity <= 4) )
			{
				_builder.AppendLine( line );

				++_batchCount;

				if ( _batchCount >= _batchSize )
				{
					Flush( false );
				}
			}
		}

		public void AppendLine( string line )
		{
			// Lines with no severity count as the least severe level, 16.
			AppendLine( 16, line );
		}

		private
			void Flush( bool final )
		{
			// An empty batch is never reported, so a Dispose right after a flush adds no extra
			// report.
			if ( (_builder == null) || (_batchCount <= 0) )
			{
				return;
			}

			// The header with the batch count goes in only when the report is sent. A batch below
			// the reporting threshold is thrown away without it.
			if ( SellarixLog.IsSeverityCompliance( _severity ) )
			{
				//report ...
				_builder.Insert( 0, _message + " (" + _batchCount + ")\n" );
				SellarixLog.Report( _severity, _source, _builder.ToString() );
			}

			// The final flush leaves the state as it is, because the object is being disposed.
			if ( !final )
			{
				//reset
				_logged += _batchCount;
				_batchStart = _logged;
				_batchCount = 0;

				_builder.Length = 0;
				// Severity goes back to the least severe level so that the next batch is judged on
				// its own lines.
				_severity = 16;
			}
		}

		public
			static IBufferedLog Cache( string source, string message, int count )
		{
			// The batch size equals the count, so up to 250 lines are reported as a single
			// message.
			return new BufferedLog( LogHelper.Caching, source, message, count, count );
		}

		public static IBufferedLog TaskExecution( string source, string message, int count )
		{
			return new BufferedLog( LogHelper.TaskExecution, source, message, count, count );
		}

		public static IBufferedLog RemoteClientTaskQueue( string source, string message, int count )
		{
			return new BufferedLog( LogHelper.RemoteClientTaskQueue, source, message, count, count );
		}
	}
}
