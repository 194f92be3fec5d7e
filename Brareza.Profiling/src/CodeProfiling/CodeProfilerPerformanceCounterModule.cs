using System.Security;
using System.Security.Permissions;
using Brareza.Profiling;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// Counter module for the "Brareza:Profiler:Code" category. It narrows UpdateCounters to arrays
	/// of CodeProfilerPerformanceCounter.
	/// </summary>
	internal class CodeProfilerPerformanceCounterModule : ProfilerPerformanceCounterModule
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeProfilerPerformanceCounterModule"/> class.
		/// </summary>
		public CodeProfilerPerformanceCounterModule()
		{
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets the name of the category.
		/// </summary>
		/// <value>The name of the category.</value>
		protected override string CategoryName
		{
			get { return "Brareza:Profiler:Code"; }
		}

		#endregion
		#region Actions

		/// <summary>
		/// Updates the counters.
		/// </summary>
		/// <param name="counters">The counters.</param>
		public virtual void UpdateCounters ( CodeProfilerPerformanceCounter[] counters )
		{
			// The array is passed as an IList, and every counter registered before is replaced by
			// these.
			base.UpdateCounters( counters );
		}

		#endregion
	}
}
