using System.Collections;
using System.Diagnostics;

namespace Brareza.Profiling
{
	/// <summary>
	/// A counter a profiler updates, opened on demand in the category of the module that updates it.
	/// </summary>
	internal abstract class ProfilerPerformanceCounter
	{
		private string counterName;
		private string baseCounterName;
		private Hashtable systemCounters = Hashtable.Synchronized( new Hashtable() );

		/// <summary>
		/// Initializes a new instance of the <see cref="ProfilerPerformanceCounter"/> class.
		/// </summary>
		/// <param name="counterName">Name of the counter.</param>
		/// <param name="baseCounterName">Name of the base counter, or null when the counter has none.</param>
		protected ProfilerPerformanceCounter ( string counterName, string baseCounterName )
		{
			this.counterName = counterName;
			this.baseCounterName = baseCounterName;
		}

		/// <summary>
		/// Gets the writable system counter in the specified category.
		/// </summary>
		public PerformanceCounter GetSystemCounter ( string categoryName )
		{
			return GetCounter( categoryName, counterName );
		}

		/// <summary>
		/// Gets the writable base system counter in the specified category, or null when the counter has no base.
		/// </summary>
		public PerformanceCounter GetBaseSystemCounter ( string categoryName )
		{
			if ( baseCounterName == null )
				return null;
			return GetCounter( categoryName, baseCounterName );
		}

		private PerformanceCounter GetCounter ( string categoryName, string name )
		{
			string key = categoryName + "\\" + name;
			PerformanceCounter counter = (PerformanceCounter) systemCounters[key];
			if ( counter == null )
			{
				counter = new PerformanceCounter( categoryName, name, false );
				systemCounters[key] = counter;
			}
			return counter;
		}
	}
}
