using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Brareza.Profiling
{
	/// <summary>
	/// Abstract base class for all of the profiler classes in this namespace
	/// </summary>
	[Serializable]
	public abstract class ProfilerData
	{
		/// <summary>
		/// Gets the stack trace.
		/// </summary>
		/// <returns></returns>
		public static string GetStackTrace()
		{
			// Three frames are skipped so the trace starts at the caller of this overload rather
			// than inside the profiler's own helpers.
			return GetStackTrace( 3 );
		}

        // This code is used to convert the high resolution timer to a datetime.  
        // It does it by taking the current datetime at this instant, creating a 
        // conversion factor for ticks.  Then passes back the converted datetime.
        // This allows us to not affect performance any longer, but to still have
        // real datetime accurate
        private static long nowTimerStart = 0;
        private static double nowConversionFactor = 0;
        private static long nowBaseTicks = -1;
        private static object nowSyncRoot = new object();

        /// <summary>
        /// This is the time now - this code is used to convert the 
        /// high resolution timer to a datetime.  
        /// It does it by taking the current datetime at this instant, 
        /// creating a conversion factor for ticks.  
        /// Then passes back the converted datetime.
        /// This allows us to not affect performance any longer, yet 
        /// still have real datetime accuracy
        /// </summary>
        public static DateTime Now
		{
			get
			{
				return ConvertToDateTime( HighResolutionTimer.Ticks );
			}
		}

        /// <summary>
        /// Converts the ticks to date time.
        /// </summary>
        /// <param name="ticks">The ticks.</param>
        /// <returns></returns>
        public static DateTime ConvertToDateTime( long ticks )
		{
            // Lazy one-time calibration; the check repeats under the lock so only the first caller
            // records the base instant and later callers reuse it.
            if ( nowBaseTicks == -1 )
            {
                Monitor.Enter( nowSyncRoot );
                try
                {
                    if ( nowBaseTicks == -1 )
                    {
                        // DateTime ticks are 100 ns, so 10,000,000 per second; with a counter
                        // frequency of 3,000,000 the factor is about 3.333 DateTime ticks per
                        // counter tick.
                        nowConversionFactor = 10000000.0 / HighResolutionTimer.Frequency;
                        nowTimerStart = HighResolutionTimer.Ticks;
                        // Local clock time, not UTC, so results of this method are local times,
                        // unlike HighResolutionTimer.ConvertTicksToTimeUtc.
                        nowBaseTicks = DateTime.Now.Ticks;
                    }
                }
                finally
                {
                    Monitor.Exit( nowSyncRoot );
                }
            }

			// Ticks taken before calibration give a negative offset and map to a time before the
			// base instant.
			long high_res_ticks = ticks - nowTimerStart;
			double converted_ticks = high_res_ticks * nowConversionFactor;
			// Example: 3,000,000 counter ticks after the start at factor 3.333 adds 10,000,000
			// ticks, one second past the base time.
			return new DateTime( nowBaseTicks + (long)Math.Round( converted_ticks ) );
		}

        /// <summary>
        /// Gets the stack trace.
        /// </summary>
        /// <param name="systemTrace">The system trace.</param>
        /// <returns></returns>
        public static string GetStackTrace( StackTrace systemTrace )
        {
            if ( systemTrace == null )
            {
                return "No Stack Trace";
            }

            StringBuilder s = new StringBuilder();
            int len = systemTrace.FrameCount;
            for ( int x = 0; x < len; x++ )
            {
                StackFrame frame = systemTrace.GetFrame( x );
                string file = frame.GetFileName();
                int line = frame.GetFileLineNumber();
                MethodBase method = frame.GetMethod();

                if (
                    file != null &&
                    file.Length > 0
                    )
                {
                    // Frames at index 0 never get a leading newline; a skipped first frame means
                    // the next line also starts without one only if it is index 0.
                    if ( x > 0 )
                    {
                        s.Append( Environment.NewLine );
                    }

                    s.Append( file );
                    s.Append( "(" );
                    s.Append( line );
                    s.Append( ")" );
                }
                else
                {

					// Frames without a source file and from profiler delegate or profiler types
					// are dropped, so the output lists only user-relevant methods.
					if ( method.DeclaringType == null
						|| method.DeclaringType.FullName.Contains( "BrarezaProfilerDelegate_" )
						|| method.DeclaringType.FullName.Contains( "Brareza.ManagedCorProfiler.BrarezaManagedCorProfiler" ) )
                    {
                        // There is a lot of noise in filtering called by both delagates and CLR.
                        // If the declaring type is null, this is some sort of native call or internal call.
                        continue;
                    }

                    if ( x > 0 )
                    {
                        s.Append( Environment.NewLine );
                    }

                    // Without file information the declaring type name stands in for the file and
                    // line.
                    s.Append( method.DeclaringType.FullName );
                }
                s.Append( " : " );
                s.Append( method.ToString() );
            }

            return s.ToString();
        }

        /// <summary>
        /// Gets the stack trace.
        /// </summary>
        /// <param name="skipFrames">The skip frames.</param>
        /// <returns></returns>
		public static string GetStackTrace( int skipFrames )
		{
            // IF THIS IS UNSET, CREATE THE STACK TRACE... ELSE
            // JUST SET THE STACK TRACE TO NULL
			StackTrace systemTrace = 
                ( Support.LogSupport.DisableStackTraceProfilerLogging == false )
                ? new StackTrace( skipFrames, true )
                : null;

            // A null trace yields the fixed text "No Stack Trace" instead of an empty string.
            return GetStackTrace( systemTrace );
		}

        /// <summary>
        /// Gets the name of the current process.
        /// </summary>
        /// <value>The name of the current process.</value>
        public static string CurrentProcessName
        {
            get
            {
                return Support.LogSupport.CurrentProcessName;
            }
        }

    }
}
